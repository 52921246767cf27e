/*
 * Works out TextMeshPro font sizes and button and row heights for the mobile HUD and popups, and
 * writes them onto buttons and labels. The inputs are the device DPI scale, the virtual screen
 * width and precomputed DialogLayoutMetrics. Each size is fixed by turning TMP auto-sizing off and
 * setting fontSize, fontSizeMin and fontSizeMax to the same value. Methods that take a physical
 * width and height use Screen.width and Screen.height when either one is zero or negative.
 */
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Conf;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Coeficiente y tamaños de fuente para HUD y popups (valores en px de canvas).
    /// </summary>
    public static class MobileUiFontScale
    {
        /// <summary>
        /// Base size in canvas pixels. Three quarters of it (16.5) is the floor in
        /// FontSizeFromControlHeight, and 1.35 times it (29.7) is the floor for sizes scaled to the
        /// virtual screen.
        /// </summary>
        public const float MenuButtonBaseFontSize = 22f;

        public static float ScaledTmpFontSize(float baseSize = MenuButtonBaseFontSize)
        {
            // A base that is zero or negative falls back to the current style's body size.
            // Example: base 22 at 320 dpi gives a scale of 2, so 44, which lies inside the range
            // 29.7 to 56.
            float effectiveBaseSize = baseSize > 0f ? baseSize : SelleRixUiStyleProvider.Current.FontSizeBody;
            return Mathf.Clamp(effectiveBaseSize * MobileUiDpiScale.ComputeScale(), effectiveBaseSize * 1.35f, 56f);
        }

        /// <summary>Tamaño de texto proporcional a la altura de caja, con tope DPI segun rejilla del menu.</summary>
        public static float FontSizeFromControlHeight(float controlHeight)
        {
            // Uses the standard settings' minimal Y/X ratio to size the virtual screen.
            return FontSizeFromControlHeight(
                controlHeight,
                Assets.Scripts.Conf.GameSettings.Standard().MinimalYXRatioPercent);
        }

        public static float FontSizeFromControlHeight(
            float controlHeight,
            float minimalYXRatioPercent,
            float physicalWidth = 0f,
            float physicalHeight = 0f)
        {
            if (physicalWidth <= 0f || physicalHeight <= 0f)
            {
                physicalWidth = Screen.width;
                physicalHeight = Screen.height;
            }

            // Example: a 100 px control gives 32. That value is held between 16.5 and the
            // virtual-screen maximum, which is never below 29.7.
            float proportional = controlHeight * 0.32f;
            float maxFont = ScaledTmpFontSizeForVirtualScreen(minimalYXRatioPercent, physicalWidth, physicalHeight);
            float minFont = Mathf.Min(MenuButtonBaseFontSize * 0.75f, 16.5f);
            return Mathf.Clamp(proportional, minFont, maxFont);
        }

        /// <summary>
        /// Tamaño de fuente de botones/filas del menu: escala min(DPI ; rejilla del canvas) para evitar texto
        /// enorme respecto al viewport disponible.
        /// </summary>
        public static float ScaledTmpFontSizeForVirtualScreen(
            float minimalYXRatioPercent,
            float physicalWidth = 0f,
            float physicalHeight = 0f)
        {
            if (physicalWidth <= 0f || physicalHeight <= 0f)
            {
                physicalWidth = Screen.width;
                physicalHeight = Screen.height;
            }

            // The scale is the smaller of the DPI scale and the virtual width divided by 400, held
            // between 1 and 3. Example: a virtual width of 600 at 320 dpi gives min(2, 1.5) = 1.5,
            // and 22 × 1.5 = 33.
            float scale = MobileUiDpiScale.ComputeScaleForVirtualScreen(
                physicalWidth,
                physicalHeight,
                minimalYXRatioPercent);
            float size = MenuButtonBaseFontSize * scale;
            float minSize = MenuButtonBaseFontSize * 1.35f;
            return Mathf.Clamp(size, minSize, 56f);
        }

        public static void ApplyToButton(Button button, float fontSize)
        {
            if (button == null)
                return;

            // Takes the first TMP label among the children, inactive ones included. A button
            // without such a label is left unchanged.
            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label == null)
                return;

            label.enableAutoSizing = false;
            label.fontSize = fontSize;
            label.fontSizeMin = fontSize;
            label.fontSizeMax = fontSize;
        }

        /// <summary>Boton de menu con texto TMP a tamaño fijo escalado.</summary>
        public static void ApplyMenuActionButton(Button button)
        {
            ApplyMenuActionButton(button, DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent));
        }

        public static void ApplyMenuActionButton(Button button, DialogLayoutMetrics metrics)
        {
            if (button == null)
                return;

            SelleRixUgUiStyles.ApplyActionButton(button);
            ApplyToButton(button, metrics.ButtonFontSize);

            // A LayoutElement is added when missing, so layout groups give the button exactly
            // ButtonHeight as both its minimum and preferred height.
            LayoutElement layout = button.GetComponent<LayoutElement>();
            if (layout == null)
                layout = button.gameObject.AddComponent<LayoutElement>();

            layout.minHeight = metrics.ButtonHeight;
            layout.preferredHeight = metrics.ButtonHeight;
        }

        /// <summary>Alto de ítem de dropdown ajustado al texto escalado.</summary>
        public static float ScaledDropdownItemHeight(DialogLayoutMetrics metrics)
        {
            // Rounded up so item heights stay whole pixels.
            return Mathf.Ceil(metrics.BodyFontSize + metrics.Spacing);
        }

        public static float ScaledDropdownItemHeight(
            float baseFontSize,
            float verticalPadding = 20f)
        {
            // Example: base 22 at 320 dpi scales to 44, and adding the default 20 padding gives
            // 64.
            return Mathf.Ceil(ScaledTmpFontSize(baseFontSize) + verticalPadding);
        }

        /// <summary>Altura de fila del árbol ajustada a TMP escalado.</summary>
        public static float ScaledTreeRowHeight(DialogLayoutMetrics metrics)
        {
            return metrics.TreeRowHeight;
        }

        public static float ScaledTreeViewportHeight(DialogLayoutMetrics metrics)
        {
            return metrics.TreeViewportHeight;
        }

        /// <summary>TMP con tamaño fijo escalado (sin autoajuste de TMP).</summary>
        public static void ApplyTmpLabel(TextMeshProUGUI tmp, float baseFontSize, Color? color = null)
        {
            if (tmp == null)
                return;

            // A label with no font gets the TMP default font asset. If it still has no shared
            // material, it then gets that font's own material so it has something to render with.
            if (tmp.font == null && TMP_Settings.defaultFontAsset != null)
                tmp.font = TMP_Settings.defaultFontAsset;

            if (tmp.font != null && tmp.fontSharedMaterial == null)
                tmp.fontSharedMaterial = tmp.font.material;

            float size = ScaledTmpFontSize(baseFontSize);
            tmp.enableAutoSizing = false;
            tmp.fontSize = size;
            tmp.fontSizeMin = size;
            tmp.fontSizeMax = size;

            if (color.HasValue)
                tmp.color = color.Value;
        }

        /// <summary>
        /// Same font and material setup as the overload above, but the size is taken straight from
        /// metrics.BodyFontSize and no DPI scaling is applied here.
        /// </summary>
        public static void ApplyTmpLabel(TextMeshProUGUI tmp, DialogLayoutMetrics metrics, Color? color = null)
        {
            if (tmp == null)
                return;

            if (tmp.font == null && TMP_Settings.defaultFontAsset != null)
                tmp.font = TMP_Settings.defaultFontAsset;

            if (tmp.font != null && tmp.fontSharedMaterial == null)
                tmp.fontSharedMaterial = tmp.font.material;

            tmp.enableAutoSizing = false;
            tmp.fontSize = metrics.BodyFontSize;
            tmp.fontSizeMin = metrics.BodyFontSize;
            tmp.fontSizeMax = metrics.BodyFontSize;

            if (color.HasValue)
                tmp.color = color.Value;
        }
    }
}
