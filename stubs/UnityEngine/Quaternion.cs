// Stand-in for UnityEngine.Quaternion. Euler angles are in degrees and applied in Unity's order:
// z, then x, then y.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z) =>
            Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>Turns forward to the direction given, keeping up as near to up as it can.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            float pitch = -(float)Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
            float yaw = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0f);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>Angles in 0..360, read back in the order Euler applies them.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float ex = (float)Math.Asin(Mathf.Clamp(-2f * (y * z - w * x), -1f, 1f));
                float ey = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                float ez = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion result = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(result.x, result.y, result.z);
        }

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * Mathf.Deg2Rad / 2f;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        private static float Wrap(float radians)
        {
            float degrees = radians * Mathf.Rad2Deg % 360f;
            degrees = degrees < 0f ? degrees + 360f : degrees;
            // A rounding error just under a full turn reads as 0.
            return degrees > 359.999f ? 0f : degrees;
        }
    }
}
