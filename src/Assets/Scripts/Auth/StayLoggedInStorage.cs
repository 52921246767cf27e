/*
 * Keeps a login and password in PlayerPrefs so the player can be logged in again silently at
 * start.
 */
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>"Stay logged in": the login and password, used to log in again silently at start.</summary>
    public static class StayLoggedInStorage
    {
        private const string LoginKey = "STAY_LOGGED_IN_LOGIN";
        private const string PasswordKey = "STAY_LOGGED_IN_PASSWORD";

        public static void Save(string login, string password)
        {
            PlayerPrefs.SetString(LoginKey, login ?? "");
            PlayerPrefs.SetString(PasswordKey, password ?? "");
            PlayerPrefs.Save();
        }

        public static bool TryLoad(out string login, out string password)
        {
            login = PlayerPrefs.GetString(LoginKey, "");
            password = PlayerPrefs.GetString(PasswordKey, "");
            // Both values must be non-empty, so a login saved with a null or empty password counts
            // as nothing stored.
            return login.Length > 0 && password.Length > 0;
        }

        /// <summary>
        /// After this, TryLoad returns false until Save runs again.
        /// </summary>
        public static void Clear()
        {
            PlayerPrefs.DeleteKey(LoginKey);
            PlayerPrefs.DeleteKey(PasswordKey);
            PlayerPrefs.Save();
        }
    }
}
