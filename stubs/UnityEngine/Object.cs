// Stand-in for UnityEngine.Object: the base of everything that lives in a scene. As in Unity, a
// destroyed object compares equal to null, and Destroy takes effect at the end of the frame.
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => GetInstanceID();

        /// <summary>Destroys the object after <paramref name="t"/> seconds, and never before the frame's end.</summary>
        public static void Destroy(Object obj, float t = 0f) => FrameDriver.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// A component's copy is made by copying its whole GameObject's components (not its
        /// children) to a new root object at the same place; the copy is awakened like a new one.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject gameObject) return (T)(Object)FrameDriver.Clone(gameObject);
            Component component = (Component)(Object)original;
            int index = component.gameObject.components.IndexOf(component);
            return (T)(Object)FrameDriver.Clone(component.gameObject).components[index];
        }

        /// <summary>Every live component of the type on an active GameObject.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            FrameDriver.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();
    }
}
