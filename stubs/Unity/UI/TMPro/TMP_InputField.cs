// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Editable text. Setting text (as typing does) raises onValueChanged; SetTextWithoutNotify raises nothing.
    /// A single-line field drops line breaks and tabs, an integer field what is not a digit (or a leading minus),
    /// and the character limit cuts the rest. The text component shows the text (asterisks for a password), the
    /// placeholder shows while it is empty. Selected or clicked, it takes input (isFocused) and raises onSelect;
    /// deselected, disabled or submitted (Enter) while taking input, it stops and raises onEndEdit (then onDeselect).
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard,
            IntegerNumber,
            EmailAddress,
            Password
        }

        public enum LineType
        {
            SingleLine
        }

        [Serializable]
        public class TextEvent : UnityEvent<string> { }

        private TMP_Text textComponentValue;
        private Graphic placeholderValue;
        private ContentType contentTypeValue;
        private string textValue = string.Empty;
        private int position;

        public RectTransform textViewport { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public Color caretColor { get; set; }
        public bool customCaretColor { get; set; }
        public Color selectionColor { get; set; }
        public float caretBlinkRate { get; set; }
        public int caretWidth { get; set; }
        public bool resetOnDeActivation { get; set; }
        public TextEvent onEndEdit { get; set; } = new TextEvent();
        public TextEvent onSelect { get; set; } = new TextEvent();
        public TextEvent onDeselect { get; set; } = new TextEvent();
        public TextEvent onValueChanged { get; set; } = new TextEvent();

        /// <summary>True while the field takes typed input.</summary>
        public bool isFocused { get; private set; }

        public TMP_Text textComponent
        {
            get { return textComponentValue; }
            set { textComponentValue = value; ForceLabelUpdate(); }
        }

        public Graphic placeholder
        {
            get { return placeholderValue; }
            set { placeholderValue = value; ForceLabelUpdate(); }
        }

        public ContentType contentType
        {
            get { return contentTypeValue; }
            set { contentTypeValue = value; ForceLabelUpdate(); }
        }

        /// <summary>Caret index in the text.</summary>
        public int stringPosition
        {
            get { return position; }
            set { position = Mathf.Clamp(value, 0, textValue.Length); }
        }

        public string text
        {
            get { return textValue; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool notify)
        {
            value = value ?? string.Empty;
            if (lineType == LineType.SingleLine)
                value = value.Replace("\n", "").Replace("\t", "");
            if (contentType == ContentType.IntegerNumber)
            {
                string kept = "";
                foreach (char ch in value)
                {
                    if ((ch >= '0' && ch <= '9') || (ch == '-' && kept.Length == 0))
                        kept += ch;
                }
                value = kept;
            }
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (value == textValue)
                return;
            textValue = value;
            position = value.Length;
            if (notify)
                onValueChanged.Invoke(value);
            ForceLabelUpdate();
        }

        public void ForceLabelUpdate()
        {
            if (textComponentValue != null)
                textComponentValue.text = contentType == ContentType.Password ? new string('*', textValue.Length) : textValue;
            if (placeholderValue != null)
                placeholderValue.enabled = textValue.Length == 0;
        }

        protected override void OnEnable()
        {
            ForceLabelUpdate();
        }

        protected override void OnDisable()
        {
            EndEdit();
        }

        public void ActivateInputField()
        {
            if (textComponentValue == null || !Usable || isFocused)
                return;
            isFocused = true;
            position = textValue.Length;
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        private void EndEdit()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(textValue);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            onSelect.Invoke(textValue);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            EndEdit();
            onDeselect.Invoke(textValue);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        /// <summary>Enter: ends the input of a focused field, starts it otherwise.</summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!Usable)
                return;
            if (isFocused)
                EndEdit();
            else
                ActivateInputField();
        }
    }
}
