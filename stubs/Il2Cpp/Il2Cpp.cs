// Stand-in for Il2CppInterop and the Il2Cpp base library: the object base, type injection and the Il2Cpp collections.
using System;

namespace Il2CppInterop.Runtime.InteropTypes
{
    // Every wrapped object has a native pointer; here it is a fresh number per object, counting up from 0x1000.
    public class Il2CppObjectBase
    {
        private static long _nextPointer = 0x1000 - 1;

        public nint Pointer { get; }

        public Il2CppObjectBase() { Pointer = (nint)System.Threading.Interlocked.Increment(ref _nextPointer); }

        // The native pointer passed in is not kept: the object still gets its own unique Pointer.
        public Il2CppObjectBase(IntPtr ptr) : this() { }

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        // The real one makes the type known to the IL2CPP runtime; the stand-in creates managed types directly.
        public static void RegisterTypeInIl2Cpp<T>() where T : class { }
    }
}

namespace Il2CppInterop.Runtime
{
    // Empty marker: the namespace is imported by the plug-in; nothing in it is called.
    public static class IL2CPP { }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        public Dictionary() { }
    }
}
