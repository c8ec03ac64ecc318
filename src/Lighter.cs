using System;
using BepInEx.Configuration;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

/// <summary>A brighter lighter (and flashlight): intensity, range and colour, with the game's own kept.</summary>
internal static class Lighter
{
    internal static ConfigEntry<int> Preset = null!, Colour = null!;
    internal static ConfigEntry<float> Bright = null!, Range = null!, Hue = null!;
    internal static ConfigEntry<bool> Flicker = null!, Flashlight = null!;

    internal static readonly string[] PresetNames = { "Normal", "Camp", "Torch", "Spotlight" };
    /// <summary>Warm, white, cold blue, green; Colour 4 is custom from Hue.</summary>
    internal static readonly Color[] Swatches =
    {
        new Color(1f, 0.72f, 0.42f), new Color(1f, 1f, 1f), new Color(0.62f, 0.8f, 1f), new Color(0.55f, 1f, 0.6f),
    };

    private static Light _lighter, _flash;
    private static (float i, float r, Color c) _ownLighter, _ownFlash;
    private static bool _changed;

    internal static void Bind(ConfigFile c)
    {
        Preset = c.Bind("Lighter", "Preset", 0, "0 Normal 1 Camp 2 Torch 3 Spotlight");
        Bright = c.Bind("Lighter", "Brightness", 1f, new ConfigDescription("× the lighter's own brightness.", new AcceptableValueRange<float>(0.5f, 20f)));
        Range = c.Bind("Lighter", "Range", 10f, new ConfigDescription("How far the light reaches, in metres.", new AcceptableValueRange<float>(5f, 120f)));
        Colour = c.Bind("Lighter", "Colour", 0, new ConfigDescription("0–3 swatches, 4 custom.", new AcceptableValueRange<int>(0, 4)));
        Hue = c.Bind("Lighter", "CustomHue", 0.08f, new ConfigDescription("Hue of the custom colour.", new AcceptableValueRange<float>(0f, 1f)));
        Flicker = c.Bind("Lighter", "Flicker", true, "Keep the flame's flicker.");
        Flashlight = c.Bind("Lighter", "AlsoFlashlight", false, "The same brightness, range and colour on the flashlight.");
    }

    internal static void RegisterCheats(Action<Cheat> add)
    {
        add(new Cheat("lighter", "Lights & Aim", "LIGHTER", "Brighter lighter", true) { OnChange = b => { if (!b) Restore(); } });
    }

    /// <summary>
    /// Rows are the presets; columns brightness, range, colour, flicker and flashlight. A p outside 0–3 throws.
    /// Torch gives 4× brightness, 30 m, white, steady, with the flashlight.
    /// </summary>
    internal static void ApplyPreset(int p)
    {
        (float b, float r, int c, bool f, bool fl)[] v =
        {
            (1f, 10f, 0, true, false), (2.5f, 20f, 0, true, false), (4f, 30f, 1, false, true), (10f, 60f, 1, false, true),
        };
        var a = v[p];
        Preset.Value = p; Bright.Value = a.b; Range.Value = a.r; Colour.Value = a.c; Flicker.Value = a.f; Flashlight.Value = a.fl;
    }

    /// <summary>A swatch for 0–3; anything else is the custom hue at full brightness.</summary>
    internal static Color ColourNow() =>
        Colour.Value >= 0 && Colour.Value < Swatches.Length ? Swatches[Colour.Value] : Color.HSVToRGB(Hue.Value, 0.7f, 1f);

    /// <summary>Finds the lights on the player once per player, keeping their own values.</summary>
    internal static void Update()
    {
        if (_lighter != null && _flash != null) return;
        var me = LocalPlayer.Transform;
        if (me == null) return;
        foreach (var li in me.GetComponentsInChildren<Light>(true))
        {
            if (_lighter == null && li.name.Contains("Lighter")) { _lighter = li; _ownLighter = (li.intensity, li.range, li.color); }
            else if (_flash == null && li.name.Contains("Flashlight")) { _flash = li; _ownFlash = (li.intensity, li.range, li.color); }
        }
    }

    /// <summary>
    /// After the game's own flicker: own × Bright when steady, or this frame's flickered value × Bright.
    /// </summary>
    internal static void LateUpdate()
    {
        if (!Cheats.Get("lighter").On) return;
        _changed = true;
        if (_lighter != null)
        {
            _lighter.intensity = (Flicker.Value ? _lighter.intensity : _ownLighter.i) * Bright.Value;
            _lighter.range = Range.Value;
            _lighter.color = ColourNow();
        }
        if (_flash != null)
        {
            if (Flashlight.Value) { _flash.intensity = _ownFlash.i * Bright.Value; _flash.range = Range.Value; _flash.color = ColourNow(); }
            else Put(_flash, _ownFlash);
        }
    }

    internal static void Restore()
    {
        if (!_changed) return;
        _changed = false;
        if (_lighter != null) Put(_lighter, _ownLighter);
        if (_flash != null) Put(_flash, _ownFlash);
    }

    private static void Put(Light li, (float i, float r, Color c) own) { li.intensity = own.i; li.range = own.r; li.color = own.c; }
}
