// Stand-in for Unity's Graphic and MaskableGraphic: a coloured UI element whose mesh is rebuilt (OnPopulateMesh) when dirty.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        // Enabled graphics, in the order they were enabled; rebuilt before each render when dirty.
        static readonly List<Graphic> live = new List<Graphic>();

        static Graphic()
        {
            Host.BeforeRender += RebuildAll;
            Host.OnReset += () => live.Clear();
        }

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        RectTransform rt;
        CanvasRenderer cr;
        bool verticesDirty = true;
        Rect builtRect;

        /// <summary>Vertices and triangles of the last rebuilt mesh (what the screen print reports as drawn).</summary>
        internal int drawnVertexCount, drawnTriangleCount;
        /// <summary>How many times the mesh has been rebuilt.</summary>
        internal int rebuildCount;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public RectTransform rectTransform => rt != null ? rt : (rt = transform as RectTransform);

        public CanvasRenderer canvasRenderer => cr != null ? cr : (cr = GetComponent<CanvasRenderer>());

        /// <summary>The nearest active and enabled Canvas on this object or up the hierarchy.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        /// <summary>Drawing order among the enabled graphics of its root canvas (depth-first, later = on top); -1 if not drawn.</summary>
        public int depth
        {
            get
            {
                Canvas c = canvas;
                if (c == null || !isActiveAndEnabled) return -1;
                int i = 0;
                foreach (Transform t in DepthFirst(c.rootCanvas.transform))
                {
                    if (t == transform) return i;
                    Graphic g = t.GetComponent<Graphic>();
                    if (g != null && g.isActiveAndEnabled) i++;
                }
                return -1;
            }
        }

        internal static IEnumerable<Transform> DepthFirst(Transform root)
        {
            yield return root;
            foreach (Transform child in root.children.ToList())
                foreach (Transform t in DepthFirst(child)) yield return t;
        }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() => verticesDirty = true;
        public virtual void SetMaterialDirty() { }
        /// <summary>Layout is recomputed by the canvas before each render, so nothing to queue here.</summary>
        public virtual void SetLayoutDirty() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!live.Contains(this)) live.Add(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            live.Remove(this);
            SetAllDirty();
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            live.Remove(this);
            base.OnDestroy();
        }

        /// <summary>Fills the mesh: by default one quad covering the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Sets the CanvasRenderer's colour (the tint Selectables apply); fades are instant here.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (canvasRenderer == null) return;
            Color c = targetColor;
            if (!useAlpha) c.a = canvasRenderer.GetColor().a;
            canvasRenderer.SetColor(c);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) =>
            CrossFadeColor(useRGB ? targetColor : new Color(canvasRenderer.GetColor().r, canvasRenderer.GetColor().g, canvasRenderer.GetColor().b, targetColor.a), duration, ignoreTimeScale, useAlpha);

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { if (canvasRenderer != null) canvasRenderer.SetAlpha(alpha); }

        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;

        /// <summary>Whether a screen point falls on this graphic (the rect test is done by the raycaster).</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;

        /// <summary>Rebuilds the mesh now if its vertices were marked dirty or its rect changed size.</summary>
        public virtual void Rebuild()
        {
            if (!IsActive()) return;
            Rect r = GetPixelAdjustedRect();
            if (!verticesDirty && r == builtRect) return;
            verticesDirty = false;
            builtRect = r;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (Component c in gameObject.components.ToList())
                if (c is IMeshModifier m && c is Behaviour b && b.isActiveAndEnabled) m.ModifyMesh(vh);
            drawnVertexCount = vh.currentVertCount;
            drawnTriangleCount = vh.currentIndexCount / 3;
            rebuildCount++;
        }

        static void RebuildAll()
        {
            foreach (Graphic g in live.ToList())
                if (g.IsAlive && g.IsActive()) g.Rebuild();
        }
    }

    /// <summary>A Graphic that masks (Mask, RectMask2D) can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }
}
