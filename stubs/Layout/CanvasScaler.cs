// Stand-in for Unity's CanvasScaler: gives its root Canvas a scaleFactor from the screen size (computed whenever it is read).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get => match; set => match = Mathf.Clamp01(value); }

        float match;

        /// <summary>The canvas scale for the current screen: 1 at constant pixel size, else width and height blended in log space by match.</summary>
        internal float ComputeScaleFactor()
        {
            float w = Screen.width, h = Screen.height;
            Vector2 r = referenceResolution;
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize || w <= 0f || h <= 0f || r.x <= 0f || r.y <= 0f) return 1f;
            float log = Mathf.Lerp(Log2(w / r.x), Log2(h / r.y), match);
            return (float)System.Math.Pow(2.0, log);
        }

        static float Log2(float v) => (float)System.Math.Log(v, 2.0);
    }
}
