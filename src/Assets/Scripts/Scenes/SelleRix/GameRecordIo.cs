/*
 * Converts games and game lists to and from share text, captures deep-link targets from the WebGL
 * page URL, and decides which save kinds fit a game or list. GameRecordIo.TryDeserializeRecord is
 * the common parsing path: it asks GameShareCodec for JSON, then routes list JSON to GameList and
 * all other JSON to GamePayload. GameDeepLinkLoader keeps static pending slots, filled at startup
 * or from a resolved target, that later calls consume once and clear. GameSaveKindSupport reads
 * parsed records and answers yes/no gating questions, letting an in-memory flag for the selected
 * list slot override what the record stores.
 */
using System;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    public static class GameRecordIo
    {
        /// <summary>
        /// Hosted <c>?g=</c> links up to this many characters embed the record directly.
        /// </summary>
        public const int MaxEmbeddedShareUrlChars = 2000;

        public static string Serialize(Game game, GameSaveKind saveKind, int[][] stateCells, string msg, GameShareFormat format)
        {
            // With Base64Url the compact JSON is encoded into a full play URL; any other format
            // returns ToJson text as is.
            var payload = GamePayload.FromGame(game, saveKind, stateCells, msg);
            if (format == GameShareFormat.Base64Url)
                return GameShareCodec.BuildShareUrl(payload.ToCompactUrlJson());
            return payload.ToJson();
        }

        public static string SerializeList(GameList list, GameShareFormat format)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (format == GameShareFormat.Base64Url)
                return GameShareCodec.BuildShareUrl(list.ToCompactUrlJson());
            return list.ToJson();
        }

        public static bool TryDeserialize(string raw, out Game game, out string? error)
        {
            game = null;
            error = null;
            // Returns true only when a single game was parsed; a list is turned into a failure
            // with a localized message.
            if (!TryDeserializeRecord(raw, out game, out GameList? list, out error))
                return false;
            if (list != null)
            {
                game = null;
                error = HexLocalization.Get("gamelist.not_a_single_game");
                return false;
            }
            return game != null;
        }

        public static bool TryDeserializeList(string raw, out GameList? list, out string? error)
        {
            list = null;
            error = null;
            if (!TryDeserializeRecord(raw, out Game _, out list, out error))
                return false;
            // The reverse check: a valid single game is reported as "not a list".
            if (list == null)
            {
                error = HexLocalization.Get("gamelist.not_a_list");
                return false;
            }
            return true;
        }

        public static bool TryDeserializeRecord(string raw, out Game? game, out GameList? list, out string? error)
        {
            game = null;
            list = null;
            error = null;
            // Errors are localized texts from HexLocalization, not the codec's own error strings;
            // inspectErr is discarded.
            if (string.IsNullOrWhiteSpace(raw))
            {
                error = HexLocalization.Get("clipboard.empty");
                return false;
            }

            // Accepts raw JSON, a URL with ?g=, a bare "g=…" query or a bare base64url blob.
            if (!GameShareCodec.TryDecodeToJson(raw, out string? json, out string? inspectErr))
            {
                error = HexLocalization.Get("clipboard.no_arcohex");
                return false;
            }

            string trimmed = json!.TrimStart();
            // List detection runs on the trimmed text, while game parsing gets the decoded JSON as
            // returned.
            if (GameList.LooksLikeListJson(trimmed))
                return GameList.TryParse(trimmed, out list, out error);

            return GamePayload.TryParseGameFromLegacyOrPayload(json!, out game, out error);
        }
    }

    /// <summary>
    /// Handles WebGL deep links. <c>?s=…</c>, <c>?gl=…</c> or <c>?g=…</c> is read once from
    /// <see cref="Application.absoluteURL"/> when the app starts and applied to the dispatcher later.
    /// </summary>
    public static class GameDeepLinkLoader
    {
        /// <summary>
        /// Static slots shared by all callers; TryCaptureFromApplicationUrl sets at most one of
        /// them, and each Consume method reads and clears its own slot.
        /// </summary>
        private static Game? pendingGame;
        private static GameList? pendingList;
        private static string? pendingHostedListId;

        /// <summary>Hosted <c>?s=</c> or legacy <c>?short=</c> id to resolve via API after boot.</summary>
        private static string? pendingShortId;

        public static bool HasPendingGame => pendingGame != null;
        public static bool HasPendingList => pendingList != null;

        public static bool HasPendingHostedListId => !string.IsNullOrEmpty(pendingHostedListId);
        public static string? PendingHostedListId => pendingHostedListId;

        public static bool HasPendingShortId => !string.IsNullOrEmpty(pendingShortId);
        public static string? PendingShortId => pendingShortId;

        /// <summary>
        /// Captures a short id, hosted list id or <c>?g=…</c> record from the application URL.
        /// </summary>
        public static void TryCaptureFromApplicationUrl()
        {
            // All four slots are reset first, so an empty URL or an unparsable ?g= leaves nothing
            // pending.
            pendingGame = null;
            pendingList = null;
            pendingHostedListId = null;
            pendingShortId = null;

            if (!string.IsNullOrWhiteSpace(Application.absoluteURL))
            {
                string absolute = Application.absoluteURL;
                // Precedence is ?s= (or ?short=), then ?gl=, then ?g=; e.g. "…?g=abc&s=xyz"
                // records only the short id xyz.
                string shortId = GameShareCodec.ExtractShortParam(absolute);
                if (!string.IsNullOrEmpty(shortId))
                {
                    pendingShortId = shortId;
                    return;
                }

                string listId = GameShareCodec.ExtractGameListIdParam(absolute);
                if (!string.IsNullOrEmpty(listId))
                {
                    pendingHostedListId = listId;
                    return;
                }

                string gParam = GameShareCodec.ExtractGParam(absolute);
                if (string.IsNullOrEmpty(gParam))
                    return;

                // The whole URL is passed instead of gParam because TryDeserializeRecord extracts
                // the g parameter itself; a parse failure is silently ignored.
                if (GameRecordIo.TryDeserializeRecord(absolute, out Game g, out GameList gl, out string err))
                {
                    if (gl != null)
                        pendingList = gl;
                    else
                        pendingGame = g;
                }
            }
        }

        /// <summary>Applies a resolved query target (<c>gl=…</c> or <c>g=…</c>) as the pending game or list.</summary>
        public static bool TryApplyResolvedTarget(string target)
        {
            // Resets the game, list and hosted-list slots; pendingShortId is not touched by this
            // method.
            pendingGame = null;
            pendingList = null;
            pendingHostedListId = null;
            if (string.IsNullOrWhiteSpace(target))
                return false;
            string t = target.Trim();
            // Accepts "gl=…" or "g=…", with or without a leading '?'; anything else returns false.
            if (t.StartsWith("?", StringComparison.Ordinal))
                t = t.Substring(1);
            if (t.StartsWith("gl=", StringComparison.Ordinal))
            {
                // Everything after "gl=" is unescaped and kept as the id, e.g. "?gl=my%20list"
                // gives "my list".
                string listId = Uri.UnescapeDataString(t.Substring(GameShareCodec.GameListQueryParam.Length + 1));
                if (string.IsNullOrEmpty(listId))
                    return false;
                pendingHostedListId = listId;
                return true;
            }
            if (t.StartsWith("g=", StringComparison.Ordinal))
            {
                // PlayUrlPrefix ends with '?', so the combined string parses as a URL query, e.g.
                // "g=abc" becomes the play prefix followed by "g=abc".
                string fake = GameShareCodec.PlayUrlPrefix + t;
                if (GameRecordIo.TryDeserializeRecord(fake, out Game g, out GameList gl, out string err))
                {
                    if (gl != null)
                    {
                        pendingList = gl;
                        return true;
                    }
                    if (g == null)
                        return false;
                    pendingGame = g;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the pending URL game to the dispatcher and starts it in Hexplayer mode.
        /// </summary>
        public static bool TryConsumePendingGame(DispatcherScript disp)
        {
            if (disp == null || pendingGame == null)
                return false;

            // The slot is cleared before the dispatcher work, so a second call returns false
            // instead of starting the same game again.
            Game g = pendingGame;
            pendingGame = null;
            // Any competition or list session is cleared so the URL game runs on its own.
            disp.CompetitionSessionSCR?.Clear();
            disp.GameListSessionSCR?.Clear();

            MenuControllerScript.ApplyLoadedGameForPlayMode(GameModeType.Hexplayer, g);
            disp.PendingEnterShowSolutionMode = MenuControllerScript.ShouldEnterShowSolutionAfterLoad(GameModeType.Hexplayer, g);
            disp.PendingPresetGame = g;
            // The state switch comes last, after PendingPresetGame and the show-solution flag are
            // in place on the dispatcher.
            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);

            return true;
        }

        public static bool TryConsumePendingList(DispatcherScript disp)
        {
            if (disp == null || pendingList == null)
                return false;

            GameList list = pendingList;
            pendingList = null;
            disp.CompetitionSessionSCR?.Clear();
            // A list starts a list session with its games instead of a single game; any
            // competition session is still cleared.
            disp.GameListSessionSCR?.Begin(list);
            return true;
        }

        /// <summary>Returns and clears the pending hosted list id (for async API fetch).</summary>
        public static string? ConsumePendingHostedListId()
        {
            // Only the first caller gets the id; later calls return null until a new id is
            // captured.
            string? id = pendingHostedListId;
            pendingHostedListId = null;
            return id;
        }

        public static string? ConsumePendingShortId()
        {
            string? id = pendingShortId;
            pendingShortId = null;
            return id;
        }

        // --- Test helpers (PlayMode / editor) ---

        public static Game? PeekPendingGameForTests() => pendingGame;

        public static GameList? PeekPendingListForTests() => pendingList;

        /// <summary>
        /// Test setters clear the other slots so only one pending kind exists, as after a URL
        /// capture.
        /// </summary>
        public static void SetPendingListForTests(GameList? list)
        {
            pendingGame = null;
            pendingHostedListId = null;
            pendingShortId = null;
            pendingList = list;
        }

        public static void SetPendingShortIdForTests(string? shortId)
        {
            pendingGame = null;
            pendingList = null;
            pendingHostedListId = null;
            pendingShortId = shortId;
        }

        public static void ClearPendingForTests()
        {
            pendingGame = null;
            pendingList = null;
            pendingHostedListId = null;
            pendingShortId = null;
        }
    }

    /// <summary>Whether a game or list record contains solution and/or saved play state.</summary>
    public static class GameSaveKindSupport
    {
        /// <summary>
        /// A null game and an empty array both count as "no solution"; HasState below follows the
        /// same rule.
        /// </summary>
        public static bool HasSolution(Game? game) => game?.sol != null && game.sol.Length > 0;

        public static bool HasState(Game? game) => game?.st != null && game.st.Length > 0;

        /// <summary>
        /// True when at least one game in the list has a solution; a null list or games collection
        /// gives false.
        /// </summary>
        public static bool HasSolution(GameList? list)
        {
            if (list?.games == null)
                return false;
            for (int i = 0; i < list.games.Count; i++)
            {
                if (HasSolution(list.games[i]))
                    return true;
            }
            return false;
        }

        public static bool HasState(GameList? list)
        {
            if (list?.games == null)
                return false;
            for (int i = 0; i < list.games.Count; i++)
            {
                if (HasState(list.games[i]))
                    return true;
            }
            return false;
        }

        public static bool HasProgress(GameList? list) => HasState(list) || HasSolution(list);

        /// <summary>List format: solution only when every game is solved.</summary>
        public static bool CanSelectSolutionForWholeList(
            GameList? list,
            int selectedIndex,
            bool currentSlotHasSolution)
        {
            // Lists with zero or one game defer to the current slot's flag.
            if (list?.games == null || list.Count == 0)
                return currentSlotHasSolution;
            if (list.Count == 1)
                return currentSlotHasSolution;
            for (int i = 0; i < list.Count; i++)
            {
                // The caller's in-memory flag replaces the stored one for the selected slot, e.g.
                // 3 games where 0 and 2 store solutions and slot 1 was just solved → true; if game
                // 2 lacked one → false.
                bool has = i == selectedIndex ? currentSlotHasSolution : HasSolution(list.games[i]);
                if (!has)
                    return false;
            }
            return true;
        }

        /// <summary>Game+state stored in a list (per-slot in memory; save as list).</summary>
        public static bool CanSelectStateForWholeList(
            GameList? list,
            int selectedIndex,
            bool currentSlotHasSolution,
            bool currentSlotHasState)
        {
            // State is offered only when the whole list can't be saved with solutions, so the two
            // options exclude each other.
            if (CanSelectSolutionForWholeList(list, selectedIndex, currentSlotHasSolution))
                return false;
            // Empty or one-game lists offer state only when the current slot has state and no
            // solution.
            if (list?.games == null || list.Count <= 1)
                return currentSlotHasState && !currentSlotHasSolution;
            // With several games any progress in any slot is enough, e.g. slot 1 with state and
            // all other slots untouched → true.
            if (currentSlotHasSolution || currentSlotHasState)
                return true;
            for (int i = 0; i < list.Count; i++)
            {
                if (i == selectedIndex)
                    continue;
                if (HasSolution(list.games[i]) || HasState(list.games[i]))
                    return true;
            }
            return false;
        }

        public static bool CanSelectStateForSingleGame(bool hasSolution, bool hasState)
            => hasState && !hasSolution;

        /// <summary>Open/state availability for a list record (may include games not in memory).</summary>
        public static bool CanSelectStateForListContext(GameList? list, bool hasStateElsewhere, bool currentGameHasSolution = false)
        {
            // A solved list never offers a state save.
            if (list != null && list.IsSolved)
                return false;
            if (list == null || list.Count <= 1)
            {
                if (currentGameHasSolution)
                    return false;
                return hasStateElsewhere || HasState(list);
            }
            // In multi-game lists a solution anywhere, stored or in memory, also counts as
            // progress worth saving with state.
            return hasStateElsewhere || HasState(list) || HasSolution(list) || currentGameHasSolution;
        }

        /// <summary>
        /// True for any list with at least one game; the default below uses the same rule.
        /// </summary>
        public static bool ShouldOfferCurrentGameOnly(int listCount)
            => listCount > 0;

        public static bool ShouldDefaultCurrentGameOnly(int listCount)
            => ShouldOfferCurrentGameOnly(listCount);

        /// <summary>Inspect pasted/file text: solution and/or state flags only (tests and list Open gating).</summary>
        public static bool TryInspectRaw(string raw, out bool hasSolution, out bool hasState)
        {
            hasSolution = false;
            hasState = false;
            // The flags never both come out true: for lists "solution" means IsSolved and state
            // covers unsolved progress; for single games a solution wins over state.
            if (!GameRecordIo.TryDeserializeRecord(raw, out Game? g, out GameList? list, out string? err))
                return false;
            if (list != null)
            {
                hasSolution = list.IsSolved;
                hasState = !list.IsSolved && HasProgress(list);
                return true;
            }
            if (g == null)
                return false;
            hasSolution = HasSolution(g);
            hasState = HasState(g) && !hasSolution;
            return true;
        }

        public static GameSaveKind InferPreferredKind(Game game)
        {
            // State is checked before solution, so a game holding both is inferred as WithState.
            if (HasState(game))
                return GameSaveKind.WithState;
            if (HasSolution(game))
                return GameSaveKind.WithSolution;
            return GameSaveKind.TaskOnly;
        }

        public static GameSaveKind InferPreferredKind(GameList list)
        {
            if (list != null && list.IsSolved)
                return GameSaveKind.WithSolution;
            // HasProgress also counts solved games, so a list with some but not all games solved
            // is inferred as WithState.
            if (HasProgress(list))
                return GameSaveKind.WithState;
            return GameSaveKind.TaskOnly;
        }
    }
}
