/*
 * Holds the server base URL and request timeout, starting from the compiled defaults. Before the
 * first scene loads, they are overridden from a key=value text resource named gserver_api. Blank
 * lines, lines starting with #, and lines without a key before '=' are ignored. Only API_BASE_URL
 * and REQUEST_TIMEOUT_SECONDS are recognized, and an empty URL or a non-positive or non-numeric
 * timeout leaves the current value.
 */
using UnityEngine;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// Базовый URL и таймаут g-server без компиляционных #if.
    /// Файл <c>Resources/gserver_api.txt</c> задаёт API_BASE_URL, REQUEST_TIMEOUT_SECONDS.
    /// </summary>
    public static class GServerAPIConfig
    {
        public const string DefaultBaseUrl = "https://gserver.example/api/v1";
        public const int DefaultTimeoutSeconds = 30;

        public static string BaseUrl { get; private set; } = DefaultBaseUrl;
        public static int TimeoutSeconds { get; private set; } = DefaultTimeoutSeconds;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void LoadFromResources()
        {
            // Without the resource, the defaults stay in effect.
            TextAsset baseUrlAsset = Resources.Load<TextAsset>("gserver_api");
            if (baseUrlAsset == null)
            {
                return;
            }

            // Splitting on '\n' and then trimming also handles CRLF files, because Trim removes
            // the '\r'.
            string[] lines = baseUrlAsset.text.Split('\n');
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // eq of 0 means an empty key and -1 means no '='. The value is everything after
                // the first '=', so a URL containing '=' stays whole; a later line with the same
                // key wins.
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (key == "API_BASE_URL" && value.Length > 0)
                {
                    BaseUrl = value.TrimEnd('/');
                }
                else if (key == "REQUEST_TIMEOUT_SECONDS" &&
                         int.TryParse(value, out int timeout) &&
                         timeout > 0)
                {
                    TimeoutSeconds = timeout;
                }
            }
        }

        /// <summary>Для тестов / локальный gServer.</summary>
        public static void ResetForTests(string baseUrl, int timeoutSeconds = DefaultTimeoutSeconds)
        {
            // Trims the same way as the loader, so both entry points store the URL in the same
            // form.
            BaseUrl = baseUrl.TrimEnd('/');
            TimeoutSeconds = timeoutSeconds;
        }
    }
}
