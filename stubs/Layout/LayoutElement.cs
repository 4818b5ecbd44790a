// Stand-in for Unity's LayoutElement, LayoutUtility, ContentSizeFitter and AspectRatioFitter: size inputs and self-sizing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Overrides the min/preferred/flexible sizes a layout group reads (values below 0 are unset; layout priority 1).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        /// <summary>
        /// Only flexibleWidth exists in this stub, and Property treats a LayoutElement's flexible
        /// height as unset; Unity's LayoutElement also has flexibleHeight.
        /// </summary>
        public float flexibleWidth { get; set; } = -1f;
    }

    /// <summary>Reads an object's layout sizes from its LayoutElement, LayoutGroup and sized components (highest priority wins).</summary>
    internal static class LayoutUtility
    {
        const int Min = 0, Preferred = 1, Flexible = 2;

        internal static float GetMinSize(RectTransform rect, int axis) => Property(rect, axis, Min);
        internal static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(Property(rect, axis, Min), Property(rect, axis, Preferred));
        internal static float GetFlexibleSize(RectTransform rect, int axis) => Property(rect, axis, Flexible);

        static float Property(RectTransform rect, int axis, int kind)
        {
            if (rect == null) return 0f;
            float result = 0f;
            int best = int.MinValue;
            foreach (Component c in rect.gameObject.components)
            {
                if (!c.IsAlive || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                float v;
                int priority;
                if (c is LayoutElement e)
                {
                    // This stub fixes the priority at 1; Unity reads the LayoutElement's
                    // layoutPriority, which is settable and defaults to 1.
                    priority = 1;
                    v = kind == Min ? (axis == 0 ? e.minWidth : e.minHeight)
                        : kind == Preferred ? (axis == 0 ? e.preferredWidth : e.preferredHeight)
                        : (axis == 0 ? e.flexibleWidth : -1f);
                }
                else if (c is LayoutGroup g)
                {
                    priority = 0;
                    LayoutGroup.Totals t = g.GetTotals(axis);
                    v = kind == Min ? t.min : kind == Preferred ? t.preferred : t.flexible;
                }
                else if (c is ILayoutSized s)
                {
                    priority = 0;
                    v = kind == Min ? 0f : kind == Preferred ? (axis == 0 ? s.preferredWidth : s.preferredHeight) : -1f;
                }
                else continue;
                if (v < 0f) continue;
                if (priority > best) { best = priority; result = v; }
                else if (priority == best && v > result) result = v;
            }
            return result;
        }
    }

    /// <summary>Sets its own height to the preferred height of its content when verticalFit is PreferredSize.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, PreferredSize = 2 }

        /// <summary>
        /// Only vertical fitting is modelled here; Unity's ContentSizeFitter also has horizontalFit
        /// and a MinSize mode.
        /// </summary>
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        internal void SetLayoutVertical()
        {
            if (transform is RectTransform rt && verticalFit == FitMode.PreferredSize)
                rt.SetSizeWithCurrentAnchors(1, LayoutUtility.GetPreferredSize(rt, 1));
        }
    }

    /// <summary>EnvelopeParent sizes its rect to the aspect ratio so that it covers the parent's rect, centred.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        /// <summary>
        /// This stub leaves out Unity's WidthControlsHeight, HeightControlsWidth and FitInParent
        /// modes, so any mode other than EnvelopeParent does nothing here.
        /// </summary>
        public enum AspectMode { None = 0, EnvelopeParent = 4 }

        AspectMode mode = AspectMode.None;
        float ratio = 1f;

        public AspectMode aspectMode { get => mode; set { mode = value; SetDirty(); } }
        public float aspectRatio { get => ratio; set { ratio = Mathf.Clamp(value, 0.001f, 1000f); SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }

        void SetDirty() { if (IsActive()) UpdateRect(); }

        internal void UpdateRect()
        {
            if (mode != AspectMode.EnvelopeParent || !(transform is RectTransform rt) || !(rt.parent is RectTransform parent)) return;
            Vector2 parentSize = parent.rect.size;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
            // The axis that falls short of the ratio grows past the parent.
            Vector2 delta = Vector2.zero;
            if (parentSize.y * ratio < parentSize.x) delta.y = parentSize.x / ratio - parentSize.y;
            else delta.x = parentSize.y * ratio - parentSize.x;
            rt.sizeDelta = delta;
        }
    }
}
