/*
 * Tests for the performance settings. Presets set the grass, distance and shadow factors and a
 * frame limit, Smart and cave rules lower grass and shadows from the measured frame rate, and
 * reset puts the engine values back to the game's normal. Engine floats are compared through
 * Approx.
 */
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class PerfTests
{
    [Fact]
    public void PerformancePage_ShowsFps_PresetChangesTheEngine_AndResetRestores()
    {
        World.Load();
        // Resetting first and switching Smart off, then running one second of default 1/30 s
        // frames, makes the counter read 30 FPS.
        Perf.ResetAll();
        Perf.Smart.Value = false;
        World.Run("wait 1");
        World.Open("Performance");
        Assert.True(World.Shows("30 FPS"));
        Assert.True(World.Shows("Game's own"));
        World.Click("Fast");
        World.Run("wait 0.1");
        // Fast gives shadow distance 60, grass density 0.3 and LOD bias 1.2; reset gives 150, 1
        // and 2 and switches the feature off.
        Assert.Equal((60f, 0.3f, 1.2f), (QualitySettings.shadowDistance, Terrain.activeTerrain.detailObjectDensity, QualitySettings.lodBias), new Approx());
        World.Click("Reset to game normal");
        World.Run("wait 0.1");
        Assert.Equal((150f, 1f, 2f), (QualitySettings.shadowDistance, Terrain.activeTerrain.detailObjectDensity, QualitySettings.lodBias), new Approx());
        Assert.False(Perf.Enabled.Value);
    }

    [Fact]
    public void Presets_SetTheFactors_AndTheGamesOwnIsAReset()
    {
        World.Load();
        Perf.ApplyPreset(1);
        Assert.Equal((true, 1, 0.7f, 0.9f, 0.8f), (Perf.Enabled.Value, Perf.Preset.Value, Perf.Grass.Value, Perf.Distance.Value, Perf.Shadow.Value));
        // Limit choice 2 sets a 60 FPS target.
        Perf.Limit.Value = 2;
        World.Run("wait 0.1");
        Assert.Equal(60, Application.targetFrameRate);
        // Preset 3 is the game's own: the feature is off, grass is 1, the limit is 0 and the
        // engine target goes back to -1.
        Perf.ApplyPreset(3);
        World.Run("wait 0.1");
        Assert.Equal((false, 1f, 0, -1), (Perf.Enabled.Value, Perf.Grass.Value, Perf.Limit.Value, Application.targetFrameRate));
    }

    [Fact]
    public void SmartAndCaveRules_LowerGrassAndShadowsOnlyWhenAsked()
    {
        World.Load();
        Perf.Grass.Value = 1f; Perf.Shadow.Value = 1f;
        Perf.Smart.Value = false; Perf.CaveHelp.Value = false;
        // With both rules off nothing is lowered, even at 30 FPS in a cave.
        Assert.Equal((1f, 1f), Perf.Factors(30f, true));
        Perf.Smart.Value = true; Perf.CaveHelp.Value = true;
        Assert.Equal((1f, 1f), Perf.Factors(60f, false));
        // From 59 FPS the smart rule lowers grass to 0.6 and shadows to 0.7; at 45 FPS in a cave
        // they drop to 0.3 and 0.35.
        Assert.Equal((0.6f, 0.7f), Perf.Factors(59f, false), new Approx());
        Assert.Equal((0.3f, 0.35f), Perf.Factors(45f, true), new Approx());
        // The frame rate is measured: at 120 frames a second the smart rule leaves the shadows alone.
        StandIn.Step = 1f / 120f;
        Perf.ApplyPreset(2);
        LocalPlayer.IsInCaves = false;
        World.Run("wait 2");
        StandIn.Step = 1f / 30f;
        // Step goes back to 1/30 before the check, so later waits run at the usual frame length;
        // the 195 distance comes from preset 2 unlowered.
        Assert.Equal(195f, QualitySettings.shadowDistance, 1);
        Perf.Smart.Value = false; Perf.CaveHelp.Value = false;
        Perf.ResetAll();
    }
}
