namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    using Assets.Scripts.Util;
    using UnityEngine;

    /// <summary>
    /// Responsive sizes for modal dialogs.
    /// </summary>
    public readonly struct DialogLayoutMetrics
    {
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

            var buttonHeight = VirtualScreenMetrics.HeightLayoutUnits(7f, vs, physicalWidth, physicalHeight);
            var spacing = VirtualScreenMetrics.HeightLayoutUnits(1f, vs, physicalWidth, physicalHeight);
            var treeViewportHeight = VirtualScreenMetrics.HeightLayoutUnits(40f, vs, physicalWidth, physicalHeight);
            var panelPaddingTop = VirtualScreenMetrics.HeightLayoutUnits(4f, vs, physicalWidth, physicalHeight);
            var panelPaddingBottom = VirtualScreenMetrics.HeightLayoutUnits(4f, vs, physicalWidth, physicalHeight);
            var panelPaddingHorizontal = VirtualScreenMetrics.WidthCanvasUnits(3.5f, vs);
            var labelRowHeight = VirtualScreenMetrics.HeightLayoutUnits(4f, vs, physicalWidth, physicalHeight);
            var titleRowHeight = VirtualScreenMetrics.HeightLayoutUnits(5f, vs, physicalWidth, physicalHeight);
            var inputFieldHeight = VirtualScreenMetrics.HeightLayoutUnits(3.5f, vs, physicalWidth, physicalHeight);
            var messageHeight = VirtualScreenMetrics.HeightLayoutUnits(5f, vs, physicalWidth, physicalHeight);
            var treeRowHeight = VirtualScreenMetrics.HeightLayoutUnits(3.5f, vs, physicalWidth, physicalHeight);
            var radioButtonSize = VirtualScreenMetrics.HeightLayoutUnits(4f, vs, physicalWidth, physicalHeight);

            var buttonFontSize = MobileUiFontScale.ScaledTmpFontSize(22f);
            var bodyFontSize = buttonFontSize + 2f;
            var titleFontSize = bodyFontSize + 2f;
            var treeFontSize = bodyFontSize;
            var radioFontSize = bodyFontSize;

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

        public float HeightLayoutUnits(float percent, float physicalWidth, float physicalHeight)
        {
            var vs = VirtualScreen.Compute(physicalWidth, physicalHeight, MinimalYXRatioPercent);
            return VirtualScreenMetrics.HeightLayoutUnits(percent, vs, physicalWidth, physicalHeight);
        }

        public float HeightLayoutUnits(float percent)
        {
            return HeightLayoutUnits(percent, Screen.width, Screen.height);
        }
    }
}
