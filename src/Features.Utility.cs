/*
 * Stores named teleport spots in one config string and moves the player, recording the previous
 * position in Back before each jump so it can be returned to. NebulaMods looks up other loaded
 * plugins by GUID and hands back their General/Enabled config entry so they can be switched on and
 * off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using Sons.Ai.Vail;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu
{
    /// <summary>Saved teleport spots, teleporting to actors, and a way back to where you were.</summary>
    internal static class Teleport
    {
        /// <summary>
        /// Stays null until the first teleport made through this class.
        /// </summary>
        internal static Vector3? Back;

        /// <summary>Spots are stored as name;x;y;z entries separated by '|'.</summary>
        internal static List<Spot> Load()
        {
            var list = new List<Spot>();
            // Empty entries are skipped, and entries without four parts or with numbers that
            // cannot be parsed are dropped without notice.
            foreach (var entry in Settings.Spots.Value.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                var p = entry.Split(';');
                // The invariant culture keeps '.' as the decimal separator whatever the system
                // locale, matching the format Save writes.
                if (p.Length == 4
                    && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
                    && float.TryParse(p[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
                    list.Add(new Spot { Name = p[0], Pos = new Vector3(x, y, z) });
            }
            return list;
        }

        internal static void Save(List<Spot> list)
        {
            // '|' and ';' are removed from names so they cannot break the format; for example,
            // "A;B" is saved as "AB".
            Settings.Spots.Value = string.Join("|", list.Select(s =>
                $"{s.Name.Replace("|", "").Replace(";", "")};{s.Pos.x.ToString(CultureInfo.InvariantCulture)};{s.Pos.y.ToString(CultureInfo.InvariantCulture)};{s.Pos.z.ToString(CultureInfo.InvariantCulture)}"));
        }

        private static void RememberHere()
        {
            var t = LocalPlayer.Transform;
            // Back is left unchanged when there is no player transform.
            if (t != null) Back = t.position;
        }

        internal static void To(Vector3 pos)
        {
            RememberHere();
            PlayerTeleportUtil.GotoPosition(pos);
        }

        /// <summary>Teleport to the first living actor of that type.</summary>
        internal static bool ToActor(VailActorTypeId type)
        {
            var list = VailActorManager._instance?._activeActors;
            if (list == null) return false;
            for (int i = 0; i < list.Count; i++)
            {
                var a = list[i];
                // The first living actor of the type, in active-list order, is chosen.
                if (a == null || a._isDead || a.TypeId != type) continue;
                RememberHere();
                PlayerTeleportUtil.GotoTarget(a.gameObject, true);
                return true;
            }
            return false;
        }
    }

    /// <summary>The companion Nebula mods and their on/off switches.</summary>
    internal static class NebulaMods
    {
        /// <summary>The "General/Enabled" entry of a loaded plugin, or null.</summary>
        internal static ConfigEntry<bool> Entry(string guid)
        {
            try
            {
                // Returns null when the plugin is not loaded, is not a BasePlugin, has no such
                // entry, or the lookup throws.
                if (!IL2CPPChainloader.Instance.Plugins.TryGetValue(guid, out PluginInfo info)) return null;
                if (info.Instance is not BasePlugin plugin) return null;
                return plugin.Config.TryGetEntry<bool>("General", "Enabled", out var entry) ? entry : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Each plugin GUID is paired with the name shown to the user.
        /// </summary>
        internal static readonly (string Guid, string Name)[] Mods =
        {
            ("prironia.sotf.nebulafastbuild", "Nebula Fast Build"),
            ("prironia.sotf.nebulapickup", "Nebula Pick up (pick up any log)"),
            ("prironia.sotf.nebulaammo", "Nebula Ammo display"),
        };
    }
}
