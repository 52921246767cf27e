using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix {

/// <summary>
/// Portrait-mode layout measures for retained and toggled upper-bar controls.
/// </summary>
public static class UpperMenuPortraitLayout {

    public const float SizeScale = 2f;
    public const int DropdownButtonCount = 5;
    public const float ToggleWidthToHeight = 1f;

    public static float PortraitActionWidthFraction {
        get { return 0.12f; }
    }

    public static Vector2 ButtonSize(float barWidth, float barHeight) {
        return new Vector2(PortraitActionWidthFraction * barWidth, SizeScale * barHeight);
    }

    public static Vector2 ToggleButtonSize(float barHeight) {
        float height = Mathf.Max(1f, barHeight);
        return new Vector2(height * ToggleWidthToHeight, height);
    }

    public static float DropdownHeight(float buttonHeight) {
        return buttonHeight * DropdownButtonCount;
    }

    public static bool ShouldUsePortraitDropdown(int width, int height, bool nativeMobile, bool coarsePointer) {
        return height > width && (nativeMobile || coarsePointer);
    }

    /// <summary>
    /// Runtime check for the portrait dropdown; it is currently never selected.
    /// </summary>
    public static bool ShouldUsePortraitDropdownNow() {
        return false;
    }

} // UpperMenuPortraitLayout
} // namespace Assets.Scripts.Scenes.SelleRix
