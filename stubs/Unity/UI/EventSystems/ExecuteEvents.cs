// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Sends an event to the handlers on a GameObject (active and enabled components only), as Unity does.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if ((data as T) == null)
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
            return data as T;
        }

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler =
            (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler =
            (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler =
            (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler =
            (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler =
            (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IBeginDragHandler> beginDragHandler =
            (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IDragHandler> dragHandler =
            (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IEndDragHandler> endDragHandler =
            (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IDropHandler> dropHandler =
            (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<IScrollHandler> scrollHandler =
            (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        private static void GetEventList<T>(GameObject go, List<IEventSystemHandler> results) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
                return;
            foreach (Component component in go.GetComponents<Component>())
            {
                if (!(component is T))
                    continue;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                results.Add((IEventSystemHandler)component);
            }
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(target, handlers);
            foreach (IEventSystemHandler handler in handlers)
            {
                try
                {
                    functor((T)handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the first GameObject from root up the parents that can handle the event; returns it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(go, handlers);
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                    return t.gameObject;
            }
            return null;
        }
    }
}
