using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sons.Items.Core;

namespace NebulaMenu;

/// <summary>The host game's item list for the Items page, with categories and favourites.</summary>
internal static class Items
{
    internal static readonly List<ItemEntry> List = new();
    /// <summary>The same sections as the backpack's quick jump, then everything else.</summary>
    internal static readonly string[] CatNames = { "Weapons", "Food", "Crafting", "Clothes", "Ammo", "Other" };
    internal static readonly string[] Cats = new[] { "All", "Favourites" }.Concat(CatNames).ToArray();

    /// <summary>Fills List once from the item database; false while the database is not there yet.</summary>
    internal static bool Load()
    {
        if (List.Count > 0) return true;
        var db = ItemDatabaseManager.Items;
        if (db == null) return false;
        foreach (var d in db)
        {
            if (d == null || string.IsNullOrEmpty(d._name)) continue;
            string title = string.IsNullOrWhiteSpace(d._uiData?._title) ? Spaced(d._name) : d._uiData._title;
            List.Add(new ItemEntry { Id = d._id, Title = title, Lower = title.ToLowerInvariant(), Cat = Category((int)d._type), Icon = d._uiData?._icon });
        }
        List.Sort((a, b) => string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase));
        return List.Count > 0;
    }

    /// <summary>
    /// The first section whose bits the item type has, in Backpack.QuickJump's order: type 4 (crafting) is
    /// "Crafting", but 4 | 8 is "Food" since food comes first.
    /// </summary>
    internal static string Category(int t)
    {
        if ((t & 37376) != 0) return "Weapons";
        if ((t & 8) != 0) return "Food";
        if ((t & 4) != 0 && (t & 4104) == 0) return "Crafting";
        if ((t & 16386) != 0) return "Clothes";
        if ((t & 96) != 0) return "Ammo";
        return "Other";
    }

    internal static HashSet<int> Favs() =>
        Settings.Favourites.Value.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s, out int id) ? id : 0).Where(id => id != 0).ToHashSet();

    internal static void ToggleFav(int id)
    {
        var favs = Favs();
        if (!favs.Remove(id)) favs.Add(id);
        Settings.Favourites.Value = string.Join(",", favs.OrderBy(i => i));
    }

    /// <summary>"FingersMale" → "Fingers male", "energy_bar" → "Energy bar".</summary>
    internal static string Spaced(string name)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (c == '_') { sb.Append(' '); continue; }
            if (i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]))) sb.Append(' ');
            sb.Append(char.ToLowerInvariant(c));
        }
        var s = string.Join(" ", sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
    }
}
