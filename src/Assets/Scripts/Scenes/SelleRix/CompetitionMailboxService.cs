/*
 * Keeps a shared static list of active competitions that the mailbox shows, and refreshes it
 * through a coroutine that queries the competition API. RefreshRoutine checks connectivity first,
 * then whether there is a logged-in or anonymous session. Only after a successful response does it
 * replace the list, keeping just entries with playable tasks. The callback gets false when offline
 * or when the request fails, and true otherwise. The read-only view and the badge properties all
 * read this one list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using static Assets.Scripts.Auth.CompetitionApi;
namespace Assets.Scripts.Scenes.SelleRix
{
    public static class CompetitionMailboxService
    {
        private static readonly List<ActiveCompetition> activeItems = new List<ActiveCompetition>();

        public static IReadOnlyList<ActiveCompetition> ActiveItems => activeItems;

        public static bool HasActiveMailboxItems => activeItems.Count > 0;

        /// <summary>True when any active entry has not been opened (<c>started_at</c> null), for mailbox badge dot.</summary>
        public static bool HasUnreadMailboxItems
        {
            get
            {
                // Stops at the first entry with no started_at value; an empty list gives false.
                for (int i = 0; i < activeItems.Count; i++)
                {
                    if (!activeItems[i].started_at.HasValue)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static void Clear()
        {
            activeItems.Clear();
        }

        public static IEnumerator RefreshRoutine(Action<bool> onComplete = null)
        {
            if (!GServerConnectivityService.IsOnline)
            {
                // When offline, the current list is left as it is and the callback gets false.
                onComplete?.Invoke(false);
                yield break;
            }

            if (!AuthSession.Instance.IsLoggedIn && !AnonymousUserService.IsAnonymousActive())
            {
                // Without any session an empty mailbox is a valid result, so the list is cleared
                // and the callback gets true.
                activeItems.Clear();
                onComplete?.Invoke(true);
                yield break;
            }

            ApiResult result = null;
            List<ActiveCompetition> items = null;
            // The callback only copies into locals, so the shared list is not touched until the
            // request has finished.
            yield return CompetitionApi.GetActive((r, list) =>
            {
                result = r;
                items = list;
            });

            if (result != null && result.Success && items != null)
            {
                // The list is cleared only after a successful response, so a failed request keeps
                // the previous items visible.
                activeItems.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    var entry = items[i];
                    // Null entries and entries without playable tasks are dropped, so they never
                    // count toward the badge properties.
                    if (entry != null && entry.HasPlayableTasks)
                    {
                        activeItems.Add(entry);
                    }
                }

                onComplete?.Invoke(true);
            }
            else
            {
                onComplete?.Invoke(false);
            }
        }
    }
}
