// Stand-in for Unity's GraphicRaycaster: hits the enabled raycast-target Graphics of its Canvas under a screen point.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>A component that can veto raycast hits on the graphics below it (Mask, RectMask2D).</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        Canvas canvasCache;

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }

        Canvas canvas => canvasCache != null ? canvasCache : (canvasCache = GetComponent<Canvas>());

        bool Overlay => canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay || canvas.worldCamera == null;

        /// <summary>Overlay canvases have no camera; others use the canvas's world camera.</summary>
        public override Camera eventCamera => Overlay ? null : canvas.worldCamera;

        /// <summary>Overlay canvases sort by sortingOrder (a nested canvas without overrideSorting takes its root's).</summary>
        public override int sortOrderPriority => Overlay && canvas != null ? SortingOrder(canvas) : int.MinValue;
        public override int renderOrderPriority => Overlay && canvas != null ? RenderOrder(canvas.rootCanvas) : int.MinValue;

        /// <summary>The raycaster of the root canvas (depths compare only within one root canvas).</summary>
        public override BaseRaycaster rootRaycaster
        {
            get
            {
                Canvas root = canvas != null ? canvas.rootCanvas : null;
                GraphicRaycaster r = root != null ? root.GetComponent<GraphicRaycaster>() : null;
                return r != null ? r : this;
            }
        }

        internal static int SortingOrder(Canvas c) => c.overrideSorting || c.isRootCanvas ? c.sortingOrder : c.rootCanvas.sortingOrder;

        /// <summary>Root canvases draw in hierarchy order (depth-first over the roots): a later one is on top.</summary>
        static int RenderOrder(Canvas c)
        {
            int i = 0;
            foreach (GameObject root in Host.Roots.ToList())
                foreach (Transform t in Graphic.DepthFirst(root.transform))
                {
                    if (t == c.transform) return i;
                    if (t.GetComponent<Canvas>() != null) i++;
                }
            return i;
        }

        /// <summary>
        /// Every enabled raycast-target graphic of this canvas whose rect holds the point and that no CanvasGroup or mask
        /// above it vetoes; depth is its drawing index in the root canvas (depth-first: later children are on top).
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            Camera cam = eventCamera;
            Vector2 sp = eventData.position;
            int depth = 0;
            var hits = new List<(Graphic g, int depth)>();
            foreach (Transform t in Graphic.DepthFirst(c.rootCanvas.transform))
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Graphic g = t.GetComponent<Graphic>();
                if (g == null || !g.isActiveAndEnabled) continue;
                int d = depth++;
                if (g.canvas != c || !g.raycastTarget || (g.canvasRenderer != null && g.canvasRenderer.cull)) continue;
                if (!ContainsScreenPoint(g.rectTransform, sp, cam)) continue;
                if (!g.Raycast(sp, cam) || !PassesFilters(g.transform, sp, cam)) continue;
                hits.Add((g, d));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            int order = SortingOrder(c);
            foreach (var (g, d) in hits)
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = 0f, index = resultAppendList.Count,
                    depth = d, sortingLayer = 0, sortingOrder = order, screenPosition = sp,
                    worldPosition = ScreenToWorld(sp, cam), worldNormal = new Vector3(0f, 0f, -1f),
                });
        }

        /// <summary>CanvasGroups with blocksRaycasts off (up to one that ignores parent groups) and mask rects veto the hit.</summary>
        static bool PassesFilters(Transform from, Vector2 sp, Camera cam)
        {
            if (!CanvasGroup.GroupBlocksRaycasts(from)) return false;
            for (Transform t = from; t != null; t = t.parent)
                foreach (Component comp in t.gameObject.components)
                    if (comp.IsAlive && comp is ICanvasRaycastFilter filter && !(comp is Graphic) && !(comp is Behaviour b && !b.isActiveAndEnabled)
                        && !filter.IsRaycastLocationValid(sp, cam)) return false;
            return true;
        }

        internal static Vector3 ScreenToWorld(Vector2 sp, Camera cam) =>
            cam == null ? new Vector3(sp.x, sp.y, 0f) : cam.ScreenToWorldPoint(new Vector3(sp.x, sp.y, 0f));

        /// <summary>Whether a screen point lies inside a RectTransform's rect (overlay: world units are screen pixels).</summary>
        internal static bool ContainsScreenPoint(RectTransform rt, Vector2 sp, Camera cam, Vector4 padding = default)
        {
            if (rt == null) return false;
            Vector3 local = rt.InverseTransformPoint(ScreenToWorld(sp, cam));
            Rect r = rt.rect;
            return local.x >= r.xMin + padding.x && local.x <= r.xMax - padding.z &&
                   local.y >= r.yMin + padding.y && local.y <= r.yMax - padding.w;
        }
    }
}
