// Stand-in for Unity's EventSystem, raycasters and input modules: each frame the pointer and keys become UI events (press, click, drag, select, move, submit).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>Routes input to UI objects: owns the selection, asks raycasters what is under a point, and runs its input module.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem() { Host.OnReset += () => { systems.Clear(); BaseRaycaster.raycasters.Clear(); }; }

        /// <summary>The first enabled EventSystem (the one that processes input).</summary>
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[0] : null;
            set
            {
                if (value == null || !systems.Contains(value)) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        [SerializeField] int m_DragThreshold = 10;
        GameObject selected;
        bool selecting;

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;
        public bool isFocused => true;
        public BaseInputModule currentInputModule { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (currentInputModule != null) { currentInputModule.DeactivateModule(); currentInputModule = null; }
            systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && selected == null) SetSelectedGameObject(m_FirstSelected);
        }

        /// <summary>Deselects the old object (OnDeselect) and selects the new one (OnSelect); a selection made during another is refused.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { selecting = false; }
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Every raycaster's hits at the event's position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => Raycast(eventData, raycastResults);

        internal static void Raycast(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in BaseRaycaster.raycasters.ToList())
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            raycastResults.Sort(Compare);
        }

        /// <summary>Higher canvas sort order first, then later-rendered canvas, then higher sorting order and depth, then nearer.</summary>
        static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module)
            {
                if (a.module.sortOrderPriority != b.module.sortOrderPriority) return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                if (a.module.renderOrderPriority != b.module.renderOrderPriority) return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
            }
            if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth && a.module != null && b.module != null && a.module.rootRaycaster == b.module.rootRaycaster)
                return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        /// <summary>Whether the pointer is over an object a raycaster hit (as of the last processed frame).</summary>
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId) => currentInputModule != null && currentInputModule.IsPointerOverGameObject(pointerId);

        /// <summary>Picks the first enabled input module on this object that wants to run, and lets it process this frame's input.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            var modules = GetComponents<BaseInputModule>().Where(m => m != null && m.IsActive() && m.IsModuleSupported()).ToList();
            foreach (BaseInputModule m in modules) m.UpdateModule();
            BaseInputModule chosen = modules.FirstOrDefault(m => m.ShouldActivateModule()) ?? modules.FirstOrDefault();
            if (chosen != currentInputModule)
            {
                if (currentInputModule != null) currentInputModule.DeactivateModule();
                currentInputModule = chosen;
                if (chosen != null) chosen.ActivateModule();
            }
            if (currentInputModule != null) currentInputModule.Process();
        }

        T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public override string ToString() => "<b>Selected:</b>" + selected + "\n" + (currentInputModule != null ? currentInputModule.ToString() : "No module");
    }

    /// <summary>Finds what lies under a screen point; registered while enabled.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public virtual BaseRaycaster rootRaycaster => this;

        protected override void OnEnable() { base.OnEnable(); if (!raycasters.Contains(this)) raycasters.Add(this); }
        protected override void OnDisable() { raycasters.Remove(this); base.OnDisable(); }
        public override string ToString() => "Name: " + gameObject.name + "\neventCamera: " + eventCamera;
    }


    /// <summary>Base of the input modules: turns input into events sent through the EventSystem on the same object.</summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        EventSystem system;
        AxisEventData axisData;
        BaseEventData baseData;

        protected EventSystem eventSystem => system != null ? system : (system = GetComponent<EventSystem>());

        public abstract void Process();
        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => false;

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates) if (r.gameObject != null) return r;
            return new RaycastResult();
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone = 0.6f)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (axisData == null) axisData = new AxisEventData(eventSystem);
            axisData.Reset();
            axisData.moveVector = new Vector2(x, y);
            axisData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return axisData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (baseData == null) baseData = new BaseEventData(eventSystem);
            baseData.Reset();
            return baseData;
        }

        /// <summary>Sends exit to objects the pointer left and enter to those it is now over (the hit and its parents).</summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            var chain = new List<GameObject>();
            for (Transform t = newEnterTarget != null ? newEnterTarget.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (GameObject old in currentPointerData.hovered.ToList())
                if (!chain.Contains(old))
                {
                    ExecuteEvents.Execute(old, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(old);
                }
            for (int i = chain.Count - 1; i >= 0; i--)
                if (!currentPointerData.hovered.Contains(chain[i]))
                {
                    ExecuteEvents.Execute(chain[i], currentPointerData, ExecuteEvents.pointerEnterHandler);
                    currentPointerData.hovered.Add(chain[i]);
                }
            currentPointerData.pointerEnter = newEnterTarget;
        }
    }

    /// <summary>Pointer handling shared by the input modules: press, release, click, drag and hover for one pointer.</summary>
    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        protected readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData[id] = data;
                return true;
            }
            return false;
        }

        public override bool IsPointerOverGameObject(int pointerId) =>
            m_PointerData.TryGetValue(pointerId, out PointerEventData d) && d.pointerEnter != null;

        /// <summary>Deselects when a press lands on something that is not the selected object.</summary>
        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandler != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, pointerEvent);
        }

        /// <summary>Reads the mouse: position, movement and the raycast under it.</summary>
        protected virtual PointerEventData GetMousePointerEventData()
        {
            bool created = GetPointerData(kMouseLeftId, out PointerEventData data, true);
            data.Reset();
            Vector2 pos = Input.mousePosition;
            data.delta = created ? Vector2.zero : pos - data.position;
            data.position = pos;
            data.scrollDelta = Vector2.zero;
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            return data;
        }

        protected void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                DeselectIfSelectionChanged(over, data);
                if (data.pointerEnter != over) HandlePointerExitAndEnter(data, over);

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (newPressed == null) newPressed = newClick;
                float time = Time.unscaledTime;
                if (newPressed == data.lastPress && time - data.clickTime < 0.3f) data.clickCount++;
                else data.clickCount = 1;
                data.clickTime = time;
                data.pointerPress = newPressed;
                data.rawPointerPress = over;
                data.pointerClick = newClick;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerClick = null;
                if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false;
                data.pointerDrag = null;
                if (over != data.pointerEnter) HandlePointerExitAndEnter(data, over);
            }
        }

        protected virtual void ProcessMove(PointerEventData data) => HandlePointerExitAndEnter(data, data.pointerCurrentRaycast.gameObject);

        /// <summary>Starts a drag once the pointer has moved past the threshold while held; the press then stops counting as a click.</summary>
        protected virtual void ProcessDrag(PointerEventData data)
        {
            if (data.pointerDrag == null || !data.IsPointerMoving()) return;
            if (!data.dragging)
            {
                float threshold = eventSystem.pixelDragThreshold;
                if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            m_PointerData.Clear();
        }
    }

    /// <summary>Mouse and keyboard: arrows move the selection, Enter submits it, Escape cancels; the left button presses and clicks.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        [SerializeField] string m_HorizontalAxis = "Horizontal", m_VerticalAxis = "Vertical", m_SubmitButton = "Submit", m_CancelButton = "Cancel";
        [SerializeField] float m_InputActionsPerSecond = 10f, m_RepeatDelay = 0.5f;
        [SerializeField] bool m_ForceModuleActive;

        public string horizontalAxis { get => m_HorizontalAxis; set => m_HorizontalAxis = value; }
        public string verticalAxis { get => m_VerticalAxis; set => m_VerticalAxis = value; }
        public string submitButton { get => m_SubmitButton; set => m_SubmitButton = value; }
        public string cancelButton { get => m_CancelButton; set => m_CancelButton = value; }
        public float inputActionsPerSecond { get => m_InputActionsPerSecond; set => m_InputActionsPerSecond = value; }
        public float repeatDelay { get => m_RepeatDelay; set => m_RepeatDelay = value; }
        public bool forceModuleActive { get => m_ForceModuleActive; set => m_ForceModuleActive = value; }

        public override void ActivateModule()
        {
            base.ActivateModule();
            GameObject toSelect = eventSystem.currentSelectedGameObject ?? eventSystem.firstSelectedGameObject;
            if (toSelect != null && toSelect != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void Process()
        {
            bool used = SendUpdateEventToSelectedObject();
            if (eventSystem.sendNavigationEvents)
            {
                if (!used) used |= SendMoveEventToSelectedObject();
                if (!used) SendSubmitEventToSelectedObject();
            }
            ProcessMouseEvent();
        }

        protected bool SendUpdateEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null) return false;
            BaseEventData data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        /// <summary>An arrow key pressed this frame becomes one move event to the selected object.</summary>
        protected bool SendMoveEventToSelectedObject()
        {
            float x = 0f, y = 0f;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) x -= 1f;
            if (Input.GetKeyDown(KeyCode.RightArrow)) x += 1f;
            if (Input.GetKeyDown(KeyCode.UpArrow)) y += 1f;
            if (Input.GetKeyDown(KeyCode.DownArrow)) y -= 1f;
            if (x == 0f && y == 0f) return false;
            AxisEventData data = GetAxisEventData(x, y, 0.6f);
            if (data.moveDir != MoveDirection.None) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
            return data.used;
        }

        /// <summary>Enter (Return or keypad Enter) submits the selected object; Escape sends it Cancel.</summary>
        protected bool SendSubmitEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null) return false;
            BaseEventData data = GetBaseEventData();
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            if (Input.GetKeyDown(KeyCode.Escape))
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            return data.used;
        }

        protected void ProcessMouseEvent()
        {
            PointerEventData data = GetMousePointerEventData();
            ProcessPress(data, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            ProcessMove(data);
            if (Input.GetMouseButton(0) || data.pointerDrag != null) ProcessDrag(data);
        }
    }
}
