// Stand-in for Unity's UnityEngine.Object: identity, names, destruction (destroyed objects equal null) and lookup.
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        internal bool IsAlive => !destroyed;

        /// <summary>Destroys at the end of the frame, or once t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            Host.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj == null) return;
            Host.DestroyNow(obj);
        }

        /// <summary>Moves a root object (or the root of a component's object) out of the scene so loads keep it.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.ownScene = SceneManagement.Scene.DontDestroyOnLoad;
        }

        public static T FindAnyObjectByType<T>() where T : Object => (T)FindAnyObjectByType(typeof(T));

        public static Object FindAnyObjectByType(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return Host.Objects.FirstOrDefault(g => g.activeInHierarchy);
            foreach (GameObject go in Host.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c.IsAlive && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.Send(so, "Awake");
            Host.Send(so, "OnEnable");
            return so;
        }
    }
}
