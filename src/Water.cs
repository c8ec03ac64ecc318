/*
 * Switches off water colliders, or with KeepWaterVisible off whole water objects, so the player
 * can build where water is. Update toggles the cheat on its key and decides whether water should
 * be off: always in mode 1, or in mode 0 within 2 s of Building() being true. SwitchOff records
 * each collider it disables in _off and each object it hides in _hidden, and Restore turns exactly
 * those back on. Turning the cheat off through OnChange also calls Restore.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Construction.Anim;
using Sons.Crafting.Structures;
using Sons.Inventory;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

internal static class Water
{
    internal static ConfigEntry<int> Mode = null!;   // 0 = auto, 1 = always
    internal static ConfigEntry<bool> KeepVisible = null!;
    internal static ConfigEntry<KeyCode> Key = null!;
    private static readonly List<Collider> _off = new();
    private static readonly List<GameObject> _hidden = new();
    private static bool _waterOff;
    /// <summary>
    /// _buildSeen starts at -100 so the 2 s window is closed at start-up.
    /// </summary>
    private static float _buildSeen = -100f, _nextScan;

    internal static void Bind(ConfigFile c)
    {
        Mode = c.Bind("Water", "Mode", 0, "0 = only while building (auto), 1 = always while the switch is on");
        KeepVisible = c.Bind("Water", "KeepWaterVisible", true, "Keep water visible; only switch off what blocks building.");
        Key = c.Bind("Water", "Key", KeyCode.LeftBracket, "Quick key for the switch.");
    }

    internal static void RegisterCheats(System.Action<Cheat> add)
    {
        add(new Cheat("water", "Building", "BUILD UNDERWATER", "Build underwater", true) { OnChange = b => { if (!b) Restore(); } });
    }

    // True while the water parts are switched off.
    internal static bool WaterOff => _waterOff;

    /// <summary>
    /// Drops the lists without turning anything back on.
    /// </summary>
    internal static void Reset() { _off.Clear(); _hidden.Clear(); _waterOff = false; }

    // True while the player is placing a structure or holding logs.
    internal static bool Building()
    {
        try
        {
            var crafting = Endnight.Types.SingletonBehaviour<StructureCraftingSystem>._instance;
            if (crafting != null && crafting.InBuildMode) return true;
            if (LocalPlayer.IsConstructing) return true;
            // HeldCount does not check the item type, so any held-only item counts as building; an
            // exception in any of these checks makes the result false.
            if (Logs.HeldCount > 0) return true;
        }
        catch { }
        return false;
    }

    internal static void Update(bool keysFree)
    {
        var water = Cheats.Get("water");
        if (keysFree && Features.KeyDown(Key))
        {
            Cheats.Set(water, !water.On);
            Hud.Toast("Build underwater: " + (water.On ? "ON" : "OFF"), 2f);
        }

        bool want = false;
        if (water.On)
        {
            if (Mode.Value == 1) want = true;
            else
            {
                if (Building()) _buildSeen = Time.time;
                want = Time.time - _buildSeen < 2f;
            }
        }
        // Rescans every 1.5 s while wanted to catch colliders that have become enabled since; Off
        // skips colliders that are already disabled, so none is added twice.
        if (want) { if (!_waterOff || Time.time > _nextScan) { SwitchOff(); _nextScan = Time.time + 1.5f; } }
        else if (_waterOff) Restore();

        if (_waterOff && Mode.Value == 0) Hud.Tag("<color=#c4a8ff>Building underwater</color>");
    }

    private static void SwitchOff()
    {
        _waterOff = true;
        // Only colliders that were enabled are recorded, so Restore never enables one that was off
        // before.
        void Off(Collider? col) { if (col != null && col.enabled) { col.enabled = false; _off.Add(col); } }
        if (!KeepVisible.Value)
        {
            // This path deactivates whole objects and returns early, leaving colliders untouched.
            foreach (var p in new[] { "/Lakes", "/Streams", "OceanZone", "Atmosphere/CrestOcean/Ocean Mask" })
            {
                var g = GameObject.Find(p);
                if (g != null && g.activeSelf) { g.SetActive(false); _hidden.Add(g); }
            }
            return;
        }
        // Keep water on screen, just switch off the zones that classify you as "in water"
        var lakes = GameObject.Find("/Lakes");
        if (lakes != null)
            for (int i = 0; i < lakes.transform.childCount; i++)
            {
                var lake = lakes.transform.GetChild(i);
                for (int j = 0; j < lake.childCount; j++)
                {
                    var z = lake.GetChild(j);
                    // In lakes only children named Zone_ or Surface_ are affected, while streams
                    // and the ocean lose every collider.
                    if (z.name.StartsWith("Zone_") || z.name.StartsWith("Surface_"))
                        foreach (var col in z.GetComponentsInChildren<Collider>(true)) Off(col);
                }
            }
        var streams = GameObject.Find("/Streams");
        if (streams != null) foreach (var col in streams.GetComponentsInChildren<Collider>(true)) Off(col);
        var ocean = GameObject.Find("OceanZone");
        if (ocean != null) foreach (var col in ocean.GetComponentsInChildren<Collider>(true)) Off(col);
    }

    internal static void Restore()
    {
        // Counted before the lists are cleared so the log line can report it; each object is
        // restored inside its own try so one failure doesn't stop the rest.
        int n = _off.Count + _hidden.Count;
        foreach (var col in _off) { try { if (col != null) col.enabled = true; } catch { } }
        foreach (var g in _hidden) { try { if (g != null) g.SetActive(true); } catch { } }
        _off.Clear(); _hidden.Clear();
        if (_waterOff) Plugin.L.LogInfo($"Water back ({n} parts restored)");
        _waterOff = false;
    }

    internal static int OffCount => _off.Count + _hidden.Count;
}
