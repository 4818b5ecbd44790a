// Stand-in for Unity's RectTransformUtility: screen <-> UI mapping (no camera = overlay: world units are screen pixels) and bounds.
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        RectTransformUtility() { }

        /// <summary>A world point to screen pixels: directly for an overlay (null camera), else through the camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>A screen point on the rect's plane, in the rect's local space (relative to its pivot).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            world.z = rect.position.z;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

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
                    min = new Vector3(Mathf.Min(min.x, l.x), Mathf.Min(min.y, l.y), Mathf.Min(min.z, l.z));
                    max = new Vector3(Mathf.Max(max.x, l.x), Mathf.Max(max.y, l.y), Mathf.Max(max.z, l.z));
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
