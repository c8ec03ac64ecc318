/*
 * Tests for the Mods page, which lists loaded plugins with Nebula Menu first, shows the config
 * entries of the picked mod, edits and resets entries, searches every mod's settings and warns
 * about keys bound twice. Each test sets back any entry it changed, because the config is shared.
 */
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class ModsTests
{
    /// <summary>
    /// The first companion mod's entry, looked up by GUID; its default is true, as the reset test
    /// shows.
    /// </summary>
    private static BepInEx.Configuration.ConfigEntry<bool> FastBuild => NebulaMods.Entry(NebulaMods.Mods[0].Guid);

    [Fact]
    public void List_ShowsEveryLoadedMod_OursFirst_AndThePickedOnesSettings()
    {
        World.Load();
        World.Open("Mods");
        Assert.True(World.Shows("2 loaded"));
        Assert.True(World.At("Nebula Menu").y < World.At("Nebula Fast Build").y);
        // Nebula Menu is picked by default, so its OpenKey shows and the companion's Enabled does
        // not.
        Assert.True(World.Shows("OpenKey") && !World.Shows("Enabled"));
        World.Click("Nebula Fast Build");
        Assert.True(World.Shows("GENERAL") && World.Shows("Enabled") && World.Shows("1.2.0"));
        // Picking Nebula Menu again leaves the page the way later tests expect.
        World.Click("Nebula Menu");
    }

    [Fact]
    public void EditASetting_AndResetJustThatOne()
    {
        World.Load();
        World.Open("Mods");
        World.Click("Nebula Fast Build");
        World.Click("Enabled");
        Assert.False(FastBuild.Value);
        // The row's reset puts only this entry back to its default, true.
        World.ClickRow("Enabled", "reset");
        Assert.True(FastBuild.Value);
        World.Click("Nebula Menu");
    }

    [Fact]
    public void Search_ListsMatchingSettingsOfAllMods()
    {
        World.Load();
        World.Open("Mods");
        World.Click("Search all settings… e.g. \"key\", \"speed\"");
        World.Run("type autosave");
        // Search results are shown as "mod › key"; unmatched entries such as OpenKey disappear.
        Assert.True(World.Shows("Nebula Menu › Autosave") && World.Shows("Nebula Menu › WaitUntilSafe"));
        Assert.False(World.Shows("OpenKey"));
        World.Click("Nebula Menu › Autosave");
        Assert.False(SaveMgr.Auto.Value);
        World.Click("autosave");
        // Eight backspaces clear the eight-letter query, and the full list comes back.
        for (int i = 0; i < 8; i++) World.Run("key Backspace");
        Assert.True(World.Shows("OpenKey"));
        SaveMgr.Auto.Value = true;
    }

    [Fact]
    public void KeyClash_NamesBothSettings()
    {
        World.Load();
        Logs.ConvertKey.Value = KeyCode.U;
        World.Open("Mods");
        // U is already FlipKey's key, so setting ConvertKey to U names both entries in the
        // warning.
        Assert.True(World.Shows("Key clash: U is used by Nebula Menu › ConvertKey and Nebula Menu › FlipKey"));
        Logs.ConvertKey.Value = KeyCode.K;
    }

    [Fact]
    public void ResetThisMod_PutsEveryEntryBack_ListedOrNot()
    {
        World.Load();
        // Cap is not on the listed page, yet resetting the mod still puts it back to 20, together
        // with PauseWhileOpen.
        Logs.Cap.Value = 50;
        World.Open("Mods");
        World.Click("PauseWhileOpen");
        Assert.True(Settings.PauseWhileOpen.Value);
        World.Click("Reset this mod");
        Assert.Equal((false, 20), (Settings.PauseWhileOpen.Value, Logs.Cap.Value));
        Assert.True(World.Shows("Nebula Menu: settings reset"));
    }

    [Fact]
    public void KeyClashes_NoneNeverClashes_PastThreeAreCounted()
    {
        World.Load();
        Logs.StowKey.Value = KeyCode.U;
        Logs.ConvertKey.Value = KeyCode.F6;
        Logs.DropKey.Value = KeyCode.RightBracket;
        Water.Key.Value = KeyCode.Slash;
        Fly.Key.Value = KeyCode.None;
        Vehicles.BoostKey.Value = KeyCode.None;
        World.Open("Mods");
        // These bindings make four clashes; the page names three and counts the rest, here one.
        Assert.True(World.Shows("+ 1 more key clashes"));
        // Fly and boost are both None, but None never counts as a clash.
        Assert.False(World.Shows("Key clash: None"));
        Logs.StowKey.Value = KeyCode.BackQuote; Logs.ConvertKey.Value = KeyCode.K; Logs.DropKey.Value = KeyCode.L;
        Water.Key.Value = KeyCode.LeftBracket; Fly.Key.Value = KeyCode.F; Vehicles.BoostKey.Value = KeyCode.LeftShift;
    }
}
