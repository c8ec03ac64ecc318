// Stand-in for the host game's item database (Sons.Items.Core) and its item ids (TheForest.Items).
using System;
using TheForest.Items;
using UnityEngine;

namespace Sons.Items.Core
{
    [Flags]
    public enum Types
    {
        None = 0,
        Clothing = 2,
        Material = 4,
        Food = 8,
        Ammo = 32,
        Projectile = 64,
        Melee = 512,
        Ranged = 4096,
        Armour = 16384,
        Tool = 32768,
    }

    public class ItemUiData
    {
        public string _title;
        public Texture2D _icon;
    }

    public class ItemData
    {
        public int _id;
        public string _name;
        public Types _type;
        public int _maxAmount;
        public ItemUiData _uiData;
    }

    // The items of the loaded world; Items is null until a save is loaded.
    public static class ItemDatabaseManager
    {
        public static Il2CppSystem.Collections.Generic.List<ItemData> Items;

        public static ItemData ItemById(int id)
        {
            if (Items == null) return null;
            for (int i = 0; i < Items.Count; i++) if (Items[i]._id == id) return Items[i];
            return null;
        }

        // Fills the database (called when a save is loaded). A null title falls back to the name.
        internal static void Load()
        {
            // This database holds only the 18 items added below, each with a blank 32×32 texture
            // as its icon, whereas the game's database holds its full item set with drawn icons.
            Items = new Il2CppSystem.Collections.Generic.List<ItemData>();
            Add(ItemIds.Log, "Log", "Log", Types.Material, 2);
            Add(ItemIds.LogThreeQuarter, "LogThreeQuarter", "¾ Log", Types.Material, 2);
            Add(ItemIds.LogHalf, "LogHalf", "Half log", Types.Material, 2);
            Add(ItemIds.LogQuarter, "LogQuarter", "Quarter log", Types.Material, 2);
            Add(ItemIds.Plank, "Plank", "Plank", Types.Material, 2);
            Add(ItemIds.PlankThreeQuarter, "PlankThreeQuarter", "¾ Plank", Types.Material, 2);
            Add(ItemIds.PlankHalf, "PlankHalf", "Half plank", Types.Material, 2);
            Add(ItemIds.PlankQuarter, "PlankQuarter", "", Types.Material, 2);
            Add(ItemIds.Stone, "Stone", "Stone", Types.Material, 1);
            Add(ItemIds.Bow, "Bow", "Bow", Types.Ranged, 1);
            Add(ItemIds.Arrow, "Arrow", "Arrows", Types.Ammo, 40);
            Add(ItemIds.Crossbow, "Crossbow", "Crossbow", Types.Ranged, 1);
            Add(ItemIds.EnergyBar, "EnergyBar", "Energy Bar", Types.Food, 10);
            Add(ItemIds.HideArmour, "HideArmour", "Hide Armour", Types.Armour, 5);
            Add(ItemIds.Rope, "Rope", "Rope", Types.Material, 20);
            Add(ItemIds.Radio, "Radio", null, Types.None, 1);
            Add(ItemIds.Glider, "Glider", "Glider", Types.Tool, 1);
            Add(ItemIds.KnightV, "KnightV", "Knight V", Types.Tool, 1);
        }

        internal static void Unload()
        {
            if (Items != null) foreach (var d in Items) if (d._uiData?._icon != null) UnityEngine.Object.Destroy(d._uiData._icon);
            Items = null;
        }

        private static void Add(int id, string name, string title, Types type, int max)
        {
            var icon = new Texture2D(32, 32) { name = name + "Icon" };
            Items.Add(new ItemData { _id = id, _name = name, _type = type, _maxAmount = max, _uiData = new ItemUiData { _title = title, _icon = icon } });
        }

        // The title the player sees (the name when the title is empty).
        internal static string Title(int id)
        {
            var d = ItemById(id);
            if (d == null) return "#" + id;
            return string.IsNullOrEmpty(d._uiData?._title) ? d._name : d._uiData._title;
        }
    }
}

namespace TheForest.Items
{
    // Ids of the items the stand-in world uses.
    public static class ItemIds
    {
        public const int Log = 78, LogThreeQuarter = 409, LogHalf = 408, LogQuarter = 406;
        public const int Plank = 395, PlankThreeQuarter = 578, PlankHalf = 577, PlankQuarter = 576;
        public const int Stone = 640, Bow = 443, Arrow = 507, Crossbow = 365, EnergyBar = 434, HideArmour = 519;
        public const int Rope = 403, Radio = 590, Glider = 626, KnightV = 630;
    }
}
