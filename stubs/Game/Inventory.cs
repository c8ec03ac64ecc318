// Stand-in for the host game's player inventory (TheForest.Items.*): the bag, the hands, held-only items
// (logs, planks, stones), pickups lying around and the ranged weapon.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Construction.Anim;
using Sons.Inventory;
using Sons.Items.Core;
using TheForest.Items.Special;
using TheForest.Items.World;
using TheForest.Utils;
using UnityEngine;

namespace TheForest.Items.Inventory
{
    // The bag keeps a count per item id, capped at the item's _maxAmount. One LayoutItem slot under the
    // player's backpack shows each item the bag holds.
    public class PlayerInventory : MonoBehaviour
    {
        private readonly Dictionary<int, int> _bag = new();
        private readonly List<int> _order = new();
        private int _rightHandItemId = -1;
        private int _leftHandItemId = -1;
        // Parent of the backpack slots (set when the scene is laid out).
        internal Transform _slots;

        public int RightHandItemId => _rightHandItemId;

        public HeldOnlyItemController HeldOnlyItemController => GetComponent<HeldOnlyItemController>();

        public bool IsRightHandEmpty() => _rightHandItemId < 0;
        public bool IsLeftHandEmpty() => _leftHandItemId < 0;

        public int AmountOf(int itemId) => _bag.TryGetValue(itemId, out var n) ? n : 0;

        // Adds to the bag up to the item's cap: with 38 arrows (cap 40) adding 5 leaves 40. Unknown ids add nothing.
        public bool AddItem(int itemId, int amount, bool preSpawn, bool fromSave, object itemInstance)
        {
            var d = ItemDatabaseManager.ItemById(itemId);
            if (d == null || amount <= 0) return false;
            int now = AmountOf(itemId);
            int cap = Mathf.Max(1, d._maxAmount);
            SetAmount(itemId, Mathf.Min(cap, now + amount));
            return true;
        }

        // Takes from the hands where the held-only controller holds that id (or the right hand holds it), else from the bag.
        public bool RemoveItem(int itemId, int amount, bool a, bool b, bool c, GameObject heldItem, bool d)
        {
            if (amount <= 0) return false;
            var held = HeldOnlyItemController;
            if (held != null && held._heldCount > 0 && held._heldItemId == itemId)
            {
                held.Take(amount);
                return true;
            }
            if (_rightHandItemId == itemId)
            {
                SetRightHand(-1);
                return true;
            }
            int now = AmountOf(itemId);
            if (now <= 0) return false;
            SetAmount(itemId, Mathf.Max(0, now - amount));
            return true;
        }

        // The right-hand item goes back into the bag.
        public void StashHeldItems(bool a, bool b)
        {
            if (_rightHandItemId < 0) return;
            int id = _rightHandItemId;
            SetRightHand(-1);
            AddItem(id, 1, false, false, null);
        }

        // Takes one of the item out of the bag into the right hand (the stand-in player's Alpha1).
        internal bool Equip(int itemId)
        {
            if (AmountOf(itemId) <= 0) return false;
            StashHeldItems(false, false);
            SetAmount(itemId, AmountOf(itemId) - 1);
            SetRightHand(itemId);
            return true;
        }

        // Bag contents in the order the items came in.
        internal List<(int id, int count)> Bag()
        {
            var list = new List<(int, int)>();
            foreach (var id in _order) if (_bag.TryGetValue(id, out var n) && n > 0) list.Add((id, n));
            return list;
        }

        internal void ClearBag()
        {
            foreach (var id in new List<int>(_order)) SetAmount(id, 0);
        }

        internal void SetAmount(int itemId, int count)
        {
            if (!_order.Contains(itemId)) _order.Add(itemId);
            _bag[itemId] = Mathf.Max(0, count);
            SyncSlots();
        }

        private void SetRightHand(int itemId)
        {
            _rightHandItemId = itemId;
            // Weapons sit under the main camera, active only while in the right hand.
            var cam = LocalPlayer.MainCam != null ? LocalPlayer.MainCam.transform : transform;
            foreach (var w in cam.GetComponentsInChildren<RangedWeapon>(true))
            {
                bool on = w._itemId == itemId;
                if (!on && w._aiming) w.SetAiming(false);
                w.gameObject.SetActive(on);
            }
        }

        // One active slot per item in the bag, laid out 5 to a row, 0.3 apart.
        private void SyncSlots()
        {
            if (_slots == null) return;
            var slots = new List<LayoutItem>(_slots.GetComponentsInChildren<LayoutItem>(true));
            int i = 0;
            foreach (var (id, _) in Bag())
            {
                var slot = slots.Find(s => s.ItemInstance != null && s.ItemInstance._itemID == id);
                if (slot == null)
                {
                    var go = new GameObject("Slot " + ItemDatabaseManager.Title(id));
                    go.transform.SetParent(_slots);
                    slot = go.AddComponent<LayoutItem>();
                    slot.ItemInstance = new ItemInstance(id);
                }
                slots.Remove(slot);
                slot.gameObject.SetActive(true);
                slot.transform.localPosition = new Vector3(i % 5 * 0.3f, -(i / 5) * 0.3f, 0f);
                i++;
            }
            foreach (var s in slots) { s.OutlineMesh(false); s.gameObject.SetActive(false); }
        }
    }
}

namespace TheForest.Items.Special
{
    // Logs, planks and stones carried in both hands (not in the bag). A hand holds 2 of a kind, 1 stone.
    public class HeldOnlyItemController : MonoBehaviour
    {
        public int _heldCount;
        public int _heldItemId = -1;

        public GameObject HeldItem { get; private set; }

        private static int Room(int itemId) => itemId == ItemIds.Stone ? 1 : 2;

        // Empty hands take 1; the same kind adds one while there is room; else false. On success the pickup
        // goes away and the right-hand weapon is put back into the bag.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Lift(int itemId, GameObject pickup)
        {
            if (_heldCount <= 0) { _heldItemId = itemId; _heldCount = 1; }
            else if (_heldItemId == itemId && _heldCount < Room(itemId)) _heldCount++;
            else return false;
            if (pickup != null) Object.Destroy(pickup);
            var inv = GetComponent<TheForest.Items.Inventory.PlayerInventory>();
            if (inv != null) inv.StashHeldItems(false, false);
            Refresh();
            return true;
        }

        // One held item goes onto the ground 1.5 m in front of the player as a new pickup.
        public bool PutDown(bool a, bool b, bool c, object d, int e, float f)
        {
            if (_heldCount <= 0) return false;
            var me = transform;
            var fwd = Vector3.ProjectOnPlane(me.forward, Vector3.up);
            if (fwd.sqrMagnitude < 0.01f) fwd = Vector3.forward;
            var pos = me.position + fwd.normalized * 1.5f;
            if (Physics.Raycast(pos + Vector3.up * 3f, Vector3.down, out var hit, 10f)) pos = hit.point;
            PickUp.Spawn(_heldItemId, pos, Quaternion.LookRotation(fwd.normalized));
            Take(1);
            return true;
        }

        public void RemoveHeldItem(bool a, bool b)
        {
            _heldCount = 0;
            Refresh();
        }

        internal void Take(int amount)
        {
            _heldCount = Mathf.Max(0, _heldCount - amount);
            Refresh();
        }

        // Keeps the held object and the second-log mesh in step with the count.
        private void Refresh()
        {
            if (_heldCount <= 0)
            {
                _heldCount = 0;
                _heldItemId = -1;
                if (HeldItem != null) Object.Destroy(HeldItem);
                HeldItem = null;
            }
            else if (HeldItem == null || HeldItem.name != "Held " + ItemDatabaseManager.Title(_heldItemId))
            {
                if (HeldItem != null) Object.Destroy(HeldItem);
                HeldItem = new GameObject("Held " + ItemDatabaseManager.Title(_heldItemId));
                var parent = LocalPlayer.MainCam != null ? LocalPlayer.MainCam.transform : transform;
                HeldItem.transform.SetParent(parent);
                HeldItem.transform.localPosition = new Vector3(0f, -0.4f, 0.6f);
            }
            var lvc = GetComponentInChildren<LogVisibilityController>(true);
            if (lvc != null) lvc.SetAdditionalLogVisibility(_heldCount >= 2);
        }
    }
}

namespace TheForest.Items.World
{
    // A log, plank or stone lying in the world.
    public class PickUp : MonoBehaviour
    {
        public int _itemId;

        // A new pickup named after the item, with a collider sized for it, resting on pos.
        internal static PickUp Spawn(int itemId, Vector3 pos, Quaternion rot)
        {
            var d = ItemDatabaseManager.ItemById(itemId);
            var go = new GameObject(d?._name ?? "Item");
            go.transform.SetPositionAndRotation(pos, rot);
            var box = go.AddComponent<BoxCollider>();
            bool stone = itemId == ItemIds.Stone;
            box.size = stone ? new Vector3(0.4f, 0.3f, 0.4f) : new Vector3(0.4f, 0.4f, 2f);
            box.center = new Vector3(0f, box.size.y / 2f, 0f);
            var p = go.AddComponent<PickUp>();
            p._itemId = itemId;
            GameStandIn.Scene.Own(go);
            return p;
        }
    }

    public class RangedWeapon : MonoBehaviour
    {
        public int _itemId;
        public float _projectileSpeed;
        // m/s² downward.
        public float _projectileGravity;
        public bool _aiming;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAiming(bool aiming) { _aiming = aiming; }
    }
}
