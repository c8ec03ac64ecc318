using System.Linq;
using HarmonyLib;
using Sons.Crafting.Structures;
using Sons.Save;
using TheForest.Items.Special;
using TheForest.Items.World;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class CoreTests
{
    [Fact]
    public void Start_HooksTheGameAndTheMenuOpensAndClosesOnItsKey()
    {
        World.Load();
        // AccessTools.Method finds a method by name, and Harmony.GetPatchInfo gives null for an
        // unpatched method, so each assert checks that a patch is in place. Load is looked up by
        // its (uint, SaveGameType) overload.
        foreach (var m in new[] { AccessTools.Method(typeof(HeldOnlyItemController), "Lift"), AccessTools.Method(typeof(RangedWeapon), "SetAiming"),
                     AccessTools.Method(typeof(SaveGameManager), "Save"), AccessTools.Method(typeof(SaveGameManager), "Load", new[] { typeof(uint), typeof(SaveGameType) }) })
            Assert.NotNull(Harmony.GetPatchInfo(m));
        World.Run("key Insert");
        Assert.True(Menu.IsOpen);
        Assert.True(World.Shows("NEBULA"));
        World.Run("key Insert");
        Assert.False(Menu.IsOpen);
        Assert.False(World.Shows("Insert to close"));
        World.Run("key Insert");
        World.Run("title");
        Assert.False(Menu.IsOpen);
        Assert.True(Cursor.visible);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CheatSwitchedOnInOneWorld_ComesBackInTheNextOnlyWithRemember(bool remember)
    {
        World.Load();
        Settings.Remember.Value = remember;
        World.Open("Player");
        World.Click("Show animals");
        World.Run("key Insert");
        World.Run("title");
        Assert.False(World.Cheat("espanimal").On);
        World.Run("load 2");
        // The restore is expected between 3.5 s and 4.5 s after the load. The first check sees the
        // cheat still off, and the second sees it come back only when Remember is on.
        World.Run("wait 3.5");
        Assert.False(World.Cheat("espanimal").On);
        World.Run("wait 1");
        Assert.Equal(remember, World.Cheat("espanimal").On);
        Settings.Remember.Value = true;
    }

    [Fact]
    public void LeavingAWorldEarly_TheRestoreWaitsForTheNextWorld()
    {
        World.Load();
        World.Run("title");
        Settings.SavedCheats.Value = "fly";
        World.Run("load 1");
        World.Run("wait 2");
        // Going back to the title 2 s into the world, before that delay is over, must not apply
        // the saved fly there. Fly is still off 3 s later.
        World.Run("title");
        World.Run("wait 3");
        Assert.False(World.Cheat("fly").On);
        // The pending restore runs in the next world, in the same 3.5 to 4.5 s window.
        World.Run("load 2");
        World.Run("wait 3.5");
        Assert.False(World.Cheat("fly").On);
        World.Run("wait 1");
        Assert.True(World.Cheat("fly").On && Fly.Active);
        Cheats.Set(World.Cheat("fly"), false);
    }

    [Fact]
    public void RunSpeed_SliderSetsIt_ANewWorldsPlayerGetsIt_AndAllOffPutsItBack()
    {
        World.Load();
        World.Open("Movement");
        World.Slide("Run speed", 0.25f);
        // The slider at 0.25 gives 8.1, which is 1.5 times the 5.4 restored after all cheats go
        // off, matching the "Speed 1.5×" label.
        Assert.Equal(8.1f, LocalPlayer.FpCharacter._runSpeed, 3);
        World.Run("key Insert");
        World.Run("title");
        World.Run("load 2");
        World.Run("wait 0.1");
        Assert.Equal(8.1f, LocalPlayer.FpCharacter._runSpeed, 3);
        Assert.True(World.Shows("Speed 1.5×"));
        World.Open("Settings");
        World.Click("Turn all cheats off");
        World.Run("key Insert");
        Assert.Equal(5.4f, LocalPlayer.FpCharacter._runSpeed, 3);
        Assert.False(World.Shows("NEBULA"));
    }

    [Fact]
    public void Cheats_SaveRestoreForgetAndAllOff()
    {
        World.Load();
        var water = World.Cheat("water");
        var fly = World.Cheat("fly");
        // "gone" names no cheat. It survives Set and AllOff, which only remove the names of the
        // cheats they switch off, so the list ends as "gone".
        Settings.SavedCheats.Value = "gone,water";
        Cheats.Set(fly, true);
        Assert.Equal("gone,water,fly", Settings.SavedCheats.Value);
        // Forgetting leaves the saved list and runs no OnChange (fly stays Active until Reset).
        Cheats.ForgetAll();
        Assert.False(fly.On);
        Assert.True(Fly.Active);
        Assert.Equal("gone,water,fly", Settings.SavedCheats.Value);
        // RestoreSaved switches on both known names and passes over "gone".
        Cheats.RestoreSaved();
        Assert.True(water.On && fly.On);
        Cheats.AllOff();
        Assert.False(Fly.Active);
        Assert.Equal("gone", Settings.SavedCheats.Value);
    }

    [Fact]
    public void NoFall_HoldsFallDamageOffWhileOn()
    {
        World.Load();
        World.Open("Player");
        World.Click("No fall damage");
        World.Run("key Insert");
        // A drop from 30 m with the cheat on must leave health at the full 100 after 3 s. The same
        // drop with it off must cost health.
        PlayerTeleportUtil.GotoPosition(new Vector3(0, 30, 0));
        World.Run("wait 3");
        Assert.Equal(100f, LocalPlayer.Vitals._health._currentValue);
        Cheats.Set(World.Cheat("nofall"), false);
        PlayerTeleportUtil.GotoPosition(new Vector3(0, 30, 0));
        World.Run("wait 3");
        Assert.True(LocalPlayer.Vitals._health._currentValue < 100f);
    }

    [Fact]
    public void FallGuard_HoldersKeepItOffUntilTheLastGoes_AndANewPlayerStartsOver()
    {
        World.Load();
        var fp = LocalPlayer.FpCharacter;
        fp._fallDamageMultiplier = 0.8f;
        // Original keeps the 0.8 seen before the guard took hold. "a" is set twice and released
        // once, but "b" still holds, so the multiplier stays 0.
        FallGuard.Set("a", true); FallGuard.Set("b", true); FallGuard.Set("a", true);
        FallGuard.Tick(); FallGuard.Tick();
        Assert.Equal(0f, fp._fallDamageMultiplier);
        Assert.Equal(0.8f, FallGuard.Original);
        FallGuard.Set("a", false);
        FallGuard.Tick();
        Assert.Equal(0f, fp._fallDamageMultiplier);
        // A new player after title and load makes the guard take Original afresh from that player
        // (1 here). Releasing the last holder therefore gives back 1, not the 0.8 set on the old
        // player.
        World.Run("title");
        World.Run("load 1");
        FallGuard.Tick();
        Assert.Equal(1f, FallGuard.Original);
        FallGuard.Set("b", false);
        FallGuard.Tick();
        Assert.Equal(1f, LocalPlayer.FpCharacter._fallDamageMultiplier);
    }

    [Fact]
    public void Esp_LabelsTheEnemyAndTheAnimal()
    {
        World.Load();
        World.Open("Player");
        World.Click("Show enemies");
        World.Run("key Insert");
        // A label is the name, two spaces and whole metres. Animals are drawn only once their own
        // cheat is on.
        Assert.True(World.Shows("Cannibal  31m"));
        Assert.False(World.Shows("Deer"));
        Cheats.Set(World.Cheat("espanimal"), true);
        World.Run("wait 0.1");
        Assert.True(World.Shows("Deer  27m"));
    }

    [Fact]
    public void InstantBuild_FinishesThePlacedStructure()
    {
        World.Load();
        var node = Object.FindObjectsOfType<StructureCraftingNode>().Single();
        Assert.False(node.IsComplete);
        World.Open("Building");
        World.Click("Instant build");
        World.Run("wait 0.1");
        Assert.True(node.IsComplete);
    }

    [Fact]
    public void EndlessLogsAndStones_RefillTheirOwnKind_AndAStoneThatLeavesTheHandComesBack()
    {
        World.Load();
        var c = Logs.Ctrl();
        Cheats.Set(World.Cheat("logs"), true);
        // In these tests 78 is the log and 640 the stone. With only the logs cheat on, one held
        // log is topped up to 2, while an empty stone hand stays at 0.
        c._heldItemId = 78; c._heldCount = 1;
        World.Run("wait 0.1");
        Assert.Equal(2, c._heldCount);
        c._heldItemId = 640; c._heldCount = 0;
        World.Run("wait 0.1");
        Assert.Equal(0, c._heldCount);
        Cheats.Set(World.Cheat("stones"), true);
        Cheats.Set(World.Cheat("logcarry"), true);
        Assert.True(c.Lift(640, null));
        // L drops the held stone onto the ground, and the stones cheat refills the hand to one.
        World.Run("key L");
        World.Run("wait 0.5");
        Assert.Equal((640, 1), (c._heldItemId, c._heldCount));
        Assert.Contains("Stone", World.Run("state").Split('\n').First(l => l.StartsWith("ground")));
        // Taking the stone out of the inventory is also undone while the cheat is on. Once it is
        // off, RemoveHeldItem leaves the hand empty.
        LocalPlayer.Inventory.RemoveItem(640, 1, false, true, true, c.HeldItem, true);
        World.Run("wait 0.1");
        Assert.Equal((640, 1), (c._heldItemId, c._heldCount));
        Cheats.Set(World.Cheat("stones"), false);
        c.RemoveHeldItem(true, false);
        World.Run("wait 0.1");
        Assert.Equal(0, c._heldCount);
    }

    [Fact]
    public void LogCarry_PickingUpPastAFullHandFillsTheStashUpToTheCap()
    {
        World.Load();
        // A cap of 3 bounds hand plus stash together.
        Logs.Cap.Value = 3;
        Cheats.Set(World.Cheat("logcarry"), true);
        PlayerTeleportUtil.GotoPosition(new Vector3(1.8f, 0, 2.6f));
        for (int i = 0; i < 4; i++) World.Run("key E");
        var c = Logs.Ctrl();
        // Two logs in hand (the game pairs them), the third into the stash, then the cap leaves the plank lying.
        Assert.Equal((78, 2), (c._heldItemId, c._heldCount));
        Assert.Equal(1, Logs.Stash[78]);
        Assert.Equal(3, Logs.Total);
        Assert.Contains("Plank", World.Run("state").Split('\n').First(l => l.StartsWith("ground")));
        Logs.Cap.Value = 20;
    }

    [Fact]
    public void LiftPrefix_LeavesTheLiftToTheGameWithTheCheatOffOrFreeHands()
    {
        World.Load();
        var c = Logs.Ctrl();
        // With the cheat off, the game's own Lift takes two logs and refuses a third.
        Assert.True(c.Lift(78, null));
        Assert.True(c.Lift(78, null));
        Assert.False(c.Lift(78, null));
        Cheats.Set(World.Cheat("logcarry"), true);
        // With the cheat on and the hands full of logs, the stone lift is accepted but goes into
        // the stash.
        Assert.True(c.Lift(640, null));
        Assert.Equal(1, Logs.Stash[640]);
        c.RemoveHeldItem(true, false);
        // With free hands the lift is left to the game: the stone goes into the hand, and the
        // stash keeps its earlier stone.
        Assert.True(c.Lift(640, null));
        Assert.Equal((640, 1, 1), (c._heldItemId, c._heldCount, Logs.StashTotal));
    }
}
