using BepInEx.Configuration;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

/// <summary>Fly: free movement along the camera, with the player's gravity off while flying.</summary>
internal static class Fly
{
    internal static ConfigEntry<KeyCode> Key = null!;
    internal static ConfigEntry<float> Speed = null!;
    internal static ConfigEntry<bool> Look = null!;
    internal static ConfigEntry<bool> SafeLanding = null!;
    internal static ConfigEntry<bool> ShowTag = null!;

    internal static bool Active;
    /// <summary>True from the end of a flight with SafeLanding until the player is grounded.</summary>
    private static bool _landing;

    internal static void Bind(ConfigFile c)
    {
        Key = c.Bind("Fly", "Key", KeyCode.F, "Switches fly on and off.");
        Speed = c.Bind("Fly", "Speed", 15f, new ConfigDescription("Fly speed in metres per second.", new AcceptableValueRange<float>(4f, 80f)));
        Look = c.Bind("Fly", "FlyWhereILook", true, "W climbs when you look up.");
        SafeLanding = c.Bind("Fly", "SafeLanding", true, "No fall damage after flying until you touch ground.");
        ShowTag = c.Bind("Fly", "ShowTag", true, "Show a FLYING tag on screen.");
    }

    /// <summary>The "fly" cheat's OnChange: starts or ends a flight.</summary>
    internal static void OnSwitch(bool on)
    {
        if (on == Active) return;
        Active = on;
        var rb = LocalPlayer.FpCharacter?._rigidbody;
        if (rb != null) { rb.useGravity = !on; rb.velocity = Vector3.zero; }
        if (on) { _landing = false; FallGuard.Set("fly", false); }
        else if (SafeLanding.Value) { _landing = true; FallGuard.Set("fly", true); }
    }

    internal static void Update(bool keysFree)
    {
        if (keysFree && Features.KeyDown(Key))
        {
            var fly = Cheats.Get("fly");
            Cheats.Set(fly, !fly.On);
            Hud.Toast("Fly: " + (fly.On ? "ON" : "OFF"), 1.5f);
        }
        if (!Active) return;
        var me = LocalPlayer.Transform;
        if (me == null) return;
        if (keysFree)
        {
            // + and − change the speed in steps of 2 within 4–80.
            if (Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus)) Speed.Value = Mathf.Clamp(Speed.Value + 2f, 4f, 80f);
            if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus)) Speed.Value = Mathf.Clamp(Speed.Value - 2f, 4f, 80f);
            var dir = Direction();
            // Shift triples the speed. The move is Speed × time along the chosen direction: 15 m/s held for 2 s
            // is 30 m.
            if (dir.sqrMagnitude > 0f)
                me.position += dir.normalized * Speed.Value * (Input.GetKey(KeyCode.LeftShift) ? 3f : 1f) * Time.deltaTime;
        }
        if (ShowTag.Value) Hud.Tag($"<b><color=#c4a8ff>FLYING</color></b> · {Speed.Value:0}");
    }

    /// <summary>
    /// W/S along the camera (kept level unless Look is on), A/D sideways, Space up and Ctrl down.
    /// </summary>
    internal static Vector3 Direction()
    {
        var cam = Camera.main != null ? Camera.main.transform : LocalPlayer.Transform;
        var fwd = Look.Value ? cam.forward : Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized;
        var right = Vector3.ProjectOnPlane(cam.right, Vector3.up).normalized;
        var d = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) d += fwd;
        if (Input.GetKey(KeyCode.S)) d -= fwd;
        if (Input.GetKey(KeyCode.D)) d += right;
        if (Input.GetKey(KeyCode.A)) d -= right;
        if (Input.GetKey(KeyCode.Space)) d += Vector3.up;
        if (Input.GetKey(KeyCode.LeftControl)) d -= Vector3.up;
        return d;
    }

    /// <summary>Keeps the body still so the game's physics doesn't pull it while flying.</summary>
    internal static void FixedUpdate()
    {
        if (!Active) return;
        var rb = LocalPlayer.FpCharacter?._rigidbody;
        if (rb != null) { rb.useGravity = false; rb.velocity = Vector3.zero; }
    }

    /// <summary>Ends the safe-landing hold once the player stands on the ground again.</summary>
    internal static void ReleaseCheck()
    {
        if (!_landing) return;
        var fp = LocalPlayer.FpCharacter;
        if (fp != null && !fp.Grounded) return;
        _landing = false;
        FallGuard.Set("fly", false);
    }

    internal static void Reset()
    {
        Active = false;
        _landing = false;
        FallGuard.Set("fly", false);
    }
}
