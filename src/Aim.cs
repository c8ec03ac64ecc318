using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Sons.Ai.Vail;
using TheForest.Items.World;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

/// <summary>The aim line: the path of the held weapon's projectile and a marker where it lands.</summary>
internal static class Aim
{
    /// <summary>The weapons that shoot a projectile, with their item ids. Spears are thrown by hand.</summary>
    private static readonly (string name, int id)[] Weapons = { ("Bow", 443), ("Crossbow", 365), ("Slingshot", 459) };
    internal static readonly string[] WeaponNames = Weapons.Select(w => w.name).ToArray();

    internal static ConfigEntry<string> For = null!;
    internal static ConfigEntry<bool> Dotted = null!, ShowDistance = null!, OnlyAiming = null!;
    internal static ConfigEntry<float> Thickness = null!, SeeThrough = null!;

    internal static readonly List<Vector3> Points = new();
    internal static Vector3? Impact;
    internal static Color MarkerColour = Color.white;
    /// <summary>Time.time when aiming started; -1 while not aiming.</summary>
    private static float _aimSince = -1f;
    private static RangedWeapon _held;

    internal static void Bind(ConfigFile c)
    {
        For = c.Bind("Aim", "Weapons", string.Join(",", WeaponNames), "Weapons that show the line.");
        Dotted = c.Bind("Aim", "Dotted", false, "Dotted instead of solid.");
        Thickness = c.Bind("Aim", "Thickness", 3f, new ConfigDescription("Line thickness in pixels.", new AcceptableValueRange<float>(1f, 8f)));
        SeeThrough = c.Bind("Aim", "SeeThrough", 0.2f, new ConfigDescription("How see-through the line is.", new AcceptableValueRange<float>(0f, 0.8f)));
        ShowDistance = c.Bind("Aim", "ShowDistance", true, "Distance next to the marker.");
        OnlyAiming = c.Bind("Aim", "OnlyWhenAiming", true, "Only after aiming a moment.");
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("aim", "Lights & Aim", "AIM LINE", "Aim line", true));
    }

    internal static bool WeaponOn(int i) => Settings.Names(For).Contains(WeaponNames[i]);
    internal static void SetWeapon(int i, bool on) => Settings.PutName(For, WeaponNames, WeaponNames[i], on);

    /// <summary>Hooks the game's aiming so the line knows since when the player aims.</summary>
    internal static void Patch(Harmony h)
    {
        var m = AccessTools.Method(typeof(RangedWeapon), nameof(RangedWeapon.SetAiming));
        h.Patch(m, postfix: new HarmonyMethod(typeof(Aim), nameof(AimPostfix)));
        Plugin.L.LogInfo("Aim: hook on RangedWeapon.SetAiming OK");
    }

    private static void AimPostfix(bool aiming) => _aimSince = aiming ? Time.time : -1f;

    /// <summary>Picks the held, switched-on weapon, or none; OnlyAiming waits for 0.25 s of aiming.</summary>
    internal static void Update()
    {
        _held = null;
        if (!Cheats.Get("aim").On) return;
        if (OnlyAiming.Value && (_aimSince < 0f || Time.time - _aimSince < 0.25f)) return;
        var me = LocalPlayer.Transform;
        if (me == null) return;
        var w = me.GetComponentsInChildren<RangedWeapon>(false).FirstOrDefault(x => x.isActiveAndEnabled);
        int i = w == null ? -1 : Array.FindIndex(Weapons, x => x.id == w._itemId);
        if (i >= 0 && WeaponOn(i)) _held = w;
    }

    /// <summary>With the camera in its final place: the path, stopped at the first hit.</summary>
    internal static void LateUpdate()
    {
        Points.Clear();
        Impact = null;
        var cam = Camera.main;
        if (_held == null || cam == null) return;
        var t = cam.transform;
        Trace(t.position + t.forward, t.forward * _held._projectileSpeed, _held._projectileGravity);
    }

    /// <summary>
    /// Steps the flight 0.02 s at a time for at most 4 s, casting from point to point; the first hit ends the
    /// path and becomes Impact. At 40 m/s level, with gravity 9.81, the path drops 1.2 m over its first 20 m.
    /// </summary>
    internal static void Trace(Vector3 p, Vector3 v, float gravity)
    {
        Points.Add(p);
        const float dt = 0.02f;
        for (int i = 0; i < 200; i++)
        {
            var next = p + v * dt;
            v += Vector3.down * gravity * dt;
            var seg = next - p;
            if (Physics.Raycast(p, seg.normalized, out var hit, seg.magnitude))
            {
                Points.Add(hit.point);
                Impact = hit.point;
                MarkerColour = ColourFor(hit.collider);
                return;
            }
            Points.Add(next);
            p = next;
        }
    }

    /// <summary>Red enemy, green animal, blue Kelvin or Virginia, white for the ground and everything else.</summary>
    internal static Color ColourFor(Collider c)
    {
        var a = c == null ? null : c.GetComponentInParent<VailActor>();
        if (a == null) return Color.white;
        if (a.TypeId == VailActorTypeId.Kelvin || a.TypeId == VailActorTypeId.Virginia) return new Color(0.3f, 0.6f, 1f);
        return a.ClassId == VailActorClassId.Animal ? new Color(0.4f, 0.95f, 0.4f) : new Color(1f, 0.3f, 0.3f);
    }
}
