/*
 * Builds a JSON record of a solved game and POSTs it to the archive endpoint from a Unity
 * coroutine; build and request failures are only logged.
 */
using System;
using System.Collections;
using System.Text;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Fire-and-forget POST to gserver game archive.</summary>
    public static class GameArchiveClient
    {
        public static IEnumerator PostSolveRoutine(Game game, int solutionValue)

        {
            // Sends nothing unless targets, sources and a non-empty solution are all present.
            if (game == null || game.t == null || game.s == null || game.sol == null || game.sol.Length == 0)
            {
                yield break;
            }

            string json;
            try
            {
                json = BuildSolveRequestJson(game, solutionValue);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("GameArchiveClient: failed to build request: " + ex.Message);
                yield break;
            }

            yield return GServerAPIClient.PostJson(
                "/games/archive/solve?app=" + Uri.EscapeDataString(ApplicationSettings.AppCode),
                json,
                result =>
                {
                    // Logs only when a result exists and reports failure; a success is silent.
                    if (result != null && !result.Success)
                    {
                        Debug.LogWarning("GameArchiveClient: archive upsert failed status="
                                         + result.StatusCode.ToString()
                                         + " detail=" + (result.ErrorDetail ?? result.Body));
                    }
                },
                useAuth: true);
        }

        public static string BuildSolveRequestJson(Game game, int solutionValue)
        {
            if (game == null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            if (solutionValue < 0)
            {
                // Negative solution values are sent as 0.
                solutionValue = 0;
            }

            // The ID is computed from a new Game holding only targets and sources, so codes,
            // solution, state and message take the constructor defaults and do not affect it.
            string gameId = GamePayload.ComputeGameId(new Game { t = game.t, s = game.s });

            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append("\"game_id\":").Append(MyJsonUtil.ToJson(gameId));
            sb.Append(",\"task\":{");
            sb.Append("\"t\":");
            // Values use the game's own representation, as strings when it is not decimal, the
            // same rule as Game.ToJson.
            Game.AppendXyValueArr(sb, game.t, game.Representation, !game.IsDecimalRepresentation, allowMissingValue: true);
            sb.Append(",\"s\":");
            Game.AppendXyValueArr(sb, game.s, game.Representation, !game.IsDecimalRepresentation, allowMissingValue: false);
            sb.Append('}');
            sb.Append(",\"solution\":{");
            sb.Append("\"sol\":");
            Game.AppendXyValueArr(sb, game.sol, game.Representation, !game.IsDecimalRepresentation, allowMissingValue: false);
            sb.Append('}');
            sb.Append(",\"solution_value\":").Append(solutionValue);
            sb.Append('}');
            return sb.ToString();
        }
    }
}
