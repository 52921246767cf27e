/*
 * A bar that is built once under the upper-menu canvas and then kept current. In play it shows a
 * level label and a target chip: the previous target, the current one in a ring, and the next one.
 * In the creator it shows a targeting-mode dropdown, a value-only targets field, and dropdowns for
 * allowed numbers and representation. EnsureOn finds or builds the bar, Build creates both widget
 * trees, and RefreshMode activates one tree by game mode and refills every widget. The refresh
 * methods fill widgets with suppressCallbacks raised, so the change handlers, which push user
 * picks into the game controller, react only to real user input. Update re-lays out the bar and
 * chip whenever the screen size changes.
 */
using System.Collections.Generic;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Bar between the play field and the message bar. In play: level expression and target chip.
    /// In the creator: targeting mode, value-only targets, allowed numbers and representation of the game.
    /// </summary>
    public class TargetInfoBarController : MonoBehaviour
    {
        /// <summary>
        /// Set in Build and reassigned by EnsureOn when an existing bar is reused, so the bar reads
        /// from whichever dispatcher asked last.
        /// </summary>
        private DispatcherScript disp;
        private RectTransform barRect;
        private Image barBackground;
        private GameObject playRoot;
        private GameObject creatorRoot;
        private TextMeshProUGUI levelLabel;
        private RectTransform targetChipRoot;
        private TextMeshProUGUI chipLeftLabel;
        private RectTransform chipSlotRt;
        private RectTransform chipRingRt;
        private TextMeshProUGUI chipCurrentLabel;
        private TextMeshProUGUI chipRightLabel;
        private TMP_Dropdown targetingModeDropdown;
        private GameObject targetValuesZone;
        private TMP_InputField targetValuesInput;
        private TMP_Dropdown allowedNumbersDropdown;
        private RectTransform allowedNumbersTemplateRt;
        private TMP_Dropdown representationDropdown;
        private RectTransform representationTemplateRt;
        /// <summary>
        /// Computed once in Build from the minimal Y/X ratio and used for every creator widget;
        /// ApplyLayout does not recompute it on resize.
        /// </summary>
        private DialogLayoutMetrics metrics;
        /// <summary>
        /// Filled by CreateZone, one entry per creator zone, so that RefreshMode can recolour them
        /// all from the current bar colour.
        /// </summary>
        private readonly List<Image> zoneBackgrounds = new List<Image>();
        /// <summary>
        /// Codes in dropdown order: option i shows the display name of allowedNumbersCodes[i], and
        /// OnAllowedNumbersChanged maps the picked index back through this list.
        /// </summary>
        private readonly List<string> allowedNumbersCodes = new List<string>();
        /// <summary>
        /// Codes in dropdown order; unlike allowed numbers, each option's text is the code itself.
        /// </summary>
        private readonly List<string> representationCodes = new List<string>();
        /// <summary>
        /// True while the refresh methods rebuild options or rewrite the text field; every change
        /// handler returns at once while it is set.
        /// </summary>
        private bool suppressCallbacks;
        /// <summary>
        /// Screen size in pixels at the last ApplyLayout; Update compares against these to notice a
        /// resize.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;

        /// <summary>Lazy-create the bar under the upper-menu canvas (below the overlays).</summary>
        public static TargetInfoBarController EnsureOn(DispatcherScript dispatcher)
        {
            // With no dispatcher or no upper menu there is nowhere to put the bar; callers get
            // null and SetBarVisible then does nothing.
            if (dispatcher?.UpperMenuControllerGO == null)
            {
                return null;
            }

            // The canvas search includes inactive children; without a canvas the menu object's own
            // RectTransform is used as the parent.
            Canvas menuCanvas = dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            RectTransform canvasRt = menuCanvas != null
                ? menuCanvas.GetComponent<RectTransform>()
                : dispatcher.UpperMenuControllerGO.GetComponent<RectTransform>();
            if (canvasRt == null)
            {
                return null;
            }

            // Inactive children are searched too, so a bar hidden by SetBarVisible(false) is found
            // and reused rather than a second one being built.
            TargetInfoBarController existing = dispatcher.UpperMenuControllerGO
                .GetComponentInChildren<TargetInfoBarController>(true);
            if (existing != null)
            {
                existing.disp = dispatcher;
                return existing;
            }

            GameObject barGo = new GameObject("TargetInfoBar", typeof(RectTransform));
            barGo.layer = 5; // UI
            // worldPositionStays false makes the bar's RectTransform values relative to the
            // canvas, as the layout code expects.
            barGo.transform.SetParent(canvasRt, false);
            TargetInfoBarController ctrl = barGo.AddComponent<TargetInfoBarController>();
            ctrl.Build(dispatcher);
            AwardsBarController.PlaceBelowOverlays(barGo.transform, canvasRt);
            return ctrl;
        }

        public static void SetBarVisible(DispatcherScript dispatcher, bool visible)
        {
            // Visibility goes through EnsureOn, so hiding a bar that does not exist yet first
            // builds it and then deactivates it.
            TargetInfoBarController ctrl = EnsureOn(dispatcher);
            if (ctrl != null)
            {
                ctrl.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Order matters: barRect and metrics must exist before ApplyLayout, and the layout must be
        /// applied before the chip is built, because BuildTargetChip asks ResolveBarHeight for the
        /// bar's height. If the rect is still under 1 unit high, that height comes from the virtual
        /// screen instead.
        /// </summary>
        private void Build(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            barRect = GetComponent<RectTransform>();
            metrics = DialogLayoutMetrics.Compute(MinimalYXRatioPercent());
            ApplyLayout();

            // The background colour is not set here; RefreshMode sets it from the session and game
            // mode. Raycasts are off so the background itself never catches clicks.
            barBackground = gameObject.AddComponent<Image>();
            barBackground.raycastTarget = false;

            // Both roots fill the whole bar; RefreshMode keeps exactly one of them active.
            playRoot = CreateStretchedChild("PlayRoot", transform);
            BuildLevelExpression();
            BuildTargetChip();

            creatorRoot = CreateStretchedChild("CreatorRoot", transform);
            BuildCreatorWidgets();

            // This must run last, because RefreshMode touches every widget built above.
            RefreshMode();
        }

        private void BuildLevelExpression()
        {
            GameObject levelGo = CreateChild("LevelExpression", playRoot.transform);
            TargetInfoBarLayout.ApplyLevelExpressionZoneAnchors(levelGo.GetComponent<RectTransform>());
            levelLabel = levelGo.AddComponent<TextMeshProUGUI>();
            GameMessageBarTextFit.ApplyLevelExpressionStyle(
                levelLabel,
                TextAlignmentOptions.MidlineLeft,
                GameMessageBarTextFit.ScaledFontSizeMax());
        }

        /// <summary>
        /// The chip is a row of three parts: a Left label, a Current slot that holds a ring image
        /// with its label, and a Right label. Their positions and sizes are set later in
        /// LayoutTargetChip, once the texts are known.
        /// </summary>
        private void BuildTargetChip()
        {
            GameObject zoneGo = CreateChild("TargetZone", playRoot.transform);
            TargetInfoBarLayout.ApplyTargetZoneAnchors(zoneGo.GetComponent<RectTransform>());

            GameObject chipGo = CreateChild("TargetChip", zoneGo.transform);
            targetChipRoot = chipGo.GetComponent<RectTransform>();
            // Whether the chip gets its own front canvas is decided once, from the bar height at
            // build time; a later resize does not add or remove that canvas.
            if (TargetInfoBarLayout.TargetChipNeedsOverflowHost(ResolveBarHeight()))
            {
                // The chip is taller than the bar: draw it above the neighbouring bars.
                TargetInfoBarLayout.ApplyTargetChipFrontCanvas(chipGo.AddComponent<Canvas>());
            }

            chipLeftLabel = CreateChipLabel("Left", chipGo.transform);
            GameObject slotGo = CreateChild("Current", chipGo.transform);
            chipSlotRt = slotGo.GetComponent<RectTransform>();
            GameObject ringGo = CreateChild("Ring", slotGo.transform);
            chipRingRt = ringGo.GetComponent<RectTransform>();
            Image ring = ringGo.AddComponent<Image>();
            ring.sprite = SelleRixUgUiStyles.GetCircleRingSprite(64, 4);
            ring.color = Color.black;
            ring.raycastTarget = false;
            // The current label is a child of the slot, next to the ring, so
            // ApplyTargetChipEllipse can size both from the same slot width and height.
            chipCurrentLabel = CreateChipLabel("Label", slotGo.transform);
            chipRightLabel = CreateChipLabel("Right", chipGo.transform);
        }

        /// <summary>
        /// Each creator widget lives in its own zone, which has a recolourable background and its
        /// own anchors; the widget fills the zone minus a 2-unit inset. The targeting-mode dropdown
        /// always has three options, so its list layout is applied once here. The other two
        /// dropdowns keep their template rects because their option counts change with the board.
        /// </summary>
        private void BuildCreatorWidgets()
        {
            // The values zone is kept in a field because RefreshCreatorTargetingWidgets hides it
            // outside value-only mode.
            targetValuesZone = CreateZone("TargetValuesZone", out RectTransform valuesRt);
            TargetInfoBarLayout.ApplyCreatorTargetValuesZoneAnchors(valuesRt);
            targetValuesInput = SelleRixUgUiDialogScaffold.CreateTextFieldRow(valuesRt, "TargetValuesInput", metrics);
            StretchInZone(targetValuesInput.GetComponent<RectTransform>());
            GameMessageBarTextFit.ApplyAutoSizeRange(targetValuesInput.textComponent);
            targetValuesInput.textComponent.color = SelleRixUiTheme.FieldText;
            // onValueChanged fires on every keystroke, so each edit is applied to the game logic
            // at once unless callbacks are suppressed.
            targetValuesInput.onValueChanged.AddListener(OnTargetValuesChanged);

            CreateZone("TargetingModeZone", out RectTransform modeRt);
            TargetInfoBarLayout.ApplyCreatorTargetingModeZoneAnchors(modeRt);
            targetingModeDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                modeRt, "TargetingModeDropdown", metrics, OnTargetingModeChanged, out RectTransform modeTemplateRt);
            StretchInZone(targetingModeDropdown.GetComponent<RectTransform>());
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(targetingModeDropdown, modeTemplateRt, 3, metrics);

            CreateZone("AllowedNumbersZone", out RectTransform allowedRt);
            TargetInfoBarLayout.ApplyAllowedNumbersZoneAnchors(allowedRt);
            allowedNumbersDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                allowedRt, "AllowedNumbersDropdown", metrics, OnAllowedNumbersChanged, out allowedNumbersTemplateRt);
            StretchInZone(allowedNumbersDropdown.GetComponent<RectTransform>());

            CreateZone("RepresentationZone", out RectTransform representationRt);
            TargetInfoBarLayout.ApplyRepresentationZoneAnchors(representationRt);
            representationDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(
                representationRt, "RepresentationDropdown", metrics, OnRepresentationChanged, out representationTemplateRt);
            StretchInZone(representationDropdown.GetComponent<RectTransform>());
        }

        /// <summary>Play widgets outside the creator, creator widgets inside; then every widget's content.</summary>
        public void RefreshMode()
        {
            // Bar colour, mode switching and the refreshes all run in every mode, so hidden
            // widgets still hold current content when the mode changes.
            bool creator = IsCreator();
            playRoot.SetActive(!creator);
            creatorRoot.SetActive(creator);
            // Without a game controller the colour falls back to GeneratedPlay, and without a
            // dispatcher to Hexplayer.
            barBackground.color = FieldBackgroundConfig.GetGameMessageBarColor(
                disp?.GameControllerSCR != null ? disp.GameControllerSCR.CurrentFieldSessionMode : FieldSessionMode.GeneratedPlay,
                disp != null ? disp.GameMode : GameModeType.Hexplayer);
            foreach (Image zoneBackground in zoneBackgrounds)
            {
                // Zone backgrounds are derived from the bar colour, so they change whenever the
                // bar colour does.
                zoneBackground.color = TargetInfoBarLayout.WidgetZoneBackground(barBackground.color);
            }

            RefreshLevelExpression();
            RefreshTargetChip();
            RefreshCreatorTargetingWidgets();
            RefreshAllowedNumbersWidget();
            RefreshRepresentationWidget();
        }

        /// <summary>"L{n}" of the current game level, only while playing a generated game.</summary>
        public void RefreshLevelExpression()
        {
            // Without a game controller the mode defaults to GeneratedPlay. Without settings the
            // label is hidden, because there is no level to show.
            GameSettings settings = disp?.MyUserConf?.MyGameSettings;
            FieldSessionMode mode = disp?.GameControllerSCR != null
                ? disp.GameControllerSCR.CurrentFieldSessionMode
                : FieldSessionMode.GeneratedPlay;
            bool show = settings != null && TargetInfoBarLayout.ShouldShowLevelExpression(mode);
            levelLabel.gameObject.SetActive(show);
            if (show)
            {
                levelLabel.text = TargetInfoBarLayout.FormatLevelExpression(settings.CurrentGameLevel);
            }
        }

        /// <summary>Current target value in its ring, the previous and next targets beside it.</summary>
        public void RefreshTargetChip()
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            Game game = gl?.CurrentGame;
            // The chip is shown only when a dispatcher exists and ShouldShowTargetChip accepts the
            // game mode together with whether the current game has a target.
            bool show = disp != null
                && TargetInfoBarLayout.ShouldShowTargetChip(disp.GameMode, game != null && game.TargetExists());
            targetChipRoot.gameObject.SetActive(show);
            if (!show)
            {
                return;
            }

            // The three texts are set before LayoutTargetChip because the chip widths are
            // estimated from them; values are formatted by the game's own FormatValue.
            TargetInfoBarLayout.TargetChipSides sides =
                TargetInfoBarLayout.BuildTargetChipSides(game, gl.CurrentTargetIndex, game.FormatValue);
            chipLeftLabel.text = sides.Left;
            chipCurrentLabel.text = sides.Current;
            chipRightLabel.text = sides.Right;
            LayoutTargetChip(sides);
        }

        /// <summary>
        /// Widths are estimated from the texts and the font size derived from the bar height. The
        /// parts are then placed left to right from the chip's left edge, at padX, padX + left and
        /// padX + left + slot. For example, padX 8, left 30 and slot 40 put the left label at x 8,
        /// the slot at x 38 and the right label at x 78.
        /// </summary>
        private void LayoutTargetChip(TargetInfoBarLayout.TargetChipSides sides)
        {
            float barHeight = ResolveBarHeight();
            // Before the bar has been laid out (width under 1), the width of the current virtual
            // screen stands in for it.
            float barWidth = barRect.rect.width >= 1f ? barRect.rect.width : VirtualScreen.ComputeCurrent(MinimalYXRatioPercent()).Width;
            float neighborFont = TargetInfoBarLayout.TargetChipNeighborFontSize(barHeight);
            float leftWidth = TargetInfoBarLayout.EstimateChipTextWidth(sides.Left, neighborFont);
            float rightWidth = TargetInfoBarLayout.EstimateChipTextWidth(sides.Right, neighborFont);
            float slotWidth = TargetInfoBarLayout.TargetChipCurrentSlotWidth(barHeight, sides.Current);
            float slotHeight = TargetInfoBarLayout.TargetChipGroupHeight(barHeight);
            float padX = TargetInfoBarLayout.TargetChipGroupPadX(barHeight);

            // The chip root is sized to its content width and centred within the bar's width and
            // height.
            TargetInfoBarLayout.ApplyCenteredChipRoot(
                targetChipRoot,
                TargetInfoBarLayout.TargetChipGroupContentWidth(leftWidth, slotWidth, rightWidth, padX),
                barWidth,
                barHeight);

            PlaceInChip(chipLeftLabel.rectTransform, padX, leftWidth, slotHeight);
            PlaceInChip(chipSlotRt, padX + leftWidth, slotWidth, slotHeight);
            PlaceInChip(chipRightLabel.rectTransform, padX + leftWidth + slotWidth, rightWidth, slotHeight);
            TargetInfoBarLayout.ApplyTargetChipEllipse(chipRingRt, chipCurrentLabel.rectTransform, slotWidth, slotHeight);

            // The neighbour labels align toward the slot (right on the left side, left on the
            // right side). Overflow mode lets text run past its estimated width instead of being
            // cut.
            GameMessageBarTextFit.ApplyRepresentationCodeStyle(
                chipLeftLabel, TextAlignmentOptions.Right, neighborFont, TextOverflowModes.Overflow);
            GameMessageBarTextFit.ApplyRepresentationCodeStyle(
                chipRightLabel, TextAlignmentOptions.Left, neighborFont, TextOverflowModes.Overflow);
            GameMessageBarTextFit.ApplyRepresentationCodeStyle(
                chipCurrentLabel, TextAlignmentOptions.Center, TargetInfoBarLayout.TargetChipFontSize(barHeight),
                TextOverflowModes.Overflow);
        }

        /// <summary>Targeting mode of the creator's game; the value-only targets field in value-only mode.</summary>
        public void RefreshCreatorTargetingWidgets()
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            // Without game logic the dropdown shows ValueAndPosition.
            TargetingMode mode = gl != null ? gl.CreatorTargetingMode : TargetingMode.ValueAndPosition;

            // The suppression flag covers the option rebuild, the selection and the text rewrite
            // together, and is lowered only at the end.
            suppressCallbacks = true;
            targetingModeDropdown.ClearOptions();
            // Options are produced through ModeFromDropdownIndex, and the selection is set through
            // DropdownIndexOf. The dropdown order therefore follows CreatorTargeting's index
            // mapping in both directions.
            for (int i = 0; i < 3; i++)
            {
                targetingModeDropdown.options.Add(new TMP_Dropdown.OptionData(
                    CreatorTargeting.LabelOf(CreatorTargeting.ModeFromDropdownIndex(i))));
            }
            targetingModeDropdown.SetValueWithoutNotify(CreatorTargeting.DropdownIndexOf(mode));
            targetingModeDropdown.RefreshShownValue();

            bool showValues = CreatorTargeting.ShouldShowValueInput(mode);
            targetValuesZone.SetActive(showValues);
            if (showValues)
            {
                // The text is rewritten only while the field is shown; with no game logic, null is
                // passed as the game.
                targetValuesInput.SetTextWithoutNotify(CreatorTargeting.FormatCommaSeparatedValues(gl?.CurrentGame));
            }
            suppressCallbacks = false;
        }

        /// <summary>Representations that can show every value on the board (the active one included).</summary>
        public void RefreshRepresentationWidget()
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            string active = NumberRepresentation.Active.Code;
            representationCodes.Clear();
            // With no game logic, or with a finite active number set, the only choice offered is
            // the active representation. Otherwise the list holds the codes able to show every
            // integer value now on the play field. Complement representations are left out unless
            // the allowed numbers permit them.
            if (gl == null || NumberSet.Active.IsFinite)
            {
                representationCodes.Add(active);
            }
            else
            {
                representationCodes.AddRange(NumberRepresentation.GetCodesCompatibleWith(
                    gl.CollectPlayFieldIntegerValues(),
                    active,
                    excludeComplements: !AllowedNumbers.AllowsComplementRepresentations));
            }

            suppressCallbacks = true;
            representationDropdown.ClearOptions();
            foreach (string code in representationCodes)
            {
                representationDropdown.options.Add(new TMP_Dropdown.OptionData(code));
            }
            // IndexOf returns -1 when the active code is missing, and Mathf.Max turns that into 0,
            // the first option.
            representationDropdown.SetValueWithoutNotify(Mathf.Max(0, representationCodes.IndexOf(active)));
            representationDropdown.RefreshShownValue();
            // The list template is resized to the option count, which changes with the board.
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                representationDropdown, representationTemplateRt, representationCodes.Count, metrics);
            suppressCallbacks = false;
        }

        /// <summary>Allowed-number sets that hold every value on the board (the active one included).</summary>
        public void RefreshAllowedNumbersWidget()
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            string active = AllowedNumbers.ActiveCode;
            allowedNumbersCodes.Clear();
            // Without game logic, null is passed as the play-field values.
            allowedNumbersCodes.AddRange(AllowedNumbers.GetCodesCompatibleWith(
                gl != null ? gl.CollectPlayFieldIntegerValues() : null,
                active));

            suppressCallbacks = true;
            allowedNumbersDropdown.ClearOptions();
            foreach (string code in allowedNumbersCodes)
            {
                // The visible text is the display name, while the list keeps the code at the same
                // index.
                allowedNumbersDropdown.options.Add(new TMP_Dropdown.OptionData(AllowedNumbers.FormatDisplayName(code)));
            }
            allowedNumbersDropdown.SetValueWithoutNotify(Mathf.Max(0, allowedNumbersCodes.IndexOf(active)));
            allowedNumbersDropdown.RefreshShownValue();
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                allowedNumbersDropdown, allowedNumbersTemplateRt, allowedNumbersCodes.Count, metrics);
            suppressCallbacks = false;
        }

        private void OnTargetingModeChanged(int index)
        {
            GameLogic gl = disp?.GameControllerSCR?.MyGameLogic;
            // The handler ignores changes made during a refresh, and changes made when there is no
            // game to apply them to.
            if (suppressCallbacks || gl == null)
            {
                return;
            }

            gl.SetCreatorTargetingMode(CreatorTargeting.ModeFromDropdownIndex(index));
            // The keypad's T key is disabled in value-only mode.
            disp.GameControllerSCR.RefreshChoiceFieldFromSettings();
            // Rebuilding after the change shows or hides the value-only field to match the new
            // mode.
            RefreshCreatorTargetingWidgets();
        }

        private void OnTargetValuesChanged(string text)
        {
            if (suppressCallbacks)
            {
                return;
            }

            // Every text change is handed on as typed; the null-conditional chain makes this a
            // no-op without game logic.
            disp?.GameControllerSCR?.MyGameLogic?.ApplyCreatorValueOnlyTargetsFromText(text);
        }

        private void OnRepresentationChanged(int index)
        {
            // The bounds check keeps a stale index from reading past the current code list.
            if (suppressCallbacks || disp?.GameControllerSCR == null || index < 0 || index >= representationCodes.Count)
            {
                return;
            }

            // When the controller accepts the change, the representation dropdown is not rebuilt
            // here.
            if (disp.GameControllerSCR.ApplyRepresentation(representationCodes[index]))
            {
                // Value-only targets are written in the game's representation.
                RefreshCreatorTargetingWidgets();
            }
            else
            {
                // On refusal the list is rebuilt and the active representation reselected, so the
                // dropdown shows the one still in force.
                RefreshRepresentationWidget();
            }
        }

        private void OnAllowedNumbersChanged(int index)
        {
            if (suppressCallbacks || disp?.GameControllerSCR == null || index < 0 || index >= allowedNumbersCodes.Count)
            {
                return;
            }

            // On refusal the list is rebuilt around the active set, so the dropdown shows the set
            // still in force.
            if (!disp.GameControllerSCR.ApplyAllowedNumbers(allowedNumbersCodes[index]))
            {
                RefreshAllowedNumbersWidget();
            }
        }

        private void Update()
        {
            // This runs every frame but does work only when the pixel size has changed since the
            // last ApplyLayout.
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
            {
                return;
            }

            ApplyLayout();
            // The chip is laid out again because its size and fonts depend on the bar's new width
            // and height.
            RefreshTargetChip();
        }

        private void ApplyLayout()
        {
            // The size is recorded before layout, so that Update skips until the next change.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            // The settings hold percentages; dividing by 100 gives the 0 to 1 fractions used here,
            // so 85 becomes 0.85.
            VirtualScreenUiLayout.ApplyHorizontalBounds(
                barRect,
                GameSettings.TargetInfoBarFromYPercent / 100f,
                GameSettings.TargetInfoBarToYPercent / 100f,
                MinimalYXRatioPercent());
        }

        private bool IsCreator()
        {
            return disp != null && disp.GameMode == GameModeType.Hexcreator;
        }

        private float MinimalYXRatioPercent()
        {
            // If any link in the settings chain is missing, the standard settings supply the
            // ratio.
            return disp?.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent ?? GameSettings.Standard().MinimalYXRatioPercent;
        }

        private float ResolveBarHeight()
        {
            // A rect under 1 unit high, or a missing barRect, means the bar has not been laid out
            // yet, so the height is derived from the virtual screen height.
            float h = barRect != null ? barRect.rect.height : 0f;
            if (h >= 1f)
            {
                return h;
            }
            return TargetInfoBarLayout.BarHeightFromVirtualScreen(VirtualScreen.ComputeCurrent(MinimalYXRatioPercent()).Height);
        }

        /// <summary>
        /// Zones always go under creatorRoot, and each zone's background is registered for
        /// recolouring by RefreshMode.
        /// </summary>
        private GameObject CreateZone(string name, out RectTransform zoneRt)
        {
            GameObject zoneGo = CreateChild(name, creatorRoot.transform);
            zoneRt = zoneGo.GetComponent<RectTransform>();
            Image zoneBackground = zoneGo.AddComponent<Image>();
            zoneBackground.raycastTarget = false;
            zoneBackgrounds.Add(zoneBackground);
            return zoneGo;
        }

        private static void StretchInZone(RectTransform rt)
        {
            // The widget fills its zone less 2 units on every side; a 200 × 40 zone holds a 196 ×
            // 36 widget.
            const float inset = 2f;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        /// <summary>
        /// With anchors and pivot at the left middle, x is the distance from the chip's left edge
        /// and the element stays vertically centred.
        /// </summary>
        private static void PlaceInChip(RectTransform rt, float x, float width, float height)
        {
            rt.anchorMin = new Vector2(0f, 0.5f);
            rt.anchorMax = new Vector2(0f, 0.5f);
            rt.pivot = new Vector2(0f, 0.5f);
            rt.anchoredPosition = new Vector2(x, 0f);
            rt.sizeDelta = new Vector2(width, height);
        }

        private static TextMeshProUGUI CreateChipLabel(string name, Transform parent)
        {
            TextMeshProUGUI label = CreateChild(name, parent).AddComponent<TextMeshProUGUI>();
            // Chip labels are display only, so they do not catch raycasts.
            label.raycastTarget = false;
            return label;
        }

        private static GameObject CreateStretchedChild(string name, Transform parent)
        {
            // Zero anchors-to-edges offsets make the child cover its parent exactly.
            GameObject go = CreateChild(name, parent);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return go;
        }

        private static GameObject CreateChild(string name, Transform parent)
        {
            // The RectTransform is given at creation, so the object is a UI element from the
            // start; parenting keeps local values.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = 5; // UI
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
