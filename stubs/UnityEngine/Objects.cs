// Stand-in for Unity's engine: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, ScriptableObject, Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        // Every live Object in creation order, and the Destroy calls that wait for the end of the frame.
        internal static readonly List<Object> Live = new();
        internal static readonly List<Object> Doomed = new();
        private static int _nextId;

        private readonly int _id;
        private string _name = "";
        internal bool _dead;

        public Object() { _id = ++_nextId; Live.Add(this); }
        public Object(IntPtr ptr) : base(ptr) { _id = ++_nextId; Live.Add(this); }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// IDs here count up from 1 for every object made, so they are always positive; Unity gives
        /// objects created at runtime negative instance IDs.
        /// </summary>
        public int GetInstanceID() => _id;

        // The object goes at the end of the frame; until then it still counts as alive.
        public static void Destroy(Object obj)
        {
            if (obj is Transform) { Console.Error.WriteLine("Destroying the transform component is not allowed."); return; }
            if (obj != null && !Doomed.Contains(obj)) Doomed.Add(obj);
        }

        // Live objects of T; components and GameObjects only when their GameObject is active in the hierarchy.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.OfType<T>().Where(o => !o._dead && o.InActiveScene()).ToArray();

        internal virtual bool InActiveScene() => true;

        // Takes the object out right now: OnDestroy, then it counts as null.
        internal virtual void Kill() { _dead = true; }

        // Runs the waiting Destroy calls (they may queue more) and drops the dead from the registry.
        internal static void RunDestroys()
        {
            while (Doomed.Count > 0)
            {
                var now = Doomed.ToArray();
                Doomed.Clear();
                foreach (var o in now) if (!o._dead) o.Kill();
            }
            Live.RemoveAll(o => o._dead);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a._dead, bn = b is null || b._dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object u ? this == u : o is null && _dead;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
    }

    public static class Resources
    {
        // Every live object of T, inactive ones and ScriptableObjects included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o._dead).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new();
        private readonly Transform _transform;
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
        }

        public Transform transform => _transform;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes in this stub; Unity also calls OnEnable or OnDisable on the
        /// object's behaviours when the active state changes. Unity also runs Awake for components
        /// added while the object was inactive, which never happens here.
        /// </summary>
        public void SetActive(bool value) { _active = value; }

        internal override bool InActiveScene() => activeInHierarchy;

        private void Attach(Component c) { c._go = this; _components.Add(c); }

        // MonoBehaviours are made through their (IntPtr) constructor when they have one; Awake runs at once.
        public T AddComponent<T>() where T : Component
        {
            var type = typeof(T);
            if (type == typeof(Transform) || type.IsAbstract) throw new ArgumentException("Cannot add a component of type " + type.Name);
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            T c;
            try
            {
                var withPtr = type.GetConstructor(any, null, new[] { typeof(IntPtr) }, null);
                c = withPtr != null ? (T)withPtr.Invoke(new object[] { IntPtr.Zero }) : (T)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            Attach(c);
            // Awake runs here at once even when the GameObject is inactive; Unity defers Awake
            // until the object becomes active. Unity also calls OnEnable right after Awake, which
            // this stub never does.
            if (c is MonoBehaviour mb) mb.Awaken();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (!c._dead && c is T t) return t;
            return default;
        }

        // Depth first, this object first; inactive objects are skipped unless includeInactive.
        private IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in _components) if (!c._dead && c is T t) yield return t;
            foreach (var child in _transform._children.ToArray())
                foreach (var t in child.gameObject.InChildren<T>(includeInactive)) yield return t;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // "/Name" is a root object, "A/B/C" a path from a root, a bare name any object with that name;
        // as in Unity only active objects are found.
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var roots = Live.OfType<GameObject>().Where(g => !g._dead && g._transform.parent == null).ToList();
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in roots.Where(r => r.name == parts[0]))
                {
                    var t = parts.Length == 1 ? r._transform : r._transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Live.OfType<GameObject>().FirstOrDefault(g => !g._dead && g.name == name && g.activeInHierarchy);
        }

        // Children first, then the components (MonoBehaviours get OnDestroy), then out of the parent.
        internal override void Kill()
        {
            if (_dead) return;
            _dead = true;
            foreach (var child in _transform._children.ToArray()) child.gameObject.Kill();
            foreach (var c in _components.ToArray()) c.Kill();
            _transform.parent?._children.Remove(_transform);
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public Component() { }
        public Component(IntPtr ptr) : base(ptr) { }

        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public override string name { get => _go != null ? _go.name : base.name; set { if (_go != null) _go.name = value; else base.name = value; } }

        internal override bool InActiveScene() => _go != null && _go.activeInHierarchy;

        public T GetComponent<T>() => _go != null ? _go.GetComponent<T>() : default;
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go != null ? _go.GetComponentInChildren<T>(includeInactive) : default;
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go != null ? _go.GetComponentsInChildren<T>(includeInactive) : new T[0];
        public T GetComponentInParent<T>(bool includeInactive = false) => _go != null ? _go.GetComponentInParent<T>(includeInactive) : default;

        internal override void Kill()
        {
            if (_dead) return;
            // Only OnDestroy is sent here; Unity calls OnDisable first on an enabled behaviour and
            // then OnDestroy.
            if (this is MonoBehaviour mb) mb.Send("OnDestroy");
            _dead = true;
            _go?._components.Remove(this);
        }
    }

    // World position = parent's position + parent's rotation × localPosition (no scale).
    public class Transform : Component
    {
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Transform _parent;
        internal readonly List<Transform> _children = new();

        internal Transform() { }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.position + _parent.rotation * _localPosition;
            set => _localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return _children[index];
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var t = p; t != null; t = t._parent)
                if (t == this) { Console.Error.WriteLine("Cannot make a transform a child of itself."); return; }
            Vector3 pos = position; Quaternion rot = rotation;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        // A child by name, or a path of names such as "Arm/Hand"; inactive children count too.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d);
        }
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr ptr) : base(ptr) { }

        /// <summary>
        /// Setting this only stores the flag in this stub; Unity calls OnEnable or OnDisable when
        /// it changes on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && _go != null && _go.activeInHierarchy;
    }

    // The frame loop (StandIn) calls Awake, Start, Update, FixedUpdate, LateUpdate, OnGUI and OnDestroy
    // by reflection when the class has them, public or private.
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new();
        internal bool _awake, _started;

        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr ptr) : base(ptr) { }

        internal void Awaken() { if (_awake) return; _awake = true; Send("Awake"); }

        internal bool Has(string method) => Find(GetType(), method) != null;

        private static MethodInfo Find(Type type, string method)
        {
            lock (Methods)
            {
                if (Methods.TryGetValue((type, method), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                return Methods[(type, method)] = m;
            }
        }

        // Errors are printed and the frame goes on, as Unity logs them.
        internal void Send(string method)
        {
            var m = Find(GetType(), method);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine($"{GetType().Name}.{method}: {e.InnerException}"); }
        }
    }
}
