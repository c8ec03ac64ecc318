// Stand-in only (no part of the host game): the small world that loading a save lays out, going back to the
// title, the stand-in player's keys (StandInPlayer), the enemy that hits (StandInEnemy), and Scene.Describe() for
// the example's `state` command.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Construction.Anim;
using Sons.Ai.Vail;
using Sons.Ai.Vail.StimuliTypes;
using Sons.Characters;
using Sons.Crafting.Structures;
using Sons.Construction;
using Sons.Environment;
using Sons.Gameplay;
using Sons.Input;
using Sons.Inventory;
using Sons.Items.Core;
using Sons.StatSystem;
using TheForest;
using TheForest.Items;
using TheForest.Items.Inventory;
using TheForest.Items.Special;
using TheForest.Items.World;
using TheForest.Player.Movements;
using TheForest.UI;
using TheForest.Utils;
using UnityEngine;

namespace GameStandIn;

// The world (positions in metres, y up, the ground's top at y = 0):
//   Terrain (BoxCollider 4000×2×4000), the Player at (0,0,0) facing +z with health 100/100,
//   Kelvins at (−3,0,12) and (3,0,14), Virginia at (6,0,20), a Cannibal (fighting) at (−8,0,30), a Deer at (10,0,25),
//   a golf cart at (20,0,5), a placed glider "GliderPickup" at (40,0,40), a placed Knight V "KnightVPickup" at
//   (−45,0,45), logs at (1,0,2), (1.6,0,2.4), (2.2,0,2.8),
//   a plank at (2.6,0,3.2), a stone at (−2.5,0,3), "Wall (blueprint)" at (−6,0,6) with 4 of 12 parts,
//   /Lakes/Lake1 at (−60,0,−40), /Streams at (50,0,−30), OceanZone at (0,0,−900).
//   Bag: Bow 1, Arrows 20, Energy Bar 3, Rope 2. Clock: day 1 10:00. Weather: Sunny.
public static class Scene
{
    private static readonly List<Object> _owned = new();

    // Lays out the world (what SaveGameManager.Load does first); a world already there goes away first.
    public static void Layout()
    {
        ToTitle();
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        ItemDatabaseManager.Load();
        TimeOfDayHolder.SetDirect(1, 10, 0, 0, 0, true, -1f, null, false);
        DebugConsole.Weather = "Sunny";

        var terrain = Root("Terrain", Vector3.zero);
        terrain.AddComponent<Terrain>();
        Box(terrain, new Vector3(0f, -1f, 0f), new Vector3(4000f, 2f, 4000f));

        VailActorManager._instance = Root("VailActorManager", Vector3.zero).AddComponent<VailActorManager>();
        CharacterManager.Instance = Root("CharacterManager", Vector3.zero).AddComponent<CharacterManager>();
        Endnight.Types.SingletonBehaviour<StructureCraftingSystem>._instance =
            Root("StructureCraftingSystem", Vector3.zero).AddComponent<StructureCraftingSystem>();

        BuildPlayer();

        AddKelvin(new Vector3(-3f, 0f, 12f));
        AddKelvin(new Vector3(3f, 0f, 14f));
        AddVirginia(new Vector3(6f, 0f, 20f));
        var enemy = Actor("Cannibal", new Vector3(-8f, 0f, 30f), VailActorTypeId.Cannibal, VailActorClassId.Human, 80f);
        enemy._combatAware = true;
        enemy.gameObject.AddComponent<StandInEnemy>();
        Actor("Deer", new Vector3(10f, 0f, 25f), VailActorTypeId.Deer, VailActorClassId.Animal, 40f);

        var cart = Root("GolfCart", new Vector3(20f, 0f, 5f));
        cart.AddComponent<GolfCartController>();
        cart.AddComponent<Rigidbody>();
        Box(cart, new Vector3(0f, 0.6f, 0f), new Vector3(1.4f, 1.2f, 2.4f));
        Lamp(cart, "HeadlightLeft", new Vector3(-0.5f, 0.8f, 1.2f), 1.5f, 20f, new Color(1f, 0.95f, 0.8f));
        Lamp(cart, "HeadlightRight", new Vector3(0.5f, 0.8f, 1.2f), 1.5f, 20f, new Color(1f, 0.95f, 0.8f));
        Own(new GolfCartControllerDefinition { name = "GolfCartDefinition" });
        Own(new KnightVControlDefinition { name = "KnightVDefinition" });

        Box(Root("GliderPickup", new Vector3(40f, 0f, 40f)), new Vector3(0f, 0.5f, 0f), new Vector3(3f, 1f, 2f));
        var knightV = Root("KnightVPickup", new Vector3(-45f, 0f, 45f));
        knightV.AddComponent<Rigidbody>();
        Box(knightV, new Vector3(0f, 0.5f, 0f), new Vector3(1f, 1f, 2f));

        Ground(ItemIds.Log, new Vector3(1f, 0f, 2f));
        Ground(ItemIds.Log, new Vector3(1.6f, 0f, 2.4f));
        Ground(ItemIds.Log, new Vector3(2.2f, 0f, 2.8f));
        Ground(ItemIds.Plank, new Vector3(2.6f, 0f, 3.2f));
        Ground(ItemIds.Stone, new Vector3(-2.5f, 0f, 3f));

        var wall = Root("Wall (blueprint)", new Vector3(-6f, 0f, 6f)).AddComponent<StructureCraftingNode>();
        wall._required = 12; wall._added = 4;

        var lakes = Root("Lakes", new Vector3(-60f, 0f, -40f));
        var lake = Child(lakes, "Lake1", Vector3.zero);
        Box(Child(lake, "Zone_Lake1", Vector3.zero), new Vector3(0f, -2f, 0f), new Vector3(30f, 4f, 30f));
        Box(Child(lake, "Surface_Lake1", Vector3.zero), new Vector3(0f, -0.1f, 0f), new Vector3(30f, 0.2f, 30f));
        Box(Child(lake, "Lake1Shore", new Vector3(16f, 0f, 0f)), new Vector3(0f, 0.2f, 0f), new Vector3(2f, 0.4f, 30f));
        var streams = Root("Streams", new Vector3(50f, 0f, -30f));
        Box(Child(streams, "Stream1", Vector3.zero), new Vector3(0f, -0.5f, 0f), new Vector3(4f, 1f, 40f));
        Box(Root("OceanZone", new Vector3(0f, 0f, -900f)), new Vector3(0f, -10f, 0f), new Vector3(4000f, 20f, 200f));

        LocalPlayer.IsInWorld = true;
    }

    // Back to the title screen: the world goes away (deactivated at once, destroyed at the end of the frame).
    public static void ToTitle()
    {
        foreach (var o in _owned)
        {
            if (o == null) continue;
            if (o is GameObject g) g.SetActive(false);
            Object.Destroy(o);
        }
        _owned.Clear();
        LocalPlayer.Clear();
        VailActorManager._instance = null;
        CharacterManager.Instance = null;
        Endnight.Types.SingletonBehaviour<StructureCraftingSystem>._instance = null;
        ItemDatabaseManager.Unload();
        // The title screen shows the mouse; a world hides and locks it.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private static void BuildPlayer()
    {
        var p = Root("Player", Vector3.zero);
        var rb = p.AddComponent<Rigidbody>();
        Box(p, new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.6f));
        var lp = p.AddComponent<LocalPlayer>();
        var vit = p.AddComponent<Vitals>();
        var fp = p.AddComponent<FirstPersonCharacter>();
        fp._rigidbody = rb;
        var inv = p.AddComponent<PlayerInventory>();
        p.AddComponent<HeldOnlyItemController>();
        p.AddComponent<PlayerLook>();
        var anim = p.AddComponent<PlayerAnimatorControl>();
        p.AddComponent<BackpackView>();
        p.AddComponent<PlacementState>();

        var camGo = Child(p, "MainCamera", new Vector3(0f, 1.7f, 0f));
        var cam = camGo.AddComponent<Camera>();
        var bow = Child(camGo, "Bow", new Vector3(0.25f, -0.3f, 0.5f));
        var rw = bow.AddComponent<RangedWeapon>();
        rw._itemId = ItemIds.Bow; rw._projectileSpeed = 45f; rw._projectileGravity = 9.81f;
        bow.SetActive(false);
        var held = Child(camGo, "HeldLogs", new Vector3(0f, -0.4f, 0.6f));
        var lvc = held.AddComponent<LogVisibilityController>();
        lvc._additionalLog = Child(held, "AdditionalLog", new Vector3(0f, 0.3f, 0f));
        lvc._additionalLog.SetActive(false);

        Lamp(p, "LighterLight", new Vector3(-0.3f, 1.4f, 0.4f), 1.2f, 8f, new Color(1f, 0.72f, 0.4f));
        Lamp(p, "FlashlightLight", new Vector3(0.3f, 1.5f, 0.3f), 2f, 25f, Color.white);

        var kv = Child(p, "KnightVAction", Vector3.zero);
        kv.AddComponent<PlayerKnightVAction>();
        kv.SetActive(false);

        var pack = Child(p, "Backpack", new Vector3(0f, 0.3f, -0.5f));
        var invCam = Child(pack, "InventoryCamera", new Vector3(0f, 0.6f, -0.6f)).AddComponent<InventoryCameraController>();
        invCam._panTarget = Child(pack, "PanTarget", new Vector3(0f, 0.6f, 0f)).transform;
        var cursor = Child(pack, "InventoryCursor", Vector3.zero).AddComponent<InventoryCursorController>();
        cursor._cursorTransform = Child(cursor.gameObject, "Cursor", Vector3.zero).transform;
        inv._slots = Child(pack, "Slots", new Vector3(-0.6f, 0.3f, 0f)).transform;

        p.AddComponent<StandInPlayer>();

        LocalPlayer._instance = lp;
        LocalPlayer.Transform = p.transform;
        LocalPlayer.GameObject = p;
        LocalPlayer.Vitals = vit;
        LocalPlayer.Inventory = inv;
        LocalPlayer.FpCharacter = fp;
        LocalPlayer.AnimControl = anim;
        LocalPlayer.MainCam = cam;

        inv.AddItem(ItemIds.Bow, 1, false, false, null);
        inv.AddItem(ItemIds.Arrow, 20, false, false, null);
        inv.AddItem(ItemIds.EnergyBar, 3, false, false, null);
        inv.AddItem(ItemIds.Rope, 2, false, false, null);
    }

    // A Kelvin with his orders: energy 35/100, fullness 60/100, hydration 70/100.
    internal static VailActor AddKelvin(Vector3 pos)
    {
        var k = Actor("Kelvin", pos, VailActorTypeId.Kelvin, VailActorClassId.Human, 100f);
        k.AddStat("Stats/Energy", 35f, 100f);
        k.AddStat("Stats/Fullness", 60f, 100f);
        k.AddStat("Stats/Hydration", 70f, 100f);
        var r = k.gameObject.AddComponent<Robby>();
        r._actor = k;
        r._orderData = Robby.DefaultOrders();
        return k;
    }

    internal static VailActor AddVirginia(Vector3 pos)
    {
        var v = Actor("Virginia", pos, VailActorTypeId.Virginia, VailActorClassId.Human, 120f);
        v.gameObject.AddComponent<BeckonLocationStimuli>();
        return v;
    }

    // An actor facing the player's start, with an animated model child.
    private static VailActor Actor(string name, Vector3 pos, VailActorTypeId type, VailActorClassId cls, float health)
    {
        var go = Root(name, pos);
        var look = Vector3.ProjectOnPlane(-pos, Vector3.up);
        if (look.sqrMagnitude > 0.01f) go.transform.rotation = Quaternion.LookRotation(look.normalized, Vector3.up);
        Child(go, "Model", Vector3.zero).AddComponent<Animator>().speed = 1f;
        // A body for rays to hit: people 1.8 m tall, animals 1.2 m tall and 1.4 m long.
        if (cls == VailActorClassId.Animal) Box(go, new Vector3(0f, 0.6f, 0f), new Vector3(0.6f, 1.2f, 1.4f));
        else Box(go, new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.6f));
        var a = go.AddComponent<VailActor>();
        a.TypeId = type; a.ClassId = cls;
        a.SetMaxHealth(health);
        return a;
    }

    private static void Ground(int itemId, Vector3 pos) => PickUp.Spawn(itemId, pos, Quaternion.identity);

    private static GameObject Root(string name, Vector3 pos)
    {
        var go = new GameObject(name);
        go.transform.position = pos;
        Own(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = local;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    private static BoxCollider Box(GameObject go, Vector3 center, Vector3 size)
    {
        var b = go.AddComponent<BoxCollider>();
        b.center = center; b.size = size;
        return b;
    }

    private static Light Lamp(GameObject parent, string name, Vector3 local, float intensity, float range, Color color)
    {
        var l = Child(parent, name, local).AddComponent<Light>();
        l.intensity = intensity; l.range = range; l.color = color;
        return l;
    }

    // Objects of the world, destroyed when it goes away (pickups put down later register here too).
    internal static void Own(Object o) => _owned.Add(o);

    // A few lines about the stand-in world for the example's `state` command.
    public static string Describe()
    {
        if (!LocalPlayer.IsInWorld || LocalPlayer.Transform == null) return $"title screen (no world loaded) · mouse {(Cursor.visible ? "shown" : "hidden")}";
        var sb = new StringBuilder();
        var me = LocalPlayer.Transform;
        var hp = LocalPlayer.Vitals._health;
        var fp = LocalPlayer.FpCharacter;
        sb.AppendLine($"player {V(me.position)} facing {me.eulerAngles.y:0}° · health {hp._currentValue:0.#}/{hp._max:0}"
            + (fp != null && !fp.Grounded ? " · in the air" : "")
            + (LocalPlayer.IsInInventory ? " · backpack open" : "")
            + (InputSystem.GetState(InputState.EnableLook) ? " · input: menu" : ""));
        var ride = me.GetComponent<StandInPlayer>()?.Ride;
        var look = me.GetComponent<PlayerLook>();
        sb.AppendLine($"body: run speed {fp?._runSpeed:0.0#} · look {look?.CurrentVariation}"
            + (ride != null ? $" · {(LocalPlayer.IsInGolfCart ? "driving the golf cart" : "riding the Knight V")} at {ride.velocity.magnitude:0.0} m/s" : ""));
        var terrain = Terrain.activeTerrain;
        sb.AppendLine($"engine: time scale {Time.timeScale:0.##} · shadows {QualitySettings.shadowDistance:0.#} · LOD bias {QualitySettings.lodBias:0.##}"
            + $" · FPS limit {Application.targetFrameRate} · grass {terrain?.detailObjectDensity:0.##} · trees {terrain?.treeDistance:0}");

        var inv = LocalPlayer.Inventory;
        var lit = new HashSet<int>();
        foreach (var li in me.GetComponentsInChildren<LayoutItem>(false))
            if (li.Outlined && li.ItemInstance != null) lit.Add(li.ItemInstance._itemID);
        var bag = inv.Bag().Select(e => $"{ItemDatabaseManager.Title(e.id)} {e.count}{(lit.Contains(e.id) ? "*" : "")}").ToList();
        sb.AppendLine("bag: " + (bag.Count > 0 ? string.Join(", ", bag) : "empty"));

        var cam = me.GetComponentInChildren<InventoryCameraController>(true);
        var cur = me.GetComponentInChildren<InventoryCursorController>(true);
        if (LocalPlayer.IsInInventory && cam != null)
            sb.AppendLine($"backpack: pan target {V(cam._panTarget.localPosition)} · camera {V(cam.transform.localPosition)} (smooth {cam._panSmoothTime:0.###} s)"
                + $" · fov {cam._defaultFieldOfView:0} · cursor speed {(cur != null ? cur._cursorMouseSpeed : 0f):0.##}");

        var held = inv.HeldOnlyItemController;
        string right = inv.IsRightHandEmpty() ? "empty" : ItemDatabaseManager.Title(inv.RightHandItemId);
        var rw = LocalPlayer.MainCam != null ? LocalPlayer.MainCam.GetComponentInChildren<RangedWeapon>() : null;
        if (rw != null && rw._aiming) right += " (aiming)";
        string carried = held != null && held._heldCount > 0 ? $"{ItemDatabaseManager.Title(held._heldItemId)} ×{held._heldCount}" : "nothing";
        sb.AppendLine($"hands: right {right} · carrying {carried}");

        var t = TimeOfDayHolder.GetTimeOfDay();
        sb.AppendLine($"clock: day {t.Days} {t.Hours:00}:{t.Minutes:00} · weather {DebugConsole.Weather}");

        var actors = new List<string>();
        var list = VailActorManager._instance?._activeActors;
        if (list != null)
            for (int i = 0; i < list.Count; i++)
            {
                var a = list[i];
                if (a == null) continue;
                string s = $"{a.TypeId} {V(a.transform.position)} hp {a.GetHealth():0.#}/{a.GetMaxHealth():0}";
                if (a._isDead) s += " dead";
                if (a.IsInCombatAwareState()) s += " fighting";
                var r = a.GetComponent<Robby>();
                if (r != null) s += " · " + r.Describe();
                if (a._statNameMap.TryGetValue("Stats/Energy", out var energy)) s += $" · energy {energy._currentValue:0}/{energy._max:0}";
                var model = a.GetComponentInChildren<Animator>();
                if (r != null && model != null) s += $" · work ×{model.speed:0.##}";
                if (!a.DamageEnabled) s += " · can't die";
                var beckon = a.GetComponent<BeckonLocationStimuli>();
                if (beckon != null) s += beckon.enabled ? " · beckons" : " · beckon off";
                actors.Add(s);
            }
        sb.AppendLine("actors: " + (actors.Count > 0 ? string.Join("; ", actors) : "none"));

        var lights = Object.FindObjectsOfType<Light>().Where(l => l.enabled)
            .Select(l => $"{l.gameObject.name} {l.intensity:0.##} range {l.range:0.#} #{(int)(l.color.r * 255):X2}{(int)(l.color.g * 255):X2}{(int)(l.color.b * 255):X2}");
        sb.AppendLine("lights: " + string.Join(", ", lights));

        var ground = Object.FindObjectsOfType<PickUp>().Select(p => $"{p.gameObject.name} {V(p.transform.position)}").ToList();
        sb.AppendLine("ground: " + (ground.Count > 0 ? string.Join(", ", ground) : "nothing"));

        var built = Object.FindObjectsOfType<StructureCraftingNode>().Select(n => $"{n.gameObject.name} {n._added}/{n._required}");
        var vehicles = Object.FindObjectsOfType<Transform>().Where(x => x.parent == null && (x.name == "GolfCart" || x.name.Contains("Pickup") && (x.name.Contains("Glider") || x.name.Contains("KnightV"))))
            .Select(x => $"{x.name} {V(x.position)}");
        sb.AppendLine("structures: " + string.Join(", ", built) + " · vehicles: " + string.Join(", ", vehicles));
        return sb.ToString().TrimEnd();
    }

    private static string V(Vector3 v) => $"({v.x:0.0}, {v.y:0.0}, {v.z:0.0})";
}

// Stand-in only: the player's own keys. Tab opens and closes the backpack (its pan target back at the centre); while
// it is open the arrow keys pan (0.5 m/s) with the camera sliding after the target by its smooth time, and the keys
// below do nothing. Outside it: E lifts the nearest log, plank or stone within 3 m; Alpha1 takes the bow out of the
// bag into the right hand (or puts it back); holding Mouse1 with a ranged weapon out aims; the arrow keys turn the
// player (Left/Right) and tilt the camera (Up/Down, within ±80°) at 90°/s. With nothing to lift in reach, E gets into
// the golf cart or onto the Knight V within 3 m (and E again gets out beside it); the player sits on it, the arrows
// turn it and W drives it forward at its tuning's top speed (closing in with a 0.3 s time constant, as it slows
// without W). The lighter flickers between 80 and 100 %.
public class StandInPlayer : MonoBehaviour
{
    private const float LighterBase = 1.2f, PanRate = 0.5f, TurnRate = 90f;
    private Light _lighter;
    private bool _aimHeld;
    private RangedWeapon _aimWeapon;
    private float _pitch;
    private Rigidbody _ride;

    // The body of the golf cart or Knight V the player sits on; null on foot.
    internal Rigidbody Ride => _ride;

    private void Update()
    {
        var cam = GetComponentInChildren<InventoryCameraController>(true);
        if (Input.GetKeyDown(KeyCode.Tab)) ToggleBackpack(cam);
        if (LocalPlayer.IsInInventory) Pan(cam);
        else
        {
            if (Input.GetKeyDown(KeyCode.E) && (_ride != null || !LiftNearest())) ToggleRide();
            if (Input.GetKeyDown(KeyCode.Alpha1)) ToggleBow();
            Aim();
            Turn();
            Drive();
        }
        Slide(cam);
        Flicker();
    }

    private static float Axis(KeyCode minus, KeyCode plus) => (Input.GetKey(plus) ? 1f : 0f) - (Input.GetKey(minus) ? 1f : 0f);

    private void ToggleBackpack(InventoryCameraController cam)
    {
        LocalPlayer.IsInInventory = !LocalPlayer.IsInInventory;
        if (LocalPlayer.IsInInventory && cam != null) cam._panTarget.localPosition = new Vector3(0f, 0.6f, 0f);
    }

    private static void Pan(InventoryCameraController cam)
    {
        if (cam == null) return;
        var step = new Vector3(Axis(KeyCode.LeftArrow, KeyCode.RightArrow), Axis(KeyCode.DownArrow, KeyCode.UpArrow), 0f) * (PanRate * Time.deltaTime);
        cam._panTarget.localPosition += step;
    }

    // The backpack camera keeps 0.6 m behind its pan target and closes the gap with its smooth time as time constant.
    private static void Slide(InventoryCameraController cam)
    {
        if (cam == null) return;
        var want = cam._panTarget.localPosition + new Vector3(0f, 0f, -0.6f);
        float k = 1f - System.MathF.Exp(-Time.deltaTime / Mathf.Max(0.001f, cam._panSmoothTime));
        cam.transform.localPosition += (want - cam.transform.localPosition) * k;
    }

    private void Turn()
    {
        float yaw = Axis(KeyCode.LeftArrow, KeyCode.RightArrow), tilt = Axis(KeyCode.DownArrow, KeyCode.UpArrow);
        var body = _ride != null ? _ride.transform : transform;
        if (yaw != 0f) body.rotation = Quaternion.AngleAxis(yaw * TurnRate * Time.deltaTime, Vector3.up) * body.rotation;
        var cam = LocalPlayer.MainCam;
        if (tilt == 0f || cam == null) return;
        _pitch = Mathf.Clamp(_pitch - tilt * TurnRate * Time.deltaTime, -80f, 80f);
        cam.transform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
    }

    private void ToggleRide()
    {
        var knightV = GetComponentInChildren<PlayerKnightVAction>(true);
        if (_ride != null)
        {
            transform.position = _ride.position + _ride.transform.right * 2f;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            LocalPlayer.IsInGolfCart = false;
            knightV._riding = false; knightV._rigidbody = null; knightV.gameObject.SetActive(false);
            _ride = null;
            return;
        }
        foreach (var c in Physics.OverlapSphere(transform.position, 3f))
        {
            var root = c.transform.root;
            bool cart = root.GetComponent<GolfCartController>() != null;
            if (!cart && !root.name.Contains("KnightVPickup")) continue;
            _ride = root.GetComponent<Rigidbody>();
            if (cart) LocalPlayer.IsInGolfCart = true;
            else { knightV._riding = true; knightV._rigidbody = _ride; knightV.gameObject.SetActive(true); }
            return;
        }
    }

    private void Drive()
    {
        if (_ride == null) return;
        float top = LocalPlayer.IsInGolfCart
            ? Resources.FindObjectsOfTypeAll<GolfCartControllerDefinition>().FirstOrDefault()?.AccelerationMaxSpeed ?? 0f
            : Resources.FindObjectsOfTypeAll<KnightVControlDefinition>().FirstOrDefault()?.MaxVelocity ?? 0f;
        var v = _ride.velocity;
        var flat = new Vector3(v.x, 0f, v.z);
        var want = Input.GetKey(KeyCode.W) ? Vector3.ProjectOnPlane(_ride.transform.forward, Vector3.up).normalized * top : Vector3.zero;
        flat += (want - flat) * (1f - System.MathF.Exp(-Time.deltaTime / 0.3f));
        _ride.velocity = new Vector3(flat.x, v.y, flat.z);
    }

    // After the physics step: the player sits on top of the vehicle, facing its way and moving with it.
    private void LateUpdate()
    {
        if (_ride == null) return;
        var top = _ride.GetComponent<Collider>().ClosestPoint(_ride.position + Vector3.up * 10f);
        transform.SetPositionAndRotation(new Vector3(_ride.position.x, top.y, _ride.position.z), _ride.rotation);
        var rb = GetComponent<Rigidbody>();
        if (rb != null) rb.velocity = new Vector3(_ride.velocity.x, 0f, _ride.velocity.z);
    }

    // The nearest log, plank or stone within 3 m is lifted; false when there is none.
    private bool LiftNearest()
    {
        PickUp best = null;
        float bd = 3f;
        foreach (var p in Object.FindObjectsOfType<PickUp>())
        {
            float d = Vector3.Distance(transform.position, p.transform.position);
            if (d <= bd) { bd = d; best = p; }
        }
        var ctrl = GetComponent<HeldOnlyItemController>();
        if (best != null && ctrl != null) ctrl.Lift(best._itemId, best.gameObject);
        return best != null;
    }

    private void ToggleBow()
    {
        var inv = GetComponent<PlayerInventory>();
        if (inv == null) return;
        if (inv.RightHandItemId == ItemIds.Bow) inv.StashHeldItems(false, false);
        else inv.Equip(ItemIds.Bow);
    }

    private void Aim()
    {
        bool down = Input.GetMouseButton(1) || Input.GetKey(KeyCode.Mouse1);
        if (down && !_aimHeld)
        {
            _aimHeld = true;
            var cam = LocalPlayer.MainCam;
            _aimWeapon = cam != null ? cam.GetComponentInChildren<RangedWeapon>() : null;
            if (_aimWeapon != null) _aimWeapon.SetAiming(true);
        }
        else if (!down && _aimHeld)
        {
            _aimHeld = false;
            if (_aimWeapon != null) _aimWeapon.SetAiming(false);
            _aimWeapon = null;
        }
    }

    private void Flicker()
    {
        if (_lighter == null)
        {
            var t = transform.Find("LighterLight");
            _lighter = t != null ? t.GetComponent<Light>() : null;
        }
        if (_lighter != null) _lighter.intensity = LighterBase * Random.Range(0.8f, 1f);
    }
}

// Stand-in only: a fighting actor hits whoever is nearest within 2 m (the player, a Kelvin or Virginia) for 4 health
// once a second, through their own health (an actor whose damage the game has switched off takes none).
public class StandInEnemy : MonoBehaviour
{
    private float _next;

    private void Update()
    {
        var me = GetComponent<VailActor>();
        if (me == null || !me.IsInCombatAwareState() || Time.time < _next) return;
        Transform best = null;
        float bd = 2f;
        void Consider(Transform t)
        {
            if (t == null) return;
            float d = Vector3.Distance(transform.position, t.position);
            if (d <= bd) { bd = d; best = t; }
        }
        if (LocalPlayer.Vitals != null) Consider(LocalPlayer.Transform);
        var list = VailActorManager._instance?._activeActors;
        if (list != null)
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && !list[i]._isDead && (list[i].TypeId == VailActorTypeId.Kelvin || list[i].TypeId == VailActorTypeId.Virginia))
                    Consider(list[i].transform);
        if (best == null) return;
        _next = Time.time + 1f;
        if (best == LocalPlayer.Transform) LocalPlayer.Vitals.Damage(4f);
        else best.GetComponent<VailActor>().DrainHealth(4f);
    }
}
