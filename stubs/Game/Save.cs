// Stand-in for the host game's saving and loading (Sons.Save) and its JSON file helper (Endnight.Utilities).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Endnight.Utilities;
using GameStandIn;
using Sons.Environment;
using TheForest;
using TheForest.Utils;
using UnityEngine;

namespace Endnight.Utilities
{
    public static class JsonFile
    {
        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, IncludeFields = true };

        public static void Write<T>(string path, T value) => File.WriteAllText(path, JsonSerializer.Serialize(value, Options));

        public static T Read<T>(string path) => JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options);
    }
}

namespace Sons.Save
{
    public enum SaveGameType
    {
        SinglePlayer = 0,
        Multiplayer = 1,
        MultiplayerClient = 2,
    }

    // What SaveData.json holds.
    internal sealed class SaveData
    {
        public int SaveId;
        public string GameName;
        public string Type;
        public float X, Y, Z, Yaw;
        public float Health;
        public int Day, Hours, Minutes;
        public string Weather;
        public List<int[]> Bag = new();
    }

    // Saves live in the saves folder the plug-in's SaveMgr.SaveRoot computes: <saves>/<account digits>/SinglePlayer|Multiplayer/<id>.
    public static class SaveGameManager
    {
        public const string DefaultAccount = "76561190000000001";

        private static int _loadedId;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load(int saveId, SaveGameType saveGameType) => LoadWorld(saveId, saveGameType);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load(uint saveId, SaveGameType saveGameType) => LoadWorld((int)saveId, saveGameType);

        // Writes "<name, spaces as _>_<HH>_<mm>_<ss>.name" (replacing the old marker) and SaveData.json with the
        // player's position, health, the clock, the weather and the bag (with the right-hand item). Id 0 saves the loaded save.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Save(SaveGameType saveGameType, string gameName, int saveId)
        {
            if (!LocalPlayer.IsInWorld || LocalPlayer.Transform == null) throw new System.InvalidOperationException("no world to save");
            if (saveGameType == SaveGameType.MultiplayerClient) return;
            if (saveId == 0) saveId = _loadedId;
            if (saveId == 0) throw new System.InvalidOperationException("no save id");
            string dir = Folder(saveId, saveGameType);
            Directory.CreateDirectory(dir);
            foreach (var old in Directory.GetFiles(dir, "*.name")) File.Delete(old);
            // A name that already ends in a time ("My Camp 12:30:05") gets the new time in its place.
            string name = string.IsNullOrEmpty(gameName) ? "Save" : Regex.Replace(gameName, @"[ _]\d\d[:_]\d\d[:_]\d\d$", "");
            foreach (var ch in Path.GetInvalidFileNameChars()) name = name.Replace(ch, '_');
            var now = System.DateTime.Now;
            File.WriteAllText(Path.Combine(dir, $"{name.Replace(' ', '_')}_{now:HH}_{now:mm}_{now:ss}.name"), gameName ?? "");

            var t = LocalPlayer.Transform;
            var tod = TimeOfDayHolder.GetTimeOfDay();
            var data = new SaveData
            {
                SaveId = saveId, GameName = gameName, Type = saveGameType.ToString(),
                X = t.position.x, Y = t.position.y, Z = t.position.z, Yaw = t.eulerAngles.y,
                Health = LocalPlayer.Vitals != null ? LocalPlayer.Vitals._health._currentValue : 0f,
                Day = tod.Days, Hours = tod.Hours, Minutes = tod.Minutes, Weather = DebugConsole.Weather,
            };
            var inv = LocalPlayer.Inventory;
            if (inv != null)
            {
                // The right-hand item is saved as if put back into the bag.
                foreach (var (id, count) in inv.Bag())
                    data.Bag.Add(new[] { id, count + (id == inv.RightHandItemId ? 1 : 0) });
                if (!inv.IsRightHandEmpty() && inv.AmountOf(inv.RightHandItemId) == 0) data.Bag.Add(new[] { inv.RightHandItemId, 1 });
            }
            JsonFile.Write(Path.Combine(dir, "SaveData.json"), data);
            _loadedId = saveId;
        }

        // Lays out the stand-in world, then puts back what the save's SaveData.json holds, when there is one.
        private static void LoadWorld(int saveId, SaveGameType saveGameType)
        {
            _loadedId = saveId;
            Scene.Layout();
            string file = Path.Combine(Folder(saveId, saveGameType), "SaveData.json");
            if (saveId == 0 || !File.Exists(file)) return;
            var d = JsonFile.Read<SaveData>(file);
            if (d == null) return;
            LocalPlayer.Transform.SetPositionAndRotation(new Vector3(d.X, d.Y, d.Z), Quaternion.Euler(0f, d.Yaw, 0f));
            var v = LocalPlayer.Vitals;
            v._health._currentValue = Mathf.Clamp(d.Health, 0f, v._health._max);
            v._targetHealth = v._health._currentValue;
            TimeOfDayHolder.SetDirect(d.Day, d.Hours, d.Minutes, 0, 0, true, -1f, null, false);
            if (!string.IsNullOrEmpty(d.Weather)) DebugConsole.Weather = d.Weather;
            var inv = LocalPlayer.Inventory;
            inv.ClearBag();
            foreach (var e in d.Bag) if (e != null && e.Length == 2) inv.AddItem(e[0], e[1], false, true, null);
        }

        // The save's folder: under the account folder the loaded plug-in finds for this save (its SaveMgr.SaveRoot,
        // looked up by reflection so that this stand-in spells no folder name of the host game's own), else under a
        // default account folder in the saves folder it names.
        internal static string Folder(int saveId, SaveGameType type)
        {
            var saveRoot = System.Type.GetType("NebulaMenu.SaveMgr, NebulaMenu")
                .GetMethod("SaveRoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            string root = (string)saveRoot.Invoke(null, new object[] { saveId.ToString() });
            if (!Path.GetFileName(root).All(char.IsDigit)) root = Path.Combine(root, DefaultAccount);
            return Path.Combine(root, type == SaveGameType.Multiplayer ? "Multiplayer" : "SinglePlayer", saveId.ToString());
        }
    }
}
