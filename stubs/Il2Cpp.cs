/*
 * Stand-in for Il2CppInterop and Il2CppSystem: in this host the engine's objects are plain .NET
 * objects, so TryCast is a type test, Pointer a number unique to each object, and the IL2CPP
 * collections and delegates wrap their .NET twins.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long made;

        /// <summary>Stands for the native object's address: two wrappers of one object share it.</summary>
        public IntPtr Pointer { get; } = new(Interlocked.Increment(ref made));

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppReferenceArray<T> : System.Collections.Generic.IEnumerable<T>
    {
        private readonly T[] items;
        public Il2CppReferenceArray(T[] items) => this.items = items;
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        /// <summary>Types that AddComponent may create; any other is refused, as IL2CPP refuses it.</summary>
        public static readonly HashSet<Type> Registered = new();
        public static void RegisterTypeInIl2Cpp<T>() => Registered.Add(typeof(T));
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
    }

    /// <summary>An IL2CPP delegate, made from a .NET one as Il2CppInterop converts it.</summary>
    public class Action<T> : Object
    {
        private readonly System.Action<T> body;
        private Action(System.Action<T> body) => this.body = body;
        public static implicit operator Action<T>(System.Action<T> body) => body == null ? null : new(body);
        public void Invoke(T argument) => body(argument);
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : Object
    {
        internal readonly System.Collections.Generic.List<T> Items = new();
        public int Count => Items.Count;
        public T this[int index] => Items[index];
    }
}
