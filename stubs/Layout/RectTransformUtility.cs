// Stand-in for Unity's RectTransformUtility: screen <-> UI mapping (no camera = overlay: world units are screen pixels) and bounds.
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        RectTransformUtility() { }

        /// <summary>A world point to screen pixels: directly for an overlay (null camera), else through the camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>The point on the rect's plane under a screen point, in world space.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            float planeZ = rect.position.z;
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, planeZ); return true; }
            float distance = planeZ - cam.transform.position.z;
            if (!cam.orthographic && distance <= 0f) return false;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
            return true;
        }

        /// <summary>A screen point in the rect's local space (relative to its pivot).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        /// <summary>The box around child and its active RectTransform descendants, in root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            if (root == null || child == null) return new Bounds(Vector3.zero, Vector3.zero);
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var corners = new Vector3[4];
            foreach (RectTransform r in rects)
            {
                r.GetWorldCorners(corners);
                foreach (Vector3 c in corners)
                {
                    Vector3 l = root.InverseTransformPoint(c);
                    min = Vector3.Min(min, l);
                    max = Vector3.Max(max, l);
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
