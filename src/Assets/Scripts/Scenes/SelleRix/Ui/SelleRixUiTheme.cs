using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>
    /// Shared UI constants for the SelleRix host UI.
    /// </summary>
    public static class SelleRixUiTheme
    {
        // Relative sizes keep UI consistent with the current screen resolution.
        public const float DialogButtonHeightPercent = 7f;

        public const float DialogControlSpacingPercent = 1f;

        // Viewport height for tree dialogs (percent of screen height).
        public const float DialogTreeViewportHeightPercent = 40f;

        public const float DialogContextMenuWidthPercent = 100f;

        /// <summary>
        /// Computed from the constants: (28 + 8) × 2.25 = 81.
        /// </summary>
        public static float TreeRowHeight => (TreeItemHeightCompact + TreeRowExtraPadding) * TreeRowHeightScale;

        public const float DialogContextMenuMaxHeightPercent = 70f;

        public const float DialogPanelPaddingVerticalPercent = 4f;

        public const float DialogPanelPaddingHorizontalPercent = 3.5f;

        public const float DialogLabelRowHeightPercent = 4f;

        public const float DialogTitleRowHeightPercent = 5f;

        public const float DialogInputFieldHeightPercent = 3.5f;

        public const float DialogMessageHeightPercent = 5f;

        public const float DialogTreeRowHeightPercent = 3.5f;

        public const float DialogRadioButtonSizePercent = 4f;

        public const float DialogFontHeightRatio = 0.32f;

        public const float DialogBodyFontSizeOverButton = 2f;

        public const float DialogTitleFontSizeOverBody = 2f;

        public const float DialogLogoHeightPercent = 22f;

        public const float DialogScrollBodyHeightPercent = 18f;

        public const float ButtonCornerRadius = 6f;

        public const float ButtonCornerRadiusLarge = 14f;

        public const float ButtonMinHeightStandard = 56f;

        public const float ButtonMinHeightMenu = 56f;

        public const float ButtonMinHeightPanel = 56f;

        public const float ButtonMinHeightOverlay = 56f;

        public const float ButtonSpacing = 10f;

        /// <summary>
        /// Changing this or TreeRowExtraPadding also changes TreeRowHeight.
        /// </summary>
        public const float TreeItemHeightCompact = 28f;

        public const float TreeRowExtraPadding = 8f;

        /// <summary>
        /// Multiplier applied to the sum of <see cref="TreeItemHeightCompact"/> and
        /// <see cref="TreeRowExtraPadding"/> to give <see cref="TreeRowHeight"/>.
        /// </summary>
        public const float TreeRowHeightScale = 2.25f;

        /// <summary>
        /// Number of tree rows visible inside the tree viewport before the content
        /// region starts scrolling.
        /// </summary>
        public const float TreeViewportVisibleRows = 8f;

        public const float TreeViewportHeightScale = 2f;

        /// <summary>
        /// Multiplier applied to the scaled tree viewport height.
        /// </summary>
        public const float TreeViewportHeightFactor = 2f / 3f;

        public const float FontSizeTitle = 36f;

        public const float FontSizeBody = 22f;

        public const float FontSizeButton = 22f;

        public const float FontSizeRadio = 16f;

        public const float FontSizeTree = 16f;

        public const float FontSizeMessage = 14f;

        public const float RadioButtonOuterSize = 40f;

        public const float RadioButtonInnerDotRatio = 0.42f;

        public const float FieldCornerRadius = 4f;

        /// <summary>
        /// Confirm dialogs only (outer corners; title bar and buttons stay square).
        /// </summary>
        public const float ConfirmBoxCornerRadius = 8f;

        public const float PanelPaddingH = 16f;

        public const float PanelPaddingTop = 16f;

        public const float PanelPaddingBottom = 16f;

        public const float PanelPaddingSettingsH = 40f;

        public const float PanelPaddingSettingsTop = 80f;

        public const float PanelPaddingSettingsBottom = 80f;

        public const float FontSizeHeader = 40f;

        /// <summary>
        /// The classic palette copies this and the other palette colors below. Dark and dynamic
        /// inherit any they do not override.
        /// </summary>
        public static readonly Color PanelBackground = new Color(0.102f, 0.157f, 0.251f, 1f);       // #1A2840

        public static readonly Color PanelBackgroundSemiTransparent = new Color(0.102f, 0.157f, 0.251f, 0.85f);  // #1A2840 @ 85%

        /// <summary>
        /// Black at 65% alpha, so content behind a modal shows at 35% strength.
        /// </summary>
        public static readonly Color ModalOverlay = new Color(0f, 0f, 0f, 0.65f);

        /// <summary>Full-screen brand curtain behind loading, keyboard bootstrap, and project-load overlays.</summary>
        public static readonly Color BrandCurtainBackground = new Color(1f, 221f / 255f, 0f, 1f); // SelleRixYellow #FFDD00

        public static readonly Color TitleText = new Color(0.95f, 0.95f, 0.95f, 1f);

        public static readonly Color BodyText = new Color(0.92f, 0.92f, 0.92f, 1f);

        public static readonly Color BodyTextDim = new Color(0.78f, 0.78f, 0.80f, 1f);

        /// <summary>Disabled radio option: low contrast, still readable.</summary>
        public static readonly Color RadioOptionDisabled = new Color(0.48f, 0.5f, 0.54f, 1f);

        public static readonly Color WarningText = new Color(1.00f, 0.70f, 0.30f, 1f);

        /// <summary>Primary SelleRix control fill (#CEE397).</summary>
        public static readonly Color ButtonBackground = new Color(0xCE / 255f, 0xE3 / 255f, 0x97 / 255f, 1f);

        /// <summary>
        /// Hover and pressed are a brighter and a darker green than the primary fill.
        /// ApplyActionButton puts all three into the button's ColorBlock.
        /// </summary>
        public static readonly Color ButtonBackgroundHover = new Color(0.78f, 0.92f, 0.38f, 1f);

        public static readonly Color ButtonBackgroundPressed = new Color(0.62f, 0.78f, 0.25f, 1f);

        /// <summary>
        /// Alpha 0.60 lets the background show through disabled buttons.
        /// </summary>
        public static readonly Color ButtonBackgroundDisabled = new Color(0.55f, 0.60f, 0.45f, 0.60f);

        public static readonly Color ButtonText = new Color(0.165f, 0.165f, 0.165f, 1f);

        /// <summary>Tutorial nav glyphs and other high-visibility CTAs (#BFBFFF).</summary>
        public static readonly Color TutorialNavButton = new Color(
            0xBF / 255f,
            0xBF / 255f,
            1f,
            1f);

        /// <summary>
        /// Hex bytes over 255f: 0xD2 / 255f is about 0.824. Without the f suffix the division would
        /// be integer division and give 0.
        /// </summary>
        public static readonly Color TutorialNavButtonHover = new Color(
            0xD2 / 255f,
            0xD2 / 255f,
            1f,
            1f);

        public static readonly Color TutorialNavButtonPressed = new Color(
            0xA0 / 255f,
            0xA0 / 255f,
            0xE6 / 255f,
            1f);

        public static readonly Color TutorialNavButtonDisabled = new Color(
            0xBF / 255f,
            0xBF / 255f,
            1f,
            0.60f);

        /// <summary>
        /// Classic button border; the dynamic palette overrides it.
        /// </summary>
        public static readonly Color ButtonBorder = new Color(0.353f, 0.431f, 0.275f, 1f);

        /// <summary>
        /// Darker than PanelBackground in every channel, so fields stand out inside panels.
        /// </summary>
        public static readonly Color FieldBackground = new Color(0.071f, 0.110f, 0.176f, 1f);   // #121C2D

        public static readonly Color FieldBorder = new Color(0.353f, 0.416f, 0.502f, 1f);       // #5A6A80

        public static readonly Color FieldText = new Color(0.92f, 0.92f, 0.92f, 1f);

        /// <summary>Bright accent for keyboard/gamepad focus rings.</summary>
        public static readonly Color KeyboardFocusRingColor = new Color(1.00f, 0.92f, 0.35f, 1f);

        /// <summary>Background for an armed drag state.</summary>
        public static readonly Color DragArmedBackground = new Color(1f, 0.92f, 0.35f, 0.90f);

        public const float BorderWidth = 1f;

        public const float BorderWidthOverlay = 2f;

        /// <summary>
        /// Weighted sum of the stored channel values. The weights add to 1, so white gives 1 and
        /// black 0. Alpha is ignored and no gamma correction is applied; PanelBackground gives
        /// about 0.151.
        /// </summary>
        public static float RelativeLuminance(Color c)
        {
            return 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
        }
    }
}
