// Stand-in for Unity's Vector4: a 4D float vector (sprite borders, UVs).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector4 : IEquatable<Vector4>
    {
        /// <summary>
        /// These fields are internal in this stub, whereas Unity's are public, and it has no ==
        /// operator, which Unity defines with a small tolerance.
        /// </summary>
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0f, 0f);

        public bool Equals(Vector4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object other) => other is Vector4 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F2", c) + ", " + y.ToString("F2", c) + ", " + z.ToString("F2", c) + ", " + w.ToString("F2", c) + ")";
        }
    }
}
