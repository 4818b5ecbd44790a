/*
 * Wraps all UI on this Canvas in a full-screen GameContainer and keeps that container inset by the
 * screen safe area plus a fixed strip at the bottom. Awake builds the container and applies the
 * layout once. Update reapplies it whenever the safe area or the canvas scale differs from the
 * cached values that ApplyLayout records.
 */
using UnityEngine;

namespace LordaTix.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GameContainerBuilder : MonoBehaviour
    {
        private const float AdBannerHeight = 200f;

        private RectTransform containerRect;
        private Canvas canvas;
        private Rect lastSafeArea;
        private float lastScaleFactor;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            CreateContainer();
            Canvas.ForceUpdateCanvases();
            ApplyLayout();
        }

        private void Update()
        {
            // Safe area and canvas scale can change at runtime, for example on rotation, so the
            // layout is rebuilt whenever either differs from the last one applied.
            if (Screen.safeArea != lastSafeArea || canvas.scaleFactor != lastScaleFactor)
                ApplyLayout();
        }

        private void CreateContainer()
        {
            var go = new GameObject("GameContainer", typeof(RectTransform));
            containerRect = go.GetComponent<RectTransform>();
            containerRect.SetParent(transform, false);
            containerRect.anchorMin = Vector2.zero;
            containerRect.anchorMax = Vector2.one;

            int childCount = transform.childCount;
            var children = new Transform[childCount];
            for (int i = 0; i < childCount; i++)
                children[i] = transform.GetChild(i);

            foreach (var child in children)
            {
                if (child == containerRect.transform) continue;
                child.SetParent(containerRect, false);
            }

            // Every SafeAreaPanel beneath the container, inactive ones included, is switched off,
            // so the insets set in ApplyLayout are the ones the container uses.
            foreach (var panel in containerRect.GetComponentsInChildren<SafeAreaPanel>(true))
                panel.enabled = false;
        }

        private void ApplyLayout()
        {
            if (containerRect == null) return;

            Rect safeArea = Screen.safeArea;
            lastSafeArea = safeArea;
            lastScaleFactor = canvas.scaleFactor;

            float scale = canvas.scaleFactor;
            // A zero or negative scale factor is treated as 1 to avoid dividing by it.
            if (scale <= 0f) scale = 1f;

            // Pixel insets become canvas units by dividing by the scale. The banner height is
            // added afterwards, so it is already in canvas units. Example: a 1080x2400 screen with
            // a safe area from y 100 to 2300 and a scale of 2 gives a top inset of 50 and a bottom
            // inset of 250.
            float left = safeArea.xMin / scale;
            float right = (Screen.width - safeArea.xMax) / scale;
            float top = (Screen.height - safeArea.yMax) / scale;
            float bottom = safeArea.yMin / scale + AdBannerHeight;

            // offsetMin.y is the bottom edge, so the bottom inset pushes the container up from
            // the bottom of the screen.
            containerRect.offsetMin = new Vector2(left, bottom);
            containerRect.offsetMax = new Vector2(-right, -top);
        }
    }
}
