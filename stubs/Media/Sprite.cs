// Stand-in for Unity's Sprite, Renderer and SpriteRenderer: a texture region with a pivot, drawn in world space.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1 }

    /// <summary>A rectangle of a texture (pixels), a pivot and a pixels-per-unit scale that sizes it in world units.</summary>
    public sealed class Sprite : Object
    {
        Vector2 pivotNormalized;

        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>Left, bottom, right, top edges (pixels) that a Sliced image keeps unstretched.</summary>
        internal Vector4 border { get; private set; }

        /// <summary>Local bounds in world units, centred relative to the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 centre = new Vector2((0.5f - pivotNormalized.x) * size.x, (0.5f - pivotNormalized.y) * size.y);
                return new Bounds(new Vector3(centre.x, centre.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        /// <summary>extrude and meshType shape only the GPU mesh, which nothing here draws.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: the texture is null."); return null; }
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height || rect.width <= 0f || rect.height <= 0f)
            {
                Debug.LogError($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
                return null;
            }
            if (pixelsPerUnit <= 0f) { Debug.LogError("Sprite.Create: pixelsPerUnit must be positive."); return null; }
            return new Sprite
            {
                texture = texture, rect = rect, pivotNormalized = pivot, pixelsPerUnit = pixelsPerUnit, border = border,
            };
        }
    }

    /// <summary>Anything drawn in the world; its enabled flag hides it (a Component, not a Behaviour, as in Unity).</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite current;
        Vector2 drawSize;

        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

        /// <summary>Assigning a sprite resets the draw size to the sprite's size while the draw mode is Simple.</summary>
        public Sprite sprite
        {
            get => current;
            set
            {
                current = value;
                if (drawMode == SpriteDrawMode.Simple) drawSize = value != null ? (Vector2)value.bounds.size : Vector2.zero;
            }
        }

        /// <summary>The drawn size in local units: the sprite's own for Simple, the set size for Sliced.</summary>
        public Vector2 size
        {
            get => drawMode == SpriteDrawMode.Simple && current != null ? (Vector2)current.bounds.size : drawSize;
            set => drawSize = value;
        }

        /// <summary>World-space bounds (axis aligned, rotation ignored).</summary>
        internal Bounds bounds
        {
            get
            {
                if (current == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = current.bounds;
                Vector2 s = size;
                Vector3 centre = drawMode == SpriteDrawMode.Simple ? local.center : Vector3.zero;
                if (drawMode != SpriteDrawMode.Simple && local.size.x > 0f && local.size.y > 0f)
                    centre = new Vector3(local.center.x * s.x / local.size.x, local.center.y * s.y / local.size.y, 0f);
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.TransformPoint(centre), new Vector3(Mathf.Abs(s.x * scale.x), Mathf.Abs(s.y * scale.y), 0f));
            }
        }
    }
}
