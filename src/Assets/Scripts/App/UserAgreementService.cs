/*
 * Decides whether the logged-in user still has to accept the current terms version, and records an
 * acceptance both in PlayerPrefs and on the g-server. NeedsAcceptance looks at the session first,
 * then at the profile the server sent, then at the local key. AcceptAndSync writes the local key
 * before it does anything else, posts only for a logged-in session, and replaces the session's
 * user with the profile the server returns. AutoAcceptSilentlyIfNeeded runs AcceptAndSync only
 * when NeedsAcceptance is true, and ClearLocalAcceptance removes the key.
 */
using System;
using System.Collections;
using Assets.Scripts.Auth;
using UnityEngine;

namespace Assets.Scripts.App
{
    /// <summary>
    /// The account's terms of use (version "1.0"): a logged-in user accepts them once; the acceptance is kept
    /// locally and sent to the g-server (POST /users/me/accept-terms).
    /// </summary>
    public static class UserAgreementService
    {
        private const string CurrentTermsVersion = "1.0";
        private const string AcceptedVersionKey = "USER_AGREEMENT_VERSION";

        /// <summary>
        /// Without a logged-in session nothing is owed, and a server profile already at the current
        /// version settles it. Otherwise the locally stored version decides.
        /// </summary>
        public static bool NeedsAcceptance()
        {
            AuthSession session = AuthSession.Instance;
            if (session == null || !session.IsLoggedIn)
            {
                return false;
            }
            if (session.CurrentUser != null && session.CurrentUser.terms_version == CurrentTermsVersion)
            {
                return false;
            }
            // A missing key reads as "", which never equals the current version, so a device that
            // has never accepted still needs acceptance.
            return PlayerPrefs.GetString(AcceptedVersionKey, "") != CurrentTermsVersion;
        }

        /// <summary>Accepts the current terms without asking when they are still open.</summary>
        public static IEnumerator AutoAcceptSilentlyIfNeeded(Action<bool> onComplete)
        {
            if (!NeedsAcceptance())
            {
                onComplete?.Invoke(true);
                yield break;
            }
            yield return AcceptAndSync(CurrentTermsVersion, onComplete);
        }

        public static IEnumerator AcceptAndSync(string termsVersion, Action<bool> onComplete, bool newsletterOptIn = false)
        {
            // The key is written before the session check and the request, so a failed post still
            // leaves the version recorded locally. A null version is stored as "".
            PlayerPrefs.SetString(AcceptedVersionKey, termsVersion ?? "");
            PlayerPrefs.Save();

            AuthSession session = AuthSession.Instance;
            if (session == null || !session.IsLoggedIn)
            {
                // With no logged-in session there is nothing to post, and the local record alone
                // counts as success.
                onComplete?.Invoke(true);
                yield break;
            }

            var request = new ApiAcceptTermsRequest { terms_version = termsVersion, newsletter_opt_in = newsletterOptIn };
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/users/me/accept-terms?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode),
                JsonUtility.ToJson(request),
                r => result = r,
                true);
            // Success needs a non-null, successful result; an empty body keeps the current user as
            // it is.
            bool ok = result != null && result.Success;
            if (ok && !string.IsNullOrEmpty(result.Body))
            {
                session.SetCurrentUser(JsonUtility.FromJson<ApiUserProfileResponse>(result.Body));
            }
            onComplete?.Invoke(ok);
        }

        /// <summary>On logout or account deletion: the next account accepts for itself.</summary>
        public static void ClearLocalAcceptance()
        {
            PlayerPrefs.DeleteKey(AcceptedVersionKey);
            PlayerPrefs.Save();
        }
    }
}
