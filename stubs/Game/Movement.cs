// Stand-in for the host game's first-person movement (TheForest.Player.Movements): the player's body and fall damage.
using TheForest.Utils;
using UnityEngine;

namespace TheForest.Player.Movements;

// The player falls with the engine physics; on landing it takes
// max(0, impact speed − 12) × 6 × _fallDamageMultiplier health, e.g. landing at 20 m/s costs 48.
public class FirstPersonCharacter : MonoBehaviour
{
    public float _fallDamageMultiplier = 1f;
    public float _runSpeed = 5.4f;
    public Rigidbody _rigidbody;

    public bool Grounded => _rigidbody != null && _rigidbody.RestingOnGround;

    private bool _wasGrounded = true;
    // Downward speed in the last frame spent in the air.
    private float _airSpeed;

    // Checked after the physics step of the frame, so the landing counts in the frame it happens.
    private void LateUpdate()
    {
        if (_rigidbody == null) return;
        bool g = Grounded;
        if (g && !_wasGrounded)
        {
            float dmg = Mathf.Max(0f, _airSpeed - 12f) * 6f * _fallDamageMultiplier;
            if (dmg > 0f && LocalPlayer.Vitals != null) LocalPlayer.Vitals.Damage(dmg);
        }
        _airSpeed = g ? 0f : Mathf.Max(0f, -_rigidbody.velocity.y);
        _wasGrounded = g;
    }
}
