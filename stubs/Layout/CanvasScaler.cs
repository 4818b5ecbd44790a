// Stand-in for Unity's CanvasScaler: gives its root Canvas a scaleFactor from the screen size (computed whenever it is read).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get => match; set => match = Mathf.Clamp01(value); }
        /// <summary>The scale for ConstantPixelSize.</summary>
        public float scaleFactor { get => constantScale; set => constantScale = Mathf.Max(0.01f, value); }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        float match, constantScale = 1f;

        /// <summary>The canvas scale for the current screen.</summary>
        internal float ComputeScaleFactor()
        {
            float w = Screen.width, h = Screen.height;
            switch (uiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                {
                    Vector2 r = referenceResolution;
                    if (w <= 0f || h <= 0f || r.x <= 0f || r.y <= 0f) return 1f;
                    float sx = w / r.x, sy = h / r.y;
                    switch (screenMatchMode)
                    {
                        case ScreenMatchMode.Expand: return Mathf.Min(sx, sy);
                        case ScreenMatchMode.Shrink: return Mathf.Max(sx, sy);
                        default:
                            float log = Mathf.Lerp(Log2(sx), Log2(sy), match);
                            return (float)System.Math.Pow(2.0, log);
                    }
                }
                case ScaleMode.ConstantPhysicalSize:
                {
                    float dpi = Screen.dpi > 0f ? Screen.dpi : fallbackScreenDPI;
                    float target = physicalUnit switch
                    {
                        Unit.Centimeters => 2.54f, Unit.Millimeters => 25.4f, Unit.Inches => 1f, Unit.Picas => 6f, _ => 72f,
                    };
                    return dpi / target;
                }
                default:
                    return constantScale;
            }
        }

        static float Log2(float v) => (float)System.Math.Log(v, 2.0);
    }
}
