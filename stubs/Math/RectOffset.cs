// Stand-in for Unity's RectOffset: integer padding on four sides (layout groups).
namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>left + right.</summary>
        public int horizontal => left + right;

        /// <summary>top + bottom.</summary>
        public int vertical => top + bottom;

        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
