using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// Settings and saved games that a logged-in user changed while the g-server was unreachable, per
    /// user id, in PlayerPrefs: applied again at start, pushed or dropped after the reconnect.
    /// </summary>
    public static class UserOfflinePrefsCache
    {
        private const string KeyPrefix = "OFFLINE_PREFS_";

        /// <summary>
        /// UserConf calls this whenever it saves its settings or games: a logged-in user's save while
        /// offline is kept. Prefs that come from the server are no offline change.
        /// </summary>
        public static void RecordIfOffline(UserConf conf)
        {
            AuthSession session = AuthSession.Instance;
            int userId = session.CurrentUser?.id ?? 0;
            if (!session.IsLoggedIn || userId <= 0 || GServerConnectivityService.IsOnline
                || UserPrefsSyncService.IsApplyingServerPrefs)
            {
                return;
            }
            PlayerPrefs.SetString(KeyPrefix + userId, JsonUtility.ToJson(LocalPrefs(conf)));
            PlayerPrefs.Save();
        }

        /// <summary>UserConf.ApplyOfflineCacheIfPending: the offline changes win over the prefs pulled at start.</summary>
        public static void ApplyIfPending(UserConf conf)
        {
            if (AuthSession.Instance.IsLoggedIn
                && TryGet(AuthSession.Instance.CurrentUser?.id ?? 0, out ApiUserPrefsUpdateRequest prefs))
            {
                conf.ApplyServerPrefs(prefs.game_settings, prefs.user_games, prefs.total_score);
            }
        }

        public static bool HasPendingChanges(int userId)
        {
            return PlayerPrefs.HasKey(KeyPrefix + userId);
        }

        public static void Clear(int userId)
        {
            PlayerPrefs.DeleteKey(KeyPrefix + userId);
            PlayerPrefs.Save();
        }

        internal static bool TryGet(int userId, out ApiUserPrefsUpdateRequest prefs)
        {
            string json = PlayerPrefs.GetString(KeyPrefix + userId, "");
            prefs = json.Length > 0 ? JsonUtility.FromJson<ApiUserPrefsUpdateRequest>(json) : null;
            return prefs != null;
        }

        /// <summary>The local settings (with the total score) and games, as UserConf stores them.</summary>
        internal static ApiUserPrefsUpdateRequest LocalPrefs(UserConf conf)
        {
            return new ApiUserPrefsUpdateRequest
            {
                game_settings = JsonUtility.ToJson(conf.MyGameSettings),
                user_games = JsonUtility.ToJson(conf.MyUserGames ?? new StringStore()),
                total_score = conf.GetTotalScoreValue()
            };
        }
    }
}
