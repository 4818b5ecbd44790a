// Stand-in for Unity's UnityEngine.EventSystems event data, handler interfaces, RaycastResult and ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public BaseInputModule currentInputModule => m_EventSystem != null ? m_EventSystem.currentInputModule : null;

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; pointerId = -1; }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        GameObject press;
        /// <summary>The object that received the press (setting it remembers the previous one as lastPress).</summary>
        public GameObject pointerPress
        {
            get => press;
            set { if (press == value) return; lastPress = press; press = value; }
        }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null;
        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;

        public override string ToString() =>
            $"Position: {position}\nButton: {button}\npointerEnter: {pointerEnter}\npointerPress: {pointerPress}\npointerDrag: {pointerDrag}";
    }

    /// <summary>One hit of a raycast: what was hit, by which raycaster, and its ordering keys.</summary>
    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;
        public bool isValid => module != null && gameObject != null;
        public void Clear() { this = default; }

        public override string ToString() =>
            isValid ? $"Name: {gameObject.name}\nmodule: {module.name}\ndepth: {depth}\nsortingOrder: {sortingOrder}\nindex: {index}" : "";
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    /// <summary>Sends an event to the handlers on an object (only active and enabled ones), or to the first object up the hierarchy that has one.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag => (h, e) => h.OnInitializePotentialDrag((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler => (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, e) => h.OnEndDrag((PointerEventData)e);
        public static EventFunction<IDropHandler> dropHandler => (h, e) => h.OnDrop((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler => (h, e) => h.OnScroll((PointerEventData)e);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler => (h, e) => h.OnUpdateSelected(e);
        public static EventFunction<ISelectHandler> selectHandler => (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler => (h, e) => h.OnDeselect(e);
        public static EventFunction<IMoveHandler> moveHandler => (h, e) => h.OnMove((AxisEventData)e);
        public static EventFunction<ISubmitHandler> submitHandler => (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler => (h, e) => h.OnCancel(e);

        static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.components)
                if (c is T h && c.IsAlive && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        /// <summary>Calls the function on every handler of type T on the object; true if there was one. Exceptions are logged.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(root);
            if (target == null) return null;
            Execute(target, eventData, callbackFunction);
            return target;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        /// <summary>The first object, from root upwards, with an active handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
