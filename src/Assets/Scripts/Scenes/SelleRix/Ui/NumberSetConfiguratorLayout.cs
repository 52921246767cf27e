using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Shared layout values for number-set configurator panels.</summary>
    public static class NumberSetConfiguratorLayout
    {
        /// <summary>Left / right edge as a fraction of the inner panel width (leaves a small margin).</summary>
        public const float PanelAnchorMinX = 0.05f;

        public const float PanelAnchorMaxX = 0.95f;

        /// <summary>Maximum dropdown list height as a fraction of virtual screen height.</summary>
        public const float DropdownTemplateMaxScreenFraction = 0.45f;

        public static void ApplyPanelAnchors(RectTransform rt)
        {
            if (rt == null)
                return;
            rt.anchorMin = new Vector2(PanelAnchorMinX, 0.5f);
            rt.anchorMax = new Vector2(PanelAnchorMaxX, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(0f, 0f);
        }

        public static float DropdownHeight(DialogLayoutMetrics metrics) =>
            Mathf.Max(1f, metrics.InputFieldHeight);

        /// <summary>At least the input-field height, scaled so dropdown text matches input-field text.</summary>
        public static float DropdownItemHeight(DialogLayoutMetrics metrics) =>
            Mathf.Max(metrics.InputFieldHeight, MobileUiFontScale.ScaledDropdownItemHeight(metrics));

        /// <summary>Cap open list height to roughly 45% of the virtual viewport.</summary>
        public static float DropdownTemplateHeight(DialogLayoutMetrics metrics, int optionCount)
        {
            float itemHeight = DropdownItemHeight(metrics);
            float natural = Mathf.Max(1, optionCount) * itemHeight;
            float cap = Mathf.Max(itemHeight, metrics.VirtualScreenHeight * DropdownTemplateMaxScreenFraction);
            return Mathf.Min(natural, cap);
        }
    }
}
