using System;
using System.Collections;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// The logged-in user's settings, saved games and score on the g-server (<c>/users/me/prefs</c>),
    /// and the silent restore of a stored session at start and on reconnect.
    /// </summary>
    public static class UserPrefsSyncService
    {
        private static string AppQuery => "?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode);

        /// <summary>Server prefs are being applied to the local conf: what UserConf saves now is no offline change.</summary>
        internal static bool IsApplyingServerPrefs { get; private set; }

        public static void PullAndApply(UserConf conf, Action<bool, string> onComplete)
        {
            AuthRuntime.CoroutineHost.StartCoroutine(PullRoutine(conf, onComplete));
        }

        /// <summary>Uploads the local prefs to a new account (the server takes them only once) and applies the result.</summary>
        public static void ImportLocalOnce(UserConf conf, Action<bool, string> onComplete)
        {
            AuthRuntime.CoroutineHost.StartCoroutine(ImportRoutine(conf, onComplete));
        }

        /// <summary>Sends what the user changed while offline, then forgets it.</summary>
        public static void PushOfflineCache(UserConf conf, int userId, Action<bool, string> onComplete)
        {
            AuthRuntime.CoroutineHost.StartCoroutine(PushRoutine(userId, onComplete));
        }

        /// <summary>On reconnect: confirms a session that was restored offline, or logs in with the stored credentials.</summary>
        public static IEnumerator TryRestoreOnlineSessionRoutine(UserConf conf)
        {
            if (AuthSession.Instance.IsLoggedIn && !AuthSession.Instance.IsOfflineSession)
            {
                yield break;
            }
            yield return TrySilentRestoreRoutine(conf);
        }

        /// <summary>At start: the stored session (or stored credentials) is confirmed, its profile and prefs fetched; offline it stays as stored.</summary>
        public static IEnumerator TrySilentRestoreRoutine(UserConf conf)
        {
            AuthSession session = AuthSession.Instance;
            ApiResult profile = null;
            if (session.IsLoggedIn)
            {
                yield return GServerAPIClient.Get("/users/me", r => profile = r);
                if (profile.IsNetworkError)
                {
                    session.EnterOfflineSession();
                    yield break;
                }
            }

            if (profile == null || !profile.Success)
            {
                if (!StayLoggedInStorage.TryLoad(out string login, out string password))
                {
                    yield break;
                }
                ApiResult loginResult = null;
                yield return GServerAPIClient.PostJson("/auth/login",
                    JsonUtility.ToJson(new ApiLoginRequest { login = login, password = password }),
                    r => loginResult = r);
                if (!loginResult.Success)
                {
                    yield break;
                }
                ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(loginResult.Body);
                session.SetTokens(tokens.access_token, tokens.refresh_token, persist: true);
                yield return GServerAPIClient.Get("/users/me", r => profile = r);
                if (!profile.Success)
                {
                    yield break;
                }
            }

            session.SetCurrentUser(JsonUtility.FromJson<ApiUserProfileResponse>(profile.Body));
            session.ExitOfflineSession();
            if (!UserOfflinePrefsCache.HasPendingChanges(session.CurrentUser.id))
            {
                yield return PullRoutine(conf, null);
            }
        }

        private static IEnumerator PullRoutine(UserConf conf, Action<bool, string> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.Get("/users/me/prefs" + AppQuery, r => result = r);
            if (!result.Success)
            {
                onComplete?.Invoke(false, result.ErrorDetail);
                yield break;
            }
            Apply(conf, result.Body);
            onComplete?.Invoke(true, null);
        }

        private static IEnumerator ImportRoutine(UserConf conf, Action<bool, string> onComplete)
        {
            // The body has the fields of ApiImportLocalPrefsRequest.
            ApiResult result = null;
            yield return GServerAPIClient.PostJson("/users/me/prefs/import-local" + AppQuery,
                JsonUtility.ToJson(UserOfflinePrefsCache.LocalPrefs(conf)), r => result = r, true);
            if (!result.Success)
            {
                onComplete?.Invoke(false, result.ErrorDetail);
                yield break;
            }
            AuthSession.Instance.PendingLocalImport = false;
            Apply(conf, result.Body);
            onComplete?.Invoke(true, null);
        }

        private static IEnumerator PushRoutine(int userId, Action<bool, string> onComplete)
        {
            if (!UserOfflinePrefsCache.TryGet(userId, out ApiUserPrefsUpdateRequest prefs))
            {
                onComplete?.Invoke(true, null);
                yield break;
            }
            ApiResult result = null;
            yield return GServerAPIClient.PutJson("/users/me/prefs" + AppQuery, JsonUtility.ToJson(prefs), r => result = r);
            if (!result.Success)
            {
                onComplete?.Invoke(false, result.ErrorDetail);
                yield break;
            }
            UserOfflinePrefsCache.Clear(userId);
            onComplete?.Invoke(true, null);
        }

        private static void Apply(UserConf conf, string body)
        {
            ApiUserPrefsResponse prefs = JsonUtility.FromJson<ApiUserPrefsResponse>(body);
            IsApplyingServerPrefs = true;
            try
            {
                conf.ApplyServerPrefs(prefs.game_settings, prefs.user_games, prefs.total_score);
            }
            finally
            {
                IsApplyingServerPrefs = false;
            }
        }
    }
}
