// Stand-in for Unity's on-screen hit testing, as a driver for the player and tests (not a Unity API): find a UI object by name and its screen centre.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// The first active object with this name under a live (active, enabled) canvas, preferring one that a tap at
        /// its centre would reach, then one with a Selectable, then one with a Graphic. Null if there is none.
        /// </summary>
        public static GameObject FindOnScreen(string name)
        {
            GameObject best = null;
            int bestScore = -1;
            foreach (GameObject go in Objects)
            {
                if (go.name != name || !go.activeInHierarchy || !(go.transform is RectTransform) || Canvas.Nearest(go.transform) == null) continue;
                int score = 0;
                if (go.GetComponent<Selectable>() != null) score += 2;
                if (go.GetComponent<Graphic>() != null) score += 1;
                GameObject hit = HitAt(ScreenCentre(go));
                if (hit != null && (hit == go || IsChildOfOrSelf(hit.transform, go.transform))) score += 4;
                if (score > bestScore) { best = go; bestScore = score; }
            }
            return best;
        }

        static bool IsChildOfOrSelf(Transform t, Transform ancestor)
        {
            for (; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }

        /// <summary>Centre of a UI object's rect in screen pixels (origin bottom-left; overlay canvases: world units are screen pixels).</summary>
        public static Vector2 ScreenCentre(GameObject go)
        {
            if (go == null || !(go.transform is RectTransform rt)) return Vector2.zero;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector3 centre = (corners[0] + corners[2]) * 0.5f;
            return new Vector2(centre.x, centre.y);
        }

        /// <summary>The topmost UI object at a screen point (what a tap there would reach first), or null.</summary>
        static GameObject HitAt(Vector2 screenPoint)
        {
            var results = new List<RaycastResult>();
            EventSystem.Raycast(screenPoint, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }
    }
}
