// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Turns the legacy Input mouse (position, left button, wheel) into pointer events each frame:
    /// enter/exit, down/up/click, begin/drag/drop/end drag, scroll; selection on press.
    /// Keyboard navigation events (move/submit/cancel axes) are not sent.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
        private const float DragThreshold = 10f;
        private const float DoubleClickTime = 0.3f;

        [System.NonSerialized] private PointerEventData m_Mouse;
        [System.NonSerialized] private readonly List<GameObject> m_Hovered = new List<GameObject>();
        [System.NonSerialized] private Vector2 m_LastPosition;

        public override void ActivateModule()
        {
            m_Mouse = null;
        }

        public override void DeactivateModule()
        {
            if (m_Mouse != null)
                HandlePointerExitAndEnter(m_Mouse, null);
            m_Mouse = null;
        }

        public override void Process()
        {
            if (eventSystem == null)
                return;

            bool created = m_Mouse == null;
            if (created)
                m_Mouse = new PointerEventData(eventSystem);

            Vector2 pos = Input.mousePosition;
            m_Mouse.delta = created ? Vector2.zero : pos - m_LastPosition;
            m_Mouse.position = pos;
            m_LastPosition = pos;
            m_Mouse.scrollDelta = Input.mouseScrollDelta;
            m_Mouse.button = PointerEventData.InputButton.Left;

            var hits = new List<RaycastResult>();
            eventSystem.RaycastWithCurrentLayout(m_Mouse, hits);
            m_Mouse.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();

            ProcessPress(m_Mouse, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            HandlePointerExitAndEnter(m_Mouse, m_Mouse.pointerCurrentRaycast.gameObject);
            ProcessDrag(m_Mouse);

            if (m_Mouse.scrollDelta.sqrMagnitude > 0f)
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(m_Mouse.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, m_Mouse, ExecuteEvents.scrollHandler);
            }
        }

        private void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject currentOverGo = data.pointerCurrentRaycast.gameObject;

            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;

                GameObject selectHandlerGo = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
                if (selectHandlerGo != eventSystem.currentSelectedGameObject)
                    eventSystem.SetSelectedGameObject(null, data);

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
                if (newPressed == null)
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                float time = Time.unscaledTime;
                if (newPressed == data.lastPress && time - data.clickTime < DoubleClickTime)
                    ++data.clickCount;
                else
                    data.clickCount = 1;
                data.clickTime = time;

                data.pointerPress = newPressed;
                data.rawPointerPress = currentOverGo;

                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            }

            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

                GameObject pointerClickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (data.pointerPress == pointerClickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);

                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;

                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);
                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);

                data.dragging = false;
                data.pointerDrag = null;

                if (currentOverGo != data.pointerEnter)
                {
                    HandlePointerExitAndEnter(data, null);
                    HandlePointerExitAndEnter(data, currentOverGo);
                }
            }
        }

        private static void ProcessDrag(PointerEventData data)
        {
            if (data.pointerDrag == null || data.delta.sqrMagnitude <= 0f)
                return;

            if (!data.dragging && (!data.useDragThreshold
                || (data.pressPosition - data.position).sqrMagnitude >= DragThreshold * DragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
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

        private static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
                return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                        return t1.gameObject;
                }
            }
            return null;
        }

        private void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject hovered in m_Hovered.ToArray())
                    ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerExitHandler);
                m_Hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }

            if (data.pointerEnter == newEnterTarget)
                return;

            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null)
            {
                for (Transform t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                        break;
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    m_Hovered.Remove(t.gameObject);
                }
            }

            data.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                m_Hovered.Add(t.gameObject);
            }
        }
    }
}
