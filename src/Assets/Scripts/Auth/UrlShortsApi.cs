/*
 * Two coroutines wrap the g-server short-link endpoints: Create posts a target and reads back its
 * short id, and Get resolves a short id to its target. Both send the app code as a query
 * parameter, pass the raw ApiResult to the callback, and hand over a null result object when the
 * request failed or the body is empty.
 */
using System;
using System.Collections;
using Assets.Scripts.App;
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>Short links on the g-server: a short id for a share target such as <c>g=…</c> or <c>gl=…</c>.</summary>
    public static class UrlShortsApi
    {
        public class CreateResult
        {
            /// <summary>
            /// JsonUtility fills a field only when its name matches the JSON key, so this must stay
            /// short_id or it stays null.
            /// </summary>
            public string short_id;
        }

        public class FetchResult
        {
            /// <summary>
            /// Same rule: the field name must match the JSON key target.
            /// </summary>
            public string target;
        }

        public static IEnumerator Create(string target, Action<ApiResult, CreateResult> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/url-shorts?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode),
                "{\"target\":" + MyJsonUtil.ToJson(target) + "}",
                r => result = r);
            CreateResult created = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                created = JsonUtility.FromJson<CreateResult>(result.Body);
            onComplete?.Invoke(result, created);
        }

        public static IEnumerator Get(string shortId, Action<ApiResult, FetchResult> onComplete)
        {
            ApiResult result = null;
            // A null shortId becomes an empty path segment.
            yield return GServerAPIClient.Get(
                "/url-shorts/" + Uri.EscapeDataString(shortId ?? "") + "?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode),
                r => result = r,
                false);
            FetchResult fetched = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                fetched = JsonUtility.FromJson<FetchResult>(result.Body);
            onComplete?.Invoke(result, fetched);
        }
    }
}
