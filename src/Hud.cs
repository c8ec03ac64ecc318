using System.Collections.Generic;
using UnityEngine;

namespace NebulaMenu;

/// <summary>What the player sees outside the menu: this frame's tag lines and one toast.</summary>
internal static class Hud
{
    internal static readonly List<string> Tags = new();
    internal static string ToastText;
    internal static float ToastUntil;

    internal static void BeginFrame() => Tags.Clear();
    internal static void Tag(string text) => Tags.Add(text);

    internal static void Toast(string text, float seconds)
    {
        ToastText = text;
        ToastUntil = Time.unscaledTime + seconds;
    }
}
