// Stand-in for the Unity engine: rotation quaternion (exact math; Euler angles in Z, X, Y order).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion
    {
        internal const float kEpsilon = 0.000001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // Rotation by z degrees about Z, then x about X, then y about Y (q = qY * qX * qZ).
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * (Math.PI / 360.0), hy = y * (Math.PI / 360.0), hz = z * (Math.PI / 360.0);
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // Angles in degrees, each in [0, 360), such that Euler(eulerAngles) gives this rotation.
        public Vector3 eulerAngles
        {
            get
            {
                double m00, m02, m10, m11, m12, m20, m22;
                RotationMatrix(out m00, out m02, out m10, out m11, out m12, out m20, out m22);
                double ex, ey, ez;
                if (Math.Abs(m12) < 0.999999)
                {
                    ex = Math.Asin(-m12);
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(m10, m11);
                }
                else
                {
                    ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
                    ey = Math.Atan2(-m20, m00);
                    ez = 0;
                }
                double k = 180.0 / Math.PI;
                return new Vector3(Positive((float)(ex * k)), Positive((float)(ey * k)), Positive((float)(ez * k)));
            }
        }

        static float Positive(float degrees)
        {
            // Angles wrap only when they fall more than 0.0001 degrees past either end. Unity's
            // own wrap uses a margin of 0.0001 radians, about 0.0057 degrees, so angles close to 0
            // or 360 can come out on the other side of the wrap than in the engine.
            if (degrees < -0.0001f)
            {
                degrees += 360f;
            }
            else if (degrees > 359.9999f)
            {
                degrees -= 360f;
            }
            return degrees + 0f;
        }

        void RotationMatrix(out double m00, out double m02, out double m10, out double m11, out double m12, out double m20, out double m22)
        {
            double qx = x, qy = y, qz = z, qw = w;
            double n = qx * qx + qy * qy + qz * qz + qw * qw;
            double s = n > 0 ? 2.0 / n : 0;
            m00 = 1 - s * (qy * qy + qz * qz);
            m02 = s * (qx * qz + qw * qy);
            m10 = s * (qx * qy + qw * qz);
            m11 = 1 - s * (qx * qx + qz * qz);
            m12 = s * (qy * qz - qw * qx);
            m20 = s * (qx * qz - qw * qy);
            m22 = 1 - s * (qx * qx + qy * qy);
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float n = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
            if (n <= 0f)
            {
                return identity;
            }
            float k = 1f / n;
            return new Quaternion(-rotation.x * k, -rotation.y * k, -rotation.z * k, rotation.w * k);
        }

        // Rotation whose local Z points along forward and local Y as close as possible to upwards.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = Vector3.Normalize(forward);
            // A zero forward gives identity silently here, while Unity also logs a message that
            // the look rotation viewing vector is zero.
            if (f == Vector3.zero)
            {
                return identity;
            }
            Vector3 r = Vector3.Cross(upwards, f);
            float rm = r.magnitude;
            r = rm > Vector3.kEpsilon ? r / rm : Vector3.OrthoNormalVector(f);
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            // Columns of the rotation matrix are r, u, f.
            double m00 = r.x, m01 = u.x, m02 = f.x;
            double m10 = r.y, m11 = u.y, m12 = f.y;
            double m20 = r.z, m21 = u.z, m22 = f.z;
            double trace = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2;
                qw = 0.25 * s;
                qx = (m21 - m12) / s;
                qy = (m02 - m20) / s;
                qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                qw = (m21 - m12) / s;
                qx = 0.25 * s;
                qy = (m01 + m10) / s;
                qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                qw = (m02 - m20) / s;
                qx = (m01 + m10) / s;
                qy = 0.25 * s;
                qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                qw = (m10 - m01) / s;
                qx = (m02 + m20) / s;
                qy = (m12 + m21) / s;
                qz = 0.25 * s;
            }
            return new Quaternion((float)qx, (float)qy, (float)qz, (float)qw);
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
            float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
            float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
            float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z + lhs.w * rhs.w > 1f - kEpsilon;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Quaternion))
            {
                return false;
            }
            Quaternion q = (Quaternion)other;
            return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
        }
    }
}
