/*
 * Turns an error response body into one readable message using regular expressions instead of a
 * JSON parser. Parse first looks for an array after the "detail" key and walks its object entries
 * in order. A string_too_short error on a password or username field maps to a fixed message;
 * otherwise the first entry with a msg supplies the text. If no entry yields text, Parse falls
 * back to a plain string detail, and it returns null when neither form matches or the body is
 * blank.
 */
using System.Text.RegularExpressions;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// Extracts human-readable validation/API messages from FastAPI-style JSON bodies.
    /// </summary>
    public static class ApiErrorDetailParser
    {
        public const string PasswordTooShortMessage = "Password must be at least 8 characters.";
        public const string UsernameTooShortMessage = "Username must be at least 3 characters.";

        /// <summary>
        /// Captures a quoted string value that may contain backslash escapes. For example,
        /// "detail": "Bad \"x\"" captures Bad \"x\", which is unescaped later.
        /// </summary>
        private static readonly Regex PlainDetailRegex = new Regex(
            "\"detail\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Matches one brace-delimited entry and allows one level of nested braces inside it. For
        /// example, it captures the inside of {"loc":[...],"ctx":{"min_length":8}} as a single
        /// group.
        /// </summary>
        private static readonly Regex ValidationEntryRegex = new Regex(
            "\\{((?:[^{}]|\\{[^{}]*\\})*)\\}",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex MsgRegex = new Regex(
            "\"msg\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex TypeRegex = new Regex(
            "\"type\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Captures the raw text between the loc brackets, such as "body","password", which is then
        /// searched for a quoted field name.
        /// </summary>
        private static readonly Regex LocRegex = new Regex(
            "\"loc\"\\s*:\\s*\\[([^\\]]*)\\]",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static string Parse(string responseBody)
        {
            if (string.IsNullOrWhiteSpace(responseBody))
                return null;

            var body = responseBody.Trim();

            // The '[' test is loose and may match a bracket inside a plain detail string. In that
            // case the array pass finds nothing and control falls through to the plain-string
            // match below.
            if (body.Contains("\"detail\"") && body.Contains("["))
            {
                int detailIdx = body.IndexOf("\"detail\"", System.StringComparison.Ordinal);
                // Searching from the "detail" key skips any bracket that appears before it in the
                // body.
                int arrStart = body.IndexOf('[', detailIdx);
                if (arrStart >= 0)
                {
                    var friendly = TryParseValidationArray(body.Substring(arrStart));
                    if (!string.IsNullOrEmpty(friendly))
                        return friendly;
                }
            }

            var m = PlainDetailRegex.Match(body);
            if (m.Success)
                return UnescapeJsonString(m.Groups[1].Value);

            return null;
        }

        private static string TryParseValidationArray(string fromArrayStart)
        {
            foreach (Match em in ValidationEntryRegex.Matches(fromArrayStart))
            {
                var inner = em.Groups[1].Value;
                var type = FirstGroup(TypeRegex, inner);
                var loc = FirstGroup(LocRegex, inner) ?? "";
                var msg = FirstGroup(MsgRegex, inner);

                // Entries are checked in order, and the first one that produces text wins. Within
                // an entry, the password rule is tested before the username rule.
                if (string.Equals(type, "string_too_short", System.StringComparison.Ordinal) &&
                    loc.IndexOf("\"password\"", System.StringComparison.Ordinal) >= 0)
                    return PasswordTooShortMessage;

                if (string.Equals(type, "string_too_short", System.StringComparison.Ordinal) &&
                    loc.IndexOf("\"username\"", System.StringComparison.Ordinal) >= 0)
                    return UsernameTooShortMessage;

                // An entry with no known rule and no msg is skipped, and the loop moves on to the
                // next entry.
                if (!string.IsNullOrEmpty(msg))
                    return UnescapeJsonString(msg);
            }

            return null;
        }

        private static string FirstGroup(Regex regex, string input)
        {
            var match = regex.Match(input);
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string UnescapeJsonString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value
                .Replace("\\\"", "\"")
                .Replace("\\\\", "\\")
                .Replace("\\n", "\n")
                .Replace("\\r", "\r")
                .Replace("\\t", "\t");
        }
    }
}
