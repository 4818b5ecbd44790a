// Stand-in for Unity's ScrollRect: moves its content inside the viewport by drag, scroll or normalized position, kept in bounds.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get; set; }

        Vector2 pointerStartLocal, contentStartPosition, prevPosition;
        bool dragging;
        Vector2 elasticSpeed;

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        // --- Bounds, in the viewport's local space ------------------------------------------------

        /// <summary>The content's bounds and the view's, with content smaller than the view grown to it about the content pivot.</summary>
        void GetBounds(out Rect view, out Rect contentBounds)
        {
            view = viewRect != null ? viewRect.rect : default;
            if (m_Content == null || viewRect == null) { contentBounds = view; return; }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector3 w in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(w);
                minX = Mathf.Min(minX, p.x); minY = Mathf.Min(minY, p.y); maxX = Mathf.Max(maxX, p.x); maxY = Mathf.Max(maxY, p.y);
            }
            Vector2 size = new Vector2(maxX - minX, maxY - minY), centre = new Vector2((minX + maxX) / 2f, (minY + maxY) / 2f);
            Vector2 pivot = m_Content.pivot;
            Vector2 excess = view.size - size;
            if (excess.x > 0f) { centre.x -= excess.x * (pivot.x - 0.5f); size.x = view.width; }
            if (excess.y > 0f) { centre.y -= excess.y * (pivot.y - 0.5f); size.y = view.height; }
            contentBounds = new Rect(centre - size / 2f, size);
        }

        /// <summary>How far the content must move (after moving by delta) to stay inside the view.</summary>
        Vector2 CalculateOffset(Vector2 delta)
        {
            if (m_MovementType == MovementType.Unrestricted) return Vector2.zero;
            GetBounds(out Rect view, out Rect cb);
            Vector2 offset = Vector2.zero;
            if (m_Horizontal)
            {
                float minOffset = view.xMin - (cb.xMin + delta.x), maxOffset = view.xMax - (cb.xMax + delta.x);
                if (minOffset < -0.001f) offset.x = minOffset;
                else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                float minOffset = view.yMin - (cb.yMin + delta.y), maxOffset = view.yMax - (cb.yMax + delta.y);
                if (maxOffset > 0.001f) offset.y = maxOffset;
                else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null) return;
            Vector2 current = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = current.x;
            if (!m_Vertical) position.y = current.y;
            if (position != current) m_Content.anchoredPosition = position;
        }

        // --- Normalized position (0 = bottom/left end, 1 = top/right end) ----------------------------

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        float GetNormalizedPosition(int axis)
        {
            GetBounds(out Rect view, out Rect cb);
            float viewMin = axis == 0 ? view.xMin : view.yMin, contentMin = axis == 0 ? cb.xMin : cb.yMin;
            float viewSize = axis == 0 ? view.width : view.height, contentSize = axis == 0 ? cb.width : cb.height;
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            GetBounds(out Rect view, out Rect cb);
            float viewMin = axis == 0 ? view.xMin : view.yMin, contentMin = axis == 0 ? cb.xMin : cb.yMin;
            float hidden = (axis == 0 ? cb.width - view.width : cb.height - view.height);
            float newContentMin = viewMin - value * hidden;
            Vector2 pos = m_Content.anchoredPosition;
            float move = newContentMin - contentMin;
            if (Mathf.Abs(move) <= 0.01f) return;
            if (axis == 0) pos.x += move; else pos.y += move;
            m_Content.anchoredPosition = pos;
            velocity = new Vector2(axis == 0 ? 0f : velocity.x, axis == 1 ? 0f : velocity.y);
        }

        public virtual void StopMovement() { velocity = Vector2.zero; elasticSpeed = Vector2.zero; }

        // --- Dragging and scrolling ----------------------------------------------------------------

        static bool ScreenToLocal(RectTransform rt, Vector2 sp, Camera cam, out Vector2 local)
        {
            Vector3 p = rt.InverseTransformPoint(GraphicRaycaster.ScreenToWorld(sp, cam));
            local = new Vector2(p.x, p.y);
            return true;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera, out pointerStartLocal);
            contentStartPosition = m_Content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 local);
            Vector2 position = contentStartPosition + (local - pointerStartLocal);
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                GetBounds(out Rect view, out _);
                if (offset.x != 0f) position.x -= RubberDelta(offset.x, view.width);
                if (offset.y != 0f) position.y -= RubberDelta(offset.y, view.height);
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            dragging = false;
        }

        /// <summary>The wheel moves the content by scrollSensitivity per notch (vertical first when only vertical).</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        static float RubberDelta(float overStretching, float viewSize) =>
            viewSize <= 0f ? 0f : (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);

        /// <summary>After the frame's updates: inertia, springing back (Elastic) or clamping (Clamped) when not dragged.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!dragging && (offset != Vector2.zero || velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                Vector2 v = velocity;
                for (int axis = 0; axis < 2; axis++)
                {
                    float off = axis == 0 ? offset.x : offset.y;
                    if (m_MovementType == MovementType.Elastic && off != 0f)
                    {
                        float speed = axis == 0 ? elasticSpeed.x : elasticSpeed.y;
                        float cur = axis == 0 ? position.x : position.y;
                        float next = Mathf.SmoothDamp(cur, cur + off, ref speed, m_Elasticity, float.PositiveInfinity, dt);
                        if (Mathf.Abs(speed) < 1f) speed = 0f;
                        if (axis == 0) { position.x = next; elasticSpeed.x = speed; v.x = speed; } else { position.y = next; elasticSpeed.y = speed; v.y = speed; }
                    }
                    else if (m_Inertia)
                    {
                        float vel = (axis == 0 ? v.x : v.y) * Mathf.Pow(m_DecelerationRate, dt);
                        if (Mathf.Abs(vel) < 1f) vel = 0f;
                        if (axis == 0) { v.x = vel; position.x += vel * dt; } else { v.y = vel; position.y += vel * dt; }
                    }
                    else { if (axis == 0) v.x = 0f; else v.y = 0f; }
                }
                velocity = v;
                if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
                SetContentAnchoredPosition(position);
            }
            if (dragging && m_Inertia && dt > 0f)
            {
                Vector2 newVelocity = (m_Content.anchoredPosition - prevPosition) / dt;
                velocity = Vector2.Lerp(velocity, newVelocity, dt * 10f);
            }
            prevPosition = m_Content.anchoredPosition;
        }

        protected override void OnDisable() { dragging = false; velocity = Vector2.zero; base.OnDisable(); }
    }
}
