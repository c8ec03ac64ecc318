/*
 * Checks fly mode through keys held on StandIn and World commands. It covers movement from speed
 * and time, the speed key, the Look setting and the landing after fly is switched off.
 */
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class FlyTests
{
    [Fact]
    public void FlyKey_MovesBySpeedAndTime_PlusRaisesIt_AndTheLandingIsSafe()
    {
        World.Load();
        // These settings are static and shared, so the test sets each value it relies on.
        Fly.Speed.Value = 10f; Fly.Look.Value = true; Fly.SafeLanding.Value = true; Fly.ShowTag.Value = true;
        World.Run("key F");
        Assert.True(Fly.Active);
        StandIn.KeyDownHeld(KeyCode.W); StandIn.KeyDownHeld(KeyCode.Space);
        World.Run("wait 2");
        StandIn.KeyUpHeld(KeyCode.W); StandIn.KeyUpHeld(KeyCode.Space);
        var p = LocalPlayer.Transform.position;
        // 10 m/s for 2 s along the diagonal of forward and up.
        Assert.InRange(p.magnitude, 19.5f, 20.5f);
        // Equal rise and forward distance means a 45-degree path, about 14.1 m on each axis for
        // the 20 m total.
        Assert.InRange(p.y - p.z, -0.01f, 0.01f);
        Assert.True(World.Shows("FLYING · 10"));
        World.Run("key Equals");
        // Equals raises the speed by 2, from 10 to 12.
        Assert.Equal(12f, Fly.Speed.Value);
        World.Run("key F");
        World.Run("wait 0.2");
        // Switching fly off with safe landing holds fall damage at 0 for the fall. After 3 s the
        // guard has let go and the game's 1 is back.
        Assert.Equal(0f, LocalPlayer.FpCharacter._fallDamageMultiplier);
        World.Run("wait 3");
        Assert.Equal(100f, LocalPlayer.Vitals._health._currentValue);
        Assert.False(FallGuard.Active);
        Assert.Equal(1f, LocalPlayer.FpCharacter._fallDamageMultiplier);
    }

    [Fact]
    public void Fly_WClimbsOnlyWithLook_AndWithoutSafeLandingTheFallHurts()
    {
        World.Load();
        // Holding Up for 0.34 s pitches the view up, so with Look on, W gives a direction with a y
        // part above 0.4.
        World.Run("hold Up 0.34");
        StandIn.KeyDownHeld(KeyCode.W);
        World.Run("wait 0.04");
        Fly.Look.Value = false;
        Assert.Equal(0f, Fly.Direction().y);
        Fly.Look.Value = true;
        Assert.True(Fly.Direction().y > 0.4f);
        StandIn.KeyUpHeld(KeyCode.W);
        Fly.SafeLanding.Value = false;
        Cheats.Set(World.Cheat("fly"), true);
        PlayerTeleportUtil.GotoPosition(new Vector3(0, 30, 0));
        // Without safe landing, switching fly off takes no fall guard, so the drop from 30 m costs
        // health.
        Cheats.Set(World.Cheat("fly"), false);
        Assert.False(FallGuard.Active);
        World.Run("wait 3");
        Assert.True(LocalPlayer.Vitals._health._currentValue < 100f);
        Fly.SafeLanding.Value = true;
    }
}
