// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// On/off: a click or submit flips it (when active and interactable) and raises onValueChanged. In an active
    /// group, turning one on turns the others off, and the one that is on stays on.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        private ToggleGroup groupValue;
        internal bool on;

        public ToggleGroup group
        {
            get { return groupValue; }
            set
            {
                if (groupValue != null)
                    groupValue.toggles.Remove(this);
                groupValue = value;
                if (value == null)
                    return;
                value.toggles.Add(this);
                if (on && Grouped)
                    value.TurnOffAllBut(this, true);
            }
        }

        public bool isOn
        {
            get { return on; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private bool Grouped => groupValue != null && groupValue.isActiveAndEnabled && isActiveAndEnabled;

        private void Set(bool value, bool notify)
        {
            if (on == value || (!value && Grouped))
                return;
            on = value;
            if (value && Grouped)
                groupValue.TurnOffAllBut(this, notify);
            if (notify)
                onValueChanged.Invoke(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnSubmit(eventData);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (Usable)
                isOn = !isOn;
        }
    }
}
