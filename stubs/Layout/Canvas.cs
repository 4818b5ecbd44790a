// Stand-in for Unity's Canvas: a root canvas spans the screen (screen size / scaleFactor, world units = screen pixels).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>Raised before canvases render, after the layout pass (each frame and on ForceUpdateCanvases).</summary>
        public static event WillRenderCanvases willRenderCanvases;

        static Canvas() { CanvasUpdate.EnsureHooked(); }

        float ownScaleFactor = 1f;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }

        /// <summary>No enabled Canvas above this one.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.gameObject.GetComponent<Canvas>();
                    if (c != null && c.enabled) return false;
                }
                return true;
            }
        }

        /// <summary>The topmost enabled Canvas above (or this one).</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.gameObject.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        /// <summary>A root canvas takes it from its CanvasScaler (computed now), else from what was set; nested ones share the root's.</summary>
        public float scaleFactor
        {
            get
            {
                if (!isRootCanvas) return rootCanvas.scaleFactor;
                var scaler = gameObject.GetComponent<CanvasScaler>();
                if (scaler != null && scaler.enabled && renderMode != RenderMode.WorldSpace) return scaler.ComputeScaleFactor();
                return ownScaleFactor;
            }
            set => ownScaleFactor = Mathf.Max(0.0001f, value);
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public Vector2 renderingDisplaySize => new Vector2(Screen.width, Screen.height);

        /// <summary>The camera through which this canvas maps to the screen (null for overlay).</summary>
        internal Camera EventCamera => renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;

        /// <summary>Root canvas frame: its size in canvas units, its world centre and world scale.</summary>
        internal void ScreenFrame(out Vector2 canvasSize, out Vector3 worldCentre, out float worldScale)
        {
            float w = Mathf.Max(1, Screen.width), h = Mathf.Max(1, Screen.height), s = scaleFactor;
            if (s <= 0f) s = 1f;
            canvasSize = new Vector2(w / s, h / s);
            Camera cam = worldCamera;
            if (renderMode == RenderMode.ScreenSpaceCamera && cam != null)
            {
                Vector3 cp = cam.transform.position;
                float unitsPerPixel = cam.orthographic
                    ? 2f * cam.orthographicSize / h
                    : 2f * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
                worldCentre = new Vector3(cp.x, cp.y, cp.z + planeDistance);
                worldScale = s * unitsPerPixel;
                return;
            }
            worldCentre = new Vector3(w * 0.5f, h * 0.5f, 0f);
            worldScale = s;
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
