/*
 * Base class for scene pictures drawn as procedural UI meshes. A subclass passes its VertexHelper
 * to Begin and then calls the shape helpers, which append vertices to that helper. Coordinates are
 * fractions running 0–1 across the rect's width and height. Each vertex is clamped to the rect and
 * tinted by the graphic's color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.Voyage
{
    /// <summary>
    /// Lightweight vector rendering for the voyage scenes. Scene shapes are
    /// generated as simple meshes.
    /// </summary>
    public abstract class VoyageSceneGraphic : MaskableGraphic
    {
        /// <summary>
        /// Valid only during the mesh rebuild that called Begin; every helper writes to it.
        /// </summary>
        private VertexHelper mesh;
        private Rect bounds;
        /// <summary>
        /// Height divided by width, used to keep circles round in a non-square rect.
        /// </summary>
        protected float Aspect { get { return bounds.height / bounds.width; } }

        /// <summary>
        /// Clears the mesh and captures the rect. A false return means the rect has no area, and
        /// the caller should draw nothing.
        /// </summary>
        protected bool Begin(VertexHelper vh)
        {
            vh.Clear();
            bounds = rectTransform.rect;
            mesh = vh;
            return bounds.width > 0f && bounds.height > 0f;
        }

        protected void Box(float x, float y, float w, float h, Color tint)
        {
            Quad(x, y, x, y + h, x + w, y + h, x + w, y, tint);
        }

        /// <summary>
        /// The bottom color sits on the lower corners and the top color on the upper ones, so the
        /// two triangles blend vertically between them.
        /// </summary>
        protected void GradientBox(float x, float y, float w, float h, Color bottom, Color top)
        {
            var index = mesh.currentVertCount;
            Vertex(x, y, bottom);
            Vertex(x, y + h, top);
            Vertex(x + w, y + h, top);
            Vertex(x + w, y, bottom);
            mesh.AddTriangle(index, index + 1, index + 2);
            mesh.AddTriangle(index, index + 2, index + 3);
        }

        /// <summary>
        /// The radius is a fraction of the height; scaling the horizontal radius by Aspect makes
        /// the two radii equal on screen. In a 1000×500 rect, radius 0.1 gives 50 units each way.
        /// </summary>
        protected void Circle(float x, float y, float radius, Color tint)
        {
            Ellipse(x, y, radius * Aspect, radius, tint, 28);
        }

        /// <summary>
        /// A triangle fan around a center vertex with segments + 1 rim vertices, where the last rim
        /// vertex repeats the first to close the shape. 28 segments give 30 vertices and 28
        /// triangles.
        /// </summary>
        protected void Ellipse(float x, float y, float rx, float ry, Color tint, int segments)
        {
            var first = mesh.currentVertCount;
            Vertex(x, y, tint);
            for (var i = 0; i <= segments; i++)
            {
                var angle = -i * Mathf.PI * 2f / segments;
                Vertex(x + Mathf.Cos(angle) * rx, y + Mathf.Sin(angle) * ry, tint);
            }
            for (var i = 0; i < segments; i++) mesh.AddTriangle(first, first + i + 1, first + i + 2);
        }

        protected void Quad(float ax, float ay, float bx, float by, float cx, float cy,
                            float dx, float dy, Color tint)
        {
            Triangle(ax, ay, bx, by, cx, cy, tint);
            Triangle(ax, ay, cx, cy, dx, dy, tint);
        }

        protected void Triangle(float ax, float ay, float bx, float by, float cx, float cy,
                                Color tint)
        {
            var first = mesh.currentVertCount;
            Vertex(ax, ay, tint);
            Vertex(bx, by, tint);
            Vertex(cx, cy, tint);
            // The sign of the cross product shows which way the corners turn. Swapping the last
            // two indices gives every triangle the same winding, whatever order the corners arrive
            // in.
            if ((bx - ax) * (cy - ay) - (by - ay) * (cx - ax) <= 0f)
                mesh.AddTriangle(first, first + 1, first + 2);
            else
                mesh.AddTriangle(first, first + 2, first + 1);
        }

        protected void Line(float ax, float ay, float bx, float by, float width, Color tint)
        {
            var a = Position(ax, ay);
            var b = Position(bx, by);
            var delta = b - a;
            if (delta.sqrMagnitude < 0.00001f) return;
            // Width is a fraction of the rect height, split half to each side of the line: width
            // 0.02 in a 500-high rect gives a band 10 units wide.
            var normal = new Vector2(-delta.y, delta.x).normalized * width * bounds.height * 0.5f;
            var first = mesh.currentVertCount;
            Pixel(a - normal, tint);
            Pixel(a + normal, tint);
            Pixel(b + normal, tint);
            Pixel(b - normal, tint);
            mesh.AddTriangle(first, first + 1, first + 2);
            mesh.AddTriangle(first, first + 2, first + 3);
        }

        protected void Capsule(float ax, float ay, float bx, float by, float width, Color tint)
        {
            Line(ax, ay, bx, by, width, tint);
            Circle(ax, ay, width * 0.5f, tint);
            Circle(bx, by, width * 0.5f, tint);
        }

        private Vector2 Position(float x, float y)
        {
            return new Vector2(bounds.xMin + x * bounds.width, bounds.yMin + y * bounds.height);
        }

        private void Vertex(float x, float y, Color tint) { Pixel(Position(x, y), tint); }

        private void Pixel(Vector2 position, Color tint)
        {
            var vertex = UIVertex.simpleVert;
            // Clamping flattens any part of a shape that reaches past the rect onto its edge.
            vertex.position = new Vector2(Mathf.Clamp(position.x, bounds.xMin, bounds.xMax),
                                          Mathf.Clamp(position.y, bounds.yMin, bounds.yMax));
            vertex.color = tint * color;
            vertex.uv0 = new Vector2(0.5f, 0.5f);
            mesh.AddVert(vertex);
        }

        /// <summary>
        /// Unpacks a 0xRRGGBB integer: 0x336699 gives red 51/255 = 0.2, green 0.4 and blue 0.6.
        /// </summary>
        protected static Color C(int rgb, float alpha = 1f)
        {
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f,
                             (rgb & 255) / 255f, alpha);
        }
    }
}
