// Stand-in for the host game's characters (Sons.Characters): adding helpers from the debug console and the
// player's look variations.
using GameStandIn;
using TheForest.Utils;
using UnityEngine;

namespace Sons.Characters
{
    public class CharacterManager : MonoBehaviour
    {
        public static CharacterManager Instance;

        // "robby [n]" adds n Kelvins (1 by default), "virginia [n]" Virginias, 3 m in front of the player.
        public void DebugAddCharacter(string command)
        {
            var parts = (command ?? "").Trim().ToLowerInvariant().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            int n = parts.Length > 1 && int.TryParse(parts[1], out var c) ? Mathf.Max(1, c) : 1;
            var me = LocalPlayer.Transform;
            var basePos = me != null ? me.position + me.forward * 3f : Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                var pos = basePos + (me != null ? me.right : Vector3.right) * (i * 1.5f);
                if (parts[0] == "robby") Scene.AddKelvin(pos);
                else if (parts[0] == "virginia") Scene.AddVirginia(pos);
            }
        }
    }

    // Which of the player's looks (0–7) is worn.
    public class PlayerLook : MonoBehaviour
    {
        public int _defaultVariation = 0;
        private int _current = -1;

        public int CurrentVariation => _current < 0 ? _defaultVariation : _current;

        public void SetVariation(int v) { _current = Mathf.Clamp(v, 0, 7); }
    }
}
