/*
 * Fetches the global collectible catalog as a coroutine and converts the JSON into entries sorted
 * by rating. When a session is logged in, the request is authenticated and carries only the app
 * code. Otherwise it is sent unauthenticated and adds the installation id from
 * AnonymousUserService. ParseList reads the "items" array through MyJsonUtil dictionaries, skips
 * anything that is not an object, defaults missing fields, and sorts the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.App;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// GET /collectibles — global collectible catalog.
    /// </summary>
    public static class CollectibleApi
    {
        private static string QuerySuffix()
        {
            var q = "app=" + Uri.EscapeDataString(ApplicationSettings.AppCode);
            // Login state is read each time a request is built, and it uses the same condition as
            // UseAuth. Query and auth therefore agree unless login changes between the two calls.
            if (AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn)
                return q;
            // A null id is sent as an empty value, so the installation_id key is always present
            // for anonymous callers.
            var installationId = AnonymousUserService.EnsureInstallationId();
            return q + "&installation_id=" + Uri.EscapeDataString(installationId ?? "");
        }

        private static bool UseAuth()
        {
            return AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn;
        }

        public static IEnumerator GetCollectibles(Action<ApiResult, List<CollectibleEntry>> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.Get("/collectibles?" + QuerySuffix(), r => result = r, UseAuth());
            List<CollectibleEntry> list = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
                list = ParseList(result.Body);
            onComplete?.Invoke(result, list);
        }

        public static List<CollectibleEntry> ParseList(string json)
        {
            var result = new List<CollectibleEntry>();
            var root = MyJsonUtil.FromJson(json);
            // A body that fails to parse or lacks "items" yields an empty list. The callback's
            // list is therefore null only when the request itself failed or returned no body.
            if (root == null || !root.TryGetValue("items", out var itemsObj))
                return result;
            var itemsList = itemsObj as List<object>;
            if (itemsList == null)
                return result;
            foreach (var item in itemsList)
            {
                var d = item as Dictionary<string, object>;
                if (d == null) continue;
                result.Add(new CollectibleEntry
                {
                    id = ReadInt(d, "id"),
                    code = ReadString(d, "code"),
                    name = ReadString(d, "name"),
                    rating = ReadInt(d, "rating"),
                    image_url = ReadString(d, "image_url"),
                    quantity = ReadInt(d, "quantity")
                });
            }
            // Sorts in ascending order, so ratings 3, 1, 2 become 1, 2, 3. List.Sort is not
            // stable, so entries with equal ratings may change places.
            result.Sort((a, b) => a.rating.CompareTo(b.rating));
            return result;
        }

        private static int ReadInt(Dictionary<string, object> dict, string key)
        {
            if (dict == null || !dict.TryGetValue(key, out var v) || v == null)
                return 0;
            // Numeric values and numeric strings convert; a double 3.0 becomes 3. Values that
            // cannot convert or that overflow int fall back to 0.
            try { return Convert.ToInt32(v); }
            catch { return 0; }
        }

        private static string ReadString(Dictionary<string, object> dict, string key)
        {
            if (dict == null || !dict.TryGetValue(key, out var v) || v == null)
                return "";
            // Non-string values come back as their ToString text, so a number 5 yields "5".
            return v.ToString();
        }

        public sealed class CollectibleEntry
        {
            public int id;
            public string code;
            public string name;
            public int rating;
            public string image_url;
            public int quantity;
        }
    }
}
