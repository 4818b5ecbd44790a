// Stand-in for Unity's Vector3: a 3D float vector with Unity's operators and helpers.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        /// <summary>
        /// Private in this stub, while Unity exposes sqrMagnitude publicly; this stub also has no
        /// magnitude property, which Unity's Vector3 provides.
        /// </summary>
        float sqrMagnitude => x * x + y * y + z * z;

        /// <summary>Unit-length copy; zero when the vector is (nearly) zero.</summary>
        public Vector3 normalized
        {
            get
            {
                float m = (float)Math.Sqrt(sqrMagnitude);
                return m > 1e-5f ? new Vector3(x / m, y / m, z / m) : zero;
            }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>Unity's tolerant equality: squared distance below 1e-10.</summary>
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return dx * dx + dy * dy + dz * dz < 1e-10f;
        }

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public bool Equals(Vector3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F2", c) + ", " + y.ToString("F2", c) + ", " + z.ToString("F2", c) + ")";
        }
    }
}
