// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: components, activation and the lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownScene = SceneManager.GetActiveScene();
            var t = new Transform();
            t.go = this;
            this.components.Add(t);
            Host.Register(this);
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now) Host.Activate(this);
            else if (was && !now) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var replacement = (Transform)Activator.CreateInstance(type, true);
                replacement.go = this;
                replacement.TakeOver(transform);
                components[0] = replacement;
                return replacement;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in req.types)
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (activeInHierarchy) Host.Activate(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (c.IsAlive && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c.IsAlive && c is T t) list.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool running; // OnEnable has run and OnDisable has not since
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (go == null || !awoken || !go.activeInHierarchy) return;
                if (value) Host.Enable(this); else Host.Disable(this);
            }
        }

        internal bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }
    }
}
