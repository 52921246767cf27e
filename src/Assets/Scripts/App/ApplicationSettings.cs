/*
 * Builds the legal-page addresses for a language from one fixed site root, and holds the
 * application code that is sent to the server.
 */
namespace Assets.Scripts.App
{
    /// <summary>Fixed settings of the application: its code on the g-server and its legal pages.</summary>
    public static class ApplicationSettings
    {
        public const string AppCode = "arcoring";

        private const string SiteUrl = "https://games.example/arcoring";

        public static string GetEulaUrl(string languageCode)
        {
            return SiteUrl + "/" + LanguageOrDefault(languageCode) + "/eula";
        }

        public static string GetPrivacyPolicyUrl(string languageCode)
        {
            return SiteUrl + "/" + LanguageOrDefault(languageCode) + "/privacy";
        }

        private static string LanguageOrDefault(string languageCode)
        {
            // A null or blank language code gives "en"; otherwise the code is trimmed and
            // lower-cased, so " DE " gives "de".
            return string.IsNullOrWhiteSpace(languageCode) ? "en" : languageCode.Trim().ToLowerInvariant();
        }
    }
}
