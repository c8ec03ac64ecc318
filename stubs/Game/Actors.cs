// Stand-in for the host game's AI actors (Sons.Ai.Vail): the actor list, actors with health and stats, and
// Virginia's beckon stimulus.
using UnityEngine;

namespace Sons.Ai.Vail
{
    public enum VailActorTypeId
    {
        None = 0,
        Kelvin = 1,
        Robby = 2,
        Virginia = 3,
        Cannibal = 4,
        Deer = 5,
    }

    public enum VailActorClassId
    {
        None = 0,
        Human = 1,
        Animal = 2,
    }

    // Keeps the actors alive in the world.
    public class VailActorManager : MonoBehaviour
    {
        public static VailActorManager _instance;
        public Il2CppSystem.Collections.Generic.List<VailActor> _activeActors = new();
    }

    public class VailActor : MonoBehaviour
    {
        private static int _nextId = 1001;

        public VailActorTypeId TypeId { get; internal set; }
        public VailActorClassId ClassId { get; internal set; }
        public int UniqueId { get; private set; } = _nextId++;
        public bool _isDead;
        public Il2CppSystem.Collections.Generic.Dictionary<string, Sons.StatSystem.Stat> _statNameMap = new();

        private float _health = 100f, _maxHealth = 100f;
        private bool _damageEnabled = true;
        // Set by the stand-in scene for actors that are fighting.
        internal bool _combatAware;

        private void Awake()
        {
            var m = VailActorManager._instance;
            if (m != null && !m._activeActors.Contains(this)) m._activeActors.Add(this);
        }

        private void OnDestroy()
        {
            var m = VailActorManager._instance;
            if (m != null) m._activeActors.Remove(this);
        }

        internal void SetMaxHealth(float max) { _maxHealth = max; _health = max; }

        public float GetHealth() => _health;
        public float GetMaxHealth() => _maxHealth;

        // Positive drains, negative heals; clamped to 0..max. Drains do nothing while damage is off.
        // E.g. at 40 of 100, DrainHealth(-60) gives 100. At 0 the actor is dead.
        public void DrainHealth(float amount)
        {
            if (_isDead) return;
            if (amount > 0f && !_damageEnabled) return;
            _health = Mathf.Clamp(_health - amount, 0f, _maxHealth);
            if (_health <= 0f) _isDead = true;
        }

        public void SetDamageEnabled(bool enabled) { _damageEnabled = enabled; }
        internal bool DamageEnabled => _damageEnabled;

        public bool IsInCombatAwareState() => _combatAware && !_isDead;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool snapToNavMesh)
        {
            transform.SetPositionAndRotation(position, rotation);
            if (snapToNavMesh) SnapToNavMesh(position);
        }

        // Puts the actor on the ground below (or above, within 5 m) the point.
        public void SnapToNavMesh(Vector3 position)
        {
            // The actor's own body is left out of the cast.
            var own = System.Array.FindAll(GetComponentsInChildren<Collider>(false), c => c.enabled);
            foreach (var c in own) c.enabled = false;
            if (Physics.Raycast(position + Vector3.up * 5f, Vector3.down, out var hit, 20f)) position = hit.point;
            foreach (var c in own) c.enabled = true;
            transform.position = position;
        }

        internal void AddStat(string name, float current, float max) =>
            _statNameMap[name] = new Sons.StatSystem.Stat(name, current, max);
    }
}

namespace Sons.Ai.Vail.StimuliTypes
{
    // Makes Virginia wave the player over to a spot.
    public class BeckonLocationStimuli : MonoBehaviour
    {
    }
}
