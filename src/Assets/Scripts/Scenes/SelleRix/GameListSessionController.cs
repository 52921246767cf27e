/*
 * Runs one game list in play mode, one game at a time. Begin stores a clone of the list, takes the
 * start index from the list's CurrentIndex, and loads that game by setting the dispatcher's
 * pending preset and requesting a NewGame state in Hexplayer mode. When a puzzle is solved, the
 * HandleSolveRoutine coroutine marks the slot solved, autosaves to the source path and waits. It
 * then stays put if the whole list is solved, or loads the index the list's CurrentIndex then
 * holds. SelectGame switches games by hand after writing field progress into the current slot, and
 * the capture methods build copies for saving. Init must run first, since most methods use disp.
 */
using System.Collections;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Aktive GameList-Sitzung: nach gelöstem Puzzle ohne Menüwechsel zum nächsten Spiel.
    /// </summary>
    public class GameListSessionController : MonoBehaviour
    {
        public const bool ClearsSessionWhenFullySolved = false;

        private DispatcherScript disp;
        private GameList list;
        private string sourcePath;
        private int currentIndex;
        /// <summary>
        /// True from the start of solve handling until the next game is loaded or the list is found
        /// complete. While it is set, HandleSolveRoutine and SelectGame refuse to run.
        /// </summary>
        private bool advancing;
        /// <summary>
        /// Set by Begin when every game in the list is already solved. Presets then keep their
        /// solutions, show-solution mode is requested, and switching games does not capture field
        /// progress.
        /// </summary>
        private bool viewSolutionsReadOnly;

        public bool IsActive => list != null && list.Count > 0;
        public GameList List => list;
        /// <summary>0-basierter Index des aktiven Spiels.</summary>
        public int CurrentIndex => currentIndex;
        /// <summary>Gesamtzahl der Spiele in der Liste (0 ohne aktive Session).</summary>
        public int GamesTotal => list?.Count ?? 0;
        public string SourcePath => sourcePath;
        /// <summary>
        /// For example, with 4 games this is true at index 3.
        /// </summary>
        public bool IsOnLastGame => IsActive && currentIndex >= list.Count - 1;
        public bool IsFullySolved => IsActive && list != null && list.IsSolved;

        public bool ShouldPlayFanfareOnSolve => GameList.ShouldPlayVictoryFanfare(IsActive, list, currentIndex);

        public void Init(DispatcherScript dispatcher)
        {
            disp = dispatcher;
        }

        /// <summary>Alle Spiele bereits gelöst → Ansicht der Lösungen statt Play-Restore.</summary>
        public static bool ShouldViewSolutionsReadOnly(GameList list)
        {
            return list != null && list.IsSolved;
        }

        /// <summary>Preset fürs Play-Feld: bei alles gelöst ohne Löschen der Lösungs-Segmente.</summary>
        public static Game CreatePlayPreset(Game source, bool viewSolutionsReadOnly)
        {
            if (source == null)
            {
                return null;
            }

            Game preset = new Game(source);
            if (!viewSolutionsReadOnly)
            {
                preset.PrepareForListPlayRestore();
            }

            return preset;
        }

        /// <summary>
        /// A null or empty list ends any session. Otherwise the session keeps a clone rather than
        /// the passed list, and the read-only flag is decided before the first game loads.
        /// </summary>
        public void Begin(GameList gameList, string path = null)
        {
            if (gameList == null || gameList.Count == 0)
            {
                Clear();
                return;
            }

            list = gameList.Clone();
            sourcePath = path;
            viewSolutionsReadOnly = ShouldViewSolutionsReadOnly(list);
            currentIndex = list.CurrentIndex;
            // A stored index at or past the end restarts at the first game. A null game at the
            // chosen index ends the session instead.
            if (currentIndex >= list.Count)
            {
                currentIndex = 0;
            }

            advancing = false;
            Game game = list.GetGameAt(currentIndex);
            if (game == null)
            {
                Clear();
                return;
            }

            // Any competition session is cleared before the first game of this list is loaded.
            disp.CompetitionSessionSCR?.Clear();
            ApplyPreset(game);
            PushStatusToMessageBar();
        }

        /// <summary>
        /// Resets all session state and removes the progress and status text from the message bar.
        /// </summary>
        public void Clear()
        {
            list = null;
            sourcePath = null;
            currentIndex = 0;
            advancing = false;
            viewSolutionsReadOnly = false;
            ClearStatusFromMessageBar();
        }

        public string FormatStatusLine()
        {
            if (!IsActive)
            {
                return "";
            }

            // A list without a message gets the localized default name. Index 1 of 5 games, for
            // example, fills seq with "2" and total with "5".
            string name = string.IsNullOrEmpty(list.msg)
                ? HexLocalization.Get("gamelist.default_name")
                : list.msg;
            return HexLocalization.Format("gamelist.play_status",
                "name", name,
                "seq", (currentIndex + 1).ToString(),
                "total", list.Count.ToString());
        }

        /// <summary>Kompakte Anzeige: aktive Nr. / Anzahl.</summary>
        public string FormatProgress()
        {
            if (!IsActive)
            {
                return "";
            }

            // For example, index 2 of 4 games gives "3/4".
            return GameListWorkingBuffer.FormatProgress(currentIndex, list.Count);
        }

        /// <summary>Nachricht der aktiven Liste, leer ohne Session oder Nachricht.</summary>
        public string ListMessageForDisplay()
        {
            if (!IsActive)
            {
                return "";
            }

            return !string.IsNullOrEmpty(list.msg) ? list.msg : "";
        }

        /// <summary>
        /// Erfasst die komplette GameList für die aktuelle Speicher-Aktion und aktualisiert ggf. das
        /// gerade aktive Spiel in der Liste aus dem Spielfeldzustand.
        /// </summary>
        public GameList CaptureListForSave(GameLogic gl, GameSaveKind kind, string msg)
        {
            if (!IsActive || list == null || gl == null)
            {
                return null;
            }

            // Only solution and state saves first write the field's live progress into the current
            // slot of the session list itself. Any other kind saves the list as it is stored.
            if (kind == GameSaveKind.WithSolution || kind == GameSaveKind.WithState)
            {
                WriteLiveProgressIntoCurrentSlot(gl);
            }

            // A solution save needs every game solved. A state save needs the list to be unsolved
            // and to have some progress. Either failed condition returns null.
            if (kind == GameSaveKind.WithSolution)
            {
                if (!list.IsSolved)
                {
                    return null;
                }
            }
            else if (kind == GameSaveKind.WithState)
            {
                if (list.IsSolved || !GameSaveKindSupport.HasProgress(list))
                {
                    return null;
                }
            }

            // The returned list is a clone with the save kind applied and an optional clamped
            // message, so later play does not work on the saved object.
            GameList captured = list.Clone();
            captured.ApplyLoadSaveKind(kind);
            if (!string.IsNullOrEmpty(msg))
            {
                captured.msg = GameMessage.Clamp(msg);
            }

            return captured;
        }

        /// <summary>
        /// Builds a save copy of only the current game and never writes into the list. Solution
        /// save: the field's game is used when it checks as solved; otherwise the stored copy is
        /// kept if it has a solution, else null is returned. State save: returns null when the
        /// field holds a complete solution or no state cells; otherwise the cells replace st and
        /// sol is cleared. Any other kind strips both solution and state.
        /// </summary>
        public Game CaptureCurrentGameForSave(GameLogic gl, GameSaveKind kind, string msg)
        {
            if (!IsActive || list == null || gl == null)
            {
                return null;
            }

            Game current = list.GetGameAt(currentIndex);
            if (current == null)
            {
                return null;
            }

            Game captured = new Game(current);
            if (kind == GameSaveKind.WithSolution)
            {
                if (gl.CheckSolutionAndWriteToGame())
                {
                    captured = new Game(gl.CurrentGame);
                }
                else if (!GameSaveKindSupport.HasSolution(captured))
                {
                    return null;
                }
            }
            else if (kind == GameSaveKind.WithState)
            {
                if (gl.HasCompleteSolutionOnField())
                {
                    return null;
                }

                int[][] cells = gl.CollectStateCellsFromPlayField();
                if (cells == null || cells.Length == 0)
                {
                    return null;
                }

                captured.st = cells;
                captured.sol = null;
            }
            else
            {
                captured.StripSolution();
                captured.StripState();
            }

            captured.ApplyLoadSaveKind(kind);
            if (!string.IsNullOrEmpty(msg))
            {
                captured.msg = GameMessage.Clamp(msg);
            }

            return captured;
        }

        /// <summary>
        /// Checks in order of priority. A solved field is recorded as the slot's solution;
        /// otherwise field state cells are recorded as its state. An empty field clears both the
        /// stored solution and the stored state, so the slot matches the emptied board.
        /// </summary>
        private void WriteLiveProgressIntoCurrentSlot(GameLogic gl)
        {
            if (gl.CheckSolutionAndWriteToGame())
            {
                Game solved = gl.CurrentGame;
                if (solved?.sol != null)
                {
                    list.MarkSolved(currentIndex, solved.sol);
                }

                return;
            }

            int[][] cells = gl.CollectStateCellsFromPlayField();
            if (cells != null && cells.Length > 0)
            {
                list.MarkState(currentIndex, cells);
                return;
            }

            Game slot = list.GetGameAt(currentIndex);
            if (slot != null)
            {
                slot.StripSolution();
                slot.StripState();
            }
        }

        private void PushStatusToMessageBar()
        {
            // EnsureOn may create the bar. ClearStatusFromMessageBar below only looks for an
            // existing one.
            GameMessageBarController bar = GameMessageBarController.EnsureOn(disp);
            bar?.SetGameListProgress(FormatProgress());
            AwardsBarController.SyncListMessage(disp);
        }

        private void ClearStatusFromMessageBar()
        {
            GameMessageBarController bar = disp?.UpperMenuControllerGO != null
                ? disp.UpperMenuControllerGO.GetComponentInChildren<GameMessageBarController>(true)
                : null;
            bar?.SetGameListProgress(null);
            bar?.SetGameListStatus(null);
            AwardsBarController.SyncListMessage(disp);
        }

        /// <summary>
        /// Returns right away when no session is active or a transition is already running, so one
        /// solve is handled only once. A solved game without sol records the field's state cells
        /// through MarkSolved, and a null game records nothing, though it still autosaves and
        /// advances.
        /// </summary>
        public IEnumerator HandleSolveRoutine(Game solvedGame)
        {
            if (!IsActive || advancing || disp == null || list == null)
            {
                yield break;
            }

            advancing = true;
            if (solvedGame != null && solvedGame.sol != null)
            {
                list.MarkSolved(currentIndex, solvedGame.sol);
            }
            else if (solvedGame != null)
            {
                list.MarkSolved(currentIndex, disp.GameControllerSCR.MyGameLogic.CollectStateCellsFromPlayField());
            }

            // The autosave runs after marking, so the saved file already includes this solve.
            TryAutosave();

            bool allDone = list.IsSolved;
            // A completed list waits for the fanfare duration, taken from the audio controller or
            // from the default when none is present. Otherwise the wait is 0.35 seconds before the
            // end-of-game UI is dismissed.
            float wait = allDone
                ? (disp.GameAudioSCR != null
                    ? disp.GameAudioSCR.VictoryFanfareDurationSeconds
                    : GameAudioController.DefaultVictoryFanfareDurationSeconds)
                : 0.35f;
            if (wait > 0f)
            {
                yield return new WaitForSeconds(wait);
            }

            disp.DismissEndOfGameUi();

            // When the list is complete, the solved game stays on the field and only the status is
            // updated.
            if (allDone)
            {
                PushStatusToMessageBar();
                advancing = false;
                yield break;
            }

            // The next index is read from the list rather than computed as currentIndex + 1. A
            // value out of range falls back to the first game.
            currentIndex = list.CurrentIndex;
            if (currentIndex < 0 || currentIndex >= list.Count)
            {
                currentIndex = 0;
            }

            PushStatusToMessageBar();
            LoadGameAtCurrentIndex();
            advancing = false;
        }

        /// <summary>Anderes Spiel der GameList laden.</summary>
        public bool SelectGame(int index)
        {
            // Returns false while no session is active, while a transition is running, or for an
            // index out of range. Choosing the current index returns true without reloading.
            if (!IsActive || list == null || advancing)
            {
                return false;
            }

            if (index < 0 || index >= list.Count)
            {
                return false;
            }

            if (index == currentIndex)
            {
                return true;
            }

            // In read-only viewing, progress is not written back, so the stored solutions stay as
            // they were loaded.
            if (!viewSolutionsReadOnly)
            {
                CaptureCurrentPlayProgress();
            }

            currentIndex = index;
            PushStatusToMessageBar();
            LoadGameAtCurrentIndex();
            return true;
        }

        /// <summary>
        /// Same priority as WriteLiveProgressIntoCurrentSlot, except that an empty field leaves the
        /// slot untouched instead of clearing it.
        /// </summary>
        private void CaptureCurrentPlayProgress()
        {
            if (!IsActive || list == null || disp == null)
            {
                return;
            }

            GameLogic gl = disp.GameControllerSCR?.MyGameLogic;
            if (gl == null)
            {
                return;
            }

            if (gl.CheckSolutionAndWriteToGame())
            {
                Game solved = gl.CurrentGame;
                if (solved?.sol != null)
                {
                    list.MarkSolved(currentIndex, solved.sol);
                }

                return;
            }

            if (gl.HasStateCellsOnField())
            {
                list.MarkState(currentIndex, gl.CollectStateCellsFromPlayField());
            }
        }

        /// <summary>
        /// A null game at the current index ends the whole session.
        /// </summary>
        private void LoadGameAtCurrentIndex()
        {
            if (disp == null || list == null)
            {
                return;
            }

            Game game = list.GetGameAt(currentIndex);
            if (game == null)
            {
                Clear();
                return;
            }

            ApplyPreset(game);
        }

        /// <summary>
        /// Show-solution mode is requested only in read-only viewing, and only when the preset
        /// really has a solution. Both pending values are set before the state change is requested.
        /// </summary>
        private void ApplyPreset(Game source)
        {
            Game preset = CreatePlayPreset(source, viewSolutionsReadOnly);
            disp.PendingPresetGame = preset;
            disp.PendingEnterShowSolutionMode = viewSolutionsReadOnly
                && GameSaveKindSupport.HasSolution(preset);

            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
        }

        /// <summary>
        /// Runs only when the list came from a path and user config exists. It writes the list's
        /// JSON under that path in the user games store and then persists the store. Exceptions are
        /// logged as warnings so that solve handling can go on.
        /// </summary>
        private void TryAutosave()
        {
            if (string.IsNullOrEmpty(sourcePath) || list == null || disp?.MyUserConf == null)
            {
                return;
            }

            try
            {
                StringStore store = disp.MyUserConf.MyUserGames;
                if (store == null)
                {
                    return;
                }

                store.Save(sourcePath, list.ToJson());
                disp.MyUserConf.SaveUserGames();
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("GameList autosave failed: " + ex.Message);
            }
        }
    }
}
