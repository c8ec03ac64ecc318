/*
 * Tests for the menu pages, each driven by labels and keys through World and checked against game
 * state: time scale, time of day, weather, lake colliders, mod config entries and settings. Insert
 * opens and closes the menu, so many steps use it to get input through to the game, and some tests
 * end with it to leave the menu closed. Settings a test changes are set back at its end because
 * every test shares them.
 */
using Sons.Environment;
using TheForest;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class MenuPagesTests
{
    [Fact]
    public void TitleScreen_ShowsOnlyTheSystemPages()
    {
        World.Load();
        // On the title screen the world pages only say "Load a save first", and the Save page
        // shows its key setting but not "Save now".
        World.Run("title");
        World.Open("Player");
        Assert.True(World.Shows("Load a save first"));
        World.Click("Save");
        Assert.True(World.Shows("Save key"));
        Assert.False(World.Shows("Save now"));
        World.Run("key Insert");
    }

    [Fact]
    public void PauseWhileOpen_StopsTimeUntilTheMenuCloses()
    {
        World.Load();
        World.Open("Settings");
        World.Click("Pause game while open");
        // The setting is changed while the menu is open; it pauses only on the next opening, so
        // the menu is closed and reopened before time scale is checked at 0, then closed again to
        // get 1.
        World.Run("key Insert");
        World.Run("key Insert");
        Assert.Equal(0f, Time.timeScale);
        World.Run("key Insert");
        Assert.Equal(1f, Time.timeScale);
        Settings.PauseWhileOpen.Value = false;
    }

    [Fact]
    public void CheatsNote_ListsTheCheatsOnUntilSwitchedOff()
    {
        World.Load();
        World.Open("Player");
        World.Click("Show animals");
        World.Run("key Insert");
        // The note is a "NEBULA" header, two spaces, then each cheat that is on.
        Assert.True(World.Shows("NEBULA  Show animals"));
        World.Open("Settings");
        World.Click("Small \"cheats on\" note on screen");
        World.Run("key Insert");
        // The click switched the note off, so once the menu closes the cheat line is gone.
        Assert.False(World.Shows("NEBULA  Show animals"));
        Settings.ShowNote.Value = true;
    }

    [Fact]
    public void World_TimeSliderSetsTheClockOnceTheDragRests()
    {
        World.Load();
        World.Open("World");
        // Right after the drag the clock still reads its old hour; only after 0.4 s of rest is it
        // set, here to 11:59 for half-way, with a message saying so.
        World.Slide("Time of day", 0.5f);
        Assert.Equal(10, TimeOfDayHolder.GetTimeOfDay().Hours);
        World.Run("wait 0.4");
        var t = TimeOfDayHolder.GetTimeOfDay();
        Assert.Equal((11, 59), (t.Hours, t.Minutes));
        Assert.True(World.Shows("Time set to 11:59"));
        // Setting the game clock directly to 07:02 must show on the page within 0.1 s, so the
        // slider's label follows changes made elsewhere.
        TimeOfDayHolder.SetDirect(-1, 7, 2, 0, 0, true, -1f, null, false);
        World.Run("wait 0.1");
        Assert.True(World.Shows("07:02"));
    }

    [Fact]
    public void World_WeatherPickForcesIt()
    {
        World.Load();
        World.Open("World");
        // "▾" opens the weather drop-down; the pick is forced through DebugConsole.Weather, and
        // the closed drop-down shows it followed by "▾".
        World.Click("▾");
        World.Click("Heavy rain");
        Assert.Equal("Heavy rain", DebugConsole.Weather);
        Assert.True(World.Shows("Heavy rain  ▾"));
    }

    /// <summary>
    /// Takes the first lake under the root object "Lakes": collider 0 is the zone switched off
    /// while building, and collider 2 is the shore, which must stay on.
    /// </summary>
    private static (Collider zone, Collider shore, GameObject lakes) Lake()
    {
        var lakes = GameObject.Find("/Lakes");
        var lake = lakes.transform.GetChild(0);
        return (lake.GetChild(0).GetComponent<Collider>(), lake.GetChild(2).GetComponent<Collider>(), lakes);
    }

    [Fact]
    public void BuildUnderwater_AutoSwitchesTheZonesOffOnlyWhileBuilding()
    {
        World.Load();
        var (zone, shore, _) = Lake();
        World.Open("Building");
        World.Click("Build underwater");
        World.Run("key Insert");
        World.Run("wait 0.2");
        // The menu is closed and the player is not building, so the zone stays on.
        Assert.True(zone.enabled);
        LocalPlayer.IsConstructing = true;
        World.Run("wait 0.2");
        Assert.False(zone.enabled);
        Assert.True(shore.enabled);
        Assert.True(World.Shows("Building underwater"));
        LocalPlayer.IsConstructing = false;
        // Once building stops, the zone must be on again within 2.2 s.
        World.Run("wait 2.2");
        Assert.True(zone.enabled);
    }

    [Fact]
    public void BuildUnderwater_AlwaysWithoutKeepVisible_HidesTheWaterUntilSwitchedOff()
    {
        World.Load();
        var (zone, _, lakes) = Lake();
        World.Open("Building");
        World.Click("Build underwater");
        World.Click("Keep water visible while building");
        // With keep-visible off and mode Always, the whole Lakes object is hidden while the zone
        // collider stays on; switching the feature off shows the water again at once.
        World.Click("Always");
        World.Run("wait 0.2");
        Assert.False(lakes.activeSelf);
        Assert.True(zone.enabled);
        World.Click("Build underwater");
        Assert.True(lakes.activeSelf);
        // Mode 0 and keep-visible true put the defaults back.
        Water.Mode.Value = 0;
        Water.KeepVisible.Value = true;
    }

    [Fact]
    public void BuildUnderwater_QuickKeySwitchesItOutsideTheMenuOnly()
    {
        World.Load();
        var water = World.Cheat("water");
        // The quick key flips the cheat on outside the menu, is ignored while the menu is open,
        // and flips it back off once the menu is closed.
        World.Run("key LeftBracket");
        Assert.True(water.On);
        Assert.True(World.Shows("Build underwater: ON"));
        World.Open("Building");
        World.Run("key LeftBracket");
        Assert.True(water.On);
        World.Run("key Insert");
        World.Run("key LeftBracket");
        Assert.False(water.On);
    }

    [Fact]
    public void Building_CompanionSwitchSetsThatModsEntry()
    {
        World.Load();
        World.Open("Building");
        // The page reports the companion as missing or outdated, yet its switch still flips the
        // config entry, to false and then back to true.
        Assert.True(World.Shows("not installed / needs update"));
        World.Click("Nebula Fast Build");
        Assert.False(NebulaMods.Entry(NebulaMods.Mods[0].Guid).Value);
        World.Click("Nebula Fast Build");
        Assert.True(NebulaMods.Entry(NebulaMods.Mods[0].Guid).Value);
    }

    [Fact]
    public void Settings_RebindTheOpenKey_EscapeKeepsIt()
    {
        World.Load();
        World.Open("Settings");
        // Clicking the key row waits for a key. Escape cancels and keeps Insert; F2 is bound, the
        // open menu then names F2, and F2 closes it.
        World.Click("Insert");
        Assert.True(World.Shows("press a key..."));
        World.Run("key Escape");
        Assert.Equal(KeyCode.Insert, Settings.OpenKey.Value);
        World.Click("Insert");
        World.Run("key F2");
        Assert.Equal(KeyCode.F2, Settings.OpenKey.Value);
        Assert.True(Menu.IsOpen && World.Shows("F2 to close"));
        World.Run("key F2");
        Assert.False(Menu.IsOpen);
        Settings.OpenKey.Value = KeyCode.Insert;
    }

    [Fact]
    public void Settings_SizeAndSeeThroughSlidersStepBy5Percent()
    {
        World.Load();
        World.Open("Settings");
        World.Slide("See-through amount", 0.3f);
        // The sliders move in 5% steps: 0.3 of the see-through slider gives 0.2, and half of the
        // size slider gives 1.15, which makes the 24-pixel header 27.6 high.
        Assert.Equal(0.2f, Settings.SeeThrough.Value, 3);
        World.Slide("Menu size", 0.5f);
        Assert.Equal(1.15f, Settings.Scale.Value, 3);
        Assert.Equal(24f * 1.15f, World.At("NEBULA").height, 2);
        Settings.Scale.Value = 1f;
        Settings.SeeThrough.Value = 0f;
    }

    [Fact]
    public void Settings_AllCheatsOff_InAWorldAndOnTheTitle()
    {
        World.Load();
        Cheats.Set(World.Cheat("fly"), true);
        Cheats.Set(World.Cheat("espanimal"), true);
        World.Open("Settings");
        // In a world this clears every cheat, stops flying and empties SavedCheats; on the title,
        // with no world loaded, it still empties the saved list.
        World.Click("Turn all cheats off");
        Assert.False(World.Cheat("fly").On || World.Cheat("espanimal").On || Fly.Active);
        Assert.Equal("", Settings.SavedCheats.Value);
        World.Run("key Insert");
        World.Run("title");
        Settings.SavedCheats.Value = "fly";
        World.Open("Settings");
        World.Click("Turn all cheats off");
        Assert.Equal("", Settings.SavedCheats.Value);
        World.Run("key Insert");
    }
}
