// Stand-in for UnityEngine.GameObject. AddComponent runs Awake at once and OnEnable when the object
// is active; SetActive sends OnEnable and OnDisable down the hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            FrameDriver.Objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(!destroyed);

        /// <summary>
        /// Only the object's own name is matched here, while Unity also accepts a '/' path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            FrameDriver.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) primitive.AddComponent<SphereCollider>();
            else primitive.AddComponent<Collider>();
            return primitive;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Awake is sent here even when the object is inactive, while Unity waits until the
            // object is first activated.
            FrameDriver.Send(component, "Awake");
            if (activeInHierarchy) FrameDriver.Send(component, "OnEnable");
            return component;
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Hierarchy().Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            // Only the objects whose activity in the hierarchy changes hear of it.
            List<GameObject> below = Hierarchy().ToList();
            List<bool> before = below.Select(o => o.activeInHierarchy).ToList();
            activeSelf = value;
            for (int i = 0; i < below.Count; i++)
            {
                if (below[i].activeInHierarchy == before[i]) continue;
                foreach (Component component in below[i].components.ToList())
                {
                    FrameDriver.Send(component, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        /// <summary>This object and all below it, parents first.</summary>
        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject o in child.gameObject.Hierarchy()) yield return o;
            }
        }
    }
}
