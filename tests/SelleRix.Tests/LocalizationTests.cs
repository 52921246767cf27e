/*
 * Tests HexLocalization's lookups on a throwaway resources root, then checks the real English file
 * against the keys the sources name. Player.ResourcesRoot and HexLocalization hold static state,
 * so the constructor saves the real root, and Dispose restores it and loads English again before
 * the next test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Conf;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    public class LocalizationTests : IDisposable
    {
        private readonly string realRoot;
        /// <summary>
        /// A folder name made unique per test instance, so tests that run one after another never
        /// share files.
        /// </summary>
        private readonly string tempRoot = Path.Combine(Path.GetTempPath(), "selleRixLoc" + Guid.NewGuid().ToString("N"));

        public LocalizationTests()
        {
            realRoot = Player.ResourcesRoot;
            Directory.CreateDirectory(Path.Combine(tempRoot, "Localization"));
            File.WriteAllText(Path.Combine(tempRoot, "Localization", "en.txt"),
                "# comment\na=A {n}\nb=First\\nSecond\nchoice.left=<\n");
            File.WriteAllText(Path.Combine(tempRoot, "Localization", "de.txt"), "a=DE {n} {m}\n");
        }

        public void Dispose()
        {
            Player.ResourcesRoot = realRoot;
            HexLocalization.Initialize("en");
            Directory.Delete(tempRoot, true);
        }

        [Fact]
        public void MissingKeysFallBackToEnglishThenToTheKey()
        {
            // de.txt has only key a; b must come from en.txt and no.such.key from neither.
            Player.ResourcesRoot = tempRoot;
            HexLocalization.Initialize("de");
            Assert.Equal("de", HexLocalization.CurrentLanguageCode);
            // Format takes name/value pairs: n becomes 5 and m becomes x in de's own text "DE {n}
            // {m}".
            Assert.Equal("DE 5 x", HexLocalization.Format("a", "n", 5, "m", "x"));
            Assert.Equal("First\nSecond", HexLocalization.Get("b"));
            Assert.Equal("no.such.key", HexLocalization.Get("no.such.key"));
        }

        [Fact]
        public void EnglishHasATextForEveryKeyTheCodeNames()
        {
            HexLocalization.Initialize("en");
            // Two levels above the resources root; every .cs file below it is scanned for Get or
            // Format calls whose first argument is a string literal.
            string src = Path.GetFullPath(Path.Combine(realRoot, "..", ".."));
            var keys = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "HexLocalization\\.(?:Get|Format)\\(\\s*\"([^\"]+)\"").Select(m => m.Groups[1].Value))
                .Where(k => !k.EndsWith("."))
                .Concat(GameSettings.SupportedLanguageCodes.Select(c => "settings.lang." + c))
                .Concat(GameSettings.AllNumberRepresentationPreferences.Select(p =>
                    "settings.number_representation." + GameSettings.NumberRepresentationCodeOf(p).ToLowerInvariant()))
                .Distinct().ToList();
            // Guards the scan itself: if the path found no sources, the key list would be empty
            // and the check below would pass with nothing tested.
            Assert.True(keys.Count > 150);
            // Get returns the key itself when no language has a text for it, so any key equal to
            // its own lookup lacks an English text.
            Assert.Equal(Array.Empty<string>(), keys.Where(k => HexLocalization.Get(k) == k).ToArray());
        }
    }
}
