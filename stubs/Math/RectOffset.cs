// Stand-in for Unity's RectOffset: integer padding on four sides (layout groups).
namespace UnityEngine
{
    public class RectOffset
    {
        internal int left;
        internal int right;
        internal int top;
        internal int bottom;

        internal RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>left + right.</summary>
        internal int horizontal => left + right;

        /// <summary>top + bottom.</summary>
        internal int vertical => top + bottom;

        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
