// Stand-in for Unity's immediate-mode GUI: GUI.DrawTexture records each draw of the frame for the screen print; Event.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0 }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7 }

    /// <summary>The event OnGUI is handling. The host runs one OnGUI pass a frame, a Repaint.</summary>
    public sealed class Event
    {
        internal Event(EventType type) { this.type = type; }

        public static Event current { get; internal set; }

        public EventType type { get; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;

        /// <summary>Marks the event as handled; a Repaint (the only event here) stays a Repaint, as in Unity.</summary>
        public void Use() { }
    }

    public static class GUI
    {
        /// <summary>One DrawTexture call: the rect in GUI space (origin top-left, y down) and the tint's alpha.</summary>
        internal struct Draw
        {
            internal Texture texture;
            internal Rect rect;
            internal float alpha;
            internal int depth;
        }

        internal static readonly List<Draw> draws = new List<Draw>();

        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }

        /// <summary>Records the draw (the image stretched over the rect) once OnGUI passes have begun.</summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            if (image == null) { Debug.LogError("GUI.DrawTexture: texture is null"); return; }
            if (Event.current == null) return;
            draws.Add(new Draw { texture = image, rect = position, alpha = color.a, depth = depth });
        }

        /// <summary>Start of a frame's OnGUI pass: last frame's draws are gone and the event is a Repaint.</summary>
        internal static void BeginPass()
        {
            draws.Clear();
            Event.current = new Event(EventType.Repaint);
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
