using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Sons.Items.Core;

namespace NebulaMenu;

/// <summary>Carry more: bigger max stacks by category while the cheat is on, and an own max per item.</summary>
internal static class Carry
{
    internal static ConfigEntry<int> Mult = null!;
    internal static ConfigEntry<string> Cats = null!;
    internal static ConfigEntry<string> PerItem = null!;
    internal static readonly string[] MultNames = { "×2", "×3", "×5", "×10" };
    private static readonly int[] Mults = { 2, 3, 5, 10 };
    internal static string[] CatNames => Items.CatNames;

    /// <summary>The game's own max stack per item id, kept before anything is changed.</summary>
    private static readonly Dictionary<int, int> _normal = new();
    private static string _applied;
    private static object _appliedTo;

    internal static void Bind(ConfigFile c)
    {
        Mult = c.Bind("Carry", "Multiplier", 0, new ConfigDescription("0 = ×2, 1 = ×3, 2 = ×5, 3 = ×10", new AcceptableValueRange<int>(0, 3)));
        Cats = c.Bind("Carry", "Categories", "Food,Crafting,Ammo", "Item categories that carry more.");
        PerItem = c.Bind("Carry", "PerItem", "", "Own max per item: id:amount,...");
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("carry", "Inventory", "CARRY MORE", "Carry more", true));
    }

    internal static bool CatOn(int i) => Settings.Names(Cats).Contains(CatNames[i]);
    internal static void SetCat(int i, bool on) => Settings.PutName(Cats, CatNames, CatNames[i], on);

    internal static int NormalMax(int id)
    {
        if (_normal.TryGetValue(id, out int n)) return n;
        var d = ItemDatabaseManager.ItemById(id);
        if (d == null) return 0;
        return _normal[id] = d._maxAmount;
    }

    internal static Dictionary<int, int> PerItemMap()
    {
        var map = new Dictionary<int, int>();
        foreach (var p in PerItem.Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = p.Split(':');
            if (kv.Length == 2 && int.TryParse(kv[0], out int id) && int.TryParse(kv[1], out int v) && v > 0) map[id] = v;
        }
        return map;
    }

    /// <summary>0 goes back to normal.</summary>
    internal static void SetPerItem(int id, int n)
    {
        NormalMax(id);
        var map = PerItemMap();
        if (n > 0) map[id] = n; else map.Remove(id);
        PerItem.Value = string.Join(",", map.Select(kv => $"{kv.Key}:{kv.Value}"));
    }

    /// <summary>
    /// The rule: an own per-item value where one is set, else normal × the multiplier for a switched-on category
    /// while the cheat is on, else normal. One-of-a-kind items (normal 1 or less) stay as they are. Rope, normal
    /// 20, in "Crafting" at ×5 carries 100.
    /// </summary>
    internal static int MaxFor(int id, int normal, string cat, bool on, int mult, ICollection<string> cats, Dictionary<int, int> perItem)
    {
        if (normal <= 1) return normal;
        if (perItem.TryGetValue(id, out int own)) return own;
        return on && cats.Contains(cat) ? normal * mult : normal;
    }

    /// <summary>Work is done only when the switch, a setting or the item database changed.</summary>
    internal static void Update()
    {
        var db = ItemDatabaseManager.Items;
        if (db == null) return;
        bool on = Cheats.Get("carry").On;
        string key = $"{on}|{Mult.Value}|{Cats.Value}|{PerItem.Value}|{db.Count}";
        if (key == _applied && ReferenceEquals(db, _appliedTo)) return;
        _applied = key; _appliedTo = db;
        var cats = Settings.Names(Cats);
        var per = PerItemMap();
        int mult = Mults[Math.Clamp(Mult.Value, 0, Mults.Length - 1)];
        foreach (var d in db)
            if (d != null) d._maxAmount = MaxFor(d._id, NormalMax(d._id), Items.Category((int)d._type), on, mult, cats, per);
    }
}
