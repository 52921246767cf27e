using Assets.Scripts.Conf;
using Assets.Scripts.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Geometry for the SelleRix bottom awards bar (icon + quantity per collectible).
    /// </summary>
    public static class AwardsBarLayout
    {
        /// <summary>Icon height as a fraction of the awards bar height.</summary>
        public const float IconHeightFraction = 0.82f;

        /// <summary>Empirical glyph width per digit at font size 1 (TextMeshPro default).</summary>
        public const float CountDigitEmWidth = 0.62f;

        /// <summary>Awards icon + count content uses the full bar width.</summary>
        public const float AwardsContentWidthPercent = 1f;

        /// <summary>User, branch, and status messages share the left 75% of the bar.</summary>
        public const float ListMessageWidthPercent = 0.75f;

        /// <summary>
        /// The zone spans 0 to 0.75 of the bar width, the same fraction as ListMessageWidthPercent.
        /// </summary>
        public const float ListMessageZoneStartPercent = 0f;
        public const float ListMessageZoneEndPercent = 0.75f;

        /// <summary>Background chip around a message (inset from zone edges).</summary>
        public const float ListMessageHorizontalPadding = 8f;

        /// <summary>Minimum editable text width inside the message zone.</summary>
        public const float ListMessageMinEditableInnerWidth = 96f;

        public static Color CountTextColor(Color barBackground)
        {
            return MyUtil.getOppositeBlackWhiteColor(barBackground);
        }

        public static float BarHeightFromVirtualScreen(float virtualScreenHeight)
        {
            // Height is the bar's share of the virtual screen, never below 1. For example, a 10
            // percent band on a 1920-unit screen gives 192.
            float percent = GameSettings.AwardsBarToYPercent - GameSettings.AwardsBarFromYPercent;
            return Mathf.Max(1f, virtualScreenHeight * percent / 100f);
        }

        public static float IconSize(float barHeight)
        {
            // For example, a 100-unit bar gives an 82-unit icon.
            return Mathf.Max(1f, barHeight) * IconHeightFraction;
        }

        public static float CountFontSize(float barHeight)
        {
            float ceiling = GameMessageBarTextFit.ScaledFontSizeMax();
            // Uses 90% of bar height, capped by the shared maximum. For example, a 40-unit bar
            // gives 36 unless the ceiling is lower.
            float byBar = Mathf.Max(1f, barHeight) * 0.9f;
            return Mathf.Min(ceiling, byBar);
        }

        public static float CountWidth(float fontSize, int quantity)
        {
            // Digits are counted without the sign. Zero counts as one digit.
            int digits = Mathf.Max(1, Mathf.Abs(quantity).ToString().Length);
            // Width is never below one font size. At size 40, quantity 7 gives 40 (0.62 raised to
            // 1), and 123 gives 40 * 1.86 = 74.4.
            return Mathf.Max(1f, fontSize) * Mathf.Max(1f, CountDigitEmWidth * digits);
        }

        /// <summary>Awards scroll host spans the full awards bar width.</summary>
        public static void ApplyAwardsContentAnchors(RectTransform rt)
        {
            if (rt == null) return;

            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>Anchors a message to the left 75% of the bar width.</summary>
        public static void ApplyListMessageAnchors(RectTransform rt)
        {
            if (rt == null) return;

            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(ListMessageWidthPercent, 1f);
            rt.pivot = new Vector2(0f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        public static float ListMessageChipWidth(float textWidth, float barWidth)
        {
            float horizontalPadding = ListMessageHorizontalPadding * 2f;
            // Text plus 8 units of padding each side, clamped between 16 and 75% of the bar. With
            // a 400 bar, text 100 gives 116 and text 500 gives 300.
            float maxWidth = Mathf.Max(1f, barWidth) * 75f / 100f;
            return Mathf.Clamp(Mathf.Max(0f, textWidth) + horizontalPadding, horizontalPadding, maxWidth);
        }

        /// <summary>Fixed-width message anchored at the left edge, clamped to 75% of the bar width.</summary>
        public static void ApplyListMessageWidth(RectTransform rt, float width, float barWidth)
        {
            if (rt == null) return;

            float maxWidth = Mathf.Max(1f, barWidth) * 75f / 100f;
            float clampedWidth = Mathf.Clamp(width, 1f, maxWidth);

            // Both anchors sit on the left edge, so offsetMax.x is the absolute width.
            rt.anchorMin = new Vector2(0f, 0f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = new Vector2(clampedWidth, 0f);
        }

        public static void ApplyAwardRow(HorizontalLayoutGroup layout)
        {
            if (layout == null) return;

            layout.spacing = 10f;
            layout.childAlignment = TextAnchor.MiddleRight;
            // Reversed order with right alignment places the first child, the coin row, at the
            // right edge.
            layout.reverseArrangement = true;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;
            layout.padding = new RectOffset(2, 4, 0, 0);
        }

        public static readonly Color ListMessageColor = Color.black;
        public static readonly Color ListMessageBackground = Color.white;
    }
}
