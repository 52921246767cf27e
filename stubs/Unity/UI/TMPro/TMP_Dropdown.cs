// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A choice among options. Setting value (kept within the options) raises onValueChanged when it changes;
    /// SetValueWithoutNotify raises nothing; the caption shows the chosen option. A click or submit opens the
    /// list (IsExpanded) when active and interactable; Hide or disabling closes it. No list is built.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        private TMP_Text caption;
        private List<OptionData> optionList = new List<OptionData>();
        private int chosen;

        public RectTransform template { get; set; }
        public TMP_Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public bool IsExpanded { get; private set; }

        public TMP_Text captionText
        {
            get { return caption; }
            set { caption = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return optionList; }
            set { optionList = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return chosen; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool notify)
        {
            if (input == chosen || optionList.Count == 0)
                return;
            chosen = Mathf.Clamp(input, 0, optionList.Count - 1);
            RefreshShownValue();
            if (notify)
                onValueChanged.Invoke(chosen);
        }

        public void RefreshShownValue()
        {
            if (caption != null)
                caption.text = chosen >= 0 && chosen < optionList.Count ? optionList[chosen].text ?? string.Empty : string.Empty;
        }

        public void AddOptions(List<OptionData> options)
        {
            optionList.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
                optionList.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            optionList.Clear();
            chosen = 0;
            RefreshShownValue();
        }

        public void Show()
        {
            IsExpanded = IsExpanded || Usable;
        }

        /// <summary>
        /// Closes at once and changes no selection; TMP_Dropdown fades its list out before
        /// destroying it, so IsExpanded stays true meanwhile, and also selects the dropdown.
        /// </summary>
        public void Hide()
        {
            IsExpanded = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        protected override void OnDisable()
        {
            Hide();
        }
    }
}
