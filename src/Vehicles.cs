/*
 * Lets the player keep gliders and Knight Vs in a pocket. Picking one up destroys the placed
 * object and stores its item id, and taking it out adds that item back to the inventory. The
 * pocket is saved per save id as a comma list in a text file. The upgrades cheat scales golf cart
 * and Knight V definition values and cart lamp brightness by config multipliers, keeping each
 * object's original value under its native pointer so Restore can put it back. Update runs every
 * frame: it handles hotkeys, reapplies upgrades when a multiplier changes or every 60 s, measures
 * driving speed, holds health and the "drive" fall-guard hold while in a vehicle, and gives the
 * Knight V its boost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Sons.Gameplay;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

internal static class Vehicles
{
    internal const int GliderId = 626;   // DesiredConstructions[626] pocket launcher glider
    internal const int KnightVId = 630;  // DesiredConstructions[630] Knight V pocket launcher

    internal static ConfigEntry<KeyCode> PickKey, FlipKey, BoostKey;
    internal static readonly string[] PresetNames = { "Normal", "Sporty", "Dune buggy", "Silly" };
    internal static ConfigEntry<int> CartPreset, KnightPreset;
    internal static ConfigEntry<float> CartSpeed, CartAccel, CartGrip, CartLights;
    internal static ConfigEntry<float> KnightSpeed, KnightAccel, KnightJump;
    internal static ConfigEntry<bool> NoDamage, SpeedMeter;

    /// <summary>
    /// Item ids only. PickUp stops at four entries; OnWorldLoaded adds every id it can parse from
    /// the file.
    /// </summary>
    internal static readonly List<int> Pocket = new();
    private static float _nextApply;
    private static string _appliedKey;
    private static float _lastHp = -1f;
    /// <summary>
    /// -1 means no speed was measured this frame, for example when not driving.
    /// </summary>
    internal static float SpeedKmh = -1f;
    private static Rigidbody _driveRb;
    private static PlayerKnightVAction _kva;

    internal static void Bind(ConfigFile c)
    {
        PickKey      = c.Bind("Vehicles", "PickUpKey", KeyCode.RightBracket, "Pick up the glider / Knight V you look at (or stand next to).");
        FlipKey      = c.Bind("Vehicles", "FlipKey", KeyCode.U, "Flip a tipped golf cart / Knight V back up.");
        BoostKey     = c.Bind("Vehicles", "KnightVBoostKey", KeyCode.LeftShift, "Short speed burst on the Knight V.");
        // The preset index picks a row of the table in ApplyPreset.
        CartPreset   = c.Bind("Vehicles", "CartPreset", 0, "0 Normal 1 Sporty 2 Dune buggy 3 Silly");
        KnightPreset = c.Bind("Vehicles", "KnightPreset", 0, "0 Normal 1 Sporty 2 Dune buggy 3 Silly");
        CartSpeed  = c.Bind("Vehicles", "CartTopSpeed", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 4f)));
        CartAccel  = c.Bind("Vehicles", "CartPower", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 5f)));
        CartGrip   = c.Bind("Vehicles", "CartGrip", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.3f, 3f)));
        CartLights = c.Bind("Vehicles", "CartHeadlights", 1f, new ConfigDescription("", new AcceptableValueRange<float>(1f, 6f)));
        KnightSpeed = c.Bind("Vehicles", "KnightTopSpeed", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 4f)));
        KnightAccel = c.Bind("Vehicles", "KnightPower", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 5f)));
        KnightJump  = c.Bind("Vehicles", "KnightJump", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 4f)));
        NoDamage   = c.Bind("Vehicles", "NoDamageWhileDriving", true, "No damage to you while driving or riding.");
        SpeedMeter = c.Bind("Vehicles", "SpeedMeter", true, "Speed at the bottom of the screen while driving.");
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("pocket", "Vehicles", "POCKET", "Vehicle pocket (glider + Knight V)", true));
        add(new Cheat("upgrades", "Vehicles", "UPGRADES", "Vehicle upgrades", true) { OnChange = b => { if (!b) Restore(); } });
    }

    internal static void ApplyPreset(bool cart, int p)
    {
        // Rows are presets 0–3 and columns are speed, power, grip, jump. The cart uses columns 0–2
        // and the Knight V uses 0, 1 and 3. Example: p = 2 on the Knight V gives speed 2, power
        // 2.5, jump 1.6. Any p outside 0–3 throws. The new values change Update's key, so Apply
        // runs on the next frame.
        float[][] v = { new[] { 1f, 1f, 1f, 1f }, new[] { 1.5f, 1.6f, 1.2f, 1.3f }, new[] { 2f, 2.5f, 1.5f, 1.6f }, new[] { 3.5f, 4f, 0.6f, 2.5f } };
        var a = v[p];
        if (cart) { CartPreset.Value = p; CartSpeed.Value = a[0]; CartAccel.Value = a[1]; CartGrip.Value = a[2]; }
        else { KnightPreset.Value = p; KnightSpeed.Value = a[0]; KnightAccel.Value = a[1]; KnightJump.Value = a[3]; }
    }

    /// <summary>
    /// Clearing _carts makes the next Carts() call scan the scene again.
    /// </summary>
    internal static void Reset() { _lastHp = -1f; SpeedKmh = -1f; _carts = null; }

    // Pick up the placed glider / Knight V you're looking at (or standing next to).
    private static GameObject NearestPickup(float within, out int id)
    {
        id = -1;
        GameObject best = null;
        float bd = within;
        var p = LocalPlayer.Transform.position;
        // Only a collider whose root name has "Pickup" and either "KnightV", or "Glider" without
        // "Launcher", counts. bd starts at the radius and shrinks, so the nearest matching root
        // wins.
        foreach (var c in Physics.OverlapSphere(p, within))
        {
            Transform root = c.transform.root;
            var n = root.name;
            int vid = n.Contains("KnightV") ? KnightVId : n.Contains("Glider") && !n.Contains("Launcher") ? GliderId : -1;
            if (vid >= 0 && n.Contains("Pickup") && Vector3.Distance(p, root.position) is float d && d < bd)
            { bd = d; best = root.gameObject; id = vid; }
        }
        return best;
    }

    internal static bool PickUp()
    {
        if (SaveMgr.SaveType == Sons.Save.SaveGameType.MultiplayerClient) { Hud.Toast("Pocket works in single player / as host", 2f); return false; }
        if (Pocket.Count >= 4) { Hud.Toast("Pocket is full (4)", 1.5f); return false; }
        var obj = NearestPickup(4f, out int id);
        if (obj == null) { Hud.Toast("No glider or Knight V next to you", 1.5f); return false; }
        // The pickup object goes before its id is stored; the id decides which item TakeOut gives
        // back later.
        UnityEngine.Object.Destroy(obj);
        Pocket.Add(id);
        Hud.Toast($"{(id == GliderId ? "Glider" : "Knight V")} in your pocket", 2f);
        return true;
    }

    internal static bool TakeOut(int index)
    {
        if (index < 0 || index >= Pocket.Count) return false;
        int id = Pocket[index];
        var inv = LocalPlayer.Inventory;
        // Held items are stashed, then one item of the stored id is added. The pocket entry is
        // removed only after AddItem returns, so a throw there keeps the entry.
        inv.StashHeldItems(true, true);
        inv.AddItem(id, 1, false, false, null);
        Pocket.RemoveAt(index);
        Hud.Toast($"{(id == GliderId ? "Glider" : "Knight V")} in your hands · place it like normal", 2.5f);
        return true;
    }

    internal static bool CallBack()
    {
        var me = LocalPlayer.Transform;
        GameObject best = null;
        float bd = 3000f;
        // Scans every transform and only looks at scene roots whose names match. Ones within 3 m
        // are skipped because they are already close, and bd caps the reach at 3000 m.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (t.parent != null) continue;   // pickups live at the scene root
            var n = t.name;
            if (!n.Contains("KnightVPickup") && !(n.Contains("Glider") && n.Contains("Pickup"))) continue;
            float d = Vector3.Distance(me.position, t.position);
            if (d < bd && d > 3f) { bd = d; best = t.gameObject; }
        }
        if (best == null) { Hud.Toast("No placed glider / Knight V found", 2f); return false; }
        // The object goes 3 m in front of the player and 1 m up, and any leftover motion is
        // cleared.
        var pos = me.position + me.forward * 3f + Vector3.up;
        best.transform.position = pos;
        var rb = best.GetComponentInChildren<Rigidbody>();
        if (rb) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
        Hud.Toast($"Brought it {bd:0} m", 2f);
        return true;
    }

    // Golf cart brought to you
    private static GolfCartController[] _carts;
    private static float _cartsAt = -100f;

    private static GolfCartController[] Carts()
    {
        // The cart list is refreshed when missing or older than 15 s, so between scans it can hold
        // destroyed carts; NearestCart filters those out.
        if (_carts == null || Time.time - _cartsAt > 15f)
        { _carts = UnityEngine.Object.FindObjectsOfType<GolfCartController>(); _cartsAt = Time.time; }
        return _carts;
    }

    internal static GolfCartController NearestCart(float within)
    {
        GolfCartController best = null;
        float bd = within;
        var p = LocalPlayer.Transform.position;
        foreach (var c in Carts())
        {
            if (c == null || !c.isActiveAndEnabled) continue;
            float d = Vector3.Distance(p, c.transform.position);
            if (d < bd) { bd = d; best = c; }
        }
        return best;
    }

    internal static bool BringCart()
    {
        var cart = NearestCart(3000f);
        if (cart == null) { Hud.Toast("No golf cart found", 2f); return false; }
        var me = LocalPlayer.Transform;
        var pos = me.position + me.forward * 4f;
        // A ray from 10 m above the spot, 30 m long, finds ground anywhere from 10 m above to 20 m
        // below it. The cart is set 0.6 m above the hit; with no hit the flat spot in front is
        // used.
        if (Physics.Raycast(pos + Vector3.up * 10f, Vector3.down, out var hit, 30f))
            pos = hit.point + Vector3.up * 0.6f;
        var rb = cart.GetComponentInChildren<Rigidbody>();
        if (rb) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; rb.position = pos; }
        cart.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(me.forward));
        Hud.Toast("Golf cart brought to you", 2f);
        return true;
    }

    internal static bool Flip()
    {
        var me = LocalPlayer.Transform;
        // A cart within 8 m comes first. Otherwise the first collider within 6 m whose root name
        // has "KnightV" is used.
        var target = NearestCart(8f)?.transform;
        if (target == null)
            foreach (var c in Physics.OverlapSphere(me.position, 6f))
                if (c.transform.root.name.Contains("KnightV")) { target = c.transform.root; break; }
        if (target == null) { Hud.Toast("Nothing to flip nearby", 1.5f); return false; }
        // Only the heading is kept. If the forward is almost vertical (horizontal length under
        // 0.1), world forward is used instead so LookRotation gets a valid direction. The vehicle
        // is lifted 1.2 m and set upright.
        var f = Vector3.ProjectOnPlane(target.forward, Vector3.up);
        if (f.sqrMagnitude < 0.01f) f = Vector3.forward;
        var rb = target.GetComponentInChildren<Rigidbody>();
        var pos = target.position + Vector3.up * 1.2f;
        if (rb != null)
        {
            rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero;
            rb.position = pos; rb.rotation = Quaternion.LookRotation(f, Vector3.up);
        }
        target.SetPositionAndRotation(pos, Quaternion.LookRotation(f, Vector3.up));
        Hud.Toast("Flipped back up", 1.5f);
        return true;
    }

    internal static void Update(bool keysFree)
    {
        bool pocket = Cheats.Get("pocket").On;
        bool up = Cheats.Get("upgrades").On;
        if (keysFree)
        {
            if (pocket && Features.KeyDown(PickKey)) PickUp();
            if (up && Features.KeyDown(FlipKey)) Flip();
        }
        if (up)
        {
            // The key joins all seven multipliers. Any change, or 60 s passing, runs Apply again,
            // which also reaches definitions and carts that appear later.
            string key = $"{CartSpeed.Value}|{CartAccel.Value}|{CartGrip.Value}|{CartLights.Value}|{KnightSpeed.Value}|{KnightAccel.Value}|{KnightJump.Value}";
            if (key != _appliedKey || Time.time > _nextApply)
            { _appliedKey = key; _nextApply = Time.time + 60f; Apply(); }
        }
        else
        {
            // With the key cleared, turning upgrades back on applies right away. Restoring the
            // values is done by the cheat's OnChange.
            _appliedKey = null;
        }

        SpeedKmh = -1f;
        bool inCart = LocalPlayer.IsInGolfCart;
        if (inCart || KnightActive(out _))
        {
            Rigidbody rb = null;
            // The cart body is found once, as the nearest cart within 6 m, and reused until the
            // player leaves the vehicle.
            if (inCart) { if (_driveRb == null) _driveRb = NearestCart(6f)?.GetComponentInChildren<Rigidbody>(); rb = _driveRb; }
            else if (KnightActive(out var k)) rb = k._rigidbody;
            // Example: 10 m/s × 3.6 = 36 km/h.
            if (rb != null) SpeedKmh = rb.velocity.magnitude * 3.6f;   // 3.6 = m/s → km/h
            if (up && SpeedMeter.Value && SpeedKmh >= 0f) Hud.Tag($"<b><color=#c4a8ff>{SpeedKmh:0}</color></b> km/h");
            if (up && NoDamage.Value)
            {
                var v = LocalPlayer.Vitals;
                float hp = v._health._currentValue;
                // Any drop below the last seen health is undone, and otherwise the baseline
                // follows health, so healing raises it. Example: last 80, now 65 → health is set
                // back to 80. The first frame only records a baseline.
                if (_lastHp > 0f && hp < _lastHp) { v._health._currentValue = _lastHp; v._targetHealth = _lastHp; }
                else _lastHp = hp;
                FallGuard.Set("drive", true);
            }
            // VelocityChange adds 12 m/s along the Knight V's forward at once, whatever its mass.
            if ((up && KnightActive(out var kb)) && keysFree && Input.GetKeyDown(BoostKey.Value)
                && kb._rigidbody != null)
                kb._rigidbody.AddForce(kb.transform.forward * 12f, ForceMode.VelocityChange);
        }
        else { _lastHp = -1f; _driveRb = null; FallGuard.Set("drive", false); }
    }

    private static float _kvaAt = -100f;

    internal static bool KnightActive(out PlayerKnightVAction act)
    {
        act = null;
        try
        {
            // Unity's == makes a destroyed component compare as null. While none is found, the
            // search repeats at most every 10 s and includes inactive children.
            if (_kva == null && Time.time - _kvaAt > 10f)
            { _kvaAt = Time.time; _kva = LocalPlayer.Transform.GetComponentInChildren<PlayerKnightVAction>(true); }
            act = _kva;
            // Counts only when the component exists, is enabled and reports itself active.
            return act != null && act.isActiveAndEnabled && act.IsActive();
        }
        catch { _kva = null; return false; }
    }

    internal static void FixedUpdate()
    {
    }

    // originals are kept per vehicle definition and handed back when off
    private static readonly Dictionary<nint, float[]> _cartOrig = new();
    /// <summary>
    /// Each original is captured the first time a definition is seen, so multipliers always scale
    /// the game's value and never stack. Example: base 20 × 1.5 = 30, and changing to 2 gives 40,
    /// not 60.
    /// </summary>
    private static readonly Dictionary<nint, float[]> _knightOrig = new();

    // original brightness kept per cart lamp
    private static readonly Dictionary<nint, float> _lightOrig = new();

    // find the public float property holding this value by name and read/write it
    private static PropertyInfo Prop(object o, string name) =>
        o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
         .FirstOrDefault(p => p.PropertyType == typeof(float) && (p.Name == name || p.Name.Contains("_" + name + "_")));

    /// <summary>
    /// A missing property reads as 0 and is never written, so a name that matches nothing stores 0
    /// and leaves the object as it was. A match is an exact name or one containing "_name_".
    /// </summary>
    internal static float GetF(object o, string name) { var p = Prop(o, name); return p != null ? (float)p.GetValue(o) : 0f; }
    internal static void SetF(object o, string name, float v) { var p = Prop(o, name); if (p != null && p.CanWrite) p.SetValue(o, v); }

    private static void Apply()
    {
        // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, so the shared
        // definitions change too.
        foreach (var d in Resources.FindObjectsOfTypeAll<GolfCartControllerDefinition>())
        {
            if (d == null) continue;
            if (!_cartOrig.TryGetValue(d.Pointer, out var o))
            { o = new[] { d.AccelerationMaxSpeed, d.TorqueCurveMultiplier, d.TorqueCurveBoostMultiplier, d.GravityForce, d.SteeringMaxSpeed }; _cartOrig[d.Pointer] = o; }
            d.AccelerationMaxSpeed = o[0] * CartSpeed.Value;
            d.TorqueCurveMultiplier = o[1] * CartAccel.Value;
            // Boost torque follows the same power multiplier as normal torque.
            d.TorqueCurveBoostMultiplier = o[2] * CartAccel.Value;
            d.GravityForce = o[3] * CartGrip.Value;
            // Steering speed is only ever raised. A top-speed multiplier of 0.5 keeps the original
            // steering, and 2 doubles it.
            d.SteeringMaxSpeed = o[4] * Mathf.Max(1f, CartSpeed.Value);
        }
        foreach (var d in Resources.FindObjectsOfTypeAll<KnightVControlDefinition>())
        {
            if (d == null) continue;
            if (!_knightOrig.TryGetValue(d.Pointer, out var o))
            { o = new[] { GetF(d, "MaxVelocity"), GetF(d, "MaxForwardAcceleration"), GetF(d, "JumpForce") }; _knightOrig[d.Pointer] = o; }
            SetF(d, "MaxVelocity", o[0] * KnightSpeed.Value);
            SetF(d, "MaxForwardAcceleration", o[1] * KnightAccel.Value);
            SetF(d, "JumpForce", o[2] * KnightJump.Value);
        }

        // the lamps on the golf carts
        foreach (var c in Carts())
        {
            if (c == null) continue;
            foreach (var li in c.GetComponentsInChildren<Light>(true))
            {
                // Lamps are found even in inactive children, and each lamp keeps its own original
                // intensity.
                if (!_lightOrig.TryGetValue(li.Pointer, out var o)) { o = li.intensity; _lightOrig[li.Pointer] = o; }
                li.intensity = o * CartLights.Value;
            }
        }
    }

    internal static void Restore()
    {
        // Only objects with a stored original are touched. The stored values stay, so a later
        // Apply scales from the same bases.
        foreach (var d in Resources.FindObjectsOfTypeAll<GolfCartControllerDefinition>())
            if (d != null && _cartOrig.TryGetValue(d.Pointer, out var o)) { d.AccelerationMaxSpeed = o[0]; d.TorqueCurveMultiplier = o[1]; d.TorqueCurveBoostMultiplier = o[2]; d.GravityForce = o[3]; d.SteeringMaxSpeed = o[4]; }
        foreach (var d in Resources.FindObjectsOfTypeAll<KnightVControlDefinition>())
            if (d != null && _knightOrig.TryGetValue(d.Pointer, out var o)) { SetF(d, "MaxVelocity", o[0]); SetF(d, "MaxForwardAcceleration", o[1]); SetF(d, "JumpForce", o[2]); }
        // the glow goes back to how the game left it
        foreach (var c in Carts())
        {
            if (c == null) continue;
            foreach (var li in c.GetComponentsInChildren<Light>(true))
                if (_lightOrig.TryGetValue(li.Pointer, out var o)) li.intensity = o;
        }
    }

    /// <summary>
    /// One file per save id, in SaveMgr.DataDir.
    /// </summary>
    private static string FileFor(string id) => System.IO.Path.Combine(SaveMgr.DataDir, id + "-pocket.txt");

    internal static void OnGameSaved(string id)
    {
        // Written as comma-joined ids, for example "626,630"; an empty pocket writes an empty
        // file.
        if (!string.IsNullOrEmpty(id))
            System.IO.File.WriteAllText(FileFor(id), string.Join(",", Pocket));
    }

    internal static void OnWorldLoaded(string id)
    {
        // Cleared first, so a world with no id or no file starts with an empty pocket. Entries
        // that are not numbers are skipped.
        Pocket.Clear();
        if (string.IsNullOrEmpty(id)) return;
        var f = FileFor(id);
        if (!System.IO.File.Exists(f)) return;
        foreach (var s in System.IO.File.ReadAllText(f).Split(',', StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(s, out int v)) Pocket.Add(v);
    }
}
