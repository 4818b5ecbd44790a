// Stand-in for Unity's Time, Screen, Input, Debug and Application: values the host sets and advances, output printed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        internal static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            unscaledTime += step;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get; internal set; } = 420f;
        internal static Rect? safeAreaOverride;
        public static Rect safeArea => safeAreaOverride ?? new Rect(0f, 0f, width, height);
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        static ScreenOrientation current = ScreenOrientation.Portrait;

        /// <summary>Turning to landscape on a portrait screen swaps its sides, as a device does.</summary>
        public static ScreenOrientation orientation
        {
            get => current;
            set
            {
                current = value;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if ((landscape && height > width) || (portrait && width > height))
                {
                    (width, height) = (height, width);
                    safeAreaOverride = null;
                }
            }
        }

        /// <summary>A fresh process's screen: full screen, free to rotate.</summary>
        internal static void Reset()
        {
            fullScreenMode = FullScreenMode.FullScreenWindow;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
            Set(1080, 1920, 420f);
        }

        internal static void Set(int w, int h, float screenDpi)
        {
            width = w; height = h; dpi = screenDpi;
            safeAreaOverride = null;
            current = w > h ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        PageUp = 280, PageDown = 281, RightShift = 303, LeftShift = 304,
        Mouse0 = 323,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    /// <summary>Input as the host feeds it: one mouse (the pointer) and a keyboard; each change lands at a frame's start.</summary>
    public static class Input
    {
        static bool held, down, up, pendingDown, pendingUp;
        static Vector3 position, pendingPosition;
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition => position;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>Nothing here feeds touches: there are none, and asking for one throws, as Unity does.</summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        internal static void MovePointer(Vector2 p) => pendingPosition = new Vector3(p.x, p.y, 0f);
        internal static void PressPointer(Vector2 p) { MovePointer(p); pendingDown = true; }
        internal static void ReleasePointer(Vector2 p) { MovePointer(p); pendingUp = true; }
        internal static void PressKeys(IEnumerable<KeyCode> keys) { foreach (KeyCode k in keys) pendingKeys.Add(k); }

        /// <summary>Applies what the host queued: keys are held for the one frame they are pressed in.</summary>
        internal static void BeginFrame()
        {
            position = pendingPosition;
            down = pendingDown; up = pendingUp;
            if (down) held = true;
            if (up) held = false;
            pendingDown = pendingUp = false;
            keysDown.Clear(); keysHeld.Clear();
            foreach (KeyCode k in pendingKeys) { keysDown.Add(k); keysHeld.Add(k); }
            pendingKeys.Clear();
        }

        internal static void Reset()
        {
            held = down = up = pendingDown = pendingUp = false;
            position = pendingPosition = Vector3.zero;
            keysHeld.Clear(); keysDown.Clear(); pendingKeys.Clear();
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Host.Log("", message);
        public static void LogWarning(object message) => Host.Log("Warning: ", message);
        public static void LogError(object message) => Host.Log("Error: ", message);
        public static void LogError(object message, Object context) => Host.Log("Error: ", message);
        internal static void LogException(Exception e) => Host.Log("Exception: ", e);
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isBatchMode => false;
        public static string identifier => "com.DefaultCompany.LordaTix";
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>No browser here: the request is printed.</summary>
        public static void OpenURL(string url) => Host.Print("OpenURL " + url);

        /// <summary>Quits at the end of the frame: OnApplicationQuit runs and the prefs are saved.</summary>
        public static void Quit() { Host.Print("Quit"); Host.QuitRequested = true; }
    }
}
