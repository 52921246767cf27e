/*
 * Tracks one running competition and moves play from each solved game to the next. Begin stores
 * the competition id, sequence and labels, hides the awards bar and posts a status line; Clear
 * resets all of it and shows the bar again. HandleSolveRoutine is a coroutine that sends the
 * solved game through CompetitionApi.Solve and waits out the rest of the victory fanfare. It then
 * either ends the competition (award, reset, UI refresh, plain new game) or queues the returned
 * task as the next preset game. Init must supply the dispatcher before Begin or a solve, since
 * both use it.
 */
using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Auth;
using static Assets.Scripts.Auth.CompetitionApi;
using Assets.Scripts.Conf;
using UnityEngine;
namespace Assets.Scripts.Scenes.SelleRix
{
    public class CompetitionSessionController : MonoBehaviour
    {
        private DispatcherScript disp;
        private int competitionId;
        private int currentSeq;
        private int gamesTotal = 3;
        private string tournamentName = "";
        private string periodKey = "";
        /// <summary>
        /// Set while a Solve request is in flight so a second call to HandleSolveRoutine exits
        /// early; Begin and Clear reset it.
        /// </summary>
        private bool solvePending;

        /// <summary>
        /// An id of 0 means no competition, which is the value Clear writes back, so only positive
        /// ids count as active.
        /// </summary>
        public bool IsActive => competitionId > 0;
        public int CompetitionId => competitionId;
        public int CurrentSeq => currentSeq;
        public int GamesTotal => gamesTotal;
        public string TournamentName => tournamentName;
        public string PeriodKey => periodKey;

        public void Init(DispatcherScript dispatcher)
        {
            disp = dispatcher;
        }

        public void Begin(
            int competitionId,
            int firstSeq,
            string tournamentName = "",
            string periodKey = "",
            int gamesTotal = 3)
        {
            this.competitionId = competitionId;
            this.currentSeq = firstSeq;
            this.tournamentName = tournamentName ?? "";
            this.periodKey = periodKey ?? "";
            // A zero or negative total falls back to 3; Begin(7, 1, gamesTotal: 0) stores 3.
            this.gamesTotal = gamesTotal > 0 ? gamesTotal : 3;
            solvePending = false;
            AwardsBarController.SetBarVisible(disp, false);
            PushStatusToMessageBar();
        }

        public void Clear()
        {
            competitionId = 0;
            currentSeq = 0;
            gamesTotal = 3;
            tournamentName = "";
            periodKey = "";
            solvePending = false;
            AwardsBarController.SetBarVisible(disp, true);
            ClearStatusFromMessageBar();
        }

        /// <summary>
        /// Checks run in a fixed order: null is unfinished, the server's completed flag wins, and a
        /// next game carrying a task means play continues. Only after that are counts compared.
        /// With games_total 0, local total 3, solved_seq 2 and currentSeq 3, total is 3, solved_seq
        /// 2 is below it, and currentSeq 3 &gt;= 3 gives true.
        /// </summary>
        public static bool IsCompetitionFinished(SolveResult solve, int currentSeq, int gamesTotal)
        {
            if (solve == null)
            {
                return false;
            }

            if (solve.completed)
            {
                return true;
            }

            if (solve.next_game?.task != null)
            {
                return false;
            }

            int total = solve.games_total > 0 ? solve.games_total : gamesTotal;
            if (total <= 0)
            {
                total = 3;
            }

            if (solve.solved_seq >= total)
            {
                return true;
            }

            return currentSeq >= total;
        }

        public string FormatStatusLine()
        {
            if (!IsActive) return "";
            // Empty labels show as a dash so the status line never has blank fields.
            string name = string.IsNullOrEmpty(tournamentName) ? "—" : tournamentName;
            string key = string.IsNullOrEmpty(periodKey) ? "—" : periodKey;
            return HexLocalization.Format("messages.play_status",
                "name", name,
                "key", key,
                "seq", currentSeq.ToString(),
                "total", gamesTotal.ToString());
        }

        private void PushStatusToMessageBar()
        {
            var bar = GameMessageBarController.EnsureOn(disp);
            bar?.SetCompetitionStatus(FormatStatusLine());
        }

        private void ClearStatusFromMessageBar()
        {
            // Only finds an existing bar, including an inactive one, and creates none, unlike
            // PushStatusToMessageBar, which goes through EnsureOn.
            var bar = disp?.UpperMenuControllerGO != null
                ? disp.UpperMenuControllerGO.GetComponentInChildren<GameMessageBarController>(true)
                : null;
            bar?.SetCompetitionStatus(null);
        }

        public IEnumerator HandleSolveRoutine(Game game, int cUser)
        {
            if (!IsActive || solvePending || disp == null) yield break;

            // Same duration as the GameAudio victory fanfare.
            float fanfareDuration = disp.GameAudioSCR != null
                ? disp.GameAudioSCR.VictoryFanfareDurationSeconds
                : GameAudioController.DefaultVictoryFanfareDurationSeconds;
            // The deadline is taken before the request, so time spent waiting on the server counts
            // toward the fanfare and only the remainder is waited below.
            float fanfareEndsAt = Time.realtimeSinceStartup + fanfareDuration;

            solvePending = true;
            ApiResult result = null;
            SolveResult solve = null;
            yield return CompetitionApi.Solve(
                competitionId,
                currentSeq,
                game,
                (r, parsed) =>
                {
                    result = r;
                    solve = parsed;
                });

            // Cleared whatever the outcome, so after a failed request the same game can be
            // submitted again.
            solvePending = false;

            float fanfareRemaining = fanfareEndsAt - Time.realtimeSinceStartup;
            if (fanfareRemaining > 0f)
            {
                yield return new WaitForSeconds(fanfareRemaining);
            }

            // The end-of-game UI closes even on failure, and before the result is checked.
            disp.DismissEndOfGameUi();

            // On failure nothing is changed, so currentSeq still points at the game just played.
            if (result == null || !result.Success || solve == null)
            {
                Debug.LogWarning("Competition solve failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            // Uses currentSeq before it is advanced below.
            if (IsCompetitionFinished(solve, currentSeq, gamesTotal))
            {
                AwardsBarController.ApplyGrantedAward(
                    solve.awarded_collectible_code,
                    solve.awarded_quantity);
                // Clear runs before the refresh so the awards bar is visible again and the status
                // line is gone when the UI reloads.
                Clear();
                AwardsBarController.EnsureOn(disp)?.RefreshDisplay();
                yield return RefreshUiRoutine();
                StartNormalGameAfterCompetition();
                yield break;
            }

            if (solve.next_game?.task == null)
            {
                Debug.LogWarning("Competition next game missing");
                yield break;
            }

            // Labels and total are overwritten only when the server sent a value.
            if (!string.IsNullOrEmpty(solve.tournament_name))
            {
                tournamentName = solve.tournament_name;
            }

            if (!string.IsNullOrEmpty(solve.period_key))
            {
                periodKey = solve.period_key;
            }

            if (solve.games_total > 0)
            {
                gamesTotal = solve.games_total;
            }

            currentSeq = solve.next_seq;
            PushStatusToMessageBar();
            // The preset must be set before the state switch so the new game starts from the
            // server's task.
            disp.PendingPresetGame = solve.next_game.task;
            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
        }

        /// <summary>
        /// After competition complete, return to a normal Hexplayer game.
        /// Does not start another competition.
        /// </summary>
        private void StartNormalGameAfterCompetition()
        {
            if (disp == null)
            {
                return;
            }

            // Clearing the preset stops a leftover competition task from seeding this plain game.
            disp.PendingPresetGame = null;
            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
        }

        /// <summary>
        /// Refreshes the mailbox first, then the awards bar, then the mailbox icon; each step waits
        /// for the one before.
        /// </summary>
        public static IEnumerator RefreshUiRoutine(DispatcherScript dispatcher)
        {
            yield return CompetitionMailboxService.RefreshRoutine();
            yield return AwardsBarController.RefreshRoutine(dispatcher);
            dispatcher?.UpperMenuControllerSCR?.RefreshMailboxIcon();
        }

        private IEnumerator RefreshUiRoutine()
        {
            yield return RefreshUiRoutine(disp);
        }
    }
}
