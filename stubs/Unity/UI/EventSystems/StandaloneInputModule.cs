// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Turns the mouse (Input: position, left button) into pointer events each frame, on the layout of the last
    /// frame. Press: a press on something that cannot be selected deselects; pointer down goes to the first
    /// handler up from the hit object. Held and moved 10 px from the press: a drag of the first drag handler up
    /// from the pressed spot (the pressed object, if another, gets its pointer up then and no click). Release:
    /// pointer up, a click when released over the pressed object, then drop and end of a drag. Enter/exit: as
    /// the pointer comes onto and leaves the hit object and its parents.
    /// </summary>
    public class StandaloneInputModule : UIBehaviour
    {
        private const float DragDistance = 10f;

        [System.NonSerialized] private readonly PointerEventData pointer = new PointerEventData(null);
        [System.NonSerialized] private List<GameObject> hovered = new List<GameObject>();
        [System.NonSerialized] private GameObject pressed;
        [System.NonSerialized] private GameObject dragged;
        [System.NonSerialized] private bool dragging;
        [System.NonSerialized] private Vector2 pressPosition;
        [System.NonSerialized] private Vector2 lastPosition;

        internal void Process(EventSystem system)
        {
            pointer.position = Input.mousePosition;
            List<RaycastResult> hits = new List<RaycastResult>();
            system.RaycastWithCurrentLayout(pointer, hits);
            GameObject hit = hits.Count > 0 ? hits[0].gameObject : null;

            if (Input.GetMouseButtonDown(0))
                Press(system, hit);
            if (Input.GetMouseButtonUp(0))
                Release(hit);
            Hover(hit);
            if (dragged != null && pointer.position != lastPosition)
                Drag();
            lastPosition = pointer.position;
        }

        private void Press(EventSystem system, GameObject hit)
        {
            if (ExecuteEvents.Handler<ISelectHandler>(hit) != system.currentSelectedGameObject)
                system.SetSelectedGameObject(null, pointer);
            pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(hit, pointer, (h, d) => h.OnPointerDown(pointer))
                ?? ExecuteEvents.Handler<IPointerClickHandler>(hit);
            dragged = ExecuteEvents.Handler<IDragHandler>(hit);
            dragging = false;
            pressPosition = pointer.position;
        }

        private void Release(GameObject hit)
        {
            ExecuteEvents.Execute<IPointerUpHandler>(pressed, pointer, (h, d) => h.OnPointerUp(pointer));
            if (pressed != null && pressed == ExecuteEvents.Handler<IPointerClickHandler>(hit))
                ExecuteEvents.Execute(pressed, pointer, ExecuteEvents.pointerClickHandler);
            if (dragging)
            {
                ExecuteEvents.ExecuteHierarchy<IDropHandler>(hit, pointer, (h, d) => h.OnDrop(pointer));
                ExecuteEvents.Execute<IEndDragHandler>(dragged, pointer, (h, d) => h.OnEndDrag(pointer));
            }
            pressed = null;
            dragged = null;
            dragging = false;
        }

        private void Drag()
        {
            if (!dragging && (pointer.position - pressPosition).magnitude >= DragDistance)
            {
                ExecuteEvents.Execute<IBeginDragHandler>(dragged, pointer, (h, d) => h.OnBeginDrag(pointer));
                dragging = true;
            }
            if (!dragging)
                return;
            if (pressed != dragged)
            {
                ExecuteEvents.Execute<IPointerUpHandler>(pressed, pointer, (h, d) => h.OnPointerUp(pointer));
                pressed = null;
            }
            ExecuteEvents.Execute<IDragHandler>(dragged, pointer, (h, d) => h.OnDrag(pointer));
        }

        /// <summary>Exit for the objects the pointer left, then enter for those it came onto (each child first).</summary>
        private void Hover(GameObject hit)
        {
            List<GameObject> now = new List<GameObject>();
            for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
                now.Add(t.gameObject);
            foreach (GameObject go in hovered)
            {
                if (!now.Contains(go))
                    ExecuteEvents.Execute<IPointerExitHandler>(go, pointer, (h, d) => h.OnPointerExit(pointer));
            }
            foreach (GameObject go in now)
            {
                if (!hovered.Contains(go))
                    ExecuteEvents.Execute<IPointerEnterHandler>(go, pointer, (h, d) => h.OnPointerEnter(pointer));
            }
            hovered = now;
        }

        protected override void OnDisable()
        {
            Hover(null);
            pressed = null;
            dragged = null;
            dragging = false;
        }
    }
}
