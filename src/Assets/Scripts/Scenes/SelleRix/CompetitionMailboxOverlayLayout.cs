/*
 * Derives mailbox overlay row sizes from dialog metrics. Row height scales with button height and
 * fonts scale with virtual screen width. Icon and control sizes take the smallest of several caps
 * so they fit inside the padded row. NonTextRowWidth sums the fixed parts of a row, and
 * LongestTitleWidth estimates how wide a 22-character title is.
 */
using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    public static class CompetitionMailboxOverlayLayout
    {
        public const float RowHeightButtonMultiplier = 1.75f;
        public const float RowControlSizeButtonMultiplier = 0.75f;
        public const float PrizeIconInnerFraction = 0.78f;
        public const float PrizeIconMaxWidthPercent = 12f;
        public const float RowTitleFontWidthPercent = 3.4f;
        public const float RowDetailFontWidthPercent = 2.5f;
        public const float RowControlMaxWidthPercent = 5.5f;
        public const float ActionFontControlFraction = 0.42f;
        public const float TextLineHeightEm = 1.4f;
        public const float AverageGlyphWidthEm = 0.55f;
        public const float LongestTitleChars = 22f;
        public const float RowPaddingMinFraction = 0.08f;

        public static float RowHeight(DialogLayoutMetrics metrics)
        {
            return metrics.ButtonHeight * RowHeightButtonMultiplier;
        }

        public static float RowPadding(DialogLayoutMetrics metrics)
        {
            // Padding is at least the dialog spacing and at least 8% of the row height. With
            // button height 40 and spacing 4, the row height is 70 and the padding is max(4, 5.6)
            // = 5.6.
            return Mathf.Max(metrics.Spacing, RowHeight(metrics) * RowPaddingMinFraction);
        }

        public static float InnerRowHeight(DialogLayoutMetrics metrics)
        {
            // Clamped to 1 so small metrics never give a zero or negative height. Continuing the
            // example, 70 − 11.2 = 58.8.
            return Mathf.Max(1f, RowHeight(metrics) - RowPadding(metrics) * 2f);
        }

        public static float FooterHeight(DialogLayoutMetrics metrics)
        {
            return metrics.ButtonHeight;
        }

        public static float TitleFontSize(DialogLayoutMetrics metrics)
        {
            return metrics.TitleFontSize;
        }

        public static float RowTitleFontSize(DialogLayoutMetrics metrics)
        {
            return metrics.VirtualScreenWidth * RowTitleFontWidthPercent / 100f;
        }

        public static float RowDetailFontSize(DialogLayoutMetrics metrics)
        {
            return metrics.VirtualScreenWidth * RowDetailFontWidthPercent / 100f;
        }

        public static float PrizeIconSize(DialogLayoutMetrics metrics)
        {
            float innerHeight = InnerRowHeight(metrics);
            // The icon fills 78% of the inner row height but never more than 12% of the virtual
            // width. Here 58.8 × 0.78 ≈ 45.9, so at width 1000 the 120 cap does not apply.
            return Mathf.Min(
                innerHeight * PrizeIconInnerFraction,
                metrics.VirtualScreenWidth * PrizeIconMaxWidthPercent / 100f);
        }

        public static float RowControlSize(DialogLayoutMetrics metrics)
        {
            // Takes the smallest of three caps. With button height 40 the button cap is 30, and it
            // wins unless 5.5% of the width or the inner row height is smaller.
            return Mathf.Min(
                metrics.ButtonHeight * RowControlSizeButtonMultiplier,
                metrics.VirtualScreenWidth * RowControlMaxWidthPercent / 100f,
                InnerRowHeight(metrics));
        }

        public static float ActionFontSize(DialogLayoutMetrics metrics)
        {
            return RowControlSize(metrics) * ActionFontControlFraction;
        }

        public static float LongestTitleWidth(DialogLayoutMetrics metrics)
        {
            // Estimates the width by assuming each glyph is 0.55 em wide.
            return RowTitleFontSize(metrics) * AverageGlyphWidthEm * LongestTitleChars;
        }

        public static float NonTextRowWidth(DialogLayoutMetrics metrics)
        {
            // Adds both paddings, the icon, two row controls and three spacing gaps.
            return RowPadding(metrics) * 2f
                + PrizeIconSize(metrics)
                + RowControlSize(metrics) * 2f
                + metrics.Spacing * 3f;
        }
    }
}
