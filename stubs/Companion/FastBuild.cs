// Stand-in companion plug-in: one of the Nebula mods the menu lists, with just its "General"/"Enabled" switch.
using BepInEx;
using BepInEx.Unity.IL2CPP;

namespace Companion;

[BepInPlugin("prironia.sotf.nebulafastbuild", "Nebula Fast Build", "1.2.0")]
public class FastBuild : BasePlugin
{
    public override void Load() => Config.Bind("General", "Enabled", true, "Switch the mod on or off.");
}
