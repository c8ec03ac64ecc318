/*
 * Lets the player carry many logs, planks and stones by keeping a per-type count in the static
 * Stash while the game's held-item controller holds at most two (one for stones). Bind sets up the
 * config and Patch hooks Lift with LiftPrefix. While the "logcarry" cheat is on, Update runs each
 * frame: it reads the controller's held count and id, handles the put-away, convert and drop keys,
 * tops the hand up from the stash, brings an item back after the hands have been empty for a
 * moment, and writes a HUD tag. OnGameSaved writes the stash to a file per save id, and
 * OnWorldLoaded clears it and reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using TheForest.Items.Inventory;
using TheForest.Items.Special;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

internal static partial class Logs
{
    /// <summary>
    /// The config keeps this between 2 and 100, and the HUD tag prints it after the running total.
    /// </summary>
    internal static ConfigEntry<int> Cap = null!;
    internal static ConfigEntry<bool> Fair = null!;
    internal static ConfigEntry<KeyCode> StowKey = null!;
    internal static ConfigEntry<KeyCode> ConvertKey = null!;
    internal static ConfigEntry<KeyCode> DropKey = null!;

    /// <summary>
    /// Weight is wood in quarters (log 4, ¾ 3, half 2, quarter 1) and feeds the fair conversion in
    /// ConvertAll.
    /// </summary>
    internal static readonly (int id, string name, int weight)[] Types =
    {
        (78, "Log", 4), (409, "¾ Log", 3), (408, "Half log", 2), (406, "Quarter log", 1),
        (395, "Plank", 4), (578, "¾ Plank", 3), (577, "Half plank", 2), (576, "Quarter plank", 1),
        (640, "Stone", 4),
    };

    // Stored count of each log/plank/stone type while you are not holding them.
    internal static readonly Dictionary<int, int> Stash = new();
    /// <summary>
    /// Starts at 78, the Log entry, and is updated whenever the hand holds a log item, so TakeOut
    /// can bring back the last type used.
    /// </summary>
    private static int _lastId = 78;

    // Debounce so an item is taken out of the stash a moment after the hands become empty.
    private static float _emptySince = -1f;

    internal static void Bind(ConfigFile c)
    {
        Cap = c.Bind("Logs", "CarryUpTo", 20, new ConfigDescription("Logs/planks/stones you can carry in total.", new AcceptableValueRange<int>(2, 100)));
        Fair = c.Bind("Logs", "FairConvert", false, "Convert by wood amount (1 log = 2 half logs) instead of 1:1.");
        StowKey = c.Bind("Logs", "PutAwayKey", KeyCode.BackQuote, "Put the logs in your hands away / take them out.");
        ConvertKey = c.Bind("Logs", "ConvertKey", KeyCode.K, "Turn your whole stash into the type you hold.");
        DropKey = c.Bind("Logs", "DropAllKey", KeyCode.L, "Drop everything you carry on the ground as real logs.");
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("logcarry", "Inventory", "LOGS", "Carry lots of logs", false));
    }

    internal static bool IsLogItem(int id) => Types.Any(t => t.id == id);
    /// <summary>
    /// For an unknown id FirstOrDefault returns a default tuple whose name is null, so the result
    /// is "?".
    /// </summary>
    internal static string Name(int id) => Types.FirstOrDefault(t => t.id == id).name ?? "?";
    private static int Weight(int id) => Types.Any(t => t.id == id) ? Types.First(t => t.id == id).weight : 1;
    /// <summary>
    /// Stones (640) fill the hand with one item, every other type with two.
    /// </summary>
    internal static int HandMax(int id) => id == 640 ? 1 : 2;
    internal static int StashTotal => Stash.Values.Sum();
    internal static bool On => Cheats.Get("logcarry").On;

    /// <summary>
    /// Returns null when there is no local inventory or controller, so the properties below fall
    /// back to 0 and -1.
    /// </summary>
    internal static HeldOnlyItemController? Ctrl() => LocalPlayer.Inventory?.HeldOnlyItemController?.TryCast<HeldOnlyItemController>();
    internal static int HeldCount => Ctrl()?._heldCount ?? 0;
    internal static int HeldId => Ctrl()?._heldItemId ?? -1;
    internal static int Total => StashTotal + HeldCount;

    /// <summary>
    /// Leaves the stash alone; OnWorldLoaded is what clears it.
    /// </summary>
    internal static void Reset() { _stowed = false; _dropLeft = 0; _emptySince = -1f; }

    // Prefix on Lift so logs taken out or picked up are handled by the stash.
    internal static void Patch(Harmony h)
    {
        var m = AccessTools.Method(typeof(HeldOnlyItemController), nameof(HeldOnlyItemController.Lift));
        var pre = new HarmonyMethod(typeof(Logs), nameof(LiftPrefix));
        h.Patch(m, prefix: pre);
        Plugin.L.LogInfo("Logs: hook on HeldOnlyItemController.Lift OK");
    }

    // Per frame: keys, drop-all, filling the hand from the stash, auto take-out and the HUD tag.
    internal static void Update(bool keysFree)
    {
        var c = Ctrl();
        if (c == null) return;
        var held = c._heldCount;
        var id = c._heldItemId;
        // Done before the cheat check so the last type is tracked even while the cheat is off.
        if (held > 0 && IsLogItem(id)) _lastId = id;


        if (!On) return;  // cheat off: leave hands alone

        // Keys (only when typing not focused).
        if (keysFree)
        {
            // Stow changes the controller, so held and id are read again for the steps below; the
            // else-if chain handles only one key per frame.
            if (Features.KeyDown(StowKey)) { Stow(c); held = c._heldCount; id = c._heldItemId; }
            else if (Features.KeyDown(ConvertKey) && held > 0 && IsLogItem(id)) { ConvertAll(id, fromKey: true); }
            else if (Features.KeyDown(DropKey)) { StartDropAll(); }
        }

        // Drop-all runs on its own: put one down each so they spill one by one.
        if (_dropLeft > 0) { DropTick(c); return; }

        // Pairing: if holding one log and the stash has more, put one more in hand.
        if (held >= 1 && IsLogItem(id) && held < HandMax(id) && Stash.TryGetValue(id, out var inStash) && inStash > 0)
        {
            // Example: 1 log in hand and 5 in the stash gives 2 in hand and 4 in the stash, with
            // the second mesh shown; a stone never pairs because HandMax is 1.
            c._heldCount = held + 1;
            Stash[id] = inStash - 1;
            SetSecondLogVisible(true);
        }

        // Empty hands: after a short debounce, restore one from the stash
        if (held == 0 && !_stowed && StashTotal > 0)
        {
            // The first empty frame starts the clock, and a later frame past 0.35 s pulls one item
            // out if the hands are free; _stowed keeps put-away items in the stash.
            if (_emptySince < 0) _emptySince = Time.time;
            else if (Time.time - _emptySince > 0.35f && HandsFree())
            {
                TakeOut(c);
                _emptySince = -1f;
            }
        }
        else if (held > 0)
        {
            _emptySince = -1f;
        }

        // HUD tag.
        var total = Total;
        if (total > 0)
        {
            var others = Stash.Where(kv => kv.Value > 0 && kv.Key != id).Select(kv => $"{Name(kv.Key)} {kv.Value}").ToList();
            // The count shown is hand plus stash of the held type, e.g. 2 half logs in hand and 6
            // stashed gives "Half logs 8".
            var curLabel = held > 0 && IsLogItem(id) ? $"{Name(id)}s <b><color=#c4a8ff>{held + (Stash.TryGetValue(id, out var s) ? s : 0)}</color></b>" : "In stash";
            Hud.Tag($"{curLabel} · {total} / {Cap.Value}{(others.Count > 0 ? "  ·  " + string.Join(" · ", others) : "")}{(_stowed ? "  (put away)" : "")}");
        }
    }

    private static bool HandsFree()
    {
        var inv = LocalPlayer.Inventory;
        return inv.IsRightHandEmpty() && inv.IsLeftHandEmpty() && !LocalPlayer.IsInInventory
            && (LocalPlayer.AnimControl == null || !LocalPlayer.AnimControl.IsSwimming) && !LocalPlayer.IsUnderwater;
    }

    // Drive the second-log mesh via Construction.Anim.LogVisibilityController.
    private static Construction.Anim.LogVisibilityController? _logVisibility;
    /// <summary>
    /// The component is found once, including inactive children, and then cached; any exception is
    /// swallowed so the per-frame update keeps going.
    /// </summary>
    private static void SetSecondLogVisible(bool v)
    {
        try
        {
            if (_logVisibility == null) _logVisibility = LocalPlayer.GameObject.GetComponentInChildren<Construction.Anim.LogVisibilityController>(true);
            _logVisibility?.SetAdditionalLogVisibility(v);
        }
        catch { }
    }

    // Pull one item out of the stash back into the hand (prefer the given type, else last held, else any).
    internal static bool TakeOut(HeldOnlyItemController c, int prefer = -1)
    {
        // OrderByDescending(...).First() throws on an empty stash, so callers check StashTotal > 0
        // first; the fallback picks the type with the highest count.
        int id = prefer > 0 && Stash.TryGetValue(prefer, out var n) && n > 0 ? prefer
               : Stash.TryGetValue(_lastId, out var n2) && n2 > 0 ? _lastId
               : Stash.OrderByDescending(kv => kv.Value).First().Key;
        bool ok = c.Lift(id, null);
        // The stash is decremented only when Lift succeeds.
        if (ok) { Stash[id]--; _stowed = false; }
        return ok;
    }

    private static bool _stowed;

    /// <summary>
    /// With logs in hand, the whole held count goes to the stash and _stowed blocks the auto
    /// take-out; with empty hands and a full stash, it takes one item out again.
    /// </summary>
    internal static void Stow(HeldOnlyItemController c)
    {
        var held = c._heldCount;
        var id = c._heldItemId;
        if (held > 0 && IsLogItem(id))
        {
            Stash.TryGetValue(id, out var cur);
            Stash[id] = cur + held;
            _stowed = true;
            // The count is forced to 1 so RemoveItem takes out a single item, and whatever count
            // is left after that is zeroed together with RemoveHeldItem.
            c._heldCount = 1;
            SetSecondLogVisible(false);
            LocalPlayer.Inventory.RemoveItem(id, 1, false, true, true, c.HeldItem, true);
            if (c._heldCount > 0)
            {
                c._heldCount = 0;
                c.RemoveHeldItem(true, false);
            }
            Hud.Toast($"Put away · {StashTotal} in stash", 1.5f);
        }
        else if (StashTotal > 0 && held == 0)
        {
            _stowed = false;
            if (TakeOut(c))
            {
                Hud.Toast("Took logs out", 1.2f);
            }
        }
    }

    // Convert the whole stash into the chosen type (or the type in hand).
    internal static void ConvertAll(int target, bool fromKey)
    {
        // Fair mode divides per type with integers: 3 logs into half logs is 3*4/2 = 6, while 3
        // quarter logs into logs is 3*1/4 = 0.
        if (StashTotal == 0) { Hud.Toast("Stash is empty", 1.5f); return; }
        // Built before the stash is cleared so the toast can list what was converted.
        var other = string.Join(", ", Stash.Where(kv => kv.Value > 0 && kv.Key != target).Select(kv => $"{kv.Value} {Name(kv.Key)}"));
        int newTotal = 0;
        foreach (var kv in Stash.ToList())
            if (kv.Value > 0)
                newTotal += Fair.Value
                    ? kv.Value * Weight(kv.Key) / Math.Max(1, Weight(target))
                    : kv.Value;
        int held = HeldCount;
        // The result is capped at 100 minus the number in hand, e.g. 2 held allows at most 98.
        newTotal = Math.Min(newTotal, Math.Max(0, 100 - held));
        Stash.Clear();
        Stash[target] = newTotal;
        Hud.Toast(other.Length > 0 ? $"{other} → {newTotal} {Name(target)}" : $"Stash: {newTotal} {Name(target)}", 3f);
        Plugin.L.LogInfo($"Logs convert -> {newTotal} x {target} (fair={Fair.Value}, key={fromKey})");
    }

    // Put everything you carry onto the ground as real logs, one at a time.
    internal static void StartDropAll()
    {
        // DropTick works through this count, and Update skips pairing and the HUD tag while it is
        // above zero.
        _dropLeft = Total;
        if (_dropLeft == 0) { Hud.Toast("Nothing to drop", 1.2f); return; }
        Hud.Toast($"Dropping {_dropLeft}", 1.5f);
    }

    private static int _dropLeft;
    private static float _nextDrop;
    /// <summary>
    /// Acts at most once every 0.25 s: each PutDown counts one off, an empty hand is refilled from
    /// the stash without counting, and a failed Lift or an empty stash stops the run.
    /// </summary>
    private static void DropTick(HeldOnlyItemController c)
    {
        if (Time.time < _nextDrop) return;
        _nextDrop = Time.time + 0.25f;
        if (c._heldCount > 0)
        {
            c.PutDown(false, true, false, null, -1, -1f);
            _dropLeft--;
            return;
        }
        // Empty hand still has stash - pull more and keep going
        if (StashTotal > 0)
        {
            if (!TakeOut(c)) _dropLeft = 0;
            return;
        }
        _dropLeft = 0;
    }

    private static string FileFor(string saveId) => Path.Combine(SaveMgr.DataDir, saveId + "-logs.txt");

    internal static void OnGameSaved(string saveId)
    {
        if (string.IsNullOrEmpty(saveId)) return;
        // Written as comma-separated "id:count" pairs, with zero counts left out; an empty save id
        // writes nothing.
        File.WriteAllText(FileFor(saveId), string.Join(",", Stash.Where(kv => kv.Value > 0).Select(kv => $"{kv.Key}:{kv.Value}")));
    }

    internal static string LoadedFor = null!;

    /// <summary>
    /// Clearing first keeps one world's stash from carrying over into another; LoadedFor is set
    /// even when there is no file.
    /// </summary>
    internal static void OnWorldLoaded(string saveId)
    {
        Stash.Clear();
        LoadedFor = saveId;
        if (string.IsNullOrEmpty(saveId) || !File.Exists(FileFor(saveId))) return;
        foreach (var p in File.ReadAllText(FileFor(saveId)).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = p.Split(':');
            // Parts with the wrong shape, non-numeric fields or unknown ids are skipped, and a
            // repeated id keeps its last value.
            if (kv.Length == 2 && int.TryParse(kv[0], out var k) && int.TryParse(kv[1], out var v) && IsLogItem(k)) Stash[k] = v;
        }
        Plugin.L.LogInfo($"Logs: stash loaded for save {saveId}: {StashTotal}");
    }
}
