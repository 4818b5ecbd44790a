// Stand-in for Unity's Rect: an axis-aligned rectangle (x, y, width, height) with min/max/center views.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float m_X, m_Y, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_Width = width; m_Height = height; }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) =>
            new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        /// <summary>
        /// Unlike Unity, where x, y, width, height, position, size, center and the min/max edges
        /// can all be set, this stub's rect cannot change once built.
        /// </summary>
        internal float x => m_X;
        internal float y => m_Y;
        public float width => m_Width;
        public float height => m_Height;

        public Vector2 position => new Vector2(m_X, m_Y);
        public Vector2 size => new Vector2(m_Width, m_Height);
        public Vector2 center => new Vector2(m_X + m_Width / 2f, m_Y + m_Height / 2f);

        public float xMin => Math.Min(m_X, m_X + m_Width);
        public float yMin => Math.Min(m_Y, m_Y + m_Height);
        public float xMax => Math.Max(m_X, m_X + m_Width);
        public float yMax => Math.Max(m_Y, m_Y + m_Height);

        public static bool operator ==(Rect a, Rect b) =>
            a.m_X == b.m_X && a.m_Y == b.m_Y && a.m_Width == b.m_Width && a.m_Height == b.m_Height;

        public static bool operator !=(Rect a, Rect b) => !(a == b);

        public bool Equals(Rect o) =>
            m_X.Equals(o.m_X) && m_Y.Equals(o.m_Y) && m_Width.Equals(o.m_Width) && m_Height.Equals(o.m_Height);

        public override bool Equals(object other) => other is Rect r && Equals(r);

        public override int GetHashCode() =>
            m_X.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_Y.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + m_X.ToString("F2", c) + ", y:" + m_Y.ToString("F2", c) +
                   ", width:" + m_Width.ToString("F2", c) + ", height:" + m_Height.ToString("F2", c) + ")";
        }
    }
}
