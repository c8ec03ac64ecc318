/*
 * Drives the backpack view with World's scripted keys and checks the inventory camera, search and
 * section jumps against the player's LayoutItem slots. Each test loads a fresh world first. A test
 * that changes a Backpack setting sets it back at the end, so later tests start from the same
 * values.
 */
using System.Linq;
using Sons.Inventory;
using TheForest.Items;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class BackpackTests
{
    /// <summary>
    /// Single throws unless exactly one slot holds the item id, so any test using it also checks
    /// that the item appears once in the backpack.
    /// </summary>
    private static LayoutItem Slot(int id) =>
        LocalPlayer.Transform.GetComponentsInChildren<LayoutItem>().Single(l => l.ItemInstance._itemID == id);

    private static void OpenBackpack()
    {
        World.Load();
        World.Run("key Tab");
        World.Run("wait 0.1");
    }

    [Fact]
    public void Camera_TakesPanAndZoom_AndResetsToTheGamesOwn()
    {
        World.Load();
        var cam = LocalPlayer.Transform.GetComponentInChildren<InventoryCameraController>(true);
        Assert.Equal((0.1f, 80f), (cam._panSmoothTime, cam._defaultFieldOfView));
        World.Open("Inventory");
        World.Slide("Pan speed", 1f);
        World.Run("wait 0.1");
        // The Pan speed slider at 1 is expected to halve the loaded smooth time, from 0.1 to 0.05,
        // compared to 4 decimal places.
        Assert.Equal(0.05f, cam._panSmoothTime, 4);
        World.Run("scroll 20");
        World.Click("Reset to game normal");
        World.Run("wait 0.1");
        // The reset is expected to give (0.2, 70), not the (0.1, 80) the world loaded with.
        Assert.Equal((0.2f, 70f), (cam._panSmoothTime, cam._defaultFieldOfView));
        // These settings are shared with later tests, so the test puts them back by hand.
        Backpack.Pan.Value = 2f; Backpack.Fov.Value = 80f;
    }

    [Fact]
    public void RememberView_OpensWhereItLastClosed_OnlyWhileOn()
    {
        OpenBackpack();
        var cam = LocalPlayer.Transform.GetComponentInChildren<InventoryCameraController>(true);
        World.Run("hold Right 0.4");
        World.Run("wait 0.5");
        // Holding Right for 0.4 s is expected to move the pan target 0.2 along x. The camera
        // follows it with smoothing, so it is only checked to 2 places.
        Assert.Equal(0.2f, cam._panTarget.localPosition.x, 3);
        Assert.Equal(0.2f, cam.transform.localPosition.x, 2);
        World.Run("key Tab");
        World.Run("key Tab");
        World.Run("wait 0.1");
        Assert.Equal(0.2f, cam._panTarget.localPosition.x, 3);
        Backpack.RememberView.Value = false;
        World.Run("key Tab");
        World.Run("key Tab");
        World.Run("wait 0.1");
        // With RememberView off, reopening puts the pan target back at 0.
        Assert.Equal(0f, cam._panTarget.localPosition.x, 3);
        Backpack.RememberView.Value = true;
    }

    [Fact]
    public void Search_GlowsAndJumpsToTheMatch_EscapeEndsIt()
    {
        OpenBackpack();
        World.Run("key Slash");
        Assert.True(Backpack.Typing);
        World.Run("type arr");
        Assert.True(World.Shows("1 found"));
        var arrows = Slot(ItemIds.Arrow);
        Assert.True(arrows.Outlined);
        // The jump is checked by comparing the world positions of the cursor and the matching
        // slot.
        Assert.Equal(arrows.transform.position, Backpack.Cur._cursorTransform.position);
        World.Run("key Escape");
        Assert.False(Backpack.Typing || arrows.Outlined);
    }

    [Fact]
    public void AltDigit_JumpsToTheFirstItemOfThatSection_OrSaysNone()
    {
        OpenBackpack();
        World.Run("key LeftAlt+Alpha2");
        Assert.Equal(Slot(ItemIds.EnergyBar).transform.position, Backpack.Cur._cursorTransform.position);
        Assert.True(Slot(ItemIds.EnergyBar).Outlined);
        World.Run("key LeftAlt+Alpha4");
        Assert.True(World.Shows("No clothes in the backpack"));
    }
}
