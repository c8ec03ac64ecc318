using System.Collections.Generic;
using HarmonyLib;
using TheForest.Utils;

namespace NebulaMenu;

// Keeps track of who currently wants fall damage held off, e.g. vehicles ("drive") and NoFall ("nofall").
internal static class FallGuard
{
    /// <summary>
    /// Holders is a set, so one name added twice needs only one removal. The guard stays active
    /// while any holder remains.
    /// </summary>
    internal static void Set(string who, bool on) { if (on) Holders.Add(who); else Holders.Remove(who); }
    internal static bool Active => Holders.Count > 0;
    internal static float Original => _orig;

    private static readonly HashSet<string> Holders = new();
    private static float _orig = -1f;
    private static nint _fp;

}
