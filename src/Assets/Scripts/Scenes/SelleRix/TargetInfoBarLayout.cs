/*
 * Sizes and positions the contents of the target-info bar. Horizontal zones are fixed fractions of
 * the bar's width. The target chip's font, slot width and padding all scale from a bar height,
 * which BarHeightFromVirtualScreen derives from the screen. Most Apply helpers stretch a
 * RectTransform over the full bar height between two width fractions with zero offsets;
 * ApplyCenteredChipRoot instead centers the chip group at a computed width. BuildTargetChipSides
 * reads the target list from a Game and turns it into left, current and right chip strings. The
 * class holds only constants and readonly colors, so its methods can be called in any order.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Conf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Horizontal zone fractions across bar width (Game creator top row; Game List card padding).
    /// </summary>
    public static class TargetInfoBarLayout
    {
        /// <summary>Target + mode chips row share (above player captions).</summary>
        public const float TargetZoneWidthPercent = 0.15f;

        /// <summary>
        /// Allowed numbers (creator target values), gap (right of target), placed left of representation.
        /// </summary>
        public const float AllowedNumbersZoneStartPercent = 0.69f;
        /// <summary>
        /// The allowed-numbers zone spans 0.69 to 0.89 of bar width, a width of 0.20. This leaves a
        /// 0.01 gap, matching WidgetZoneGapPercent, before the representation zone starts at 0.90.
        /// </summary>
        public const float AllowedNumbersZoneEndPercent = 0.89f;
        public const float AllowedNumbersZoneWidthPercent = AllowedNumbersZoneEndPercent - AllowedNumbersZoneStartPercent;

        /// <summary>Allowed numbers + game representation widget share (right of allowed-numbers gap).</summary>
        public const float RepresentationZoneStartPercent = 0.9f;
        /// <summary>
        /// Runs to the right edge of the bar, so the width works out to 0.10.
        /// </summary>
        public const float RepresentationZoneEndPercent = 1f;
        public const float RepresentationZoneWidthPercent = RepresentationZoneEndPercent - RepresentationZoneStartPercent;

        /// <summary>Creator targeting mode chip between target and allowed-numbers zones.</summary>
        public const float CreatorTargetingModeZoneStartPercent = 0.53f;
        /// <summary>
        /// Spans 0.53 to 0.68, a width of 0.15, and ends 0.01 before the allowed-numbers zone
        /// starts.
        /// </summary>
        public const float CreatorTargetingModeZoneEndPercent = 0.68f;
        public const float CreatorTargetingModeZoneWidthPercent =
            CreatorTargetingModeZoneEndPercent - CreatorTargetingModeZoneStartPercent;

        /// <summary>
        /// Game List target chips. Content is centered within the zone.
        /// </summary>
        public const float GameListChipsZoneStartPercent = 0f;
        public const float GameListChipsZoneEndPercent = 0.18f;
        /// <summary>
        /// Written as a literal rather than derived from the bounds. It equals end minus start
        /// (0.18 − 0), so changing either bound means updating it by hand.
        /// </summary>
        public const float GameListChipsZoneWidthPercent = 0.18f;

        /// <summary>
        /// Half-transparent white drawn behind widget zones. The caption color below is fully
        /// transparent, so captions get no fill of their own.
        /// </summary>
        public static readonly Color WidgetZoneBackgroundColor = new Color(1f, 1f, 1f, 0.5f);
        public static readonly Color PlayerCaptionBackgroundColor = Color.clear;

        /// <summary>Creator target values (gameRepresentation); collapses to low text, left of mode chip.</summary>
        public const float CreatorTargetValuesZoneStartPercent = 0.19f;
        /// <summary>
        /// Spans 0.19 to 0.50, a width of 0.31, leaving a 0.03 gap before the targeting-mode zone
        /// at 0.53.
        /// </summary>
        public const float CreatorTargetValuesZoneEndPercent = 0.5f;
        public const float CreatorTargetValuesZoneWidthPercent =
            CreatorTargetValuesZoneEndPercent - CreatorTargetValuesZoneStartPercent;

        /// <summary>Gap between adjacent bar zones (fraction of bar width).</summary>
        public const float WidgetZoneGapPercent = 0.01f;

        /// <summary>Tiny left pad, then L{n} immediately left of the target zone.</summary>
        public const float LevelExpressionLeftPadPercent = 0.01f;
        /// <summary>
        /// With the 0.01 pad, the level label covers 0.01 to 0.11 of bar width, which is the range
        /// ApplyLevelExpressionZoneAnchors applies.
        /// </summary>
        public const float LevelExpressionZoneWidthPercent = 0.10f;

        /// <summary>X fraction of bar width where left play caption + target start (below both chips).</summary>
        public const float LeftPadWidthPercent = 0.425f;

        /// <summary>Merged in-game target strip height: 115% of target-info bar height.</summary>
        public const float TargetChipGroupHeightOverBar = 1.15f;
        /// <summary>
        /// The neighbor font is 0.32 of the current-value font, floored at 8 in
        /// TargetChipNeighborFontSize.
        /// </summary>
        public const float TargetChipNeighborFontScale = 0.32f;
        /// <summary>After-play chips: minimal ring; side neighbor texts use the same scale as the in-game neighbors.</summary>
        public const float TargetChipGroupPadEm = 0.25f;
        /// <summary>
        /// Sorting order given to the chip's override canvas, so it draws above siblings that use
        /// lower orders.
        /// </summary>
        public const int TargetChipSortingOrder = 40;
        /// <summary>All digits widen the same neighbor slot (max score digits, e.g. 999).</summary>
        public const int TargetChipDigitCapacity = 3;
        /// <summary>
        /// Approximate width of one character in em units. Both slot sizing and
        /// EstimateChipTextWidth use it.
        /// </summary>
        public const float TargetChipDigitEmWidth = 0.62f;
        /// <summary>Inner padding fraction of zone size (small margin around full-size ellipse).</summary>
        public const float TargetChipRingPadEm = 0.55f;
        /// <summary>
        /// Fraction of zone width and height used as the label inset in TargetChipLabelPadding.
        /// </summary>
        public const float TargetChipInnerPadFraction = 0.12f;

        /// <summary>
        /// Converts the bar's vertical band, given in GameSettings as percentages of screen height,
        /// into units. For example, a band 8 points tall on a 1000-unit screen gives 80. The result
        /// is floored at 1 so all sizes derived from it stay positive.
        /// </summary>
        public static float BarHeightFromVirtualScreen(float virtualScreenHeight)
        {
            float barPct = GameSettings.TargetInfoBarToYPercent - GameSettings.TargetInfoBarFromYPercent;
            return Mathf.Max(1f, virtualScreenHeight * barPct / 100f);
        }

        /// <summary>Current value is largest on the bar (~10–20% larger).</summary>
        public static float TargetChipFontSize(float barHeight)
        {
            // The font is 0.76 of the current slot. With an 80-unit bar the slot is 92 and the
            // font is about 69.9. The result is floored at 1.
            float currentSlot = TargetChipCurrentSlotSize(barHeight);
            const float cellEm = 0.76f;
            return Mathf.Max(1f, currentSlot * Mathf.Max(0.2f, cellEm));
        }

        /// <summary>Left/right neighbors: 1/3 of current-number font.</summary>
        public static float TargetChipNeighborFontSize(float barHeight)
            => Mathf.Max(8f, TargetChipFontSize(barHeight) * TargetChipNeighborFontScale);

        /// <summary>
        /// Group height from <see cref="TargetChipGroupHeightOverBar"/>; grow bar when that exceeds bar height.
        /// </summary>
        public static bool TargetChipNeedsOverflowHost(float barHeight)
            => TargetChipGroupHeight(barHeight) > barHeight;

        /// <summary>
        /// Current-number slot: height 115% of bar; width grows for long numbers and is never below 115% of bar height.
        /// </summary>
        public static float TargetChipCurrentSlotSize(float barHeight)
            => Mathf.Max(1f, barHeight) * TargetChipGroupHeightOverBar;

        /// <summary>Wider than tall when the current value needs more horizontal room (always ≥ merged height).</summary>
        public static float TargetChipCurrentSlotWidth(float barHeight, int digitCount)
        {
            // Width is the larger of the square slot and the text-driven width. The font is 0.76
            // of the slot and the text width is divided by 0.76 again, so slotFromText equals slot
            // × 0.62 × digits. One digit therefore keeps the square slot, while two or more widen
            // it: with an 80-unit bar the slot is 92, two digits give about 114 and three give
            // about 171.
            float slotSize = TargetChipCurrentSlotSize(barHeight);
            // Zero or negative counts are treated as one digit.
            int digits = Mathf.Max(1, digitCount);
            float textWidth = TargetChipFontSize(barHeight) * TargetChipDigitEmWidth * digits;
            const float cellEm = 0.76f;
            float slotFromText = textWidth / Mathf.Max(0.2f, cellEm);
            return Mathf.Max(slotSize, slotFromText);
        }

        /// <summary>
        /// Every character of the text counts as a digit, including signs or separators. Null or
        /// empty text counts as one digit.
        /// </summary>
        public static float TargetChipCurrentSlotWidth(float barHeight, string currentText)
        {
            int digits = string.IsNullOrEmpty(currentText) ? 1 : currentText.Length;
            return TargetChipCurrentSlotWidth(barHeight, digits);
        }

        /// <summary>Same as merged slot height (115% of bar).</summary>
        public static float TargetChipGroupHeight(float barHeight)
            => TargetChipCurrentSlotSize(barHeight);

        /// <summary>
        /// The horizontal pad is a quarter of the neighbor font, floored at 8. With an 80-unit bar
        /// the neighbor font is about 22.4, which gives 5.6, so the floor of 8 applies.
        /// </summary>
        public static float TargetChipGroupPadX(float barHeight)
            => Mathf.Max(8f, TargetChipNeighborFontSize(barHeight) * TargetChipGroupPadEm);

        /// <summary>
        /// Returns the fixed zone color; the bar color passed in does not change the result.
        /// </summary>
        public static Color WidgetZoneBackground(Color barColor)
            => WidgetZoneBackgroundColor;

        public static void ApplyCenteredChipRoot(RectTransform rt, float contentWidthPx,
            float barWidthPx, float barHeight)
        {
            // Uses the standard group height of 115% of bar height.
            ApplyCenteredChipRoot(rt, contentWidthPx, barWidthPx, barHeight, TargetChipGroupHeight(barHeight));
        }

        public static void ApplyCenteredChipRoot(RectTransform rt, float contentWidthPx,
            float barWidthPx, float barHeight, float groupHeightPx)
        {
            if (rt == null) return;
            // The upper bound is 37% of bar width, from TargetChipMaxWidthFraction.
            float maxWidth = Mathf.Max(1f, barWidthPx) * TargetChipMaxWidthFraction;
            // The lower bound is a one-digit slot plus both pads, but it is taken as the smaller
            // of that and the content width. It therefore never exceeds the content width, and the
            // clamp below can only shrink content that is wider than the cap. Example: for a bar
            // 80 high and 1000 wide with 500 units of content, the chip is 370 wide.
            float minWidth = Mathf.Min(
                TargetChipCurrentSlotWidth(barHeight, 1) + TargetChipGroupPadX(barHeight) * 2f,
                Mathf.Max(1f, contentWidthPx));
            float w = Mathf.Clamp(Mathf.Max(1f, contentWidthPx), minWidth, maxWidth);
            // Anchors and pivot sit at the parent's center with zero offset, so the group is
            // centered in its zone and sizeDelta is its absolute size.
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(w, Mathf.Max(1f, groupHeightPx));
        }

        /// <summary>
        /// Evaluates to 0.37; the 0.2 floor only matters if the constant is lowered.
        /// </summary>
        public static float TargetChipMaxWidthFraction => Mathf.Max(0.2f, 0.37f);

        /// <summary>
        /// Total chip width is pad, left text, current slot, right text and pad, with each negative
        /// input counted as zero.
        /// </summary>
        public static float TargetChipGroupContentWidth(float leftW, float slotWidth, float rightW, float padX)
            => Mathf.Max(0f, padX) + Mathf.Max(0f, leftW) + Mathf.Max(0f, slotWidth) + Mathf.Max(0f, rightW) + Mathf.Max(0f, padX);

        /// <summary>
        /// Estimates width from character count only. For example, "...20" at a 22.4 font is 5 ×
        /// 22.4 × 0.62, about 69.
        /// </summary>
        public static float EstimateChipTextWidth(string text, float fontSize)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            return fontSize * TargetChipDigitEmWidth * text.Length;
        }

        /// <summary>Render above bar sibling chrome (captions, other zone widgets) so chip rings are not overdrawn.</summary>
        public static void ApplyTargetChipFrontCanvas(Canvas canvas)
        {
            if (canvas == null) return;
            // overrideSorting makes this nested canvas sort by its own order instead of its
            // parent's, which places the chips at TargetChipSortingOrder.
            canvas.overrideSorting = true;
            canvas.sortingOrder = TargetChipSortingOrder;
            // Enables extra vertex channels on the canvas so shaders used by chip graphics, such
            // as TextMeshPro text, receive them.
            canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 |
                                              AdditionalCanvasShaderChannels.Normal |
                                              AdditionalCanvasShaderChannels.Tangent;
        }

        /// <summary>
        /// The level label appears only in generated play; every other session mode hides it.
        /// </summary>
        public static bool ShouldShowLevelExpression(Assets.Scripts.Conf.FieldSessionMode mode)
            => mode == Assets.Scripts.Conf.FieldSessionMode.GeneratedPlay;

        /// <summary>“L1”, “L2”… immediately left of the target zone (game level).</summary>
        public static string FormatLevelExpression(int level)
            => "L" + level.ToString(CultureInfo.InvariantCulture);

        public static void ApplyLevelExpressionZoneAnchors(RectTransform rt)
        {
            if (rt == null) return;
            // Stretches the level label from 0.01 to 0.11 of bar width over the full bar height.
            float start = LevelExpressionLeftPadPercent;
            float end = start + LevelExpressionZoneWidthPercent;
            rt.anchorMin = new Vector2(start, 0f);
            rt.anchorMax = new Vector2(end, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        public static Vector2 TargetChipLabelPadding(float zoneWidth, float zoneHeight)
        {
            // The inset is 12% of each zone dimension, with floors of 4 and 2. A 100 × 92 zone
            // gets 12 horizontally and about 11 vertically.
            float padX = Mathf.Max(4f, zoneWidth * TargetChipInnerPadFraction);
            float padY = Mathf.Max(2f, zoneHeight * TargetChipInnerPadFraction);
            return new Vector2(padX, padY);
        }

        /// <summary>Ring: black outline + transparent fill, full zone ellipse. Label: inset.</summary>
        public static void ApplyTargetChipEllipse(RectTransform ringRt, RectTransform labelRt,
            float zoneWidth, float zoneHeight)
        {
            // The ring stretches to fill its parent exactly, so the ellipse spans the whole zone.
            // A null ring is skipped without stopping the label layout.
            if (ringRt != null)
            {
                ringRt.anchorMin = Vector2.zero;
                ringRt.anchorMax = Vector2.one;
                ringRt.pivot = new Vector2(0.5f, 0.5f);
                ringRt.offsetMin = Vector2.zero;
                ringRt.offsetMax = Vector2.zero;
            }

            // A null label ends the method once the ring has been placed.
            if (labelRt == null) return;

            Vector2 pad = TargetChipLabelPadding(zoneWidth, zoneHeight);
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.pivot = new Vector2(0.5f, 0.5f);
            // A positive offsetMin and a negative offsetMax shrink the label inward by the padding
            // on each side.
            labelRt.offsetMin = new Vector2(pad.x, pad.y);
            labelRt.offsetMax = new Vector2(-pad.x, -pad.y);
        }

        public static bool ShouldShowTargetChip(GameModeType gameMode, bool hasTarget)
        {
            // Hidden when there is no target, and always hidden in Hexcreator and Tutorial modes.
            if (!hasTarget) return false;
            if (gameMode == GameModeType.Hexcreator || gameMode == GameModeType.Tutorial) return false;
            return true;
        }

        /// <summary>@deprecated Display option no longer controls chip visibility.</summary>
        public static bool ShouldShowTargetChip(TargetNumberDisplay display, GameModeType gameMode, bool hasTarget)
            => ShouldShowTargetChip(gameMode, hasTarget);

        public static string FormatTargetChipLabel(bool hasRequiredTargetValue, int value,
            Func<int, string> format)
        {
            // Without a required value the label is empty. With no formatter, the value uses
            // int.ToString in the current culture.
            if (!hasRequiredTargetValue) return "";
            if (format == null) return value.ToString();
            return format(value);
        }

        public static string FormatTargetValueAt(Game game, int index, Func<int, string> format)
        {
            // Empty when there is no game or the index has no required target value, so callers
            // can test the result with string.IsNullOrEmpty.
            if (game == null || !game.HasRequiredTargetValue(index))
                return "";
            return FormatTargetChipLabel(true, game.getTargetValue(index), format);
        }

        /// <summary>Neighbors show the adjacent target; an ellipsis marks further targets beyond it.</summary>
        public static TargetChipSides BuildTargetChipSides(Game game, int currentIndex, Func<int, string> format)
        {
            // Returns three empty strings when there is no game or no target.
            if (game == null || !game.TargetExists())
                return new TargetChipSides("", "", "");

            int count = game.TargetCount;
            // Out-of-range indices are clamped to the first or last target instead of failing.
            if (currentIndex < 0) currentIndex = 0;
            if (currentIndex >= count) currentIndex = count - 1;

            string current = FormatTargetValueAt(game, currentIndex, format);

            // A single earlier target is shown as "v " with a trailing space. Two or more earlier
            // targets show only the adjacent one, prefixed by "...". With targets 10, 20, 30, 40,
            // 50 at index 2 the result is "...20", "30", "40..."; at index 1 it is "10 ", "20",
            // "30...".
            string left = "";
            int stepsLeft = currentIndex;
            if (stepsLeft == 1)
            {
                string v = FormatTargetValueAt(game, currentIndex - 1, format);
                if (!string.IsNullOrEmpty(v)) left = v + " ";
            }
            else if (stepsLeft >= 2)
            {
                string v = FormatTargetValueAt(game, currentIndex - 1, format);
                if (!string.IsNullOrEmpty(v)) left = "..." + v;
            }

            // Mirrors the left side: one later target gives " v", and more than one gives "v...".
            // A neighbor without a required value leaves its side empty.
            string right = "";
            int stepsRight = count - currentIndex - 1;
            if (stepsRight == 1)
            {
                string v = FormatTargetValueAt(game, currentIndex + 1, format);
                if (!string.IsNullOrEmpty(v)) right = " " + v;
            }
            else if (stepsRight >= 2)
            {
                string v = FormatTargetValueAt(game, currentIndex + 1, format);
                if (!string.IsNullOrEmpty(v)) right = v + "...";
            }

            return new TargetChipSides(left, current, right);
        }

        /// <summary>
        /// Immutable triple of chip texts. The constructor replaces null with empty strings, so
        /// consumers need no null checks.
        /// </summary>
        public readonly struct TargetChipSides
        {
            public readonly string Left;
            public readonly string Current;
            public readonly string Right;

            public TargetChipSides(string left, string current, string right)
            {
                Left = left ?? "";
                Current = current ?? "";
                Right = right ?? "";
            }
        }

        /// <summary>
        /// Unlike the shared ApplyZoneAnchors, this also resets the pivot to the center. The zone
        /// spans 0.425 to 0.575 of bar width.
        /// </summary>
        public static void ApplyTargetZoneAnchors(RectTransform rt)
        {
            if (rt == null) return;
            float start = LeftPadWidthPercent;
            float end = start + TargetZoneWidthPercent;
            rt.anchorMin = new Vector2(start, 0f);
            rt.anchorMax = new Vector2(end, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        public static void ApplyAllowedNumbersZoneAnchors(RectTransform rt)
        {
            ApplyZoneAnchors(rt, AllowedNumbersZoneStartPercent, AllowedNumbersZoneEndPercent);
        }

        public static void ApplyRepresentationZoneAnchors(RectTransform rt)
        {
            ApplyZoneAnchors(rt, RepresentationZoneStartPercent, RepresentationZoneEndPercent);
        }

        public static void ApplyCreatorTargetingModeZoneAnchors(RectTransform rt)
        {
            ApplyZoneAnchors(rt, CreatorTargetingModeZoneStartPercent, CreatorTargetingModeZoneEndPercent);
        }

        public static void ApplyCreatorTargetValuesZoneAnchors(RectTransform rt)
        {
            ApplyZoneAnchors(rt, CreatorTargetValuesZoneStartPercent, CreatorTargetValuesZoneEndPercent);
        }

        public static void ApplyGameListChipsZoneAnchors(RectTransform rt)
        {
            ApplyZoneAnchors(rt, GameListChipsZoneStartPercent, GameListChipsZoneEndPercent);
        }

        /// <summary>
        /// Stretches the rect over the full bar height between the start and end width fractions,
        /// with zero offsets, and leaves the pivot as it was. A null rect is ignored.
        /// </summary>
        private static void ApplyZoneAnchors(RectTransform rt, float start, float end)
        {
            if (rt == null) return;
            rt.anchorMin = new Vector2(start, 0f);
            rt.anchorMax = new Vector2(end, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
