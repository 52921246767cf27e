/*
 * Sends JSON requests to the game server with UnityWebRequest and reports every outcome, transport
 * errors included, as an ApiResult through a callback. All the verb wrappers funnel into
 * SendRequest, which prefixes the configured base URL and attaches the bearer token when asked. On
 * a 401 it tries one token refresh and resends the request. A failed refresh clears the session,
 * and the caller then receives the original 401. Error bodies are reduced to a readable detail by
 * ApiErrorDetailParser, falling back to the raw body.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// HTTP-клиент g-server: BaseUrl, Bearer, 401 → refresh, парсинг <c>detail</c> ошибок FastAPI.
    /// </summary>
    public static class GServerAPIClient
    {
        /// <summary>
        /// Unlike the other wrappers, POST defaults to no auth, so callers that need the token must
        /// pass true.
        /// </summary>
        public static IEnumerator PostJson(string path, string jsonBody, System.Action<ApiResult> onComplete, bool useAuth = false)
        {
            yield return SendRequest("POST", path, jsonBody, onComplete, useAuth);
        }

        public static IEnumerator Get(string path, System.Action<ApiResult> onComplete, bool useAuth = true)
        {
            yield return SendRequest("GET", path, null, onComplete, useAuth);
        }

        public static IEnumerator PutJson(string path, string jsonBody, System.Action<ApiResult> onComplete, bool useAuth = true)
        {
            yield return SendRequest("PUT", path, jsonBody, onComplete, useAuth);
        }

        public static IEnumerator PatchJson(string path, string jsonBody, System.Action<ApiResult> onComplete, bool useAuth = true)
        {
            yield return SendRequest("PATCH", path, jsonBody, onComplete, useAuth);
        }

        public static IEnumerator Delete(string path, System.Action<ApiResult> onComplete, bool useAuth = true)
        {
            yield return SendRequest("DELETE", path, null, onComplete, useAuth);
        }

        /// <summary>
        /// authRetryBudget allows at most one refresh and resend per call, because the resend
        /// passes 0. A second 401 is therefore returned as is. onComplete is called once, with
        /// either the first result or the retry's.
        /// </summary>
        private static IEnumerator SendRequest(string method, string path, string jsonBody, System.Action<ApiResult> onComplete, bool useAuth, int authRetryBudget = 1)
        {
            string url = GServerAPIConfig.BaseUrl + path;
            using (UnityWebRequest request = new UnityWebRequest(url, method))
            {
                request.downloadHandler = new DownloadHandlerBuffer();
                request.timeout = GServerAPIConfig.TimeoutSeconds;

                // A null or empty body sends no upload handler and no Content-Type header.
                if (!string.IsNullOrEmpty(jsonBody))
                {
                    byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
                    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    request.SetRequestHeader("Content-Type", "application/json");
                }

                // The header is added only when a token exists, so useAuth without a token sends
                // an anonymous request.
                if (useAuth && !string.IsNullOrEmpty(AuthSession.Instance.AccessToken))
                {
                    request.SetRequestHeader("Authorization", "Bearer " + AuthSession.Instance.AccessToken);
                }

                yield return request.SendWebRequest();

                ApiResult first = BuildResult(request);

                // A refresh is attempted only for an authenticated 401 with budget left and a
                // stored refresh token; every other failure goes straight to the callback.
                if (useAuth && first.StatusCode == 401 && authRetryBudget > 0 &&
                    !string.IsNullOrEmpty(AuthSession.Instance.RefreshToken))
                {
                    bool refreshed = false;
                    yield return TryRefreshToken(r => refreshed = r);
                    if (refreshed)
                    {
                        // The resend runs while this request is still inside its using block, so
                        // it is disposed only after the retry completes.
                        yield return SendRequest(method, path, jsonBody, onComplete, useAuth, authRetryBudget - 1);
                        yield break;
                    }
                }

                onComplete?.Invoke(first);
            }
        }

        /// <summary>
        /// Posts without auth, so a 401 from the refresh endpoint itself cannot start another
        /// refresh. On success it stores both new tokens and keeps the session's current
        /// persistence setting.
        /// </summary>
        private static IEnumerator TryRefreshToken(System.Action<bool> onComplete)
        {
            string body = JsonUtility.ToJson(new ApiRefreshRequest
            {
                refresh_token = AuthSession.Instance.RefreshToken
            });
            ApiResult refreshResult = null;
            yield return PostJson("/auth/refresh", body, r => refreshResult = r);

            if (refreshResult != null && refreshResult.Success)
            {
                ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(refreshResult.Body);
                AuthSession.Instance.SetTokens(tokens.access_token, tokens.refresh_token, persist: AuthSession.Instance.IsPersisted);
                onComplete?.Invoke(true);
            }
            else
            {
                // Any refresh failure, including a network error, clears the whole session.
                AuthSession.Instance.Clear();
                onComplete?.Invoke(false);
            }
        }

        /// <summary>
        /// Success needs both a completed transfer and a 2xx status. ErrorDetail stays null on
        /// success or when the body is empty.
        /// </summary>
        private static ApiResult BuildResult(UnityWebRequest request)
        {
            string responseBody = request.downloadHandler != null
                ? request.downloadHandler.text
                : "";
            bool ok = request.result == UnityWebRequest.Result.Success
                && request.responseCode >= 200
                && request.responseCode < 300;

            string errorDetail = null;
            if (!ok && !string.IsNullOrEmpty(responseBody))
            {
                errorDetail = ApiErrorDetailParser.Parse(responseBody);
                if (string.IsNullOrEmpty(errorDetail))
                {
                    errorDetail = responseBody;
                }
            }

            return new ApiResult
            {
                Success = ok,
                StatusCode = request.responseCode,
                Body = responseBody,
                ErrorDetail = errorDetail
            };
        }
    }
}
