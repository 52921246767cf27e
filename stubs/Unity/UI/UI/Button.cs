// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Raises onClick on a click or a submit, only when active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSubmit(eventData);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (Usable)
                onClick.Invoke();
        }
    }
}
