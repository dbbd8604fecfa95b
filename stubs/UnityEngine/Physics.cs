// Stand-ins for Unity's physics: Rigidbody (gravity and velocity integrated in FixedUpdate unless
// kinematic), Collider and SphereCollider (bounds only), Physics raycasts against those bounds,
// and Collision. Contacts are not found by the stand-in; FrameDriver.Contact reports one.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;

        private void FixedUpdate()
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>A box of the object's world scale around its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                float diameter = 2f * radius * Math.Max(scale.x, Math.Max(scale.y, scale.z));
                return new Bounds(transform.position, Vector3.one * diameter);
            }
        }
    }

    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }

        public Collider collider { get; }
        public Transform transform => collider.transform;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// Every enabled collider on an active object that the ray enters within the distance,
        /// nearest first. As in Unity, a collider the ray starts inside is not hit.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 dir = direction.normalized;
            return FrameDriver.Objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.GetComponents<Collider>())
                .Where(c => c.enabled)
                .Select(c => new RaycastHit { collider = c, distance = Enter(c.bounds, origin, dir) })
                .Where(hit => hit.distance > 0f && hit.distance <= maxDistance)
                .Select(hit => { hit.point = origin + dir * hit.distance; return hit; })
                .OrderBy(hit => hit.distance)
                .ToArray();
        }

        /// <summary>Distance at which the ray enters the box, or -1 when it misses or starts inside.</summary>
        private static float Enter(Bounds box, Vector3 origin, Vector3 dir)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] min = { box.min.x, box.min.y, box.min.z };
            float[] max = { box.max.x, box.max.y, box.max.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return -1f;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis];
                float t2 = (max[axis] - o[axis]) / d[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near > 0f ? near : -1f;
        }
    }
}
