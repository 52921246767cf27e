/*
 * Checks that each listed translation file in the game's Localization folder has exactly the keys
 * of en.txt, and that each key's value uses the same {…} placeholders. Both files become sorted
 * arrays of "key placeholders" strings that are compared whole, so a missing, extra or duplicated
 * key, or a changed placeholder, fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SelleRix.Tests
{
    public class LocalizationFilesTests
    {
        [Theory]
        [InlineData("de")]
        [InlineData("it")]
        [InlineData("ru")]
        [InlineData("fr")]
        [InlineData("es")]
        public void LanguageFileHoldsExactlyTheKeysAndPlaceholdersOfEnglish(string lang)
        {
            Assert.Equal(KeysWithPlaceholders("en"), KeysWithPlaceholders(lang));
        }

        // "key {a} {b}" per key=value line, sorted.
        private static string[] KeysWithPlaceholders(string lang)
        {
            // Only lines that are not empty, don't start with # and have = after their first
            // character count; "a=A {n}" becomes "a {n}", and a value without placeholders gives
            // "key " with a trailing space.
            return File.ReadAllLines(Path.Combine(Folder(), lang + ".txt"))
                .Where(l => l.Length > 0 && l[0] != '#' && l.IndexOf('=') > 0)
                .Select(l => l.Substring(0, l.IndexOf('=')).Trim() + " " + string.Join(" ",
                    Regex.Matches(l.Substring(l.IndexOf('=')), @"\{[^}]*\}").Select(m => m.Value).OrderBy(p => p, StringComparer.Ordinal)))
                .OrderBy(k => k, StringComparer.Ordinal)
                .ToArray();
        }

        private static string Folder()
        {
            // Walks up from the test's output folder until a parent holds
            // src/Assets/Resources/Localization/en.txt; it throws if no parent does.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "src", "Assets", "Resources", "Localization");
                if (File.Exists(Path.Combine(path, "en.txt")))
                {
                    return path;
                }
            }
            throw new DirectoryNotFoundException("src/Assets/Resources/Localization");
        }
    }
}
