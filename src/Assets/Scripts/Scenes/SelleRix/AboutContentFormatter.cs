/*
 * Builds the TextMeshPro rich-text strings for the about window: a localized title, and a body
 * made from localized texts, build info and language-specific settings URLs. BuildBodyText joins a
 * bold, enlarged heading, dimmed version and build lines, and three sections (license, guide,
 * credits). The private helpers Section, Line, Paragraph, Link and Dim wrap each piece in color,
 * bold, underline or link tags. Line, Paragraph and Link start their output with a newline, while
 * Section and Dim do not, so rows stack one per line under each heading.
 */
using UnityEngine;
using Assets.Scripts.App;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Стилизованный текст о приложении: небольшие секции и строки, кликабельные ссылки
    /// с цветом и подчеркиванием. Вёрстка работает с rich-text TMP; локализация — через <see cref="HexLocalization"/>.
    /// </summary>
    public static class AboutContentFormatter
    {
        /// <summary>Цвет заголовков и ссылок.</summary>
        private const string SectionColor = "#88CCFF";

        /// <summary>Цвет подписей полей («Версия:», «Сборка:», …).</summary>
        private const string LabelColor = "#C8C8CC";

        /// <summary>Цвет значений (номера версий, ключи, …).</summary>
        private const string ValueColor = "#F2F2F2";

        /// <summary>Цвет ссылок (в паре с подчеркиванием).</summary>
        private const string LinkColor = "#88CCFF";

        /// <summary>Заголовок визуального окна; содержит название игры.</summary>
        public static string BuildTitleText()
        {
            // The game name fills the "name" placeholder of the localized template, so only the
            // surrounding wording changes with the language.
            return HexLocalization.Format("about.title", "name", "ARCORING");
        }

        /// <summary>Тело окна: название, версия, сборка, лицензия, ссылки, авторство.</summary>
        public static string BuildBodyText()
        {
            // The name is interpolated as a literal and is not localized; 115% is relative to the
            // label's base font size.
            string title = $"<size=115%><b>{"ARCORING"}</b></size>";
            string version = HexLocalization.Format("about.version_line", "version", BuildInfo.VersionLabel);
            string build   = HexLocalization.Format("about.build_line",   "build",   BuildInfo.BuildLabel);
            // The current language code picks the EULA and privacy URLs in the license block.
            string lang    = HexLocalization.CurrentLanguageCode;

            // Section adds no leading newline and every following Line or Link begins with one, so
            // the result reads "heading\nlabel value\n...\nlink".
            string licenseBlock = Section("about.section.license")
                + Line("about.license.type_label",     HexLocalization.Get("about.license.type_value"))
                + Line("about.license.status_label",   HexLocalization.Get("about.license.status_value"))
                + Line("about.license.validity_label", HexLocalization.Get("about.license.validity_value"))
                + Line("about.license.key_label",      "BETA-FREE-TEST-2026")
                + Link("about.button.eula",    ApplicationSettings.GetEulaUrl(lang))
                + Link("about.button.privacy", ApplicationSettings.GetPrivacyPolicyUrl(lang));

            string guideBlock = Section("about.section.game_guide")
                + Paragraph("about.website_hint")
                + Link("about.button.website", "https://games.example/arcoring")
                + Paragraph("about.guide_hint")
                + Link("about.button.guide", "https://games.example/arcoring#help");

            string creditsBlock = Section("about.section.credits")
                + Paragraph("about.credits.idea")
                + Paragraph("about.credits.development")
                + Paragraph("about.credits.engine")
                + Paragraph("about.credits.thanks");

            // Blocks are joined with "\n\n" to leave an empty line between them, and the version
            // and build lines get the muted label color through Dim.
            return title
                + "\n\n" + Dim(version) + "\n" + Dim(build)
                + "\n\n" + licenseBlock
                + "\n\n" + guideBlock
                + "\n\n" + creditsBlock;
        }

        /// <summary>Заголовок секции акцентированным цветом.</summary>
        private static string Section(string key)
        {
            return $"<color={SectionColor}><b>{HexLocalization.Get(key)}</b></color>";
        }

        /// <summary>Строка пары «подпись: значение» с цветовой разметкой.</summary>
        private static string Line(string labelKey, string value)
        {
            // The label and value are separated by one space; the value is not looked up in
            // localization here, so callers pass either already localized text or a literal.
            return $"\n{Label(labelKey)} <color={ValueColor}>{value}</color>";
        }

        private static string Label(string key)
        {
            return $"<color={LabelColor}>{HexLocalization.Get(key)}</color>";
        }

        private static string Paragraph(string key)
        {
            return "\n" + HexLocalization.Get(key);
        }

        /// <summary>Кликабельная ссылка с подчеркиванием.</summary>
        private static string Link(string labelKey, string url)
        {
            string caption = HexLocalization.Get(labelKey);
            // The link tag only marks a clickable region whose ID is the URL, and it adds no
            // styling itself, so color and underline are applied inside it.
            return $"\n<link=\"{url}\"><color={LinkColor}><u>{caption}</u></color></link>";
        }

        private static string Dim(string text)
        {
            // Dim reuses the label color, so version lines look like field captions.
            return $"<color={LabelColor}>{text}</color>";
        }
    }
}
