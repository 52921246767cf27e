/*
 * Wraps the anonymous-user server endpoints as coroutines. Each method builds a JSON body or query
 * string, yields on a GServerAPIClient request, and captures the ApiResult through a lambda. It
 * deserializes the body with JsonUtility only when the request succeeded and returned text, then
 * hands both the raw result and the parsed object to onComplete. The parsed object is null on
 * failure or an empty body. Every request carries the app code, and Merge is the only one sent
 * with authentication; the others identify the caller by installation id alone.
 */
using System;
using System.Collections;
using Assets.Scripts.App;
using UnityEngine;

namespace Assets.Scripts.Auth
{
    public static class AnonymousUserApi
    {
        private static string AppQuery()
        {
            // The app code is escaped so that characters such as '&' or spaces cannot split or
            // corrupt the query string.
            return "app=" + Uri.EscapeDataString(ApplicationSettings.AppCode);
        }

        public static IEnumerator Register(string installationId, string shortName, Action<ApiResult, ApiAnonymousUserResponse> onComplete)
        {
            var body = new ApiAnonymousRegisterRequest { installation_id = installationId, short_name = shortName };
            ApiResult result = null;
            // The lambda fills result when the request finishes. If it never runs, result stays
            // null, and the null check below then skips parsing and passes a null response.
            yield return GServerAPIClient.PostJson("/anonymous/register?" + AppQuery(), JsonUtility.ToJson(body), r => result = r, useAuth: false);
            ApiAnonymousUserResponse resp = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                resp = JsonUtility.FromJson<ApiAnonymousUserResponse>(result.Body);
            onComplete?.Invoke(result, resp);
        }

        public static IEnumerator GetMe(string installationId, Action<ApiResult, ApiAnonymousUserResponse> onComplete)
        {
            // A null installation id is sent as an empty value, so the query key is always
            // present.
            string path = "/anonymous/me?installation_id=" + Uri.EscapeDataString(installationId ?? "") + "&" + AppQuery();
            ApiResult result = null;
            yield return GServerAPIClient.Get(path, r => result = r, useAuth: false);
            ApiAnonymousUserResponse resp = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                resp = JsonUtility.FromJson<ApiAnonymousUserResponse>(result.Body);
            onComplete?.Invoke(result, resp);
        }

        public static IEnumerator PutScore(string installationId, long totalScore, Action<ApiResult, ApiAnonymousUserResponse> onComplete)
        {
            // Negative totals are clamped before sending, so -5 goes out as 0 while 120 goes out
            // unchanged.
            var body = new ApiAnonymousScoreUpdateRequest { installation_id = installationId, total_score = totalScore < 0 ? 0 : totalScore };
            ApiResult result = null;
            yield return GServerAPIClient.PutJson("/anonymous/me/score?" + AppQuery(), JsonUtility.ToJson(body), r => result = r, useAuth: false);
            ApiAnonymousUserResponse resp = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                resp = JsonUtility.FromJson<ApiAnonymousUserResponse>(result.Body);
            onComplete?.Invoke(result, resp);
        }

        public static IEnumerator Merge(string installationId, Action<ApiResult, ApiUserPrefsResponse> onComplete)
        {
            var body = new ApiAnonymousMergeRequest { installation_id = installationId };
            ApiResult result = null;
            // This is the only call with useAuth true. It also parses a user prefs response rather
            // than an anonymous user response.
            yield return GServerAPIClient.PostJson("/anonymous/merge?" + AppQuery(), JsonUtility.ToJson(body), r => result = r, useAuth: true);
            ApiUserPrefsResponse resp = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                resp = JsonUtility.FromJson<ApiUserPrefsResponse>(result.Body);
            onComplete?.Invoke(result, resp);
        }
    }
}
