/*
 * Keeps one shared UI palette and the normalized style code it was built from. ApplyStyleCode
 * normalizes the code through GameSettings, stores it, and rebuilds Current; the dark and dynamic
 * palettes each start as a classic copy and override some colors. Applying a style does not raise
 * ThemeChanged, so callers must call ApplyAndRefresh afterward for subscribers to re-read Current.
 */
using Assets.Scripts.Conf;
using System;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    /// <summary>
    /// Maps a UI style code to a runtime palette used by dialogs and UI.
    /// </summary>
    public static class SelleRixUiStyleProvider
    {
        public const string DefaultStyleCode = "classic";

        /// <summary>
        /// Lists the codes the switch in ApplyStyleCode matches by name.
        /// </summary>
        public static readonly string[] SupportedStyleCodes = { "classic", "dark", "dynamic" };

        /// <summary>
        /// Starts as classic, so reads before any apply still get a complete palette.
        /// </summary>
        public static SelleRixUiPalette Current { get; private set; } = BuildClassic();

        public static string CurrentStyleCode { get; private set; } = "classic";

        /// <summary>
        /// Raised only by ApplyAndRefresh, never by applying a style.
        /// </summary>
        public static event Action ThemeChanged;

        public static void ApplyFromGameSettings(GameSettings settings)
        {
            // Settings must not be null; its UiStyleCode goes through the same normalization as a
            // direct call.
            ApplyStyleCode(settings.UiStyleCode);
        }

        public static void ApplyStyleCode(string styleCode)
        {
            var normalized = GameSettings.NormalizeUiStyleCode(styleCode);
            CurrentStyleCode = normalized;
            // Any normalized value other than "dark" or "dynamic" falls to the discard arm and
            // yields classic.
            Current = normalized switch
            {
                "dark" => BuildDark(),
                "dynamic" => BuildDynamic(),
                _ => BuildClassic(),
            };
        }

        public static void ApplyAndRefresh()
        {
            // The null-conditional call makes this a no-op when nothing is subscribed.
            ThemeChanged?.Invoke();
        }

        private static SelleRixUiPalette BuildClassic()
        {
            // Copies each value from SelleRixUiTheme into a new palette on every call, so the
            // variants can change their copy without touching Current or each other.
            return new SelleRixUiPalette
            {
                PanelBackground = SelleRixUiTheme.PanelBackground,
                PanelBackgroundSemiTransparent = SelleRixUiTheme.PanelBackgroundSemiTransparent,
                ModalOverlay = SelleRixUiTheme.ModalOverlay,
                TitleText = SelleRixUiTheme.TitleText,
                BodyText = SelleRixUiTheme.BodyText,
                BodyTextDim = SelleRixUiTheme.BodyTextDim,
                WarningText = SelleRixUiTheme.WarningText,
                ButtonBackground = SelleRixUiTheme.ButtonBackground,
                ButtonBackgroundHover = SelleRixUiTheme.ButtonBackgroundHover,
                ButtonBackgroundPressed = SelleRixUiTheme.ButtonBackgroundPressed,
                ButtonBackgroundDisabled = SelleRixUiTheme.ButtonBackgroundDisabled,
                ButtonText = SelleRixUiTheme.ButtonText,
                ButtonBorder = SelleRixUiTheme.ButtonBorder,
                FieldBackground = SelleRixUiTheme.FieldBackground,
                FieldBorder = SelleRixUiTheme.FieldBorder,
                FieldText = SelleRixUiTheme.FieldText,
                ButtonMinHeightStandard = SelleRixUiTheme.ButtonMinHeightStandard,
                FontSizeTitle = SelleRixUiTheme.FontSizeTitle,
                FontSizeBody = SelleRixUiTheme.FontSizeBody,
                FontSizeButton = SelleRixUiTheme.FontSizeButton,
                FontSizeRadio = SelleRixUiTheme.FontSizeRadio,
                FontSizeTree = SelleRixUiTheme.FontSizeTree,
                FontSizeMessage = SelleRixUiTheme.FontSizeMessage,
            };
        }

        private static SelleRixUiPalette BuildDark()
        {
            // Dark keeps the classic overlay, title, warning, field text, button border, disabled
            // button color and all sizes.
            var p = BuildClassic();
            p.PanelBackground = new Color(0.05f, 0.07f, 0.11f, 1f);
            // Same RGB as the opaque panel, at alpha 0.9.
            p.PanelBackgroundSemiTransparent = new Color(0.05f, 0.07f, 0.11f, 0.9f);
            p.FieldBackground = new Color(0.03f, 0.05f, 0.08f, 1f);
            p.FieldBorder = new Color(0.28f, 0.34f, 0.42f, 1f);
            p.BodyText = new Color(0.96f, 0.96f, 0.97f, 1f);
            p.BodyTextDim = new Color(0.72f, 0.74f, 0.78f, 1f);
            p.ButtonBackground = new Color(0.45f, 0.52f, 0.38f, 1f);
            p.ButtonBackgroundHover = new Color(0.52f, 0.6f, 0.44f, 1f);
            p.ButtonBackgroundPressed = new Color(0.38f, 0.45f, 0.32f, 1f);
            p.ButtonText = new Color(0.95f, 0.95f, 0.95f, 1f);
            return p;
        }

        private static SelleRixUiPalette BuildDynamic()
        {
            // Neon green accent; keeps the classic panel colors but swaps primary buttons
            // for a high-energy palette.
            var p = BuildClassic();
            p.ButtonBackground = new Color(0.55f, 0.92f, 0.25f, 1f);
            p.ButtonBackgroundHover = new Color(0.65f, 0.98f, 0.35f, 1f);
            p.ButtonBackgroundPressed = new Color(0.42f, 0.78f, 0.18f, 1f);
            p.ButtonText = new Color(0.12f, 0.14f, 0.10f, 1f);
            p.ButtonBorder = new Color(0.35f, 0.55f, 0.15f, 1f);
            // Title becomes opaque white, while body text, fields, panels and sizes stay classic.
            p.TitleText = new Color(1f, 1f, 1f, 1f);
            return p;
        }
    }
}
