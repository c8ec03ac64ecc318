using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace NebulaMenu;

internal static class Settings
{
    internal static ConfigEntry<KeyCode> OpenKey = null!;
    internal static ConfigEntry<bool> Remember = null!;
    internal static ConfigEntry<float> Scale = null!;
    internal static ConfigEntry<float> SeeThrough = null!;
    internal static ConfigEntry<bool> PauseWhileOpen = null!;
    internal static ConfigEntry<bool> ShowNote = null!;
    internal static ConfigEntry<float> RunSpeed = null!;
    internal static ConfigEntry<string> SavedCheats = null!;
    internal static ConfigEntry<string> Spots = null!;
    internal static ConfigEntry<string> Favourites = null!;

    internal static void Bind(ConfigFile c)
    {
        // Only the "Menu" section is listed for this plug-in on the Mods page.
        OpenKey = c.Bind("Menu", "OpenKey", KeyCode.Insert, "Opens and closes the menu.");
        Remember = c.Bind("Menu", "RememberCheats", true, "Switch the cheats that were on back on in the next world.");
        Scale = c.Bind("Menu", "Size", 1f, new ConfigDescription("Menu size.", new AcceptableValueRange<float>(0.7f, 1.6f)));
        SeeThrough = c.Bind("Menu", "SeeThrough", 0f, new ConfigDescription("How see-through the menu is.", new AcceptableValueRange<float>(0f, 0.6f)));
        PauseWhileOpen = c.Bind("Menu", "PauseWhileOpen", false, "Pause the game while the menu is open.");
        ShowNote = c.Bind("Menu", "ShowCheatsNote", true, "Small note on screen listing the cheats that are on.");
        RunSpeed = c.Bind("Movement", "RunSpeed", 1f, new ConfigDescription("Run speed multiplier.", new AcceptableValueRange<float>(1f, 3f)));
        // Ids of the cheats that are on, comma-separated; the spots and favourites have their own formats.
        SavedCheats = c.Bind("Cheats", "On", "", "Cheats that were on.");
        Spots = c.Bind("Teleport", "Spots", "", "Saved spots: name;x;y;z|...");
        Favourites = c.Bind("Items", "Favourites", "", "Favourite item ids, comma-separated.");
    }

    /// <summary>The names in a comma-separated setting.</summary>
    internal static List<string> Names(ConfigEntry<string> e) =>
        e.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>Adds or removes one name, keeping the names in the order of all: "Food,Ammo" with Crafting on is "Food,Crafting,Ammo".</summary>
    internal static void PutName(ConfigEntry<string> e, string[] all, string name, bool on)
    {
        var l = Names(e);
        l.Remove(name);
        if (on) l.Add(name);
        e.Value = string.Join(",", all.Where(l.Contains));
    }
}
