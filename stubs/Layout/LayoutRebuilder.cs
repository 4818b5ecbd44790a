// Stand-in for Unity's LayoutRebuilder and the canvas update: before each render every canvas is laid out in full, top-down.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Lays out this rect and everything under it now.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            CanvasUpdate.Layout(layoutRoot);
        }
    }

    /// <summary>The per-frame canvas work: layout (horizontal pass, then vertical), then Canvas.willRenderCanvases.</summary>
    internal static class CanvasUpdate
    {
        static bool hooked, updating;
        static int layingOut;

        /// <summary>Group sizes computed during the current layout phase (null outside a pass).</summary>
        internal static Dictionary<(LayoutGroup, int), LayoutGroup.Totals> TotalsCache;

        /// <summary>Subscribes to the host's render step once (from RectTransform's and Canvas's static constructors).</summary>
        internal static void EnsureHooked()
        {
            if (hooked) return;
            hooked = true;
            Host.BeforeRender += UpdateAll;
            Host.OnReset += Canvas.ClearStatics;
        }

        /// <summary>Lays out every active hierarchy, then raises willRenderCanvases (not re-entered from a handler).</summary>
        internal static void UpdateAll()
        {
            if (updating) return;
            updating = true;
            try
            {
                foreach (GameObject root in Host.Roots.ToList())
                    if (root.activeInHierarchy) Layout(root.transform);
                Canvas.RaiseWillRender();
            }
            finally { updating = false; }
        }

        /// <summary>A full layout of a subtree: every controller's horizontal pass top-down, then every vertical pass.</summary>
        internal static void Layout(Transform root)
        {
            if (root == null || !root.gameObject.activeInHierarchy) return;
            bool outer = layingOut++ == 0;
            try
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    if (outer) TotalsCache = new Dictionary<(LayoutGroup, int), LayoutGroup.Totals>();
                    try { Pass(root, axis); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            finally
            {
                if (--layingOut == 0) TotalsCache = null;
            }
        }

        static void Pass(Transform t, int axis)
        {
            GameObject go = t.gameObject;
            if (!go.IsAlive || !go.activeInHierarchy) return;
            if (t is RectTransform rt)
            {
                List<Component> comps = go.components.ToList();
                if (comps.Any(c => c is Canvas)) { Rect _ = rt.rect; } // a root canvas follows the screen
                // Self-controllers first (they size this rect), then groups (they place the children).
                foreach (Component c in comps)
                {
                    if (!c.IsAlive || !(c is Behaviour b) || !b.isActiveAndEnabled) continue;
                    if (c is ContentSizeFitter f) { if (axis == 1) f.SetLayoutVertical(); }
                    else if (c is AspectRatioFitter a) a.UpdateRect();
                }
                foreach (Component c in comps)
                {
                    if (!c.IsAlive || !(c is LayoutGroup g) || !g.isActiveAndEnabled) continue;
                    if (axis == 0) g.SetLayoutHorizontal(); else g.SetLayoutVertical();
                }
            }
            foreach (Transform child in t.children.ToList()) Pass(child, axis);
        }
    }
}
