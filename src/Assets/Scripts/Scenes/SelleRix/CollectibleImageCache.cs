/*
 * Returns a sprite for a collectible at once and fetches the real image in the background. The key
 * is the code, or the URL when the code is empty. GetSprite caches a placeholder, queues the
 * caller's callback in pending, and starts DownloadRoutine on the auth coroutine host.
 * DownloadRoutine replaces the cached sprite and calls Notify, which runs and clears the queued
 * callbacks. A key in pending means a fetch is in flight, so repeated requests for that key share
 * one download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Auth;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Scenes.SelleRix
{
    public static class CollectibleImageCache
    {
        /// <summary>
        /// Holds the placeholder until a download succeeds, then the downloaded sprite. A failed
        /// download leaves the placeholder in place, so later lookups return it without retrying.
        /// </summary>
        private static readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();
        /// <summary>
        /// A key is present only while its fetch is in flight, and its list collects the callbacks
        /// to run once when the fetch ends.
        /// </summary>
        private static readonly Dictionary<string, List<Action<Sprite>>> pending = new Dictionary<string, List<Action<Sprite>>>();
        private static Sprite fallbackSprite;

        public static Sprite GetSprite(string imageUrl, string code, Action<Sprite> onReady = null)
        {
            string key = string.IsNullOrEmpty(code) ? imageUrl : code;
            // A sprite Unity has destroyed compares equal to null, so that entry falls through
            // here and is rebuilt.
            if (cache.TryGetValue(key, out Sprite cached) && cached != null)
            {
                if (onReady != null)
                {
                    // While a fetch is pending, the cached value is only the placeholder, so the
                    // callback waits for the final sprite instead of firing now.
                    if (pending.TryGetValue(key, out List<Action<Sprite>> waiters))
                        waiters.Add(onReady);
                    else
                        onReady(cached);
                }

                return cached;
            }

            Sprite placeholder = Resources.Load<Sprite>("Collectibles/placeholder_award");
            if (placeholder == null)
                placeholder = GetFallbackSprite();

            cache[key] = placeholder;
            // This is read before the call adds to pending, so only the first request for a key
            // starts a download.
            bool shouldFetch = !pending.ContainsKey(key);

            if (onReady != null)
            {
                if (!pending.TryGetValue(key, out List<Action<Sprite>> waiters))
                {
                    waiters = new List<Action<Sprite>>();
                    pending[key] = waiters;
                }

                waiters.Add(onReady);
            }
            else if (shouldFetch)
            {
                // An empty list still marks the fetch as in flight, so later calls do not start a
                // second download.
                pending[key] = new List<Action<Sprite>>();
            }

            string resolved = ResolveImageUrl(imageUrl);
            if (shouldFetch && !string.IsNullOrEmpty(resolved) && AuthRuntime.CoroutineHost != null)
            {
                AuthRuntime.CoroutineHost.StartCoroutine(DownloadRoutine(resolved, key));
            }
            else if (shouldFetch)
            {
                // With no usable URL or coroutine host there is nothing to fetch, so waiters get
                // the placeholder right away and the pending entry is cleared.
                Notify(key, placeholder);
            }
            else if (onReady != null && !shouldFetch && !pending.ContainsKey(key))
            {
                onReady(placeholder);
            }

            return placeholder;
        }

        private static string ResolveImageUrl(string imageUrl)
        {
            if (string.IsNullOrEmpty(imageUrl))
                return null;

            if (imageUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || imageUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return imageUrl;

            // Relative paths resolve against the API host root. For a base URL ending in
            // "/api/v1/" and the path "img/a.png", the trailing slash and the suffix are removed
            // and "/img/a.png" is appended.
            string baseUrl = GServerAPIConfig.BaseUrl.TrimEnd('/');
            const string apiSuffix = "/api/v1";
            string host = baseUrl.EndsWith(apiSuffix, StringComparison.OrdinalIgnoreCase)
                ? baseUrl.Substring(0, baseUrl.Length - apiSuffix.Length)
                : baseUrl;

            if (!imageUrl.StartsWith("/"))
                imageUrl = "/" + imageUrl;

            return host.TrimEnd('/') + imageUrl;
        }

        private static Sprite GetFallbackSprite()
        {
            if (fallbackSprite != null)
                return fallbackSprite;

            const int size = 64;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            // Keeps the generated texture out of the hierarchy and out of scene saves, and stops
            // it being unloaded as unused.
            texture.hideFlags = HideFlags.HideAndDontSave;
            Color inner = new Color(0.25f, 0.45f, 0.85f, 1f);
            Color outer = new Color(0.12f, 0.22f, 0.45f, 1f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Draws a two-pixel frame in the darker colour around a lighter fill.
                    bool border = x < 2 || y < 2 || x >= size - 2 || y >= size - 2;
                    texture.SetPixel(x, y, border ? outer : inner);
                }
            }
            texture.Apply();

            fallbackSprite = Sprite.Create(
                texture,
                new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f),
                100f);
            fallbackSprite.hideFlags = HideFlags.HideAndDontSave;
            return fallbackSprite;
        }

        private static IEnumerator DownloadRoutine(string imageUrl, string key)
        {
            using (var request = UnityWebRequestTexture.GetTexture(imageUrl))
            {
                request.timeout = GServerAPIConfig.TimeoutSeconds;
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    // On failure, waiters get the placeholder already cached under the key, which
                    // also stays cached.
                    Notify(key, cache.TryGetValue(key, out Sprite existing) ? existing : GetFallbackSprite());
                    yield break;
                }

                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                if (texture == null)
                {
                    Notify(key, GetFallbackSprite());
                    yield break;
                }

                Sprite sprite = Sprite.Create(
                    texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    100f);
                // Once the placeholder is replaced, later GetSprite calls return the downloaded
                // sprite directly.
                cache[key] = sprite;
                Notify(key, sprite);
            }
        }

        private static void Notify(string key, Sprite sprite)
        {
            if (!pending.TryGetValue(key, out List<Action<Sprite>> waiters))
                return;

            // The entry is removed before callbacks run, so a callback that asks for the same key
            // is answered at once instead of being queued on a list that is already drained.
            pending.Remove(key);
            foreach (Action<Sprite> waiter in waiters)
            {
                // A callback that throws is ignored so the remaining waiters still run.
                try
                {
                    waiter?.Invoke(sprite);
                }
                catch
                {
                }
            }
        }
    }
}
