// Stand-in for Unity's UIVertex and VertexHelper: the vertex/triangle list a Graphic fills in OnPopulateMesh.
using System.Collections.Generic;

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

    /// <summary>Collects vertices and triangle indices (three per triangle) for one graphic's mesh.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => verts.Count;

        public void Clear() { verts.Clear(); indices.Clear(); }

        public void AddVert(UIVertex v) => verts.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }
}
