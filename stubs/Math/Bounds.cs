// Stand-in for Unity's Bounds: an axis-aligned box stored as center and extents.
using System;

namespace UnityEngine
{
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        /// <summary>
        /// Unity's Bounds constructor is public, while this one is internal; center and size here
        /// also lack Unity's setters.
        /// </summary>
        internal Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center => m_Center;
        public Vector3 size => m_Extents * 2f;
        internal Vector3 min => m_Center - m_Extents;
        internal Vector3 max => m_Center + m_Extents;

        public bool Equals(Bounds o) => m_Center.Equals(o.m_Center) && m_Extents.Equals(o.m_Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2);

        public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
    }
}
