// Stand-in for Unity's player loop: the host that the player and the tests drive. Not a Unity API.
// It runs the [RuntimeInitializeOnLoadMethod] hooks, builds scenes from a registered table, steps frames on a
// fixed simulated clock, feeds input, and carries the lifecycle messages to the components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>One simulated frame: 1/60 s.</summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<(Object target, float due)> doomed = new List<(Object, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<MethodInfo> afterSceneHooks = new List<MethodInfo>();
        static string pendingScene;
        static int loading, sceneHandles;
        static bool quitSent;
        static readonly HashSet<Assembly> booted = new HashSet<Assembly>();

        /// <summary>Where printed output goes: audio, URLs, quitting, the screen print.</summary>
        public static TextWriter Out { get; set; } = Console.Out;
        /// <summary>Where Debug.Log goes.</summary>
        public static TextWriter LogOut { get; set; } = Console.Error;
        public static bool QuitRequested { get; internal set; }

        /// <summary>After LateUpdate: canvases rebuild layout and dirty graphics here.</summary>
        public static event Action BeforeRender;
        /// <summary>Before the OnGUI pass: GUI clears what it drew and sets the Repaint event.</summary>
        public static event Action BeforeGui;
        /// <summary>On Reset: stand-in parts drop their static state.</summary>
        public static event Action OnReset;

        internal static IEnumerable<GameObject> Objects => objects.Where(g => g.IsAlive);
        internal static IEnumerable<GameObject> Roots => roots.Where(g => g.IsAlive);

        public static void Print(string line) => Out.WriteLine(line);
        internal static void Log(string prefix, object message) => LogOut.WriteLine(prefix + message);

        // --- Start-up and scenes ----------------------------------------------

        /// <summary>Calls the game's [RuntimeInitializeOnLoadMethod] hooks, as Unity does before the first scene.</summary>
        public static void Boot(Assembly game)
        {
            if (!booted.Add(game)) ReloadStatics(game);
            var hooks = new List<(MethodInfo method, RuntimeInitializeLoadType type)>();
            foreach (Type t in game.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attr != null) hooks.Add((m, attr.loadType));
                }
            afterSceneHooks.Clear();
            foreach (RuntimeInitializeLoadType phase in new[] { RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen,
                RuntimeInitializeLoadType.BeforeSceneLoad })
                foreach (var h in hooks.Where(h => h.type == phase)) Call(() => h.method.Invoke(null, null));
            afterSceneHooks.AddRange(hooks.Where(h => h.type == RuntimeInitializeLoadType.AfterSceneLoad).Select(h => h.method));
        }

        /// <summary>A later boot is a new process: the game's static fields start again from their initializers.</summary>
        static void ReloadStatics(Assembly game)
        {
            foreach (Type t in game.GetTypes())
            {
                if (t.ContainsGenericParameters) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                t.TypeInitializer?.Invoke(null, null);
            }
        }

        /// <summary>Registers the code that builds a scene's objects (with their serialized fields set).</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Loads a scene now: the old scene's objects go, the new ones wake, sceneLoaded fires.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            var scene = new Scene(name, ++sceneHandles);
            foreach (GameObject root in Roots.ToList())
            {
                if (root.ownScene.handle == 0) root.ownScene = scene;
                else if (root.ownScene != Scene.DontDestroyOnLoad) DestroyNow(root);
            }
            SceneManager.active = scene;
            loading++;
            try { Call(build); }
            finally { loading--; }
            foreach (GameObject root in Roots.Where(r => r.ownScene == scene).ToList()) Activate(root);
            Call(() => SceneManager.RaiseLoaded(scene));
            foreach (MethodInfo hook in afterSceneHooks) Call(() => hook.Invoke(null, null));
            afterSceneHooks.Clear();
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Back to a fresh process: every object gone, clocks, input, screen and prefs reloaded.</summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots.ToList()) DestroyNow(root);
            objects.Clear(); roots.Clear(); doomed.Clear(); afterSceneHooks.Clear();
            pendingScene = null;
            QuitRequested = quitSent = false;
            Time.Reset(); Input.Reset(); Screen.Reset(); SceneManager.Reset();
            OnReset?.Invoke();
            PlayerPrefs.Reload();
        }

        // --- The frame ---------------------------------------------------------

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Wait(float seconds) => Step(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameTime - 0.001f)));

        static void Frame()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame();
            if (pendingScene != null) LoadScene(pendingScene);
            foreach (Behaviour b in Running())
                if (!b.started && b.running)
                {
                    b.started = true;
                    object result = Send(b, "Start");
                    if (result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            SendRunning("Update");
            foreach (MonoBehaviour mb in Running().OfType<MonoBehaviour>().ToList())
                foreach (Coroutine c in mb.coroutines.ToList())
                    if (mb.IsAlive && c.Ready) c.Advance();
            ProcessDestroys();
            SendRunning("LateUpdate");
            ProcessDestroys();
            Call(() => BeforeRender?.Invoke());
            Call(() => BeforeGui?.Invoke());
            foreach (Behaviour b in Running()) if (b.running && Find(b.GetType(), "OnGUI") != null) Send(b, "OnGUI");
            ProcessDestroys();
            if (QuitRequested && !quitSent) Quit();
        }

        static List<Behaviour> Running()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in objects.ToList())
                if (go.IsAlive && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Behaviour b && b.running && b.IsAlive) list.Add(b);
            return list;
        }

        static void SendRunning(string message)
        {
            foreach (Behaviour b in Running())
                if (b.running && b.started && b.IsAlive) Send(b, message);
        }

        /// <summary>OnApplicationQuit to every active behaviour; the prefs are saved, as Unity does on quit.</summary>
        public static void Quit()
        {
            quitSent = true;
            foreach (Behaviour b in Running()) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // --- Input and screen --------------------------------------------------

        public static void SetScreen(int width, int height, float dpi = 420f) => Screen.Set(width, height, dpi);
        public static void SetSafeArea(Rect area) => Screen.safeAreaOverride = area;

        public static void PointerDown(Vector2 p) => Input.PressPointer(p);
        public static void PointerMove(Vector2 p) => Input.MovePointer(p);
        public static void PointerUp(Vector2 p) => Input.ReleasePointer(p);

        /// <summary>Press in one frame and release in the next, at a screen point (origin bottom-left).</summary>
        public static void Tap(float x, float y)
        {
            var p = new Vector2(x, y);
            Input.PressPointer(p); Frame();
            Input.ReleasePointer(p); Frame();
        }

        /// <summary>Press at a, move over some frames to b, release there.</summary>
        public static void Drag(Vector2 a, Vector2 b, int frames = 12)
        {
            Input.PressPointer(a); Frame();
            for (int i = 1; i <= frames; i++) { Input.MovePointer(Vector2.Lerp(a, b, i / (float)frames)); Frame(); }
            Input.ReleasePointer(b); Frame();
        }

        /// <summary>A key pressed for one frame (with Shift held when asked).</summary>
        public static void KeyPress(KeyCode key, bool shift = false)
        {
            Input.PressKeys(shift ? new[] { key, KeyCode.LeftShift } : new[] { key });
            Frame();
        }

        // --- Objects and messages ---------------------------------------------

        internal static void Register(GameObject go) { objects.Add(go); roots.Add(go); }
        internal static void Unroot(GameObject go) => roots.Remove(go);
        internal static void Reroot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static int RootIndex(GameObject go) => Roots.ToList().IndexOf(go);

        internal static void SetRootIndex(GameObject go, int index)
        {
            roots.Remove(go);
            roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
        }

        /// <summary>Awake, then OnEnable, for each component of an object (and its children) that is now active.</summary>
        internal static void Activate(GameObject go)
        {
            if (loading > 0 || !go.IsAlive || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList())
            {
                if (!c.IsAlive || !go.activeInHierarchy) continue;
                if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
                if (c is Behaviour b && b.enabled && !b.running && b.IsAlive && go.activeInHierarchy) Enable(b);
            }
            foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b && b.running) Disable(b);
            }
            foreach (Transform child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void Enable(Behaviour b) { if (b.running) return; b.running = true; Send(b, "OnEnable"); }
        internal static void Disable(Behaviour b) { if (!b.running) return; b.running = false; Send(b, "OnDisable"); }

        internal static void ScheduleDestroy(Object target, float delay) => doomed.Add((target, Time.time + Mathf.Max(0f, delay)));

        static void ProcessDestroys()
        {
            var due = doomed.Where(d => d.due <= Time.time).ToList();
            doomed.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) DestroyNow(d.target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    Transform t = go.transform;
                    if (t.parentTransform != null) t.parentTransform.children.Remove(t);
                    t.parentTransform = null;
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c is Behaviour b && b.running) Disable(b);
                    if (c.awoken) Send(c, "OnDestroy");
                    c.destroyed = true;
                    c.go.components.Remove(c);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Component c in go.components.ToList())
                if (c.awoken && c.IsAlive) Send(c, "OnDestroy");
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
            roots.Remove(go);
        }

        internal static MethodInfo Find(Type type, string message, int args = 0)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args);
                if (found != null) break;
            }
            messages[(type, message)] = found;
            return found;
        }

        /// <summary>Calls a message if the object's class declares it; exceptions are logged, as Unity does.</summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), message, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static void Call(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
