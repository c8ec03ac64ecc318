// Stand-in for the host game's local player (TheForest.Utils): the player's statics, teleporting and input states.
using Sons.StatSystem;
using TheForest.Items.Inventory;
using TheForest.Player.Movements;
using TheForest.UI;
using UnityEngine;

namespace TheForest.Utils;

// Sits on the "Player" root; the statics point at the player's parts while a world is loaded.
public class LocalPlayer : MonoBehaviour
{
    public static LocalPlayer _instance;
    public static Transform Transform;
    public static GameObject GameObject;
    public static Vitals Vitals;
    public static PlayerInventory Inventory;
    public static FirstPersonCharacter FpCharacter;
    public static PlayerAnimatorControl AnimControl;
    public static Camera MainCam;

    public static bool IsInWorld;
    // Settable by tests; false by default.
    public static bool IsInCaves;
    public static bool IsGliding;
    public static bool IsInGolfCart;
    public static bool IsUnderwater;

    // The backpack view on the player (open = the player is in the inventory).
    public static bool IsInInventory
    {
        get { var v = View(); return v != null && v.IsOpen; }
        set { var v = View(); if (v != null) v.IsOpen = value; }
    }

    // True while the player places a structure.
    public static bool IsConstructing
    {
        get { var p = Placing(); return p != null && p.Placing; }
        set { var p = Placing(); if (p != null) p.Placing = value; }
    }

    private static BackpackView View() => GameObject == null ? null : GameObject.GetComponent<BackpackView>();
    private static Sons.Construction.PlacementState Placing() => GameObject == null ? null : GameObject.GetComponent<Sons.Construction.PlacementState>();

    public bool AddItem(int itemId, int amount, bool preSpawn) => Inventory != null && Inventory.AddItem(itemId, amount, preSpawn, false, null);

    // Clears the statics when the world goes away.
    internal static void Clear()
    {
        _instance = null; Transform = null; GameObject = null; Vitals = null; Inventory = null; FpCharacter = null;
        AnimControl = null; MainCam = null; IsInWorld = false; IsInCaves = false; IsGliding = false; IsInGolfCart = false;
        IsUnderwater = false;
    }
}

// The player's animation state the plug-in reads.
public class PlayerAnimatorControl : MonoBehaviour
{
    public bool IsSwimming;
}

public enum InputState
{
    EnableLook,
}

// Moves the player (clears the body's motion so the jump does not carry speed).
public static class PlayerTeleportUtil
{
    public static void GotoPosition(Vector3 position)
    {
        var t = LocalPlayer.Transform;
        if (t == null) return;
        t.position = position;
        var rb = LocalPlayer.FpCharacter != null ? LocalPlayer.FpCharacter._rigidbody : null;
        if (rb != null) { rb.velocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
    }

    // Lands 1.5 m in front of the target; with faceTarget the player turns to look at it.
    public static void GotoTarget(GameObject target, bool faceTarget)
    {
        if (target == null || LocalPlayer.Transform == null) return;
        var tt = target.transform;
        var f = Vector3.ProjectOnPlane(tt.forward, Vector3.up);
        if (f.sqrMagnitude < 0.01f) f = Vector3.forward;
        var pos = tt.position + f.normalized * 1.5f;
        GotoPosition(pos);
        if (faceTarget) LocalPlayer.Transform.rotation = Quaternion.LookRotation(-f.normalized, Vector3.up);
    }
}
