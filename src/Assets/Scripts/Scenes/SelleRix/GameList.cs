/*
 * Holds an ordered list of games and works out list progress from which games have a solution
 * according to GameSaveKindSupport.HasSolution. The first game without one is the current game,
 * and the list counts as solved once every game has one. Games are written out in three JSON
 * forms: a bare array, an object with schema and version, and a compact object without them.
 * TryParse accepts either a bare array or a list object, turns each element into a Game with
 * Game.FromDict, and then validates the count and the required fields of each game. Static helpers
 * decide whether finishing a game should play the victory fanfare.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Ordered batch of games with JSON serialization and parsing.</summary>
    public sealed class GameList
    {
        /// <summary>
        /// Version is the default for v. MaxGames is the upper bound that ValidateParsed enforces,
        /// so parsing 31 games fails with the gamelist.too_many message.
        /// </summary>
        public const int Version = 1;
        public const int MaxGames = 30;

        /// <summary>
        /// ToJson falls back to this literal when schema is empty. ParseObject overwrites schema
        /// with whatever string arrived, even one that IsGameListSchema would not accept.
        /// </summary>
        public string schema = "arcoring.gamelist";
        public int v = Version;

        /// <summary>Optional message for the player (<c>msg</c>), distinct from per-game <c>m</c>.</summary>
        public string msg;

        /// <summary>Games in play order.</summary>
        public List<Game> games = new List<Game>();

        /// <summary>
        /// A null games list counts as 0, so callers can compare against Count without checking for
        /// null first.
        /// </summary>
        public int Count => games?.Count ?? 0;

        /// <summary>Index of the first game without a solution; <see cref="Count"/> when all are solved.</summary>
        public int CurrentIndex
        {
            get
            {
                if (games == null)
                {
                    return 0;
                }

                // Scans from the front and stops at the first game without a solution. For
                // [solved, unsolved, solved] the result is 1.
                for (int i = 0; i < games.Count; i++)
                {
                    if (!GameSaveKindSupport.HasSolution(games[i]))
                    {
                        return i;
                    }
                }

                // When every game is solved the result is Count, which is one past the last index,
                // so GetCurrentGame returns null in that case.
                return games.Count;
            }
        }

        /// <summary>True when the list has games and every one of them has a solution.</summary>
        public bool IsSolved
        {
            get
            {
                // An empty or null list is never solved, even though it has no unsolved game.
                if (games == null || games.Count == 0)
                {
                    return false;
                }

                for (int i = 0; i < games.Count; i++)
                {
                    if (!GameSaveKindSupport.HasSolution(games[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>True when the only unsolved game left is the last one.</summary>
        public bool IsOnLastUnsolved
        {
            get
            {
                int current = CurrentIndex;
                // With three games where only the first two are solved, CurrentIndex is 2, which
                // equals Count - 1, and the result is true. An empty list gives CurrentIndex 0
                // against Count - 1 = -1, so the result is false.
                return current >= 0 && current == Count - 1 && !IsSolved;
            }
        }

        /// <summary>First unsolved game, or null.</summary>
        public Game GetCurrentGame()
        {
            int current = CurrentIndex;
            // CurrentIndex equals Count once all games are solved, and the range check turns that
            // into null.
            if (games == null || current < 0 || current >= games.Count)
            {
                return null;
            }

            return games[current];
        }

        /// <summary>Game at <paramref name="index"/>, or null if out of range.</summary>
        public Game GetGameAt(int index)
        {
            if (games == null || index < 0 || index >= games.Count)
            {
                return null;
            }

            return games[index];
        }

        /// <summary>Store a solution for the game at <paramref name="index"/> and drop its state.</summary>
        public void MarkSolved(int index, int[][] sol)
        {
            Game g = GetGameAt(index);
            if (g == null)
            {
                return;
            }

            // CloneTriples stores copies, so later edits to the caller's arrays do not reach the
            // game. Solution and state exclude each other here: setting one clears the other.
            g.sol = CloneTriples(sol);
            g.st = null;
        }

        /// <summary>Store a state for the game at <paramref name="index"/> and drop its solution.</summary>
        public void MarkState(int index, int[][] st)
        {
            Game g = GetGameAt(index);
            if (g == null)
            {
                return;
            }

            g.st = CloneTriples(st);
            g.sol = null;
        }

        /// <summary>Remove solutions and states from all games.</summary>
        public void StripAllSolutionsAndState()
        {
            if (games == null)
            {
                return;
            }

            for (int i = 0; i < games.Count; i++)
            {
                // The null-conditional calls skip null entries instead of throwing.
                games[i]?.StripSolution();
                games[i]?.StripState();
            }
        }

        /// <summary>Apply the load kind to every game.</summary>
        public void ApplyLoadSaveKind(GameSaveKind kind)
        {
            if (games == null)
            {
                return;
            }

            // For WithState, a game that has a solution but no state first gets
            // PrepareForListPlayRestore. This whole pass finishes before the per-game
            // ApplyLoadSaveKind loop below.
            if (kind == GameSaveKind.WithState)
            {
                for (int i = 0; i < games.Count; i++)
                {
                    Game g = games[i];
                    if (g != null && !GameSaveKindSupport.HasState(g) && GameSaveKindSupport.HasSolution(g))
                    {
                        g.PrepareForListPlayRestore();
                    }
                }
            }

            for (int i = 0; i < games.Count; i++)
            {
                games[i]?.ApplyLoadSaveKind(kind);
            }
        }

        /// <summary>Deep copy for undo snapshots (nested <see cref="Game"/> cells, not just the outer list).</summary>
        public GameList Clone()
        {
            GameList c = new GameList
            {
                msg = msg,
                schema = schema,
                v = v,
                games = new List<Game>()
            };
            if (games != null)
            {
                for (int i = 0; i < games.Count; i++)
                {
                    // Null entries become new Game() instances, so the clone has the same count
                    // and no null slots.
                    c.games.Add(games[i] == null ? new Game() : new Game(games[i]));
                }
            }

            return c;
        }

        /// <summary>Append a copy of <paramref name="game"/>.</summary>
        public void Append(Game game)
        {
            if (game == null)
            {
                // Append throws on null, unlike ReplaceAt, which silently ignores a null game.
                throw new System.ArgumentNullException(nameof(game));
            }

            // games is a public field and may have been set to null from outside, so it is
            // recreated here before adding.
            if (games == null)
            {
                games = new List<Game>();
            }

            games.Add(new Game(game));
        }

        /// <summary>Remove game at <paramref name="index"/>. Returns false if out of range.</summary>
        public bool RemoveAt(int index)
        {
            if (games == null || index < 0 || index >= games.Count)
            {
                return false;
            }

            games.RemoveAt(index);
            return true;
        }

        /// <summary>Move game from <paramref name="fromIndex"/> to <paramref name="toIndex"/> in the list.</summary>
        public bool Move(int fromIndex, int toIndex)
        {
            if (games == null || fromIndex < 0 || fromIndex >= games.Count)
            {
                return false;
            }

            if (toIndex < 0 || toIndex >= games.Count)
            {
                return false;
            }

            // An equal source and target index counts as success and changes nothing.
            if (fromIndex == toIndex)
            {
                return true;
            }

            Game item = games[fromIndex];
            games.RemoveAt(fromIndex);
            // toIndex is the position in the final list. For [A,B,C,D] with Move(0,2), removing A
            // gives [B,C,D], and inserting at 2 gives [B,C,A,D].
            games.Insert(toIndex, item);
            return true;
        }

        /// <summary>Replace game at <paramref name="index"/> (deep copy).</summary>
        public void ReplaceAt(int index, Game game)
        {
            if (games == null || index < 0 || index >= games.Count || game == null)
            {
                return;
            }

            games[index] = new Game(game);
        }

        /// <summary>
        /// Writes only the games, with no schema, version or msg. Each game's own ToJson text is
        /// concatenated directly, and null entries are written as {}.
        /// </summary>
        public string ToBareArrayJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            if (games != null)
            {
                for (int i = 0; i < games.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }

                    sb.Append(games[i] != null ? games[i].ToJson() : "{}");
                }
            }

            sb.Append(']');
            return sb.ToString();
        }

        /// <summary>Object form with schema + games array.</summary>
        public string ToJson()
        {
            Dictionary<string, object> outer = new Dictionary<string, object>
            {
                ["schema"] = string.IsNullOrEmpty(schema) ? "arcoring.gamelist" : schema,
                ["v"] = v
            };
            if (!string.IsNullOrWhiteSpace(msg))
            {
                outer["msg"] = GameMessage.Clamp(msg);
            }

            // Each game's JSON text is parsed back into a dictionary, so the outer serializer
            // receives nested objects rather than strings.
            outer["games"] = ParseGamesAsObjectList();
            return MyJsonUtil.ToJson(outer);
        }

        /// <summary>Compact share payload for URL embedding.</summary>
        public string ToCompactUrlJson()
        {
            // Omits schema and v. LooksLikeListObject still accepts this form through its games
            // array, as long as there is no "game" key.
            Dictionary<string, object> outer = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(msg))
            {
                outer["msg"] = GameMessage.Clamp(msg);
            }

            outer["games"] = ParseGamesAsObjectList();
            return MyJsonUtil.ToJson(outer);
        }

        private List<object> ParseGamesAsObjectList()
        {
            List<object> list = new List<object>();
            if (games == null)
            {
                return list;
            }

            for (int i = 0; i < games.Count; i++)
            {
                Game g = games[i];
                if (g == null)
                {
                    // A null game or a game whose JSON fails to parse becomes an empty object, so
                    // array positions still match list indices.
                    list.Add(new Dictionary<string, object>());
                    continue;
                }

                Dictionary<string, object> dict = MyJsonUtil.FromJson(g.ToJson());
                list.Add(dict ?? new Dictionary<string, object>());
            }

            return list;
        }

        public static bool IsGameListSchema(string schemaValue)
        {
            if (string.IsNullOrEmpty(schemaValue))
            {
                return false;
            }

            // The comparison is ordinal and therefore case-sensitive.
            return string.Equals(schemaValue, "arcohex.gamelist", System.StringComparison.Ordinal)
                   || string.Equals(schemaValue, "arcotet.gamelist", System.StringComparison.Ordinal)
                   || string.Equals(schemaValue, "arcoring.gamelist", System.StringComparison.Ordinal)
                   || string.Equals(schemaValue, "arcoring.gamelist", System.StringComparison.Ordinal);
        }

        public static bool LooksLikeListJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            string t = json.TrimStart();
            if (t.StartsWith("[", System.StringComparison.Ordinal))
            {
                // Any text starting with '[' counts as a list without being parsed. Text starting
                // with '{' is parsed and then checked as an object.
                return true;
            }

            if (!t.StartsWith("{", System.StringComparison.Ordinal))
            {
                return false;
            }

            return LooksLikeListObject(MyJsonUtil.FromJson(t));
        }

        /// <summary>True for multi-game lists (arcoring.gamelist / arcohex.gamelist with a games array).</summary>
        public static bool LooksLikeListObject(Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return false;
            }

            // An object is a list either through a recognized schema or through a games array with
            // no "game" key. For example {"games":[…]} is accepted, while {"games":[…],"game":{…}}
            // is rejected.
            if (dict.TryGetValue("schema", out object schemaObj) && IsGameListSchema(schemaObj != null ? schemaObj.ToString() : null))
            {
                return true;
            }

            if (!dict.TryGetValue("games", out object gamesObj) || !(gamesObj is List<object>))
            {
                return false;
            }

            return !dict.ContainsKey("game");
        }

        public static bool TryParse(string raw, out GameList list, out string error)
        {
            list = null;
            error = null;
            if (string.IsNullOrWhiteSpace(raw))
            {
                // Null, empty or whitespace-only input fails here before any parsing, with the
                // clipboard.empty message.
                error = HexLocalization.Get("clipboard.empty");
                return false;
            }

            string trimmed = raw.Trim();
            try
            {
                if (trimmed.StartsWith("[", System.StringComparison.Ordinal))
                {
                    list = ParseBareArray(trimmed);
                    // When validation fails, list still holds the parsed result even though the
                    // method returns false.
                    return ValidateParsed(list, out error);
                }

                Dictionary<string, object> dict = MyJsonUtil.FromJson(trimmed);
                if (dict == null)
                {
                    error = HexLocalization.Get("clipboard.invalid_json");
                    return false;
                }

                if (!LooksLikeListObject(dict))
                {
                    error = HexLocalization.Get("clipboard.no_arcohex");
                    return false;
                }

                list = ParseObject(dict);
                return ValidateParsed(list, out error);
            }
            catch (System.Exception ex)
            {
                // Any exception from parsing ends up here, including the InvalidOperationException
                // thrown by ParseBareArray and ParseObject. The exception is logged as a warning
                // and reported with the generic clipboard.not_valid message.
                error = HexLocalization.Get("clipboard.not_valid");
                Debug.LogWarning("GameList.TryParse: " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        public static GameList Parse(string raw)
        {
            if (!TryParse(raw, out GameList list, out string err))
            {
                // Uses the localized error text from TryParse as the exception message.
                throw new System.InvalidOperationException(err ?? "Invalid game list");
            }

            return list;
        }

        private static bool ValidateParsed(GameList list, out string error)
        {
            error = null;
            // The count checks run before the per-game checks, so an oversized list reports
            // too_many even if some of its games are also incomplete.
            if (list == null || list.Count == 0)
            {
                error = HexLocalization.Get("gamelist.empty");
                return false;
            }

            if (list.Count > MaxGames)
            {
                error = HexLocalization.Get("gamelist.too_many");
                return false;
            }

            for (int i = 0; i < list.Count; i++)
            {
                Game g = list.games[i];
                // Each game needs a non-empty t and a non-null s, while an empty s passes.
                // Checking stops at the first failing game.
                if (g == null || g.t == null || g.t.Length == 0)
                {
                    error = HexLocalization.Get("clipboard.missing_target");
                    return false;
                }

                if (g.s == null)
                {
                    error = HexLocalization.Get("clipboard.missing_sources");
                    return false;
                }
            }

            return true;
        }

        private static GameList ParseBareArray(string json)
        {
            List<object> arr = MyJsonUtil.Json2Lst(json);
            if (arr == null)
            {
                // This exception and the one below are caught in TryParse and turned into the
                // clipboard.not_valid message.
                throw new System.InvalidOperationException("Expected JSON array");
            }

            GameList list = new GameList();
            for (int i = 0; i < arr.Count; i++)
            {
                // One element that is not an object aborts the whole parse.
                if (!(arr[i] is Dictionary<string, object> child))
                {
                    throw new System.InvalidOperationException("Game list element must be an object");
                }

                list.games.Add(Game.FromDict(child));
            }

            return list;
        }

        private static GameList ParseObject(Dictionary<string, object> dict)
        {
            GameList list = new GameList();
            if (dict.TryGetValue("schema", out object sch) && sch != null)
            {
                list.schema = sch.ToString();
            }

            // v is read through its string form. "2" gives 2, while 1.5 fails int.TryParse, so the
            // default Version stays.
            if (dict.TryGetValue("v", out object vObj) && vObj != null &&
                int.TryParse(vObj.ToString(), out int ver))
            {
                list.v = ver;
            }

            // A msg key with a null value still calls Clamp, with null.
            if (dict.TryGetValue("msg", out object msgObj))
            {
                list.msg = GameMessage.Clamp(msgObj != null ? msgObj.ToString() : null);
            }

            object gamesObj;
            // LooksLikeListObject can accept an object on its schema alone, so a schema-only
            // object without games reaches this throw.
            if (!dict.TryGetValue("games", out gamesObj) || !(gamesObj is List<object> gameList))
            {
                throw new System.InvalidOperationException("Game list has no games array");
            }

            for (int i = 0; i < gameList.Count; i++)
            {
                if (!(gameList[i] is Dictionary<string, object> child))
                {
                    throw new System.InvalidOperationException("Game list element must be an object");
                }

                list.games.Add(Game.FromDict(child));
            }

            return list;
        }

        private static int[][] CloneTriples(int[][] src)
        {
            if (src == null)
            {
                return null;
            }

            // Copies the outer array and each inner row, keeping null rows as null. For example
            // {{1,2,3},null} becomes new arrays {{1,2,3},null}.
            int[][] o = new int[src.Length][];
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == null)
                {
                    o[i] = null;
                    continue;
                }

                o[i] = new int[src[i].Length];
                System.Array.Copy(src[i], o[i], src[i].Length);
            }

            return o;
        }

        // ------------------------------------------------------------------
        // Fanfare helpers (fanfare only fires when ALL games are done)
        // ------------------------------------------------------------------

        /// <summary>
        /// Returns true when the game that just finished should play the
        /// victory fanfare: only when no game list is active or the list is empty.
        /// </summary>
        /// <param name="gameListActive">Whether a game list is being played.</param>
        /// <param name="currentIndex">0-based index of the game that was just solved.</param>
        /// <param name="gamesTotal">Total number of games in the active list.</param>
        /// <returns>True if this game should get the fanfare.</returns>
        public static bool ShouldPlayVictoryFanfare(bool gameListActive, int currentIndex, int gamesTotal)
        {
            // Only the active flag and the total decide the result. An active list of 5 games
            // returns false whatever currentIndex is.
            if (!gameListActive)
            {
                return true;
            }

            if (gamesTotal <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays the fanfare when no list is active, when the list is empty, or when every game
        /// other than the one being solved already has a solution. The solving game itself is
        /// skipped, so its own solution does not need to be stored yet.
        /// </summary>
        public static bool ShouldPlayVictoryFanfare(bool gameListActive, GameList list, int solvingIndex)
        {
            if (!gameListActive)
            {
                return true;
            }

            if (list == null || list.Count <= 0)
            {
                return true;
            }

            if (solvingIndex < 0 || solvingIndex >= list.Count)
            {
                // An out-of-range solving index means no fanfare.
                return false;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (i == solvingIndex)
                {
                    continue;
                }

                // With 3 games where 0 and 2 are solved and solvingIndex is 1, the result is true.
                // If game 2 is still unsolved, the result is false.
                if (!GameSaveKindSupport.HasSolution(list.GetGameAt(i)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
