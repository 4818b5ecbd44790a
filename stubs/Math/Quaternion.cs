// Stand-in for Unity's Quaternion: only what the game makes, identity and rotations about Z, kept as the Z angle.
using System;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        readonly float angleZ;   // degrees, in [0, 360)

        Quaternion(float angleZ) { this.angleZ = angleZ; }

        public static Quaternion identity => new Quaternion(0f);

        /// <summary>Rotation of z degrees about Z.</summary>
        internal static Quaternion EulerZ(float z) => new Quaternion(Mathf.Repeat(z, 360f));

        /// <summary>Euler angles in degrees: (0, 0, the Z angle).</summary>
        internal Vector3 eulerAngles => new Vector3(0f, 0f, angleZ);

        public bool Equals(Quaternion o) => angleZ.Equals(o.angleZ);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => angleZ.GetHashCode();
    }
}
