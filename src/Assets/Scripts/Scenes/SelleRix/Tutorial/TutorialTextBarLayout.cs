/*
 * Anchors a headline bar's RectTransform horizontally between 3% and 97% of the virtual screen and
 * vertically between two given percentages of the parent. The ratio overload computes the current
 * virtual screen and delegates to the rect overload.
 */
using Assets.Scripts.Util;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Portrait headline bar: left/right <b>3%</b>/<b>97%</b>, vertical % from viewport setup.
    /// </summary>
    public static class TutorialTextBarLayout
    {
        /// <summary>Inset from each side edge (portrait).</summary>
        public const float HorizontalFromFraction = 0.03f;
        public const float HorizontalToFraction = 0.97f;

        public static float NormalizedLeft(VirtualScreenRect virtualScreen)
        {
            return virtualScreen.NormalizedX(HorizontalFromFraction);
        }

        public static float NormalizedRight(VirtualScreenRect virtualScreen)
        {
            return virtualScreen.NormalizedX(HorizontalToFraction);
        }

        public static void Apply(RectTransform barRect, float fromYPercent, float toYPercent, float minimalYXRatioPercent)
        {
            Apply(barRect, fromYPercent, toYPercent, VirtualScreen.ComputeCurrent(minimalYXRatioPercent));
        }

        public static void Apply(RectTransform barRect, float fromYPercent, float toYPercent, VirtualScreenRect virtualScreen)
        {
            if (barRect == null)
            {
                return;
            }

            // Y percents map straight to anchor fractions, so 85 and 95 give anchors 0.85 and
            // 0.95; only x goes through the virtual screen.
            barRect.anchorMin = new Vector2(NormalizedLeft(virtualScreen), fromYPercent / 100f);
            barRect.anchorMax = new Vector2(NormalizedRight(virtualScreen), toYPercent / 100f);
            // Zero offsets make the rect fill its anchor box exactly.
            barRect.offsetMin = Vector2.zero;
            barRect.offsetMax = Vector2.zero;
        }
    }
}
