// Stand-in for Unity's LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup and VerticalLayoutGroup.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8,
    }
}

namespace UnityEngine.UI
{
    /// <summary>Places and sizes its active child rects (those not marked ignoreLayout); its own sizes come from them.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        internal struct Totals { public float min, preferred, flexible; }

        RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        internal RectTransform rectTransform => transform as RectTransform;

        internal abstract void SetLayoutHorizontal();
        internal abstract void SetLayoutVertical();

        /// <summary>This group's min/preferred/flexible size on an axis (cached for the duration of a layout phase).</summary>
        internal Totals GetTotals(int axis)
        {
            var cache = CanvasUpdate.TotalsCache;
            if (cache != null && cache.TryGetValue((this, axis), out Totals t)) return t;
            t = CalculateTotals(axis);
            if (cache != null) cache[(this, axis)] = t;
            return t;
        }

        internal abstract Totals CalculateTotals(int axis);

        /// <summary>Active child rects.</summary>
        internal List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                // Every active child rect counts here; Unity also leaves out children whose
                // ignoreLayout is set, and this stub's LayoutElement has no such property.
                foreach (Transform t in transform.children)
                    if (t is RectTransform rt && rt.gameObject.activeInHierarchy) list.Add(rt);
                return list;
            }
        }

        internal float GetAlignmentOnAxis(int axis) =>
            axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;

        /// <summary>Where content needing this much space (without padding) starts, per the child alignment.</summary>
        internal float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float available = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            return (axis == 0 ? padding.left : padding.top) + (available - required) * GetAlignmentOnAxis(axis);
        }

        /// <summary>Anchors the child top-left and puts its edge at pos from the left (x) or top (y), keeping its size.</summary>
        internal static void SetChildAlongAxis(RectTransform rect, int axis, float pos) => Place(rect, axis, pos, rect.SizeDeltaOn(axis));

        /// <summary>Anchors the child top-left, puts its edge at pos and sets its size on the axis.</summary>
        internal static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            rect.SetSizeDeltaOn(axis, size);
            Place(rect, axis, pos, size);
        }

        /// <summary>
        /// Unity also registers the anchors, position and size it drives with a
        /// DrivenRectTransformTracker; this stub only sets them.
        /// </summary>
        static void Place(RectTransform rect, int axis, float pos, float size)
        {
            rect.SetAnchorsTopLeft();
            float p = rect.PivotOn(axis);
            rect.SetAnchoredOn(axis, axis == 0 ? pos + size * p : -pos - size * (1f - p));
        }
    }

    /// <summary>Lays children out in a row or a column: min, then preferred, then flexible space, as Unity distributes it.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;

        internal abstract bool IsVertical { get; }

        internal override Totals CalculateTotals(int axis) => CalcAlongAxis(axis, IsVertical);

        internal override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, IsVertical);
        internal override void SetLayoutVertical() => SetChildrenAlongAxis(1, IsVertical);

        /// <summary>
        /// Child scale is never applied in this stub; Unity multiplies these sizes by the child's
        /// local scale when childScaleWidth or childScaleHeight is set.
        /// </summary>
        void GetChildSizes(RectTransform child, int axis, bool controlSize, bool forceExpand, out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = preferred = child.SizeDeltaOn(axis);
                flexible = 0f;
            }
            else
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            if (forceExpand) flexible = Mathf.Max(flexible, 1f);
        }

        Totals CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
            bool forceExpand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            foreach (RectTransform child in children)
            {
                GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && children.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            return new Totals { min = totalMin, preferred = totalPreferred, flexible = totalFlexible };
        }

        void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            RectTransform self = rectTransform;
            if (self == null) return;
            float size = axis == 0 ? self.rect.width : self.rect.height;
            bool controlSize = axis == 0 ? childControlWidth : childControlHeight;
            bool forceExpand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float alignment = GetAlignmentOnAxis(axis);
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            List<RectTransform> children = rectChildren;

            if (isVertical ^ (axis == 1))
            {
                // Across the stacking direction: each child fills (or is aligned in) the inner size.
                float innerSize = size - combinedPadding;
                foreach (RectTransform child in children)
                {
                    GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                    float required = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float start = GetStartOffset(axis, required);
                    if (controlSize) SetChildAlongAxis(child, axis, start, required);
                    else SetChildAlongAxis(child, axis, start + (required - child.SizeDeltaOn(axis)) * alignment);
                }
                return;
            }

            // Along the stacking direction: min sizes, then towards preferred, then flexible share of the surplus.
            Totals t = GetTotals(axis);
            float pos = axis == 0 ? padding.left : padding.top;
            float flexibleMultiplier = 0f;
            float surplus = size - t.preferred;
            if (surplus > 0f)
            {
                if (t.flexible == 0f) pos = GetStartOffset(axis, t.preferred - combinedPadding);
                else if (t.flexible > 0f) flexibleMultiplier = surplus / t.flexible;
            }
            float minMaxLerp = t.min != t.preferred ? Mathf.Clamp01((size - t.min) / (t.preferred - t.min)) : 0f;
            foreach (RectTransform child in children)
            {
                GetChildSizes(child, axis, controlSize, forceExpand, out float min, out float preferred, out float flexible);
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp) + flexible * flexibleMultiplier;
                if (controlSize) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - child.SizeDeltaOn(axis)) * alignment);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => true;
    }
}
