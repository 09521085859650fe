// Stand-in for UnityEngine.Quaternion (Unity's rotation, degrees, Euler order Z then X then Y): the members the game calls, with real math.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        private const double Rad2Deg = 180.0 / Math.PI;
        private const double Deg2Rad = Math.PI / 180.0;

        private Quaternion(double x, double y, double z, double w)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
            this.w = (float)w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0.0, 0.0, 0.0, 1.0); }
        }

        // The angles in degrees, each in 0..360, such that Euler(eulerAngles) gives this rotation.
        public Vector3 eulerAngles
        {
            get
            {
                double[,] m = ToMatrix(this);
                double ex;
                double ey;
                double ez;
                double sinX = -m[1, 2];
                if (Math.Abs(sinX) < 0.999999)
                {
                    ex = Math.Asin(sinX);
                    ey = Math.Atan2(m[0, 2], m[2, 2]);
                    ez = Math.Atan2(m[1, 0], m[1, 1]);
                }
                else
                {
                    ex = sinX > 0 ? Math.PI / 2 : -Math.PI / 2;
                    ey = Math.Atan2(-m[2, 0], m[0, 0]);
                    ez = 0.0;
                }
                return new Vector3(WrapDegrees(ex * Rad2Deg), WrapDegrees(ey * Rad2Deg), WrapDegrees(ez * Rad2Deg));
            }
            set
            {
                this = Euler(value.x, value.y, value.z);
            }
        }

        // Rotates by z degrees about z, then x degrees about x, then y degrees about y.
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Deg2Rad * 0.5;
            double hy = y * Deg2Rad * 0.5;
            double hz = z * Deg2Rad * 0.5;
            Quaternion qx = new Quaternion(Math.Sin(hx), 0.0, 0.0, Math.Cos(hx));
            Quaternion qy = new Quaternion(0.0, Math.Sin(hy), 0.0, Math.Cos(hy));
            Quaternion qz = new Quaternion(0.0, 0.0, Math.Sin(hz), Math.Cos(hz));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double length = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
            if (length < 1e-9)
            {
                return identity;
            }
            double half = angle * Deg2Rad * 0.5;
            double s = Math.Sin(half) / length;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Math.Cos(half));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // The rotation whose z axis points along forward and whose y axis lies towards up.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            double[] f = Normalized(forward.x, forward.y, forward.z);
            // A zero forward gives identity here without the "Look rotation viewing vector is
            // zero" message Unity logs.
            if (f == null)
            {
                return identity;
            }
            double[] r = Normalized(
                upwards.y * f[2] - upwards.z * f[1],
                upwards.z * f[0] - upwards.x * f[2],
                upwards.x * f[1] - upwards.y * f[0]);
            if (r == null)
            {
                return FromToForward(f);
            }
            double[] u =
            {
                f[1] * r[2] - f[2] * r[1],
                f[2] * r[0] - f[0] * r[2],
                f[0] * r[1] - f[1] * r[0]
            };
            double[,] m =
            {
                { r[0], u[0], f[0] },
                { r[1], u[1], f[1] },
                { r[2], u[2], f[2] }
            };
            return FromMatrix(m);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            double s = Mathf.Clamp01(t);
            double sign = Dot(a, b) < 0.0 ? -1.0 : 1.0;
            Quaternion q = new Quaternion(
                a.x + (sign * b.x - a.x) * s,
                a.y + (sign * b.y - a.y) * s,
                a.z + (sign * b.z - a.z) * s,
                a.w + (sign * b.w - a.w) * s);
            return Normalize(q);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            double s = Mathf.Clamp01(t);
            double cos = Dot(a, b);
            double sign = 1.0;
            if (cos < 0.0)
            {
                cos = -cos;
                sign = -1.0;
            }
            if (cos > 0.9995)
            {
                return Lerp(a, b, t);
            }
            double angle = Math.Acos(cos);
            double sin = Math.Sin(angle);
            double wa = Math.Sin((1.0 - s) * angle) / sin;
            double wb = sign * Math.Sin(s * angle) / sin;
            Quaternion q = new Quaternion(
                a.x * wa + b.x * wb,
                a.y * wa + b.y * wb,
                a.z * wa + b.z * wb,
                a.w * wa + b.w * wb);
            return Normalize(q);
        }

        // The rotation rhs followed by the rotation lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                (double)lhs.w * rhs.x + (double)lhs.x * rhs.w + (double)lhs.y * rhs.z - (double)lhs.z * rhs.y,
                (double)lhs.w * rhs.y + (double)lhs.y * rhs.w + (double)lhs.z * rhs.x - (double)lhs.x * rhs.z,
                (double)lhs.w * rhs.z + (double)lhs.z * rhs.w + (double)lhs.x * rhs.y - (double)lhs.y * rhs.x,
                (double)lhs.w * rhs.w - (double)lhs.x * rhs.x - (double)lhs.y * rhs.y - (double)lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            double[,] m = ToMatrix(rotation);
            return new Vector3(
                (float)(m[0, 0] * point.x + m[0, 1] * point.y + m[0, 2] * point.z),
                (float)(m[1, 0] * point.x + m[1, 1] * point.y + m[1, 2] * point.z),
                (float)(m[2, 0] * point.x + m[2, 1] * point.y + m[2, 2] * point.z));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
        }

        // The 3x3 rotation matrix (row, column) of a unit quaternion.
        internal static double[,] ToMatrix(Quaternion q)
        {
            double x = q.x;
            double y = q.y;
            double z = q.z;
            double w = q.w;
            return new double[,]
            {
                { 1.0 - 2.0 * (y * y + z * z), 2.0 * (x * y - w * z), 2.0 * (x * z + w * y) },
                { 2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z), 2.0 * (y * z - w * x) },
                { 2.0 * (x * z - w * y), 2.0 * (y * z + w * x), 1.0 - 2.0 * (x * x + y * y) }
            };
        }

        private static Quaternion FromMatrix(double[,] m)
        {
            double trace = m[0, 0] + m[1, 1] + m[2, 2];
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                return Normalize(new Quaternion((m[2, 1] - m[1, 2]) / s, (m[0, 2] - m[2, 0]) / s, (m[1, 0] - m[0, 1]) / s, 0.25 * s));
            }
            if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
            {
                double s = Math.Sqrt(1.0 + m[0, 0] - m[1, 1] - m[2, 2]) * 2.0;
                return Normalize(new Quaternion(0.25 * s, (m[0, 1] + m[1, 0]) / s, (m[0, 2] + m[2, 0]) / s, (m[2, 1] - m[1, 2]) / s));
            }
            if (m[1, 1] > m[2, 2])
            {
                double s = Math.Sqrt(1.0 + m[1, 1] - m[0, 0] - m[2, 2]) * 2.0;
                return Normalize(new Quaternion((m[0, 1] + m[1, 0]) / s, 0.25 * s, (m[1, 2] + m[2, 1]) / s, (m[0, 2] - m[2, 0]) / s));
            }
            double t = Math.Sqrt(1.0 + m[2, 2] - m[0, 0] - m[1, 1]) * 2.0;
            return Normalize(new Quaternion((m[0, 2] + m[2, 0]) / t, (m[1, 2] + m[2, 1]) / t, 0.25 * t, (m[1, 0] - m[0, 1]) / t));
        }

        // The shortest rotation taking the z axis onto the unit vector f (used when up is parallel to forward).
        private static Quaternion FromToForward(double[] f)
        {
            double cos = f[2];
            if (cos < -0.999999)
            {
                return new Quaternion(0.0, 1.0, 0.0, 0.0);
            }
            double[] axis = Normalized(-f[1], f[0], 0.0);
            if (axis == null)
            {
                return identity;
            }
            double half = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos))) * 0.5;
            double s = Math.Sin(half);
            return new Quaternion(axis[0] * s, axis[1] * s, axis[2] * s, Math.Cos(half));
        }

        private static double[] Normalized(double x, double y, double z)
        {
            double length = Math.Sqrt(x * x + y * y + z * z);
            if (length < 1e-9)
            {
                return null;
            }
            return new[] { x / length, y / length, z / length };
        }

        private static double Dot(Quaternion a, Quaternion b)
        {
            return (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z + (double)a.w * b.w;
        }

        private static Quaternion Normalize(Quaternion q)
        {
            double length = Math.Sqrt(Dot(q, q));
            if (length < 1e-12)
            {
                return identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        private static float WrapDegrees(double degrees)
        {
            double d = degrees % 360.0;
            if (d < 0.0)
            {
                d += 360.0;
            }
            float f = (float)d;
            return f >= 360f ? 0f : f;
        }
    }
}
