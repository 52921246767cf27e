/*
 * Draws keyboard-focus visuals for uGUI controls. SelleRixSelectableFocusRing is added at most
 * once per Selectable through Ensure. It builds a hidden four-strip border just outside the
 * control and shows or hides it on select and deselect events, re-syncing with the EventSystem's
 * current selection whenever it is enabled. SelleRixTmpInputCaretOverlay is attached at most once
 * per TMP input field and draws its own white caret image in the text viewport. Each LateUpdate it
 * places the caret by measuring the preferred width of the text before the caret position. It
 * blinks on unscaled time, and the blink restarts whenever the value changes or the field is
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    [DisallowMultipleComponent]
    public sealed class SelleRixSelectableFocusRing : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// The ring extends this far beyond each side of the control, and each edge strip is this
        /// thick.
        /// </summary>
        private const float BorderWidth = 3f;

        private GameObject ringRoot;

        /// <summary>
        /// The selection tint is suppressed on every call, even when a ring already exists. The
        /// component check, together with DisallowMultipleComponent, keeps one ring per control.
        /// </summary>
        public static void Ensure(Selectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            SelleRixUgUiStyles.SuppressKeyboardSelectionTint(selectable);
            if (selectable.GetComponent<SelleRixSelectableFocusRing>() != null)
            {
                return;
            }

            selectable.gameObject.AddComponent<SelleRixSelectableFocusRing>();
        }

        /// <summary>
        /// The ring starts hidden. OnEnable follows Awake and then sets the real visibility from
        /// the current selection.
        /// </summary>
        private void Awake()
        {
            BuildRing();
            SetRingVisible(false);
        }

        private void OnEnable()
        {
            SelleRixUgUiStyles.SuppressKeyboardSelectionTint(GetComponent<Selectable>());
            // Select events are not delivered while the component is disabled, so visibility is
            // re-read from the EventSystem instead.
            RefreshFromEventSystem();
        }

        public void OnSelect(BaseEventData eventData)
        {
            SetRingVisible(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            SetRingVisible(false);
        }

        private void RefreshFromEventSystem()
        {
            var es = EventSystem.current;
            var selected = es != null ? es.currentSelectedGameObject : null;
            SetRingVisible(selected == gameObject);
        }

        private void SetRingVisible(bool visible)
        {
            if (ringRoot != null)
            {
                ringRoot.SetActive(visible);
            }
        }

        private void BuildRing()
        {
            ringRoot = new GameObject("FocusRing", typeof(RectTransform));
            ringRoot.transform.SetParent(transform, false);
            var ringRt = ringRoot.GetComponent<RectTransform>();
            ringRt.anchorMin = Vector2.zero;
            ringRt.anchorMax = Vector2.one;
            ringRt.offsetMin = new Vector2(-BorderWidth, -BorderWidth);
            ringRt.offsetMax = new Vector2(BorderWidth, BorderWidth);
            // As the last sibling, the ring draws after the control's other children and so
            // appears on top.
            ringRt.SetAsLastSibling();

            // Each strip is anchored to one side of the ring and offset inward by the border
            // width. For example, Top spans the full width from y = -3 to 0 below the ring's top
            // edge. Because the ring itself extends 3 units outward, each strip sits just outside
            // the control.
            var edges = new List<(string Name, Vector2 AnchorMin, Vector2 AnchorMax, Vector2 OffsetMin, Vector2 OffsetMax)>
            {
                ("Top", new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -BorderWidth), new Vector2(0f, 0f)),
                ("Bottom", new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, BorderWidth)),
                ("Left", new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(BorderWidth, 0f)),
                ("Right", new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(-BorderWidth, 0f), new Vector2(0f, 0f))
            };

            var focusColor = SelleRixUiTheme.KeyboardFocusRingColor;
            foreach (var edge in edges)
            {
                CreateEdge(ringRoot.transform, edge.Name, edge.AnchorMin, edge.AnchorMax, edge.OffsetMin, edge.OffsetMax, focusColor);
            }
        }

        private static void CreateEdge(
            Transform parent,
            string name,
            Vector2 anchorMin,
            Vector2 anchorMax,
            Vector2 offsetMin,
            Vector2 offsetMax,
            Color color)
        {
            var edgeRoot = new GameObject(name, typeof(RectTransform));
            edgeRoot.transform.SetParent(parent, false);
            var edgeRt = edgeRoot.GetComponent<RectTransform>();
            edgeRt.anchorMin = anchorMin;
            edgeRt.anchorMax = anchorMax;
            edgeRt.offsetMin = offsetMin;
            edgeRt.offsetMax = offsetMax;
            var image = edgeRoot.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(image, color);
            // Raycasts are disabled so the ring never takes clicks meant for the control.
            image.raycastTarget = false;
        }
    }

    /// <summary>
    /// Draws a caret image for a TMP input field, positioned from the input's string position and
    /// blinking while the field is focused and interactable.
    /// </summary>
    public sealed class SelleRixTmpInputCaretOverlay : MonoBehaviour
    {
        /// <summary>
        /// Half of a blink cycle: the caret is visible for 0.5 s, then hidden for 0.5 s.
        /// </summary>
        private const float BlinkInterval = 0.5f;

        private TMPro.TMP_InputField input;
        private RectTransform caretRt;
        private Image caretImage;
        private float blinkTimer;

        public static void Attach(TMPro.TMP_InputField inputField)
        {
            if (inputField == null)
            {
                return;
            }

            if (inputField.GetComponent<SelleRixTmpInputCaretOverlay>() != null)
            {
                return;
            }

            var overlay = inputField.gameObject.AddComponent<SelleRixTmpInputCaretOverlay>();
            overlay.Initialize(inputField);
        }

        private void Initialize(TMPro.TMP_InputField inputField)
        {
            input = inputField;
            // The text viewport is preferred, then the text component's rect. If neither exists,
            // no caret is built, and LateUpdate returns early because caretRt stays null.
            var viewport = input.textViewport != null ? input.textViewport : input.textComponent != null ? input.textComponent.rectTransform : null;
            if (viewport == null)
            {
                return;
            }

            var caretRoot = new GameObject("CaretOverlay", typeof(RectTransform));
            caretRoot.transform.SetParent(viewport, false);
            caretRt = caretRoot.GetComponent<RectTransform>();
            // The caret is anchored at the viewport's left-middle, so anchoredPosition.x is an
            // offset from the left edge.
            caretRt.anchorMin = new Vector2(0f, 0.5f);
            caretRt.anchorMax = new Vector2(0f, 0.5f);
            caretRt.pivot = new Vector2(0.5f, 0.5f);
            caretImage = caretRoot.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(caretImage, Color.white);
            caretImage.raycastTarget = false;
            caretRoot.transform.SetAsLastSibling();

            // Resetting the timer puts the caret in its visible phase right after typing or
            // selection.
            input.onValueChanged.AddListener(_ => blinkTimer = 0f);
            input.onSelect.AddListener(_ => blinkTimer = 0f);
        }

        private void LateUpdate()
        {
            if (input == null || caretRt == null || caretImage == null)
            {
                return;
            }

            if (!input.isFocused || !input.interactable)
            {
                caretImage.enabled = false;
                return;
            }

            var text = input.textComponent;
            if (text == null)
            {
                return;
            }

            // The caret is at least 3 units wide (wider if the DPI scale is larger) and 90% of the
            // font size tall, at least 12. For example, a font size of 30 gives a height of 27.
            var caretWidth = Mathf.Max(3f, MobileUiDpiScale.ComputeScale());
            var caretHeight = Mathf.Max(12f, text.fontSize * 0.9f);
            caretRt.sizeDelta = new Vector2(caretWidth, caretHeight);

            // The index is clamped to the input's text length; null text gives 0.
            var caretIndex = Mathf.Clamp(input.stringPosition, 0, input.text?.Length ?? 0);
            var localX = GetCaretLocalX(text, caretIndex);
            caretRt.anchoredPosition = new Vector2(localX, 0f);

            blinkTimer += Time.unscaledDeltaTime;
            // Even half-periods show the caret. For example, a timer of 0.7 gives floor(1.4) = 1,
            // so it is hidden, while 1.2 gives 2, so it is shown.
            caretImage.enabled = Mathf.FloorToInt(blinkTimer / BlinkInterval) % 2 == 0;
        }

        /// <summary>
        /// Returns the left offset of the text rect plus the unconstrained preferred width of the
        /// characters before the caret. An index of 0 or less returns just the left offset.
        /// </summary>
        private static float GetCaretLocalX(TMPro.TMP_Text text, int caretIndex)
        {
            var textLeft = text.rectTransform.offsetMin.x;
            if (caretIndex <= 0)
            {
                return textLeft;
            }

            var visibleText = (text.text ?? string.Empty).Substring(0, caretIndex);
            var preferred = text.GetPreferredValues(visibleText, 0f, 0f).x;
            return textLeft + preferred;
        }
    }
}
