/*
 * Tests the Kelvin & Virginia page: renaming, healing, bringing, orders, energy, animation speed,
 * the can't-die and beckon switches, head tags and adding a Kelvin. Most tests open the page on a
 * fresh world and click rows by their label. They then read the result through Helpers or the
 * actor's components. The order-label and name-file tests call Helpers directly. Names are kept
 * per save in "<slot>-kelvins.txt" files under SaveMgr.DataDir, one "index|name" line each.
 */
using System.IO;
using System.Linq;
using Sons.Ai.Vail;
using Sons.Ai.Vail.StimuliTypes;
using Sons.Gameplay;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class HelpersTests
{
    private static VailActor Kelvin(int i = 0) => Helpers.Kelvins()[i];

    private static void Page()
    {
        World.Load();
        World.Open("Kelvin & Virginia");
    }

    [Fact]
    public void Rename_SavesTheNameForThisSave()
    {
        Page();
        World.ClickRow("Kelvin 2", "Rename");
        World.Run("type x|");
        World.Run("key Return");
        Assert.Equal("Kelvin 2x", Helpers.NameOf(Kelvin(1)));
        // Reloading the world reads the name back from the save's file, by Kelvin index.
        World.Load();
        Assert.Equal("Kelvin 2x", Helpers.NameOf(1));
        // A blank name removes the saved entry, so later tests see the default "Kelvin 2".
        Helpers.Rename(1, "");
    }

    [Fact]
    public void Heal_FillsTheHealthTheEnemyTookOff()
    {
        Page();
        PlayerTeleportUtil.GotoPosition(new Vector3(-8, 0, 27));
        World.ClickRow("Kelvin  MAIN", "Bring here");
        World.Run("wait 1.5");
        // Brought near the enemy at that spot, Kelvin has lost 8 of his 100 health after 1.5 s.
        Assert.Equal(92f, Kelvin().GetHealth());
        World.Click("Heal");
        Assert.Equal(100f, Kelvin().GetHealth());
        Assert.True(World.Shows("Kelvin healed"));
    }

    [Fact]
    public void Bring_PutsHimInFrontOfMe()
    {
        Page();
        var k = Kelvin(1);
        World.ClickRow("Kelvin 2", "Bring here");
        // Expected 2.5 m ahead of the loaded player, at (0, 0, 2.5).
        Assert.Equal(new Vector3(0, 0, 2.5f), k.transform.position);
    }

    [Fact]
    public void BringAll_LinesThemUpInFrontOfMe()
    {
        Page();
        World.Click("Bring all here");
        // The two Kelvins stand 1.6 m apart across the line, at x -0.8 and 0.8, rounded to one
        // decimal before comparing. Both are 2.5 m ahead.
        Assert.Equal(new[] { -0.8f, 0.8f }, Helpers.Kelvins().Select(k => k.transform.position.x).OrderBy(x => x).Select(x => Mathf.Round(x * 10) / 10));
        Assert.All(Helpers.Kelvins(), k => Assert.Equal(2.5f, k.transform.position.z, 3));
    }

    [Fact]
    public void Orders_GiveTheFetchOrderWithTheChosenDropSpot()
    {
        Page();
        World.Click("Orders ▾");
        Assert.True(World.Shows("Stay at camp"));
        World.Click("Hand to me");
        World.Click("Get fish");
        var a = Kelvin().GetComponent<Robby>()._activeOrder;
        // Get fish is the Get order with sub-index 3, and "Hand to me" gives drop mode 1.
        Assert.Equal((Robby.OrderType.Get, 3, 1), (a._type, a._subIndex, a._dropMode));
        Assert.True(World.Shows("Kelvin: Get fish"));
        World.Click("Orders ▴");
    }

    [Fact]
    public void NeverRests_TopsUpHisEnergy()
    {
        Page();
        World.Click("Never rests between jobs");
        // The switches on this page are given 1.1 s to act before the check.
        World.Run("wait 1.1");
        Assert.Equal(100f, Helpers.Stat(Kelvin(), "Energy"));
    }

    [Fact]
    public void WorkSpeed_ScalesHisAnimation_AndPutsItBack()
    {
        Page();
        var anim = Kelvin().GetComponentInChildren<Animator>();
        World.Slide("Work speed (try)", 0.5f);
        World.Run("wait 0.1");
        // A slider value of 0.5 is expected to give an animation speed of 2. Putting WorkSpeed
        // back at 1 gives 1 again.
        Assert.Equal(2f, anim.speed, 3);
        Helpers.WorkSpeed.Value = 1f;
        World.Run("wait 0.1");
        Assert.Equal(1f, anim.speed, 3);
    }

    [Fact]
    public void CantDie_UntilSwitchedOff()
    {
        Page();
        World.Click("Kelvin can't die");
        World.Run("wait 1.1");
        // With the switch on, a drain of 500 still leaves 100. Once off, a drain of 10 gives 90.
        Kelvin().DrainHealth(500);
        Assert.Equal(100f, Kelvin().GetHealth());
        World.Click("Kelvin can't die");
        Kelvin().DrainHealth(10);
        Assert.Equal(90f, Kelvin().GetHealth());
    }

    [Fact]
    public void TaskTags_ShowNameAndJobAboveTheirHeads()
    {
        Page();
        World.Click("Show name + what he's doing above his head");
        World.Run("key Insert");
        Assert.False(World.Shows("Kelvin · Waiting for orders"));
        Helpers.ShowTask.Value = true;
        World.Run("wait 0.1");
        // With ShowTask true there is one tag per Kelvin, name and job joined by " · ".
        Assert.True(World.Shows("Kelvin · Waiting for orders") && World.Shows("Kelvin 2 · Waiting for orders"));
    }

    [Fact]
    public void AddOne_BringsAnotherKelvin()
    {
        Page();
        World.Click("+ Add one");
        World.Run("wait 0.1");
        Assert.Equal(3, Helpers.Kelvins().Count);
        Assert.True(World.Shows("KELVINS (3)"));
    }

    [Fact]
    public void StopBeckon_SwitchesHerStimulusOffUntilSwitchedBack()
    {
        Page();
        var beckon = Object.FindObjectsOfType<BeckonLocationStimuli>().Single();
        World.Click("Stop her waving at me to follow");
        World.Run("wait 1.1");
        Assert.False(beckon.enabled);
        World.Click("Stop her waving at me to follow");
        Assert.True(beckon.enabled);
    }

    [Fact]
    public void OrderLabels_LocalisedElsePrettiedFromTheKey_ElseTheCallersFallback()
    {
        // The key is tried first, then the second text, then the fallback. ROBBY_ORDER_ keys lose
        // that prefix and turn to sentence case, and camel case is split, so "RobbyFlameThrower"
        // gives "Flame thrower". Empty strings fall through to the last argument.
        Assert.Equal("Get logs", Helpers.OrderLabel(null, "ROBBY_ORDER_GET_LOGS", "Logs", "x"));
        Assert.Equal("Repair base", Helpers.OrderLabel(null, "ROBBY_ORDER_REPAIR_BASE", null, "x"));
        Assert.Equal("Flame thrower", Helpers.OrderLabel(null, "RobbyFlameThrower", null, "x"));
        Assert.Equal("Rocks", Helpers.OrderLabel(null, null, "ROCKS", "x"));
        Assert.Equal("a", Helpers.OrderLabel(null, "", "", "a"));
        Assert.Equal("b", Helpers.OrderLabel(null, "", "", "b"));
        // A trailing underscore is dropped and all letters but the first are lowered.
        Assert.Equal("Ui", Helpers.Pretty("UI_"));
    }

    [Fact]
    public void NamesFile_SlotBarNameLines_BadLinesSkipped_BlankNameRemoves()
    {
        World.Load();
        // "0|Big|Kel" keeps everything after the first bar as the name. "x|Bad" has no number,
        // "|None" no index and "3" no bar, so those three are skipped.
        File.WriteAllLines(Path.Combine(SaveMgr.DataDir, "90-kelvins.txt"), new[] { "0|Big|Kel", "x|Bad", "|None", "3" });
        Helpers.OnWorldLoaded("90");
        Assert.Equal(("Big|Kel", "Kelvin 2"), (Helpers.NameOf(0), Helpers.NameOf(1)));
        // Padding is trimmed and the bar and line break come out as "Red Beard". The blank name
        // removes index 0, leaving one line.
        Helpers.Rename(1, " Red|\nBeard ");
        Helpers.Rename(0, " ");
        Assert.Equal(new[] { "1|Red Beard" }, File.ReadAllLines(Path.Combine(SaveMgr.DataDir, "1-kelvins.txt")));
        Helpers.Rename(1, "");
    }
}
