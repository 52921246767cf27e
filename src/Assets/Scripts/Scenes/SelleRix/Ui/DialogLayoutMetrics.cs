/*
 * Computes the sizes modal dialogs use: control heights and padding as percentages of a virtual
 * screen, plus font sizes. The virtual screen comes from VirtualScreen.Compute, using the physical
 * size and a minimal ratio percent, and each theme percentage is converted through
 * VirtualScreenMetrics. The resulting readonly struct keeps that ratio and the virtual size, so
 * HeightLayoutUnits can convert further percentages later.
 */
namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    using Assets.Scripts.Util;
    using UnityEngine;

    /// <summary>
    /// Responsive sizes for modal dialogs.
    /// </summary>
    public readonly struct DialogLayoutMetrics
    {
        /// <summary>
        /// All values are fixed at construction; a new Compute call is needed to reflect a changed
        /// screen size.
        /// </summary>
        public readonly float ButtonHeight;
        public readonly float Spacing;
        public readonly float TreeViewportHeight;
        public readonly float PanelPaddingTop;
        public readonly float PanelPaddingBottom;
        public readonly float PanelPaddingHorizontal;
        public readonly float LabelRowHeight;
        public readonly float TitleRowHeight;
        public readonly float InputFieldHeight;
        public readonly float MessageHeight;
        public readonly float TreeRowHeight;
        public readonly float RadioButtonSize;
        public readonly float ButtonFontSize;
        public readonly float BodyFontSize;
        public readonly float TitleFontSize;
        public readonly float TreeFontSize;
        public readonly float RadioFontSize;
        public readonly float MinimalYXRatioPercent;
        public readonly float VirtualScreenHeight;
        public readonly float VirtualScreenWidth;

        private DialogLayoutMetrics(
            float buttonHeight,
            float spacing,
            float treeViewportHeight,
            float panelPaddingTop,
            float panelPaddingBottom,
            float panelPaddingHorizontal,
            float labelRowHeight,
            float titleRowHeight,
            float inputFieldHeight,
            float messageHeight,
            float treeRowHeight,
            float radioButtonSize,
            float buttonFontSize,
            float bodyFontSize,
            float titleFontSize,
            float treeFontSize,
            float radioFontSize,
            float minimalYXRatioPercent,
            float virtualScreenHeight,
            float virtualScreenWidth)
        {
            ButtonHeight = buttonHeight;
            Spacing = spacing;
            TreeViewportHeight = treeViewportHeight;
            PanelPaddingTop = panelPaddingTop;
            PanelPaddingBottom = panelPaddingBottom;
            PanelPaddingHorizontal = panelPaddingHorizontal;
            LabelRowHeight = labelRowHeight;
            TitleRowHeight = titleRowHeight;
            InputFieldHeight = inputFieldHeight;
            MessageHeight = messageHeight;
            TreeRowHeight = treeRowHeight;
            RadioButtonSize = radioButtonSize;
            ButtonFontSize = buttonFontSize;
            BodyFontSize = bodyFontSize;
            TitleFontSize = titleFontSize;
            TreeFontSize = treeFontSize;
            RadioFontSize = radioFontSize;
            MinimalYXRatioPercent = minimalYXRatioPercent;
            VirtualScreenHeight = virtualScreenHeight;
            VirtualScreenWidth = virtualScreenWidth;
        }

        /// <summary>
        /// Reads the current Screen size. The overload below takes explicit sizes, so it does not
        /// depend on Screen.
        /// </summary>
        public static DialogLayoutMetrics Compute(float minimalYXRatioPercent)
        {
            return Compute(minimalYXRatioPercent, Screen.width, Screen.height);
        }

        public static DialogLayoutMetrics Compute(
            float minimalYXRatioPercent,
            float physicalWidth,
            float physicalHeight)
        {
            var vs = VirtualScreen.Compute(physicalWidth, physicalHeight, minimalYXRatioPercent);

            // Each vertical size converts its theme percent with HeightLayoutUnits, which also
            // receives the physical size.
            var buttonHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogButtonHeightPercent, vs, physicalWidth, physicalHeight);
            var spacing = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogControlSpacingPercent, vs, physicalWidth, physicalHeight);
            var treeViewportHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogTreeViewportHeightPercent, vs, physicalWidth, physicalHeight);
            var panelPaddingTop = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogPanelPaddingVerticalPercent, vs, physicalWidth, physicalHeight);
            // Top and bottom padding use the same vertical percent, so they are always equal.
            var panelPaddingBottom = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogPanelPaddingVerticalPercent, vs, physicalWidth, physicalHeight);
            // This is the only width-based value; it uses canvas units of the virtual width and
            // takes no physical size.
            var panelPaddingHorizontal = VirtualScreenMetrics.WidthCanvasUnits(SelleRixUiTheme.DialogPanelPaddingHorizontalPercent, vs);
            var labelRowHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogLabelRowHeightPercent, vs, physicalWidth, physicalHeight);
            var titleRowHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogTitleRowHeightPercent, vs, physicalWidth, physicalHeight);
            var inputFieldHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogInputFieldHeightPercent, vs, physicalWidth, physicalHeight);
            var messageHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogMessageHeightPercent, vs, physicalWidth, physicalHeight);
            var treeRowHeight = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogTreeRowHeightPercent, vs, physicalWidth, physicalHeight);
            var radioButtonSize = VirtualScreenMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogRadioButtonSizePercent, vs, physicalWidth, physicalHeight);

            // Only the button font is scaled. Body adds a fixed offset to it, the title adds
            // another to the body, and tree and radio text reuse the body size. Example: if
            // scaling gave 30 and both offsets were 2, body would be 32 and title 34.
            var buttonFontSize = MobileUiFontScale.ScaledTmpFontSize(SelleRixUiTheme.FontSizeButton);
            var bodyFontSize = buttonFontSize + SelleRixUiTheme.DialogBodyFontSizeOverButton;
            var titleFontSize = bodyFontSize + SelleRixUiTheme.DialogTitleFontSizeOverBody;
            var treeFontSize = bodyFontSize;
            var radioFontSize = bodyFontSize;

            // The ratio and virtual size are stored alongside the sizes so later conversions can
            // reuse the ratio.
            return new DialogLayoutMetrics(
                buttonHeight,
                spacing,
                treeViewportHeight,
                panelPaddingTop,
                panelPaddingBottom,
                panelPaddingHorizontal,
                labelRowHeight,
                titleRowHeight,
                inputFieldHeight,
                messageHeight,
                treeRowHeight,
                radioButtonSize,
                buttonFontSize,
                bodyFontSize,
                titleFontSize,
                treeFontSize,
                radioFontSize,
                minimalYXRatioPercent,
                vs.Height,
                vs.Width);
        }

        /// <summary>
        /// Recomputes the virtual screen from the given physical size with the stored ratio,
        /// instead of using the stored virtual size. A call made after a resize therefore reflects
        /// the new size.
        /// </summary>
        public float HeightLayoutUnits(float percent, float physicalWidth, float physicalHeight)
        {
            var vs = VirtualScreen.Compute(physicalWidth, physicalHeight, MinimalYXRatioPercent);
            return VirtualScreenMetrics.HeightLayoutUnits(percent, vs, physicalWidth, physicalHeight);
        }

        /// <summary>
        /// Uses the current Screen size.
        /// </summary>
        public float HeightLayoutUnits(float percent)
        {
            return HeightLayoutUnits(percent, Screen.width, Screen.height);
        }
    }
}
