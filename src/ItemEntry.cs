using UnityEngine;

namespace NebulaMenu;

/// <summary>One card of the Items page.</summary>
internal sealed class ItemEntry
{
    internal int Id;
    internal string Title = "";
    /// <summary>Title lower-cased, for the search.</summary>
    internal string Lower = "";
    internal string Cat = "";
    internal Texture2D Icon;
}
