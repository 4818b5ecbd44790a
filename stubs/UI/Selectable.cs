// Stand-in for Unity's Selectable, Navigation, ColorBlock and Button: interactable controls the EventSystem selects, moves between and clicks.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] Mode m_Mode;
        [SerializeField] bool m_WrapAround;
        [SerializeField] Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public bool wrapAround { get => m_WrapAround; set => m_WrapAround = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

        public bool Equals(Navigation o) => mode == o.mode && wrapAround == o.wrapAround && selectOnUp == o.selectOnUp &&
            selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight;
        public override bool Equals(object o) => o is Navigation n && Equals(n);
        public override int GetHashCode() => (int)mode;
    }

    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] Color m_NormalColor, m_HighlightedColor, m_PressedColor, m_SelectedColor, m_DisabledColor;
        [SerializeField] float m_ColorMultiplier, m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        /// <summary>Unity's defaults: white, light grey highlights, grey pressed, half-transparent grey disabled.</summary>
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color32(255, 255, 255, 255),
            m_HighlightedColor = new Color32(245, 245, 245, 255),
            m_PressedColor = new Color32(200, 200, 200, 255),
            m_SelectedColor = new Color32(245, 245, 245, 255),
            m_DisabledColor = new Color32(200, 200, 200, 128),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f,
        };

        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor &&
            pressedColor == o.pressedColor && selectedColor == o.selectedColor && disabledColor == o.disabledColor &&
            colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        public override bool Equals(object o) => o is ColorBlock c && Equals(c);
        public override int GetHashCode() => normalColor.GetHashCode();
    }

    /// <summary>
    /// A control the EventSystem can select: pressing it selects it, arrows move from it along its navigation,
    /// and it is interactable only while it and every CanvasGroup above it (up to one with ignoreParentGroups) allow.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        static readonly List<Selectable> enabledSelectables = new List<Selectable>();
        static Selectable() { Host.OnReset += () => enabledSelectables.Clear(); }

        public static Selectable[] allSelectablesArray => enabledSelectables.ToArray();
        public static int allSelectableCount => enabledSelectables.Count;

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] bool m_Interactable = true;
        bool pointerInside, pointerDown, hasSelection;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set { m_Transition = value; ApplyState(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; ApplyState(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; ApplyState(); } }
        public Image image { get => m_TargetGraphic as Image; set => targetGraphic = value; }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                ApplyState();
            }
        }

        /// <summary>The tint of the colour transition (applied to the CanvasRenderer, not Graphic.color, as Unity does).</summary>
        internal Color currentTint { get; private set; } = Color.white;

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
            ApplyState();
        }

        protected override void OnDisable()
        {
            enabledSelectables.Remove(this);
            pointerInside = pointerDown = hasSelection = false;
            base.OnDisable();
        }

        /// <summary>Interactable and allowed by every enabled CanvasGroup up the hierarchy.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.GroupInteractable(transform);

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (pointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (pointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        /// <summary>Applies the colour tint of the current state to the target graphic's CanvasRenderer (instantly: no fades here).</summary>
        void ApplyState()
        {
            if (m_Transition != Transition.ColorTint) { currentTint = Color.white; return; }
            ColorBlock c = m_Colors;
            Color tint;
            switch (currentSelectionState)
            {
                case SelectionState.Disabled: tint = c.disabledColor; break;
                case SelectionState.Pressed: tint = c.pressedColor; break;
                case SelectionState.Selected: tint = c.selectedColor; break;
                case SelectionState.Highlighted: tint = c.highlightedColor; break;
                default: tint = c.normalColor; break;
            }
            currentTint = tint * c.colorMultiplier;
            if (m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(currentTint, 0f, true, true);
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        // --- Navigation -----------------------------------------------------------

        public virtual Selectable FindSelectableOnUp() => Find(Vector2.up, m_Navigation.selectOnUp, Navigation.Mode.Vertical);
        public virtual Selectable FindSelectableOnDown() => Find(Vector2.down, m_Navigation.selectOnDown, Navigation.Mode.Vertical);
        public virtual Selectable FindSelectableOnLeft() => Find(Vector2.left, m_Navigation.selectOnLeft, Navigation.Mode.Horizontal);
        public virtual Selectable FindSelectableOnRight() => Find(Vector2.right, m_Navigation.selectOnRight, Navigation.Mode.Horizontal);

        Selectable Find(Vector2 dir, Selectable explicitTarget, Navigation.Mode axis)
        {
            Navigation.Mode mode = m_Navigation.mode;
            if (mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((mode & axis) != 0) return FindSelectable(dir);
            return null;
        }

        /// <summary>The enabled, interactable selectable lying most nearly in a direction (world space), nearer ones first.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = Centre(this);
            float best = float.NegativeInfinity;
            Selectable found = null;
            foreach (Selectable s in enabledSelectables)
            {
                if (s == this || s == null || !s.IsInteractable() || !s.isActiveAndEnabled || s.navigation.mode == Navigation.Mode.None) continue;
                Vector3 d = Centre(s) - from;
                float along = Vector3.Dot(dir, d);
                if (along <= 0f) continue;
                float score = along / d.sqrMagnitude;
                if (score > best) { best = score; found = s; }
            }
            return found;
        }

        static Vector3 Centre(Selectable s)
        {
            if (s.transform is RectTransform rt)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                return (corners[0] + corners[2]) * 0.5f;
            }
            return s.transform.position;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
            }
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
                eventData.Use();
            }
        }

        // --- Pointer and selection ------------------------------------------------------

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            pointerDown = true;
            ApplyState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pointerDown = false;
            ApplyState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; ApplyState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; ApplyState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; ApplyState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; ApplyState(); }
    }

    /// <summary>A Selectable that invokes onClick when clicked or submitted while interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }
}
