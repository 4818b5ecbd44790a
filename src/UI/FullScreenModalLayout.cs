/*
 * Moves a modal object to the top of its Canvas, stretches it over the whole canvas, and wraps its
 * existing children in a stretched child that carries a SafeAreaPanel. Configure drives these
 * steps. FindSafeContent lets a repeated call reuse that wrapper instead of nesting a new one.
 * Stretch gives both the root and the wrapper full-parent anchors with zero offsets. Callers
 * should add further content to the returned wrapper rather than to the root.
 */
using UnityEngine;

namespace LordaTix.UI
{
    /// <summary>
    /// Converts a scene-authored modal card into a full-screen modal whose content
    /// can still prefer the circular display safe area.
    /// </summary>
    public static class FullScreenModalLayout
    {
        private const string SafeContentName = "ModalSafeAreaContent";

        public static RectTransform Configure(RectTransform modalRoot, RectTransform safeAreaReference)
        {
            // If either reference is missing, the hierarchy is left untouched and the root is
            // handed back, so callers still get a usable parent.
            if (modalRoot == null || safeAreaReference == null) return modalRoot;

            var canvas = safeAreaReference.GetComponentInParent<Canvas>();
            var canvasRect = canvas != null ? canvas.transform as RectTransform : null;
            if (canvasRect == null)
            {
                Debug.LogError("[UI] A full-screen modal requires a parent Canvas.", modalRoot);
                return modalRoot;
            }

            // Children are captured before the wrapper is added, so the later loop moves only the
            // original content and never moves the wrapper into itself.
            var originalChildren = new Transform[modalRoot.childCount];
            for (int i = 0; i < originalChildren.Length; i++)
                originalChildren[i] = modalRoot.GetChild(i);

            // The root goes under the canvas itself, not under the reference, and being the last
            // sibling draws it above the rest of that canvas.
            modalRoot.SetParent(canvasRect, false);
            Stretch(modalRoot);
            modalRoot.SetAsLastSibling();

            var safeContent = FindSafeContent(modalRoot);
            if (safeContent == null)
            {
                var go = new GameObject(
                    SafeContentName,
                    typeof(RectTransform));
                go.layer = modalRoot.gameObject.layer;
                safeContent = go.GetComponent<RectTransform>();
                safeContent.SetParent(modalRoot, false);
                Stretch(safeContent);
                go.AddComponent<SafeAreaPanel>();
            }

            for (int i = 0; i < originalChildren.Length; i++)
            {
                var child = originalChildren[i];
                // A reused wrapper is in the captured list and is skipped here.
                if (child != null && child != safeContent)
                    child.SetParent(safeContent, false);
            }

            return safeContent;
        }

        private static RectTransform FindSafeContent(RectTransform modalRoot)
        {
            for (int i = 0; i < modalRoot.childCount; i++)
            {
                var child = modalRoot.GetChild(i) as RectTransform;
                if (child != null && child.name == SafeContentName && child.GetComponent<SafeAreaPanel>() != null)
                    return child;
            }
            return null;
        }

        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
        }
    }
}
