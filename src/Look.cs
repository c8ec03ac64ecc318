using System.IO;
using BepInEx.Configuration;
using Sons.Characters;
using TheForest.Utils;
using UnityEngine;

namespace NebulaMenu;

/// <summary>The character's look: one of the host game's 8 face and skin sets, a live mirror, and a pick per save.</summary>
internal static class Look
{
    internal static ConfigEntry<bool> Enabled = null!, MirrorOn = null!, PerSave = null!;
    internal static ConfigEntry<int> Race = null!;
    internal static readonly string[] Names =
    {
        "Look 1 · light", "Look 2 · medium", "Look 3 · tan", "Look 4 · dark",
        "Look 5 · light", "Look 6 · medium", "Look 7 · tan", "Look 8 · dark",
    };

    /// <summary>True while the character wears our pick instead of the game's own look.</summary>
    private static bool _changed;
    private static Camera _mirror;

    internal static void Bind(ConfigFile c)
    {
        Enabled = c.Bind("Look", "UseMyPick", false, "Use the picked look instead of the game's own.");
        Race = c.Bind("Look", "Pick", 0, new ConfigDescription("The picked look, 0–7.", new AcceptableValueRange<int>(0, 7)));
        MirrorOn = c.Bind("Look", "LiveMirror", true, "Show the live mirror on the Look page.");
        PerSave = c.Bind("Look", "PerSave", false, "Each save keeps its own pick.");
    }

    private static PlayerLook Player() => LocalPlayer.Transform == null ? null : LocalPlayer.Transform.GetComponentInChildren<PlayerLook>(true);

    /// <summary>Picks a look, switches "use my pick" on and changes the character at once.</summary>
    internal static void Pick(int i)
    {
        Race.Value = i;
        Enabled.Value = true;
        Update();
        if (PerSave.Value && SaveMgr.SaveId != 0)
        {
            Directory.CreateDirectory(SaveMgr.DataDir);
            File.WriteAllText(FileFor(SaveMgr.SaveId.ToString()), i.ToString());
        }
    }

    /// <summary>Keeps the pick on the character, and gives the game's own look back once it is switched off.</summary>
    internal static void Update()
    {
        var p = Player();
        if (p == null) return;
        if (Enabled.Value)
        {
            if (p.CurrentVariation != Race.Value) p.SetVariation(Race.Value);
            _changed = true;
        }
        else if (_changed)
        {
            p.SetVariation(p._defaultVariation);
            _changed = false;
        }
    }

    /// <summary>A live picture of the player from a camera 2 m in front of them, or null with the mirror off.</summary>
    internal static Texture Mirror()
    {
        var me = LocalPlayer.Transform;
        if (!MirrorOn.Value || me == null) { Reset(); return null; }
        if (_mirror == null)
        {
            _mirror = new GameObject("NebulaMirror").AddComponent<Camera>();
            _mirror.targetTexture = new RenderTexture(256, 320, 16);
        }
        _mirror.transform.position = me.position + me.forward * 2f + Vector3.up * 1.5f;
        _mirror.transform.LookAt(me.position + Vector3.up * 1.5f);
        return _mirror.targetTexture;
    }

    private static string FileFor(string id) => Path.Combine(SaveMgr.DataDir, id + "-look.txt");

    /// <summary>With PerSave, the save's own pick comes back; a save without one shows the game's own look.</summary>
    internal static void OnWorldLoaded(string id)
    {
        if (!PerSave.Value) return;
        if (!string.IsNullOrEmpty(id) && File.Exists(FileFor(id)) && int.TryParse(File.ReadAllText(FileFor(id)), out int r))
        { Race.Value = r; Enabled.Value = true; }
        else Enabled.Value = false;
    }

    /// <summary>Out of the world: the mirror camera goes, and a new character starts from the game's own look.</summary>
    internal static void Reset()
    {
        if (_mirror != null) Object.Destroy(_mirror.gameObject);
        _mirror = null;
    }
}
