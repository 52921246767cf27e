/*
 * Holds the account session as a lazily created singleton whose constructor reads the tokens and
 * cached profile from PlayerPrefs, so a session stored with persist is logged in again at the next
 * start. SetTokens decides persistence: persisting writes both tokens, otherwise every stored key,
 * profile included, is deleted. SetCurrentUser stores the profile only for a persisted session, so
 * SetTokens must run first. Clear empties memory and storage, while the offline flag lives in
 * memory only.
 */
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// The signed-in account: tokens and profile. A persisted session (stay logged in) is kept in
    /// PlayerPrefs and read back at the next start; otherwise it lives in memory only.
    /// </summary>
    public sealed class AuthSession
    {
        private const string AccessTokenKey = "AUTH_ACCESS_TOKEN";
        private const string RefreshTokenKey = "AUTH_REFRESH_TOKEN";
        private const string CurrentUserKey = "AUTH_CURRENT_USER";

        private static AuthSession instance;

        public static AuthSession Instance => instance ??= new AuthSession();

        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public ApiUserProfileResponse CurrentUser { get; private set; }

        /// <summary>The tokens survive a restart.</summary>
        public bool IsPersisted { get; private set; }

        /// <summary>Restored from storage while the server was unreachable; not yet confirmed online.</summary>
        public bool IsOfflineSession { get; private set; }

        /// <summary>Register form choice: upload the local prefs once at the first login.</summary>
        public bool PendingLocalImport { get; set; }

        /// <summary>
        /// An empty token counts as logged out, which is how Clear ends a session.
        /// </summary>
        public bool IsLoggedIn => !string.IsNullOrEmpty(AccessToken);

        private AuthSession()
        {
            AccessToken = PlayerPrefs.GetString(AccessTokenKey, "");
            RefreshToken = PlayerPrefs.GetString(RefreshTokenKey, "");
            // Stored tokens are only written by a persisting SetTokens, so a session read back at
            // start counts as persisted.
            IsPersisted = IsLoggedIn;
            string user = PlayerPrefs.GetString(CurrentUserKey, "");
            // A missing or empty profile key leaves CurrentUser null even when tokens were
            // restored.
            if (user.Length > 0)
            {
                CurrentUser = JsonUtility.FromJson<ApiUserProfileResponse>(user);
            }
        }

        public void SetTokens(string accessToken, string refreshToken, bool persist)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            IsPersisted = persist;
            if (persist)
            {
                PlayerPrefs.SetString(AccessTokenKey, accessToken ?? "");
                PlayerPrefs.SetString(RefreshTokenKey, refreshToken ?? "");
            }
            else
            {
                // Switching to a non-persisted session also removes an earlier stored profile, so
                // nothing of it survives a restart.
                DeleteStored();
            }
            PlayerPrefs.Save();
        }

        public void SetCurrentUser(ApiUserProfileResponse profile)
        {
            CurrentUser = profile;
            // A null profile leaves any stored copy untouched.
            if (IsPersisted && profile != null)
            {
                PlayerPrefs.SetString(CurrentUserKey, JsonUtility.ToJson(profile));
                PlayerPrefs.Save();
            }
        }

        public void EnterOfflineSession()
        {
            IsOfflineSession = true;
        }

        public void ExitOfflineSession()
        {
            IsOfflineSession = false;
        }

        public void Clear()
        {
            AccessToken = "";
            RefreshToken = "";
            CurrentUser = null;
            IsPersisted = false;
            IsOfflineSession = false;
            DeleteStored();
            PlayerPrefs.Save();
        }

        private static void DeleteStored()
        {
            PlayerPrefs.DeleteKey(AccessTokenKey);
            PlayerPrefs.DeleteKey(RefreshTokenKey);
            PlayerPrefs.DeleteKey(CurrentUserKey);
        }
    }
}
