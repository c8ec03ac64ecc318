/*
 * Companion helpers for the Kelvin and Virginia actors: config and cheat registration, a
 * once-per-second Update that tops up energy, turns off damage and switches off beckon stimuli,
 * and a LateUpdate that scales Kelvin's animator speed. It also moves actors next to the player,
 * keeps per-save names for Kelvin slots, and builds order menus and task labels from each actor's
 * Robby component. Several static caches are keyed by native pointer, and OnWorldLoaded clears all
 * of them except the animator caches. Bind must run before Update or LateUpdate, because both read
 * WorkSpeed.Value.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Sons.Ai.Vail;
using Sons.Ai.Vail.StimuliTypes;
using UnityEngine;

namespace NebulaMenu;

internal static class Helpers
{
    internal static ConfigEntry<float> WorkSpeed;
    internal static ConfigEntry<bool> ShowTask;
    /// <summary>
    /// Keyed by animator pointer: baseSpd is the speed before scaling and set is the speed last
    /// written, so a different current speed means the game changed it.
    /// </summary>
    static readonly Dictionary<nint, (float baseSpd, float set)> _animSpeed = new();
    static float _next;
    /// <summary>
    /// Only stimuli disabled here are recorded, so RestoreBeckon re-enables these and no others.
    /// </summary>
    static readonly List<MonoBehaviour> _beckonOff = new();
    static float _nextBeckon;
    static readonly Dictionary<nint, Animator> _animOf = new();
    /// <summary>
    /// Per-frame result of Kelvins(); _kCount is the last count seen, and a change in it forces a
    /// Robby rescan.
    /// </summary>
    static List<VailActor> _kList = new();
    static int _kFrame = -1, _kCount = -1;
    /// <summary>
    /// Keyed by slot index in the UniqueId-sorted order that Kelvins() returns.
    /// </summary>
    internal static readonly Dictionary<int, string> Names = new();
    static readonly Dictionary<nint, List<OrderGroup>> _orderMenus = new();
    internal static readonly string[] DropNames = { "Drop by me", "Hand to me", "Fill storage", "Log sled" };
    /// <summary>
    /// Parallel to DropNames by index, so "Fill storage" sends 3 and "Log sled" sends 4.
    /// </summary>
    internal static readonly int[] DropValues = { 0, 1, 3, 4 };
    /// <summary>
    /// Keyed by "key|extra"; a stored empty string means no usable label was found, so the caller's
    /// fallback is used.
    /// </summary>
    static readonly Dictionary<string, string> _labels = new();
    static readonly Dictionary<nint, Sons.Gameplay.Robby> _robby = new();
    /// <summary>
    /// Earliest time of the next scene-wide Robby search; setting it to 0 allows a search on the
    /// next lookup.
    /// </summary>
    static float _robbyScan;

    /// <summary>
    /// Sub is the index into the game's order list, and NeedsDrop controls whether Give forwards
    /// the drop value.
    /// </summary>
    internal sealed class OrderOpt
    {
        public string Label;
        public Sons.Gameplay.Robby.OrderType Type;
        public int Sub;
        public bool NeedsDrop;
    }

    internal sealed class OrderGroup
    {
        public string Name;
        public List<OrderOpt> Items = new();
    }

    internal static void Bind(ConfigFile c)
    {
        WorkSpeed = c.Bind("Helpers", "KelvinWorkSpeed", 1f, new ConfigDescription(
            "Kelvin animation/work speed.", new AcceptableValueRange<float>(1f, 3f)));
        ShowTask = c.Bind("Helpers", "ShowTask", true, "Show what Kelvin is doing above his head.");
    }

    internal static void RegisterCheats(System.Action<Cheat> add)
    {
        add(new Cheat("kelvinrest", "Kelvin & Virginia", "KELVIN", "Never rests between jobs"));
        // Turning a god cheat off re-enables damage at once; while it is on, Update turns damage
        // off every second.
        add(new Cheat("kelvingod", "Kelvin & Virginia", "KELVIN", "Kelvin can't die") { OnChange = b => { if (!b) SetDamage(VailActorTypeId.Kelvin, true); } });
        add(new Cheat("virgod", "Kelvin & Virginia", "VIRGINIA", "Virginia can't die") { OnChange = b => { if (!b) SetDamage(VailActorTypeId.Virginia, true); } });
        add(new Cheat("virbeckon", "Kelvin & Virginia", "VIRGINIA", "Stop her waving at me to follow")
        { OnChange = b => { if (!b) RestoreBeckon(); } });
    }

    /// <summary>
    /// Returns a new list holding only living actors of the type, and an empty list when the
    /// manager or its actor list is missing.
    /// </summary>
    internal static List<VailActor> Find(VailActorTypeId type)
    {
        var list = new List<VailActor>();
        var all = VailActorManager._instance?._activeActors;
        if (all == null) return list;
        for (int i = 0; i < all.Count; i++)
        {
            var a = all[i];
            if (a != null && !a._isDead && a.TypeId == type) list.Add(a);
        }
        return list;
    }

    static void SetDamage(VailActorTypeId t, bool on)
    {
        foreach (var a in Find(t))
            try { a.SetDamageEnabled(on); } catch { }
    }

    internal static void Update()
    {
        // Throttled to one pass per second.
        if (Time.time < _next) return;
        _next = Time.time + 1f;
        bool rest = Cheats.Get("kelvinrest").On;
        bool god = Cheats.Get("kelvingod").On;
        bool virGod = Cheats.Get("virgod").On;
        foreach (var k in Find(VailActorTypeId.Kelvin))
        {
            if (rest) TopStat(k, "Energy");
            if (god) k.SetDamageEnabled(false);
        }
        if (virGod) SetDamage(VailActorTypeId.Virginia, false);
        // The scene-wide search runs at most every 20 seconds, so stimuli that appear later are
        // switched off on the next pass.
        if (Cheats.Get("virbeckon").On && Time.time > _nextBeckon)
        {
            _nextBeckon = Time.time + 20f;
            foreach (var s in Object.FindObjectsOfType<BeckonLocationStimuli>())
                if (s != null && s.enabled) { s.enabled = false; _beckonOff.Add(s); }
        }
    }
    static void RestoreBeckon()
    {
        foreach (var s in _beckonOff) try { if (s != null) s.enabled = true; } catch { }
        _beckonOff.Clear();
    }

    /// <summary>
    /// Matches a stat by exact name or as the last path segment, so "Energy" matches "Needs/Energy"
    /// but not "MaxEnergy", and every match is filled to its maximum.
    /// </summary>
    internal static void TopStat(VailActor a, string name)
    {
        var e = a._statNameMap.GetEnumerator();
        while (e.MoveNext())
        {
            var kv = e.Current;
            if (kv.Key == name || kv.Key.EndsWith("/" + name))
                kv.Value._currentValue = kv.Value._max;
        }
    }

    /// <summary>
    /// Uses the same name matching as TopStat, returns the first match, and returns -1 when none
    /// matches.
    /// </summary>
    internal static float Stat(VailActor a, string name)
    {
        var e = a._statNameMap.GetEnumerator();
        while (e.MoveNext())
        {
            var kv = e.Current;
            if (kv.Key == name || kv.Key.EndsWith("/" + name)) return kv.Value._currentValue;
        }
        return -1f;
    }

    internal static void LateUpdate()
    {
        float mult = WorkSpeed.Value;
        // Skips the work when no speed-up is set and there is no scaled animator left to restore.
        if (mult <= 1.001f && _animSpeed.Count == 0) return;
        foreach (var k in Find(VailActorTypeId.Kelvin))
        {
            if (!_animOf.TryGetValue(k.Pointer, out var anim) || anim == null)
                _animOf[k.Pointer] = anim = k.GetComponentInChildren<Animator>();
            if (anim == null) continue;
            _animSpeed.TryGetValue(anim.Pointer, out var st);
            float cur = anim.speed;
            // On first sight st is (0, 0), so a speed of 1 becomes the base; with mult 2 it writes
            // 2, and next frame 2 equals set, so the base stays 1. If the game writes 0.5, the
            // base becomes 0.5 and 1.0 is written.
            if (System.Math.Abs(cur - st.set) > 0.0001f) st.baseSpd = cur; // value changed on its own
            float set = st.baseSpd * mult;
            // Once the multiplier is back near 1, the saved base is restored and the entry
            // dropped, so the early return takes effect after every entry is gone.
            if (mult <= 1.001f) { anim.speed = st.baseSpd; _animSpeed.Remove(anim.Pointer); }
            else { anim.speed = set; _animSpeed[anim.Pointer] = (st.baseSpd, set); }
        }
    }

    internal static bool Heal(VailActor a)
    {
        float max = a.GetMaxHealth();
        float hp = a.GetHealth();
        // Draining a negative amount raises health: at 60 of 100 it drains -40. Success allows 0.5
        // below max.
        if (hp < max) a.DrainHealth(hp - max);
        return a.GetHealth() >= max - 0.5f;
    }

    internal static bool BringHere(VailActorTypeId t)
    {
        var first = Find(t).FirstOrDefault();
        return first != null && BringHere(first);
    }
    // side: 0 = in front of me, -k/+k steps to my left/right
    internal static bool BringHere(VailActor a, float side = 0f)
    {
        if (a == null) return false;
        var ply = TheForest.Utils.LocalPlayer.Transform;
        // Aims 2.5 units ahead, shifted sideways by side, then casts down from 5 units above over
        // 20 units to land on the ground; the actor is turned to face the player.
        var pos = ply.position + ply.forward * 2.5f + ply.right * side;
        if (Physics.Raycast(pos + Vector3.up * 5f, Vector3.down, out var hit, 20f)) pos = hit.point;
        a.SetPositionAndRotation(pos, Quaternion.LookRotation(-ply.forward), false);
        // Failures here are ignored, and the move still counts as done.
        try { a.SnapToNavMesh(pos); } catch { }
        return true;
    }

    internal static void AddKelvin()
    {
        Sons.Characters.CharacterManager.Instance.DebugAddCharacter("robby 1");
        // Forces a fresh Robby search so the new Kelvin can be given orders at once.
        _robbyScan = 0f;
    }

    internal static List<VailActor> Kelvins()
    {
        if (Time.frameCount == _kFrame) return _kList;
        _kFrame = Time.frameCount;
        _kList = Find(VailActorTypeId.Kelvin);
        // Sorting by UniqueId keeps slot numbers, and so saved names, stable across frames.
        _kList.Sort((x, y) => x.UniqueId.CompareTo(y.UniqueId));
        if (_kList.Count != _kCount) { _kCount = _kList.Count; _robbyScan = 0f; }
        return _kList;
    }
    internal static int SlotOf(VailActor a)
    {
        var all = Kelvins();
        for (int i = 0; i < all.Count; i++) if (all[i].Pointer == a.Pointer) return i;
        return -1;
    }
    /// <summary>
    /// Slot 0 and unknown slots (-1) give "Kelvin", slot 1 gives "Kelvin 2", and a saved name
    /// overrides both.
    /// </summary>
    internal static string NameOf(int slot) =>
        Names.TryGetValue(slot, out var n) ? n : slot > 0 ? $"Kelvin {slot + 1}" : "Kelvin";
    internal static string NameOf(VailActor a) => NameOf(SlotOf(a));

    internal static void Rename(int slot, string name)
    {
        // The file stores one "slot|name" line per name, so a bar or line break in a name would
        // corrupt it. A blank name removes the entry.
        name = (name ?? "").Replace("|", "").Replace("\r", " ").Replace("\n", " ").Trim();
        if (name.Length == 0) Names.Remove(slot); else Names[slot] = name;
        SaveNames();
    }
    static string NamesFile(string id) => System.IO.Path.Combine(SaveMgr.DataDir, id + "-kelvins.txt");
    static void SaveNames()
    {
        // When SaveId is 0 nothing is written.
        if (SaveMgr.SaveId == 0) return;
        System.IO.Directory.CreateDirectory(SaveMgr.DataDir);
        System.IO.File.WriteAllLines(NamesFile(SaveMgr.SaveId.ToString()),
            Names.Select(kv => $"{kv.Key}|{kv.Value}"));
    }
    internal static void OnWorldLoaded(string id)
    {
        // Clears the per-world caches before loading, so names and menus from another world never
        // carry over.
        Names.Clear(); _orderMenus.Clear();
        _robby.Clear(); _robbyScan = 0f;
        if (string.IsNullOrEmpty(id) || !System.IO.File.Exists(NamesFile(id))) return;
        foreach (var line in System.IO.File.ReadAllLines(NamesFile(id)))
        {
            int bar = line.IndexOf('|');
            // Lines with no bar, a bar at the start or a slot that is not an integer are skipped;
            // the name is everything after the first bar.
            if (bar > 0 && int.TryParse(line.Substring(0, bar), out int slot)) Names[slot] = line.Substring(bar + 1);
        }
    }

    internal static void BringAll()
    {
        var all = Kelvins();
        // Spreads them 1.6 apart, centred on the player: three Kelvins get -1.6, 0 and 1.6, and
        // two get -0.8 and 0.8.
        for (int i = 0; i < all.Count; i++) BringHere(all[i], (i - (all.Count - 1) / 2f) * 1.6f);
    }

    /// <summary>
    /// Built once per Robby and cached. Basic always has Follow and Rest and gains any stay orders;
    /// the other groups appear only when they hold an enabled order, and without order data only
    /// Basic is returned.
    /// </summary>
    internal static List<OrderGroup> OrderMenu(Sons.Gameplay.Robby r)
    {
        if (r == null) return null;
        if (_orderMenus.TryGetValue(r.Pointer, out var cached)) return cached;
        var groups = new List<OrderGroup>();
        var basic = new OrderGroup { Name = "Basic" };
        basic.Items.Add(new OrderOpt { Label = "Follow me", Type = Sons.Gameplay.Robby.OrderType.Follow });
        basic.Items.Add(new OrderOpt { Label = "Take a break", Type = Sons.Gameplay.Robby.OrderType.Rest });
        var d = r._orderData;
        if (d != null)
        {
            AddList(r, basic, d._stayOrders, Sons.Gameplay.Robby.OrderType.Stay, false, "Stay here");
            groups.Add(basic);
            var fetch = new OrderGroup { Name = "Fetch" };
            AddList(r, fetch, d._getItemOrders, Sons.Gameplay.Robby.OrderType.Get, true, "Get");
            if (fetch.Items.Count > 0) groups.Add(fetch);
            var build = new OrderGroup { Name = "Build" };
            AddList(r, build, d._buildItemOrders, Sons.Gameplay.Robby.OrderType.Build, false, "Build");
            if (build.Items.Count > 0) groups.Add(build);
            var clear = new OrderGroup { Name = "Clear area" };
            AddList(r, clear, d._clearAreaOrders, Sons.Gameplay.Robby.OrderType.ClearArea, false, "Clear");
            if (clear.Items.Count > 0) groups.Add(clear);
            var maintain = new OrderGroup { Name = "Base" };
            AddList(r, maintain, d._maintainOrders, Sons.Gameplay.Robby.OrderType.Maintain, false, "Maintain base");
            if (maintain.Items.Count > 0) groups.Add(maintain);
        }
        else groups.Add(basic);
        _orderMenus[r.Pointer] = groups;
        return groups;
    }

    /// <summary>
    /// Sub keeps index i from the game's list, counting skipped orders, so it lines up with that
    /// list; unnamed orders get a numbered fallback such as "Build 3".
    /// </summary>
    static void AddList<T>(Sons.Gameplay.Robby r, OrderGroup g, Il2CppSystem.Collections.Generic.List<T> list,
        Sons.Gameplay.Robby.OrderType type, bool drop, string fallback) where T : Sons.Gameplay.Robby.RobbyOrder
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var o = list[i];
            if (o == null || !o._enabled) continue;
            // Only get orders carry an item type; for any other order TryCast gives null, so extra
            // is null.
            string extra = o.TryCast<Sons.Gameplay.Robby.RobbyGetOrder>()?._itemType;
            string label = OrderLabel(r, o._itemName, extra, $"{fallback} {i + 1}");
            if (type == Sons.Gameplay.Robby.OrderType.Stay && !label.StartsWith("Stay"))
                label = "Stay " + label.ToLower();
            g.Items.Add(new OrderOpt { Label = label, Type = type, Sub = i, NeedsDrop = drop });
        }
    }

    /// <summary>
    /// Tries the localized text first and rejects it when blank, equal to the key, containing
    /// underscores or starting with '['; it then falls back to a prettified key, or extra when the
    /// key is empty. The fallback itself is never cached, so callers can pass different ones.
    /// </summary>
    internal static string OrderLabel(Sons.Gameplay.Robby r, string key, string extra, string fallback)
    {
        string cacheKey = key + "|" + extra;
        if (_labels.TryGetValue(cacheKey, out var cachedLabel)) return cachedLabel.Length > 0 ? cachedLabel : fallback;
        string s = null;
        try
        {
            if (!string.IsNullOrEmpty(key)) s = Sons.Gameplay.Robby.Localized(key);
        }
        catch { }
        if (string.IsNullOrWhiteSpace(s) || s == key || s.Contains("_") || s.StartsWith("["))
            s = Pretty(!string.IsNullOrEmpty(key) ? key : extra);
        // Reformats all-caps text, which would otherwise keep its capitals.
        if (s != null && s.Any(char.IsLetter) && !s.Any(char.IsLower))
            s = Pretty(s.Replace(' ', '_')); // "ROBBY_FLAMETHROWER" -> "Flamethrower"
        // Sentence case: "Flame Thrower" becomes "Flame thrower".
        if (s != null && s.Length > 1) s = char.ToUpper(s[0]) + s.Substring(1).ToLower();
        _labels[cacheKey] = s ?? "";
        return string.IsNullOrWhiteSpace(s) ? fallback : s;
    }

    /// <summary>
    /// Prefixes are tested in order and can chain: "ROBBY_UI_LOG" loses "ROBBY_" and then "UI_",
    /// giving "Log". A prefix is kept when removing it would leave nothing.
    /// </summary>
    internal static string Pretty(string k)
    {
        if (string.IsNullOrEmpty(k)) return "";
        foreach (var pfx in new[] { "ROBBY_ORDER_", "ROBBY_", "Robby", "ORDER_", "UI_" })
            if (k.StartsWith(pfx, System.StringComparison.OrdinalIgnoreCase) && k.Length > pfx.Length) k = k.Substring(pfx.Length);
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < k.Length; i++)
        {
            char c = k[i];
            if (c == '_' || c == '/' || c == '-') { sb.Append(' '); continue; }
            if (i > 0 && char.IsUpper(c) && char.IsLower(k[i - 1])) sb.Append(' '); // FlameThrower -> Flame Thrower
            sb.Append(c);
        }
        var words = sb.ToString().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // "ROBBY_FLAME_THROWER" ends up as "Flame Thrower".
        return string.Join(" ", words.Select(w => w.Length == 0 ? w : char.ToUpper(w[0]) + w.Substring(1).ToLower()));
    }

    internal static bool Give(VailActor a, OrderOpt o, int drop)
    {
        var robby = a == null ? null : RobbyFor(a);
        if (robby == null) return false;
        // Orders that take no drop target always send 0.
        robby.ServerGiveOrders(o.Type, o.Sub, o.NeedsDrop ? drop : 0, TheForest.Utils.LocalPlayer.Transform);
        return true;
    }

    /// <summary>
    /// Returns the cached Robby if there is one; otherwise it searches the scene at most once a
    /// minute, unless a caller reset _robbyScan, and records every Robby by its actor's pointer.
    /// </summary>
    internal static Sons.Gameplay.Robby RobbyFor(VailActor a)
    {
        if (_robby.TryGetValue(a.Pointer, out var r) && r != null) return r;
        if (Time.time < _robbyScan) return null;
        _robbyScan = Time.time + 60f;
        foreach (var x in Object.FindObjectsOfType<Sons.Gameplay.Robby>())
            if (x != null && x._actor != null) _robby[x._actor.Pointer] = x;
        return _robby.TryGetValue(a.Pointer, out r) ? r : null;
    }

    /// <summary>
    /// Returns the active order's label, or "Working" when it has none, then "Following", "Waiting
    /// for orders" or "Idle"; it returns "" when there is no Robby or a call throws.
    /// </summary>
    internal static string Task(VailActor a)
    {
        try
        {
            var r = RobbyFor(a);
            if (r == null) return "";
            var act = r._activeOrder;
            if (act != null)
            {
                var o = act._order;
                string s = o == null ? "" : OrderLabel(r, o._itemName, o.TryCast<Sons.Gameplay.Robby.RobbyGetOrder>()?._itemType, "");
                return s.Length > 0 ? s : "Working";
            }
            if (r._followTransform != null) return "Following";
            if (r._waitingForOrders) return "Waiting for orders";
            return "Idle";
        }
        catch { return ""; }
    }
}
