using UnityEngine;

namespace NebulaMenu;

/// <summary>A saved teleport spot.</summary>
internal sealed class Spot
{
    internal string Name = "";
    internal Vector3 Pos;
}
