/*
 * Checks that UserConf and its settings survive restarts. Each test runs against a fresh temporary
 * persistent-data folder set on Player, and Dispose deletes it. Restarted builds a new UserConf
 * after the in-memory PlayerPrefs are dropped, so only saved data comes back.
 */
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
        /// <summary>
        /// A unique folder name for each test instance keeps tests from reading each other's saved
        /// data.
        /// </summary>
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
        public void LocalSnapshotComesBackAfterTheAccountsPrefs()
        {
            var conf = new UserConf();
            conf.MyGameSettings.CurrentGameLevel = 3;
            conf.SaveGameSettings();
            conf.SaveLocalSnapshot();

            var server = new GameSettings { CurrentGameLevel = 9 };
            // Applying the account preferences replaces the level with 9 and the total score with
            // 100, and the level survives a restart.
            conf.ApplyServerPrefs(JsonUtility.ToJson(server), "", 100L);
            Assert.Equal(9, Restarted().MyGameSettings.CurrentGameLevel);
            Assert.Equal(100L, conf.GetTotalScoreValue());

            // RestoreLocalSnapshot brings back level 3, the value saved before the account
            // preferences, both in memory and after a restart.
            conf.RestoreLocalSnapshot();
            Assert.Equal(3, conf.MyGameSettings.CurrentGameLevel);
            Assert.Equal(3, Restarted().MyGameSettings.CurrentGameLevel);
        }

        [Fact]
        public void SettingsSnapshotDetectsAChangeAndRevertsIt()
        {
            var settings = new GameSettings();
            // The baseline captures the default settings, and changing two fields makes it stop
            // matching. ApplyTo writes the captured values back, so ShareFormat returns to
            // Classic.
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
