/*
 * Tests for the lighter and aim-line features. Each test loads a world through the World helper,
 * opens menu pages, clicks labels and runs scripted commands such as "wait" and "key", then
 * asserts on engine values. The lighter and aim settings are static and outlive a single test, so
 * each test sets what it needs first and puts the shared values back at the end: preset 0, the
 * weapon switch and OnlyAiming true.
 */
using System.Linq;
using Sons.Ai.Vail;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class LightsAimTests
{
    /// <summary>
    /// Finds a light under the local player by exact name, inactive children included. Single
    /// throws on zero or several matches, so a renamed or duplicated light fails here rather than
    /// in the asserts.
    /// </summary>
    private static Light Light(string name) => LocalPlayer.Transform.GetComponentsInChildren<Light>(true).Single(l => l.name == name);

    [Fact]
    public void Lighter_FollowsThePageAndReturnsWhenSwitchedOff()
    {
        World.Load();
        // Preset 0 first, so the values asserted below start from known settings and not from
        // whatever another test left behind.
        Lighter.ApplyPreset(0);
        World.Open("Lights & Aim");
        World.Click("Brighter lighter");
        World.Click("Torch");
        World.Run("wait 0.1");
        var (lighter, flash) = (Light("LighterLight"), Light("FlashlightLight"));
        // With the lighter brightened and the torch on, the lighter reads 4.8 intensity, 30 range
        // and white, and the flashlight reads 8 intensity and 30 range.
        Assert.Equal((4.8f, 30f, Color.white), (lighter.intensity, lighter.range, lighter.color));
        Assert.Equal((8f, 30f), (flash.intensity, flash.range));
        World.Click("Brighter lighter");
        World.Run("wait 0.1");
        // Switched off, the lighter's intensity only has to land between 0.9 and 1.2, while its
        // range of 8 and the flashlight's 2 intensity and 25 range are checked exactly.
        Assert.InRange(lighter.intensity, 0.9f, 1.2f);
        Assert.Equal((8f, 2f, 25f), (lighter.range, flash.intensity, flash.range));
        Lighter.ApplyPreset(0);
    }

    [Fact]
    public void LighterPresetAndColour_SwatchesThenCustomHue()
    {
        World.Load();
        // Preset 3 sets brightness 10, range 60, colour index 1, flicker off and flashlight on;
        // index 1 resolves to plain white.
        Lighter.ApplyPreset(3);
        Assert.Equal((10f, 60f, 1, false, true), (Lighter.Bright.Value, Lighter.Range.Value, Lighter.Colour.Value, Lighter.Flicker.Value, Lighter.Flashlight.Value));
        Assert.Equal(Color.white, Lighter.ColourNow());
        Lighter.Colour.Value = 4;
        // Colour index 4 takes its colour from Hue; a hue of 1/3 gives a green with red and blue
        // both under 0.31.
        Lighter.Hue.Value = 1f / 3f;
        var c = Lighter.ColourNow();
        Assert.True(c.g > 0.99f && c.r < 0.31f && c.b < 0.31f);
        // Presets run from 0 to 3, so index 4 falls outside the preset table and throws.
        Assert.Throws<System.IndexOutOfRangeException>(() => Lighter.ApplyPreset(4));
        Lighter.ApplyPreset(0);
    }

    [Fact]
    public void AimLine_DrawsThePathAndAMarkerWhileTheBowIsAimed()
    {
        World.Load();
        // OnlyAiming makes the line wait for the aim button, and ShowDistance adds the metre label
        // checked further down.
        Aim.OnlyAiming.Value = true; Aim.ShowDistance.Value = true;
        World.Open("Lights & Aim");
        World.Click("Aim line");
        World.Run("key Insert");
        World.Run("key Alpha1");
        Assert.Empty(Aim.Points);
        // After holding aim for 0.1 s there are still no points, but after a further 0.3 s there
        // are, so the path appears only after a short hold of between 0.1 and 0.4 s.
        StandIn.KeyDownHeld(KeyCode.Mouse1);
        World.Run("wait 0.1");
        Assert.Empty(Aim.Points);
        World.Run("wait 0.3");
        Assert.True(Aim.Points.Count > 2);
        // A level shot from eye height lands on the ground ahead.
        Assert.Equal(0f, Aim.Impact.Value.y, 3);
        Assert.Equal(Color.white, Aim.MarkerColour);
        // The distance label must start with a digit and end in " m".
        Assert.Contains(StandIn.Drawn, d => d.Text.EndsWith(" m") && char.IsDigit(d.Text[0]));
        StandIn.KeyUpHeld(KeyCode.Mouse1);
        World.Run("wait 0.1");
        Assert.Empty(Aim.Points);
        // With weapon 0 switched off, even OnlyAiming off draws nothing; both values are put back
        // afterwards.
        Aim.SetWeapon(0, false);
        Aim.OnlyAiming.Value = false;
        World.Run("wait 0.1");
        Assert.Empty(Aim.Points);
        Aim.SetWeapon(0, true);
        Aim.OnlyAiming.Value = true;
    }

    [Fact]
    public void Trace_StopsAtTheFirstHit_AndTheMarkerSaysWhatItIs()
    {
        World.Load();
        foreach (var (type, colour) in new[] { (VailActorTypeId.Kelvin, new Color(0.3f, 0.6f, 1f)), (VailActorTypeId.Virginia, new Color(0.3f, 0.6f, 1f)),
                     (VailActorTypeId.Deer, new Color(0.4f, 0.95f, 0.4f)), (VailActorTypeId.Cannibal, new Color(1f, 0.3f, 0.3f)) })
        {
            // Points are cleared on each pass, so Points[^1] is the last point of this trace only.
            Aim.Points.Clear();
            var a = VailActorManager._instance._activeActors.First(x => x.TypeId == type);
            // The trace starts 1 m above and 6 m short of the actor in z, moving at 30 along +z
            // with no gravity, so it runs straight at the actor and must stop no more than 0.8 m
            // before its position.
            Aim.Trace(a.transform.position + new Vector3(0, 1, -6), new Vector3(0, 0, 30), 0f);
            Assert.Equal(colour, Aim.MarkerColour);
            Assert.Equal(Aim.Impact, Aim.Points[^1]);
            Assert.InRange(Aim.Impact.Value.z, a.transform.position.z - 0.8f, a.transform.position.z);
        }
        Aim.Points.Clear();
        // Far from any actor, with 40 along +z, gravity 9.81 and a 1 m drop, the shot lands on the
        // ground; in free fall that takes about 0.45 s and 18 m, and the marker is white.
        Aim.Trace(new Vector3(0, 1, -100), new Vector3(0, 0, 40), 9.81f);
        Assert.Equal(Color.white, Aim.MarkerColour);
        Assert.Equal(0f, Aim.Impact.Value.y, 3);
    }
}
