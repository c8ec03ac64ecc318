// Test helper: the plug-in started once, as the example starts it, with HOME and the config in a temporary folder.
using System;
using System.IO;
using System.Linq;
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
}
