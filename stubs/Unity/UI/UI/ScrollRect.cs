// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Moves its content inside its viewport: normalized positions, drags and wheel scrolls (clamped unless
    /// unrestricted), linked scrollbars. No inertia or elastic animation.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_ScrollSensitivity = 1.0f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollbarVisibility m_VerticalScrollbarVisibility;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [System.NonSerialized] private Vector2 m_Velocity;
        [System.NonSerialized] private bool m_Dragging;
        [System.NonSerialized] private Vector2 m_PointerStartLocalCursor;
        [System.NonSerialized] private Vector2 m_ContentStartPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; UpdateScrollbars(); }
        }

        public ScrollbarVisibility verticalScrollbarVisibility
        {
            get { return m_VerticalScrollbarVisibility; }
            set { m_VerticalScrollbarVisibility = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        /// <summary>Content and view rects in the view's local space.</summary>
        private bool GetBounds(out Rect view, out Rect contentRect)
        {
            view = default(Rect);
            contentRect = default(Rect);
            if (m_Content == null)
                return false;
            view = viewRect.rect;
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector3 min = viewRect.InverseTransformPoint(corners[0]);
            Vector3 max = viewRect.InverseTransformPoint(corners[2]);
            contentRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
            return true;
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            Rect view, contentRect;
            if (!GetBounds(out view, out contentRect))
                return 0;
            float contentSize = contentRect.size[axis];
            float viewSize = view.size[axis];
            float viewMin = view.min[axis];
            float contentMin = contentRect.min[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
                return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            Rect view, contentRect;
            if (!GetBounds(out view, out contentRect))
                return;
            if (m_MovementType != MovementType.Unrestricted)
                value = Mathf.Clamp01(value);
            float hiddenLength = contentRect.size[axis] - view.size[axis];
            float contentBoundsMinPosition = view.min[axis] - value * hiddenLength;
            float delta = contentBoundsMinPosition - contentRect.min[axis];
            if (Mathf.Abs(delta) > 0.01f)
            {
                Vector2 anchoredPosition = m_Content.anchoredPosition;
                anchoredPosition[axis] += delta;
                m_Content.anchoredPosition = anchoredPosition;
                m_Velocity[axis] = 0;
                OnContentMoved();
            }
        }

        /// <summary>Offset that keeps the content inside the view (Clamped / Elastic at rest).</summary>
        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
                return offset;
            Rect view, contentRect;
            if (!GetBounds(out view, out contentRect))
                return offset;
            Vector2 min = contentRect.min + delta;
            Vector2 max = contentRect.max + delta;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical)
                    continue;
                float maxOffset = view.max[axis] - max[axis];
                float minOffset = view.min[axis] - min[axis];
                if (minOffset < -0.001f)
                    offset[axis] = minOffset;
                else if (maxOffset > 0.001f)
                    offset[axis] = maxOffset;
                if (contentRect.size[axis] <= view.size[axis])
                {
                    // Content smaller than the view: keep it at the top (vertical) / left (horizontal).
                    offset[axis] = axis == 1 ? view.max[axis] - max[axis] : view.min[axis] - min[axis];
                }
            }
            return offset;
        }

        private void MoveContentBy(Vector2 delta)
        {
            if (m_Content == null)
                return;
            if (!m_Horizontal)
                delta.x = 0;
            if (!m_Vertical)
                delta.y = 0;
            delta += CalculateOffset(delta);
            if (delta.sqrMagnitude < 0.0001f)
                return;
            m_Content.anchoredPosition = m_Content.anchoredPosition + delta;
            OnContentMoved();
        }

        private void OnContentMoved()
        {
            UpdateScrollbars();
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        private void UpdateScrollbars()
        {
            if (m_VerticalScrollbar != null)
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
                return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                    delta.x = delta.y;
                delta.y = 0;
            }
            MoveContentBy(delta * m_ScrollSensitivity);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content != null ? m_Content.anchoredPosition : Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
                return;
            Vector2 localCursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out localCursor))
                return;
            Vector2 pointerDelta = localCursor - m_PointerStartLocalCursor;
            Vector2 target = m_ContentStartPosition + pointerDelta;
            MoveContentBy(target - m_Content.anchoredPosition);
        }
    }
}
