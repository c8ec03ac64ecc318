// Stand-in for Unity's engine: colliders, Rigidbody, Physics and RaycastHit (axis-aligned shapes, rotation ignored).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Raycasts and overlaps see enabled colliders on active GameObjects.
        internal bool Usable => !_dead && enabled && _go != null && _go.activeInHierarchy;

        // A ray that starts inside a shape does not hit it, as in Unity.
        internal virtual bool RayHit(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        { distance = 0; normal = Vector3.zero; return false; }

        internal virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
        internal virtual float Bottom => transform.position.y;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// These bounds use size and center unscaled, while Unity scales a box collider by the
        /// transform's lossy scale.
        /// </summary>
        private Vector3 Min => transform.position + center - size / 2f;
        private Vector3 Max => transform.position + center + size / 2f;

        internal override float Bottom => Min.y;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 lo = Min, hi = Max;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }

        // Slab test: the ray enters the box at the largest of the three entry distances.
        internal override bool RayHit(Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            float[] lo = { Min.x, Min.y, Min.z }, hi = { Max.x, Max.y, Max.z }, org = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z };
            float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f)
                {
                    if (org[i] < lo[i] || org[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - org[i]) / dir[i], t2 = (hi[i] - org[i]) / dir[i];
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tIn) { tIn = near; axis = i; sign = dir[i] > 0 ? -1 : 1; }
                tOut = Math.Min(tOut, far);
            }
            if (axis < 0 || tIn > tOut || tIn < 0) return false;
            distance = tIn;
            normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private Vector3 Centre => transform.position + center;

        internal override float Bottom => Centre.y - radius;

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var d = p - Centre;
            return d.magnitude <= radius ? p : Centre + d.normalized * radius;
        }

        internal override bool RayHit(Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.zero;
            var oc = o - Centre;
            float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - radius * radius;
            if (c <= 0) return false;
            float disc = b * b - c;
            if (disc < 0) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return false;
            distance = t;
            normal = (o + d * t - Centre).normalized;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        /// <summary>
        /// This stub always gives the collider's transform; Unity gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        // Every object is on layer 0 (Default); a mask without bit 0 hits nothing. -5 is Unity's default mask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5)
        {
            hitInfo = default;
            return (layerMask & 1) != 0 && Cast(origin, direction, maxDistance, null, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -5) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        internal static IEnumerable<Collider> Colliders() => Object.Live.OfType<Collider>().Where(c => c.Usable);

        // The nearest hit within maxDistance, skipping the colliders in ignore.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ICollection<Collider> ignore, out RaycastHit hit)
        {
            hit = default;
            var d = direction.normalized;
            if (d.sqrMagnitude == 0) return false;
            bool found = false;
            foreach (var c in Colliders())
            {
                if (ignore != null && ignore.Contains(c)) continue;
                if (!c.RayHit(origin, d, out float t, out Vector3 n) || t > maxDistance || (found && t >= hit.distance)) continue;
                hit = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Unlike Unity's overloads, there is no layer mask argument here, so every usable collider
        /// is tested.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        // One step for every body, run by the frame loop after FixedUpdate.
        internal static void Step(float dt)
        {
            foreach (var rb in Object.Live.OfType<Rigidbody>().ToArray()) rb.Step(dt);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // Stand-in-only: true after a physics step that left the body lying on a collider.
        public bool RestingOnGround { get; private set; }

        // For example, a Force of (0, 10, 0) on a 2 kg body over a 0.02 s step adds 0.1 m/s upward.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Velocity changes at once in this stub, while Unity applies the force at the next
            // physics step, so reading velocity right after AddForce differs.
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                default: velocity += force * dt / mass; break;
            }
        }

        // Gravity, then the move; a body going down stops on the top of the first collider under its lowest point.
        // The ray starts 0.5 above the lowest point before the move and ignores the body's own colliders.
        internal void Step(float dt)
        {
            // This stub resolves only landing on a collider below a falling body. Sideways and
            // upward moves pass through colliders, and there is no drag, unlike Unity's collision
            // and drag.
            if (_dead || _go == null || !_go.activeInHierarchy || isKinematic) { RestingOnGround = false; return; }
            if (useGravity) velocity += Physics.gravity * dt;
            var own = new HashSet<Collider>(GetComponentsInChildren<Collider>(true));
            var p0 = position;
            float lowest = own.Where(c => c.Usable).Select(c => c.Bottom).DefaultIfEmpty(p0.y).Min();
            float foot = p0.y - lowest;
            var p1 = p0 + velocity * dt;
            RestingOnGround = false;
            if (velocity.y <= 0)
            {
                float from = lowest + 0.5f, to = p1.y - foot;
                if (Physics.Cast(new Vector3(p1.x, from, p1.z), Vector3.down, from - to, own, out var hit))
                {
                    p1.y = hit.point.y + foot;
                    velocity = new Vector3(velocity.x, 0, velocity.z);
                    RestingOnGround = true;
                }
            }
            position = p1;
            var w = angularVelocity;
            if (w.sqrMagnitude > 0) rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rotation;
        }
    }
}
