/*
 * Builds the first-run agreement text from localized strings: the body, then two TextMeshPro
 * rich-text links to the EULA and privacy pages for the given language.
 */
using Assets.Scripts.Conf;

namespace Assets.Scripts.App
{
    /// <summary>Text of the first-run agreement: an introduction and links to the EULA and the privacy policy.</summary>
    public static class LegalDocumentLoader
    {
        private const string LinkColor = "#88CCFF";

        public static string BuildFirstRunLegalBody(string languageCode)
        {
            return HexLocalization.Get("device_agreement.body")
                + "\n\n" + Link(ApplicationSettings.GetEulaUrl(languageCode), HexLocalization.Get("about.button.eula"))
                + "\n" + Link(ApplicationSettings.GetPrivacyPolicyUrl(languageCode), HexLocalization.Get("about.button.privacy"));
        }

        private static string Link(string url, string caption)
        {
            // The URL becomes the TextMeshPro link id, and the caption is shown underlined in a
            // fixed colour.
            return "<link=\"" + url + "\"><color=" + LinkColor + "><u>" + caption + "</u></color></link>";
        }
    }
}
