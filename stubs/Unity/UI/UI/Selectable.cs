// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A control's tints (kept as set; nothing is drawn).</summary>
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
    }

    /// <summary>Base of the controls: a press selects it when it is interactable.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None
        }

        public Transition transition { get; set; }
        public ColorBlock colors { get; set; }
        public Graphic targetGraphic { get; set; }

        private bool interactableFlag = true;

        /// <summary>Made not interactable while selected, it is deselected.</summary>
        public bool interactable
        {
            get { return interactableFlag; }
            set
            {
                interactableFlag = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>Active, enabled and interactable: it takes clicks and submits.</summary>
        internal bool Usable => isActiveAndEnabled && interactableFlag;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (interactableFlag && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
