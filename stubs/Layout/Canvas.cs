// Stand-in for Unity's Canvas: a root canvas spans the screen (screen size / scaleFactor, world units = screen pixels).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>Raised before canvases render, after the layout pass (each frame and on ForceUpdateCanvases).</summary>
        public static event WillRenderCanvases willRenderCanvases;

        static Canvas() { CanvasUpdate.EnsureHooked(); }

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        /// <summary>Only overlay canvases are modelled, and they have no camera.</summary>
        public Camera worldCamera => null;

        /// <summary>The nearest enabled Canvas on t or above it, or null.</summary>
        internal static Canvas Nearest(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        /// <summary>No enabled Canvas above this one.</summary>
        internal bool isRootCanvas => Nearest(transform.parent) == null;

        /// <summary>A root canvas takes it from its CanvasScaler (computed now), else 1; nested ones share the root's.</summary>
        public float scaleFactor
        {
            get
            {
                Canvas above = Nearest(transform.parent);
                if (above != null) return above.scaleFactor;
                var scaler = gameObject.GetComponent<CanvasScaler>();
                return scaler != null && scaler.enabled ? scaler.ComputeScaleFactor() : 1f;
            }
        }

        void OnEnable() { var _ = (transform as RectTransform)?.rect; } // sync the driven transform now

        /// <summary>Lays out every canvas now, then raises willRenderCanvases.</summary>
        public static void ForceUpdateCanvases() => CanvasUpdate.UpdateAll();

        internal static void RaiseWillRender()
        {
            WillRenderCanvases all = willRenderCanvases;
            if (all == null) return;
            foreach (WillRenderCanvases handler in all.GetInvocationList())
            {
                try { handler(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ClearStatics() => willRenderCanvases = null;

        /// <summary>Live, active root canvases in drawing order (sortingOrder, then hierarchy order).</summary>
        internal static List<Canvas> RootCanvases
        {
            get
            {
                var list = new List<Canvas>();
                foreach (GameObject go in Host.Roots.ToList()) Collect(go.transform, list);
                return list.Select((c, i) => (c, i)).OrderBy(p => p.c.sortingOrder).ThenBy(p => p.i).Select(p => p.c).ToList();
            }
        }

        static void Collect(Transform t, List<Canvas> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var c = t.gameObject.GetComponent<Canvas>();
            if (c != null && c.enabled) { list.Add(c); return; }
            foreach (Transform child in t.children) Collect(child, list);
        }
    }
}
