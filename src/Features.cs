/*
 * Sends the mod's setup, cheat registration, hooks and per-frame work on to the feature classes,
 * and wraps almost every call in Safe so one throwing feature is logged and skipped while the rest
 * still run. Update always runs the save, performance and backpack work. Outside a world it resets
 * several features and stops there. Inside a world it works out once whether action keys are free
 * and hands that to the features that read keys. FixedUpdate and LateUpdate pass on the physics
 * and late-frame steps in the same guarded way.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Sons.Construction;
using Sons.Gameplay;
using Sons.Input;
using Sons.StatSystem;
using TheForest.Items;
using TheForest.Items.Inventory;
using TheForest.Items.World;
using Endnight.Utilities;
using TheForest.Player.Movements;
using TheForest.UI;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

internal static class Features
{
    internal static void BindAll(ConfigFile c)
    {
        Fly.Bind(c);
        Carry.Bind(c);
        Logs.Bind(c);
        Water.Bind(c);
        Lighter.Bind(c);
        Aim.Bind(c);
        Backpack.Bind(c);
        Look.Bind(c);
        SaveMgr.Bind(c);
        Helpers.Bind(c);
        Vehicles.Bind(c);
        Perf.Bind(c);
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("fly", "Movement", "FLY", "Fly", true) { OnChange = Fly.OnSwitch });
        Carry.RegisterCheats(add);
        Logs.RegisterCheats(add);
        Water.RegisterCheats(add);
        Lighter.RegisterCheats(add);
        Aim.RegisterCheats(add);
        Helpers.RegisterCheats(add);
        Vehicles.RegisterCheats(add);
    }

    internal static void PatchAll(Harmony h)
    {
        Safe("Logs hooks", () => Logs.Patch(h));
        Safe("Save hooks", () => SaveMgr.Patch(h));
        Safe("Aim hooks", () => Aim.Patch(h));
    }

    // errors here should never be able to take the whole mod down again
    internal static void Safe(string what, Action a)
    {
        // A failure is counted per label, and the label is the key into _errors. TryGetValue
        // leaves n at 0 for a new label, so only the first three failures of a label are logged.
        // The fourth "Fly" exception just raises the count to 4. The counts are never cleared.
        try { a(); }
        catch (Exception e)
        {
            _errors.TryGetValue(what, out int n);
            if (n < 3) Plugin.L.LogWarning($"[{what}] {e.GetType().Name}: {e.Message}");
            _errors[what] = n + 1;
        }
    }

    internal static void Update(bool inWorld, bool menuOpen)
    {
        // Runs before any feature call in the frame, including the ones made outside a world.
        Hud.BeginFrame();
        Safe("Save", () => SaveMgr.Update(inWorld));
        Safe("Performance", () => Perf.Update(inWorld));
        Safe("Backpack", () => Backpack.Update(inWorld));
        // Out of the world, these features drop their per-world state, and the world-only features
        // below are not run.
        if (!inWorld)
        {
            Fly.Reset(); Logs.Reset(); Water.Reset(); Vehicles.Reset(); Look.Reset();
            return;
        }
        // Worked out once, so every feature in this frame sees the same answer.
        bool keysFree = KeysFree(menuOpen);
        Safe("Fly", () => Fly.Update(keysFree));
        Safe("Speed", Speed.Update);
        // The "nofall" holder is updated just before Tick, so Tick sees this frame's cheat state.
        // Vehicles sets its "drive" holder later in Update, so that change only reaches the
        // multiplier on the next frame's Tick.
        Safe("Fall guard", () => { Fly.ReleaseCheck(); FallGuard.Set("nofall", Cheats.Get("nofall").On); FallGuard.Tick(); });
        Safe("Carry", Carry.Update);
        Safe("Logs", () => Logs.Update(keysFree));
        Safe("Water", () => Water.Update(keysFree));
        Safe("Lighter", Lighter.Update);
        Safe("Aim", Aim.Update);
        Safe("Look", Look.Update);
        Safe("Helpers", Helpers.Update);
        Safe("Vehicles", () => Vehicles.Update(keysFree));
    }

    internal static void FixedUpdate()
    {
        Safe("Fly physics", Fly.FixedUpdate);
        Safe("Vehicles physics", Vehicles.FixedUpdate);
    }

    internal static void LateUpdate()
    {
        Safe("Aim late", Aim.LateUpdate);
        Safe("Lighter late", Lighter.LateUpdate);
        Safe("Helpers late", Helpers.LateUpdate);
    }

    // free to grab action keys: in the world, no menu/inventory, alive, no cursor
    internal static bool KeysFree(bool menuOpen)
    {
        if (menuOpen) return false;
        try
        {
            // If any of these game lookups throws, the catch below treats the keys as not free.
            if (LocalPlayer.IsInInventory) return false;
            if (Cursor.visible) return false;
            var v = LocalPlayer.Vitals;
            // When Vitals is missing, the player counts as alive; only a known health of zero or
            // less blocks the keys.
            if (v != null && v._health._currentValue <= 0f) return false;
        }
        catch { return false; }
        return true;
    }

    /// <summary>
    /// A binding of KeyCode.None never fires, so setting it to None turns the hotkey off.
    /// </summary>
    internal static bool KeyDown(ConfigEntry<KeyCode> k) => k.Value != KeyCode.None && Input.GetKeyDown(k.Value);

    private static readonly Dictionary<string, int> _errors = new();
}
