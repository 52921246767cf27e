/*
 * Chooses the player label text and font style. A logged-in user shows the username in normal
 * style; an anonymous user shows the long name, else the short name, in italics. Anyone else gets
 * the placeholder, and null or empty names fall through to the next choice.
 */
using TMPro;

namespace Assets.Scripts.Scenes.SelleRix {

/// <summary>
/// Pure policy for the current-player text shown in the upper menu.
/// </summary>
public static class UpperMenuUserDisplay {

    public const string Placeholder = "-";

    public static void Resolve(bool isLoggedIn, string username, bool isAnonymous,
                               string longName, string shortName,
                               out string text, out FontStyles style) {
        // Login wins over the anonymous flag when both are true.
        if (isLoggedIn) {
            text = string.IsNullOrEmpty(username) ? Placeholder : username;
            style = FontStyles.Normal;
            return;
        }

        if (isAnonymous) {
            if (!string.IsNullOrEmpty(longName))
                text = longName;
            else if (!string.IsNullOrEmpty(shortName))
                text = shortName;
            else
                text = Placeholder;
            style = FontStyles.Italic;
            return;
        }

        text = Placeholder;
        style = FontStyles.Normal;
    }

} // UpperMenuUserDisplay
} // namespace Assets.Scripts.Scenes.SelleRix
