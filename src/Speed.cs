using TheForest.Utils;

namespace NebulaMenu;

internal static class Speed
{
    private static nint _fp;
    private static float _own;

    /// <summary>Stores the multiplier and sets the run speed to the game's own × v: own 5.4 at 1.5 runs 8.1.</summary>
    internal static void Set(float v)
    {
        Settings.RunSpeed.Value = v;
        var fp = LocalPlayer.FpCharacter;
        if (fp == null) return;
        // The game's own speed is kept once per player object, so repeated sets don't compound.
        if (fp.Pointer != _fp) { _fp = fp.Pointer; _own = fp._runSpeed; }
        fp._runSpeed = _own * Settings.RunSpeed.Value;
    }

    /// <summary>Per frame in a world: a new player object gets the stored multiplier too.</summary>
    internal static void Update()
    {
        var fp = LocalPlayer.FpCharacter;
        if (fp != null && fp.Pointer != _fp) Set(Settings.RunSpeed.Value);
    }
}
