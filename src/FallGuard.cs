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

    /// <summary>
    /// Each frame: while Active the player's fall damage is held at 0, with the game's own value kept once in
    /// _orig; when no holder is left it goes back. A new player object starts over.
    /// </summary>
    internal static void Tick()
    {
        var fp = LocalPlayer.FpCharacter;
        if (fp == null) return;
        if (fp.Pointer != _fp) { _fp = fp.Pointer; _orig = -1f; }
        if (Active)
        {
            if (_orig < 0f) _orig = fp._fallDamageMultiplier;
            fp._fallDamageMultiplier = 0f;
        }
        else if (_orig >= 0f) { fp._fallDamageMultiplier = _orig; _orig = -1f; }
    }
}
