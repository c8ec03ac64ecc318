/*
 * Tests for the Look page: a card picks a PlayerLook variation, "Surprise me" picks one and
 * records it in Race, switching off brings back variation 0, and with PerSave on each save keeps
 * its pick in a "<save>-look.txt" file.
 */
using System.IO;
using Sons.Characters;
using TheForest.Utils;
using Xunit;

namespace NebulaMenu.Tests;

public class LookTests
{
    /// <summary>
    /// The variation the player's PlayerLook currently shows, found even when inactive.
    /// </summary>
    private static int Current => LocalPlayer.Transform.GetComponentInChildren<PlayerLook>(true).CurrentVariation;

    [Fact]
    public void LookPage_CardChangesTheLook_SurpriseMePicks_AndOffRestoresTheGamesOwn()
    {
        World.Load();
        // PerSave is off here, so the pick goes to the shared settings rather than to a save file.
        Look.PerSave.Value = false;
        World.Open("Look");
        World.Click(Look.Names[6]);
        Assert.Equal((6, true), (Current, Look.Enabled.Value));
        Assert.NotNull(Look.Mirror());
        World.Click("Surprise me");
        Assert.Equal(Look.Race.Value, Current);
        World.Click("Use my pick (off = the game's own look)");
        World.Run("wait 0.1");
        Assert.Equal(0, Current);
        Look.MirrorOn.Value = false;
        Assert.Null(Look.Mirror());
        Look.MirrorOn.Value = true;
    }

    [Fact]
    public void PerSave_EachSaveKeepsItsOwnPick()
    {
        World.Load(7);
        Look.PerSave.Value = true;
        Look.Pick(5);
        // The file holds only the variation number.
        Assert.Equal("5", File.ReadAllText(Path.Combine(SaveMgr.DataDir, "7-look.txt")));
        World.Load(8);
        // Save 8 has no file, so the look is off and variation 0 is shown.
        Assert.Equal((false, 0), (Look.Enabled.Value, Current));
        World.Load(7);
        Assert.Equal((true, 5), (Look.Enabled.Value, Current));
        Look.PerSave.Value = false;
        Look.Enabled.Value = false;
    }
}
