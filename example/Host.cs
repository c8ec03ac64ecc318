// The host's part, as BepInEx and the host game do it: load the plug-ins, then run frames on commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using Sons.Save;
using TheForest.Utils;
using UnityEngine;

namespace Example;

public static class Host
{
    /// <summary>Points BepInEx at configDir, then loads the companion plug-in and the menu.</summary>
    public static void Start(string configDir)
    {
        Paths.ConfigPath = configDir;
        Directory.CreateDirectory(configDir);
        Load(new Companion.FastBuild());
        Load(new NebulaMenu.Plugin());
        StandIn.Frame();
    }

    private static void Load(BasePlugin plugin)
    {
        var meta = plugin.GetType().GetCustomAttribute<BepInPlugin>();
        IL2CPPChainloader.Instance.Plugins[meta.GUID] = new PluginInfo { Instance = plugin, Metadata = meta };
        plugin.Load();
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Run(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return "";
        string arg = parts.Length > 1 ? parts[1] : "";
        float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        var a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "load":
                // The game goes through the title between worlds.
                if (LocalPlayer.IsInWorld) Run("title");
                SaveGameManager.Load(int.Parse(arg), SaveGameType.SinglePlayer); StandIn.Frame(); break;
            case "title": GameStandIn.Scene.ToTitle(); StandIn.Frame(); break;
            case "key": foreach (var k in Keys(arg)) StandIn.Press(k); StandIn.Frame(); break;
            case "hold":
                var held = Keys(a[0]);
                foreach (var k in held) StandIn.KeyDownHeld(k);
                StandIn.Run(F(a[1]));
                foreach (var k in held) StandIn.KeyUpHeld(k);
                break;
            case "click": if (!StandIn.Click(arg)) return $"nothing drawn as '{arg}'"; break;
            case "clickat": StandIn.ClickAt(new Vector2(F(a[0]), F(a[1]))); StandIn.Frame(); break;
            case "scroll": StandIn.Scroll(F(arg)); StandIn.Frame(); break;
            case "type": StandIn.Type(arg); StandIn.Frame(); break;
            case "wait": StandIn.Run(F(arg)); break;
            case "screen": return Screen();
            case "state": return GameStandIn.Scene.Describe();
            default: return "unknown command: " + parts[0];
        }
        return "";
    }

    /// <summary>Keys joined with '+' (LeftAlt+Alpha2), Unity KeyCode names; the arrows also as Up, Down, Left, Right.</summary>
    private static KeyCode[] Keys(string names) => names.Split('+')
        .Select(n => Enum.TryParse<KeyCode>(n, true, out var k) ? k : Enum.Parse<KeyCode>(n + "Arrow", true)).ToArray();

    /// <summary>What the last frame drew, a line each: kind, text without rich-text tags, screen rect.</summary>
    public static string Screen() => string.Join("\n", StandIn.Drawn
        .Where(d => d.Text.Length > 0)
        .Select(d => FormattableString.Invariant($"{d.Kind,-6} {Regex.Replace(d.Text, "<[^>]+>", "")}  @{d.Rect.x:0},{d.Rect.y:0} {d.Rect.width:0}x{d.Rect.height:0}")));
}
