// Stand-ins for UnityEngine.Transform and RectTransform. A child's world position, rotation and
// scale follow its parent's; scale does not move children. Every transform here is a
// RectTransform, so UI code can take any of them as one.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            // Unity multiplies the local position by the parent's scale, so a child at local x 1
            // under a parent scaled 2 sits 2 away there but 1 away here.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            Vector3 oldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = oldPosition;
            rotation = oldRotation;
            Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
            localScale = new Vector3(oldScale.x / parentScale.x, oldScale.y / parentScale.y, oldScale.z / parentScale.z);
        }

        /// <summary>Finds a descendant by a path of names such as "Equipment/Buttons/Next Button".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(child => child.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
    }
}
