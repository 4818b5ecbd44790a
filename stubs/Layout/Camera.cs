// Stand-in for Unity's Camera: Camera.main and orthographic screen/world mapping for a camera at its transform position looking along +Z.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        /// <summary>Width over height of the screen.</summary>
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        /// <summary>The first enabled camera named "Main Camera" (or "MainCamera"), else the first enabled active camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Live())
                {
                    if (c.name == "Main Camera" || c.name == "MainCamera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        static IEnumerable<Camera> Live()
        {
            foreach (GameObject go in Host.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is Camera cam && cam.IsAlive && cam.enabled) yield return cam;
            }
        }

        // The view is orthographic: orthographicSize is half its height in world units (perspective is not modelled).
        Vector2 HalfExtent => new Vector2(orthographicSize * aspect, orthographicSize);

        /// <summary>Screen pixels (origin bottom-left; z = distance from the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfExtent;
            float w = Mathf.Max(1, Screen.width), h = Mathf.Max(1, Screen.height);
            return new Vector3(p.x + (position.x / w * 2f - 1f) * half.x, p.y + (position.y / h * 2f - 1f) * half.y, p.z + position.z);
        }

        /// <summary>A world point to screen pixels; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfExtent;
            float vx = half.x == 0f ? 0.5f : ((position.x - p.x) / half.x + 1f) * 0.5f;
            float vy = half.y == 0f ? 0.5f : ((position.y - p.y) / half.y + 1f) * 0.5f;
            return new Vector3(vx * Screen.width, vy * Screen.height, position.z - p.z);
        }
    }
}
