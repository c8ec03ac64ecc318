// Test helper: the plug-in started once, as the example starts it, with HOME and the config in a temporary folder.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NebulaMenu.Tests;

internal static class World
{
    internal static readonly string Home = Path.Combine(Path.GetTempPath(), "nebula-tests-" + Environment.ProcessId);
    private static bool _started;

    internal static void Start()
    {
        if (_started) return;
        _started = true;
        Environment.SetEnvironmentVariable("HOME", Home);
        Example.Host.Start(Path.Combine(Home, "BepInEx", "config"));
    }

    /// <summary>Back to the title with no cheat on, then save id loaded and run past the world hooks (3 s) and the restore (4 s).</summary>
    internal static void Load(int id = 1)
    {
        Start();
        if (Menu.IsOpen) Run("key Insert");
        Run("title");
        Settings.SavedCheats.Value = "";
        Run("load " + id);
        Run("wait 4.5");
    }

    internal static string Run(string command) => Example.Host.Run(command);

    /// <summary>Opens the menu on a page.</summary>
    internal static void Open(string page)
    {
        if (!Menu.IsOpen) Run("key Insert");
        Assert.Equal("", Run("click " + page));
    }

    internal static void Click(string text) => Assert.Equal("", Run("click " + text));

    internal static bool Shows(string text) => StandIn.Drawn.Any(d => d.Text.Contains(text));

    internal static Cheat Cheat(string id) => Cheats.Get(id);

    /// <summary>The screen rect of what the last frame drew as exactly that text (tags stripped).</summary>
    internal static Rect At(string text) => StandIn.Drawn.First(d => Regex.Replace(d.Text, "<[^>]+>", "").Trim() == text).Rect;

    /// <summary>Clicks the button drawn as that text on the line of the row drawn as row.</summary>
    internal static void ClickRow(string row, string button)
    {
        var r = At(row);
        StandIn.ClickAt(StandIn.Drawn.First(d => d.Text == button && d.Rect.yMax > r.y && d.Rect.y < r.yMax).Rect.center);
        StandIn.Frame();
    }

    /// <summary>Clicks the slider of the row drawn as row at that fraction of its 150 px track.</summary>
    internal static void Slide(string row, float f)
    {
        var r = At(row);
        StandIn.ClickAt(new Vector2(r.xMax - 60 + 150 * f, r.y + 9.5f));
        StandIn.Frame();
    }
}

/// <summary>Compares float pairs and triples to 0.001.</summary>
internal sealed class Approx : System.Collections.Generic.IEqualityComparer<(float, float)>, System.Collections.Generic.IEqualityComparer<(float, float, float)>
{
    private static bool Near(float a, float b) => System.Math.Abs(a - b) < 0.001f;
    public bool Equals((float, float) a, (float, float) b) => Near(a.Item1, b.Item1) && Near(a.Item2, b.Item2);
    public bool Equals((float, float, float) a, (float, float, float) b) => Near(a.Item1, b.Item1) && Near(a.Item2, b.Item2) && Near(a.Item3, b.Item3);
    public int GetHashCode((float, float) o) => 0;
    public int GetHashCode((float, float, float) o) => 0;
}
