/*
 * Wraps the competition endpoints of the game server as coroutines that run through
 * GServerAPIClient and report back through callbacks. Each public method builds a path plus a
 * query suffix and sends the bearer token only when a session is logged in; anonymous callers are
 * identified by an installation id in the query instead. Each callback gets the raw ApiResult and,
 * where there is one, a parsed object, which is null when the request failed or returned an empty
 * body. Responses are read from MyJsonUtil dictionaries into the nested result classes, and absent
 * or unconvertible fields fall back to defaults. Game tasks from the server are re-serialized into
 * a small JSON object for Game.FromJson.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Assets.Scripts.App;
using Assets.Scripts.Scenes.SelleRix;

namespace Assets.Scripts.Auth
{
    /// <summary>
    /// Турнирный API g-server: активные турниры, полный список тура,
    /// старт по порядковому seq и отправка решения.
    /// </summary>
    public static class CompetitionApi
    {
        /// <summary>
        /// Every request carries the app code. A logged-in caller is identified by the
        /// Authorization header instead, so the query gets nothing more. Otherwise the escaped
        /// installation id is appended, and a null id is sent as an empty value.
        /// </summary>
        private static string QuerySuffix()
        {
            string q = "app=" + Uri.EscapeDataString(ApplicationSettings.AppCode);
            if (AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn)
            {
                return q;
            }
            string installId = AnonymousUserService.EnsureInstallationId();
            return q + "&installation_id=" + Uri.EscapeDataString(installId ?? "");
        }

        /// <summary>
        /// Uses the same login check as QuerySuffix, so the query form and the auth flag passed to
        /// the client agree for a given call.
        /// </summary>
        private static bool UseAuth()
        {
            return AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn;
        }

        /// <summary>
        /// The callback gets a null list when the request failed or the body was empty. This is
        /// different from the empty list returned for a body with no usable items.
        /// </summary>
        public static IEnumerator GetActive(
            Action<ApiResult, List<ActiveCompetition>> onComplete)
        {
            ApiResult result = null;
            // Yielding the nested enumerator runs the request to completion before parsing. The
            // result stays null if the client never invokes the lambda.
            yield return GServerAPIClient.Get(
                "/competitions/active?" + QuerySuffix(),
                r => { result = r; },
                UseAuth());

            List<ActiveCompetition> list = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
            {
                list = ParseActiveList(result.Body);
            }
            onComplete?.Invoke(result, list);
        }

        /// <summary>
        /// Sends "{}" as the body, which is non-empty, so the client still attaches a JSON content
        /// type. The parsed StartResult carries the first task to play.
        /// </summary>
        public static IEnumerator Start(
            int competitionId,
            Action<ApiResult, StartResult> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/competitions/" + competitionId + "/start?" + QuerySuffix(),
                "{}",
                r => { result = r; },
                UseAuth());

            StartResult parsed = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
            {
                parsed = ParseStart(result.Body);
            }
            onComplete?.Invoke(result, parsed);
        }

        /// <summary>
        /// Returns only the raw result; no body is parsed.
        /// </summary>
        public static IEnumerator Cancel(
            int competitionId,
            Action<ApiResult> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/competitions/" + competitionId + "/cancel?" + QuerySuffix(),
                "{}",
                r => { result = r; },
                UseAuth());
            onComplete?.Invoke(result);
        }

        /// <summary>
        /// Addresses the tournament by its id, not the competition id used by the other calls.
        /// </summary>
        public static IEnumerator UnsubscribeTournament(
            int tournamentId,
            Action<ApiResult> onComplete)
        {
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/tournaments/" + tournamentId + "/unsubscribe?" + QuerySuffix(),
                "{}",
                r => { result = r; },
                UseAuth());
            onComplete?.Invoke(result);
        }

        /// <param name="seq">Порядковый номер задачи в туре.</param>
        public static IEnumerator Solve(
            int competitionId,
            int seq,
            Game game,
            Action<ApiResult, SolveResult> onComplete)
        {
            // The body is built before the request is sent. The path uses seq, the task's position
            // within the tour, not the game_id string.
            string body = BuildSolveBody(game);
            ApiResult result = null;
            yield return GServerAPIClient.PostJson(
                "/competitions/" + competitionId + "/games/" + seq + "/solve?" + QuerySuffix(),
                body,
                r => { result = r; },
                UseAuth());

            SolveResult parsed = null;
            if (result != null && result.Success && !string.IsNullOrEmpty(result.Body))
            {
                parsed = ParseSolve(result.Body);
            }
            onComplete?.Invoke(result, parsed);
        }

        /// <summary>
        /// Returns "{}" when the game or its sol is null or empty. Example: sol {{1,2,5},{0,3,7}}
        /// becomes {"solution":{"sol":[[1, 2, 5], [0, 3, 7]]}}.
        /// </summary>
        private static string BuildSolveBody(Game game)
        {
            if (game?.sol == null || game.sol.Length == 0)
            {
                return "{}";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"solution\":{\"sol\":");
            AppendXyValueArr(sb, game.sol);
            sb.Append("}}");
            return sb.ToString();
        }

        /// <summary>
        /// Writes each entry as exactly three integers. A null entry or one shorter than three
        /// becomes [0, 0, 0], so the entry count is preserved; elements after the third are
        /// dropped.
        /// </summary>
        private static void AppendXyValueArr(StringBuilder sb, int[][] arr)
        {
            sb.Append('[');
            if (arr != null)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    int[] p = arr[i];
                    if (p == null || p.Length < 3)
                    {
                        p = new int[3];
                    }
                    sb.Append('[').Append(p[0]).Append(", ").Append(p[1]).Append(", ").Append(p[2]).Append(']');
                }
            }
            sb.Append(']');
        }

        /// <summary>
        /// Always returns a non-null list. It is empty when the JSON does not parse, has no "items"
        /// key, or "items" is not an array; items that are not objects are skipped.
        /// </summary>
        public static List<ActiveCompetition> ParseActiveList(string json)
        {
            List<ActiveCompetition> list = new List<ActiveCompetition>();
            Dictionary<string, object> root = MyJsonUtil.FromJson(json);
            if (root == null || !root.TryGetValue("items", out object itemsObj))
            {
                return list;
            }

            List<object> itemsList = itemsObj as List<object>;
            if (itemsList == null)
            {
                return list;
            }

            foreach (object item in itemsList)
            {
                Dictionary<string, object> d = item as Dictionary<string, object>;
                if (d == null)
                {
                    continue;
                }

                // A missing or unconvertible games_total defaults to 3 and is kept, but an
                // explicit 0 or a negative value drops the entry. Every returned entry therefore
                // has HasPlayableTasks true.
                int gamesTotal = ReadInt(d, "games_total", 3);
                if (gamesTotal <= 0)
                {
                    continue;
                }
                list.Add(new ActiveCompetition
                {
                    id = ReadInt(d, "id", 0),
                    tournament_id = ReadInt(d, "tournament_id", 0),
                    tournament_code = ReadString(d, "tournament_code"),
                    tournament_name = ReadString(d, "tournament_name"),
                    period_kind = ReadString(d, "period_kind"),
                    period_key = ReadString(d, "period_key"),
                    complexity_level = ReadInt(d, "complexity_level", 0),
                    prize_collectible_code = ReadString(d, "prize_collectible_code"),
                    prize_collectible_name = ReadString(d, "prize_collectible_name"),
                    next_seq = ReadInt(d, "next_seq", 1),
                    games_total = gamesTotal,
                    starts_at = ReadDateTime(d, "starts_at"),
                    ends_at = ReadDateTime(d, "ends_at"),
                    started_at = ReadDateTime(d, "started_at")
                });
            }

            return list;
        }

        /// <summary>
        /// Returns null only when the JSON does not parse. games_total defaults to 3, next_seq to
        /// 1, and game is null when "game" is absent or not an object.
        /// </summary>
        public static StartResult ParseStart(string json)
        {
            Dictionary<string, object> root = MyJsonUtil.FromJson(json);
            if (root == null)
            {
                return null;
            }

            return new StartResult
            {
                competition_id = ReadInt(root, "competition_id", 0),
                tournament_id = ReadInt(root, "tournament_id", 0),
                tournament_name = ReadString(root, "tournament_name"),
                period_key = ReadString(root, "period_key"),
                games_total = ReadInt(root, "games_total", 3),
                next_seq = ReadInt(root, "next_seq", 1),
                game = ParseGameBlock(root, "game")
            };
        }

        /// <summary>
        /// Unlike ParseStart, a missing next_seq defaults to 0 here. next_game stays null unless
        /// the response holds a next_game object.
        /// </summary>
        public static SolveResult ParseSolve(string json)
        {
            Dictionary<string, object> root = MyJsonUtil.FromJson(json);
            if (root == null)
            {
                return null;
            }

            SolveResult result = new SolveResult
            {
                competition_id = ReadInt(root, "competition_id", 0),
                solved_seq = ReadInt(root, "solved_seq", 0),
                next_seq = ReadInt(root, "next_seq", 0),
                completed = ReadBool(root, "completed"),
                awarded_collectible_code = ReadString(root, "awarded_collectible_code"),
                awarded_quantity = ReadInt(root, "awarded_quantity", 0),
                tournament_name = ReadString(root, "tournament_name"),
                period_key = ReadString(root, "period_key"),
                games_total = ReadInt(root, "games_total", 3)
            };

            if (root.TryGetValue("next_game", out object nextObj) && nextObj is Dictionary<string, object>)
            {
                result.next_game = ParseGameBlock(root, "next_game");
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is absent or not an object. seq falls back to 0, game_id to
        /// "", and task stays null without a "task" object.
        /// </summary>
        private static CompetitionGameTask ParseGameBlock(Dictionary<string, object> root, string key)
        {
            if (!root.TryGetValue(key, out object gameObj) ||
                !(gameObj is Dictionary<string, object> gameDict))
            {
                return null;
            }

            CompetitionGameTask task = new CompetitionGameTask
            {
                seq = ReadInt(gameDict, "seq", 0),
                game_id = ReadString(gameDict, "game_id")
            };

            if (gameDict.TryGetValue("task", out object taskObj) &&
                taskObj is Dictionary<string, object> taskDict)
            {
                task.task = ParseTaskGame(taskDict);
            }

            return task;
        }

        /// <summary>
        /// Only the "t" and "s" arrays are copied into the new JSON, so any other keys under the
        /// task are dropped before Game.FromJson. A missing array is written as [].
        /// </summary>
        private static Game ParseTaskGame(Dictionary<string, object> taskDict)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('{');

            sb.Append("\"t\":");
            AppendJsonArray(sb, taskDict, "t");
            sb.Append(",\"s\":");
            AppendJsonArray(sb, taskDict, "s");

            sb.Append('}');
            return Game.FromJson(sb.ToString());
        }

        /// <summary>
        /// Keeps the first three values of each row through Convert.ToInt32 and drops any extras. A
        /// value Convert.ToInt32 cannot convert throws out of ParseStart or ParseSolve, since
        /// nothing here catches it.
        /// </summary>
        private static void AppendJsonArray(StringBuilder sb, Dictionary<string, object> dict, string key)
        {
            if (!dict.TryGetValue(key, out object value) || !(value is List<object> arr))
            {
                sb.Append("[]");
                return;
            }

            sb.Append('[');
            for (int i = 0; i < arr.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                if (arr[i] is List<object> row && row.Count >= 3)
                {
                    sb.Append('[').Append(Convert.ToInt32(row[0])).Append(',')
                      .Append(Convert.ToInt32(row[1])).Append(',')
                      .Append(Convert.ToInt32(row[2])).Append(']');
                }
            }
            sb.Append(']');
        }

        /// <summary>
        /// Returns the fallback for a missing, null, unconvertible or out-of-range value. Example:
        /// "7" gives 7, 3.7 gives 4, "x" gives the fallback. Convert.ToInt32 rounds halves to even,
        /// so 2.5 gives 2.
        /// </summary>
        private static int ReadInt(Dictionary<string, object> dict, string key, int fallback = 0)
        {
            if (dict == null || !dict.TryGetValue(key, out object value) || value == null)
            {
                return fallback;
            }

            try
            {
                return Convert.ToInt32(value);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Accepts a JSON boolean, or any value whose text is "true" in any letter case. Everything
        /// else, including a missing key, is false.
        /// </summary>
        private static bool ReadBool(Dictionary<string, object> dict, string key)
        {
            if (dict == null || !dict.TryGetValue(key, out object value) || value == null)
            {
                return false;
            }
            if (value is bool b)
            {
                return b;
            }
            return string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Never returns null; a missing or null value becomes "", so the string fields of the
        /// result classes are non-null.
        /// </summary>
        private static string ReadString(Dictionary<string, object> dict, string key)
        {
            if (dict == null || !dict.TryGetValue(key, out object value) || value == null)
            {
                return "";
            }
            return value.ToString();
        }

        /// <summary>
        /// Returns null for a missing, blank or unparseable value. RoundtripKind makes a trailing
        /// "Z" yield a UTC value, while text without a zone yields Unspecified kind.
        /// </summary>
        private static DateTime? ReadDateTime(Dictionary<string, object> dict, string key)
        {
            if (dict == null || !dict.TryGetValue(key, out object value) || value == null)
            {
                return null;
            }
            if (value is DateTime dt)
            {
                return dt;
            }
            string s = value.ToString();
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            if (DateTime.TryParse(
                s,
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out DateTime parsed))
            {
                return parsed;
            }
            return null;
        }

        /// <summary>
        /// One entry of the active list, filled only by ParseActiveList.
        /// </summary>
        public sealed class ActiveCompetition
        {
            /// <summary>
            /// True for every entry ParseActiveList returns, because that parser skips entries
            /// whose games_total is not positive.
            /// </summary>
            public bool HasPlayableTasks => games_total > 0;

            public int id;
            public int tournament_id;
            public string tournament_code;
            public string tournament_name;
            public string period_kind;
            public string period_key;
            public int complexity_level;
            public string prize_collectible_code;
            public string prize_collectible_name;
            public int next_seq;
            public int games_total;
            public DateTime? starts_at;
            public DateTime? ends_at;
            public DateTime? started_at;
        }

        /// <summary>
        /// task is null when the server sent no "task" object for this block.
        /// </summary>
        public sealed class CompetitionGameTask
        {
            public int seq;
            public string game_id;
            public Game task;
        }

        /// <summary>
        /// Filled by ParseStart; game is the task to play first and may be null.
        /// </summary>
        public sealed class StartResult
        {
            public int competition_id;
            public int tournament_id;
            public string tournament_name;
            public string period_key;
            public int games_total;
            public int next_seq;
            public CompetitionGameTask game;
        }

        /// <summary>
        /// Filled by ParseSolve; string fields are "" rather than null when absent.
        /// </summary>
        public sealed class SolveResult
        {
            public int competition_id;
            public int solved_seq;
            public int next_seq;
            public bool completed;
            public CompetitionGameTask next_game;
            public string awarded_collectible_code;
            public int awarded_quantity;
            public string tournament_name;
            public string period_key;
            public int games_total;
        }
    }
}
