/*
 * Tests for log carrying: the logs held in hand, a per-save stash that takes logs put away,
 * conversion of the stash between log ids, dropping everything, and the stash file format. Most
 * tests need the logcarry cheat on before E lifts anything, and they read Logs' counters straight
 * after keys and waits.
 */
using System.IO;
using System.Linq;
using TheForest.Items.World;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class LogsTests
{
    /// <summary>A fresh world with log carry on and the two nearest logs lifted with E.</summary>
    private static void TwoLogsInHand(int save = 1)
    {
        // Save 1 by default; the cheat must be on before the E presses, and each press lifts one
        // more log.
        World.Load(save);
        Cheats.Set(World.Cheat("logcarry"), true);
        World.Run("key E");
        World.Run("key E");
        Assert.Equal(2, Logs.HeldCount);
    }

    [Fact]
    public void PutAwayKey_StashesTheHand_AndTakesThemOutAgain()
    {
        TwoLogsInHand();
        World.Run("key BackQuote");
        // Stowing empties the hand at once and files both logs under the held id 78.
        Assert.Equal((0, 2), (Logs.HeldCount, Logs.Stash[78]));
        World.Run("wait 1");
        Assert.Equal(0, Logs.HeldCount);
        Assert.True(World.Shows("(put away)"));
        // A second press takes the stash back into the hand, restoring id 78 and 2 logs and
        // leaving the stash at 0.
        World.Run("key BackQuote");
        World.Run("wait 0.1");
        Assert.Equal((78, 2, 0), (Logs.HeldId, Logs.HeldCount, Logs.StashTotal));
    }

    [Fact]
    public void PutAwayKey_WithOneLogInHand_LeavesTheHandEmpty()
    {
        World.Load();
        Cheats.Set(World.Cheat("logcarry"), true);
        World.Run("key E");
        // With a single log in hand the stash takes it, and the hand is empty rather than left
        // with a remainder.
        World.Run("key BackQuote");
        World.Run("wait 0.2");
        Assert.Equal((0, 1), (Logs.HeldCount, Logs.StashTotal));
    }

    [Fact]
    public void Convert_MenuCellTurnsTheStashOneToOne_KeyTurnsItIntoTheHeldType()
    {
        World.Load();
        Cheats.Set(World.Cheat("logcarry"), true);
        Logs.Stash[78] = 4; Logs.Stash[395] = 2;
        World.Open("Inventory");
        // The menu cell converts the whole stash one to one: 4 of id 78 plus 2 of id 395 become 6
        // of id 408, and no other entry is left.
        World.Click("Half log");
        Assert.Equal(new[] { (408, 6) }, Logs.Stash.Select(kv => (kv.Key, kv.Value)));
        World.Run("key Insert");
        var c = Logs.Ctrl();
        // The held type is set on the controller directly; K uses it as the target, so the 6 logs
        // become 6 of id 395, and the 2 in hand are not added.
        c._heldItemId = 395; c._heldCount = 2;
        World.Run("key K");
        Assert.Equal(new[] { (395, 6) }, Logs.Stash.Select(kv => (kv.Key, kv.Value)));
    }

    [Fact]
    public void DropAllKey_PutsHandAndStashOnTheGround()
    {
        TwoLogsInHand();
        // Two in hand plus two stashed gives 4 logs, so exactly 4 more PickUp objects must appear
        // on the ground and the total must fall to 0.
        Logs.Stash[408] = 2;
        int ground = Object.FindObjectsOfType<PickUp>().Length;
        World.Run("key L");
        World.Run("wait 2");
        Assert.Equal(0, Logs.Total);
        Assert.Equal(ground + 4, Object.FindObjectsOfType<PickUp>().Length);
    }

    [Fact]
    public void Stash_IsKeptPerSave()
    {
        World.Load(7);
        Logs.Stash[408] = 3;
        // F6 saves save 7 together with its stash; save 8 has none, and reloading save 7 brings
        // the 3 logs back.
        World.Run("key F6");
        World.Load(8);
        Assert.Equal(0, Logs.StashTotal);
        World.Load(7);
        Assert.Equal(3, Logs.Stash[408]);
    }

    [Fact]
    public void ConvertRule_FairByWoodDropsRemainders_CappedAt100LessTheHand_EmptyStashStays()
    {
        World.Load();
        Logs.Fair.Value = true;
        Logs.Stash[408] = 3; Logs.Stash[406] = 1;
        // Fair mode converts by wood: 3 of id 408 and 1 of id 406 give a single log of id 78, and
        // the leftover wood is dropped.
        Logs.ConvertAll(78, false);
        Assert.Equal(new[] { (78, 1) }, Logs.Stash.Select(kv => (kv.Key, kv.Value)));
        Logs.Stash[78] = 30;
        Logs.Ctrl()._heldItemId = 406; Logs.Ctrl()._heldCount = 2;
        // Converting 30 of id 78 to the held id 406 with 2 in hand stops at 98, which is the cap
        // of 100 less the hand.
        Logs.ConvertAll(406, false);
        Assert.Equal(98, Logs.Stash[406]);
        Logs.Fair.Value = false;
        Logs.Stash.Clear();
        // Converting an empty stash adds nothing and only shows a toast.
        Logs.ConvertAll(78, false);
        Assert.Empty(Logs.Stash);
        Assert.Equal("Stash is empty", Hud.ToastText);
    }

    [Fact]
    public void StashFile_SkipsMalformedPairsAndNonLogIds()
    {
        World.Start();
        // Pairs are id:count separated by commas. Only 78:2 and 640:4 survive, because 443 is not
        // a log id, "x:3" has no number, "408" has no count and "395:1:1" has three parts.
        File.WriteAllText(Path.Combine(SaveMgr.DataDir, "70-logs.txt"), "78:2,443:1,x:3,408,395:1:1,640:4");
        Logs.OnWorldLoaded("70");
        Assert.Equal(new[] { (78, 2), (640, 4) }, Logs.Stash.OrderBy(kv => kv.Key).Select(kv => (kv.Key, kv.Value)));
        // An empty save id leaves the stash empty.
        Logs.OnWorldLoaded("");
        Assert.Empty(Logs.Stash);
    }
}
