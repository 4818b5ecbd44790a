// Stand-in for Unity's UnityEngine.EventSystems event data, pointer handler interfaces, RaycastResult and ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        /// <summary>Screen pixels, origin bottom-left.</summary>
        public Vector2 position { get; set; }
    }

    /// <summary>One hit of a raycast and its ordering keys (canvas sorting order, canvas render order, drawing depth).</summary>
    public struct RaycastResult
    {
        internal GameObject gameObject;
        internal int sortingOrder, renderOrder, depth;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>Sends an event to the active and enabled handlers on an object, or on the first object up the hierarchy that has one.</summary>
    internal static class ExecuteEvents
    {
        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.components)
                if (c is T h && c.IsAlive && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        /// <summary>Calls the function on every handler of type T on the object; exceptions are logged, as Unity does.</summary>
        public static void Execute<T>(GameObject target, Action<T> functor) where T : class
        {
            foreach (T h in Handlers<T>(target))
            {
                try { functor(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The first object, from root upwards, with an active handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : class
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> functor) where T : class
        {
            GameObject target = GetEventHandler<T>(root);
            Execute(target, functor);
            return target;
        }
    }
}
