/*
 * Builds and drives the in-game message strip under the upper menu canvas. A static entry point
 * either finds the existing bar or creates one, then rebinds it to the dispatcher. The bar holds
 * two sibling areas: an editable TMP input field for Hexcreator mode, and a read-only scrolling
 * label for other modes with an optional game-list progress dropdown. RefreshFromGame resolves the
 * caption, writes it to both areas and then fits the text. Fitting runs again in LateUpdate after
 * screen-size changes or refreshes, because rect widths are only valid once layout has run.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class GameMessageBarController : MonoBehaviour
    {
        /// <summary>
        /// Translucent fill behind the two scroll edge buttons, so they read as tappable zones over
        /// the message band.
        /// </summary>
        private static readonly Color EdgeZoneTint = new Color(0f, 0f, 0f, 0.12f);

        /// <summary>
        /// Dispatcher every lookup goes through: game logic, mode, list and competition sessions,
        /// and settings. Null-tolerant reads let the bar survive a missing dispatcher.
        /// </summary>
        private DispatcherScript disp;
        private RectTransform barRect;
        private Image barBackground;
        private GameObject playerRoot;
        private GameObject editorRoot;
        private ScrollRect readOnlyScroll;
        private RectTransform readOnlyContent;
        private RectTransform readOnlyLabelRt;
        private TextMeshProUGUI readOnlyLabel;
        private GameObject scrollLeftZone;
        private GameObject scrollRightZone;
        private RectTransform readOnlyScrollRt;
        private RectTransform editorTextAreaRt;
        private TMP_InputField inputField;
        /// <summary>
        /// Set while RefreshFromGame writes text into the input field, so OnInputChanged does not
        /// write that displayed text back into the game's msg.
        /// </summary>
        private bool suppressCallback;
        /// <summary>
        /// Set to ask LateUpdate for one more RefreshMessageFit, once this frame's layout has
        /// produced real widths.
        /// </summary>
        private bool pendingFitRefresh;
        /// <summary>
        /// Screen size at the last ApplyLayout, which Update compares against to detect a resize.
        /// </summary>
        private Int32 lastScreenWidth;
        private Int32 lastScreenHeight;
        /// <summary>
        /// Competition status shown instead of the game message while a competition is active. Null
        /// means no override; whitespace-only input is stored as null.
        /// </summary>
        private String competitionStatusOverride;
        private String gameListStatusOverride;
        private String gameListProgressOverride;
        /// <summary>
        /// Layout generation of the child hierarchy. When builtTextAreaStructureVersion differs,
        /// EnsureTextAreaStructure tears down and rebuilds all children.
        /// </summary>
        private const Int32 TextAreaStructureVersion = 14;
        private Int32 builtTextAreaStructureVersion;
        private GameObject progressRoot;
        private TMP_Dropdown progressDropdown;
        private RectTransform progressDropdownTemplateRt;
        /// <summary>
        /// Set during RefreshProgressDropdown, so rebuilding the options does not call SelectGame
        /// on the list session.
        /// </summary>
        private Boolean suppressProgressDropdownCallback;

        /// <summary>
        /// Returns the single bar under the dispatcher's upper menu, or null if the dispatcher or a
        /// target canvas is missing. The search includes inactive children, so a hidden bar is
        /// reused, not duplicated. A reused bar is moved under the current canvas if needed and
        /// rebound. A new one is created and built. Both paths then go through PlaceBelowOverlays
        /// for its sibling placement.
        /// </summary>
        public static GameMessageBarController EnsureOn(DispatcherScript dispatcher)
        {
            if (dispatcher == null)
            {
                return null;
            }

            RectTransform parent = FindMenuCanvasRect(dispatcher);
            if (parent == null)
            {
                return null;
            }

            GameMessageBarController existing =
                dispatcher.UpperMenuControllerGO.GetComponentInChildren<GameMessageBarController>(true);
            if (existing != null)
            {
                if (existing.transform.parent != parent)
                {
                    existing.transform.SetParent(parent, false);
                }

                existing.Rebind(dispatcher);
                AwardsBarController.PlaceBelowOverlays(
                    existing.transform,
                    parent);
                return existing;
            }

            GameObject go = new GameObject("GameMessageBar", typeof(RectTransform));
            go.layer = 5; // UI
            go.transform.SetParent(parent, false);

            GameMessageBarController controller =
                go.AddComponent<GameMessageBarController>();
            controller.Build(dispatcher);
            AwardsBarController.PlaceBelowOverlays(
                go.transform,
                parent);
            return controller;
        }

        /// <summary>
        /// Creates the bar on demand even when hiding it, so a later call that shows it finds an
        /// already-built bar.
        /// </summary>
        public static void SetBarVisible(
            DispatcherScript dispatcher,
            Boolean visible)
        {
            GameMessageBarController bar = EnsureOn(dispatcher);
            if (bar != null)
            {
                bar.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Prefers the first Canvas under the upper menu object, inactive ones included. It falls
        /// back to the menu object's own RectTransform, which may itself be null.
        /// </summary>
        private static RectTransform FindMenuCanvasRect(DispatcherScript dispatcher)
        {
            if (dispatcher?.UpperMenuControllerGO == null)
            {
                return null;
            }

            Canvas subCanvas =
                dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (subCanvas != null)
            {
                return subCanvas.GetComponent<RectTransform>();
            }

            return dispatcher.UpperMenuControllerGO.GetComponent<RectTransform>();
        }

        /// <summary>
        /// One-time setup for a freshly added component. Layout comes first so barRect has its
        /// anchors before the children are stretched into it. The background Image sits on the bar
        /// itself, not on a child, so EnsureTextAreaStructure's child teardown never removes it.
        /// Recording the structure version before BuildTextAreas stops the later refresh calls from
        /// rebuilding straight away.
        /// </summary>
        private void Build(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            barRect = GetComponent<RectTransform>();
            ApplyLayout();

            barBackground = gameObject.AddComponent<Image>();
            barBackground.raycastTarget = false;

            builtTextAreaStructureVersion = TextAreaStructureVersion;
            BuildTextAreas();
            RefreshMode();
            RefreshFromGame();
        }

        /// <summary>
        /// Skips the rebuild when every key reference exists and the version matches. Otherwise it
        /// destroys all children and builds them again. Unity's Destroy takes effect at the end of
        /// the frame, so the old children coexist with the new ones until then. The references are
        /// cleared first so nothing points at the doomed objects.
        /// </summary>
        private void EnsureTextAreaStructure()
        {
            if (readOnlyScroll != null
                && inputField != null
                && editorTextAreaRt != null
                && readOnlyLabelRt != null
                && builtTextAreaStructureVersion == TextAreaStructureVersion)
            {
                return;
            }

            // Iterates from the last child down so the indices stay valid while children are being
            // destroyed.
            for (Int32 i = transform.childCount - 1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }

            readOnlyScroll = null;
            inputField = null;
            progressRoot = null;
            progressDropdown = null;
            progressDropdownTemplateRt = null;
            builtTextAreaStructureVersion = TextAreaStructureVersion;

            BuildTextAreas();
        }

        private void BuildTextAreas()
        {
            BuildPlayerArea();
            BuildEditorArea();
        }

        /// <summary>
        /// Player layout: a message band holding a clipped horizontal scroll view with a left and a
        /// right arrow button at its edges, plus a separate progress zone for the game-list
        /// dropdown. The edge zones and the progress zone start hidden. ApplyPlayerFit and
        /// RefreshFromGame turn them on when needed.
        /// </summary>
        private void BuildPlayerArea()
        {
            playerRoot = CreateChildRect("PlayerRoot", transform);
            // Insets of 10 left, 2 bottom, 8 right and 2 top inside the bar. StretchRect turns the
            // right and top values into negative offsetMax.
            StretchRect(
                playerRoot.GetComponent<RectTransform>(),
                10f,
                2f,
                8f,
                2f);

            GameObject bandRoot = CreateChildRect("MessageBand", playerRoot.transform);
            RectTransform bandRt = bandRoot.GetComponent<RectTransform>();
            SetMessageBandAnchors(bandRt);

            scrollLeftZone = CreateEdgeZone(
                bandRoot.transform,
                "ScrollLeftZone",
                new Vector2(0f, 0f),
                new Vector2(GameMessageBarTextFit.EdgeZoneWidthPercent, 1f),
                "‹",
                () => ScrollReadOnly(forward: false),
                out _);

            // The scroll view first spans the whole band. ApplyPlayerFit narrows it to leave room
            // for the edge zones only when the text overflows.
            GameObject scrollGo = CreateChildRect("ReadOnlyScroll", bandRoot.transform);
            readOnlyScrollRt = scrollGo.GetComponent<RectTransform>();
            SetCenterBandAnchors(readOnlyScrollRt, edgeZonesVisible: false);
            readOnlyScroll = scrollGo.AddComponent<ScrollRect>();
            ConfigureHorizontalScroll(readOnlyScroll);

            GameObject viewportGo = CreateChildRect("Viewport", scrollGo.transform);
            RectTransform viewportRt = viewportGo.GetComponent<RectTransform>();
            StretchRect(viewportRt, 0f, 0f, 0f, 0f);
            // A clear but raycast-enabled image, so the viewport area can receive pointer events
            // for the ScrollRect while drawing nothing. RectMask2D clips the label to the
            // viewport.
            Image viewportImage = viewportGo.AddComponent<Image>();
            viewportImage.color = Color.clear;
            viewportImage.raycastTarget = true;
            viewportGo.AddComponent<RectMask2D>();

            GameObject contentGo = CreateChildRect("Content", viewportGo.transform);
            readOnlyContent = contentGo.GetComponent<RectTransform>();
            // Content is anchored to the left edge with zero width, and SetContentWidth sizes it
            // later. With a left pivot, anchoredPosition.x of 0 shows the start of the text, and
            // negative x values reveal text further right, which is what ScrollReadOnly relies on.
            readOnlyContent.anchorMin = new Vector2(0f, 0f);
            readOnlyContent.anchorMax = new Vector2(0f, 1f);
            readOnlyContent.pivot = new Vector2(0f, 0.5f);
            readOnlyContent.anchoredPosition = Vector2.zero;
            readOnlyContent.offsetMin = Vector2.zero;
            readOnlyContent.offsetMax = Vector2.zero;

            GameObject labelGo = CreateChildRect("ReadOnlyLabel", contentGo.transform);
            readOnlyLabelRt = labelGo.GetComponent<RectTransform>();
            readOnlyLabelRt.anchorMin = new Vector2(0f, 0f);
            readOnlyLabelRt.anchorMax = new Vector2(0f, 1f);
            readOnlyLabelRt.pivot = new Vector2(0f, 0.5f);
            readOnlyLabelRt.anchoredPosition = Vector2.zero;
            readOnlyLabelRt.offsetMin = Vector2.zero;
            readOnlyLabelRt.offsetMax = Vector2.zero;
            readOnlyLabel = labelGo.AddComponent<TextMeshProUGUI>();
            readOnlyLabel.raycastTarget = false;
            // The label's font size range comes from GameMessageBarTextFit. ApplyPlayerFit may
            // later pin it to the minimum.
            GameMessageBarTextFit.ApplyAutoSizeRange(readOnlyLabel);

            readOnlyScroll.viewport = viewportRt;
            readOnlyScroll.content = readOnlyContent;

            scrollRightZone = CreateEdgeZone(
                bandRoot.transform,
                "ScrollRightZone",
                new Vector2(0.9f, 0f),
                new Vector2(1f, 1f),
                "›",
                () => ScrollReadOnly(forward: true),
                out _);

            // The progress zone is a sibling of the message band inside playerRoot, spanning the
            // horizontal fractions defined in GameMessageBarTextFit. It stays inactive until a
            // game list with at least one game is running.
            progressRoot = CreateChildRect("ProgressZone", playerRoot.transform);
            RectTransform progressRt = progressRoot.GetComponent<RectTransform>();
            progressRt.anchorMin = new Vector2(GameMessageBarTextFit.ProgressZoneStartPercent, 0f);
            progressRt.anchorMax = new Vector2(GameMessageBarTextFit.ProgressZoneEndPercent, 1f);
            progressRt.offsetMin = Vector2.zero;
            progressRt.offsetMax = Vector2.zero;
            progressDropdown = CreateProgressDropdown(
                progressRoot.transform,
                out progressDropdownTemplateRt);
            progressRoot.SetActive(false);
        }

        /// <summary>
        /// Assembles a TMP_Dropdown from code: a framed caption with a ▼ arrow, and an inactive
        /// Template that TMP_Dropdown clones into a popup list. The template hierarchy is
        /// Viewport/Content/Item, and the Item holds a Toggle, a background and a label.
        /// RefreshProgressDropdown looks the item up by that path, so renaming these objects breaks
        /// the item resizing there. Options start empty.
        /// </summary>
        private TMP_Dropdown CreateProgressDropdown(
            Transform parent,
            out RectTransform templateRt)
        {
            GameObject dropdownGo = CreateChildRect(
                "ProgressDropdown",
                parent);
            StretchRect(
                dropdownGo.GetComponent<RectTransform>(),
                2f,
                1f,
                2f,
                1f);

            Image frameImage = dropdownGo.AddComponent<Image>();
            frameImage.color = new Color(1f, 1f, 1f, 0.45f);

            TMP_Dropdown dropdown = dropdownGo.AddComponent<TMP_Dropdown>();

            Single dropdownFontSize = GameMessageBarTextFit.ScaledFontSizeMax();

            GameObject labelGo = CreateChildRect("Label", dropdownGo.transform);
            RectTransform labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            // The caption is inset 4 on the left and 14 on the right. That keeps it clear of the
            // 12-wide arrow, which sits 2 units in from the right edge.
            labelRt.offsetMin = new Vector2(
                4f,
                0f);
            labelRt.offsetMax = new Vector2(
                -14f,
                0f);
            TextMeshProUGUI labelText = labelGo.AddComponent<TextMeshProUGUI>();
            GameMessageBarTextFit.ApplyRepresentationDropdownItemStyle(
                labelText,
                TextAlignmentOptions.Center,
                dropdownFontSize);

            GameObject arrowGo = CreateChildRect("Arrow", dropdownGo.transform);
            RectTransform arrowRt = arrowGo.GetComponent<RectTransform>();
            arrowRt.anchorMin = new Vector2(1f, 0.5f);
            arrowRt.anchorMax = new Vector2(1f, 0.5f);
            arrowRt.pivot = new Vector2(1f, 0.5f);
            arrowRt.sizeDelta = new Vector2(
                12f,
                12f);
            arrowRt.anchoredPosition = new Vector2(
                -2f,
                0f);
            TextMeshProUGUI arrowText = arrowGo.AddComponent<TextMeshProUGUI>();
            arrowText.text = "▼";
            arrowText.fontSize = 11f;
            arrowText.color = SelleRixUiTheme.ButtonText;
            arrowText.alignment = TextAlignmentOptions.Center;
            arrowText.raycastTarget = false;

            GameObject popupGo = CreateChildRect("Template", dropdownGo.transform);
            popupGo.SetActive(false);
            templateRt = popupGo.GetComponent<RectTransform>();
            // Anchor at the dropdown's bottom-right with a top-right pivot. The popup hangs below
            // the control, right-aligned to it and overlapping it by 2 units. The size set here is
            // only a default, which RefreshProgressDropdown replaces from the option count and the
            // control width.
            templateRt.anchorMin = new Vector2(1f, 0f);
            templateRt.anchorMax = new Vector2(1f, 0f);
            templateRt.pivot = new Vector2(1f, 1f);
            templateRt.anchoredPosition = new Vector2(
                0f,
                2f);
            templateRt.sizeDelta = new Vector2(88f, 120f);
            Color dropListBg = new Color(0.94f, 0.98f, 0.94f, 0.98f);

            Image popupImage = popupGo.AddComponent<Image>();
            popupImage.color = dropListBg;
            ScrollRect popupScroll = popupGo.AddComponent<ScrollRect>();
            popupScroll.horizontal = false;
            popupScroll.vertical = true;
            popupScroll.movementType = ScrollRect.MovementType.Clamped;
            popupScroll.inertia = false;
            popupScroll.scrollSensitivity = 50f;

            GameObject viewportGo = CreateChildRect(
                "Viewport",
                popupGo.transform);
            RectTransform viewportRt = viewportGo.GetComponent<RectTransform>();
            StretchRect(
                viewportRt,
                1f,
                1f,
                1f,
                1f);
            viewportGo.AddComponent<RectMask2D>();
            Image viewportImage = viewportGo.AddComponent<Image>();
            viewportImage.color = dropListBg;

            GameObject contentGo = CreateChildRect(
                "Content",
                viewportGo.transform);
            RectTransform contentRt = contentGo.GetComponent<RectTransform>();
            // Content and item are anchored to the top and stretched horizontally. Each item gets
            // a fixed height, so items stack downward from the top of the list.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.anchoredPosition = Vector2.zero;

            GameObject itemGo = CreateChildRect(
                "Item",
                contentGo.transform);
            RectTransform itemRt = itemGo.GetComponent<RectTransform>();
            itemRt.anchorMin = new Vector2(0f, 1f);
            itemRt.anchorMax = new Vector2(1f, 1f);
            itemRt.pivot = new Vector2(0.5f, 1f);
            // Item height comes from the same scaled font size as the caption, so rows match the
            // caption text.
            Single itemHeight = GameMessageBarTextFit
                .RepresentationDropdownItemHeight(dropdownFontSize);
            itemRt.sizeDelta = new Vector2(
                0f,
                itemHeight);
            Toggle itemToggle = itemGo.AddComponent<Toggle>();
            ColorBlock itemColors = itemToggle.colors;
            itemColors.normalColor = dropListBg;
            itemColors.highlightedColor = new Color(0.78f, 0.92f, 0.38f, 0.85f);
            itemColors.pressedColor = SelleRixUiTheme.ButtonBackgroundPressed;
            itemColors.selectedColor = new Color(0.78f, 0.92f, 0.38f, 0.85f);
            itemToggle.colors = itemColors;

            GameObject itemBgGo = CreateChildRect(
                "Item Background",
                itemGo.transform);
            StretchRect(
                itemBgGo.GetComponent<RectTransform>(),
                0f,
                0f,
                0f,
                0f);
            Image itemBgImage = itemBgGo.AddComponent<Image>();
            itemBgImage.color = dropListBg;
            itemToggle.targetGraphic = itemBgImage;

            GameObject itemLabelGo = CreateChildRect(
                "Item Label",
                itemGo.transform);
            StretchRect(
                itemLabelGo.GetComponent<RectTransform>(),
                6f,
                2f,
                6f,
                2f);
            TextMeshProUGUI itemLabel = itemLabelGo.AddComponent<TextMeshProUGUI>();
            GameMessageBarTextFit.ApplyRepresentationDropdownItemStyle(
                itemLabel,
                TextAlignmentOptions.Center,
                dropdownFontSize);

            popupScroll.viewport = viewportRt;
            popupScroll.content = contentRt;

            // Wires the pieces into the dropdown. The listener calls OnProgressDropdownChanged,
            // which ignores the programmatic changes made during RefreshProgressDropdown.
            dropdown.template = templateRt;
            dropdown.captionText = labelText;
            dropdown.itemText = itemLabel;
            dropdown.targetGraphic = frameImage;
            dropdown.options.Clear();
            dropdown.onValueChanged.AddListener(OnProgressDropdownChanged);
            return dropdown;
        }

        /// <summary>
        /// Editor layout: a single-line TMP_InputField filling the message band, with a clipped
        /// text area, an auto-sized text component and an italic placeholder. Edits flow through
        /// OnInputChanged straight into the current game's msg.
        /// </summary>
        private void BuildEditorArea()
        {
            editorRoot = CreateChildRect("EditorRoot", transform);
            StretchRect(
                editorRoot.GetComponent<RectTransform>(),
                10f,
                2f,
                8f,
                2f);

            GameObject bandRoot = CreateChildRect("MessageBand", editorRoot.transform);
            SetMessageBandAnchors(bandRoot.GetComponent<RectTransform>());

            GameObject inputRoot = CreateChildRect("MessageInput", bandRoot.transform);
            StretchRect(
                inputRoot.GetComponent<RectTransform>(),
                0f,
                0f,
                0f,
                0f);

            // A clear image that still takes raycasts, giving the input field a clickable area and
            // a target graphic without any visible fill.
            Image inputImage = inputRoot.AddComponent<Image>();
            inputImage.color = Color.clear;
            inputImage.raycastTarget = true;

            GameObject areaGo = CreateChildRect("TextArea", inputRoot.transform);
            editorTextAreaRt = areaGo.GetComponent<RectTransform>();
            StretchRect(editorTextAreaRt, 0f, 0f, 0f, 0f);
            areaGo.AddComponent<RectMask2D>();

            inputField = inputRoot.AddComponent<TMP_InputField>();
            // The character limit matches GameMessage.MaxLength, so typed text cannot exceed the
            // length the game message accepts.
            inputField.characterLimit = GameMessage.MaxLength;
            inputField.lineType = TMP_InputField.LineType.SingleLine;
            inputField.targetGraphic = inputImage;
            inputField.textViewport = editorTextAreaRt;

            GameObject textGo = CreateChildRect("Text", areaGo.transform);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = new Vector2(
                4f,
                0f);
            textRt.offsetMax = new Vector2(
                -4f,
                0f);
            TextMeshProUGUI text = textGo.AddComponent<TextMeshProUGUI>();
            text.raycastTarget = false;
            GameMessageBarTextFit.ApplyAutoSizeRange(text);
            inputField.textComponent = text;
            inputField.customCaretColor = true;
            inputField.caretColor = SelleRixUiTheme.ButtonText;
            // Caret width is the DPI scale rounded to an integer, with a floor of 2. For example,
            // a scale of 3.2 gives RoundToInt(3.2) = 3, while a scale of 1 gives 1 and is raised
            // to 2.
            Single editorDpiScale = MobileUiDpiScale.ComputeScale();
            inputField.caretWidth = Mathf.Max(
                2,
                Mathf.RoundToInt(2f * editorDpiScale / 2f));
            inputField.caretBlinkRate = 0.85f;
            inputField.selectionColor = new Color(0.35f, 0.55f, 0.95f, 0.35f);
            inputField.resetOnDeActivation = false;

            GameObject placeholderGo = CreateChildRect("Placeholder", areaGo.transform);
            RectTransform placeholderRt = placeholderGo.GetComponent<RectTransform>();
            placeholderRt.anchorMin = Vector2.zero;
            placeholderRt.anchorMax = Vector2.one;
            // The placeholder copies the text's 4-unit side insets, so the hint and the typed text
            // start at the same x position.
            placeholderRt.offsetMin = textRt.offsetMin;
            placeholderRt.offsetMax = textRt.offsetMax;
            TextMeshProUGUI placeholder = placeholderGo.AddComponent<TextMeshProUGUI>();
            placeholder.raycastTarget = false;
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.color = new Color(0.25f, 0.25f, 0.25f, 0.55f);
            placeholder.alignment = TextAlignmentOptions.MidlineLeft;
            GameMessageBarTextFit.ApplyAutoSizeRange(placeholder);
            placeholder.text = ResolvePlaceholderText();

            inputField.placeholder = placeholder;
            inputField.onValueChanged.AddListener(OnInputChanged);
        }

        /// <summary>
        /// Both scroll axes start disabled, with clamped movement and no inertia. ApplyPlayerFit
        /// enables horizontal scrolling only for overflowing text, and ScrollReadOnly moves the
        /// content in discrete steps.
        /// </summary>
        private static void ConfigureHorizontalScroll(ScrollRect scroll)
        {
            scroll.horizontal = false;
            scroll.vertical = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 50f;
            scroll.inertia = false;
        }

        private static GameObject CreateChildRect(String name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = 5; // UI
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Stretches a rect over its parent with insets. For example, left 10 and right 8 give
        /// offsetMin.x = 10 and offsetMax.x = -8, so the rect is 18 units narrower than its parent.
        /// </summary>
        private static void StretchRect(
            RectTransform rt,
            Single left,
            Single bottom,
            Single right,
            Single top)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(
                left,
                bottom);
            rt.offsetMax = new Vector2(
                -right,
                -top);
        }

        /// <summary>
        /// The message band runs from the left edge to the MessageZoneWidthPercent fraction of the
        /// width. That leaves the rest of the row for the progress zone.
        /// </summary>
        private static void SetMessageBandAnchors(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = new Vector2(GameMessageBarTextFit.MessageZoneWidthPercent, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// With edge zones shown, the scroll view sits between them. With an edge fraction of 0.1
        /// its anchors run from 0.1 to 0.9; without edge zones they run from 0 to 1.
        /// </summary>
        private static void SetCenterBandAnchors(RectTransform rt, Boolean edgeZonesVisible)
        {
            const Single edgeFraction = GameMessageBarTextFit.EdgeZoneWidthPercent;
            rt.anchorMin = new Vector2(
                edgeZonesVisible ? edgeFraction : 0f,
                0f);
            rt.anchorMax = new Vector2(
                edgeZonesVisible ? 1f - edgeFraction : 1f,
                1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Builds one tinted arrow button anchored within the band, with a centered glyph scaled
        /// for mobile fonts. The zone starts inactive, and only ApplyPlayerFit shows it. The Button
        /// is handed back through the out parameter.
        /// </summary>
        private GameObject CreateEdgeZone(
            Transform parent,
            String name,
            Vector2 anchorMin,
            Vector2 anchorMax,
            String glyph,
            UnityAction onClick,
            out Button button)
        {
            GameObject go = CreateChildRect(name, parent);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            Image image = go.AddComponent<Image>();
            image.color = EdgeZoneTint;
            image.raycastTarget = true;

            button = go.AddComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(onClick);

            GameObject labelGo = CreateChildRect("Glyph", go.transform);
            StretchRect(
                labelGo.GetComponent<RectTransform>(),
                0f,
                0f,
                0f,
                0f);
            TextMeshProUGUI label = labelGo.AddComponent<TextMeshProUGUI>();
            label.text = glyph;
            label.fontSize = MobileUiFontScale.ScaledTmpFontSize(22f);
            label.color = SelleRixUiTheme.ButtonText;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;

            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Copies each user edit into the current game's msg, passing it through
        /// GameMessage.ClampIgnoringPlaceholder first. It does nothing while RefreshFromGame is
        /// writing text, or when there is no current game. Refitting afterwards keeps the font size
        /// in step with the new length.
        /// </summary>
        private void OnInputChanged(String value)
        {
            if (suppressCallback
                || disp?.GameControllerSCR?.MyGameLogic?.CurrentGame == null)
            {
                return;
            }

            String clamped = GameMessage.ClampIgnoringPlaceholder(value);
            disp.GameControllerSCR.MyGameLogic.CurrentGame.msg = clamped;
            RefreshMessageFit();
        }

        /// <summary>
        /// Moves the read-only content by one step of the viewport width. forward moves pos.x
        /// negative, toward the end of the text. With viewport 200 and content 500, range is 300.
        /// With a step of 100, forward goes 0 → -100 → -200 → -300 and then stays clamped at -300.
        /// It is a no-op unless ApplyPlayerFit enabled horizontal scrolling and there is more than
        /// 1 unit to scroll. Zeroing velocity stops the ScrollRect from drifting afterwards.
        /// </summary>
        private void ScrollReadOnly(Boolean forward)
        {
            if (readOnlyScroll == null
                || readOnlyContent == null
                || readOnlyScroll.viewport == null)
            {
                return;
            }

            if (!readOnlyScroll.horizontal)
            {
                return;
            }

            Single viewportWidth = readOnlyScroll.viewport.rect.width;
            Single contentWidth = readOnlyContent.rect.width;
            Single range = Mathf.Max(0f, contentWidth - viewportWidth);
            if (range <= 1f)
            {
                return;
            }

            const Single stepFraction = GameMessageBarTextFit.ScrollStepNormalized;
            Single step = viewportWidth * stepFraction;
            Vector2 pos = readOnlyContent.anchoredPosition;
            pos.x = forward
                ? Mathf.Clamp(pos.x - step, -range, 0f)
                : Mathf.Clamp(pos.x + step, -range, 0f);
            readOnlyContent.anchoredPosition = pos;
            readOnlyScroll.velocity = Vector2.zero;
        }

        /// <summary>
        /// Re-entry path used by EnsureOn for an existing bar. It swaps the dispatcher, repairs the
        /// children if needed, re-applies layout, then refreshes mode and text in that order.
        /// </summary>
        public void Rebind(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            EnsureTextAreaStructure();
            ApplyLayout();
            RefreshMode();
            RefreshFromGame();
        }

        /// <summary>
        /// Hexcreator mode shows only the editor area, and every other mode shows only the player
        /// area. A null dispatcher counts as not Hexcreator. After the switch it syncs the field
        /// visuals, the bar color, the text fit and the awards list message.
        /// </summary>
        public void RefreshMode()
        {
            EnsureTextAreaStructure();

            Boolean hexcreator = disp != null
                && disp.GameMode == GameModeType.Hexcreator;

            if (editorRoot != null)
            {
                editorRoot.SetActive(hexcreator);
            }

            if (playerRoot != null)
            {
                playerRoot.SetActive(!hexcreator);
            }

            disp?.GameControllerSCR?.SyncFieldSessionVisualsToGameMode();
            ApplyBarColor();
            RefreshMessageFit();
            AwardsBarController.SyncListMessage(disp);
        }

        /// <summary>
        /// The color depends on the field session mode and the game mode. It falls back to Progress
        /// and Main when the controller or dispatcher is missing.
        /// </summary>
        private void ApplyBarColor()
        {
            if (barBackground == null)
            {
                return;
            }

            FieldSessionMode fieldSessionMode = disp?.GameControllerSCR != null
                ? disp.GameControllerSCR.CurrentFieldSessionMode
                : FieldSessionMode.Progress;

            barBackground.color = FieldBackgroundConfig.GetGameMessageBarColor(
                fieldSessionMode,
                disp != null ? disp.GameMode : GameModeType.Main);
        }

        /// <summary>
        /// Blank or whitespace-only input clears the override. For example, "  " is stored as null
        /// and the game message shows again. Each setter refreshes the text immediately.
        /// </summary>
        public void SetCompetitionStatus(String statusOrNull)
        {
            competitionStatusOverride = String.IsNullOrWhiteSpace(statusOrNull)
                ? null
                : statusOrNull;
            RefreshFromGame();
        }

        public void SetGameListStatus(String statusOrNull)
        {
            gameListStatusOverride = String.IsNullOrWhiteSpace(statusOrNull)
                ? null
                : statusOrNull;
            RefreshFromGame();
        }

        public void SetGameListProgress(String progressOrNull)
        {
            gameListProgressOverride = String.IsNullOrWhiteSpace(progressOrNull)
                ? null
                : progressOrNull;
            RefreshFromGame();
        }

        /// <summary>
        /// Convenience form that passes the game list as inactive, with no list status.
        /// </summary>
        public static String ResolveDisplayedMessage(
            Boolean competitionActive,
            String competitionStatusOverride,
            String gameMsg)
        {
            return ResolveDisplayedMessage(
                competitionActive,
                competitionStatusOverride,
                false,
                null,
                gameMsg);
        }

        /// <summary>
        /// The competition override wins only while a competition is active and the override is
        /// non-empty. Otherwise the game message is shown, and null becomes "".
        /// </summary>
        public static String ResolveDisplayedMessage(
            Boolean competitionActive,
            String competitionStatusOverride,
            Boolean gameListActive,
            String gameListStatusOverride,
            String gameMsg)
        {
            if (competitionActive && !String.IsNullOrEmpty(competitionStatusOverride))
            {
                return competitionStatusOverride;
            }

            return gameMsg ?? "";
        }

        /// <summary>
        /// Caption text while playing: Game.msg, except empty while a list is
        /// active and the message repeats the list's message (compared trimmed).
        /// </summary>
        public static String ResolvePlayGameMessage(
            String gameMsg,
            String listMsg,
            Boolean listPlayActive)
        {
            // Trimmed comparison example: with the list active, gameMsg " Hello " and listMsg
            // "Hello" yield "", while gameMsg "Hi" yields "Hi". With the list inactive, gameMsg is
            // returned as is, and null becomes "".
            if (!listPlayActive)
            {
                return gameMsg ?? "";
            }

            if (String.IsNullOrEmpty(gameMsg))
            {
                return "";
            }

            if (!String.IsNullOrEmpty(listMsg)
                && String.Equals(
                    gameMsg.Trim(),
                    listMsg.Trim(),
                    StringComparison.Ordinal))
            {
                return "";
            }

            return gameMsg;
        }

        /// <summary>
        /// Collects the list state from the dispatcher so ResolvePlayGameMessage stays a pure
        /// function of strings and a flag. The list message is read only when the list session is
        /// active.
        /// </summary>
        private String ResolveEditableOrPlayMessage(Game game)
        {
            String gameMsg = game != null ? game.msg : null;
            Boolean listActive = disp?.GameListSessionSCR != null
                && disp.GameListSessionSCR.IsActive;
            String listMsg = listActive
                ? disp.GameListSessionSCR.ListMessageForDisplay()
                : null;

            return ResolvePlayGameMessage(gameMsg, listMsg, listActive);
        }
        /// <summary>
        /// An empty localization result, or one equal to the key itself, counts as no translation,
        /// and the fixed fallback hint is used.
        /// </summary>
        private static String ResolvePlaceholderText()
        {
            String localized = HexLocalization.Get("gamelist.game_message_placeholder");
            if (!String.IsNullOrEmpty(localized) && localized != "gamelist.game_message_placeholder")
            {
                return localized;
            }

            return "<game message>";
        }

        /// <summary>
        /// Central refresh. It resolves the caption from the competition, list and game state and
        /// writes the same text to both the input field and the read-only label. It then shows or
        /// hides the progress dropdown and fits the text. pendingFitRefresh repeats the fit in
        /// LateUpdate, because widths measured now can be stale.
        /// </summary>
        public void RefreshFromGame()
        {
            EnsureTextAreaStructure();

            Game game = disp?.GameControllerSCR?.MyGameLogic?.CurrentGame;
            Boolean competitionActive = disp?.CompetitionSessionSCR != null
                && disp.CompetitionSessionSCR.IsActive;
            Boolean gameListActive = disp?.GameListSessionSCR != null
                && disp.GameListSessionSCR.IsActive;
            String displayed = ResolveDisplayedMessage(
                competitionActive,
                competitionStatusOverride,
                gameListActive,
                gameListStatusOverride,
                ResolveEditableOrPlayMessage(game));

            // The flag spans every write below, so OnInputChanged treats none of them as user
            // edits.
            suppressCallback = true;
            if (inputField != null)
            {
                inputField.SetTextWithoutNotify(displayed ?? "");
                if (inputField.placeholder is TextMeshProUGUI placeholder)
                {
                    placeholder.text = ResolvePlaceholderText();
                }

                if (inputField.textComponent != null)
                {
                    GameMessageBarTextFit.ApplyAutoSizeRange(inputField.textComponent);
                }
            }

            if (readOnlyLabel != null)
            {
                readOnlyLabel.text = displayed;
            }

            // The progress dropdown is shown only while a game list is active and reports at least
            // one game. For a total of 0 the zone is hidden and the options are not rebuilt.
            Boolean showProgress = gameListActive && disp?.GameListSessionSCR != null
                && disp.GameListSessionSCR.GamesTotal > 0;
            if (progressRoot != null)
            {
                progressRoot.SetActive(showProgress);
            }

            if (showProgress)
            {
                RefreshProgressDropdown(
                    disp.GameListSessionSCR.CurrentIndex,
                    disp.GameListSessionSCR.GamesTotal);
            }

            suppressCallback = false;
            RefreshMessageFit();
            pendingFitRefresh = true;
            AwardsBarController.PlaceBelowOverlays(
                transform,
                transform.parent as RectTransform);
        }

        /// <summary>
        /// Rebuilds every option each call, one per game, and selects the current index without
        /// firing the change callback. For example, index 7 with total 5 clamps to 4, and -1 clamps
        /// to 0. The caption text is then set with FormatProgress, not the selected option's text.
        /// </summary>
        private void RefreshProgressDropdown(
            Int32 selectedIndex,
            Int32 total)
        {
            if (progressDropdown == null || total <= 0)
            {
                return;
            }

            suppressProgressDropdownCallback = true;
            progressDropdown.ClearOptions();
            List<TMP_Dropdown.OptionData> options =
                new List<TMP_Dropdown.OptionData>();
            for (Int32 i = 0; i < total; i++)
            {
                options.Add(new TMP_Dropdown.OptionData(
                    GameListWorkingBuffer.FormatProgressOption(i, total)));
            }

            progressDropdown.AddOptions(options);

            Int32 clamped = Mathf.Clamp(selectedIndex, 0, total - 1);
            progressDropdown.SetValueWithoutNotify(clamped);
            progressDropdown.RefreshShownValue();
            if (progressDropdown.captionText != null)
            {
                GameMessageBarTextFit.ApplyRepresentationDropdownItemStyle(
                    progressDropdown.captionText,
                    TextAlignmentOptions.Center,
                    GameMessageBarTextFit.ScaledFontSizeMax());
                progressDropdown.captionText.text =
                    GameListWorkingBuffer.FormatProgress(
                        clamped,
                        total);
                progressDropdown.captionText.ForceMeshUpdate(true, false);
            }

            if (progressDropdown.itemText != null)
            {
                GameMessageBarTextFit.ApplyRepresentationDropdownItemStyle(
                    progressDropdown.itemText,
                    TextAlignmentOptions.Center,
                    GameMessageBarTextFit.ScaledFontSizeMax());
            }

            if (progressDropdownTemplateRt != null)
            {
                Single itemHeight = GameMessageBarTextFit
                    .RepresentationDropdownItemHeight(
                        GameMessageBarTextFit.ScaledFontSizeMax());
                // The popup shows up to 6 rows. For example, total 10 with an item height of 30
                // gives 6*30 + 4 = 184. Its width is the control width plus 24, but at least 72: a
                // 60-wide dropdown gives 84.
                Single popupPadding = 4f;
                Single popupHeight =
                    Mathf.Min(total, 6) * itemHeight + popupPadding;
                Single dropdownWidth = progressDropdown
                    .GetComponent<RectTransform>().rect.width;
                Single popupWidth = Mathf.Max(
                    72f,
                    dropdownWidth + 24f);
                progressDropdownTemplateRt.sizeDelta = new Vector2(
                    popupWidth,
                    popupHeight);
                // This path depends on the object names created in CreateProgressDropdown. If the
                // lookup fails, the item keeps its old height.
                Transform item = progressDropdownTemplateRt.Find(
                    "Viewport/Content/Item");
                if (item != null)
                {
                    RectTransform itemRt = item.GetComponent<RectTransform>();
                    if (itemRt != null)
                    {
                        itemRt.sizeDelta = new Vector2(0f, itemHeight);
                    }
                }
            }

            suppressProgressDropdownCallback = false;
        }

        /// <summary>
        /// Forwards only user picks to the list session. Programmatic selection in
        /// RefreshProgressDropdown is filtered out by the suppress flag.
        /// </summary>
        private void OnProgressDropdownChanged(Int32 index)
        {
            if (suppressProgressDropdownCallback)
            {
                return;
            }

            disp?.GameListSessionSCR?.SelectGame(index);
        }

        /// <summary>
        /// readOnlyScroll serves as the marker that the children exist. Hexcreator mode fits the
        /// input field and hides the arrows; every other mode fits the read-only label.
        /// </summary>
        private void RefreshMessageFit()
        {
            if (readOnlyScroll == null)
            {
                return;
            }

            if (disp != null && disp.GameMode == GameModeType.Hexcreator)
            {
                SetEdgeZonesVisible(false);
                ApplyEditorFit();
                return;
            }

            ApplyPlayerFit();
        }

        /// <summary>
        /// The text is tried first at its auto-size range. If it still does not fit the text area's
        /// width, it is pinned to the minimum font size. A width of 1 or less means layout has not
        /// run yet, so it returns and waits for the LateUpdate retry. ForceUpdateCanvases makes
        /// rect.width current before it is measured.
        /// </summary>
        private void ApplyEditorFit()
        {
            TextMeshProUGUI text = inputField?.textComponent as TextMeshProUGUI;
            if (text == null || editorTextAreaRt == null)
            {
                return;
            }

            Canvas.ForceUpdateCanvases();
            Single viewportWidth = editorTextAreaRt.rect.width;
            if (viewportWidth <= 1f)
            {
                return;
            }

            GameMessageBarTextFit.ApplyAutoSizeRange(text);
            text.ForceMeshUpdate(true, false);
            if (!GameMessageBarTextFit.NeedsHorizontalScroll(text.preferredWidth, viewportWidth, 1f))
            {
                return;
            }

            GameMessageBarTextFit.LockToMinFontSize(text);
            text.ForceMeshUpdate(true, false);
        }

        /// <summary>
        /// A three-step fit. First the auto-size range is tried; if the text fits, it is shown
        /// unscrolled across the full band. Next the minimum font size is tried; if that fits, the
        /// same unscrolled layout is used. Otherwise the content is widened to the text width,
        /// scrolling is enabled from the start, and the arrow zones appear with the scroll view
        /// narrowed between them. preferredWidth is re-read after each ForceMeshUpdate, because it
        /// changes with the font size.
        /// </summary>
        private void ApplyPlayerFit()
        {
            if (readOnlyLabel == null || readOnlyScroll == null || readOnlyContent == null)
            {
                return;
            }

            Canvas.ForceUpdateCanvases();
            Single viewportWidth = readOnlyScroll.viewport != null
                ? readOnlyScroll.viewport.rect.width
                : 0f;
            if (viewportWidth <= 1f)
            {
                return;
            }

            GameMessageBarTextFit.ApplyAutoSizeRange(readOnlyLabel);
            readOnlyLabel.ForceMeshUpdate(true, false);
            Single textWidth = readOnlyLabel.preferredWidth;
            Boolean overflowsAtAutoSize = GameMessageBarTextFit.NeedsHorizontalScroll(
                textWidth,
                viewportWidth,
                1f);

            if (!overflowsAtAutoSize)
            {
                readOnlyScroll.horizontal = false;
                SetContentWidth(readOnlyContent, viewportWidth);
                SetLabelWidth(textWidth);
                readOnlyContent.anchoredPosition = Vector2.zero;
                SetEdgeZonesVisible(false);
                SetCenterBandAnchors(readOnlyScrollRt, edgeZonesVisible: false);
                return;
            }

            GameMessageBarTextFit.LockToMinFontSize(readOnlyLabel);
            readOnlyLabel.ForceMeshUpdate(true, false);
            textWidth = readOnlyLabel.preferredWidth;

            Boolean overflowsAtMinSize = GameMessageBarTextFit.NeedsHorizontalScroll(
                textWidth,
                viewportWidth,
                1f);
            if (!overflowsAtMinSize)
            {
                readOnlyScroll.horizontal = false;
                SetContentWidth(readOnlyContent, viewportWidth);
                SetLabelWidth(textWidth);
                readOnlyContent.anchoredPosition = Vector2.zero;
                SetEdgeZonesVisible(false);
                SetCenterBandAnchors(readOnlyScrollRt, edgeZonesVisible: false);
                return;
            }

            // The content width becomes the text width, so ScrollReadOnly's range equals the text
            // width minus the viewport width. The position resets to the start on every refit.
            readOnlyScroll.horizontal = true;
            SetLabelWidth(textWidth);
            SetContentWidth(readOnlyContent, textWidth);
            readOnlyContent.anchoredPosition = Vector2.zero;
            readOnlyScroll.horizontalNormalizedPosition = 0f;
            SetEdgeZonesVisible(true);
            SetCenterBandAnchors(readOnlyScrollRt, edgeZonesVisible: true);

            LayoutRebuilder.ForceRebuildLayoutImmediate(readOnlyContent);
        }

        /// <summary>
        /// Widths are floored at 1, so an empty message of width 0 still gives the label a 1-unit
        /// width.
        /// </summary>
        private void SetLabelWidth(Single width)
        {
            if (readOnlyLabelRt == null)
            {
                return;
            }

            readOnlyLabelRt.SetSizeWithCurrentAnchors(
                RectTransform.Axis.Horizontal,
                Mathf.Max(
                    1f,
                    width));
        }

        private static void SetContentWidth(RectTransform content, Single width)
        {
            content.SetSizeWithCurrentAnchors(
                RectTransform.Axis.Horizontal,
                Mathf.Max(
                    1f,
                    width));
        }

        /// <summary>
        /// Both arrows are toggled together; there is no state with only one arrow visible.
        /// </summary>
        private void SetEdgeZonesVisible(Boolean visible)
        {
            if (scrollLeftZone != null)
            {
                scrollLeftZone.SetActive(visible);
            }

            if (scrollRightZone != null)
            {
                scrollRightZone.SetActive(visible);
            }
        }

        /// <summary>
        /// Runs the deferred fit once per request, after the frame's layout has settled. Clearing
        /// the flag first means a fit that requests another one is not lost.
        /// </summary>
        private void LateUpdate()
        {
            if (!pendingFitRefresh)
            {
                return;
            }

            pendingFitRefresh = false;
            RefreshMessageFit();
        }

        /// <summary>
        /// Re-applies layout only when the screen size actually changes, and only when the settings
        /// are available. The fit is deferred to LateUpdate so it measures the new widths.
        /// </summary>
        private void Update()
        {
            if (barRect == null || disp?.MyUserConf?.MyGameSettings == null)
            {
                return;
            }

            if (Screen.width == lastScreenWidth
                && Screen.height == lastScreenHeight)
            {
                return;
            }

            ApplyLayout();
            pendingFitRefresh = true;
        }

        /// <summary>
        /// Records the screen size before the settings check, so Update does not keep re-triggering
        /// on the same size. The settings hold the bar's vertical span as percentages, so a value
        /// of 5 becomes 0.05. VirtualScreenUiLayout places barRect using those fractions and the
        /// minimal aspect-ratio setting.
        /// </summary>
        private void ApplyLayout()
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            if (disp?.MyUserConf?.MyGameSettings == null)
            {
                return;
            }

            Single fromPercent = Assets.Scripts.Conf.GameSettings.GameMessageBarFromYPercent
                / 100f;
            Single toPercent = Assets.Scripts.Conf.GameSettings.GameMessageBarToYPercent
                / 100f;
            VirtualScreenUiLayout.ApplyHorizontalBounds(
                barRect,
                fromPercent,
                toPercent,
                disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);
        }
    }
}
