using System.Collections.Generic;
using System.Linq;
using Sons.Crafting.Structures;
using TheForest.Items.Special;

namespace NebulaMenu;

/// <summary>
/// Every cheat in registration order. Menu draws a group header whenever Group changes, so a page's rows of one
/// group are registered together.
/// </summary>
internal static class Cheats
{
    internal static readonly List<Cheat> All = new();

    /// <summary>The catalogue's own cheats, then the ones the features register.</summary>
    internal static void RegisterAll()
    {
        All.Clear();
        All.Add(new Cheat("nofall", "Player", "PLAYER", "No fall damage"));
        All.Add(new Cheat("espenemy", "Player", "SEE THROUGH WALLS", "Show enemies"));
        All.Add(new Cheat("espanimal", "Player", "SEE THROUGH WALLS", "Show animals"));
        All.Add(new Cheat("instant", "Building", "BUILD", "Instant build") { Tick = FinishStructures });
        All.Add(new Cheat("logs", "Building", "BUILD", "Endless logs and planks") { Tick = () => Refill(false) });
        All.Add(new Cheat("stones", "Building", "BUILD", "Endless stones") { Tick = () => Refill(true), OnChange = _ => _stoneHand = null });
        Features.RegisterCheats(All.Add);
    }

    internal static Cheat Get(string id) => All.FirstOrDefault(c => c.Id == id);

    internal static void Set(Cheat c, bool on)
    {
        if (c.On == on) return;
        c.On = on;
        // The saved list only gains or loses this id, so ids waiting to be restored stay in it.
        var ids = Settings.Names(Settings.SavedCheats);
        ids.Remove(c.Id);
        if (on) ids.Add(c.Id);
        Settings.SavedCheats.Value = string.Join(",", ids);
        c.OnChange?.Invoke(on);
    }

    internal static void TickAll()
    {
        foreach (var c in All)
            if (c.On && c.Tick != null) Features.Safe(c.Label, c.Tick);
    }

    /// <summary>Switches the saved ids back on; ids no cheat has any more are passed over.</summary>
    internal static void RestoreSaved()
    {
        foreach (var id in Settings.Names(Settings.SavedCheats))
            if (Get(id) is Cheat c) Set(c, true);
    }

    /// <summary>Leaving the world: all off without OnChange, and the saved list stays.</summary>
    internal static void ForgetAll()
    {
        foreach (var c in All) c.On = false;
    }

    internal static void AllOff()
    {
        foreach (var c in All) Set(c, false);
        Speed.Set(1f);
    }

    private static void FinishStructures()
    {
        foreach (var s in UnityEngine.Object.FindObjectsOfType<StructureCraftingNode>())
            if (s != null && !s.IsComplete) s.ForceComplete();
    }

    private static HeldOnlyItemController _stoneHand;

    /// <summary>
    /// Keeps a held log or plank (or a held stone) from running out: the hand is filled to HandMax. A stone's hand is
    /// full at one, so a stone that leaves the hand is lifted back into it through the game's lift.
    /// </summary>
    private static void Refill(bool stones)
    {
        var c = Logs.Ctrl();
        if (c == null) return;
        if (stones && c._heldCount <= 0 && _stoneHand == c) c.Lift(640, null);
        if (stones) _stoneHand = c._heldCount > 0 && c._heldItemId == 640 ? c : null;
        if (c._heldCount <= 0 || !Logs.IsLogItem(c._heldItemId) || (c._heldItemId == 640) != stones) return;
        if (c._heldCount < Logs.HandMax(c._heldItemId)) c._heldCount = Logs.HandMax(c._heldItemId);
    }
}
