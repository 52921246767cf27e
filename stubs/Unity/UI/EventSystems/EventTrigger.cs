// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity defines many more members; these three keep its first values.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit,
        PointerDown
    }

    /// <summary>Calls the callbacks of its entries for the pointer events they name.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        private void Call(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                // A null callback throws here; Unity's EventTrigger skips such an entry.
                if (entry.eventID == id)
                    entry.callback.Invoke(eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) { Call(EventTriggerType.PointerEnter, eventData); }
        public void OnPointerExit(PointerEventData eventData) { Call(EventTriggerType.PointerExit, eventData); }
        public void OnPointerDown(PointerEventData eventData) { Call(EventTriggerType.PointerDown, eventData); }
    }
}
