// Stand-in for Unity's EventSystem, raycasters and input modules: each frame the left mouse button and keys become UI events (press, click, move, submit).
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
        public static EventSystem current => systems.FirstOrDefault(s => s.IsAlive && s.isActiveAndEnabled);

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>Every raycaster's hits at the event's position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => Raycast(eventData.position, raycastResults);

        /// <summary>Higher canvas sorting order first, then the later-rendered canvas, then the later-drawn graphic.</summary>
        internal static void Raycast(Vector2 screenPoint, List<RaycastResult> results)
        {
            results.Clear();
            BaseRaycaster.raycasters.RemoveAll(r => !r.IsAlive);
            foreach (BaseRaycaster module in BaseRaycaster.raycasters.ToList())
                if (module.IsActive()) module.Raycast(screenPoint, results);
            List<RaycastResult> sorted = results.OrderByDescending(r => r.sortingOrder).ThenByDescending(r => r.renderOrder)
                .ThenByDescending(r => r.depth).ToList();
            results.Clear();
            results.AddRange(sorted);
        }

        /// <summary>The current EventSystem lets the first active input module on its object process this frame's input.</summary>
        void Update()
        {
            if (current != this) return;
            BaseInputModule module = gameObject.components.OfType<BaseInputModule>().FirstOrDefault(m => m.IsAlive && m.IsActive());
            if (module != null) module.Process(this);
        }
    }

    /// <summary>Finds what lies under a screen point; registered while enabled.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        internal abstract void Raycast(Vector2 screenPoint, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { base.OnEnable(); if (!raycasters.Contains(this)) raycasters.Add(this); }
    }

    /// <summary>Base of the input modules: turns input into events for the EventSystem on the same object.</summary>
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        internal abstract void Process(EventSystem eventSystem);
    }

    /// <summary>
    /// Left mouse button: the press goes to the first IPointerDownHandler up from the topmost hit (a Selectable there
    /// is selected; pressing elsewhere deselects), the release clicks the press's IPointerClickHandler if the release
    /// is over the same one. Then an arrow key moves the selection along its Selectable's navigation, and Enter
    /// (Return or keypad Enter) submits the selected Button.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
        GameObject clickTarget;
        readonly List<RaycastResult> hits = new List<RaycastResult>();

        internal override void Process(EventSystem eventSystem)
        {
            ProcessMouse(eventSystem);
            SendMove(eventSystem);
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                ExecuteEvents.Execute<Button>(eventSystem.currentSelectedGameObject, b => b.Submit());
        }

        void ProcessMouse(EventSystem eventSystem)
        {
            var data = new PointerEventData(eventSystem) { position = Input.mousePosition };
            EventSystem.Raycast(data.position, hits);
            GameObject over = hits.Count > 0 ? hits[0].gameObject : null;
            if (Input.GetMouseButtonDown(0))
            {
                if (ExecuteEvents.GetEventHandler<Selectable>(over) != eventSystem.currentSelectedGameObject)
                    eventSystem.SetSelectedGameObject(null);
                ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data));
                clickTarget = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (clickTarget != null && clickTarget == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                    ExecuteEvents.Execute<IPointerClickHandler>(clickTarget, h => h.OnPointerClick(data));
                clickTarget = null;
            }
        }

        /// <summary>An arrow key pressed this frame moves from the selected object (the larger axis wins).</summary>
        static void SendMove(EventSystem eventSystem)
        {
            float x = 0f, y = 0f;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) x -= 1f;
            if (Input.GetKeyDown(KeyCode.RightArrow)) x += 1f;
            if (Input.GetKeyDown(KeyCode.UpArrow)) y += 1f;
            if (Input.GetKeyDown(KeyCode.DownArrow)) y -= 1f;
            if (x == 0f && y == 0f) return;
            Vector2 dir = Mathf.Abs(x) > Mathf.Abs(y) ? new Vector2(x, 0f) : new Vector2(0f, y);
            ExecuteEvents.Execute<Selectable>(eventSystem.currentSelectedGameObject, s => s.Move(dir));
        }
    }
}
