// Stand-in for Unity's Image: a sprite (or plain colour) drawn simple, sliced or filled, with preserveAspect.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutSized
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set { if (ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_Sprite; set => sprite = value; }
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { if (m_FillCenter == value) return; m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { if (m_FillMethod == value) return; m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float fillAmount { get => m_FillAmount; set { float v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { if (m_FillClockwise == value) return; m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { if (m_FillOrigin == value) return; m_FillOrigin = value; SetVerticesDirty(); } }

        /// <summary>The rect actually drawn: the whole rect, or the sprite's aspect fitted inside it when preserveAspect is on.</summary>
        internal Rect DrawnRect()
        {
            Rect r = GetPixelAdjustedRect();
            if (!preserveAspect || sprite == null || (type != Type.Simple && type != Type.Filled)) return r;
            Rect s = sprite.rect;
            if (s.width <= 0f || s.height <= 0f || r.width <= 0f || r.height <= 0f) return r;
            float spriteRatio = s.width / s.height, rectRatio = r.width / r.height;
            Vector2 pivot = rectTransform.pivot;
            if (spriteRatio > rectRatio)
            {
                float h = r.width / spriteRatio;
                return new Rect(r.x, r.y + (r.height - h) * pivot.y, r.width, h);
            }
            float w = r.height * spriteRatio;
            return new Rect(r.x + (r.width - w) * pivot.x, r.y, w, r.height);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = DrawnRect();
            Color32 c = color;
            if (type == Type.Filled && fillAmount < 1f) { Fill(vh, r, c); return; }
            if ((type == Type.Sliced || type == Type.Tiled) && HasBorder) { Sliced(vh, r, c); return; }
            Quad(vh, r.xMin, r.yMin, r.xMax, r.yMax, c);
        }

        bool HasBorder => sprite != null && (sprite.border.x + sprite.border.y + sprite.border.z + sprite.border.w) > 0f;

        /// <summary>Nine quads: the sprite's borders (in UI units) keep their size, shrunk evenly when the rect is smaller.</summary>
        void Sliced(VertexHelper vh, Rect r, Color32 c)
        {
            Vector4 sb = sprite.border; float k = PixelScale;
            var b = new Vector4(sb.x * k, sb.y * k, sb.z * k, sb.w * k);
            float sx = b.x + b.z > r.width && b.x + b.z > 0f ? r.width / (b.x + b.z) : 1f;
            float sy = b.y + b.w > r.height && b.y + b.w > 0f ? r.height / (b.y + b.w) : 1f;
            float[] xs = { r.xMin, r.xMin + b.x * sx, r.xMax - b.z * sx, r.xMax };
            float[] ys = { r.yMin, r.yMin + b.y * sy, r.yMax - b.w * sy, r.yMax };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    if (i == 1 && j == 1 && !fillCenter) continue;
                    if (xs[i + 1] - xs[i] <= 0f || ys[j + 1] - ys[j] <= 0f) continue;
                    Quad(vh, xs[i], ys[j], xs[i + 1], ys[j + 1], c);
                }
        }

        static void Quad(VertexHelper vh, float x0, float y0, float x1, float y1, Color32 c)
        {
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(x0, y0), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(x0, y1), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(x1, y1), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(x1, y0), c, new Vector4(1f, 0f));
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i + 2, i + 3, i);
        }

        /// <summary>The filled part: a shortened quad for linear fills, a fan of the swept sector for radial ones.</summary>
        void Fill(VertexHelper vh, Rect r, Color32 c)
        {
            float a = fillAmount;
            if (a <= 0f) return;
            switch (fillMethod)
            {
                case FillMethod.Horizontal:
                    if (fillOrigin == (int)OriginHorizontal.Left) Quad(vh, r.xMin, r.yMin, r.xMin + r.width * a, r.yMax, c);
                    else Quad(vh, r.xMax - r.width * a, r.yMin, r.xMax, r.yMax, c);
                    return;
                case FillMethod.Vertical:
                    if (fillOrigin == (int)OriginVertical.Bottom) Quad(vh, r.xMin, r.yMin, r.xMax, r.yMin + r.height * a, c);
                    else Quad(vh, r.xMin, r.yMax - r.height * a, r.xMax, r.yMax, c);
                    return;
            }
            // Radial: centre, start angle and sweep depend on the method and origin.
            Vector2 centre; float start, sweep;
            switch (fillMethod)
            {
                case FillMethod.Radial90:
                    Vector2[] corners = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
                    centre = corners[Mathf.Clamp(fillOrigin, 0, 3)];
                    start = new[] { 90f, 0f, 270f, 180f }[Mathf.Clamp(fillOrigin, 0, 3)];
                    sweep = 90f;
                    if (!fillClockwise) start -= 90f;
                    break;
                case FillMethod.Radial180:
                    int o = Mathf.Clamp(fillOrigin, 0, 3);
                    centre = new[] { new Vector2(r.center.x, r.yMin), new Vector2(r.xMin, r.center.y), new Vector2(r.center.x, r.yMax), new Vector2(r.xMax, r.center.y) }[o];
                    start = new[] { 180f, 90f, 0f, 270f }[o];
                    sweep = 180f;
                    break;
                default:
                    centre = r.center;
                    start = new[] { 270f, 0f, 90f, 180f }[Mathf.Clamp(fillOrigin, 0, 3)];
                    sweep = 360f;
                    break;
            }
            float dir = fillClockwise ? -1f : 1f;
            if (!fillClockwise && fillMethod == FillMethod.Radial180) start += 180f;
            int segments = Mathf.Max(2, Mathf.CeilToInt(32 * a * sweep / 360f));
            float radius = Mathf.Sqrt(r.width * r.width + r.height * r.height);
            int first = vh.currentVertCount;
            vh.AddVert(new Vector3(centre.x, centre.y), c, new Vector4(.5f, .5f));
            for (int s = 0; s <= segments; s++)
            {
                float ang = (start + dir * sweep * a * s / segments) * Mathf.Deg2Rad;
                Vector2 p = centre + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius;
                p = new Vector2(Mathf.Clamp(p.x, r.xMin, r.xMax), Mathf.Clamp(p.y, r.yMin, r.yMax));
                vh.AddVert(new Vector3(p.x, p.y), c, new Vector4(.5f, .5f));
            }
            for (int s = 0; s < segments; s++) vh.AddTriangle(first, first + s + 1, first + s + 2);
        }

        /// <summary>Layout size: the sprite's size in UI units, or for sliced/tiled images the sum of its borders.</summary>
        public virtual float preferredWidth =>
            sprite == null ? 0f : (type == Type.Sliced || type == Type.Tiled) ? (sprite.border.x + sprite.border.z) * PixelScale : sprite.rect.width * PixelScale;
        public virtual float preferredHeight =>
            sprite == null ? 0f : (type == Type.Sliced || type == Type.Tiled) ? (sprite.border.y + sprite.border.w) * PixelScale : sprite.rect.height * PixelScale;

        /// <summary>UI units per sprite pixel: the canvas's reference pixels per unit over the sprite's pixels per unit.</summary>
        public float pixelsPerUnit
        {
            get
            {
                float reference = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return sprite != null && reference > 0f ? sprite.pixelsPerUnit / reference : 1f;
            }
        }

        float PixelScale => pixelsPerUnit > 0f ? 1f / pixelsPerUnit : 1f;
    }
}
