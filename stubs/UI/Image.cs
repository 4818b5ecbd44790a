// Stand-in for Unity's Image: a sprite (or plain colour) over its rect; its sprite gives layout its preferred size.
namespace UnityEngine.UI
{
    /// <summary>The draw settings are kept; no mesh is drawn here, so type, fill and preserveAspect change nothing shown.</summary>
    public class Image : MaskableGraphic, ILayoutSized
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }

        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        /// <summary>Clamped to 0..1, as Unity does.</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }

        /// <summary>Layout size: the sprite's size in UI units, or for sliced/tiled images the sum of its borders.</summary>
        float ILayoutSized.preferredWidth =>
            sprite == null ? 0f : (type == Type.Sliced || type == Type.Tiled) ? (sprite.border.x + sprite.border.z) * PixelScale : sprite.rect.width * PixelScale;
        float ILayoutSized.preferredHeight =>
            sprite == null ? 0f : (type == Type.Sliced || type == Type.Tiled) ? (sprite.border.y + sprite.border.w) * PixelScale : sprite.rect.height * PixelScale;

        /// <summary>UI units per sprite pixel: the canvas's reference pixels per unit (100) over the sprite's pixels per unit.</summary>
        float PixelScale => sprite != null && sprite.pixelsPerUnit > 0f ? 100f / sprite.pixelsPerUnit : 1f;
    }
}
