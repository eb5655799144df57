// Stand-in for the Unity engine: 3D vector (exact math).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3
    {
        internal const float kEpsilon = 0.00001f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

        public float magnitude { get { return Magnitude(this); } }

        public Vector3 normalized { get { return Normalize(this); } }

        public static float Magnitude(Vector3 vector)
        {
            return (float)Math.Sqrt(vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);
        }

        /// <summary>
        /// This is internal here, while Unity's Vector3.Normalize is public, so code outside this
        /// assembly must use normalized instead.
        /// </summary>
        internal static Vector3 Normalize(Vector3 value)
        {
            float mag = Magnitude(value);
            return mag > kEpsilon ? value / mag : zero;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static float Dot(Vector3 lhs, Vector3 rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3(
                lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.x * rhs.y - lhs.y * rhs.x);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return Magnitude(a - b);
        }

        // Interpolates direction on the sphere and length linearly; t is clamped to [0, 1].
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float lenA = Magnitude(a);
            float lenB = Magnitude(b);
            if (lenA < kEpsilon || lenB < kEpsilon)
            {
                return a + (b - a) * t;
            }
            Vector3 da = a / lenA;
            Vector3 db = b / lenB;
            float length = lenA + (lenB - lenA) * t;
            double dot = Math.Max(-1.0, Math.Min(1.0, (double)Dot(da, db)));
            Vector3 dir;
            if (dot > 1.0 - 1e-6)
            {
                dir = Normalize(da + (db - da) * t);
            }
            else if (dot < -1.0 + 1e-6)
            {
                Vector3 axis = OrthoNormalVector(da);
                double angle = Math.PI * t;
                dir = da * (float)Math.Cos(angle) + axis * (float)Math.Sin(angle);
            }
            else
            {
                double angle = Math.Acos(dot);
                double s = Math.Sin(angle);
                dir = da * (float)(Math.Sin((1.0 - t) * angle) / s) + db * (float)(Math.Sin(t * angle) / s);
            }
            return dir * length;
        }

        // Normalizes normal; makes tangent normalized and perpendicular to it (any perpendicular if degenerate).
        public static void OrthoNormalize(ref Vector3 normal, ref Vector3 tangent)
        {
            float mag = Magnitude(normal);
            normal = mag > kEpsilon ? normal / mag : new Vector3(1f, 0f, 0f);
            tangent = tangent - normal * Dot(normal, tangent);
            mag = Magnitude(tangent);
            tangent = mag > kEpsilon ? tangent / mag : OrthoNormalVector(normal);
        }

        internal static Vector3 OrthoNormalVector(Vector3 n)
        {
            if (Math.Abs(n.z) > 0.70710678f)
            {
                float k = 1f / (float)Math.Sqrt(n.y * n.y + n.z * n.z);
                return new Vector3(0f, -n.z * k, n.y * k);
            }
            else
            {
                float k = 1f / (float)Math.Sqrt(n.x * n.x + n.y * n.y);
                return new Vector3(-n.y * k, n.x * k, 0f);
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            Vector3 d = lhs - rhs;
            return d.x * d.x + d.y * d.y + d.z * d.z < kEpsilon * kEpsilon;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Vector3))
            {
                return false;
            }
            Vector3 v = (Vector3)other;
            return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }
}
