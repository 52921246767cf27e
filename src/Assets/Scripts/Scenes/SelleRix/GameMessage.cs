using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Shared normalization for host-authored <see cref="Game.msg"/> strings.
    /// </summary>
    public static class GameMessage
    {
        public const int MaxLength = 255;
        public const string PlaceholderLiteral = "<game message>";
        public const string PlaceholderLocKey = "gamelist.game_message_placeholder";

        /// <summary>List row meta placeholder when the host left <see cref="Game.msg"/> at the built-in default; set a custom game message or list text to use your own line.</summary>
        public const string ListPlaceholderLiteral = "<list message>";
        public const string ListPlaceholderLocKey = "gamelist.list_message_placeholder";

        /// <summary>
        /// Trims, empties and length-caps a host game message for storage or display.
        /// </summary>
        public static string Clamp(string value)
        {
            // Blank input, null or whitespace only, gives null rather than an empty string.
            if (string.IsNullOrWhiteSpace(value)) return null;
            string t = value.Trim();
            if (t.Length == 0) return null;
            if (t.Length <= MaxLength) return t;
            // Text is cut to the first 255 characters after trimming, so a 300-character message
            // keeps characters 0 to 254.
            return t.Substring(0, MaxLength);
        }

        /// <summary>
        /// True when the value is empty, the untouched default text, or the localized placeholder string.
        /// </summary>
        public static bool IsUnsetOrPlaceholder(string value)
        {
            // Matching is on the trimmed value and ignores case, so "  <GAME MESSAGE> " counts as
            // the placeholder.
            if (string.IsNullOrWhiteSpace(value)) return true;
            string t = value.Trim();
            if (string.Equals(t, PlaceholderLiteral, System.StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(t, ListPlaceholderLiteral, System.StringComparison.OrdinalIgnoreCase)) return true;

            // A localization failure is ignored and the value is treated as a real message.
            try
            {
                if (MatchesLocalizedPlaceholder(t, PlaceholderLocKey)) return true;
                if (MatchesLocalizedPlaceholder(t, ListPlaceholderLocKey)) return true;
            }
            catch { }

            return false;
        }

        private static bool MatchesLocalizedPlaceholder(string trimmed, string locKey)
        {
            var loc = HexLocalization.Get(locKey);
            // An empty translation never matches, so a missing key cannot make every message count
            // as a placeholder.
            return !string.IsNullOrEmpty(loc) && string.Equals(trimmed, loc.Trim(), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Localized line shown on the list when no custom meta string is published.</summary>
        public static string ResolveListPlaceholderText()
        {
            try
            {
                var loc = HexLocalization.Get(ListPlaceholderLocKey);
                // A lookup that returns the key itself is treated as untranslated, and the
                // built-in literal is used.
                if (!string.IsNullOrEmpty(loc) && loc != ListPlaceholderLocKey)
                    return loc;
            }
            catch { }

            return ListPlaceholderLiteral;
        }

        /// <summary>
        /// Same as <see cref="Clamp"/> but blank/default/localized-placeholder values yield null.
        /// </summary>
        public static string ClampIgnoringPlaceholder(string value)
        {
            if (IsUnsetOrPlaceholder(value)) return null;
            return Clamp(value);
        }
    }
}
