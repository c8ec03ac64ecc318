/*
 * Tracks which save the game loaded and last wrote, through Harmony hooks, and builds
 * save-anywhere, autosave and folder backups on that. Load prefixes record the save id and type.
 * The save postfix records the name and time, notifies Logs and Vehicles, and copies the save
 * folder into a timestamped backup. Update runs from the main loop: it fires the world-loaded
 * callbacks once after 3 seconds in a world, then handles the save key, autosave and the reminder.
 * SaveNow calls the game's own Save, which passes back through SavePostfix, so backups and the
 * "Saved" toast come from the hook for manual and automatic saves alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Sons.Ai.Vail;
using Sons.Save;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu
{
    /// <summary>Save anywhere (F6 / autosave), backups with one-click restore, and small safety features.</summary>
    internal static class SaveMgr
    {
        internal static ConfigEntry<KeyCode> Key;
        internal static ConfigEntry<bool> Auto;
        internal static ConfigEntry<bool> WaitSafe;
        internal static ConfigEntry<bool> Remind;
        internal static ConfigEntry<float> Every;

        /// <summary>
        /// Zero means no known save; CanSave and SaveFolder both depend on this.
        /// </summary>
        internal static int SaveId;
        internal static SaveGameType SaveType = SaveGameType.SinglePlayer;
        internal static string LastName;
        /// <summary>
        /// Measured in realtimeSinceStartup seconds.
        /// </summary>
        internal static float LastSaveTime = -1f;

        internal static string DataDir => Path.Combine(BepInEx.Paths.ConfigPath, "nebula-data");
        internal static string BackupDir => Path.Combine(DataDir, "backups");

        internal static void Bind(ConfigFile c)
        {
            Key = c.Bind("Save", "Key", KeyCode.F6, "Save anywhere.");
            Auto = c.Bind("Save", "Autosave", true, "Save on its own every few minutes.");
            Every = c.Bind("Save", "AutosaveMinutes", 10f, new ConfigDescription("Minutes between autosaves.", new AcceptableValueRange<float>(2f, 30f)));
            WaitSafe = c.Bind("Save", "WaitUntilSafe", true, "Autosave waits until you are not fighting, falling, flying or swimming.");
            Remind = c.Bind("Save", "Reminder", false, "Remind me when I have not saved for 20 minutes.");
            // The data folder is created when config is bound, before any backup is written.
            Directory.CreateDirectory(DataDir);
        }

        internal static void Patch(Harmony h)
        {
            // Remember which save id the game loads...
            foreach (var t in new[] { typeof(int), typeof(uint) })
            {
                // Both the int and the uint Load overloads are patched, each with a prefix of the
                // matching parameter type. Harmony fills prefix arguments by parameter name, so
                // saveId and saveGameType must match the game's names.
                var loadM = AccessTools.Method(typeof(SaveGameManager), nameof(SaveGameManager.Load), new[] { t, typeof(SaveGameType) });
                h.Patch(loadM, prefix: new HarmonyMethod(typeof(SaveMgr), t == typeof(int) ? nameof(LoadPrefixInt) : nameof(LoadPrefixUInt)));
            }
            // ...and react to every save.
            var saveM = AccessTools.Method(typeof(SaveGameManager), nameof(SaveGameManager.Save), new[] { typeof(SaveGameType), typeof(string), typeof(int) });
            h.Patch(saveM, postfix: new HarmonyMethod(typeof(SaveMgr), nameof(SavePostfix)));
            Plugin.L.LogInfo("Save: hooks on SaveGameManager.Load/Save OK");
        }
        private static void LoadPrefixInt(int saveId, SaveGameType saveGameType) { SaveId = saveId; SaveType = saveGameType; }
        private static void LoadPrefixUInt(uint saveId, SaveGameType saveGameType) { SaveId = (int)saveId; SaveType = saveGameType; }

        private static void SavePostfix(SaveGameType saveGameType, string gameName, int saveId)
        {
            try
            {
                // Saves on a multiplayer client are ignored, so they produce no id change, no
                // backup and no toast.
                if (saveGameType == SaveGameType.MultiplayerClient) return;
                // A zero id leaves the id already known in place.
                if (saveId != 0) SaveId = saveId;
                SaveType = saveGameType;
                LastName = gameName;
                LastSaveTime = Time.realtimeSinceStartup;
                // The id is turned into a string once, and the same string is passed to each
                // follow-up.
                string id = SaveId.ToString();
                Features.Safe("Logs save", () => Logs.OnGameSaved(id));
                Features.Safe("Vehicles save", () => Vehicles.OnGameSaved(id));
                Features.Safe("Backup", () => Backup(id));
                Hud.Toast("Saved ✓", 2.5f);
                Plugin.L.LogInfo($"Game saved: {saveGameType} '{gameName}' id {SaveId}");
            }
            catch (Exception ex) { Plugin.L.LogWarning("Save hook: " + ex.Message); }
        }

        /// <summary>
        /// Saving needs a known save id and must not be on a multiplayer client.
        /// </summary>
        internal static bool CanSave => SaveType != SaveGameType.MultiplayerClient && SaveId != 0;

        /// <summary>Folder of the loaded save.</summary>
        internal static string SaveFolder
        {
            get
            {
                if (SaveId == 0) return null;
                string root = SaveRoot(SaveId.ToString());
                // Any type other than Multiplayer maps to the SinglePlayer folder.
                string sub = SaveType == SaveGameType.Multiplayer ? "Multiplayer" : "SinglePlayer";
                return Path.Combine(root, sub, SaveId.ToString());
            }
        }

        /// <summary>steamID folder holding this save.</summary>
        internal static string SaveRoot(string save = null)
        {
            string lowLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "LocalLow", "Endnight", "SonsOfTheForest", "Saves");
            // If the Saves folder is missing, its path is still returned, and callers check
            // whether it exists.
            if (!Directory.Exists(lowLocal)) return lowLocal;
            // Only subfolders whose names are all digits count as roots.
            var roots = Directory.GetDirectories(lowLocal).Where(d => Path.GetFileName(d).All(char.IsDigit)).ToList();
            if (save != null)
                foreach (var r in roots)
                    if (Directory.Exists(Path.Combine(r, "SinglePlayer", save)) || Directory.Exists(Path.Combine(r, "Multiplayer", save))) return r;
            // With no save given, or no root containing it, the first root is used, or the base
            // folder if there is none.
            return roots.FirstOrDefault() ?? lowLocal;
        }

        internal static string Status = "";

        /// <summary>Called from the main loop: hotkey + autosave.</summary>
        internal static void Update(bool inWorld)
        {
            // Leaving the world resets the load hook, the timers and the save name for the next world.
            if (!inWorld) { _worldSince = -1f; _loadedHooks = false; LastName = null; return; }
            float now = Time.realtimeSinceStartup;
            // The first in-world frame starts both clocks, so autosave and the reminder count from
            // entering the world.
            if (_worldSince < 0f) { _worldSince = now; LastSaveTime = now; }

            // One-time world load hook.
            if (!_loadedHooks && now - _worldSince > 3f)
            {
                _loadedHooks = true;
                string id = SaveId == 0 ? "" : SaveId.ToString();
                Features.Safe("Logs load", () => Logs.OnWorldLoaded(id));
                Features.Safe("Vehicles load", () => Vehicles.OnWorldLoaded(id));
                Features.Safe("Look load", () => Look.OnWorldLoaded(id));
                Features.Safe("Kelvin names load", () => Helpers.OnWorldLoaded(id));
            }

            // Don't react to F6 while the menu is open.
            if (Features.KeysFree(Menu.IsOpen) && Features.KeyDown(Key)) SaveNow(false);

            // For example, with AutosaveMinutes 10 an autosave is due 600 seconds after the last
            // save.
            if (Auto.Value && CanSave && now > _nextAutoTry
                && now - LastSaveTime > Every.Value * 60f)
            {
                // While waiting for a safe moment, the check is retried at most every 5 seconds.
                _nextAutoTry = now + 5f;
                string warn = Unsafe();
                // With WaitUntilSafe off, the save happens regardless of the warning.
                if (warn == null || !WaitSafe.Value) SaveNow(true);
                else Status = "autosave waiting: " + warn;
            }
            // Reminds after 1200 seconds without a save, then again at most every 300 seconds. The
            // minutes are shown rounded to a whole number.
            if (Remind.Value && now - LastSaveTime > 1200f && now - _lastRemind > 300f)
            {
                _lastRemind = now;
                Hud.Toast($"Not saved for {(now - LastSaveTime) / 60f:0} min · F6 to save", 4f);
            }
        }
        /// <summary>
        /// A _worldSince of -1 means the first in-world frame has not happened yet.
        /// </summary>
        private static float _worldSince = -1f, _nextAutoTry, _lastRemind;
        private static bool _loadedHooks;

        /// <summary>Why an autosave should wait right now (null = safe).</summary>
        internal static string Unsafe()
        {
            // Checks run in order, and the first reason found is returned.
            if (Fly.Active) return "flying";
            if (LocalPlayer.IsGliding || LocalPlayer.IsInGolfCart) return "in a vehicle";
            var fp = LocalPlayer.FpCharacter;
            if (fp != null && !fp.Grounded) return "in the air";
            // && binds tighter than ||, so this reads as (AnimControl present and swimming) or
            // underwater.
            if (LocalPlayer.AnimControl != null && LocalPlayer.AnimControl.IsSwimming || LocalPlayer.IsUnderwater) return "swimming";
            if (LocalPlayer.Vitals._health._currentValue <= 0) return "dead";
            try
            {
                var list = VailActorManager._instance?._activeActors;
                var p = LocalPlayer.Transform.position;
                if (list != null)
                    for (int i = 0; i < list.Count; i++)
                    {
                        var a = list[i];
                        // Skips dead actors, animals, and the Robby and Virginia types.
                        if (a == null || a._isDead || a.ClassId == VailActorClassId.Animal || a.TypeId == VailActorTypeId.Robby || a.TypeId == VailActorTypeId.Virginia) continue;
                        // An enemy counts when it is within 40 units and in a combat-aware state.
                        if (Vector3.Distance(a.transform.position, p) < 40f && a.IsInCombatAwareState()) return "enemies nearby";
                    }
            }
            catch { }
            return null;
        }

        internal static bool SaveNow(bool auto)
        {
            // The _saving flag stops a second save from starting while one is in progress.
            if (_saving) return false;
            if (!CanSave) { Hud.Toast(SaveType == SaveGameType.MultiplayerClient ? "Only the host can save" : "Can't save yet", 2f); return false; }
            _saving = true;
            try
            {
                // The name falls back in order: last saved name, the name taken from the save
                // folder, then a fixed default.
                string name = LastName ?? NameFromFolder() ?? "Nebula save";
                SaveGameManager.Save(SaveType, name, SaveId);
                Status = auto ? $"autosaved {DateTime.Now:HH:mm}" : $"saved {DateTime.Now:HH:mm}";
                return true;
            }
            catch (Exception e) { Plugin.L.LogWarning("Save failed: " + e); Hud.Toast("Save failed", 2f); return false; }
            finally { _saving = false; }
        }
        private static bool _saving;

        private static string NameFromFolder()
        {
            var f = SaveFolder;
            if (f == null || !Directory.Exists(f)) return null;
            var file = Directory.GetFiles(f, "*.name").FirstOrDefault();
            if (file == null) return null;
            string n = Path.GetFileNameWithoutExtension(file);
            var p = n.Split('_');
            // The last three '_' parts are joined with ':' and the rest with spaces. For example,
            // "My_World_12_30_45" becomes "My World 12:30:45", and exactly three parts give a
            // leading space.
            if (p.Length >= 3) return string.Join(" ", p.Take(p.Length - 3)) + " " + string.Join(":", p.Skip(p.Length - 3));
            return string.Join(" ", p);
        }

        // ---------------- backups ----------------
        internal static void Backup(string id)
        {
            var src = SaveFolder;
            if (src == null || !Directory.Exists(src)) return;
            // The yyyy-MM-dd_HH-mm-ss folder names sort by time as plain strings. That lets the
            // prune below keep the newest 5 per save id by ordering names in descending order.
            string dir = Path.Combine(BackupDir, id, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(dir);
            // Only the top-level files of the save folder are copied, overwriting files with the
            // same name.
            foreach (var f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
            // prune to newest 5 per save id
            foreach (var old in Directory.GetDirectories(Path.Combine(BackupDir, id)).OrderByDescending(d => d).Skip(5))
                Directory.Delete(old, true);
        }

        /// <summary>
        /// Returns one entry per snapshot, grouped by save folder and newest first within each
        /// group. "-before-restore" folders appear here because they also sit in BackupDir.
        /// </summary>
        internal static List<(string save, string stamp, string path)> Backups()
        {
            var list = new List<(string, string, string)>();
            if (!Directory.Exists(BackupDir)) return list;
            foreach (var save in Directory.GetDirectories(BackupDir))
                foreach (var snap in Directory.GetDirectories(save).OrderByDescending(d => d))
                    list.Add((Path.GetFileName(save), Path.GetFileName(snap), snap));
            return list;
        }

        /// <summary>Copy a backup over the save folder, keeping the current files first.</summary>
        internal static string Restore(string save, string path)
        {
            // Looks for the save under SinglePlayer first, then Multiplayer.
            string dest = Path.Combine(SaveRoot(save), "SinglePlayer", save);
            if (!Directory.Exists(dest)) dest = Path.Combine(SaveRoot(save), "Multiplayer", save);
            if (!Directory.Exists(dest)) return "save folder not found";
            // The current files go to a separate "<save>-before-restore" folder, which the
            // five-snapshot prune in Backup does not touch.
            string keep = Path.Combine(BackupDir, save + "-before-restore", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(keep);
            foreach (var f in Directory.GetFiles(dest)) File.Copy(f, Path.Combine(keep, Path.GetFileName(f)), true);
            // Deleting first means that files missing from the backup are not left behind.
            foreach (var f in Directory.GetFiles(dest)) File.Delete(f);
            foreach (var f in Directory.GetFiles(path)) File.Copy(f, Path.Combine(dest, Path.GetFileName(f)), true);
            // Returns null on success, or a short error text.
            return null;
        }
    }
}
