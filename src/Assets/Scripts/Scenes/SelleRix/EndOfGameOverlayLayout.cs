/*
 * Computes the rects for the end-of-game bar from DialogLayoutMetrics. The bar spans the parent's
 * full width, is anchored to its bottom and is raised by PanelPaddingBottom. The button fills the
 * bar, inset by Spacing on every side. Both apply methods return without change on a null rect.
 */
using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Shared UGUI rect math for the end-of-game New Game bar.</summary>
    public static class EndOfGameOverlayLayout
    {
        public static float ButtonInset(DialogLayoutMetrics metrics)
        {
            return metrics.Spacing;
        }

        public static float BarHeight(DialogLayoutMetrics metrics)
        {
            // Example: ButtonHeight 80 and Spacing 12 give 80 + 12 * 2 = 104, so the button keeps
            // exactly 80 after its insets.
            return metrics.ButtonHeight + ButtonInset(metrics) * 2f;
        }

        public static Vector2 BarOffsetMin(DialogLayoutMetrics metrics)
        {
            return new Vector2(0f, metrics.PanelPaddingBottom);
        }

        public static Vector2 BarOffsetMax(DialogLayoutMetrics metrics)
        {
            // With PanelPaddingBottom 20 and that 104 bar height, the bar spans y 20 to 124 above
            // the parent's bottom edge.
            return new Vector2(0f, metrics.PanelPaddingBottom + BarHeight(metrics));
        }

        public static void ApplyBarRect(RectTransform bar, DialogLayoutMetrics metrics)
        {
            if (bar == null)
            {
                return;
            }

            bar.anchorMin = new Vector2(0f, 0f);
            bar.anchorMax = new Vector2(1f, 0f);
            bar.pivot = new Vector2(0.5f, 0f);
            bar.offsetMin = BarOffsetMin(metrics);
            bar.offsetMax = BarOffsetMax(metrics);
        }

        public static void ApplyButtonRect(RectTransform button, DialogLayoutMetrics metrics)
        {
            if (button == null)
            {
                return;
            }

            float inset = ButtonInset(metrics);
            button.anchorMin = Vector2.zero;
            button.anchorMax = Vector2.one;
            button.pivot = new Vector2(0.5f, 0.5f);
            // The negative offsetMax pulls the right and top edges inward by the same inset that
            // offsetMin applies to the left and bottom.
            button.offsetMin = new Vector2(inset, inset);
            button.offsetMax = new Vector2(-inset, -inset);
        }
    }
}
