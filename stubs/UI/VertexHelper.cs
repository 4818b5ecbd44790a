// Stand-in for Unity's UIVertex and VertexHelper: the vertex/triangle list a Graphic fills in OnPopulateMesh.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;

        /// <summary>A white vertex at the origin facing the viewer.</summary>
        public static UIVertex simpleVert => new UIVertex
        {
            position = Vector3.zero, normal = new Vector3(0f, 0f, -1f), tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
        };
    }

    /// <summary>Collects vertices and triangle indices (three per triangle) for one graphic's mesh.</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;

        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() => Clear();

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) =>
            AddVert(position, color, uv0, Vector4.zero, new Vector3(0f, 0f, -1f), new Vector4(1f, 0f, 0f, -1f));

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        }

        public void AddVert(UIVertex v) => verts.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }

        /// <summary>Four vertices as two triangles (0,1,2) and (2,3,0).</summary>
        public void AddUIVertexQuad(UIVertex[] quad)
        {
            int start = verts.Count;
            for (int i = 0; i < 4; i++) verts.Add(quad[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>Adds vertices and their index list as given.</summary>
        public void AddUIVertexStream(List<UIVertex> vertices, List<int> triangles)
        {
            int start = verts.Count;
            if (vertices != null) verts.AddRange(vertices);
            if (triangles != null) foreach (int i in triangles) indices.Add(start + i);
        }

        /// <summary>Adds a triangle list: every three vertices make a triangle.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> vertices)
        {
            if (vertices == null) return;
            foreach (UIVertex v in vertices) { indices.Add(verts.Count); verts.Add(v); }
        }

        /// <summary>The vertices expanded to a triangle list (one entry per index), as mesh effects read it.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in indices) stream.Add(verts[i]);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;

        internal IReadOnlyList<UIVertex> Vertices => verts;
        internal IReadOnlyList<int> Indices => indices;
    }
}
