// Stand-in for Unity's Selectable, Navigation, ColorBlock and Button: interactable controls the EventSystem selects, moves between and clicks.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Where the arrow keys go from a Selectable; only Explicit targets are followed here.</summary>
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    /// <summary>The tints of a Selectable's states (kept; no tint is drawn here).</summary>
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    /// <summary>
    /// A control the EventSystem can select: pressing it selects it, arrows move from it along its navigation,
    /// and it is interactable only while it and every CanvasGroup above it (up to one with ignoreParentGroups) allow.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        bool m_Interactable = true;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>Unity's defaults: white, light grey highlights, grey pressed, half-transparent grey disabled.</summary>
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
        };
        public Graphic targetGraphic { get; set; }

        /// <summary>Turning it off deselects it if it is selected.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable and allowed by every enabled CanvasGroup up the hierarchy.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.GroupsAllow(transform, g => g.interactable);

        /// <summary>A move event: selects the explicit navigation target in that direction if it is active.</summary>
        internal void Move(Vector2 dir)
        {
            if (navigation.mode != Navigation.Mode.Explicit) return;
            Selectable next = dir.x < 0f ? navigation.selectOnLeft : dir.x > 0f ? navigation.selectOnRight
                : dir.y > 0f ? navigation.selectOnUp : navigation.selectOnDown;
            if (next != null && next.IsActive() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(next.gameObject);
        }

        /// <summary>A press selects it when interactable (and navigable).</summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>A Selectable that invokes onClick when clicked or submitted while active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        internal void Submit()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => Submit();
    }
}
