// Stand-in for the host game's stat system (Sons.StatSystem): a stat value and the player's vitals.
using UnityEngine;

namespace Sons.StatSystem;

public class Stat
{
    public string _name;
    public float _currentValue;
    public float _max;

    public Stat(string name, float current, float max) { _name = name; _currentValue = current; _max = max; }
}

// The player's health (on the "Player" root).
public class Vitals : MonoBehaviour
{
    public Stat _health = new Stat("Health", 100f, 100f);
    public float _targetHealth = 100f;

    // Takes health off (clamped at 0); damage of the stand-in world (falls) comes through here.
    internal void Damage(float amount)
    {
        if (amount <= 0f) return;
        _health._currentValue = Mathf.Max(0f, _health._currentValue - amount);
        _targetHealth = _health._currentValue;
    }
}
