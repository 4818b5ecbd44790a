// Stand-in for Unity's Quaternion: a rotation (x, y, z, w) with Euler angles in Unity's Z-then-X-then-Y order.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        internal Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation of `angle` degrees about a unit axis.</summary>
        static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        /// <summary>Rotate z degrees about Z, then x about X, then y about Y (world axes).</summary>
        internal static Quaternion Euler(float x, float y, float z) =>
            Mul(Mul(AngleAxis(y, Vector3.up), AngleAxis(x, Vector3.right)), AngleAxis(z, Vector3.forward));

        /// <summary>Euler angles in degrees, each in [0, 360).</summary>
        internal Vector3 eulerAngles
        {
            get
            {
                double x = this.x, y = this.y, z = this.z, w = this.w;
                // Rotation-matrix entries needed to undo R = Ry * Rx * Rz.
                double m00 = 1 - 2 * (y * y + z * z), m02 = 2 * (x * z + w * y);
                double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x);
                double m20 = 2 * (x * z - w * y), m22 = 1 - 2 * (x * x + y * y);
                // cos(X) from the two entries that carry it, so angles near +-90 stay accurate.
                double cx = Math.Sqrt(m10 * m10 + m11 * m11);
                double ax = Math.Atan2(-m12, cx), ay, az;
                if (cx > 1e-6)
                {
                    ay = Math.Atan2(m02, m22);
                    az = Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: fold everything into Y.
                    ay = Math.Atan2(-m20, m00);
                    az = 0;
                }
                return new Vector3(Wrap(ax), Wrap(ay), Wrap(az));
            }
        }

        static float Wrap(double radians)
        {
            double deg = radians * (180.0 / Math.PI) % 360.0;
            if (deg < 0) deg += 360.0;
            deg += 0.0; // turn -0 into 0
            float f = (float)deg;
            return f >= 360f ? 0f : f;
        }

        /// <summary>Composition: applying the result is applying b, then a.</summary>
        static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F5", c) + ", " + y.ToString("F5", c) + ", " + z.ToString("F5", c) + ", " + w.ToString("F5", c) + ")";
        }
    }
}
