/*
 * Derives the awards gallery overlay's vertical sizes from the shared DialogLayoutMetrics, so the
 * title, the award rows and the close button scale together. The header and footer blocks are the
 * insets the presenter gives the scroll area from the panel's top and bottom edges.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Layout constants for awards quantities gallery overlay (portrait virtual screen).
    /// </summary>
    public static class AwardsGalleryOverlayLayout
    {
        /// <summary>Sorting order of the overlay canvas.</summary>
        public const int OverlaySortingOrder = 120;

        public const float CloseButtonHeightPercent = 7f;

        /// <summary>Row icon height as a fraction of row height.</summary>
        public const float RowIconHeightFraction = 0.82f;

        public static float CloseButtonHeight(DialogLayoutMetrics metrics)
        {
            return metrics.ButtonHeight;
        }

        public static float TitleHeight(DialogLayoutMetrics metrics)
        {
            return metrics.TitleRowHeight;
        }

        /// <summary>
        /// Space above the list is the top padding, then the title row, then one spacing gap. Its
        /// value becomes the scroll host's top inset, so rows start below the title.
        /// </summary>
        public static float HeaderBlock(DialogLayoutMetrics metrics)
        {
            return metrics.PanelPaddingTop + TitleHeight(metrics) + metrics.Spacing;
        }

        public static float FooterBlock(DialogLayoutMetrics metrics)
        {
            return metrics.PanelPaddingBottom + CloseButtonHeight(metrics) + metrics.Spacing;
        }

        /// <summary>
        /// Rows reuse the button height, so an award row is as tall as the close button, and each
        /// row icon is 82% of that.
        /// </summary>
        public static float RowHeight(DialogLayoutMetrics metrics)
        {
            return metrics.ButtonHeight;
        }

        public static float RowIconSize(DialogLayoutMetrics metrics)
        {
            return RowHeight(metrics) * RowIconHeightFraction;
        }
    }
}
