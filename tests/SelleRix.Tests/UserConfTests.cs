using System;
using System.IO;
using Assets.Scripts.Conf;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    public class UserConfTests : IDisposable
    {
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "selleRixConf" + Guid.NewGuid().ToString("N"));

        public UserConfTests()
        {
            Player.Reset();
            Player.SetPersistentDataPath(dataDir);
        }

        public void Dispose()
        {
            Player.Reset();
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
        }

        private static UserConf Restarted()
        {
            Player.SetPersistentDataPath(Application.persistentDataPath); // drops the in-memory PlayerPrefs
            var conf = new UserConf();
            conf.LoadGameSettings();
            conf.LoadUserGames();
            return conf;
        }

        [Fact]
        public void SettingsScoreAndSavedGamesSurviveARestart()
        {
            var conf = new UserConf();
            conf.MyGameSettings.LanguageCode = "de";
            conf.MyGameSettings.CurrentGameLevel = 7;
            conf.MyGameSettings.NumberRepresentation = NumberRepresentationPreference.Base16;
            conf.MyGameSettings.TotalScore = 42;
            conf.SaveTotalScore();
            conf.MyUserGames.Save("RingCreator/a/g1", "{\"t\":[]}");
            conf.SaveUserGames();

            UserConf again = Restarted();
            Assert.Equal("de", again.MyGameSettings.LanguageCode);
            Assert.Equal(7, again.MyGameSettings.CurrentGameLevel);
            Assert.Equal(NumberRepresentationPreference.Base16, again.MyGameSettings.NumberRepresentation);
            Assert.Equal(42L, again.GetTotalScoreValue());
            Assert.Equal("{\"t\":[]}", again.MyUserGames.Load("RingCreator/a/g1"));
            Assert.True(again.MyGameSettings.ChoiceFields.ContainsKey("TETPLAYER"));
        }

        [Fact]
        public void LocalSnapshotComesBackAfterTheAccountsPrefs()
        {
            var conf = new UserConf();
            conf.MyGameSettings.CurrentGameLevel = 3;
            conf.SaveGameSettings();
            conf.SaveLocalSnapshot();

            var server = new GameSettings { CurrentGameLevel = 9 };
            conf.ApplyServerPrefs(JsonUtility.ToJson(server), "", 100L);
            Assert.Equal(9, Restarted().MyGameSettings.CurrentGameLevel);
            Assert.Equal(100L, conf.GetTotalScoreValue());

            conf.RestoreLocalSnapshot();
            Assert.Equal(3, conf.MyGameSettings.CurrentGameLevel);
            Assert.Equal(3, Restarted().MyGameSettings.CurrentGameLevel);
        }

        [Fact]
        public void LegacyScoreKeyIsCleared()
        {
            PlayerPrefs.SetString("TOTAL_SCORE", "17");
            new UserConf().ClearLocalTotalScoreKey();
            Assert.False(PlayerPrefs.HasKey("TOTAL_SCORE"));
        }

        [Fact]
        public void SettingsSnapshotDetectsAChangeAndRevertsIt()
        {
            var settings = new GameSettings();
            GameSettingsPlayerPrefs baseline = GameSettingsPlayerPrefs.FromGameSettings(settings);
            settings.ContradictingCellTreatment = ContradictingCellTreatment.Disable;
            settings.ShareFormat = GameShareFormat.Base64Url;
            Assert.False(baseline.Matches(GameSettingsPlayerPrefs.FromGameSettings(settings)));
            baseline.ApplyTo(settings);
            Assert.True(baseline.Matches(GameSettingsPlayerPrefs.FromGameSettings(settings)));
            Assert.Equal(GameShareFormat.Classic, settings.ShareFormat);
        }
    }
}
