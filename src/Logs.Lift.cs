using TheForest.Items.Special;
using UnityEngine;

namespace NebulaMenu;

internal static partial class Logs
{
    /// <summary>
    /// Prefix on HeldOnlyItemController.Lift. With "logcarry" on, a log, plank or stone lifted while the hands are
    /// full, or hold another type, goes into the stash while Total is under Cap, and the game's lift is skipped
    /// with success. Free hands, a full stash or the cheat off leave the lift to the game (TakeOut relies on that).
    /// </summary>
    private static bool LiftPrefix(HeldOnlyItemController __instance, int itemId, GameObject pickup, ref bool __result)
    {
        if (!On || !IsLogItem(itemId)) return true;
        int held = __instance._heldCount;
        if (held <= 0) return true;
        if (__instance._heldItemId == itemId && held < HandMax(itemId)) return true;
        if (Total >= Cap.Value) return true;
        Stash.TryGetValue(itemId, out var n);
        Stash[itemId] = n + 1;
        if (pickup != null) Object.Destroy(pickup);
        __result = true;
        return false;
    }
}
