// Stand-in for Unity's ScrollRect: moves its content vertically inside the viewport by normalized position, kept in bounds when Clamped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only vertical movement by verticalNormalizedPosition (and direct content moves) is modelled: dragging, the
    /// wheel (scrollSensitivity) and inertia are not, so StopMovement has nothing to stop.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1f;

        RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;

        /// <summary>The view's and the content's vertical extent in the view's local space; content shorter than the view is grown to it about its pivot.</summary>
        void GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize)
        {
            Rect view = viewRect.rect;
            viewMin = view.yMin; viewSize = view.height;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float min = float.MaxValue, max = float.MinValue;
            foreach (Vector3 w in corners)
            {
                float y = viewRect.InverseTransformPoint(w).y;
                min = Mathf.Min(min, y); max = Mathf.Max(max, y);
            }
            contentMin = min; contentSize = max - min;
            float excess = viewSize - contentSize;
            if (excess > 0f) { contentMin -= excess * content.pivot.y; contentSize = viewSize; }
        }

        /// <summary>0 = content's bottom at the view's bottom, 1 = its top at the view's top.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                if (content == null || viewRect == null) return 0f;
                GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin > contentMin ? 1f : 0f;
                return (viewMin - contentMin) / (contentSize - viewSize);
            }
            set
            {
                if (content == null || viewRect == null) return;
                GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
                float move = viewMin - value * (contentSize - viewSize) - contentMin;
                if (Mathf.Abs(move) <= 0.01f) return;
                Vector2 pos = content.anchoredPosition;
                pos.y += move;
                content.anchoredPosition = pos;
            }
        }

        public virtual void StopMovement() { }

        /// <summary>After the frame's updates, Clamped content that has left the view's bounds is moved back.</summary>
        void LateUpdate()
        {
            if (content == null || viewRect == null || !vertical || movementType != MovementType.Clamped) return;
            GetBounds(out float viewMin, out float viewSize, out float contentMin, out float contentSize);
            float below = viewMin + viewSize - (contentMin + contentSize), above = viewMin - contentMin;
            float offset = below > 0.001f ? below : above < -0.001f ? above : 0f;
            if (offset == 0f) return;
            Vector2 pos = content.anchoredPosition;
            pos.y += offset;
            content.anchoredPosition = pos;
        }
    }
}
