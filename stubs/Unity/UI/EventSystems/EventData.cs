// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>The pointer (mouse, left button) at an event: its screen position.</summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        /// <summary>Overlay canvases only: no camera.</summary>
        public Camera pressEventCamera => null;
    }

    /// <summary>A raycast target under the pointer; the higher sorting order, then the later drawn (depth) is on top.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        internal int sortingOrder;
        internal int depth;
    }
}
