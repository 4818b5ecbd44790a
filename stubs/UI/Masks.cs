// Stand-in for Unity's Mask and RectMask2D: clip their children to their rect (for raycasts; the screen print may read them).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Clips children to its own graphic's rect; the graphic itself is drawn only if showMaskGraphic.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set { if (m_ShowMaskGraphic == value) return; m_ShowMaskGraphic = value; if (graphic != null) graphic.SetVerticesDirty(); }
        }

        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();

        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        /// <summary>Children are hit only inside the mask's rect.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || GraphicRaycaster.ContainsScreenPoint(rectTransform, sp, eventCamera);

        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
    }

    /// <summary>Clips children to its rect (shrunk by padding), without needing a graphic.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] Vector4 m_Padding;
        [SerializeField] Vector2Int m_Softness;

        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public Vector2Int softness { get => m_Softness; set => m_Softness = value; }
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The clip rect in the canvas's space (padding: left, bottom, right, top).</summary>
        public Rect canvasRect
        {
            get
            {
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                Graphic owner = GetComponentInParent<Graphic>();
                Canvas c = owner != null ? owner.canvas : GetComponentInParent<Canvas>();
                Transform space = c != null ? c.transform : null;
                Vector3 a = space != null ? space.InverseTransformPoint(corners[0]) : corners[0];
                Vector3 b = space != null ? space.InverseTransformPoint(corners[2]) : corners[2];
                return Rect.MinMaxRect(Mathf.Min(a.x, b.x) + m_Padding.x, Mathf.Min(a.y, b.y) + m_Padding.y,
                    Mathf.Max(a.x, b.x) - m_Padding.z, Mathf.Max(a.y, b.y) - m_Padding.w);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) =>
            !isActiveAndEnabled || GraphicRaycaster.ContainsScreenPoint(rectTransform, sp, eventCamera, m_Padding);

        /// <summary>Whether a world-space rect (e.g. a child's corners) overlaps the clip rect at all.</summary>
        internal bool Overlaps(RectTransform child)
        {
            if (child == null || rectTransform == null) return true;
            var corners = new Vector3[4];
            child.GetWorldCorners(corners);
            Rect r = rectTransform.rect;
            r = Rect.MinMaxRect(r.xMin + m_Padding.x, r.yMin + m_Padding.y, r.xMax - m_Padding.z, r.yMax - m_Padding.w);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector3 w in corners)
            {
                Vector3 p = rectTransform.InverseTransformPoint(w);
                minX = Mathf.Min(minX, p.x); minY = Mathf.Min(minY, p.y); maxX = Mathf.Max(maxX, p.x); maxY = Mathf.Max(maxY, p.y);
            }
            return maxX > r.xMin && minX < r.xMax && maxY > r.yMin && minY < r.yMax;
        }
    }
}
