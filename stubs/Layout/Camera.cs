// Stand-in for Unity's Camera: Camera.main and screen/world mapping for a camera at its transform position looking along +Z.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        float? fixedAspect;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        /// <summary>Width over height of the screen, unless set.</summary>
        public float aspect
        {
            get => fixedAspect ?? (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f);
            set => fixedAspect = value;
        }

        public void ResetAspect() => fixedAspect = null;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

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

        public static Camera[] allCameras => new List<Camera>(Live()).ToArray();
        public static int allCamerasCount => allCameras.Length;

        static IEnumerable<Camera> Live()
        {
            foreach (GameObject go in Host.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is Camera cam && cam.IsAlive && cam.enabled) yield return cam;
            }
        }

        /// <summary>Half the view's width and height at a distance in front of the camera.</summary>
        Vector2 HalfExtent(float distance)
        {
            float h = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        /// <summary>Screen pixels (origin bottom-left; z = distance from the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float w = Mathf.Max(1, pixelWidth), h = Mathf.Max(1, pixelHeight);
            return ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, position.z));
        }

        /// <summary>A world point to screen pixels; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfExtent(position.z);
            return new Vector3(p.x + (position.x * 2f - 1f) * half.x, p.y + (position.y * 2f - 1f) * half.y, p.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float d = position.z - p.z;
            Vector2 half = HalfExtent(d);
            float vx = half.x == 0f ? 0.5f : ((position.x - p.x) / half.x + 1f) * 0.5f;
            float vy = half.y == 0f ? 0.5f : ((position.y - p.y) / half.y + 1f) * 0.5f;
            return new Vector3(vx, vy, d);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Mathf.Max(1, pixelWidth), position.y / Mathf.Max(1, pixelHeight), position.z);

        public Vector3 ViewportToScreenPoint(Vector3 position) =>
            new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
    }
}
