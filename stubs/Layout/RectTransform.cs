// Stand-in for Unity's RectTransform: a UI rectangle placed by anchors, pivot, sizeDelta and anchoredPosition in its parent's rect.
using UnityEngine.UI;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        static RectTransform() { CanvasUpdate.EnsureHooked(); }

        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100f, 100f), aPos;
        float z;

        internal override void TakeOver(Transform old)
        {
            Vector3 p = old.localPosition;
            base.TakeOver(old);
            aMin = aMax = piv = new Vector2(0.5f, 0.5f);
            size = new Vector2(100f, 100f);
            localPosition = p;
        }

        /// <summary>The enabled root canvas on this object, whose rect is driven by the screen.</summary>
        internal Canvas DrivingCanvas
        {
            get
            {
                var c = gameObject.GetComponent<Canvas>();
                return c != null && c.enabled && c.isRootCanvas ? c : null;
            }
        }

        /// <summary>For a root canvas, drives the values from the screen (world units = pixels): size, anchors 0, pivot 0.5, scale and position.</summary>
        void Sync()
        {
            Canvas c = DrivingCanvas;
            if (c == null) return;
            float w = Mathf.Max(1, Screen.width), h = Mathf.Max(1, Screen.height), worldScale = c.scaleFactor;
            if (worldScale <= 0f) worldScale = 1f;
            var canvasSize = new Vector2(w / worldScale, h / worldScale);
            var worldCentre = new Vector3(w * 0.5f, h * 0.5f, 0f);
            Transform p = parent;
            Vector3 ps = p != null ? p.lossyScale : Vector3.one;
            var want = new Vector3(Div(worldScale, ps.x), Div(worldScale, ps.y), Div(worldScale, ps.z));
            if (localScale != want) localScale = want;
            Vector3 local = p != null ? p.InverseTransformPoint(worldCentre) : worldCentre;
            aMin = aMax = Vector2.zero;
            piv = new Vector2(0.5f, 0.5f);
            size = canvasSize;
            aPos = (Vector2)local - AnchorReference();
            z = local.z;
        }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        // A root canvas's values are driven (setting them has no lasting effect).
        public Vector2 anchorMin { get { Sync(); return aMin; } set => aMin = value; }
        public Vector2 anchorMax { get { Sync(); return aMax; } set => aMax = value; }
        public Vector2 pivot { get { Sync(); return piv; } set => piv = value; }
        public Vector2 sizeDelta { get { Sync(); return size; } set => size = value; }

        /// <summary>The pivot's position relative to the anchor reference point (the anchors lerped by the pivot).</summary>
        public Vector2 anchoredPosition { get { Sync(); return aPos; } set => aPos = value; }

        /// <summary>The lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { Sync(); return aPos - Vector2.Scale(size, piv); }
            set
            {
                Vector2 d = value - offsetMin;
                size -= d;
                aPos += Vector2.Scale(d, Vector2.one - piv);
            }
        }

        /// <summary>The upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { Sync(); return aPos + Vector2.Scale(size, Vector2.one - piv); }
            set
            {
                Vector2 d = value - offsetMax;
                size += d;
                aPos += Vector2.Scale(d, piv);
            }
        }

        /// <summary>The rectangle in local space (relative to the pivot).</summary>
        public Rect rect
        {
            get
            {
                Sync();
                Vector2 s = Vector2.Scale(ParentSize, aMax - aMin) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        /// <summary>Derived from the parent's rect, the anchors and anchoredPosition; setting it moves anchoredPosition.</summary>
        public override Vector3 localPosition
        {
            get
            {
                Sync();
                Vector2 r = AnchorReference();
                return new Vector3(r.x + aPos.x, r.y + aPos.y, z);
            }
            set
            {
                if (DrivingCanvas != null) return;
                aPos = (Vector2)value - AnchorReference();
                z = value.z;
            }
        }

        /// <summary>The point in the parent's local space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect pr = p.rect;
            Vector2 t = aMin + Vector2.Scale(aMax - aMin, piv);
            return pr.position + Vector2.Scale(pr.size, t);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        /// <summary>Sets the size on one axis (0 = x, 1 = y) keeping the anchors (sizeDelta absorbs the difference).</summary>
        internal void SetSizeWithCurrentAnchors(int axis, float value)
        {
            Vector2 parentSize = ParentSize;
            if (axis == 0) size.x = value - parentSize.x * (aMax.x - aMin.x);
            else size.y = value - parentSize.y * (aMax.y - aMin.y);
        }

        // Per-axis helpers for the layout code.
        internal float SizeDeltaOn(int axis) => axis == 0 ? size.x : size.y;
        internal void SetAnchorsTopLeft() { aMin = aMax = new Vector2(0f, 1f); }
        internal void SetSizeDeltaOn(int axis, float v) { if (axis == 0) size.x = v; else size.y = v; }
        internal void SetAnchoredOn(int axis, float v) { if (axis == 0) aPos.x = v; else aPos.y = v; }
        internal float PivotOn(int axis) => axis == 0 ? piv.x : piv.y;
    }
}
