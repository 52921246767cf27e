/*
 * Builds Unity uGUI dialog hierarchies at runtime from code: an overlay canvas, a full-screen
 * panel, scroll areas, labels, buttons, integer and text fields, percent sliders, dropdowns, radio
 * rows and layout sections, each sized from a DialogLayoutMetrics value. Each creator makes new
 * GameObjects under a given parent with worldPositionStays false and gives them LayoutElement
 * sizes so the parent's layout group places them. When an input scope is passed, the creator
 * registers the new selectable or scroll rect with it. ApplyDialogMetrics and
 * ApplyOverlayPanelMetrics walk an already built hierarchy and re-apply sizes and font sizes by
 * matching GameObject names and component combinations, so the names used at creation decide what
 * a later resize touches. Dropdowns are sized in a separate step, ApplyDropdownLayout, once their
 * option count is known.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    public static class SelleRixUgUiDialogScaffold
    {
        /// <summary>
        /// Returned by CreateScrollArea: the stretched outer object, its ScrollRect, and the
        /// Content object that callers fill with rows.
        /// </summary>
        public struct ScrollAreaResult
        {
            public RectTransform ScrollRoot;
            public ScrollRect ScrollRect;
            public RectTransform Content;
        }

        /// <summary>
        /// Returned by CreateInsetScrollList. Root is the fixed-height container that
        /// SetInsetScrollListHeight resizes, and Content is where list rows are added.
        /// </summary>
        public struct InsetScrollListResult
        {
            public RectTransform Root;
            public RectTransform Content;
            public ScrollRect ScrollRect;
        }

        /// <summary>
        /// Returned by CreateRadioRow and passed back to ApplyRadioInteractable, which null-checks
        /// the Toggle and Label before using them.
        /// </summary>
        public struct RadioRowResult
        {
            public RectTransform Row;
            public Toggle Toggle;
            public TextMeshProUGUI Label;
        }

        /// <summary>
        /// Within this class it is used only as the slider handle's width in CreatePercentSlider,
        /// 20 units.
        /// </summary>
        public const float DropdownItemVerticalPadding = 20f;
        /// <summary>
        /// ConfigureScrollRect assigns this to every ScrollRect built here: the dialog scroll area,
        /// the dropdown template and the inset list. ScrollRect multiplies mouse-wheel deltas by
        /// it.
        /// </summary>
        public const float DialogScrollWheelSensitivity = 50f;

        /// <summary>
        /// The null-conditional call lets every creator take an optional scope; with a null scope,
        /// registration is skipped.
        /// </summary>
        public static void RegisterFocusable(SelleRixDialogInputScope scope, Selectable selectable)
            => scope?.RegisterFocusable(selectable);

        /// <summary>
        /// Same pattern as RegisterFocusable: a null scope means the scroll rect is not registered
        /// anywhere.
        /// </summary>
        public static void RegisterScrollRect(SelleRixDialogInputScope scope, ScrollRect scrollRect)
            => scope?.RegisterScrollRect(scrollRect);

        /// <summary>
        /// The shared hub is ensured first and only then is a scope attached to root; the scope
        /// returned by Attach is what callers pass into the creators below.
        /// </summary>
        public static SelleRixDialogInputScope EnsureInputScope(RectTransform root)
        {
            SelleRixDialogInputHub.EnsureExists();
            return SelleRixDialogInputScope.Attach(root);
        }

        /// <summary>
        /// Single place where the shared wheel sensitivity is applied, so changing
        /// DialogScrollWheelSensitivity affects all three scroll views built here.
        /// </summary>
        private static void ConfigureScrollRect(ScrollRect scrollRect)
        {
            if (scrollRect == null)
            {
                return;
            }

            scrollRect.scrollSensitivity = DialogScrollWheelSensitivity;
        }

        /// <summary>
        /// Reuses an existing Canvas, CanvasScaler or GraphicRaycaster on the host and adds only
        /// the ones that are absent, so repeated calls do not stack duplicate components. The
        /// render mode, sorting order and scaler settings are overwritten on every call. host is
        /// dereferenced without a check.
        /// </summary>
        public static Canvas EnsureOverlayCanvas(MonoBehaviour host, int sortingOrder = 100)
        {
            Canvas canvas = host.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = host.gameObject.AddComponent<Canvas>();
            }

            // Screen-space overlay canvases draw by sortingOrder, so the default of 100 draws
            // above overlay canvases with a lower order.
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;

            CanvasScaler scaler = host.GetComponent<CanvasScaler>();
            if (scaler == null)
            {
                scaler = host.gameObject.AddComponent<CanvasScaler>();
            }

            // ScaleWithScreenSize with a portrait 1080x1920 reference and match 0.5 blends the
            // width and height ratios geometrically. For example, on a 1080x2400 screen the ratios
            // are 1.0 and 1.25, so the scale is sqrt(1.0 × 1.25) ≈ 1.118.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;

            // Without a GraphicRaycaster on the canvas, pointer events never reach the buttons,
            // toggles and fields built under it.
            if (host.GetComponent<GraphicRaycaster>() == null)
            {
                host.gameObject.AddComponent<GraphicRaycaster>();
            }

            return canvas;
        }

        /// <summary>
        /// Stretches the panel to fill its parent exactly by using full anchors and zero offsets.
        /// The Image is a Graphic, so by default it also catches pointer raycasts over the whole
        /// panel area.
        /// </summary>
        public static RectTransform CreatePanelRoot(Transform canvasTransform, string name)
        {
            GameObject panelGo = new GameObject(name, typeof(RectTransform));
            RectTransform panelRt = panelGo.GetComponent<RectTransform>();
            panelRt.SetParent(canvasTransform, false);
            panelRt.anchorMin = Vector2.zero;
            panelRt.anchorMax = Vector2.one;
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;

            Image panelImage = panelGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplyPanelBackground(panelImage);

            return panelRt;
        }

        /// <summary>
        /// Builds a Scroll, Viewport and Content chain. Content is anchored to the parent's top
        /// edge with a top pivot, so as it grows taller it extends downward. Its ContentSizeFitter
        /// sets its height to the layout group's preferred height, which gives the ScrollRect
        /// something to scroll once that height exceeds the viewport.
        /// </summary>
        public static ScrollAreaResult CreateScrollArea(RectTransform parent, DialogLayoutMetrics metrics, string scrollName = "DialogScroll", bool useSettingsPadding = true, SelleRixDialogInputScope inputScope = null)
        {
            GameObject scrollGo = new GameObject(scrollName, typeof(RectTransform));
            RectTransform scrollRt = scrollGo.GetComponent<RectTransform>();
            scrollRt.SetParent(parent, false);
            scrollRt.anchorMin = Vector2.zero;
            scrollRt.anchorMax = Vector2.one;
            scrollRt.offsetMin = Vector2.zero;
            scrollRt.offsetMax = Vector2.zero;

            // Scrolling is vertical only. Clamped movement stops the content at its edges instead
            // of letting it spring back past them.
            ScrollRect scrollRect = scrollGo.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            ConfigureScrollRect(scrollRect);

            GameObject viewportGo = new GameObject("Viewport", typeof(RectTransform));
            RectTransform viewportRt = viewportGo.GetComponent<RectTransform>();
            viewportGo.transform.SetParent(scrollRt, false);
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            viewportRt.offsetMax = Vector2.zero;
            // The Image supplies the shape of the mask. Because showMaskGraphic is false, it clips
            // the content to the viewport but is not drawn itself.
            viewportGo.AddComponent<Mask>().showMaskGraphic = false;
            viewportGo.AddComponent<Image>().color = SelleRixUiTheme.PanelBackground;

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            RectTransform contentRt = contentGo.GetComponent<RectTransform>();
            contentRt.SetParent(viewportRt, false);
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.offsetMin = Vector2.zero;
            contentRt.offsetMax = Vector2.zero;

            VerticalLayoutGroup contentLayout = contentGo.AddComponent<VerticalLayoutGroup>();
            // RectOffset holds integers, so float metrics are rounded; for example, a horizontal
            // padding of 24.6 becomes 25. With settings padding off, the sides get zero and the
            // top and bottom get the rounded Spacing.
            if (useSettingsPadding)
            {
                contentLayout.padding = new RectOffset(
                    Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                    Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                    Mathf.RoundToInt(metrics.PanelPaddingTop),
                    Mathf.RoundToInt(metrics.PanelPaddingBottom));
            }
            else
            {
                // ApplyDialogMetrics later decides whether to replace the padding by checking
                // whether top or bottom is above zero, so the value set here also steers that
                // later pass.
                contentLayout.padding = new RectOffset(0, 0, Mathf.RoundToInt(metrics.Spacing), Mathf.RoundToInt(metrics.Spacing));
            }

            contentLayout.spacing = metrics.Spacing;
            contentLayout.childAlignment = TextAnchor.UpperCenter;
            // Child heights are not controlled by this group. In that mode the group reads each
            // child's actual rect height both for placement and for its own preferred height,
            // which is why SetLayoutHeight also resizes the rect directly.
            contentLayout.childControlWidth = true;
            contentLayout.childControlHeight = false;
            contentLayout.childForceExpandWidth = true;
            contentLayout.childForceExpandHeight = false;

            ContentSizeFitter fitter = contentGo.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Assigned only after both objects exist and are parented, so the ScrollRect's
            // viewport and content point at the final hierarchy.
            scrollRect.viewport = viewportRt;
            scrollRect.content = contentRt;

            RegisterScrollRect(inputScope, scrollRect);

            return new ScrollAreaResult
            {
                ScrollRoot = scrollRt,
                ScrollRect = scrollRect,
                Content = contentRt
            };
        }

        /// <summary>
        /// Re-applies metrics to a content object that already exists, such as one from
        /// CreateScrollArea. It updates the root's spacing and padding, walks every descendant,
        /// then forces an immediate rebuild. A null content does nothing.
        /// </summary>
        public static void ApplyDialogMetrics(RectTransform scrollContent, DialogLayoutMetrics metrics)
        {
            if (scrollContent == null)
            {
                return;
            }

            VerticalLayoutGroup contentLayout = scrollContent.GetComponent<VerticalLayoutGroup>();
            if (contentLayout != null)
            {
                contentLayout.spacing = metrics.Spacing;
                // Padding is replaced with the panel paddings whenever the current top or bottom
                // is above zero. A content padded with zeros on both top and bottom keeps that
                // padding.
                if (contentLayout.padding.top > 0 || contentLayout.padding.bottom > 0)
                {
                    contentLayout.padding = new RectOffset(
                        Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                        Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                        Mathf.RoundToInt(metrics.PanelPaddingTop),
                        Mathf.RoundToInt(metrics.PanelPaddingBottom));
                }
            }

            ApplyMetricsRecursive(scrollContent, metrics);
            // The rebuild runs now instead of at the end of the frame, so sizes and positions read
            // right after this call already reflect the new metrics.
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContent);
        }

        /// <summary>
        /// Same walk and rebuild as ApplyDialogMetrics, except that a VerticalLayoutGroup on the
        /// panel always gets the panel paddings, with no check of its current padding.
        /// </summary>
        public static void ApplyOverlayPanelMetrics(RectTransform panel, DialogLayoutMetrics metrics)
        {
            if (panel == null)
            {
                return;
            }

            VerticalLayoutGroup panelLayout = panel.GetComponent<VerticalLayoutGroup>();
            if (panelLayout != null)
            {
                panelLayout.spacing = metrics.Spacing;
                panelLayout.padding = new RectOffset(
                    Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                    Mathf.RoundToInt(metrics.PanelPaddingHorizontal),
                    Mathf.RoundToInt(metrics.PanelPaddingTop),
                    Mathf.RoundToInt(metrics.PanelPaddingBottom));
            }

            ApplyMetricsRecursive(panel, metrics);
            LayoutRebuilder.ForceRebuildLayoutImmediate(panel);
        }

        /// <summary>
        /// Depth-first walk over all descendants. The three name cases (TreeList, SaveKind rows,
        /// Message) are handled and then skip the component checks. For any other child, each
        /// matching component check applies in turn, so one child can get several updates, and the
        /// walk then descends into it.
        /// </summary>
        private static void ApplyMetricsRecursive(Transform parent, DialogLayoutMetrics metrics)
        {
            foreach (Transform child in parent)
            {
                string name = child.name;
                // Restores the list to TreeViewportHeight, the same height CreateInsetScrollList
                // gives a new list, and then continues into its rows.
                if (name == "TreeList")
                {
                    SetLayoutHeight(child, metrics.TreeViewportHeight);
                    ApplyMetricsRecursive(child, metrics);
                    continue;
                }

                // A SaveKind name prefix plus a horizontal group marks a radio row of the shape
                // CreateRadioRow builds. Its children are sized by ApplyRadioRowMetrics rather
                // than by recursing into them.
                if (name.StartsWith("SaveKind") && child.GetComponent<HorizontalLayoutGroup>() != null)
                {
                    ApplyRadioRowMetrics(child, metrics);
                    continue;
                }

                // The message gets a fixed height and the body font size. Its children are still
                // visited.
                if (name == "Message")
                {
                    SetLayoutHeight(child, metrics.MessageHeight);
                    TextMeshProUGUI messageLabel = child.GetComponent<TextMeshProUGUI>();
                    if (messageLabel != null)
                    {
                        messageLabel.fontSize = metrics.BodyFontSize;
                    }

                    ApplyMetricsRecursive(child, metrics);
                    continue;
                }

                // buttonComponent is kept for the label check below. That check skips text that
                // sits on the same object as a Button.
                Button buttonComponent = child.GetComponent<Button>();
                if (buttonComponent != null)
                {
                    ApplyButtonMetrics(buttonComponent, metrics);
                }

                // An input field gets the field height, and its text component gets the body font.
                // For fields from CreateTextFieldRow, this replaces the RadioFontSize set at
                // creation.
                TMP_InputField inputFieldComponent = child.GetComponent<TMP_InputField>();
                if (inputFieldComponent != null)
                {
                    SetLayoutHeight(child, metrics.InputFieldHeight);

                    if (inputFieldComponent.textComponent != null)
                    {
                        inputFieldComponent.textComponent.fontSize = metrics.BodyFontSize;
                    }
                }

                // Only the height is restored here. Dropdown fonts and the popup template are
                // sized by ApplyDropdownLayout.
                if (child.GetComponent<TMP_Dropdown>() != null)
                {
                    SetLayoutHeight(child, metrics.InputFieldHeight);
                }

                TextMeshProUGUI textComponent = child.GetComponent<TextMeshProUGUI>();
                // Only labels that carry a LayoutElement, as CreateLabel adds, are resized. Button
                // captions from CreateActionButton sit on a child without one, so this branch
                // leaves them to ApplyMenuActionButton.
                if (textComponent != null && buttonComponent == null)
                {
                    LayoutElement layout = child.GetComponent<LayoutElement>();
                    if (layout != null)
                    {
                        // The exact same title names as in CreateLabel. For example, a label named
                        // "Title" gets TitleRowHeight and TitleFontSize, and one named "NameLabel"
                        // gets LabelRowHeight and BodyFontSize.
                        bool isTitle = name == "Header" || name == "Title" || name == "MenuTitle";
                        float rowMinHeight = isTitle ? metrics.TitleRowHeight : metrics.LabelRowHeight;
                        layout.minHeight = rowMinHeight;
                        // A label whose flexibleHeight is exactly 1 keeps its preferred height and
                        // only has its minimum raised, so a label meant to stretch keeps doing so.
                        // Labels from CreateLabel keep the default flexible height and are reset.
                        if (!layout.flexibleHeight.Equals(1f))
                        {
                            layout.preferredHeight = rowMinHeight;
                        }

                        textComponent.fontSize = isTitle ? metrics.TitleFontSize : metrics.BodyFontSize;
                    }
                }

                // Only vertical groups that also have a ContentSizeFitter, as
                // CreateVerticalSection builds, get the metric spacing.
                VerticalLayoutGroup verticalLayout = child.GetComponent<VerticalLayoutGroup>();
                ContentSizeFitter fitter = child.GetComponent<ContentSizeFitter>();
                if (verticalLayout != null && fitter != null)
                {
                    verticalLayout.spacing = metrics.Spacing;
                }

                // Matches horizontal rows with a LayoutElement whose names end in "Row", such as
                // CreatePercentSlider's row. This replaces the slider row's fixed spacing of 12
                // with metrics.Spacing and resets the height to the field height.
                HorizontalLayoutGroup horizontalLayout = child.GetComponent<HorizontalLayoutGroup>();
                if (horizontalLayout != null && child.GetComponent<LayoutElement>() != null && name.EndsWith("Row"))
                {
                    SetLayoutHeight(child, metrics.InputFieldHeight);
                    horizontalLayout.spacing = metrics.Spacing;
                }

                ApplyMetricsRecursive(child, metrics);
            }
        }

        /// <summary>
        /// Null guard only; button sizing and fonts are delegated to MobileUiFontScale, the same
        /// call CreateActionButton makes.
        /// </summary>
        private static void ApplyButtonMetrics(Button button, DialogLayoutMetrics metrics)
        {
            if (button == null)
            {
                return;
            }

            MobileUiFontScale.ApplyMenuActionButton(button, metrics);
        }

        /// <summary>
        /// Mirrors the sizing in CreateRadioRow. The row height is the larger of the radio size and
        /// the label row height; for example, a radio size of 56 and a label row of 48 give 56.
        /// Find looks up the direct children named "Toggle" and "Label", and either one may be
        /// absent.
        /// </summary>
        private static void ApplyRadioRowMetrics(Transform row, DialogLayoutMetrics metrics)
        {
            float rowHeight = Mathf.Max(metrics.RadioButtonSize, metrics.LabelRowHeight);
            SetLayoutHeight(row, rowHeight);

            HorizontalLayoutGroup rowLayout = row.GetComponent<HorizontalLayoutGroup>();
            if (rowLayout != null)
            {
                rowLayout.childAlignment = TextAnchor.MiddleLeft;
                // With child heights controlled, the group applies the LayoutElement heights set
                // below to the toggle and label.
                rowLayout.childControlHeight = true;
                rowLayout.spacing = metrics.Spacing;
            }

            Transform toggle = row.Find("Toggle");
            if (toggle != null)
            {
                SetLayoutHeight(toggle, metrics.RadioButtonSize);
                LayoutElement toggleLayout = toggle.GetComponent<LayoutElement>();
                if (toggleLayout != null)
                {
                    toggleLayout.minWidth = metrics.RadioButtonSize;
                    toggleLayout.preferredWidth = metrics.RadioButtonSize;
                }
            }

            Transform label = row.Find("Label");
            if (label != null)
            {
                SetLayoutHeight(label, rowHeight);
                TextMeshProUGUI labelText = label.GetComponent<TextMeshProUGUI>();
                if (labelText != null)
                {
                    labelText.fontSize = metrics.RadioFontSize;
                    labelText.alignment = TextAlignmentOptions.Left;
                    SelleRixUgUiStyles.SetWordWrapping(labelText, false);
                }
            }
        }

        /// <summary>
        /// Adds a LayoutElement if needed, then fixes the minimum and preferred heights and sets
        /// flexible height to zero so a parent group will not stretch the target. It also sets the
        /// rect's own height, because groups that do not control child height, such as the scroll
        /// Content, read the rect size and not the LayoutElement.
        /// </summary>
        private static void SetLayoutHeight(Transform target, float height)
        {
            LayoutElement layout = target.GetComponent<LayoutElement>();
            if (layout == null)
            {
                layout = target.gameObject.AddComponent<LayoutElement>();
            }

            layout.minHeight = height;
            layout.preferredHeight = height;
            layout.flexibleHeight = 0f;

            RectTransform rt = target as RectTransform;
            if (rt != null)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }
        }

        /// <summary>
        /// The font size is set after ApplyTitleLabel, so the metric title size is the final value
        /// whatever the style call sets.
        /// </summary>
        public static TextMeshProUGUI CreateTitle(Transform parent, string name, string text, DialogLayoutMetrics metrics)
        {
            TextMeshProUGUI label = CreateLabel(parent, name, metrics, FontStyles.Bold);
            label.text = text;
            SelleRixUgUiStyles.ApplyTitleLabel(label);
            label.fontSize = metrics.TitleFontSize;
            return label;
        }

        /// <summary>
        /// CreateLabel's default centred alignment is kept, and the style comes from
        /// ApplyBodyLabel.
        /// </summary>
        public static TextMeshProUGUI CreateDimLabel(Transform parent, string name, string text, DialogLayoutMetrics metrics)
        {
            TextMeshProUGUI label = CreateLabel(parent, name, metrics, FontStyles.Normal);
            label.text = text;
            SelleRixUgUiStyles.ApplyBodyLabel(label);
            return label;
        }

        /// <summary>
        /// Left-aligned with the radio font size and the dim body colour. The row height still
        /// comes from CreateLabel, so it is LabelRowHeight unless the name is one of the title
        /// names.
        /// </summary>
        public static TextMeshProUGUI CreateRadioSizedLabel(Transform parent, string name, string text, DialogLayoutMetrics metrics)
        {
            TextMeshProUGUI label = CreateLabel(parent, name, metrics, FontStyles.Normal);
            label.text = text;
            label.color = SelleRixUiTheme.BodyTextDim;
            label.alignment = TextAlignmentOptions.Left;
            label.fontSize = metrics.RadioFontSize;
            return label;
        }

        /// <summary>
        /// The row height and font depend on the exact name: "Header", "Title" and "MenuTitle" get
        /// the title metrics, and all other names get the label and body metrics.
        /// ApplyMetricsRecursive uses the same list, so the two must be kept in step. The text
        /// starts empty.
        /// </summary>
        public static TextMeshProUGUI CreateLabel(Transform parent, string name, DialogLayoutMetrics metrics, FontStyles style, TextAlignmentOptions alignment = TextAlignmentOptions.Center)
        {
            GameObject labelGo = new GameObject(name, typeof(RectTransform));
            labelGo.transform.SetParent(parent, false);

            LayoutElement layout = labelGo.AddComponent<LayoutElement>();
            bool isTitle = name == "Header" || name == "Title" || name == "MenuTitle";
            float rowMinHeight = isTitle ? metrics.TitleRowHeight : metrics.LabelRowHeight;
            layout.minHeight = rowMinHeight;
            layout.preferredHeight = rowMinHeight;

            TextMeshProUGUI label = labelGo.AddComponent<TextMeshProUGUI>();
            label.fontSize = isTitle ? metrics.TitleFontSize : metrics.BodyFontSize;
            label.fontStyle = style;
            label.alignment = alignment;

            return label;
        }

        /// <summary>
        /// Builds a fixed-height button whose Image is the target graphic for state transitions,
        /// with a caption child stretched over the whole button. ApplyMenuActionButton is called
        /// after the caption exists. The button is registered with the scope last.
        /// </summary>
        public static Button CreateActionButton(Transform parent, string name, string label, Action onClick, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null)
        {
            GameObject buttonGo = new GameObject(name, typeof(RectTransform));
            buttonGo.transform.SetParent(parent, false);

            LayoutElement layout = buttonGo.AddComponent<LayoutElement>();
            layout.minHeight = metrics.ButtonHeight;
            layout.preferredHeight = metrics.ButtonHeight;
            layout.flexibleHeight = 0f;

            Image buttonImage = buttonGo.AddComponent<Image>();
            Button button = buttonGo.AddComponent<Button>();
            button.targetGraphic = buttonImage;
            // Because the listener wraps onClick with a null-conditional invoke, a null action
            // makes clicks do nothing rather than throw.
            button.onClick.AddListener(() => onClick?.Invoke());

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(buttonGo.transform, false);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;

            TextMeshProUGUI textComponent = textGo.AddComponent<TextMeshProUGUI>();
            textComponent.text = label;
            textComponent.alignment = TextAlignmentOptions.Center;

            MobileUiFontScale.ApplyMenuActionButton(button, metrics);

            RegisterFocusable(inputScope, button);

            return button;
        }

        /// <summary>
        /// Uses the GameObject name as the visible caption as well.
        /// </summary>
        public static Button CreateActionButton(Transform parent, string name, Action onClick, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null) =>
            CreateActionButton(parent, name, name, onClick, metrics, inputScope);

        /// <summary>
        /// GetComponentInChildren searches the button itself first and then its descendants, and
        /// updates the first text it finds. For CreateActionButton buttons this is the "Text"
        /// child. A null button or a missing text does nothing.
        /// </summary>
        public static void SetButtonLabel(Button button, string text)
        {
            if (button == null)
            {
                return;
            }

            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.text = text;
            }
        }

        /// <summary>
        /// Adds two siblings directly under parent, rowName+"Label" and rowName+"Input", without a
        /// wrapping row. So in a vertical group the label sits above the field.
        /// </summary>
        public static (TextMeshProUGUI Label, TMP_InputField Input) CreateIntegerField(Transform parent, string rowName, DialogLayoutMetrics metrics, UnityAction<string> onEndEdit = null, SelleRixDialogInputScope inputScope = null)
        {
            TextMeshProUGUI label = CreateLabel(parent, rowName + "Label", metrics, FontStyles.Normal, TextAlignmentOptions.Left);
            SelleRixUgUiStyles.ApplyBodyLabel(label);

            GameObject inputGo = new GameObject(rowName + "Input", typeof(RectTransform));
            inputGo.transform.SetParent(parent, false);

            LayoutElement layout = inputGo.AddComponent<LayoutElement>();
            layout.minHeight = metrics.InputFieldHeight;
            layout.preferredHeight = metrics.InputFieldHeight;

            Image inputImage = inputGo.AddComponent<Image>();
            inputImage.color = SelleRixUiTheme.FieldBackground;

            TMP_InputField input = inputGo.AddComponent<TMP_InputField>();
            // The IntegerNumber content type limits typing to digits and a leading minus sign. The
            // value still arrives as a string through onEndEdit.
            input.contentType = TMP_InputField.ContentType.IntegerNumber;
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.targetGraphic = inputImage;

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(inputGo.transform, false);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            // The text is inset 16 units from the sides and 8 from the top and bottom of the
            // field.
            textRt.offsetMin = new Vector2(16f, 8f);
            textRt.offsetMax = new Vector2(-16f, -8f);

            TextMeshProUGUI text = textGo.AddComponent<TextMeshProUGUI>();
            text.fontSize = metrics.BodyFontSize;
            text.alignment = TextAlignmentOptions.Left;

            input.textComponent = text;
            SelleRixUgUiStyles.ApplyInputField(input);

            if (onEndEdit != null)
            {
                input.onEndEdit.AddListener(onEndEdit);
            }

            RegisterFocusable(inputScope, input);

            return (label, input);
        }

        /// <summary>
        /// Adds a left-aligned label sibling and then a row holding the slider and a value label.
        /// Nothing here writes the slider value into the value label, so its text starts empty and
        /// any text must come from the caller.
        /// </summary>
        public static (TextMeshProUGUI Label, Slider Slider, TextMeshProUGUI ValueLabel) CreatePercentSlider(
            Transform parent,
            string rowName,
            DialogLayoutMetrics metrics,
            UnityAction<float> onValueChanged = null,
            SelleRixDialogInputScope inputScope = null)
        {
            TextMeshProUGUI label = CreateLabel(parent, rowName + "Label", metrics, FontStyles.Normal, TextAlignmentOptions.Left);
            SelleRixUgUiStyles.ApplyBodyLabel(label);

            GameObject rowGo = new GameObject(rowName + "Row", typeof(RectTransform));
            rowGo.transform.SetParent(parent, false);

            LayoutElement rowLayout = rowGo.AddComponent<LayoutElement>();
            rowLayout.minHeight = metrics.InputFieldHeight;
            rowLayout.preferredHeight = metrics.InputFieldHeight;

            HorizontalLayoutGroup rowHorizontal = rowGo.AddComponent<HorizontalLayoutGroup>();
            rowHorizontal.childAlignment = TextAnchor.MiddleLeft;
            // This fixed spacing of 12 lasts only until a metrics pass, which matches this row by
            // its "Row" suffix and applies metrics.Spacing.
            rowHorizontal.spacing = 12f;
            rowHorizontal.childControlWidth = true;
            rowHorizontal.childControlHeight = true;
            rowHorizontal.childForceExpandWidth = true;
            rowHorizontal.childForceExpandHeight = false;

            GameObject sliderGo = new GameObject(rowName + "Slider", typeof(RectTransform));
            sliderGo.transform.SetParent(rowGo.transform, false);

            // A flexible width lets the slider take spare row width, but never less than 120
            // units. The value label next to it asks for a fixed 64.
            LayoutElement sliderLayout = sliderGo.AddComponent<LayoutElement>();
            sliderLayout.flexibleWidth = 1f;
            sliderLayout.minWidth = 120f;
            sliderLayout.minHeight = metrics.InputFieldHeight;
            sliderLayout.preferredHeight = metrics.InputFieldHeight;

            Slider slider = sliderGo.AddComponent<Slider>();
            // The range is 0 to 100 in whole steps, so values arrive as percentages, for example
            // 40 and not 0.4.
            slider.minValue = 0f;
            slider.maxValue = 100f;
            slider.wholeNumbers = true;

            GameObject backgroundGo = new GameObject("Background", typeof(RectTransform));
            backgroundGo.transform.SetParent(sliderGo.transform, false);
            RectTransform backgroundRt = backgroundGo.GetComponent<RectTransform>();
            backgroundRt.anchorMin = Vector2.zero;
            backgroundRt.anchorMax = Vector2.one;
            backgroundRt.offsetMin = Vector2.zero;
            backgroundRt.offsetMax = Vector2.zero;
            Image backgroundImage = backgroundGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(backgroundImage, SelleRixUiTheme.FieldBackground);

            GameObject fillAreaGo = new GameObject("Fill Area", typeof(RectTransform));
            fillAreaGo.transform.SetParent(sliderGo.transform, false);
            RectTransform fillAreaRt = fillAreaGo.GetComponent<RectTransform>();
            // The fill area covers the middle half of the slider's height and is inset 8 units on
            // each side. The handle slide area uses the same 8-unit inset so the handle and the
            // fill end travel over the same span.
            fillAreaRt.anchorMin = new Vector2(0f, 0.25f);
            fillAreaRt.anchorMax = new Vector2(1f, 0.75f);
            fillAreaRt.offsetMin = new Vector2(8f, 0f);
            fillAreaRt.offsetMax = new Vector2(-8f, 0f);

            GameObject fillGo = new GameObject("Fill", typeof(RectTransform));
            fillGo.transform.SetParent(fillAreaGo.transform, false);
            RectTransform fillRt = fillGo.GetComponent<RectTransform>();
            fillRt.anchorMin = Vector2.zero;
            fillRt.anchorMax = Vector2.one;
            fillRt.offsetMin = Vector2.zero;
            fillRt.offsetMax = Vector2.zero;
            Image fillImage = fillGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(fillImage, SelleRixUiTheme.ButtonBackground);

            GameObject handleSlideArea = new GameObject("Handle Slide Area", typeof(RectTransform));
            handleSlideArea.transform.SetParent(sliderGo.transform, false);
            RectTransform handleAreaRt = handleSlideArea.GetComponent<RectTransform>();
            handleAreaRt.anchorMin = Vector2.zero;
            handleAreaRt.anchorMax = Vector2.one;
            handleAreaRt.offsetMin = new Vector2(8f, 0f);
            handleAreaRt.offsetMax = new Vector2(-8f, 0f);

            GameObject handleGo = new GameObject("Handle", typeof(RectTransform));
            handleGo.transform.SetParent(handleSlideArea.transform, false);
            RectTransform handleRt = handleGo.GetComponent<RectTransform>();
            handleRt.sizeDelta = new Vector2(DropdownItemVerticalPadding, 0f);
            Image handleImage = handleGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(handleImage, SelleRixUiTheme.BodyText);

            // The Slider rewrites the fill's horizontal anchorMax to the normalised value. For
            // example, at 40 the fill covers the left 40% of the fill area, and the handle's
            // horizontal anchors move to 0.4.
            slider.fillRect = fillRt;
            slider.handleRect = handleRt;
            slider.targetGraphic = handleImage;

            GameObject valueGo = new GameObject(rowName + "Value", typeof(RectTransform));
            valueGo.transform.SetParent(rowGo.transform, false);

            LayoutElement valueLayout = valueGo.AddComponent<LayoutElement>();
            valueLayout.minWidth = 64f;
            valueLayout.preferredWidth = 64f;
            valueLayout.minHeight = metrics.InputFieldHeight;
            valueLayout.preferredHeight = metrics.InputFieldHeight;

            TextMeshProUGUI valueLabel = valueGo.AddComponent<TextMeshProUGUI>();
            valueLabel.fontSize = metrics.BodyFontSize;
            valueLabel.alignment = TextAlignmentOptions.Right;
            SelleRixUgUiStyles.ApplyBodyLabel(valueLabel);

            if (onValueChanged != null)
            {
                slider.onValueChanged.AddListener(onValueChanged);
            }

            RegisterFocusable(inputScope, slider);

            return (label, slider, valueLabel);
        }

        /// <summary>
        /// One GameObject is the LayoutElement, the border Image and the TMP_InputField. Its
        /// Background child is inset 2 units, so the outer Image shows as a 2-unit border, and the
        /// input's target graphic is that inner fill. The text sits inside a TextArea that is
        /// clipped by a RectMask2D and acts as the input's text viewport.
        /// </summary>
        public static TMP_InputField CreateTextFieldRow(Transform parent, string name, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null)
        {
            float height = metrics.InputFieldHeight;
            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(parent, false);

            LayoutElement layout = row.AddComponent<LayoutElement>();
            layout.minHeight = height;
            layout.preferredHeight = height;
            layout.flexibleWidth = 1f;

            Image border = row.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(border, SelleRixUiTheme.FieldBorder);

            GameObject fillGo = new GameObject("Background", typeof(RectTransform));
            fillGo.transform.SetParent(row.transform, false);
            RectTransform fillRt = fillGo.GetComponent<RectTransform>();
            fillRt.anchorMin = Vector2.zero;
            fillRt.anchorMax = Vector2.one;
            fillRt.offsetMin = new Vector2(2f, 2f);
            fillRt.offsetMax = new Vector2(-2f, -2f);
            Image fill = fillGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(fill, SelleRixUiTheme.FieldBackground);

            GameObject textAreaGo = new GameObject("TextArea", typeof(RectTransform));
            textAreaGo.transform.SetParent(row.transform, false);
            RectTransform textAreaRt = textAreaGo.GetComponent<RectTransform>();
            textAreaRt.anchorMin = Vector2.zero;
            textAreaRt.anchorMax = Vector2.one;
            textAreaRt.offsetMin = new Vector2(4f, 1f);
            textAreaRt.offsetMax = new Vector2(-4f, -1f);
            textAreaGo.AddComponent<RectMask2D>();

            TMP_InputField input = row.AddComponent<TMP_InputField>();
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.targetGraphic = fill;
            input.textViewport = textAreaRt;

            GameObject textGo = new GameObject("Text", typeof(RectTransform));
            textGo.transform.SetParent(textAreaGo.transform, false);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = new Vector2(6f, 0f);
            textRt.offsetMax = new Vector2(-6f, 0f);

            TextMeshProUGUI text = textGo.AddComponent<TextMeshProUGUI>();
            // The radio font size is used at creation. A later ApplyDialogMetrics pass replaces it
            // with BodyFontSize because this row carries a TMP_InputField.
            text.fontSize = metrics.RadioFontSize;
            text.alignment = TextAlignmentOptions.Left;
            // With no wrapping and overflow allowed, long text runs past the text rect, and the
            // RectMask2D on TextArea clips what extends beyond it.
            SelleRixUgUiStyles.SetWordWrapping(text, false);
            text.overflowMode = TextOverflowModes.Overflow;
            // Clicks pass through the text to the input field's own graphic.
            text.raycastTarget = false;

            // The text component is assigned before the styling, focus-border and caret calls that
            // follow.
            input.textComponent = text;
            SelleRixUgUiStyles.ApplyInputField(input, border);
            SelleRixUgUiStyles.WireInputFieldFocusBorder(input, border);
            SelleRixTmpInputCaretOverlay.Attach(input);
            RegisterFocusable(inputScope, input);

            return input;
        }

        /// <summary>
        /// Builds the child hierarchy TMP_Dropdown works from: caption, arrow, and an inactive
        /// Template with a ScrollRect, a masked Viewport, a Content and one Item toggle that has a
        /// background and a label. The template RectTransform is also returned through templateRt
        /// for ApplyDropdownLayout. The LayoutElement is added empty, and ApplyDropdownLayout gives
        /// it its height.
        /// </summary>
        public static TMP_Dropdown CreateDropdown(Transform parent, string goName, DialogLayoutMetrics metrics, UnityAction<int> onChanged, out RectTransform templateRt, SelleRixDialogInputScope inputScope = null)
        {
            GameObject dropGo = new GameObject(goName, typeof(RectTransform));
            dropGo.transform.SetParent(parent, false);

            dropGo.AddComponent<LayoutElement>();

            Image image = dropGo.AddComponent<Image>();
            image.color = SelleRixUiTheme.FieldBackground;

            TMP_Dropdown dd = dropGo.AddComponent<TMP_Dropdown>();

            GameObject captionGo = new GameObject("Label", typeof(RectTransform));
            captionGo.transform.SetParent(dropGo.transform, false);
            RectTransform captionRt = captionGo.GetComponent<RectTransform>();
            captionRt.anchorMin = Vector2.zero;
            captionRt.anchorMax = Vector2.one;
            captionRt.offsetMin = new Vector2(16f, 6f);
            // The right offset of 36 leaves room for the 24-unit arrow, which sits 12 units in
            // from the right edge.
            captionRt.offsetMax = new Vector2(-36f, -6f);

            TextMeshProUGUI caption = captionGo.AddComponent<TextMeshProUGUI>();
            caption.color = SelleRixUiTheme.FieldText;
            caption.alignment = TextAlignmentOptions.Left;

            GameObject arrowGo = new GameObject("Arrow", typeof(RectTransform));
            arrowGo.transform.SetParent(dropGo.transform, false);
            RectTransform arrowRt = arrowGo.GetComponent<RectTransform>();
            arrowRt.anchorMin = new Vector2(1f, 0.5f);
            arrowRt.anchorMax = new Vector2(1f, 0.5f);
            arrowRt.pivot = new Vector2(1f, 0.5f);
            arrowRt.sizeDelta = new Vector2(24f, 24f);
            arrowRt.anchoredPosition = new Vector2(-12f, 0f);

            TextMeshProUGUI arrow = arrowGo.AddComponent<TextMeshProUGUI>();
            arrow.text = "▼";
            arrow.fontSize = metrics.BodyFontSize * 0.8f;
            arrow.color = SelleRixUiTheme.FieldText;
            arrow.alignment = TextAlignmentOptions.Center;

            GameObject templateGo = new GameObject("Template", typeof(RectTransform));
            templateGo.transform.SetParent(dropGo.transform, false);
            // The template starts inactive so it is not shown as part of the closed field.
            templateGo.SetActive(false);
            templateRt = templateGo.GetComponent<RectTransform>();
            // Anchored to the field's bottom edge with a top pivot, so the popup hangs below the
            // field, its top edge 2 units above the field's bottom edge.
            templateRt.anchorMin = new Vector2(0f, 0f);
            templateRt.anchorMax = new Vector2(1f, 0f);
            templateRt.pivot = new Vector2(0.5f, 1f);
            templateRt.anchoredPosition = new Vector2(0f, 2f);

            ScrollRect templateScroll = templateGo.AddComponent<ScrollRect>();
            templateScroll.horizontal = false;
            ConfigureScrollRect(templateScroll);

            GameObject viewportGo = new GameObject("Viewport", typeof(RectTransform));
            viewportGo.transform.SetParent(templateGo.transform, false);
            RectTransform viewportRt = viewportGo.GetComponent<RectTransform>();
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            viewportRt.offsetMax = Vector2.zero;
            viewportGo.AddComponent<Mask>().showMaskGraphic = false;
            viewportGo.AddComponent<Image>().color = SelleRixUiTheme.FieldBackground;

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            contentGo.transform.SetParent(viewportGo.transform, false);
            RectTransform contentRt = contentGo.GetComponent<RectTransform>();
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);

            GameObject itemGo = new GameObject("Item", typeof(RectTransform));
            itemGo.transform.SetParent(contentGo.transform, false);
            RectTransform itemRt = itemGo.GetComponent<RectTransform>();
            itemRt.anchorMin = new Vector2(0f, 1f);
            itemRt.anchorMax = new Vector2(1f, 1f);
            itemRt.pivot = new Vector2(0.5f, 1f);
            itemGo.AddComponent<Toggle>();

            GameObject itemImageGo = new GameObject("Item Background", typeof(RectTransform));
            itemImageGo.transform.SetParent(itemGo.transform, false);
            RectTransform itemImageRt = itemImageGo.GetComponent<RectTransform>();
            itemImageRt.anchorMin = Vector2.zero;
            itemImageRt.anchorMax = Vector2.one;
            itemImageRt.offsetMin = Vector2.zero;
            itemImageRt.offsetMax = Vector2.zero;
            Image itemImage = itemImageGo.AddComponent<Image>();
            itemImage.color = SelleRixUiTheme.FieldBackground;

            GameObject itemLabelGo = new GameObject("Item Label", typeof(RectTransform));
            itemLabelGo.transform.SetParent(itemGo.transform, false);
            RectTransform itemLabelRt = itemLabelGo.GetComponent<RectTransform>();
            itemLabelRt.anchorMin = Vector2.zero;
            itemLabelRt.anchorMax = Vector2.one;

            TextMeshProUGUI itemLabel = itemLabelGo.AddComponent<TextMeshProUGUI>();
            itemLabel.color = SelleRixUiTheme.FieldText;
            itemLabel.alignment = TextAlignmentOptions.Left;

            // These assignments tell the dropdown which objects are its template, caption, item
            // text and target graphic.
            dd.template = templateRt;
            dd.captionText = caption;
            dd.itemText = itemLabel;
            dd.targetGraphic = image;

            templateScroll.viewport = viewportRt;
            templateScroll.content = contentRt;

            dd.onValueChanged.AddListener(onChanged);
            SelleRixUgUiStyles.ApplyDropdown(dd);

            RegisterFocusable(inputScope, dd);

            return dd;
        }

        /// <summary>
        /// Finds the template parts by the names CreateDropdown used ("Viewport/Content/Item" and
        /// "Item Label") and skips any it cannot find. It sets the field height, sizes the template
        /// for optionCount items, and pads the caption and item labels vertically to centre the
        /// text. A null dropdown does nothing.
        /// </summary>
        public static void ApplyDropdownLayout(TMP_Dropdown dropdown, RectTransform templateRt, int optionCount, DialogLayoutMetrics metrics)
        {
            if (dropdown == null)
            {
                return;
            }

            Transform itemTransform = dropdown.template?.Find("Viewport/Content/Item");
            RectTransform itemRt = itemTransform != null ? itemTransform.GetComponent<RectTransform>() : null;
            RectTransform itemLabelRt = itemTransform?.Find("Item Label")?.GetComponent<RectTransform>();
            RectTransform templateContentRt = dropdown.template?.Find("Viewport/Content")?.GetComponent<RectTransform>();

            LayoutElement layout = dropdown.GetComponent<LayoutElement>();
            float itemH = MobileUiFontScale.ScaledDropdownItemHeight(metrics);
            float captionFont = metrics.BodyFontSize;
            float itemFont = metrics.BodyFontSize * 0.92f;
            float fieldH = metrics.InputFieldHeight;
            // The padding is half the space left after the font, with a floor of 6. For example,
            // with a body font of 30 and an item height of 60, the item font is 27.6 and the
            // padding is (60 − 27.6) / 2 = 16.2. With a field height of 72, the caption padding is
            // (72 − 30) / 2 = 21.
            float itemVPad = Mathf.Max(6f, (itemH - itemFont) * 0.5f);
            float captionVPad = Mathf.Max(6f, (fieldH - captionFont) * 0.5f);

            if (layout != null)
            {
                layout.minHeight = fieldH;
                layout.preferredHeight = fieldH;
            }

            if (templateRt != null)
            {
                // With the template stretched horizontally, the zero x keeps it as wide as the
                // field. Its height is one item per option; for example, 5 options at an item
                // height of 60 give 300, and 0 options give a height of 0.
                templateRt.sizeDelta = new Vector2(0f, optionCount * itemH);
            }

            if (templateContentRt != null)
            {
                templateContentRt.sizeDelta = new Vector2(0f, itemH);
            }

            if (itemRt != null)
            {
                itemRt.sizeDelta = new Vector2(0f, itemH);
            }

            TMP_Text caption = dropdown.captionText;
            if (caption != null)
            {
                caption.fontSize = captionFont;
                RectTransform captionRt = caption.rectTransform;
                if (captionRt != null)
                {
                    captionRt.offsetMin = new Vector2(16f, captionVPad);
                    captionRt.offsetMax = new Vector2(-36f, -captionVPad);
                }
            }

            if (dropdown.itemText != null)
            {
                dropdown.itemText.fontSize = itemFont;
            }

            if (itemLabelRt != null)
            {
                itemLabelRt.offsetMin = new Vector2(12f, itemVPad);
                itemLabelRt.offsetMax = new Vector2(-12f, -itemVPad);
            }
        }

        /// <summary>
        /// Builds a fixed-height bordered container with a Scroll child inset 2 units, a Viewport
        /// clipped by a RectMask2D, and a Content whose vertical group controls child widths and
        /// heights with spacing 2. In contrast to CreateScrollArea, list rows are sized from their
        /// layout elements rather than from their own rects.
        /// </summary>
        public static InsetScrollListResult CreateInsetScrollList(Transform parent, string name, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null)
        {
            float viewportHeight = metrics.TreeViewportHeight;
            GameObject container = new GameObject(name, typeof(RectTransform));
            container.transform.SetParent(parent, false);
            RectTransform containerRt = container.GetComponent<RectTransform>();

            LayoutElement layout = container.AddComponent<LayoutElement>();
            layout.minHeight = viewportHeight;
            layout.preferredHeight = viewportHeight;
            layout.flexibleHeight = 0f;

            Image border = container.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(border, SelleRixUiTheme.FieldBackground);

            GameObject scrollGo = new GameObject("Scroll", typeof(RectTransform));
            RectTransform scrollRt = scrollGo.GetComponent<RectTransform>();
            scrollRt.SetParent(container.transform, false);
            scrollRt.anchorMin = Vector2.zero;
            scrollRt.anchorMax = Vector2.one;
            scrollRt.offsetMin = new Vector2(2f, 2f);
            scrollRt.offsetMax = new Vector2(-2f, -2f);

            ScrollRect scrollRect = scrollGo.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            ConfigureScrollRect(scrollRect);

            GameObject viewportGo = new GameObject("Viewport", typeof(RectTransform));
            RectTransform viewportRt = viewportGo.GetComponent<RectTransform>();
            viewportGo.transform.SetParent(scrollRt, false);
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            viewportRt.offsetMax = Vector2.zero;
            // RectMask2D clips to the viewport's rectangle without a stencil mask; the Image only
            // gives the viewport its fill colour.
            viewportGo.AddComponent<RectMask2D>();
            Image viewportImage = viewportGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(viewportImage, SelleRixUiTheme.FieldBackground);

            GameObject contentGo = new GameObject("Content", typeof(RectTransform));
            RectTransform contentRt = contentGo.GetComponent<RectTransform>();
            contentRt.SetParent(viewportRt, false);
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.offsetMin = Vector2.zero;
            contentRt.offsetMax = Vector2.zero;

            VerticalLayoutGroup contentLayout = contentGo.AddComponent<VerticalLayoutGroup>();
            contentLayout.childAlignment = TextAnchor.UpperLeft;
            contentLayout.childControlWidth = true;
            contentLayout.childControlHeight = true;
            contentLayout.childForceExpandWidth = true;
            contentLayout.childForceExpandHeight = false;
            contentLayout.spacing = 2f;

            scrollRect.viewport = viewportRt;
            scrollRect.content = contentRt;

            InsetScrollListResult inset = new InsetScrollListResult
            {
                Root = containerRt,
                Content = contentRt,
                ScrollRect = scrollRect
            };

            // Going through SetInsetScrollListHeight also sets the container's own rect height and
            // rebuilds its layout at once, which the LayoutElement values above do not do.
            SetInsetScrollListHeight(inset, viewportHeight);

            RegisterScrollRect(inputScope, scrollRect);

            return inset;
        }

        /// <summary>
        /// Lets callers resize the list later. The struct is passed by value, but it holds
        /// references, so the changes land on the real container. A null Root does nothing, and a
        /// LayoutElement is added if the container has none. The rebuild covers the container's own
        /// subtree.
        /// </summary>
        public static void SetInsetScrollListHeight(InsetScrollListResult inset, float height)
        {
            if (inset.Root == null)
            {
                return;
            }

            LayoutElement layout = inset.Root.GetComponent<LayoutElement>();
            if (layout == null)
            {
                layout = inset.Root.gameObject.AddComponent<LayoutElement>();
            }

            layout.minHeight = height;
            layout.preferredHeight = height;
            layout.flexibleHeight = 0f;
            inset.Root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            LayoutRebuilder.ForceRebuildLayoutImmediate(inset.Root);
        }

        /// <summary>
        /// Builds a horizontal row holding a "Toggle" (a ring Image with a filled "Dot" as its
        /// checkmark) and a flexible "Label". These child names are what ApplyRadioRowMetrics looks
        /// up. During metrics passes, only rows whose name starts with "SaveKind" get that
        /// handling; other rows are matched by the generic checks.
        /// </summary>
        public static RadioRowResult CreateRadioRow(Transform parent, string name, string labelText, ToggleGroup group, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null)
        {
            float radioSize = metrics.RadioButtonSize;
            float labelFont = metrics.RadioFontSize;
            // The row is tall enough for whichever is larger, the radio button or a label row.
            float rowHeight = Mathf.Max(metrics.LabelRowHeight, radioSize);

            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(parent, false);

            LayoutElement rowLayout = row.AddComponent<LayoutElement>();
            rowLayout.minHeight = rowHeight;
            rowLayout.preferredHeight = rowHeight;
            rowLayout.minWidth = 0f;
            rowLayout.flexibleWidth = 1f;

            HorizontalLayoutGroup rowHorizontal = row.AddComponent<HorizontalLayoutGroup>();
            rowHorizontal.spacing = metrics.Spacing;
            rowHorizontal.padding = new RectOffset(0, 0, 0, 0);
            rowHorizontal.childAlignment = TextAnchor.MiddleLeft;
            rowHorizontal.childControlWidth = true;
            rowHorizontal.childControlHeight = true;
            rowHorizontal.childForceExpandWidth = false;
            rowHorizontal.childForceExpandHeight = false;

            GameObject toggleGo = new GameObject("Toggle", typeof(RectTransform));
            toggleGo.transform.SetParent(row.transform, false);
            LayoutElement toggleLayout = toggleGo.AddComponent<LayoutElement>();
            toggleLayout.minWidth = radioSize;
            toggleLayout.preferredWidth = radioSize;
            toggleLayout.minHeight = radioSize;
            toggleLayout.preferredHeight = radioSize;
            toggleLayout.flexibleWidth = 0f;
            toggleLayout.flexibleHeight = 0f;

            Image ringImage = toggleGo.AddComponent<Image>();
            ringImage.sprite = SelleRixUgUiStyles.GetCircleRingSprite(64, 4);
            ringImage.type = Image.Type.Simple;
            ringImage.preserveAspect = true;
            ringImage.color = SelleRixUiTheme.BodyText;

            Toggle toggle = toggleGo.AddComponent<Toggle>();
            // Toggles that share one ToggleGroup are mutually exclusive, so turning one on turns
            // the others in the group off.
            toggle.group = group;
            toggle.targetGraphic = ringImage;
            // With transition None, the Selectable never tints the ring by state, so the colours
            // set here and in ApplyRadioInteractable are the only ones shown.
            toggle.transition = Selectable.Transition.None;

            // The dot is 42% of the radio size; for example, a size of 56 gives a 23.52-unit dot
            // centred in the ring. The dot's size is set only here.
            float dotDiameter = radioSize * 0.42f;
            GameObject dotGo = new GameObject("Dot", typeof(RectTransform));
            dotGo.transform.SetParent(toggleGo.transform, false);
            RectTransform dotRt = dotGo.GetComponent<RectTransform>();
            dotRt.anchorMin = new Vector2(0.5f, 0.5f);
            dotRt.anchorMax = new Vector2(0.5f, 0.5f);
            dotRt.pivot = new Vector2(0.5f, 0.5f);
            dotRt.sizeDelta = new Vector2(dotDiameter, dotDiameter);
            dotRt.anchoredPosition = Vector2.zero;

            Image checkmark = dotGo.AddComponent<Image>();
            checkmark.sprite = SelleRixUgUiStyles.GetFilledCircleSprite(64);
            checkmark.type = Image.Type.Simple;
            checkmark.preserveAspect = true;
            checkmark.color = SelleRixUiTheme.BodyText;
            checkmark.raycastTarget = false;

            toggle.graphic = checkmark;

            GameObject label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(row.transform, false);

            LayoutElement labelLayout = label.AddComponent<LayoutElement>();
            labelLayout.flexibleWidth = 1f;
            labelLayout.minWidth = 0f;
            labelLayout.minHeight = rowHeight;
            labelLayout.preferredHeight = rowHeight;

            TextMeshProUGUI labelComponent = label.AddComponent<TextMeshProUGUI>();
            labelComponent.text = labelText;
            labelComponent.fontSize = labelFont;
            labelComponent.color = SelleRixUiTheme.BodyText;
            labelComponent.alignment = TextAlignmentOptions.Left;
            SelleRixUgUiStyles.SetWordWrapping(labelComponent, false);
            labelComponent.overflowMode = TextOverflowModes.Overflow;
            // The label ignores raycasts, and the row has no Graphic of its own, so only taps
            // inside the toggle's ring area select the option.
            labelComponent.raycastTarget = false;

            RegisterFocusable(inputScope, toggle);

            return new RadioRowResult
            {
                Row = row.GetComponent<RectTransform>(),
                Toggle = toggle,
                Label = labelComponent
            };
        }

        /// <summary>
        /// One colour is applied to the ring, the dot and the label: the body text colour when
        /// enabled and RadioOptionDisabled when not. This is needed because the toggle's own
        /// transition is off. Setting interactable blocks input but leaves isOn unchanged. Each
        /// field is null-checked.
        /// </summary>
        public static void ApplyRadioInteractable(RadioRowResult row, bool interactable)
        {
            Color labelColor = interactable
                ? SelleRixUiTheme.BodyText
                : SelleRixUiTheme.RadioOptionDisabled;

            if (row.Toggle != null)
            {
                row.Toggle.interactable = interactable;
                // The type patterns skip colouring when the graphics are not Images, for example
                // when a toggle was built elsewhere.
                if (row.Toggle.targetGraphic is Image ringImage)
                {
                    ringImage.color = labelColor;
                }

                if (row.Toggle.graphic is Image dotImage)
                {
                    dotImage.color = labelColor;
                }
            }

            if (row.Label != null)
            {
                row.Label.color = labelColor;
            }
        }

        /// <summary>
        /// The group controls child widths but not heights, and the ContentSizeFitter sizes the
        /// section to the sum of its children's rect heights plus spacing. Because it has both
        /// components, ApplyMetricsRecursive later refreshes its spacing. Its width comes from
        /// whatever parent group controls it.
        /// </summary>
        public static GameObject CreateVerticalSection(Transform parent, string name, DialogLayoutMetrics metrics, TextAnchor alignment = TextAnchor.UpperCenter)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            VerticalLayoutGroup layout = go.AddComponent<VerticalLayoutGroup>();
            layout.spacing = metrics.Spacing;
            layout.childAlignment = alignment;
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = true;
            ContentSizeFitter fitter = go.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return go;
        }

        /// <summary>
        /// Children are sized by their layout elements, and their width is not forced to expand.
        /// childForceExpandHeight keeps Unity's default of true, so children whose height is
        /// controlled fill the row height set by the LayoutElement. If the row's name ends in
        /// "Row", metrics passes reset it to the field height and metric spacing.
        /// </summary>
        public static RectTransform CreateHorizontalRow(Transform parent, string name, DialogLayoutMetrics metrics)
        {
            GameObject row = new GameObject(name, typeof(RectTransform));
            row.transform.SetParent(parent, false);

            HorizontalLayoutGroup layout = row.AddComponent<HorizontalLayoutGroup>();
            layout.spacing = metrics.Spacing;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;

            LayoutElement rowLayout = row.AddComponent<LayoutElement>();
            rowLayout.minHeight = metrics.InputFieldHeight;
            rowLayout.preferredHeight = metrics.InputFieldHeight;

            return row.GetComponent<RectTransform>();
        }
    }
}
