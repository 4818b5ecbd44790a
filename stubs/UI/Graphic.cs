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
        // Graphics that have been enabled; the active ones are rebuilt before each render when dirty.
        static readonly List<Graphic> live = new List<Graphic>();

        static Graphic()
        {
            Host.BeforeRender += RebuildAll;
            Host.OnReset += () => live.Clear();
        }

        Color m_Color = Color.white;
        bool verticesDirty = true;
        Rect builtRect;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        internal static IEnumerable<Transform> DepthFirst(Transform root)
        {
            yield return root;
            foreach (Transform child in root.children.ToList())
                foreach (Transform t in DepthFirst(child)) yield return t;
        }

        public virtual void SetVerticesDirty() => verticesDirty = true;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!live.Contains(this)) live.Add(this);
            SetVerticesDirty();
        }

        /// <summary>Fills the mesh; nothing is drawn here, so only the game's own graphics fill it.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { }

        /// <summary>Rebuilds the mesh now if its vertices were marked dirty or its rect changed.</summary>
        void Rebuild()
        {
            Rect r = rectTransform != null ? rectTransform.rect : default;
            if (!verticesDirty && r == builtRect) return;
            verticesDirty = false;
            builtRect = r;
            OnPopulateMesh(new VertexHelper());
        }

        static void RebuildAll()
        {
            live.RemoveAll(g => !g.IsAlive);
            foreach (Graphic g in live.ToList())
                if (g.IsAlive && g.IsActive()) g.Rebuild();
        }
    }

    /// <summary>A Graphic that masks (Mask, RectMask2D) can clip.</summary>
    public abstract class MaskableGraphic : Graphic { }
}
