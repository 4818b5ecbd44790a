/*
 * Fits this RectTransform to Screen.safeArea by turning the safe area's pixel rect into anchors as
 * fractions of the screen size, with zero offsets. Awake applies it once, and Update applies it
 * again whenever the safe area, width or height no longer matches the values cached by the last
 * apply.
 */
using UnityEngine;

namespace LordaTix.UI
{
    /// <summary>
    /// Resizes its RectTransform to Screen.safeArea (so content
    /// clips around the notch/home-bar).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class SafeAreaPanel : MonoBehaviour
    {
        private RectTransform rt;
        private Rect lastSafeArea = new Rect(0, 0, 0, 0);
        private int lastScreenWidth;
        private int lastScreenHeight;

        private void Awake()
        {
            rt = GetComponent<RectTransform>();
            ApplySafeArea();
        }

        /// <summary>
        /// Re-applies the rect when the safe area or screen size changes.
        /// </summary>
        private void Update()
        {
            if (Screen.safeArea != lastSafeArea ||
                Screen.width != lastScreenWidth ||
                Screen.height != lastScreenHeight)
            {
                ApplySafeArea();
            }
        }

        private void ApplySafeArea()
        {
            // With a zero screen size the division below is skipped and the caches stay stale, so
            // Update tries again next frame.
            if (Screen.width <= 0 || Screen.height <= 0)
            {
                return;
            }

            Rect safeArea = Screen.safeArea;
            lastSafeArea = safeArea;
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            // On a 2400-pixel-tall screen, a safe area at y 100 with height 2200 gives y anchors
            // of about 0.042 and 0.958.
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            // Zero offsets put the edges exactly on the anchors.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
