using System;

namespace NebulaMenu;

/// <summary>One switch of the menu, shown on its page under its group.</summary>
internal sealed class Cheat
{
    internal Cheat(string id, string page, string group, string label, bool isNew = false)
    { Id = id; Page = page; Group = group; Label = label; IsNew = isNew; }

    internal string Id { get; }
    internal string Page { get; }
    internal string Group { get; }
    internal string Label { get; }
    internal bool IsNew { get; }
    internal bool On;
    /// <summary>Runs with the new state when Cheats.Set changes it.</summary>
    internal Action<bool> OnChange;
    /// <summary>Runs every frame in a world while the cheat is on.</summary>
    internal Action Tick;
}
