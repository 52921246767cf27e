using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.Conf
{
    /// <summary>
    /// The game's texts per language from Resources "Localization/&lt;lang&gt;" (key=value lines,
    /// {name} placeholders, \n for a line break). A key missing in the current language falls back
    /// to English, then to the key itself.
    /// </summary>
    public static class HexLocalization
    {
        private const string FallbackLanguageCode = "en";

        private static Dictionary<string, string> englishTexts;
        private static Dictionary<string, string> currentTexts;

        public static string CurrentLanguageCode { get; private set; } = FallbackLanguageCode;

        public static void Initialize(string languageCode)
        {
            string code = string.IsNullOrWhiteSpace(languageCode)
                ? FallbackLanguageCode
                : languageCode.Trim().ToLowerInvariant();
            englishTexts = Load(FallbackLanguageCode);
            currentTexts = code == FallbackLanguageCode ? englishTexts : Load(code);
            CurrentLanguageCode = code;
        }

        public static string Get(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key ?? "";
            }
            if (currentTexts == null)
            {
                Initialize(CurrentLanguageCode);
            }

            string text;
            if (currentTexts.TryGetValue(key, out text) || englishTexts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        /// <summary>Get(key) with each {name} replaced by its value: Format(key, "name1", value1, "name2", value2, ...).</summary>
        public static string Format(string key, params object[] nameValuePairs)
        {
            string text = Get(key);
            if (nameValuePairs == null)
            {
                return text;
            }

            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                string name = Convert.ToString(nameValuePairs[i], CultureInfo.InvariantCulture);
                string value = Convert.ToString(nameValuePairs[i + 1], CultureInfo.InvariantCulture) ?? "";
                text = text.Replace("{" + name + "}", value);
            }
            return text;
        }

        /// <summary>
        /// Purpose of a keypad token: "@choice.left" → "choice.left"; plain tokens ("7", "-", "Del", "OK")
        /// are their own purpose. An empty token (a key the layout lacks) has no purpose (null).
        /// </summary>
        public static string ResolvePurpose(string keyText)
        {
            if (string.IsNullOrEmpty(keyText))
            {
                return null;
            }
            return keyText[0] == '@' ? keyText.Substring(1) : keyText;
        }

        /// <summary>Label of a keypad token: "@choice.left" → its localized text; plain tokens are shown as they are.</summary>
        public static string ResolveDisplayText(string keyText)
        {
            if (string.IsNullOrEmpty(keyText))
            {
                return "";
            }
            return keyText[0] == '@' ? Get(keyText.Substring(1)) : keyText;
        }

        private static Dictionary<string, string> Load(string languageCode)
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            TextAsset asset = Resources.Load<TextAsset>("Localization/" + languageCode);
            if (asset == null)
            {
                Debug.LogWarning("HexLocalization: no texts for language '" + languageCode + "'.");
                return texts;
            }

            foreach (string rawLine in asset.text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line[0] == '#' || eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                texts[key] = value;
            }
            return texts;
        }
    }
}
