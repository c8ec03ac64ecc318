// Stand-in for the host game's backpack (Sons.Inventory, TheForest.UI): its slots, camera, cursor and open state.
using UnityEngine;

namespace Sons.Inventory
{
    public class ItemInstance
    {
        public int _itemID;
        public ItemInstance(int itemId) { _itemID = itemId; }
    }

    // One backpack slot showing an item of the bag.
    public class LayoutItem : MonoBehaviour
    {
        public ItemInstance ItemInstance;

        // Stand-in: whether the slot glows (what OutlineMesh last set), for the state print.
        public bool Outlined { get; private set; }

        public void OutlineMesh(bool on) { Outlined = on; }
    }

    // The camera looking at the open backpack; it slides towards _panTarget.
    public class InventoryCameraController : MonoBehaviour
    {
        public float _panSmoothTime = 0.2f;
        public float _defaultFieldOfView = 70f;
        public Transform _panTarget;
    }

    public class InventoryCursorController : MonoBehaviour
    {
        public float _cursorMouseSpeed = 1f;
        public float _cursorGamepadSpeed = 1.5f;
        public Transform _cursorTransform;
    }
}

namespace TheForest.UI
{
    // Whether the player has the backpack open (LocalPlayer.IsInInventory).
    public class BackpackView : MonoBehaviour
    {
        public bool IsOpen;
    }
}
