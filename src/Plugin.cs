/*
 * Plugin entry point: Load binds settings and features to the config, registers cheats and applies
 * Harmony patches under GUID. It then registers Menu with the IL2CPP runtime, which must happen
 * before AddComponent can add that injected type.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;

namespace NebulaMenu;

[BepInPlugin(GUID, "Nebula Menu", "1.0.0")]
public class Plugin : BasePlugin
{
    internal const string GUID = "prironia.sotf.nebulamenu";
    internal static ManualLogSource L = null!;

    public override void Load()
    {
        L = Log;
        Settings.Bind(Config);
        Features.BindAll(Config);
        Cheats.RegisterAll();
        Features.PatchAll(new Harmony(GUID));
        ClassInjector.RegisterTypeInIl2Cpp<Menu>();
        AddComponent<Menu>();
        L.LogInfo($"Nebula Menu 1.0.0 loaded, {Settings.OpenKey.Value} opens the menu");
    }
}
