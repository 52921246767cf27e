using Assets.Scripts.Auth;
using Assets.Scripts.Scenes.SelleRix;
using UnityEngine;

namespace Assets.Scripts.Conf
{
    /// <summary>
    /// The player's local data: game settings (with the total score) and the saved-games store, kept in
    /// PlayerPrefs as JSON. The constructor touches no Unity API (the dispatcher creates it in a field initializer).
    /// </summary>
    public class UserConf
    {
        private const string GameSettingsKey = "GAME_SETTINGS";
        private const string UserGamesKey = "USER_GAMES";
        private const string LegacyTotalScoreKey = "TOTAL_SCORE";
        private const string SnapshotGameSettingsKey = "LOCAL_SNAPSHOT_GAME_SETTINGS";
        private const string SnapshotUserGamesKey = "LOCAL_SNAPSHOT_USER_GAMES";

        private static UserConf instance;

        public static UserConf Instance => instance ??= new UserConf();

        public GameSettings MyGameSettings = new GameSettings();
        public StringStore MyUserGames = new StringStore();

        public void LoadGameSettings()
        {
            MyGameSettings = Parse<GameSettings>(PlayerPrefs.GetString(GameSettingsKey, "")) ?? new GameSettings();
        }

        public void SaveGameSettings()
        {
            PlayerPrefs.SetString(GameSettingsKey, JsonUtility.ToJson(MyGameSettings));
            PlayerPrefs.Save();
            RecordOfflineChanges();
        }

        public void LoadUserGames()
        {
            MyUserGames = Parse<StringStore>(PlayerPrefs.GetString(UserGamesKey, "")) ?? new StringStore();
        }

        public void SaveUserGames()
        {
            PlayerPrefs.SetString(UserGamesKey, JsonUtility.ToJson(MyUserGames ?? new StringStore()));
            PlayerPrefs.Save();
            RecordOfflineChanges();
        }

        public long GetTotalScoreValue()
        {
            return MyGameSettings != null ? MyGameSettings.TotalScore : 0L;
        }

        /// <summary>The total score travels with the settings.</summary>
        public void SaveTotalScore()
        {
            SaveGameSettings();
        }

        /// <summary>Removes the legacy local score key once the server's score applies.</summary>
        public void ClearLocalTotalScoreKey()
        {
            PlayerPrefs.DeleteKey(LegacyTotalScoreKey);
            PlayerPrefs.Save();
        }

        /// <summary>Keeps the local (not logged-in) settings and games before an account's prefs replace them.</summary>
        public void SaveLocalSnapshot()
        {
            PlayerPrefs.SetString(SnapshotGameSettingsKey, JsonUtility.ToJson(MyGameSettings));
            PlayerPrefs.SetString(SnapshotUserGamesKey, JsonUtility.ToJson(MyUserGames ?? new StringStore()));
            PlayerPrefs.Save();
        }

        /// <summary>After logout: brings back the local settings and games kept by SaveLocalSnapshot.</summary>
        public void RestoreLocalSnapshot()
        {
            if (!PlayerPrefs.HasKey(SnapshotGameSettingsKey))
            {
                return;
            }

            PlayerPrefs.SetString(GameSettingsKey, PlayerPrefs.GetString(SnapshotGameSettingsKey, ""));
            PlayerPrefs.SetString(UserGamesKey, PlayerPrefs.GetString(SnapshotUserGamesKey, ""));
            PlayerPrefs.DeleteKey(SnapshotGameSettingsKey);
            PlayerPrefs.DeleteKey(SnapshotUserGamesKey);
            PlayerPrefs.Save();
            LoadGameSettings();
            LoadUserGames();
        }

        /// <summary>Takes the account's prefs from the server (JSON of the settings and of the games store) and saves them locally.</summary>
        public void ApplyServerPrefs(string gameSettings, string userGames, long totalScore)
        {
            GameSettings settings = Parse<GameSettings>(gameSettings);
            if (settings != null)
            {
                MyGameSettings = settings;
            }
            StringStore games = Parse<StringStore>(userGames);
            if (games != null)
            {
                MyUserGames = games;
            }
            MyGameSettings.TotalScore = totalScore < 0L ? 0L : totalScore;
            SaveGameSettings();
            SaveUserGames();
        }

        /// <summary>At start: what the logged-in user changed while offline wins over the prefs just pulled.</summary>
        public void ApplyOfflineCacheIfPending()
        {
            UserOfflinePrefsCache.ApplyIfPending(this);
        }

        private void RecordOfflineChanges()
        {
            UserOfflinePrefsCache.RecordIfOffline(this);
        }

        /// <summary>Stored or pulled JSON; null when there is none.</summary>
        private static T Parse<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return JsonUtility.FromJson<T>(json);
        }
    }
}
