// Stand-in for Unity's LayoutElement, LayoutUtility, ContentSizeFitter and AspectRatioFitter: size inputs and self-sizing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Overrides the min/preferred/flexible sizes a layout group reads (values below 0 are unset).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    /// <summary>Reads an object's layout sizes from its LayoutElement, LayoutGroup and sized components (highest priority wins).</summary>
    public static class LayoutUtility
    {
        const int Min = 0, Preferred = 1, Flexible = 2;

        public static float GetMinSize(RectTransform rect, int axis) => Property(rect, axis, Min);
        public static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(Property(rect, axis, Min), Property(rect, axis, Preferred));
        public static float GetFlexibleSize(RectTransform rect, int axis) => Property(rect, axis, Flexible);
        public static float GetMinWidth(RectTransform rect) => GetMinSize(rect, 0);
        public static float GetPreferredWidth(RectTransform rect) => GetPreferredSize(rect, 0);
        public static float GetFlexibleWidth(RectTransform rect) => GetFlexibleSize(rect, 0);
        public static float GetMinHeight(RectTransform rect) => GetMinSize(rect, 1);
        public static float GetPreferredHeight(RectTransform rect) => GetPreferredSize(rect, 1);
        public static float GetFlexibleHeight(RectTransform rect) => GetFlexibleSize(rect, 1);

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
                    priority = e.layoutPriority;
                    v = kind == Min ? (axis == 0 ? e.minWidth : e.minHeight)
                        : kind == Preferred ? (axis == 0 ? e.preferredWidth : e.preferredHeight)
                        : (axis == 0 ? e.flexibleWidth : e.flexibleHeight);
                }
                else if (c is LayoutGroup g)
                {
                    priority = g.layoutPriority;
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

    /// <summary>Sets its own size on each fitted axis to the min or preferred size of its content.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);

        void Fit(int axis)
        {
            var rt = transform as RectTransform;
            FitMode mode = axis == 0 ? horizontalFit : verticalFit;
            if (rt == null || mode == FitMode.Unconstrained) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    /// <summary>Sizes its rect to an aspect ratio, from its own width or height or from the parent's rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        AspectMode mode = AspectMode.None;
        float ratio = 1f;

        public AspectMode aspectMode { get => mode; set { mode = value; SetDirty(); } }
        public float aspectRatio { get => ratio; set { ratio = Mathf.Clamp(value, 0.001f, 1000f); SetDirty(); } }

        protected override void OnEnable() { base.OnEnable(); SetDirty(); }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        protected void SetDirty() { if (IsActive()) UpdateRect(); }

        internal void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (rt == null) return;
            switch (mode)
            {
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * ratio);
                    break;
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / ratio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (!(rt.parent is RectTransform parent)) break;
                    Vector2 parentSize = parent.rect.size;
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    Vector2 delta = Vector2.zero;
                    // Envelope grows the axis that falls short; fit shrinks the one that overflows.
                    if ((parentSize.y * ratio < parentSize.x) ^ (mode == AspectMode.FitInParent))
                        delta.y = parentSize.x / ratio - parentSize.y;
                    else
                        delta.x = parentSize.y * ratio - parentSize.x;
                    rt.sizeDelta = delta;
                    break;
            }
        }
    }
}
