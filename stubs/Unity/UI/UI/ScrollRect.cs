// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Shows its content through its viewport. The position on an axis is 0..1: 0 shows the content's left or
    /// bottom end, 1 its right or top end; content that fits is kept at the left and top. A drag moves the
    /// content with the pointer on the axes that are on, kept inside the view. Movement type, inertia, velocity
    /// and the linked scrollbar are kept as set (no animation, nothing drawn).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent
        }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; }
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1;
        public Vector2 velocity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        [System.NonSerialized] private Vector2 lastPointer;
        [System.NonSerialized] private bool dragging;

        public float horizontalNormalizedPosition
        {
            get { return Position(0); }
            set { MoveTo(0, value); }
        }

        public float verticalNormalizedPosition
        {
            get { return Position(1); }
            set { MoveTo(1, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

        private RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        /// <summary>The content's lower end on the axis and its length beyond the view's, in the view's space.</summary>
        private float ContentStart(int axis, out float hidden)
        {
            Vector3[] corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float low = View.InverseTransformPoint(corners[0])[axis];
            float high = View.InverseTransformPoint(corners[2])[axis];
            hidden = high - low - View.rect.size[axis];
            return low;
        }

        private float Position(int axis)
        {
            if (content == null)
                return 0;
            float hidden;
            float start = ContentStart(axis, out hidden);
            if (hidden <= 0)
                return axis == 1 ? 1 : 0;
            return (View.rect.min[axis] - start) / hidden;
        }

        private void MoveTo(int axis, float position)
        {
            if (content == null)
                return;
            float hidden;
            float start = ContentStart(axis, out hidden);
            if (hidden <= 0)
                position = axis == 1 ? 1 : 0;
            float shift = View.rect.min[axis] - Mathf.Clamp01(position) * hidden - start;
            if (Mathf.Abs(shift) > 0.01f)
            {
                Vector2 at = content.anchoredPosition;
                at[axis] += shift;
                content.anchoredPosition = at;
            }
        }

        private Vector2 Pointer(PointerEventData eventData)
        {
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(View, eventData.position, null, out local);
            return local;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = isActiveAndEnabled;
            lastPointer = Pointer(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!dragging || content == null)
                return;
            Vector2 pointer = Pointer(eventData);
            Vector2 moved = pointer - lastPointer;
            lastPointer = pointer;
            for (int axis = 0; axis < 2; axis++)
            {
                float hidden;
                float start = ContentStart(axis, out hidden);
                if (axis == 0 ? horizontal : vertical)
                    MoveTo(axis, hidden > 0 ? (View.rect.min[axis] - start - moved[axis]) / hidden : 0);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }
    }
}
