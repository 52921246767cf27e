using System;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Xunit;

namespace SelleRix.Tests
{
    public class AppServiceTests
    {
        [Theory]
        [InlineData("2026-12-31T23:59:59Z", false)]
        [InlineData("2027-01-01T00:00:00Z", true)]
        [InlineData("2027-01-01T00:30:00+01:00", false)]
        public void BetaEndsWithTheYear2026Utc(string when, bool expired)
        {
            Assert.Equal(expired, BetaLicenseService.IsExpiredAt(DateTimeOffset.Parse(when).UtcDateTime));
        }

        [Theory]
        [InlineData(true, false, "TETPLAYER")]
        [InlineData(false, true, "TETCREATOR_BASE16")]
        public void KeypadLayoutIsTheSquareBoardsOne(bool playLike, bool base16, string key)
        {
            Assert.Equal(key, GameApp.ChoiceFieldKey(playLike, base16));
            Assert.True(new GameSettings().ChoiceFields.ContainsKey(key));
        }

        [Fact]
        public void FirstRunLegalTextLinksTheEulaAndPrivacyPolicyOfTheLanguage()
        {
            HexLocalization.Initialize("en");
            string body = LegalDocumentLoader.BuildFirstRunLegalBody("de");
            Assert.StartsWith("https://games.example/arcoring/", ApplicationSettings.GetEulaUrl("de"));
            Assert.Contains("<link=\"" + ApplicationSettings.GetEulaUrl("de") + "\">", body);
            Assert.Contains("<link=\"" + ApplicationSettings.GetPrivacyPolicyUrl("de") + "\">", body);
        }
    }
}
