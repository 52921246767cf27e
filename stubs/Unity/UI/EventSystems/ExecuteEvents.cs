// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Calls an event's handlers: the active, enabled components of an object that implement it.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        /// <summary>
        /// Only two functors here; Unity's ExecuteEvents also offers pointerEnter, pointerDown,
        /// drag, drop, select and others.
        /// </summary>
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        /// <summary>Calls every handler on target (an exception is logged, as the engine does); false if none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T h in handlers)
            {
                try
                {
                    functor(h, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the first object from root up its parents that handles the event; returns it.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = Handler<T>(root);
            Execute(handler, eventData, functor);
            return handler;
        }

        /// <summary>The first object from go up its parents that handles the event, or null.</summary>
        internal static GameObject Handler<T>(GameObject go) where T : IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                    return t.gameObject;
            }
            return null;
        }

        private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy)
                return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                if (c is T && (b == null || b.isActiveAndEnabled))
                    list.Add((T)(object)c);
            }
            return list;
        }
    }
}
