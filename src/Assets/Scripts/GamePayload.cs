/*
 * Wraps a Game in a versioned JSON envelope and reads games back from several JSON layouts.
 * FromGame builds a payload from a live game: it keeps the task in a new Game and carries the
 * solution or state in the payload's own fields. ToJson flattens those fields into one root beside
 * schema and v, and ToCompactUrlJson writes a shorter form without metadata. Parsing checks a raw
 * object for a known schema first, then for the compact URL shape, and otherwise hands it to
 * Game.FromJson. FromDict fills a payload from any accepted layout and derives a SHA-256 game id
 * when the input has none.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Typed container for .arcoring.json files with embedded metadata.
    /// Serialization uses <see cref="MyJsonUtil"/>.
    /// </summary>
    public sealed class GamePayload
    {
        /// <summary>
        /// ToJson substitutes this when schema is blank, and FromDict uses it when the key is
        /// absent.
        /// </summary>
        public const string SCHEMA = "arcoring.game";
        public const int VERSION = 1;

        public string schema = SCHEMA;
        public int v = VERSION;

        public string appId;
        public string appName;
        public string appBuild;
        public string createdUtc;

        public string kind;
        public Game game;
        /// <summary>
        /// Solution and state cells kept beside game rather than in it. BuildEmitGame and
        /// ParseGameFromLegacyOrPayload copy them onto the game only when they are non-null.
        /// </summary>
        public int[][] sol;
        public int[][] st;
        /// <summary>
        /// Set by FromDict, either from the input or from ComputeGameId when the input value is
        /// blank.
        /// </summary>
        public string gameId;

        /// <summary>Сообщение к игре, показываемое пользователю.</summary>
        public string msg;

        /// <summary>
        /// Builds a payload for one save kind. The new Game keeps the task only, with sol and st
        /// cleared, and saveKind decides which progress array goes into the payload. The message
        /// falls back to the game's own msg before it is clamped.
        /// </summary>
        public static GamePayload FromGame(
            Game g,
            GameSaveKind saveKind,
            int[][] stateCells = null,
            string msg = null,
            string appId = null)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            // Null sources become an empty array, and missing r and n get the defaults "10" and
            // "Z". tm stores the resolved targeting mode, not the raw field.
            Game gc = new Game
            {
                t = g.CopyTargets(),
                s = g.s ?? Array.Empty<int[]>(),
                sol = null,
                st = null,
                r = g.r ?? "10",
                n = g.n ?? "Z",
                tm = CreatorTargeting.Resolve(g),
            };
            // Every kind except WithSolution calls OmitPositionOnlyTargetValues on gc, the new
            // Game, not on g.
            if (saveKind != GameSaveKind.WithSolution)
            {
                gc.OmitPositionOnlyTargetValues();
            }

            int[][] emittedSol = null;
            int[][] emittedSt = null;
            // WithSolution passes g.sol through as is, even when it is null. WithState passes the
            // given cells, or an empty array when none are given. InferSaveKind reads an empty st
            // as TaskOnly, because it needs a non-empty array.
            switch (saveKind)
            {
                case GameSaveKind.WithSolution:
                    emittedSol = g.sol;
                    break;
                case GameSaveKind.WithState:
                    emittedSt = stateCells ?? Array.Empty<int[]>();
                    break;
                default:
                    break;
            }

            return new GamePayload
            {
                schema = SCHEMA,
                game = gc,
                sol = emittedSol,
                st = emittedSt,
                msg = GameMessage.Clamp(msg ?? g.msg),
            };
        }

        /// <summary>
        /// true maps to WithSolution and false to TaskOnly. No state cells are passed.
        /// </summary>
        public static GamePayload FromGame(Game g, bool includeSolution, string appId = null)
        {
            return FromGame(
                g,
                includeSolution ? GameSaveKind.WithSolution : GameSaveKind.TaskOnly,
                appId: appId);
        }

        /// <summary>
        /// State outranks solution, and empty arrays count as absent. For example, non-empty st and
        /// sol give WithState, while st = [] with non-empty sol gives WithSolution.
        /// </summary>
        public static GameSaveKind InferSaveKind(GamePayload p)
        {
            if (p == null)
            {
                throw new ArgumentNullException("p");
            }

            if (p.st != null && p.st.Length > 0)
            {
                return GameSaveKind.WithState;
            }

            if (p.sol != null && p.sol.Length > 0)
            {
                return GameSaveKind.WithSolution;
            }

            return GameSaveKind.TaskOnly;
        }

        /// <summary>
        /// Serialises the merged game, parses that text back into a dictionary and copies every key
        /// onto a root that already holds schema and v. The result is one flat object such as
        /// {schema, v, t, s, sol, msg}. A game key with the same name as schema or v would
        /// overwrite it.
        /// </summary>
        public string ToJson()
        {
            // A null parse result becomes an empty dictionary, which leaves only schema and v in
            // the output.
            Dictionary<string, object> gameDict = MyJsonUtil.FromJson(BuildEmitGame().ToJson())
                ?? new Dictionary<string, object>();
            Dictionary<string, object> root = new Dictionary<string, object>
            {
                { "schema", string.IsNullOrWhiteSpace(schema) ? SCHEMA : schema },
                { "v", v },
            };
            foreach (KeyValuePair<string, object> kv in gameDict)
            {
                root[kv.Key] = kv.Value;
            }

            return MyJsonUtil.ToJson(root);
        }

        /// <summary>
        /// Works on new Game(game) rather than on game itself. sol, st and a clamped msg are
        /// overlaid only when they are set; otherwise the game's own values remain.
        /// </summary>
        private Game BuildEmitGame()
        {
            Game outGame = game != null ? new Game(game) : new Game();
            if (sol != null)
            {
                outGame.sol = sol;
            }

            if (st != null)
            {
                outGame.st = st;
            }

            if (!string.IsNullOrEmpty(msg))
            {
                outGame.msg = GameMessage.Clamp(msg);
            }

            return outGame;
        }

        /// <summary>
        /// Compact URL form: msg, game (t, s and non-default r, n, tm), sol and st; schema, version
        /// and metadata are omitted. Value fields are written in the game's representation when it is not decimal.
        /// </summary>
        public string ToCompactUrlJson()
        {
            // Each top-level key is added only when it has content, so a payload with nothing set
            // serialises as {}.
            Dictionary<string, object> root = new Dictionary<string, object>();

            if (!string.IsNullOrWhiteSpace(msg))
            {
                root["msg"] = msg;
            }

            if (game != null)
            {
                // Targets may have rows without a value column. r, n and tm are written only when
                // they differ from decimal, the default allowed numbers and DynamicColor.
                Dictionary<string, object> gameObj = new Dictionary<string, object>
                {
                    { "t", JaggedToObj(game.t, game, allowMissingValue: true) },
                    { "s", JaggedToObj(game.s, game) },
                };
                if (!game.IsDecimalRepresentation)
                {
                    gameObj["r"] = game.RepresentationCode;
                }

                if (!game.IsDefaultAllowedNumbers)
                {
                    gameObj["n"] = game.AllowedNumbersCode;
                }

                TargetingMode targeting = CreatorTargeting.Resolve(game);
                if (targeting != TargetingMode.DynamicColor)
                {
                    gameObj["tm"] = (int)targeting;
                }

                root["game"] = gameObj;
            }

            if (sol != null)
            {
                root["sol"] = JaggedToObj(sol, game);
            }

            if (st != null)
            {
                root["st"] = JaggedToObj(st, game);
            }

            return MyJsonUtil.ToJson(root);
        }

        /// <summary>
        /// Converts rows into nested lists for MyJsonUtil, where column 2 holds the value. With
        /// allowMissingValue set, a one-element row is treated as a value alone. In a non-decimal
        /// game, value columns are written through the representation's Format as strings, and the
        /// other columns stay ints. For example, {3, 4, 7} becomes [3, 4, Format(7)].
        /// </summary>
        private static List<object> JaggedToObj(int[][] arr, Game gameContext, bool allowMissingValue = false)
        {
            List<object> rows = new List<object>();
            if (arr == null)
            {
                return rows;
            }

            bool nonDecimal = gameContext != null && !gameContext.IsDecimalRepresentation;
            NumberRepresentation.Spec numberSpec = gameContext != null
                ? gameContext.Representation
                : NumberRepresentation.Decimal;
            for (int i = 0; i < arr.Length; i++)
            {
                // A null row is written as an empty list instead of throwing.
                int[] row = arr[i] ?? new int[0];
                List<object> trip = new List<object>();
                int outCount = allowMissingValue && row.Length == 2 ? 2 : row.Length;
                for (int j = 0; j < outCount; j++)
                {
                    bool valueColumn = j == 2 || (allowMissingValue && row.Length == 1 && j == 0);
                    if (valueColumn && nonDecimal)
                    {
                        trip.Add(numberSpec.Format(row[j]));
                    }
                    else
                    {
                        trip.Add(row[j]);
                    }
                }

                rows.Add(trip);
            }

            return rows;
        }

        /// <summary>Parses a wrapped payload, the compact URL form or legacy game JSON.</summary>
        public static Game ParseGameFromLegacyOrPayload(string raw)
        {
            // Blank input throws ArgumentException before any parsing.
            if (string.IsNullOrWhiteSpace(raw))
            {
                throw new ArgumentException("Empty input", "raw");
            }

            Dictionary<string, object> root = MyJsonUtil.FromJson(raw);
            if (root == null)
            {
                throw new InvalidOperationException("Input is not a JSON object.");
            }

            // The schema check comes first, so a tagged root is read by FromDict even if it also
            // has the compact shape. Only a root that matches neither test reaches Game.FromJson,
            // which parses the raw text again.
            if (IsPayload(root))
            {
                GamePayload p = FromDict(root);
                if (p.game == null)
                {
                    throw new InvalidOperationException("Payload has no game.");
                }

                // Callers get only the Game, so the solution, state and message held beside it are
                // copied onto it.
                if (p.sol != null)
                {
                    p.game.sol = p.sol;
                }

                if (p.st != null)
                {
                    p.game.st = p.st;
                }

                if (!string.IsNullOrEmpty(p.msg))
                {
                    p.game.msg = p.msg;
                }

                return p.game;
            }

            if (IsCompactUrlFormat(root))
            {
                return ParseCompactUrlFormat(root);
            }

            return Game.FromJson(raw);
        }

        /// <summary>
        /// Best-effort parse of clipboard / share text: either wrapped game or legacy root.
        /// </summary>
        public static bool TryParseGameFromLegacyOrPayload(string raw, out Game game, out string error)
        {
            // Maps each failure to a localisation key. Blank or non-object text fails before
            // parsing, and a game without targets or with null sources fails after it. Exceptions
            // are sorted by type: JSON syntax, ArgumentException (which includes
            // ArgumentNullException), InvalidOperationException, then anything else, which is also
            // logged.
            game = null;
            error = null;
            if (string.IsNullOrWhiteSpace(raw))
            {
                error = HexLocalization.Get("clipboard.empty");
                return false;
            }

            // Trimming lets leading whitespace pass the brace check. Only text that starts with {
            // is parsed.
            raw = raw.Trim();
            if (!raw.StartsWith("{", StringComparison.Ordinal))
            {
                error = HexLocalization.Get("clipboard.no_arcohex");
                return false;
            }

            try
            {
                game = ParseGameFromLegacyOrPayload(raw);
                if (game == null || game.t == null || game.t.Length == 0)
                {
                    game = null;
                    error = HexLocalization.Get("clipboard.missing_target");
                    return false;
                }

                // An empty sources array (s = []) passes this check; only a null s is rejected.
                if (game.s == null)
                {
                    game = null;
                    error = HexLocalization.Get("clipboard.missing_sources");
                    return false;
                }

                return true;
            }
            catch (SimpleJSON.ParseError)
            {
                game = null;
                error = HexLocalization.Get("clipboard.invalid_json");
                return false;
            }
            catch (ArgumentException)
            {
                game = null;
                error = HexLocalization.Get("clipboard.empty");
                return false;
            }
            catch (InvalidOperationException)
            {
                game = null;
                error = HexLocalization.Get("clipboard.not_valid");
                return false;
            }
            catch (Exception ex)
            {
                game = null;
                error = HexLocalization.Get("clipboard.not_valid");
                Debug.LogWarning("TryParseGameFromLegacyOrPayload: " + ex.GetType().Name + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Succeeds only for schema-tagged roots: compact URL JSON or bare game JSON returns false.
        /// Any exception is turned into false with payload set to null.
        /// </summary>
        public static bool TryParsePayload(string raw, out GamePayload payload)
        {
            payload = null;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return false;
            }

            try
            {
                Dictionary<string, object> root = MyJsonUtil.FromJson(raw);
                if (root == null)
                {
                    return false;
                }

                if (!IsPayload(root))
                {
                    return false;
                }

                payload = FromDict(root);
                return true;
            }
            catch (Exception)
            {
                payload = null;
                return false;
            }
        }

        public static bool IsGameSchema(string schema)
        {
            // Ordinal, case-sensitive comparison against the current schema and two other game
            // schemas.
            return string.Equals(schema, SCHEMA, StringComparison.Ordinal)
                || string.Equals(schema, "arcohex.game", StringComparison.Ordinal)
                || string.Equals(schema, "arcotet.game", StringComparison.Ordinal)
                || string.Equals(schema, SCHEMA, StringComparison.Ordinal);
        }

        public static bool IsLegacyPayloadSchema(string schema)
        {
            // Schemas for which FromDict reads the game from a nested game object.
            return string.Equals(schema, "arcoring.payload", StringComparison.Ordinal)
                || string.Equals(schema, "arcohex.payload", StringComparison.Ordinal)
                || string.Equals(schema, "arcotet.payload", StringComparison.Ordinal)
                || string.Equals(schema, "arcoring.payload", StringComparison.Ordinal);
        }

        /// <summary>
        /// Only the schema string decides. A missing key or null value gives false, because
        /// IsGameSchema(null) is false.
        /// </summary>
        static bool IsPayload(Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return false;
            }

            if (!dict.TryGetValue("schema", out object o))
            {
                return false;
            }

            string sch = o?.ToString();
            return IsGameSchema(sch) || IsLegacyPayloadSchema(sch);
        }

        /// <summary>
        /// The compact form is recognised by shape alone: a nested game object holding both t and s
        /// keys.
        /// </summary>
        static bool IsCompactUrlFormat(Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return false;
            }

            if (!dict.TryGetValue("game", out object gameObj))
            {
                return false;
            }

            if (!(gameObj is Dictionary<string, object> gameDict))
            {
                return false;
            }

            return gameDict.ContainsKey("t") && gameDict.ContainsKey("s");
        }

        static Game ParseCompactUrlFormat(Dictionary<string, object> dict)
        {
            // IsCompactUrlFormat has already checked that game is a dictionary, so this cast
            // matches what was tested.
            Game g = ParseGameDict((Dictionary<string, object>)dict["game"]);
            if (dict.TryGetValue("msg", out object msgObj))
            {
                g.msg = GameMessage.Clamp(msgObj?.ToString());
            }

            // The representation is read after the game is parsed, because JaggedToObj writes
            // non-decimal values as strings that need it to decode.
            NumberRepresentation.Spec spec = g.Representation;
            if (dict.TryGetValue("sol", out object solObj))
            {
                g.sol = ParseTriples(solObj, spec);
            }

            if (dict.TryGetValue("st", out object stObj))
            {
                g.st = ParseTriples(stObj, spec);
            }

            return g;
        }

        /// <summary>
        /// Accepts three layouts, tried in this order. First, a legacy payload schema with a nested
        /// game. Second, a flat root with t and s beside schema, as ToJson writes. Third, any other
        /// root that has a nested game object.
        /// </summary>
        static GamePayload FromDict(Dictionary<string, object> dict)
        {
            GamePayload p = new GamePayload();
            p.schema = dict.TryGetValue("schema", out object sch)
                ? sch?.ToString()
                : SCHEMA;
            // Falls back to 1 when v is absent or cannot be converted.
            p.v = dict.TryGetValue("v", out object ver) ? SafeInt(ver, 1) : 1;
            p.appId = dict.TryGetValue("appId", out object ai) ? ai?.ToString() : null;
            p.appName = dict.TryGetValue("appName", out object an) ? an?.ToString() : null;
            p.appBuild = dict.TryGetValue("appBuild", out object ab) ? ab?.ToString() : null;
            p.createdUtc = dict.TryGetValue("createdUtc", out object cu) ? cu?.ToString() : null;
            p.kind = dict.TryGetValue("kind", out object k) ? k?.ToString() : null;
            p.gameId = dict.TryGetValue("gameId", out object gid) ? gid?.ToString() : null;
            p.msg = dict.TryGetValue("msg", out object msgObj)
                ? GameMessage.Clamp(msgObj?.ToString())
                : null;

            Dictionary<string, object> gameDict = null;
            if (dict.TryGetValue("game", out object gObj))
            {
                if (gObj is Dictionary<string, object> gd)
                {
                    gameDict = gd;
                }
            }

            if (IsLegacyPayloadSchema(p.schema) && gameDict != null)
            {
                p.game = Game.FromDict(gameDict);
            }
            else if (dict.ContainsKey("t") && dict.ContainsKey("s"))
            {
                p.game = Game.FromDict(dict);
                if (p.game != null)
                {
                    // sol, st and msg embedded in the flat game fill payload fields that are still
                    // empty. A msg read at the root is kept over the game's.
                    if (p.sol == null)
                    {
                        p.sol = p.game.sol;
                    }

                    if (p.st == null)
                    {
                        p.st = p.game.st;
                    }

                    if (string.IsNullOrEmpty(p.msg) && !string.IsNullOrEmpty(p.game.msg))
                    {
                        p.msg = p.game.msg;
                    }
                }
            }
            else if (gameDict != null)
            {
                p.game = Game.FromDict(gameDict);
            }

            NumberRepresentation.Spec spec = p.game != null
                ? p.game.Representation
                : NumberRepresentation.Decimal;
            // A nested solution object takes precedence and overwrites sol whenever it contains a
            // sol key. A root-level sol is used only when it is a list and nothing has set sol
            // yet.
            if (dict.TryGetValue("solution", out object solObj)
                && solObj is Dictionary<string, object> solObj2)
            {
                if (solObj2.TryGetValue("sol", out object sa))
                {
                    p.sol = ParseTriples(sa, spec);
                }
            }
            else if (p.sol == null
                     && dict.TryGetValue("sol", out object sol2)
                     && sol2 is List<object> listSol)
            {
                p.sol = ParseTriples(listSol, spec);
            }

            // State follows the same rule as solution: a nested state object wins, and otherwise a
            // root st list fills an unset st.
            if (dict.TryGetValue("state", out object stateObj)
                && stateObj is Dictionary<string, object> stateObj2)
            {
                if (stateObj2.TryGetValue("st", out object sa2))
                {
                    p.st = ParseTriples(sa2, spec);
                }
            }
            else if (p.st == null
                     && dict.TryGetValue("st", out object st2)
                     && st2 is List<object> listSt)
            {
                p.st = ParseTriples(listSt, spec);
            }

            // The id comes from the task fields only, so payloads of the same task with different
            // sol, st or msg get the same id.
            if (string.IsNullOrWhiteSpace(p.gameId) && p.game != null)
            {
                p.gameId = ComputeGameId(p.game);
            }

            return p;
        }

        static Game ParseGameDict(Dictionary<string, object> gameDict)
        {
            if (gameDict == null)
            {
                return null;
            }

            return Game.FromDict(gameDict);
        }

        static int[][] ParseTriples(
            object obj,
            NumberRepresentation.Spec spec,
            bool allowMissingValue = false)
        {
            // null yields an empty array.
            if (obj == null)
            {
                return Array.Empty<int[]>();
            }

            List<object> list = obj as List<object>;
            // A non-list value throws InvalidOperationException, which
            // TryParseGameFromLegacyOrPayload reports as clipboard.not_valid.
            if (!(obj is List<object>))
            {
                throw new InvalidOperationException("Expected an array.");
            }

            return Game.ParseTriplesList(list, spec, allowMissingValue);
        }

        /// <summary>
        /// Accepts the numeric types a JSON parser may produce. double is truncated toward zero, so
        /// 2.9 gives 2. Strings go through int.TryParse, and anything unparsable returns fallback.
        /// </summary>
        static int SafeInt(object o, int fallback)
        {
            if (o == null)
            {
                return fallback;
            }

            if (o is int i)
            {
                return i;
            }

            if (o is long l)
            {
                return (int)l;
            }

            if (o is double d)
            {
                return (int)d;
            }

            if (int.TryParse(o.ToString(), out int parsed))
            {
                return parsed;
            }

            return fallback;
        }

        /// <summary>SHA-256 of canonical task JSON (t, s and non-default r, n, tm) for duplicate detection.</summary>
        public static string ComputeGameId(Game taskOnly)
        {
            if (taskOnly == null)
            {
                throw new ArgumentNullException("taskOnly");
            }

            // Builds canonical JSON by hand in a fixed key order (t, s, r, n, tm). Defaults are
            // omitted exactly as ToCompactUrlJson omits them, so the same task produces the same
            // text no matter what msg, sol, st or metadata it has.
            StringBuilder sb = new StringBuilder();
            sb.Append('{');
            sb.Append("\"t\":");
            Game.AppendXyValueArr(
                sb,
                taskOnly.t,
                taskOnly.Representation,
                asString: !taskOnly.IsDecimalRepresentation,
                allowMissingValue: true);
            sb.Append(",\"s\":");
            Game.AppendXyValueArr(
                sb,
                taskOnly.s,
                taskOnly.Representation,
                asString: !taskOnly.IsDecimalRepresentation);
            if (!taskOnly.IsDecimalRepresentation)
            {
                sb.Append(",\"r\":");
                sb.Append(MyJsonUtil.ToJson(taskOnly.RepresentationCode));
            }

            if (!taskOnly.IsDefaultAllowedNumbers)
            {
                sb.Append(",\"n\":");
                sb.Append(MyJsonUtil.ToJson(taskOnly.AllowedNumbersCode));
            }

            TargetingMode targeting = CreatorTargeting.Resolve(taskOnly);
            if (targeting != TargetingMode.DynamicColor)
            {
                sb.Append(",\"tm\":").Append((int)targeting);
            }

            sb.Append('}');

            // The 32-byte digest becomes 43 base64url characters: 44 with one = pad, trimmed. They
            // follow the sha256: prefix.
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(bytes);
            }

            return "sha256:" + Base64Url(hash);
        }

        /// <summary>
        /// Converts to the base64url alphabet: + becomes -, / becomes _, and trailing = padding is
        /// dropped.
        /// </summary>
        static string Base64Url(byte[] data)
        {
            string s = Convert.ToBase64String(data);
            return s.Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }
    }
}
