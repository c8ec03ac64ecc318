/*
 * Scales the engine's shadow distance, LOD bias and frame rate cap, plus the active terrain's
 * grass density and tree distance, by configured factors, and keeps a smoothed frame rate. Update
 * runs each frame and always samples the frame rate. It then either applies the factors to the
 * values KeepOwn captured before the first change, or, while Enabled is off, has Restore write
 * those values back once. Bind must run before anything else, since every entry is null until
 * then.
 */
using BepInEx.Configuration;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

/// <summary>Frame rate readout and the engine's detail settings as factors of the game's own.</summary>
internal static class Perf
{
    internal static ConfigEntry<bool> Enabled = null!, ShowFps = null!, Smart = null!, CaveHelp = null!;
    internal static ConfigEntry<int> Preset = null!, Limit = null!;
    internal static ConfigEntry<float> Grass = null!, Distance = null!, Shadow = null!;

    /// <summary>Index 3 is the game's own; the page shows it while Enabled is off.</summary>
    internal static readonly string[] PresetNames = { "Fast", "Balanced", "Pretty", "Game's own" };
    internal static readonly string[] LimitNames = { "Off", "30", "60", "120" };
    /// <summary>
    /// Parallel to LimitNames by index; -1 is Unity's targetFrameRate value for the platform
    /// default.
    /// </summary>
    private static readonly int[] Limits = { -1, 30, 60, 120 };

    /// <summary>
    /// The first measured frame sets this to 1/dt, then each frame moves it a tenth of the way
    /// toward 1/dt, so from 60 a 20 ms frame (50 FPS) gives 59.
    /// </summary>
    internal static float Fps;
    /// <summary>
    /// Oldest sample first and newest last; 40 samples taken every 0.25 s span 10 seconds, and
    /// slots not yet filled stay 0.
    /// </summary>
    internal static readonly float[] History = new float[40];
    private static float _nextSample;

    /// <summary>The game's own values, taken before the first change; the terrain's per terrain object.</summary>
    private static bool _ownKept, _applied;
    private static float _ownShadow, _ownLod;
    private static int _ownLimit;
    private static nint _terrain;
    private static float _ownGrass, _ownTrees;

    internal static void Bind(ConfigFile c)
    {
        Enabled = c.Bind("Performance", "UseMySettings", false, "Use these settings instead of the game's own.");
        Preset = c.Bind("Performance", "Preset", 1, new ConfigDescription("0 Fast 1 Balanced 2 Pretty", new AcceptableValueRange<int>(0, 2)));
        Grass = c.Bind("Performance", "Grass", 1f, new ConfigDescription("× the game's grass amount.", new AcceptableValueRange<float>(0f, 1.5f)));
        Distance = c.Bind("Performance", "Distance", 1f, new ConfigDescription("× the game's tree and object distance.", new AcceptableValueRange<float>(0.3f, 2f)));
        Shadow = c.Bind("Performance", "Shadows", 1f, new ConfigDescription("× the game's shadow distance.", new AcceptableValueRange<float>(0.2f, 1.5f)));
        Limit = c.Bind("Performance", "FpsLimit", 0, new ConfigDescription("0 off, 1 = 30, 2 = 60, 3 = 120", new AcceptableValueRange<int>(0, 3)));
        ShowFps = c.Bind("Performance", "ShowFps", false, "Frame rate on screen.");
        Smart = c.Bind("Performance", "Smart", false, "Lower grass and shadows while the frame rate is under 60.");
        CaveHelp = c.Bind("Performance", "CaveHelp", false, "Lower them further in caves.");
    }

    /// <summary>Rows are presets 0–2; columns grass, distance, shadow. Balanced is 70%, 90%, 80%.</summary>
    internal static void ApplyPreset(int p)
    {
        // p must be 0 to 3; any other value throws at v[p].
        if (p == 3) { ResetAll(); return; }
        float[][] v = { new[] { 0.3f, 0.6f, 0.4f }, new[] { 0.7f, 0.9f, 0.8f }, new[] { 1.3f, 1.6f, 1.3f } };
        Preset.Value = p; Grass.Value = v[p][0]; Distance.Value = v[p][1]; Shadow.Value = v[p][2];
        Enabled.Value = true;
    }

    internal static void ResetAll()
    {
        Enabled.Value = false;
        Grass.Value = 1f; Distance.Value = 1f; Shadow.Value = 1f; Limit.Value = 0;
        Restore();
    }

    /// <summary>
    /// Grass and shadow factors after the automatic rules: under 60 FPS smart mode takes them to 60% and 70%, and
    /// in a cave CaveHelp halves them again. Grass 1 at 45 FPS in a cave gives 0.3.
    /// </summary>
    internal static (float grass, float shadow) Factors(float fps, bool inCave)
    {
        float g = Grass.Value, s = Shadow.Value;
        // The test is strict, so at exactly 60 FPS nothing is lowered; shadow 1 at 45 FPS in a
        // cave gives 0.7 × 0.5 = 0.35.
        if (Smart.Value && fps < 60f) { g *= 0.6f; s *= 0.7f; }
        if (CaveHelp.Value && inCave) { g *= 0.5f; s *= 0.5f; }
        return (g, s);
    }

    internal static void Update(bool inWorld)
    {
        // Unscaled time keeps the readout correct while the game's time scale is changed or 0; a
        // zero dt is skipped so 1/dt is never taken.
        float dt = Time.unscaledDeltaTime;
        if (dt > 0f) Fps = Fps <= 0f ? 1f / dt : Mathf.Lerp(Fps, 1f / dt, 0.1f);
        if (Time.unscaledTime >= _nextSample)
        {
            _nextSample = Time.unscaledTime + 0.25f;
            System.Array.Copy(History, 1, History, 0, History.Length - 1);
            History[History.Length - 1] = Fps;
        }
        if (ShowFps.Value) Hud.Tag($"<b>{Fps:0}</b> FPS");

        // Restore only acts after an Update has applied values, so calling it every frame while
        // off writes once; returning here also keeps KeepOwn from capturing anything before the
        // first enabled frame.
        if (!Enabled.Value) { Restore(); return; }
        KeepOwn();
        var (grass, shadow) = Factors(Fps, inWorld && LocalPlayer.IsInCaves);
        QualitySettings.shadowDistance = _ownShadow * shadow;
        // The factors always multiply the captured values, not the current ones, so applying every
        // frame never compounds: an own LOD bias of 2 with Distance 0.9 stays 1.8.
        QualitySettings.lodBias = _ownLod * Distance.Value;
        // The clamp keeps a Limit outside 0–3 from indexing past the table; Limit 2 gives 60.
        Application.targetFrameRate = Limits[Mathf.Clamp(Limit.Value, 0, Limits.Length - 1)];
        var t = Terrain.activeTerrain;
        if (t != null) { t.detailObjectDensity = _ownGrass * grass; t.treeDistance = _ownTrees * Distance.Value; }
        _applied = true;
    }

    private static void KeepOwn()
    {
        if (!_ownKept)
        {
            _ownKept = true;
            _ownShadow = QualitySettings.shadowDistance; _ownLod = QualitySettings.lodBias; _ownLimit = Application.targetFrameRate;
        }
        var t = Terrain.activeTerrain;
        // Pointer identifies the native terrain object, so when a different terrain becomes
        // active, its own grass and tree values are read before it is scaled.
        if (t != null && t.Pointer != _terrain) { _terrain = t.Pointer; _ownGrass = t.detailObjectDensity; _ownTrees = t.treeDistance; }
    }

    /// <summary>Puts the game's own values back once after a change.</summary>
    private static void Restore()
    {
        if (!_applied) return;
        _applied = false;
        QualitySettings.shadowDistance = _ownShadow; QualitySettings.lodBias = _ownLod; Application.targetFrameRate = _ownLimit;
        var t = Terrain.activeTerrain;
        // Terrain values go back only to the terrain they were read from; a different active
        // terrain keeps what it has.
        if (t != null && t.Pointer == _terrain) { t.detailObjectDensity = _ownGrass; t.treeDistance = _ownTrees; }
    }
}
