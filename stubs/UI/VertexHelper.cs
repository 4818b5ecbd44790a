// Stand-in for Unity's UIVertex and VertexHelper: what a Graphic fills in OnPopulateMesh, counted (nothing is drawn here).
namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        /// <summary>A white vertex at the origin.</summary>
        public static UIVertex simpleVert => new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    /// <summary>Counts the vertices added for one graphic's mesh; triangles are taken and dropped.</summary>
    public class VertexHelper
    {
        public int currentVertCount { get; private set; }

        public void Clear() => currentVertCount = 0;

        public void AddVert(UIVertex v) => currentVertCount++;

        public void AddTriangle(int idx0, int idx1, int idx2) { }
    }
}
