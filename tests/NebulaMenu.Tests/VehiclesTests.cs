/*
 * Tests for the vehicle features: pocketing the glider and Knight V, bringing a placed glider or
 * the nearest golf cart in front of the player, cart upgrade presets and headlights, no damage
 * while driving, a speed meter, righting a tipped cart and boosting a ridden Knight V. Most need
 * the upgrades cheat through Upgrades, and the player is teleported next to where the loaded world
 * has each vehicle before its key is pressed. Changed presets and settings are set back at the
 * end.
 */
using System.Linq;
using Sons.Gameplay;
using TheForest.Items;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class VehiclesTests
{
    /// <summary>
    /// The one golf cart in the scene; Single fails if a reload left a second one.
    /// </summary>
    private static Transform Cart => Object.FindObjectsOfType<GolfCartController>().Single().transform;

    private static void Upgrades()
    {
        World.Load();
        Cheats.Set(World.Cheat("upgrades"), true);
    }

    [Fact]
    public void Pocket_PickUpKeyPocketsTheGlider_TakeOutPutsItInTheBag()
    {
        World.Load();
        World.Open("Vehicles");
        World.Click("Vehicle pocket (glider + Knight V)");
        World.Run("key Insert");
        PlayerTeleportUtil.GotoPosition(new Vector3(38, 0, 40));
        World.Run("key RightBracket");
        PlayerTeleportUtil.GotoPosition(new Vector3(-45, 0, 42));
        // RightBracket pockets the vehicle next to the player, first the glider and then the
        // Knight V, in pick-up order; both pickup objects leave the scene.
        World.Run("key RightBracket");
        Assert.Equal(new[] { ItemIds.Glider, ItemIds.KnightV }, Vehicles.Pocket);
        Assert.Null(GameObject.Find("GliderPickup") ?? GameObject.Find("KnightVPickup"));
        World.Open("Vehicles");
        Assert.True(World.Shows("2 carried"));
        // Take out moves the first pocketed vehicle, the glider, into the inventory, and the
        // Knight V stays pocketed.
        World.Click("Take out");
        Assert.Equal(new[] { ItemIds.KnightV }, Vehicles.Pocket);
        Assert.Equal(1, LocalPlayer.Inventory.AmountOf(ItemIds.Glider));
    }

    [Fact]
    public void BringGlider_PutsThePlacedOneAheadOfMe()
    {
        World.Load();
        World.Open("Vehicles");
        World.ClickRow("Bring my last placed glider / Knight V here", "Bring here");
        // The glider lands at (0, 1, 3), ahead of and above a player at the origin, and the toast
        // gives how far it was moved.
        Assert.Equal(new Vector3(0, 1, 3), GameObject.Find("GliderPickup").transform.position);
        Assert.True(World.Shows("Brought it 57 m"));
    }

    [Fact]
    public void BringCart_FindsTheCartOfEachNewWorld()
    {
        for (int i = 0; i < 2; i++)
        {
            World.Load();
            World.Open("Vehicles");
            World.ClickRow("Bring the nearest golf cart here", "Bring here");
            // The second pass loads a fresh world, so the cart must be looked up again rather than
            // reused from the first.
            Assert.Equal(new Vector3(0, 0.6f, 4), Cart.position);
        }
    }

    [Fact]
    public void Upgrades_PresetAndHeadlightsApply_SwitchOffRestores()
    {
        World.Load();
        var def = Resources.FindObjectsOfTypeAll<GolfCartControllerDefinition>().Single();
        var lamp = Cart.GetComponentInChildren<Light>();
        World.Open("Vehicles");
        World.Click("Vehicle upgrades");
        World.Click("Sporty");
        World.Slide("Headlights", 1f);
        World.Run("wait 0.1");
        // Sporty with full headlights gives acceleration 18, steering 12 and light 9; switching
        // upgrades off puts back 12, 8 and 1.5.
        Assert.Equal((18f, 12f, 9f), (def.AccelerationMaxSpeed, def.SteeringMaxSpeed, lamp.intensity), new Approx());
        World.Click("Vehicle upgrades");
        Assert.Equal((12f, 8f, 1.5f), (def.AccelerationMaxSpeed, def.SteeringMaxSpeed, lamp.intensity), new Approx());
        // Preset 0 and headlights at 1 are the defaults other tests expect.
        Vehicles.ApplyPreset(true, 0);
        Vehicles.CartLights.Value = 1f;
    }

    [Fact]
    public void NoDamage_HoldsHealthAndFallDamageOnlyWhileDriving()
    {
        Upgrades();
        var vitals = LocalPlayer.Vitals;
        PlayerTeleportUtil.GotoPosition(new Vector3(18, 0, 5));
        World.Run("key E");
        Assert.True(LocalPlayer.IsInGolfCart);
        World.Run("wait 0.1");
        vitals._health._currentValue = 60f;
        World.Run("wait 0.1");
        // While driving, health forced down to 60 is back at 100 within 0.1 s and fall damage is
        // multiplied by 0; after leaving the cart health stays at 60 and the multiplier is 1.
        Assert.Equal((100f, 0f), (vitals._health._currentValue, LocalPlayer.FpCharacter._fallDamageMultiplier));
        World.Run("key E");
        World.Run("wait 0.1");
        vitals._health._currentValue = 60f;
        World.Run("wait 0.1");
        Assert.Equal((60f, 1f), (vitals._health._currentValue, LocalPlayer.FpCharacter._fallDamageMultiplier));
    }

    [Fact]
    public void SpeedMeter_ShowsTheCartsSpeedWhileDriving()
    {
        Upgrades();
        PlayerTeleportUtil.GotoPosition(new Vector3(18, 0, 5));
        World.Run("key E");
        World.Run("hold W 2");
        Assert.True(World.Shows("43 km/h"));
        Vehicles.ApplyPreset(true, 2);
        World.Run("hold W 2");
        // Two seconds on W reads 43 km/h, and preset 2 doubles that to 86.
        Assert.True(World.Shows("86 km/h"));
        Vehicles.ApplyPreset(true, 0);
        Vehicles.SpeedMeter.Value = false;
        // With the meter off, no km/h text is drawn even while driving.
        World.Run("wait 0.1");
        Assert.False(World.Shows("km/h"));
        Vehicles.SpeedMeter.Value = true;
        World.Run("key E");
    }

    [Fact]
    public void FlipKey_RightsTheTippedCart()
    {
        Upgrades();
        // The cart is turned 90 degrees and rolled onto its roof; U near it must set it upright at
        // the same x and z, lifted above 1.1.
        Cart.rotation = Quaternion.Euler(0, 90, 180);
        PlayerTeleportUtil.GotoPosition(new Vector3(16, 0, 5));
        World.Run("key U");
        Assert.True(Vector3.Dot(Cart.up, Vector3.up) > 0.999f);
        Assert.Equal((20f, 5f), (Cart.position.x, Cart.position.z));
        Assert.True(Cart.position.y > 1.1f);
    }

    [Fact]
    public void BoostKey_PushesTheRiddenKnightVForward()
    {
        Upgrades();
        PlayerTeleportUtil.GotoPosition(new Vector3(-45, 0, 42));
        World.Run("key E");
        // Ten seconds let the bike settle to zero velocity, so the speed measured after Shift
        // comes from the boost alone, between 10 and 12 along z.
        World.Run("wait 10");
        var body = GameObject.Find("KnightVPickup").GetComponent<Rigidbody>();
        Assert.Equal(Vector3.zero, body.velocity);
        World.Run("key LeftShift");
        Assert.InRange(body.velocity.z, 10f, 12f);
        Assert.True(World.Shows("km/h"));
        World.Run("key E");
    }
}
