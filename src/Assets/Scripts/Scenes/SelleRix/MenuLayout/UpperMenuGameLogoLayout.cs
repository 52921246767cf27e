using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix {

/// <summary>
/// Game logo placement at the left edge of the top bar.
/// </summary>
public static class UpperMenuGameLogoLayout {

    public static Vector2 Slot(float barWidth, float barHeight) {
        float h = Mathf.Max(0f, barHeight);
        float w = Mathf.Max(1f, barWidth);
        float hWidth = h / w;
        return new Vector2(0f, hWidth);
    }

    public static void Apply(RectTransform rt, Vector2 xSlot) {
        if (rt == null)
            return;
        rt.anchorMin = new Vector2(xSlot.x, 0f);
        rt.anchorMax = new Vector2(xSlot.y, 1f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.zero;
        rt.pivot = new Vector2(0f, 0.5f);
    }

    /// <summary>
    /// Select the logo sprite based on the app code.
    /// </summary>
    public static Sprite SelectSprite(string appCode, Sprite arcohex, Sprite arcotet, Sprite arcoring) {
        if (appCode == "arcoring") return arcoring;
        if (appCode == "arcotet") return arcotet;
        return arcohex;
    }

} // UpperMenuGameLogoLayout
} // namespace Assets.Scripts.Scenes.SelleRix
