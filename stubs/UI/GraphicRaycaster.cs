// Stand-in for Unity's GraphicRaycaster: hits the enabled raycast-target Graphics of its (overlay) Canvas under a screen point.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Every active raycast-target graphic of this canvas whose rect holds the point and that no CanvasGroup
        /// (blocksRaycasts off) or Mask/RectMask2D above it vetoes; depth is its drawing index (depth-first: later children on top).
        /// </summary>
        internal override void Raycast(Vector2 sp, List<RaycastResult> resultAppendList)
        {
            Canvas c = GetComponent<Canvas>();
            if (c == null || !c.isActiveAndEnabled) return;
            int depth = 0, renderOrder = RenderOrder(c);
            foreach (Transform t in Graphic.DepthFirst(c.transform))
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Graphic g = t.GetComponent<Graphic>();
                if (g == null || !g.isActiveAndEnabled) continue;
                int d = depth++;
                if (Canvas.Nearest(g.transform) != c || !g.raycastTarget) continue;
                if (!Contains(g.rectTransform, sp) || !CanvasGroup.GroupsAllow(g.transform, x => x.blocksRaycasts) || Clipped(g.transform, sp)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, sortingOrder = c.sortingOrder, renderOrder = renderOrder, depth = d });
            }
        }

        /// <summary>Canvases draw in hierarchy order (depth-first over the roots): a later one is on top.</summary>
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

        /// <summary>An active Mask or RectMask2D on the object or above it that does not hold the point.</summary>
        static bool Clipped(Transform from, Vector2 sp)
        {
            for (Transform t = from; t != null; t = t.parent)
                foreach (Component comp in t.gameObject.components)
                    if ((comp is Mask || comp is RectMask2D) && comp.IsAlive && ((Behaviour)comp).isActiveAndEnabled && !Contains(t as RectTransform, sp))
                        return true;
            return false;
        }

        /// <summary>Whether a screen point lies inside a RectTransform's rect (overlay: world units are screen pixels).</summary>
        static bool Contains(RectTransform rt, Vector2 sp)
        {
            if (rt == null) return false;
            Vector3 local = rt.InverseTransformPoint(new Vector3(sp.x, sp.y, 0f));
            Rect r = rt.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}
