using System;
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// The anonymous player of this installation: installation id and the name registered on the
    /// g-server (short name chosen by the player, long name given by the server), kept in PlayerPrefs.
    /// </summary>
    public static class AnonymousUserService
    {
        /// <summary>As the name field allows (characterLimit 20).</summary>
        private const int ShortNameMaxLength = 20;

        private const string InstallationIdKey = "ANON_INSTALLATION_ID";
        private const string ShortNameKey = "ANON_SHORT_NAME";
        private const string LongNameKey = "ANON_LONG_NAME";
        private const string RegisteredKey = "ANON_REGISTERED";

        public static string InstallationId => PlayerPrefs.GetString(InstallationIdKey, "");

        public static bool IsRegistered => PlayerPrefs.GetInt(RegisteredKey, 0) == 1;

        public static string ShortName => PlayerPrefs.GetString(ShortNameKey, "");

        public static string LongName => PlayerPrefs.GetString(LongNameKey, "");

        public static string EnsureInstallationId()
        {
            string id = InstallationId;
            if (id.Length == 0)
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(InstallationIdKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }

        /// <summary>Nobody is logged in and no anonymous name is registered yet.</summary>
        public static bool NeedsRegistration()
        {
            return !AuthSession.Instance.IsLoggedIn && !IsRegistered;
        }

        /// <summary>The anonymous identity is the one in use: not logged in and registered.</summary>
        public static bool IsAnonymousActive()
        {
            return !AuthSession.Instance.IsLoggedIn && IsRegistered;
        }

        /// <summary>errorKey is a localization key.</summary>
        public static bool TryValidateShortName(string shortName, out string errorKey)
        {
            string name = (shortName ?? "").Trim();
            if (name.Length == 0)
            {
                errorKey = "anonymous_name.error_empty";
                return false;
            }
            if (name.Length > ShortNameMaxLength)
            {
                errorKey = "anonymous_name.error_too_long";
                return false;
            }
            errorKey = null;
            return true;
        }

        public static void ApplyRegistration(string shortName, string longName)
        {
            PlayerPrefs.SetString(ShortNameKey, shortName ?? "");
            PlayerPrefs.SetString(LongNameKey, longName ?? "");
            PlayerPrefs.SetInt(RegisteredKey, 1);
            PlayerPrefs.Save();
        }

        /// <summary>The server no longer knows this installation: ask for the name again (the old one is the preset).</summary>
        public static void ClearRegistrationForRePrompt()
        {
            PlayerPrefs.DeleteKey(RegisteredKey);
            PlayerPrefs.DeleteKey(LongNameKey);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The anonymous player went into the account. The short name stays, so that it is registered
        /// again after a logout.
        /// </summary>
        public static void ClearRegistrationAfterMerge()
        {
            ClearRegistrationForRePrompt();
        }
    }
}
