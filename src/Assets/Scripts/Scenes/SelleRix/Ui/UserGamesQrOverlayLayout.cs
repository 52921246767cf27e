using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Geometry helpers for <see cref="UserGamesQrOverlay"/>: keeps the QR image and its caption
    /// on screen for any screen aspect ratio.
    /// </summary>
    public static class UserGamesQrOverlayLayout
    {
        /// <summary>Sorting order of the nested overlay canvas, so it draws above the user-games UI.</summary>
        public const int OverlaySortingOrder = 400;

        /// <summary>
        /// Margin between the QR display area and the nearest screen edge,
        /// as a fraction of the short screen side.
        /// </summary>
        public const float MarginFraction = 0.02f;

        /// <summary>QR image is rendered this fraction of the QR display size on each axis.</summary>
        public const float QrImageFractionOfDisplay = 0.78f;

        public const float CaptionFontSize = 32f;
        public const float CaptionMinFontSize = 14f;

        /// <summary>UrlLabel width relative to the QR display size.</summary>
        public const float CaptionWidthFactor = 1.5f;

        public static float QrDisplaySize(float screenWidth, float screenHeight)
        {
            float qrSide = Mathf.Min(screenWidth, screenHeight) * (1f - 2f * MarginFraction);
            return qrSide > 1f ? qrSide : 1f;
        }

        /// <summary>Caption height: the part of the QR display size not taken by the QR image.</summary>
        public static float CaptionHeight(float displaySize) => displaySize * (1f - QrImageFractionOfDisplay);

        /// <summary>
        /// Anchored y of the QR image center, lifted to leave room for the caption below it.
        /// </summary>
        public static float QrVerticalOffset(float displaySize)
        {
            return CaptionHeight(displaySize) * 0.35f;
        }

        /// <summary>
        /// Anchored y of the caption's top edge: just below the QR image with an 8-unit gap.
        /// </summary>
        public static float CaptionVerticalOffset(float displaySize)
        {
            float qrSize = displaySize * QrImageFractionOfDisplay;
            return QrVerticalOffset(displaySize) - qrSize * 0.5f - 8f;
        }
    }
}
