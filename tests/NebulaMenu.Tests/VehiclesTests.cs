using System.Linq;
using Sons.Gameplay;
using TheForest.Items;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace NebulaMenu.Tests;

public class VehiclesTests
{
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
        Assert.Equal(new[] { ItemIds.Glider }, Vehicles.Pocket);
        Assert.Null(GameObject.Find("GliderPickup"));
        World.Open("Vehicles");
        Assert.True(World.Shows("1 carried"));
        World.Click("Take out");
        Assert.Empty(Vehicles.Pocket);
        Assert.Equal(1, LocalPlayer.Inventory.AmountOf(ItemIds.Glider));
    }

    [Fact]
    public void BringGlider_PutsThePlacedOneAheadOfMe()
    {
        World.Load();
        World.Open("Vehicles");
        World.ClickRow("Bring my last placed glider / Knight V here", "Bring here");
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
        Assert.Equal((18f, 12f, 9f), (def.AccelerationMaxSpeed, def.SteeringMaxSpeed, lamp.intensity), new Approx());
        World.Click("Vehicle upgrades");
        Assert.Equal((12f, 8f, 1.5f), (def.AccelerationMaxSpeed, def.SteeringMaxSpeed, lamp.intensity), new Approx());
        Vehicles.ApplyPreset(true, 0);
        Vehicles.CartLights.Value = 1f;
    }

    [Fact]
    public void NoDamage_HoldsHealthAndFallDamageOnlyWhileDriving()
    {
        Upgrades();
        var vitals = LocalPlayer.Vitals;
        LocalPlayer.IsInGolfCart = true;
        World.Run("wait 0.1");
        vitals._health._currentValue = 60f;
        World.Run("wait 0.1");
        Assert.Equal((100f, 0f), (vitals._health._currentValue, LocalPlayer.FpCharacter._fallDamageMultiplier));
        LocalPlayer.IsInGolfCart = false;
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
        LocalPlayer.IsInGolfCart = true;
        Cart.GetComponent<Rigidbody>().velocity = new Vector3(10, 0, 0);
        World.Run("wait 0.1");
        Assert.True(World.Shows("36 km/h"));
        Vehicles.SpeedMeter.Value = false;
        World.Run("wait 0.1");
        Assert.False(World.Shows("km/h"));
        Vehicles.SpeedMeter.Value = true;
        LocalPlayer.IsInGolfCart = false;
    }

    [Fact]
    public void FlipKey_RightsTheTippedCart()
    {
        Upgrades();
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
        var kva = LocalPlayer.Transform.GetComponentInChildren<PlayerKnightVAction>(true);
        kva._rigidbody = kva.gameObject.AddComponent<Rigidbody>();
        kva._rigidbody.useGravity = false;
        typeof(PlayerKnightVAction).GetField("_riding", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(kva, true);
        kva.gameObject.SetActive(true);
        World.Run("wait 10");
        World.Run("key LeftShift");
        Assert.Equal(new Vector3(0, 0, 12), kva._rigidbody.velocity);
        World.Run("wait 0.1");
        Assert.True(World.Shows("43 km/h"));
    }
}
