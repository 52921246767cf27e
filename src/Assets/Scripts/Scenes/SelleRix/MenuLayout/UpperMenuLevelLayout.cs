/*
 * Computes horizontal anchor fractions (0 to 1 across the bar) for the connection icon and the
 * player-name label, chaining each slot off the one to its left: logo, gap, icon, gap, label, gap,
 * right-hand control. Sizes given as fractions of bar height are converted to fractions of bar
 * width, so icons and gaps scale with the bar's height.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix {

/// <summary>
/// Layout slots for the connection state and current player name.
/// </summary>
public static class UpperMenuLevelLayout {

    public const float InfoLabelFontSizeMin = 5f;
    public const float InfoLabelFontSizeMax = 72f;
    public const float CameraClearStartFraction = 0.45f;
    public const float CameraClearEndFraction = 0.55f;
    public const float UserLabelVerticalInset = 0.1f;
    public const float ConnectionIconHeightFraction = 0.58f;
    public const float LogoIconGapFraction = 0.12f;
    public const float UserMenuGapFraction = 0.18f;

    /// <summary>
    /// Negative inputs clamp to zero and width is floored at 1 to avoid division by zero; e.g. bar
    /// 1000x50 with fraction 0.58 gives 29/1000 = 0.029.
    /// </summary>
    public static float HeightToWidth(float barWidth, float barHeight, float heightFraction) {
        return Mathf.Max(0f, heightFraction) * Mathf.Max(0f, barHeight) / Mathf.Max(1f, barWidth);
    }

    /// <summary>
    /// For a 1000x50 bar, the logo ends at 0.05 and the gap is 0.006, so this returns (0.056,
    /// 0.085).
    /// </summary>
    public static Vector2 OnlineSlot(float barWidth, float barHeight) {
        float start = UpperMenuGameLogoLayout.Slot(barWidth, barHeight).y
            + HeightToWidth(barWidth, barHeight, LogoIconGapFraction);
        float width = HeightToWidth(barWidth, barHeight, ConnectionIconHeightFraction);
        return new Vector2(start, start + width);
    }

    public static float RightControlLeftFraction(bool portraitMode, float barWidth, float barHeight) {
        if (!portraitMode)
            return UpperMenuActionLayout.MailboxSlot.x;
        float portraitWidth = UpperMenuPortraitLayout.ToggleButtonSize(barHeight).x;
        return 1f - portraitWidth / Mathf.Max(1f, barWidth);
    }

    /// <summary>
    /// Portrait example, 1000x50 bar: the start is 0.091, and the end is 0.95 - 0.009 = 0.941. The
    /// start is then pushed to 0.55 to clear the camera area, giving (0.55, 0.941).
    /// </summary>
    public static Vector2 UserSlot(float barWidth, float barHeight, bool portraitMode) {
        float start = OnlineSlot(barWidth, barHeight).y +
            HeightToWidth(barWidth, barHeight, LogoIconGapFraction);
        float end = RightControlLeftFraction(portraitMode, barWidth, barHeight)
            - HeightToWidth(barWidth, barHeight, UserMenuGapFraction);
        float minimumStart = portraitMode
            ? Mathf.Max(start, CameraClearEndFraction)
            : start;
        // If the right control leaves no room, the slot collapses to zero width instead of
        // inverting.
        if (end < minimumStart) end = minimumStart;
        return new Vector2(minimumStart, end);
    }

    /// <summary>
    /// Removes the 10% top and bottom insets; a 50-unit bar allows 40, and the result never drops
    /// below 5.
    /// </summary>
    public static float PortraitUserFontSizeMax(float barHeight) {
        float slotHeight = Mathf.Max(0f, barHeight) * (1f - 2f * UserLabelVerticalInset);
        return Mathf.Max(InfoLabelFontSizeMin, slotHeight);
    }

} // UpperMenuLevelLayout
} // namespace Assets.Scripts.Scenes.SelleRix
