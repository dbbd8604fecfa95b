// Stand-ins for UnityEngine.Component, Behaviour and MonoBehaviour: parts of a GameObject. Their
// messages (Awake, Start, Update, ...) are called by FrameDriver, as Unity's player loop would.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }
}
