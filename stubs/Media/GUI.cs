// Stand-in for Unity's immediate-mode GUI: GUI.DrawTexture records each draw of the frame for the screen print; Event.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, Ignore = 11, Used = 12,
    }

    /// <summary>The event OnGUI is handling. The host runs one OnGUI pass a frame, a Repaint.</summary>
    public sealed class Event
    {
        public Event() { }
        public Event(EventType type) { this.type = type; }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public Vector2 mousePosition { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        /// <summary>Marks the event as handled, so later OnGUI code sees it as Used.</summary>
        public void Use() { if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used; }
    }

    public static class GUI
    {
        /// <summary>One DrawTexture call: the rect in GUI space (origin top-left, y down) and the tint's alpha.</summary>
        internal struct Draw
        {
            public Texture texture;
            public Rect rect;
            public float alpha;
            public int depth;
        }

        internal static readonly List<Draw> draws = new List<Draw>();

        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill, true, 0f);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => DrawTexture(position, image, scaleMode, true, 0f);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => DrawTexture(position, image, scaleMode, alphaBlend, 0f);

        /// <summary>Records the draw: ScaleToFit shrinks the rect to the image's aspect (imageAspect 0 = the texture's own).</summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
        {
            if (image == null) { Debug.LogError("GUI.DrawTexture: texture is null"); return; }
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            float aspect = imageAspect > 0f ? imageAspect : image.height > 0 ? (float)image.width / image.height : 1f;
            Rect r = position;
            if (scaleMode == ScaleMode.ScaleToFit && position.height > 0f)
            {
                float w = position.width, h = position.height;
                if (w / h > aspect) w = h * aspect; else h = w / aspect;
                r = new Rect(position.x + (position.width - w) / 2f, position.y + (position.height - h) / 2f, w, h);
            }
            draws.Add(new Draw { texture = image, rect = r, alpha = color.a, depth = depth });
        }

        /// <summary>Start of a frame's OnGUI pass: last frame's draws are gone and the event is a Repaint.</summary>
        internal static void BeginPass()
        {
            draws.Clear();
            Event.current = new Event(EventType.Repaint) { mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) };
        }

        internal static void Reset()
        {
            draws.Clear();
            color = Color.white;
            depth = 0;
            Event.current = null;
        }
    }

    /// <summary>Hooks the media parts into the host when the stand-in assembly loads.</summary>
    static class MediaHooks
    {
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Host.BeforeGui += GUI.BeginPass;
            Host.OnReset += () =>
            {
                GUI.Reset();
                RenderTexture.ResetAll();
                Resources.ClearCache();
                TMPro.TMP_Settings.ResetDefaults();
            };
        }
    }
}
