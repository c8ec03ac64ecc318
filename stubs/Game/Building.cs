// Stand-in for the host game's building (Sons.Crafting.Structures, Sons.Construction, Construction.Anim,
// Endnight.Types): blueprints, build mode, placing and the second carried log.
using UnityEngine;

namespace Endnight.Types
{
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        public static T _instance;
    }
}

namespace Sons.Crafting.Structures
{
    public class StructureCraftingSystem : Endnight.Types.SingletonBehaviour<StructureCraftingSystem>
    {
        // True while the player has the blueprint book open to place something.
        public bool InBuildMode;
    }

    // An unfinished structure: parts added so far out of those required.
    public class StructureCraftingNode : MonoBehaviour
    {
        public int _added;
        public int _required;

        public bool IsComplete => _added >= _required;

        // Adds every missing part; "Wall (blueprint)" becomes "Wall".
        public void ForceComplete()
        {
            _added = _required;
            const string tag = " (blueprint)";
            var n = gameObject.name;
            if (n.EndsWith(tag)) gameObject.name = n.Substring(0, n.Length - tag.Length);
        }
    }
}

namespace Sons.Construction
{
    // Whether the player is placing a structure (LocalPlayer.IsConstructing).
    public class PlacementState : MonoBehaviour
    {
        public bool Placing;
    }
}

namespace Construction.Anim
{
    // Shows or hides the second log mesh while two are carried.
    public class LogVisibilityController : MonoBehaviour
    {
        // The mesh of the second log (a child object).
        internal GameObject _additionalLog;

        public void SetAdditionalLogVisibility(bool visible)
        {
            if (_additionalLog != null) _additionalLog.SetActive(visible);
        }
    }
}
