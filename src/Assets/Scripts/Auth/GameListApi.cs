/*
 * Fetches a game list by id from the g-server and parses it with GameList.TryParse; the caller
 * runs Get as a coroutine and receives the raw ApiResult together with a FetchResult that is null
 * when the request failed or the body could not be parsed.
 */
using System;
using System.Collections;
using Assets.Scripts.App;
using Assets.Scripts.Scenes.SelleRix;

namespace Assets.Scripts.Auth
{
    /// <summary>Game lists hosted on the g-server (deep link <c>?gl=</c>), in the classic game-list JSON.</summary>
    public static class GameListApi
    {
        public class FetchResult
        {
            public GameList list;
        }

        public static IEnumerator Get(string listId, Action<ApiResult, FetchResult> onComplete)
        {
            ApiResult result = null;
            // A null listId becomes an empty path segment.
            yield return GServerAPIClient.Get(
                "/game-lists/" + Uri.EscapeDataString(listId ?? "") + "?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode),
                r => result = r,
                false);
            FetchResult fetched = null;
            if (result != null && result.Success && GameList.TryParse(result.Body, out GameList list, out string error))
                fetched = new FetchResult { list = list };
            onComplete?.Invoke(result, fetched);
        }
    }
}
