/*
 * Keeps the login for the stay-logged-in choice in PlayerPrefs. Save writes the login and deletes
 * any stored password key. TryLoad returns true only when both keys hold non-empty strings, and a
 * missing key reads as "". Clear removes both keys.
 */
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>"Stay logged in": the login; the password is not kept (the persisted tokens log in again at start).</summary>
    public static class StayLoggedInStorage
    {
        private const string LoginKey = "STAY_LOGGED_IN_LOGIN";
        private const string PasswordKey = "STAY_LOGGED_IN_PASSWORD";

        public static void Save(string login, string password)
        {
            PlayerPrefs.SetString(LoginKey, login ?? "");
            PlayerPrefs.DeleteKey(PasswordKey);
            PlayerPrefs.Save();
        }

        public static bool TryLoad(out string login, out string password)
        {
            login = PlayerPrefs.GetString(LoginKey, "");
            password = PlayerPrefs.GetString(PasswordKey, "");
            return login.Length > 0 && password.Length > 0;
        }

        public static void Clear()
        {
            PlayerPrefs.DeleteKey(LoginKey);
            PlayerPrefs.DeleteKey(PasswordKey);
            PlayerPrefs.Save();
        }
    }
}
