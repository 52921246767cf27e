using UnityEngine;
using TMPro;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Keeps tutorial instruction lines inside the bar by shrinking glyphs;
    /// autosize picks the largest size that still wraps within the bar.
    /// </summary>
    public static class TutorialTextBarTextFit
    {
        public static void Apply(TextMeshProUGUI tmp, float fontSizeMaxBase, float fontSizeMinBase)
        {
            if (tmp == null)
            {
                return;
            }

            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.Normal;
            // Nothing is truncated. Autosizing handles the fit, and text still overflows if the
            // minimum size is too large.
            tmp.overflowMode = TextOverflowModes.Overflow;
            tmp.extraPadding = true;
            tmp.richText = true;

            tmp.enableAutoSizing = true;
            // Base sizes are scaled before assignment, so callers pass unscaled values.
            tmp.fontSizeMax = MobileUiFontScale.ScaledTmpFontSize(fontSizeMaxBase);
            tmp.fontSizeMin = MobileUiFontScale.ScaledTmpFontSize(fontSizeMinBase);
            // Applies autosizing now, so the fitted size is available in the same frame.
            tmp.ForceMeshUpdate();
        }
    }
}
