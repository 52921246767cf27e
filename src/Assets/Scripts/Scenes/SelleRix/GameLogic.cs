/*
 * Runs the rules of a hexagon number puzzle on one play field. SetGame writes a Game's sources and
 * targets into the field's cells. After that, every edit goes through ProcessEvent or ProcessCell,
 * which recheck cell status, spread "grounded" outward from sources and reached targets, and apply
 * optional strict-construction locks and cascade clearing. Progress is tracked either along
 * ordered located targets through currentTargetIndex or against value-only targets, meaning
 * targets with no location. On completion the code finds the level-ordered path to the target,
 * scores its complexity, awards points, archives the solution, and starts the end-of-game blink
 * and overlay. The constructor must run first and SetGame must follow it, because most methods
 * dereference g and the grid captured at construction.
 */
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.App;
using Assets.Scripts.Scenes.SelleRix.Tutorial;
using Assets.Scripts.Util;
using Assets.Scripts.Util.HexagonUtil;
using Prefabs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{

    public class GameLogic
    {
        private enum STATUS { OK = 0, ERROR = 1, EMPTY = 2 };

        /// <summary>
        /// Owner of the field scripts, the event container and the dispatcher (Disp); nearly every
        /// method reaches settings, audio and UI through it.
        /// </summary>
        GameControllerScript ctr;
        FieldScript pf;
        /// <summary>
        /// Cell grid of the play field, captured once in the constructor; several lookups fall back
        /// to pf.getHpArr() when this is null.
        /// </summary>
        ICellGrid<HexaScript> ha;
        FieldScript cf;
        /// <summary>
        /// Game being played or edited; it stays null until SetGame runs, and most methods use it
        /// without a further check.
        /// </summary>
        Game g;
        /// <summary>
        /// Index into g.t of the located target the player must reach next; it only grows, through
        /// PromoteCurrentTargetAndAdvance or the value-only sync.
        /// </summary>
        private int currentTargetIndex;
        /// <summary>
        /// While true, ProcessEvent ignores input and GetReadyAutoFocusTarget returns null; it is
        /// set at the end of EnterShowSolutionMode.
        /// </summary>
        private bool showSolutionMode;
        private Assets.Scripts.Conf.TargetingMode creatorTargetingMode;
        /// <summary>
        /// Event object fetched from the container in the constructor; ProcessEvent reads its type
        /// and cell from this same reference on each call, and CaptureMoveSound uses it in
        /// preference to asking the container.
        /// </summary>
        GameEvent ge;
        /// <summary>
        /// Set by CaptureMoveSound during ProcessCell, then played and reset to None by
        /// PlayMoveSoundIfNeeded, so each move sounds at most once.
        /// </summary>
        private MoveSoundOutcome pendingMoveSound;
        /// <summary>
        /// Copy of the dispatcher's main state at construction; the other methods read
        /// ctr.Disp.MainState directly instead.
        /// </summary>
        private MainStateType mainState;

        /// <summary>
        /// Final victory blink coroutine, kept so StopEndOfGameSequence can stop it.
        /// </summary>
        private EndOfGameCOR currentEogCoroutine = null;
        /// <summary>
        /// Overlay created lazily by EnsureEndOfGameOverlay and reused after that.
        /// </summary>
        private EndOfGameOverlayController currentEogOverlay = null;
        /// <summary>
        /// Blink for a single reached target while play continues; at most one is tracked, and a
        /// new one stops the previous one first.
        /// </summary>
        private EndOfGameCOR currentIntermediateBlinkCoroutine = null;
        /// <summary>
        /// Text, state and grounding of every cell before the current move, keyed by cell
        /// reference; RecordPlayFieldDiffsFromSnapshot compares against it.
        /// </summary>
        private Dictionary<HexaScript, CellSnapshot> playFieldSnapshot;

        /// <summary>
        /// A cell counts as empty when the reference is null or its Text is null or "".
        /// </summary>
        private bool NullOrEmpty(HexaScript obj)
        {
            if (obj == null)
            {
                return true;
            }

            if (string.IsNullOrEmpty(obj.Text))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like NullOrEmpty, but a cell in HexaState.Error also counts, so a wrongly computed value
        /// is treated as no value.
        /// </summary>
        private bool NullOrEmptyOrError(HexaScript obj)
        {
            if (obj == null)
            {
                return true;
            }

            if (string.IsNullOrEmpty(obj.Text))
            {
                return true;
            }

            if (obj.MyState == HexaState.Error)
            {
                return true;
            }

            return false;
        }

        private bool NullOrEmptyString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dereferences ctr.Disp.MyUserConf without null checks, unlike TryGameSettings, which
        /// returns null when any link is missing.
        /// </summary>
        public GameSettings MyGameSettings
        {
            get
            {
                return ctr.Disp.MyUserConf.MyGameSettings;
            }
        }

        /// <summary>
        /// Setzt den Hauptzustand ueber den Dispatcher.
        /// </summary>
        public void SetMainState(MainStateType state)
        {
            ctr.Disp.SetMainState(state);
        }

        public FieldScript PlayFieldScript
        {
            get
            {
                return pf;
            }
        }

        public ICellGrid<HexaScript> Ha { get { return ha; } }

        public Game CurrentGame { get { return g; } }

        public int CurrentTargetIndex
        {
            get
            {
                return currentTargetIndex;
            }
        }

        public bool IsShowSolutionMode
        {
            get
            {
                return showSolutionMode;
            }
        }

        public TargetingMode CreatorTargetingMode
        {
            get
            {
                return creatorTargetingMode;
            }
        }

        /// <summary>
        /// Wires this logic to one controller; SetGame must be called before any game-dependent
        /// method.
        /// </summary>
        public GameLogic(GameControllerScript gameCtr)
        {
            ctr = gameCtr;

            // Snapshot only; later state changes go through the dispatcher and are not mirrored
            // here.
            mainState = ctr.Disp.MainState;

            pf = gameCtr.PlayFieldScript;
            // Grid reference kept for the object's lifetime; it assumes the play field script
            // never swaps its grid.
            ha = pf.getHpArr();

            cf = gameCtr.ChoiceFieldScript;
            // The event reference is taken once here, so ProcessEvent works with whatever this
            // object holds when it runs.
            ge = ctr.MyGameEventContainer.CurrentGameEvent;
            // Clears any leftover cell contents before SetGame writes the new sources and targets.
            pf.ResetHexas();
        }

        /// <summary>
        /// Loads a game into the field. State is reset first, then targets are written, then
        /// sources, then grounding is evaluated from the sources, and the UI is refreshed last.
        /// </summary>
        public void SetGame(Game game)
        {
            g = game;

            currentTargetIndex = 0;
            showSolutionMode = false;

            // The targeting mode is inferred from the game data and written back into game.tm, so
            // the saved game and this object agree.
            creatorTargetingMode = CreatorTargeting.InferFromGame(game);
            if (game != null)
            {
                game.tm = creatorTargetingMode;
            }

            // Pre-filling applies only in play-like Hexplayer mode. In that mode only the first
            // target is open for entry (TargetMutable) and later ones wait as FutureTarget until
            // PromoteCurrentTargetAndAdvance opens them.
            bool playFillTargets = ctr?.Disp?.IsPlayLikeMode == true
                && ctr.Disp.GameMode != GameModeType.Tutorial
                && ctr.Disp.GameMode == GameModeType.Hexplayer;
            var recursiveNodes = new List<HexaScript>();
            for (int i = 0; i < g.t.Length; i++)
            {
                var triple = g.t[i];
                // Entries with fewer than two numbers carry no location (value-only targets) and
                // get no cell here.
                if (triple == null || triple.Length < 2)
                {
                    continue;
                }
                // The third element, when present, is the stored target value; a two-element entry
                // is a location with no value.
                var storedVal = triple.Length >= 3 ? (int?) triple[2] : null;
                // See FieldValueWhenApplyingTarget: with pre-filling, target 0 stays empty and
                // later targets show a value only when it counts as required.
                var fieldVal = FieldValueWhenApplyingTarget(i, storedVal, playFillTargets, g);
                if (playFillTargets)
                {
                    var state = i == 0 ? HexaState.TargetMutable : HexaState.FutureTarget;
                    SetTarget(triple[0], triple[1], fieldVal, state);
                }
                else
                {
                    // Outside pre-filled play, a target that shows a value becomes a fixed Target,
                    // while an empty one stays TargetMutable so a value can be entered into it.
                    SetTarget(triple[0], triple[1], fieldVal,
                        fieldVal != null ? HexaState.Target : HexaState.TargetMutable);
                }
                recursiveNodes.Add(ha.GetObj(triple[0], triple[1]));
            }

            // Each source entry is [x, y, value], and all three are used without a length check.
            var sourceNodes = new List<HexaScript>();
            foreach (var src in g.s)
            {
                SetSource(src[0], src[1], src[2]);
                sourceNodes.Add(ha.GetObj(src[0], src[1]));
            }

            // The source cells are handed to the pair and connection helpers, and each cell
            // returned goes through ProcessCell, so status and grounding are evaluated once
            // sources and targets are in place.
            foreach (var sourceCell in HexaScriptHelper.FindConnectedHexasByPairList(
                HexaScriptHelper.FindConnectedPairs(sourceNodes)))
            {
                ProcessCell(sourceCell);
            }

            // UI refreshes run after the field is fully set up, so they read the new targets.
            ctr.RefreshGameMessageBar();
            AwardsBarController.EnsureOn(ctr.Disp)?.RefreshTargetChip();
            TargetInfoBarController.EnsureOn(ctr.Disp)?.RefreshCreatorTargetingWidgets();

            // In the creator, the choice field depends on the game settings, so it is rebuilt for
            // the new game.
            if (ctr.Disp != null && ctr.Disp.GameMode == GameModeType.Hexcreator)
            {
                ctr.RefreshChoiceFieldFromSettings();
            }
        }

        /// <summary>
        /// Switching into ValueOnly removes target states from the field, and drops located targets
        /// and the stored solution unless the previous targets were already value-only. Switching
        /// away from ValueOnly drops value-only targets, because they have no cells to carry over.
        /// </summary>
        public void SetCreatorTargetingMode(TargetingMode mode)
        {
            var previous = creatorTargetingMode;
            creatorTargetingMode = mode;
            if (g != null)
            {
                g.tm = mode;
            }

            if (mode == TargetingMode.ValueOnly)
            {
                ClearAllTargetCellsOnPlayField();
                // The targets count as value-only when the previous mode said so or when every
                // entry in g.t has length 1; in either case they are kept.
                bool wasValueOnly = previous == TargetingMode.ValueOnly || (g != null && IsAllValueOnlyTargets(g.t));
                if (!wasValueOnly && g != null)
                {
                    // g.sol is cleared together with the targets because a solution path is only
                    // meaningful for the targets it was written for.
                    g.t = Array.Empty<int[]>();
                    g.sol = null;
                }
            }
            else if (previous == TargetingMode.ValueOnly
                && g != null
                && IsAllValueOnlyTargets(g.t))
            {
                g.t = Array.Empty<int[]>();
                g.sol = null;
            }
        }

        /// <summary>
        /// Uebernimmt Zielvorgaben aus dem Creator-Statuszeilen-Eingabefeld direkt in das Spiel.
        /// </summary>
        public void ApplyCreatorValueOnlyTargetsFromText(string text)
        {
            if (g == null)
            {
                return;
            }
            if (creatorTargetingMode != TargetingMode.ValueOnly)
            {
                return;
            }
            var values = CreatorTargeting.ParseCommaSeparatedValues(text, g.Representation);
            g.t = CreatorTargeting.ToValueOnlyTargets(values);
            // Any stored solution belongs to the old targets, so it is dropped.
            g.sol = null;
        }

        /// <summary>
        /// Turns every target-state cell back into an ordinary cell: Set if it holds text,
        /// otherwise Empty. Grounding is reset as well, and the cell value is left untouched.
        /// </summary>
        private void ClearAllTargetCellsOnPlayField()
        {
            var data = ha?.data;
            if (data == null)
            {
                return;
            }
            foreach (var row in data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || !HexaScript.IsAnyTargetState(hex.MyState))
                    {
                        continue;
                    }
                    hex.MyState = string.IsNullOrEmpty(hex.Text)
                        ? HexaState.Empty
                        : HexaState.Set;
                    hex.IsGrounded = false;
                    hex.RefreshPresentation();
                }
            }
        }

        /// <summary>
        /// True only for a non-empty list in which every entry has exactly one element. For
        /// example, [[5],[8]] gives true, [[1,2,5]] gives false, and an empty list gives false.
        /// </summary>
        private static bool IsAllValueOnlyTargets(int[][] targets)
        {
            if (targets == null || targets.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null || targets[i].Length != 1)
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsValueOnlyTargetsGame()
        {
            return g != null && IsAllValueOnlyTargets(g.t);
        }

        /// <summary>
        /// Prueft, ob ein bestimmter Zielwert irgendwo als normale (nicht-Source) Zelle auf dem Spielfeld steht.
        /// Reine Wertvorgabe: kein Pfad, kein Ort von Belang.
        /// </summary>
        private bool ValueOnlyValueExistsOnField(int required)
        {
            var grid = ha ?? pf?.getHpArr();
            var data = grid?.data;
            if (data == null)
            {
                return false;
            }
            foreach (var row in data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || hex.MyState == HexaState.Source)
                    {
                        continue;
                    }
                    var cellValue = hex.GetValue();
                    if (cellValue.HasValue && cellValue.Value == required)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Erste Zielvorgabe-Index, deren Wert noch nicht auf dem Spielfeld steht.
        /// Sind alle Werte vorhanden, wird der letzte Index geliefert.
        /// </summary>
        private int FirstMissingValueOnlyTargetIndex()
        {
            if (g?.t == null || g.t.Length == 0)
            {
                return 0;
            }
            for (int i = 0; i < g.t.Length; i++)
            {
                // Targets without a required value never count as missing.
                if (g.HasRequiredTargetValue(i) && !ValueOnlyValueExistsOnField(g.getTargetValue(i)))
                {
                    return i;
                }
            }
            return g.t.Length - 1;
        }

        /// <summary>
        /// Synchronisiert <see cref="currentTargetIndex"/> und Ziel-Zellzustaende anhand der
        /// tatsaechlich auf dem Spielfeld vorhandenen Werte - fuer reine Wertvorgabe-Spiele.
        /// Zellen, die eine Wertvorgabe erfuellen, werden als erreicht markiert; erreichte Zellen,
        /// die keine Vorgabe mehr erfuellen, verlieren diesen Zustand.
        /// </summary>
        /// <param name="allowIntermediateBlink">Wenn true, wird fuer neu erreichte Vorgaben ein
        /// Zwischenblinken abgespielt, sofern noch keine Gesamtloesung steht.</param>
        private void SyncValueOnlyTargetProgressFromField(bool allowIntermediateBlink = false)
        {
            if (!IsValueOnlyTargetsGame())
            {
                return;
            }

            int previousIndex = currentTargetIndex;
            int newIndex = FirstMissingValueOnlyTargetIndex();
            // The index may move backwards when a value disappears from the field; previousIndex
            // is kept only to decide whether the chip needs a refresh.
            currentTargetIndex = newIndex;

            var claimed = new HashSet<HexaScript>();
            var newlyAchieved = new List<HexaScript>();
            // Several targets can be met by the same cell when their values are equal; the claimed
            // set holds each winning cell once, and a cell that is already TargetAchieved is not
            // reported as new.
            for (int i = 0; i < g.t.Length; i++)
            {
                var cell = FindValueOnlyWinningCell(i);
                if (cell == null)
                {
                    continue;
                }
                claimed.Add(cell);

                if (cell.MyState != HexaState.TargetAchieved)
                {
                    newlyAchieved.Add(cell);
                    cell.MyState = HexaState.TargetAchieved;
                    cell.IsGrounded = true;
                    cell.RefreshPresentation();
                }
            }

            // A cell still marked TargetAchieved that no target claims any more goes back to an
            // ordinary filled state, chosen from its current IsGrounded flag.
            bool anyRevoked = false;
            var grid = ha ?? pf?.getHpArr();
            if (grid?.data != null)
            {
                foreach (var row in grid.data)
                {
                    if (row == null)
                    {
                        continue;
                    }
                    foreach (var hex in row)
                    {
                        if (hex == null
                            || hex.MyState != HexaState.TargetAchieved
                            || claimed.Contains(hex))
                        {
                            continue;
                        }
                        anyRevoked = true;
                        hex.MyState = hex.IsGrounded ? HexaState.SetAndGrounded : HexaState.Set;
                        hex.RefreshPresentation();
                    }
                }
            }

            // Grounding is recomputed because setGroundedFlagGlobally uses TargetAchieved cells as
            // roots, so adding or revoking them changes what is grounded.
            if (newlyAchieved.Count > 0 || anyRevoked)
            {
                setGroundedFlagGlobally();
                ApplyPlayFieldTreatments(true);
            }

            if (currentTargetIndex != previousIndex || newlyAchieved.Count > 0 || anyRevoked)
            {
                AwardsBarController.EnsureOn(ctr?.Disp)?.RefreshTargetChip();
            }

            // Feedback je neu erreichter Wertvorgabe; nur wenn die Gesamtloesung NICHT
            // steht (deren Blinkmuster bleibt dem Spielende vorbehalten).
            if (allowIntermediateBlink && newlyAchieved.Count > 0 && !HasCompleteSolutionOnField())
            {
                if (ctr?.Disp?.MyUserConf?.MyGameSettings != null)
                {
                    var intermediateCell = newlyAchieved[newlyAchieved.Count - 1];
                    CalculatePathOfTargetCell(intermediateCell);
                    if (currentIntermediateBlinkCoroutine != null)
                    {
                        currentIntermediateBlinkCoroutine.Stop();
                        currentIntermediateBlinkCoroutine = null;
                    }
                    currentIntermediateBlinkCoroutine = EndOfGameCOR.GetInstance(ctr, null,
                        OnIntermediateTargetBlinkFinished, -1f,
                        intermediateCell.Path, intermediateCell,
                        ctr.Disp.MyUserConf.MyGameSettings, 3, false);
                    currentIntermediateBlinkCoroutine.Start();
                }
            }
        }

        /// <summary>
        /// Alle aktuell auf dem Spielfeld stehenden Zellen, die einer Wertvorgabe entsprechen.
        /// Genutzt fuer die Blinksequenz am Ende.
        /// </summary>
        private List<HexaScript> GetAllValueOnlyWinningCells()
        {
            var cells = new List<HexaScript>();
            if (!IsValueOnlyTargetsGame())
            {
                return cells;
            }
            for (int i = 0; i < g.t.Length; i++)
            {
                var cell = FindValueOnlyWinningCell(i);
                if (cell != null && !cells.Contains(cell))
                {
                    cells.Add(cell);
                }
            }
            return cells;
        }

        /// <summary>
        /// Wert, der beim Start einer Partie in eine Zielzelle geschrieben wird. Ohne Vorbefuellung
        /// bleibt es beim gespeicherten Wert. Mit Vorbefuellung bleibt das erste Ziel (Index 0) leer;
        /// die uebrigen erhalten ihren gespeicherten Wert nur, wenn dieser als Vorgabe gilt.
        /// </summary>
        internal static int? FieldValueWhenApplyingTarget(int targetIndex, int? storedValue,
            bool playFillTargets, Game game)
        {
            if (!playFillTargets)
            {
                return storedValue;
            }
            if (targetIndex == 0)
            {
                return null;
            }
            if (storedValue != null && game != null && game.HasRequiredTargetValue(targetIndex))
            {
                return storedValue;
            }
            return null;
        }

        // =========================================================================================
        // ====== methods for the setup
        private void SetTarget(int x, int y, int? value, HexaState state)
        {
            var hex = pf.getHpArr().GetObj(x, y);

            if (hex != null)
            {
                // A null value writes an empty string, which leaves the target open for entry.
                hex.Text = value != null ? NumberSet.FormatActive((int) value) : "";
                hex.MyState = state;
                if (state == HexaState.FutureTarget || state == HexaState.Target || state == HexaState.TargetAchieved)
                {
                    hex.IsGrounded = state == HexaState.TargetAchieved;
                }
            }
        }

        /// <summary>
        /// Writes the value in the active number representation; the cell's grounding is set later
        /// by the grounding pass.
        /// </summary>
        private void SetSource(int x, int y, int value)
        {
            var hex = pf.getHpArr().GetObj(x, y);

            if (hex != null)
            {
                hex.Text = NumberSet.FormatActive(value);
                hex.MyState = HexaState.Source;
            }
        }

        // =========================================================================================
        private bool trySetGroundedRecursively(HexaScript hex)
        {
            var pl = hex.GetAssociatedPairList();
            var somethingSet = false;
            foreach (var hp in pl)
            {
                if (hp.IsGrounded())
                {
                    somethingSet = true;
                    break;
                }
            }

            if (!somethingSet)
            {
                return false;
            }

            // wichtig zu prüfen, da sich rekursiv das Feld eh tangieren kann.
            if (HexaScript.IsAnyTargetState(hex.MyState) || hex.IsOpenWritableTargetCell())
            {
                hex.IsGrounded = true;
                if (hex.MyState != HexaState.FutureTarget && hex.MyState != HexaState.TargetAchieved
                    && hex.MyState != HexaState.Target)
                {
                    hex.MyState = HexaState.TargetMutable;
                }
            }
            else
            {
                hex.MyState = HexaState.SetAndGrounded;
                hex.IsGrounded = true;
            }

            foreach (var hp in pl)
            {
                if (!hp.as1.IsGrounded && !string.IsNullOrEmpty(hp.as1.Text))
                {
                    trySetGroundedRecursively(hp.as1);
                }
                if (!hp.as2.IsGrounded && !string.IsNullOrEmpty(hp.as2.Text))
                {
                    trySetGroundedRecursively(hp.as2);
                }
            }

            return true;
        }

        /// <summary>
        /// Formats items as "{a,b,c}" using each item's ToString; an empty collection gives "{}".
        /// </summary>
        public string Collection2String(ICollection<HexaScript> lst)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            string ch = "";
            foreach (var i in lst)
            {
                sb.Append(ch).Append(i.ToString());
                ch = ",";
            }
            return sb.Append("}").ToString();
        }

        /// <summary>
        /// Same format as the HexaScript overload, for pairs.
        /// </summary>
        public string Collection2String(ICollection<HexaPair> lst)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            string ch = "";
            foreach (var i in lst)
            {
                sb.Append(ch).Append(i.ToString());
                ch = ",";
            }
            return sb.Append("}").ToString();
        }

        /// <summary>
        /// Sets the grounded property of all fields on the playfield and - based on that - the strong state.
        /// </summary>
        private void setGroundedFlagGlobally()
        {
            var allFilledCells = new SortedSet<HexaScript>();
            var currentGeneration = new SortedSet<HexaScript>();
            foreach (var hexRow in ha.data)
            {
                if (hexRow != null)
                {
                    foreach (var hexa in hexRow)
                    {
                        if (hexa != null)
                        {
                            // Filled cells without an arithmetic error are candidates. The else
                            // branch only sees cells that failed that test, and seeds sources,
                            // achieved targets and fixed targets that CountsAsTripleBase as the
                            // first grounded generation.
                            if (hexa.IsSet() && hexa.MyState != HexaState.Error)
                            {
                                allFilledCells.Add(hexa);
                            } 
                            else if (hexa.MyState == HexaState.Source || hexa.MyState == HexaState.TargetAchieved
                                || (hexa.MyState == HexaState.Target && hexa.CountsAsTripleBase()))
                            {
                                currentGeneration.Add(hexa);
                                hexa.IsGrounded = true;
                            }
                        }
                    }
                }
            }

            var visitedCells = new SortedSet<HexaScript>();
            var nextGenPairs = new HashSet<HexaPair>();
            int i = 1;
            // The loop runs at least once, even with no roots. Each round adds the current
            // generation to the visited set and takes the next generation from candidate cells
            // linked by the new pairs. It stops when a round yields no new cells.
            do
            {
                nextGenPairs = HexaScriptHelper.FindConnectedPairsByOptAndMandSet(
                    visitedCells, currentGeneration);
                foreach (var s in currentGeneration)
                {
                    visitedCells.Add(s);
                }
                currentGeneration = HexaScriptHelper.FindRemoveCellsConnectedByPairs(
                    allFilledCells, nextGenPairs);
                i++;
            } while (currentGeneration.Count > 0);

            // Cells reached in the search are grounded. Sources and achieved targets keep their
            // own states; any other target-like cell becomes TargetMutable, and everything else
            // becomes SetAndGrounded.
            foreach (var hexa in visitedCells)
            {
                if (hexa.MyState != HexaState.Source && hexa.MyState != HexaState.TargetAchieved)
                {
                    hexa.IsGrounded = true;
                    if (hexa.MyState != HexaState.FutureTarget && hexa.MyState != HexaState.TargetAchieved
                        && hexa.MyState != HexaState.Target)
                    {
                        if (HexaScript.IsAnyTargetState(hexa.MyState) || hexa.IsOpenWritableTargetCell())
                        {
                            hexa.MyState = HexaState.TargetMutable;
                        }
                        else
                        {
                            hexa.MyState = HexaState.SetAndGrounded;
                        }
                    }
                }
            }

            // The state for baseless filled cells depends on settings and play mode; this is how
            // an ungrounded value can show as an error.
            var settings = TryGameSettings();
            bool playLike = ctr?.Disp?.IsPlayLikeMode == true;
            var ungroundedFilled = PlayFieldPresentation.UngroundedFilledState(settings, playLike);
            // Cells still in allFilledCells were never reached from a root and are treated as
            // ungrounded.
            foreach (var hexa in allFilledCells)
            {
                hexa.IsGrounded = false;
                // Fixed and waiting targets keep their state. An achieved target stays grounded
                // while it holds text, so a reached target never loses its grounding here.
                if (hexa.MyState == HexaState.Target || hexa.MyState == HexaState.FutureTarget
                    || hexa.MyState == HexaState.TargetAchieved)
                {
                    if (hexa.MyState == HexaState.TargetAchieved && !string.IsNullOrEmpty(hexa.Text))
                    {
                        hexa.IsGrounded = true;
                    }
                    continue;
                }

                // Editable targets stay targets. When baseless cells are shown as errors, an
                // editable target gets TargetMutableError instead of plain Error.
                if (hexa.MyState == HexaState.TargetMutable || hexa.IsOpenWritableTargetCell())
                {
                    hexa.MyState = ungroundedFilled == HexaState.Error
                        ? HexaState.TargetMutableError
                        : HexaState.TargetMutable;
                    continue;
                }

                hexa.MyState = ungroundedFilled;
            }
        }

        private void debugLogAllSets(string mark,
            SortedSet<HexaScript> prevLevelsInclLastLevelSet,
            SortedSet<HexaScript> lastLevelSet,
            SortedSet<HexaScript> newLevelSet,
            SortedSet<HexaScript> candidateSet)
        { }

        /// <summary>
        /// trys to calculate a path of cells starting from the source cells to the target cell with the following conditions:
        /// 
        /// + all cells on the path are filled and validly computed (by the impl algorithm)
        /// + all cells on the path are connected
        /// 
        /// this is the base for deciding wheter there is a solution and step by step walkthroughs
        /// </summary>
        /// <param name="targetCell">The target cell the path leads to.</param>
        public void CalculatePathOfTargetCell(HexaScript targetCell)
        {
            var fixedCells = new SortedSet<HexaScript>();
            var lastLevelSet = new SortedSet<HexaScript>();
            var newLevelSet = new SortedSet<HexaScript>();
            var candidateSet = new SortedSet<HexaScript>();

            // init LevelsInclLastLevelSet, LastLevelSet and TmpCandidateSet:
            // the sources start the levels, all other filled cells are candidates

            for (int row = 0; row < pf.getHpArr().data.Length; row++)
            {
                for (int col = 0; col < pf.getHpArr().data[row].Length; col++)
                {
                    var hex = pf.getHpArr().data[row][col];
                    // Error and FutureTarget cells take no part. An empty editable target is still
                    // a candidate, so the current target can be reached before a value is typed
                    // into it.
                    if (hex != null && hex.MyState != HexaState.Error && hex.MyState != HexaState.FutureTarget)
                    {
                        var isEditableTarget = hex.MyState == HexaState.TargetMutable
                            || (hex.MyState == HexaState.Target && !hex.GetValue().HasValue);
                        if (hex.GetValue() != null || isEditableTarget)
                        {
                            if (hex.MyState == HexaState.Source)
                            {
                                lastLevelSet.Add(hex);
                                fixedCells.Add(hex);
                                hex.Lev = 0;
                            }
                            else
                            {
                                candidateSet.Add(hex);
                                hex.Lev = -1;
                            }
                            // Source paths are cleared and never given the source itself, so all
                            // paths built from them contain only non-source cells.
                            hex.Path.Clear();
                        }
                    }
                }
            }
            debugLogAllSets("initialisiert", fixedCells, lastLevelSet, newLevelSet, candidateSet);


            int newLevelNr = 1;
            do
            {
                addNewLevelWithPaths(fixedCells, lastLevelSet, newLevelSet, candidateSet, newLevelNr);

                // The search ends as soon as the target is placed on a level; its Path then holds
                // the shortest chain found.
                if (newLevelSet.Contains(targetCell))
                {
                    // we found a solution and are finished
                    return;
                }
                // The new level becomes the last level and joins the fixed set. The loop stops
                // when a round adds nothing or no candidates are left; an unreachable target
                // leaves the method without error.
                lastLevelSet.Clear();
                fixedCells.UnionWith(newLevelSet);
                lastLevelSet.UnionWith(newLevelSet);
                newLevelSet.Clear();
                debugLogAllSets("Level " + newLevelNr + " processed", fixedCells, lastLevelSet, newLevelSet, candidateSet);
                newLevelNr++;
            } while (lastLevelSet.Count > 0 && candidateSet.Count > 0);
            return;
        }
        /// <summary>
        /// Sorts the path of the cell by level and calculates its complexity.
        /// </summary>
        /// <param name="hex">The cell whose path is sorted.</param>
        /// <returns>The complexuty of the path</returns>
        public int SortPathCalculateComplexity(HexaScript hex)
        {
            if (hex == null || hex.Path == null)
            {
                return 0;
            }

            // Convert to SortedSet with comparer for proper ordering
            var sortedPath = new SortedSet<HexaScript>(hex.Path, new HexaScriptLevelComparer());

            // Replace the original path with the sorted set
            hex.Path = sortedPath;

            // Dictionary to count occurrences of each level value
            var levelCounts = new Dictionary<int, int>();
            
            // Count occurrences of each level value
            foreach (HexaScript element in hex.Path)
            {
                if (!levelCounts.ContainsKey(element.Lev))
                {
                    levelCounts[element.Lev] = 0;
                }
                levelCounts[element.Lev]++;
            }
            
            // Calculate complexity using telescopic sum formula
            int complexity = 0;
            
            foreach (int m in levelCounts.Keys)
            {
                int vm = levelCounts[m];
                // Telescopic sum: sum from 1 to vm = vm*(vm+1)/2
                complexity += vm * (vm + 1) / 2;
            }
            
            return complexity;
        }


        /// <summary>
        /// This method adds a new level of candidates.
        /// Only cells are added to the set if there are two cells connected with them, whereby one of them is in the lastlevelset
        /// and the other is in the set including prev levels and the last level.
        /// 
        /// 
        /// if there are multiple pairs fullfilling that, the path with the smallest number of cells is taken.
        /// 
        /// 
        /// if the cell value is not allowed or no such pair exists, the candidate
        /// is kept looking for valid new level pairs in the next iteration. 
        /// 
        /// </summary>
        private void addNewLevelWithPaths(SortedSet<HexaScript> prevLevelsInclLastLevelSet, SortedSet<HexaScript> lastLevelSet, SortedSet<HexaScript> newLevelSet, SortedSet<HexaScript> candidateSet, int newLevelNr)
        {
            foreach (var hex in candidateSet)
            {
                int? hexValue = hex.GetValue();
                // A candidate with a disallowed value is skipped but stays a candidate; it still
                // cannot join later, because its value does not change during the search.
                if (hexValue != null && !MyGameSettings.IsAllowedCellValue((int) hexValue))
                {
                    continue;
                }
                var pathListToTest = new List<SortedSet<HexaScript>>();
                foreach (var pair in hex.GetAssociatedPairList())
                {
                    // The condition accepts a pair in either orientation. Because the last level
                    // is also in prevLevelsInclLastLevelSet, two partners from the last level both
                    // qualify.
                    if (lastLevelSet.Contains(pair.as1) && prevLevelsInclLastLevelSet.Contains(pair.as2)
                        ||
                       prevLevelsInclLastLevelSet.Contains(pair.as1) && lastLevelSet.Contains(pair.as2))
                    {
                        var pathTest = new SortedSet<HexaScript>();
                        pathTest.UnionWith(pair.as1.Path);
                        pathTest.UnionWith(pair.as2.Path);
                        pathTest.Add(hex);
                        pathListToTest.Add(pathTest);
                    }
                }
                if (pathListToTest.Count > 0)
                {
                    SortedSet<HexaScript> minPath = null;
                    int minLen = Int32.MaxValue;
                    // The strict less-than keeps the first shortest path found when several paths
                    // have equal length.
                    foreach (var testPath in pathListToTest)
                    {
                        if (testPath.Count < minLen)
                        {
                            minPath = testPath;
                            minLen = testPath.Count;
                        }
                    }
                    hex.Lev = newLevelNr;
                    hex.Path.UnionWith(minPath);
                    newLevelSet.Add(hex);
                }
            }
            // Removal happens after the loop because a set cannot change while it is being
            // enumerated. It also means cells added on this level cannot serve as parents on the
            // same level.
            candidateSet.ExceptWith(newLevelSet); // remove new items from candidates
        }

        /// <summary>
        /// Without settings, any value passes the allowed check. Example: implied 8 with required 8
        /// gives true; implied 8 with no required value gives true if 8 is allowed; implied 9 with
        /// required 8 gives false.
        /// </summary>
        public static bool IsValidImpliedTargetValue(
            int implied,
            bool hasRequiredTargetValue,
            int requiredTargetValue,
            GameSettings settings)
        {
            if (settings != null && !settings.IsAllowedCellValue(implied))
            {
                return false;
            }
            if (!hasRequiredTargetValue)
            {
                return true;
            }
            return implied == requiredTargetValue;
        }

        /// <summary>
        /// Eindeutigen impliziten Wert einer dreieckbasierten Targetzelle
        /// berechnen, ohne die Zelle zu veraendern. True nur wenn alle Paare dieselbe Wertsumme ergeben.
        /// reachableFromGrounded nur wenn zusaetzlich ein Paar aus gegrundeten Zellen besteht.
        /// </summary>
        public static bool TryGetUniqueImpliedThreeGroupValue(
            HexaScript cell,
            GameSettings settings,
            out int implied,
            out bool reachableFromGrounded)
        {
            implied = 0;
            reachableFromGrounded = false;
            if (cell == null)
            {
                return false;
            }

            var pairs = cell.GetAssociatedPairList();
            if (pairs == null || pairs.Count == 0)
            {
                return false;
            }

            int? uniqueImplied = null;
            foreach (var pair in pairs)
            {
                int? sum = pair.GetAssociatedValue();
                if (sum == null)
                {
                    return false;
                }
                if (settings != null && !settings.IsAllowedCellValue((int) sum))
                {
                    return false;
                }
                if (uniqueImplied == null)
                {
                    uniqueImplied = (int) sum;
                }
                else if (uniqueImplied != (int) sum)
                {
                    return false;
                }

                if (PairIsGroundedOrSource(pair))
                {
                    reachableFromGrounded = true;
                }
            }

            if (uniqueImplied == null)
            {
                return false;
            }

            implied = uniqueImplied.Value;
            return true;
        }

        /// <summary>
        /// Both cells of the pair must be grounded, a source, or an achieved target.
        /// </summary>
        private static bool PairIsGroundedOrSource(HexaPair pair)
        {
            return pair != null
                && CellIsGroundedOrSource(pair.as1)
                && CellIsGroundedOrSource(pair.as2);
        }

        private static bool CellIsGroundedOrSource(HexaScript hex)
        {
            return hex != null && (hex.IsGrounded
                || hex.MyState == HexaState.Source || hex.MyState == HexaState.TargetAchieved);
        }

        /// <summary>
        /// Liefert die aktuelle Zielzelle, wenn sie leer, beschreibbar und nicht gesperrt ist und ihr Wert
        /// sich eindeutig und gueltig aus gegrundeten Nachbarn ergibt; sonst null.
        /// Nur im regulaeren Spielmodus ausserhalb der Loesungsanzeige.
        /// </summary>
        public HexaScript GetReadyAutoFocusTarget()
        {
            if (showSolutionMode)
            {
                return null;
            }
            if (ctr?.Disp != null && ctr.Disp.GameMode != GameModeType.Hexplayer)
            {
                return null;
            }
            if (g == null || !g.HasTargetLocation(currentTargetIndex))
            {
                return null;
            }

            var target = GetCurrentTargetCell();
            if (target == null || !string.IsNullOrEmpty(target.Text))
            {
                return null;
            }

            if (target.IsStrictConstructionLocked)
            {
                return null;
            }
            if (!target.IsOpenWritableTargetCell()
                && target.MyState != HexaState.TargetMutable)
            {
                return null;
            }

            bool hasRequired = g.HasRequiredTargetValue(currentTargetIndex);
            int requiredTargetValue = hasRequired ? g.getTargetValue(currentTargetIndex) : 0;
            var settings = TryGameSettings();

            if (!TryGetUniqueImpliedThreeGroupValue(target, settings, out var implied, out var reachableFromGrounded))
            {
                return null;
            }
            if (!reachableFromGrounded)
            {
                return null;
            }
            if (!IsValidImpliedTargetValue(implied, hasRequired, requiredTargetValue, settings))
            {
                return null;
            }

            return target;
        }

        /// <summary>
        /// Focuses the cell only when GetReadyAutoFocusTarget returns one; otherwise nothing
        /// happens.
        /// </summary>
        private void TryAutoFocusReadyTarget()
        {
            var target = GetReadyAutoFocusTarget();
            if (target == null)
            {
                return;
            }
            ctr?.MyUserEventMachine?.DoFocusPlayFieldCell(target);
        }

        private bool hasValidSolutionOnField()
        {
            return hasValidSolutionOnField(currentTargetIndex);
        }

        /// <summary>
        /// A located target counts as solved when its cell holds a value equal to any required
        /// value, allowed by the settings, and supported by grounded pairs through
        /// CellHasValidFibImplication. An index out of range, or a game without targets, gives
        /// false.
        /// </summary>
        private bool hasValidSolutionOnField(int tIdx)
        {
            if (!g.TargetExists())
            {
                return false;
            }

            if (tIdx < 0 || tIdx >= g.t.Length)
            {
                return false;
            }

            if (!g.HasTargetLocation(tIdx))
            {
                // Wertvorgabe-Modus: das Ziel ist nicht an einen Ort gebunden - erfuellt ist es,
                // sobald irgendeine begruendete (nicht-Source) Zelle den vorgegebenen Wert traegt.
                return FindValueOnlyWinningCell(tIdx) != null;
            }

            var t = g.t[tIdx];
            var hex = pf.getHpArr().GetObj(t[0], t[1]);
            if (hex == null)
            {
                return false;
            }
            var val = hex.GetValue();
            if (val == null)
            {
                return false;
            }
            int cellValue = (int) val;
            if (g.HasRequiredTargetValue(tIdx) && val != g.getTargetValue(tIdx))
            {
                return false;
            }
            var settings = ctr?.Disp?.MyUserConf?.MyGameSettings;
            if (settings != null && !settings.IsAllowedCellValue(cellValue))
            {
                return false;
            }
            return CellHasValidFibImplication(hex, cellValue, settings);
        }

        /// <summary>
        /// Sucht in Wertvorgabe-Spielen eine nicht-Source Zelle mit genau dem vorgegebenen Wert,
        /// deren Wert sich aus gegrundeten Nachbarpaaren ergibt.
        /// </summary>
        private HexaScript FindValueOnlyWinningCell()
        {
            return FindValueOnlyWinningCell(currentTargetIndex);
        }

        /// <summary>
        /// Scans rows in order and returns the first matching non-source cell, so with duplicate
        /// values the earliest cell wins. A required value that the settings forbid can never be
        /// won, so the result is null.
        /// </summary>
        private HexaScript FindValueOnlyWinningCell(int tIdx)
        {
            if (g == null || !g.HasRequiredTargetValue(tIdx))
            {
                return null;
            }
            int targetValue = g.getTargetValue(tIdx);
            var settings = ctr?.Disp?.MyUserConf?.MyGameSettings;
            if (settings != null && !settings.IsAllowedCellValue(targetValue))
            {
                return null;
            }
            var grid = ha ?? pf?.getHpArr();
            var data = grid?.data;
            if (data == null)
            {
                return null;
            }
            foreach (var row in data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || hex.MyState == HexaState.Source)
                    {
                        continue;
                    }
                    var cv = hex.GetValue();
                    if (cv != null && cv == targetValue
                        && CellHasValidFibImplication(hex, targetValue, settings))
                    {
                        return hex;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Prueft, ob der geforderte Wert der Zelle von mindestens einem Paar gegrundeter Nachbarn
        /// getragen wird und kein solches Paar einen anderen Wert ergibt.
        /// </summary>
        /// <param name="cell">Die zu pruefende Zelle.</param>
        /// <param name="requiredValue">Der geforderte Wert.</param>
        /// <returns>True, wenn der Wert gueltig begruendet ist.</returns>
        private static bool CellHasValidFibImplication(
            HexaScript cell, int requiredValue, GameSettings settings)
        {
            bool groundedOrSource(HexaScript hex) => hex.IsGrounded
                || hex.MyState == HexaState.Source || hex.MyState == HexaState.TargetAchieved;

            if (cell == null || cell.MyFieldScript == null)
            {
                return false;
            }

            var pairs = cell.GetAssociatedPairList();
            if (pairs == null)
            {
                return false;
            }

            bool found = false;
            foreach (var pair in pairs)
            {
                if (groundedOrSource(pair.as1) && groundedOrSource(pair.as2))
                {
                    int? sum = pair.GetAssociatedValue();
                    // When a pair yields no sum, its equation is checked against the required
                    // value instead, so a pair that cannot produce a value can still confirm or
                    // reject it.
                    if (sum == null)
                    {
                        if (settings != null && !settings.IsAllowedCellValue(requiredValue))
                        {
                            return false;
                        }
                        if (!pair.AssociatedEquationHolds(requiredValue))
                        {
                            return false;
                        }
                        found = true;
                        continue;
                    }
                    if (IsValidImpliedTargetValue((int) sum, true, requiredValue, settings))
                    {
                        found = true;
                        continue;
                    }
                    return false;
                }
            }
            return found;
        }

        /// <summary>
        /// The creator never finishes a game. Value-only games need every target met at once, while
        /// located targets are checked one at a time at currentTargetIndex.
        /// </summary>
        private bool checkEndOfGame()
        {
            if (ctr == null || ctr.Disp == null || ctr.Disp.GameMode == GameModeType.Hexcreator)
            {
                return false;
            }
            if (IsValueOnlyTargetsGame())
            {
                return HasCompleteSolutionOnField();
            }
            return hasValidSolutionOnField();
        }

        /// <summary>
        /// Prueft ob auf dem Spielfeld eine vollstaendige Loesung vorliegt und schreibt die
        /// Pfadzellen aller Zielvorgaben (sol) ins Spiel.
        /// </summary>
        public bool CheckSolutionAndWriteToGame()
        {
            // g.sol is cleared first, so any early false return leaves the game without a stale
            // solution.
            g.sol = null;
            if (!HasCompleteSolutionOnField())
            {
                return false;
            }

            var solList = new List<int[]>();
            var seen = new HashSet<(int, int)>();
            // Each target's path is rebuilt and sorted by level before it is appended. Cells
            // shared between targets are written once, at the position where they first appear.
            for (int i = 0; i < g.t.Length; i++)
            {
                var tc = GetTargetCell(i);
                if (tc == null)
                {
                    return false;
                }
                CalculatePathOfTargetCell(tc);
                SortPathCalculateComplexity(tc);
                AppendPathCells(tc, solList, seen);
            }

            g.sol = solList.ToArray();
            return true;
        }

        /// <summary>
        /// Appends [x, y, value] for each path cell that holds a value, skipping coordinates
        /// already in seen; a null target, path, list or set does nothing.
        /// </summary>
        private static void AppendPathCells(
            HexaScript target,
            List<int[]> solList,
            HashSet<(int, int)> seen)
        {
            if (target?.Path == null || solList == null || seen == null)
            {
                return;
            }
            foreach (var hex in target.Path)
            {
                var val = hex.GetValue();
                if (val == null)
                {
                    continue;
                }
                if (!seen.Add((hex.X, hex.Y)))
                {
                    continue;
                }
                solList.Add(new[] { hex.X, hex.Y, (int) val });
            }
        }

        private HexaScript GetCurrentTargetCell()
        {
            return GetTargetCell(currentTargetIndex);
        }

        /// <summary>
        /// For a target without a location, the cell is whichever field cell currently meets it, or
        /// null.
        /// </summary>
        private HexaScript GetTargetCell(int tIdx)
        {
            if (g == null || !g.TargetExists() || pf == null)
            {
                return null;
            }
            if (tIdx < 0 || tIdx >= g.t.Length)
            {
                return null;
            }
            if (!g.HasTargetLocation(tIdx))
            {
                return FindValueOnlyWinningCell(tIdx);
            }
            var t = g.t[tIdx];
            if (t == null || t.Length < 2)
            {
                return null;
            }
            return pf.getHpArr()?.GetObj(t[0], t[1]);
        }

        /// <summary>
        /// Lists located target cells in target order without duplicates; value-only entries are
        /// skipped.
        /// </summary>
        internal List<HexaScript> GetAllLocatedTargetCells()
        {
            var result = new List<HexaScript>();
            if (g?.t == null || pf == null)
            {
                return result;
            }
            ICellGrid<HexaScript> grid = pf.getHpArr();
            if (grid == null)
            {
                return result;
            }
            for (int i = 0; i < g.t.Length; i++)
            {
                if (!g.HasTargetLocation(i))
                {
                    continue;
                }
                var t = g.t[i];
                var hex = grid.GetObj(t[0], t[1]);
                if (hex != null && !result.Contains(hex))
                {
                    result.Add(hex);
                }
            }
            return result;
        }

        /// <summary>
        /// Each entry is [x, y, value]. Sources, waiting targets and achieved targets are never
        /// overwritten. A fixed Target is overwritten only when the game has no required target
        /// value, and then becomes TargetMutable. Only the last cell written goes through
        /// ProcessCell, which rechecks it and its connected cells and regrounds the whole field;
        /// when nothing is written, only grounding is recomputed.
        /// </summary>
        public void ApplySolutionCellsToPlayField(int[][] solCells)
        {
            if (solCells == null)
            {
                return;
            }
            var grid = ha;
            if (grid == null)
            {
                return;
            }
            HexaScript lastCell = null;
            foreach (var cell in solCells)
            {
                if (cell == null || cell.Length < 3)
                {
                    continue;
                }
                var hex = grid.GetObj(cell[0], cell[1]);
                if (hex == null)
                {
                    continue;
                }
                if (hex.MyState == HexaState.Source
                    || hex.MyState == HexaState.FutureTarget
                    || hex.MyState == HexaState.TargetAchieved)
                {
                    continue;
                }
                if (hex.MyState == HexaState.Target)
                {
                    if (g == null || !g.HasRequiredTargetValue())
                    {
                        hex.Text = NumberSet.FormatActive(cell[2]);
                        hex.MyState = HexaState.TargetMutable;
                        lastCell = hex;
                    }
                    continue;
                }
                if (hex.MyState == HexaState.TargetMutable)
                {
                    hex.Text = NumberSet.FormatActive(cell[2]);
                    hex.MyState = HexaState.TargetMutable;
                    lastCell = hex;
                    continue;
                }
                hex.Text = NumberSet.FormatActive(cell[2]);
                hex.MyState = HexaState.Set;
                lastCell = hex;
            }
            if (lastCell != null)
            {
                ProcessCell(lastCell);
            }
            else
            {
                setGroundedFlagGlobally();
            }
        }

        /// <summary>
        /// Zeigt die im Spiel hinterlegte Loesung statisch auf dem Spielfeld an.
        /// </summary>
        public void EnterShowSolutionMode()
        {
            if (g?.sol == null || g.sol.Length == 0)
            {
                return;
            }

            ClearPlayerSetCellValues();

            ApplySolutionCellsToPlayField(g.sol);

            if (g.t != null)
            {
                for (int i = 0; i < g.t.Length; i++)
                {
                    var t = g.t[i];
                    if (t == null || t.Length < 3)
                    {
                        continue;
                    }
                    var hex = ha?.GetObj(t[0], t[1]);
                    if (hex == null)
                    {
                        continue;
                    }
                    hex.Text = NumberSet.FormatActive(t[2]);
                    if (hex.MyState == HexaState.TargetMutable
                        || hex.MyState == HexaState.FutureTarget
                        || hex.MyState == HexaState.TargetAchieved)
                    {
                        hex.MyState = HexaState.Target;
                    }

                    hex.RefreshPresentation();
                }
            }

            if (g.TargetExists() && !g.HasTargetLocation())
            {
                var refCell = FindValueOnlyWinningCell();
                if (refCell != null)
                {
                    refCell.MyState = HexaState.Target;
                    refCell.RefreshPresentation();
                }
            }

            showSolutionMode = true;
            LockAllPlayFieldCellsForShowSolution();
        }

        /// <summary>
        /// Every cell for which IsSet is true loses its text and grounding. Editable targets stay
        /// TargetMutable, so they remain targets after clearing.
        /// </summary>
        private void ClearPlayerSetCellValues()
        {
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || !hex.IsSet())
                    {
                        continue;
                    }
                    bool isMutableTarget = hex.MyState == HexaState.TargetMutable
                        || hex.IsOpenWritableTargetCell();
                    hex.Text = "";
                    hex.MyState = isMutableTarget ? HexaState.TargetMutable : HexaState.Empty;
                    hex.IsGrounded = false;
                }
            }
        }

        private void LockAllPlayFieldCellsForShowSolution()
        {
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    hex.IsStrictConstructionLocked = true;
                    hex.RefreshPresentation();
                }
            }
        }

        /// <summary>
        /// Only the flag is reset here; cell values and IsStrictConstructionLocked are left to
        /// later evaluation, such as ApplyPlayFieldTreatments clearing locks outside strict play.
        /// </summary>
        public void ExitShowSolutionMode()
        {
            showSolutionMode = false;
        }

        public bool HasValidSolutionOnField()
        {
            return hasValidSolutionOnField();
        }

        /// <summary>
        /// Wahr, wenn auf dem Spielfeld fuer ALLE Zielvorgaben eine gueltige Spielfeldlage besteht.
        /// </summary>
        public bool HasCompleteSolutionOnField()
        {
            if (g == null || !g.TargetExists())
            {
                return false;
            }
            for (int i = 0; i < g.t.Length; i++)
            {
                if (!hasValidSolutionOnField(i))
                {
                    return false;
                }
            }
            return true;
        }

        public bool HasStateCellsOnField()
        {
            var st = CollectStateCellsFromPlayField();
            return st != null && st.Length > 0;
        }

        /// <summary>
        /// Collects [x, y, value] for player-entered cells. Sources, waiting targets and achieved
        /// located targets are excluded. Fixed Target cells are included only in creator state,
        /// meaning targets exist but carry no required value.
        /// </summary>
        public int[][] CollectStateCellsFromPlayField()
        {
            if (ha == null)
            {
                return Array.Empty<int[]>();
            }
            var lst = new List<int[]>();
            bool isCreatorState = g != null && g.TargetExists() && !g.HasRequiredTargetValue();
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    if (hex.MyState == HexaState.Source || hex.MyState == HexaState.FutureTarget)
                    {
                        continue;
                    }
                    // Erreichte Zielzelle mit festem Ort gehoert nicht zum Stand.
                    if (hex.MyState == HexaState.TargetAchieved && IsLocatedTargetCell(hex))
                    {
                        continue;
                    }
                    if (hex.MyState == HexaState.Target && !isCreatorState)
                    {
                        continue;
                    }
                    if ((HexaScript.IsAnyTargetState(hex.MyState)) && isCreatorState)
                    {
                        if (hex.GetValue() == null)
                        {
                            continue;
                        }
                    }
                    int? value = hex.GetValue();
                    if (value == null)
                    {
                        continue;
                    }
                    lst.Add(new[] { hex.X, hex.Y, (int) value });
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Matches the cell's coordinates against each located target; value-only entries never
        /// match.
        /// </summary>
        private bool IsLocatedTargetCell(HexaScript cell)
        {
            if (cell == null || g?.t == null)
            {
                return false;
            }
            for (int i = 0; i < g.t.Length; i++)
            {
                if (!g.HasTargetLocation(i))
                {
                    continue;
                }
                var t = g.t[i];
                if (t[0] == cell.X && t[1] == cell.Y)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A complete solution is stored as sol and clears st. Otherwise the current entries are
        /// stored as st, or st becomes null when there are none.
        /// </summary>
        public void CaptureSolutionOrStateIntoCurrentGame()
        {
            if (g == null)
            {
                return;
            }
            if (CheckSolutionAndWriteToGame())
            {
                g.st = null;
                return;
            }
            var stCells = CollectStateCellsFromPlayField();
            g.st = stCells != null && stCells.Length > 0 ? stCells : null;
        }

        /// <summary>
        /// State entries use the same [x, y, value] format as solution entries, so they share one
        /// writer.
        /// </summary>
        public void ApplyStateCellsToPlayField(int[][] stCells)
        {
            ApplySolutionCellsToPlayField(stCells);
        }

        /// <summary>
        /// Uebernimmt Quellen und Zielvorgaben vom Spielfeld ins Spiel.
        /// Die originale Zielvorgabe-Reihenfolge geht dabei nicht verloren.
        /// </summary>
        public void SyncGameFromPlayField()
        {
            var sourceList = new List<int[]>();
            var targetList = new List<int[]>();
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    if (hex.MyState == HexaState.Source)
                    {
                        var v = hex.GetValue();
                        if (v != null)
                        {
                            sourceList.Add(new[] { hex.X, hex.Y, (int) v });
                        }
                        continue;
                    }

                    if (HexaScript.IsAnyTargetState(hex.MyState)
                        && creatorTargetingMode != TargetingMode.ValueOnly)
                    {
                        var v = hex.GetValue();
                        if (v == null)
                        {
                            targetList.Add(new[] { hex.X, hex.Y });
                        }
                        else
                        {
                            targetList.Add(new[] { hex.X, hex.Y, (int) v });
                        }
                    }
                }
            }
            g.s = sourceList.ToArray();

            g.tm = creatorTargetingMode;
            // In ValueOnly mode the field holds no target cells, so targets cannot come from it;
            // the existing value-only list is kept as is.
            if (creatorTargetingMode == TargetingMode.ValueOnly)
            {
                // Bestehende reine Wertvorgaben bleiben erhalten; alles andere wird geleert.
                if (g.t == null || !IsAllValueOnlyTargets(g.t))
                {
                    g.t = Array.Empty<int[]>();
                }
            }
            else
            {
                g.t = MergeTargetsPreservingOrder(g.t, targetList);
            }

            g.sol = null;
        }

        // Aktualisiert Zielvorgaben: behaelt die bisherige Reihenfolge der noch vorhandenen
        // Positionen und fuegt neue Positionen hinten an.
        internal static int[][] MergeTargetsPreservingOrder(
            int[][] previous,
            List<int[]> collected)
        {
            if (collected == null || collected.Count == 0)
            {
                return Array.Empty<int[]>();
            }
            var keyToEntry = new Dictionary<(int, int), int[]>();
            foreach (var entry in collected)
            {
                if (entry == null || entry.Length < 2)
                {
                    continue;
                }
                keyToEntry[(entry[0], entry[1])] = entry;
            }

            var merged = new List<int[]>();
            var seenKeys = new HashSet<(int, int)>();
            if (previous != null)
            {
                foreach (var entry in previous)
                {
                    if (entry == null || entry.Length < 2)
                    {
                        continue;
                    }
                    var key = (entry[0], entry[1]);
                    if (keyToEntry.TryGetValue(key, out var current) && seenKeys.Add(key))
                    {
                        merged.Add(current);
                    }
                }
            }

            foreach (var entry in collected)
            {
                if (entry == null || entry.Length < 2)
                {
                    continue;
                }
                var key = (entry[0], entry[1]);
                if (seenKeys.Add(key))
                {
                    merged.Add(entry);
                }
            }
            return merged.ToArray();
        }

        /// <summary>
        /// Includes every cell that yields a value, sources and targets included.
        /// </summary>
        public List<int> CollectPlayFieldIntegerValues()
        {
            var values = new List<int>();
            if (ha?.data == null)
            {
                return values;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    var value = hex.GetValue();
                    if (value != null)
                    {
                        values.Add(value.Value);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Every cell's text is parsed with the current representation before the switch, because
        /// afterwards the new spec would be used to parse text written in the old one. Text the old
        /// spec cannot parse is left unchanged. One ProcessCell run then reevaluates the field.
        /// </summary>
        public void ReformatPlayFieldTo(NumberRepresentation.Spec newSpec)
        {
            if (newSpec == null || ha?.data == null)
            {
                return;
            }
            var oldSpec = NumberRepresentation.Active;
            var numbered = new List<(HexaScript hex, int value)>();
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || string.IsNullOrEmpty(hex.Text))
                    {
                        continue;
                    }
                    if (oldSpec.TryParse(hex.Text, out var v))
                    {
                        numbered.Add((hex, v));
                    }
                }
            }

            // Erst die neue Darstellung aktiv setzen, dann schreiben -
            // so kann das aktive Spec waehrend des Schreibens nicht wechseln.
            NumberRepresentation.SetActive(newSpec);

            HexaScript last = null;
            foreach (var (hex, v) in numbered)
            {
                hex.Text = newSpec.Format(v);
                last = hex;
            }

            if (last != null)
            {
                ProcessCell(last);
            }
            else
            {
                setGroundedFlagGlobally();
            }
        }

        /// <summary>
        /// Leaving the game also refreshes the current target cell, whose presentation may depend
        /// on the main state.
        /// </summary>
        public void SetOuterGame()
        {
            ctr.Disp.SetMainState(MainStateType.OuterGame);
            RefreshTargetCellPresentation();
        }

        private void RefreshTargetCellPresentation()
        {
            if (g == null || !g.TargetExists() || pf == null)
            {
                return;
            }
            var target = GetCurrentTargetCell();
            target?.RefreshPresentation();
        }

        /// <summary>
        /// Only moves on to a new game from the outer-game state; in any other state this does
        /// nothing.
        /// </summary>
        public void SetNewGameWhenOuterGame()
        {
            var disp = ctr.Disp;
            if (disp.MainState == MainStateType.OuterGame)
            {
                disp.SetMainState(MainStateType.NewGame);
            }
        }

        /// <summary>
        /// Returns the cached overlay if one exists. Otherwise it reuses a child named
        /// "EndOfGameOverlay" under the dispatcher, adding the controller if it is missing, or
        /// creates the child. Init binds the new-game callback, and the overlay starts hidden until
        /// Show is called.
        /// </summary>
        private EndOfGameOverlayController EnsureEndOfGameOverlay()
        {
            if (currentEogOverlay != null)
            {
                return currentEogOverlay;
            }
            var existing = ctr.Disp.transform.Find("EndOfGameOverlay");
            EndOfGameOverlayController overlay;
            if (existing != null)
            {
                overlay = existing.GetComponent<EndOfGameOverlayController>();
                if (overlay == null)
                {
                    overlay = existing.gameObject.AddComponent<EndOfGameOverlayController>();
                }
            }
            else
            {
                var overlayGo = new GameObject("EndOfGameOverlay");
                // Passing false keeps the new object's local transform values under the dispatcher
                // rather than its world position.
                overlayGo.transform.SetParent(ctr.Disp.transform, false);
                overlay = overlayGo.AddComponent<EndOfGameOverlayController>();
            }
            overlay.Init(OnNewGameFromEndOfGame);
            overlay.Hide();
            currentEogOverlay = overlay;
            return overlay;
        }

        /// <summary>
        /// Stops audio, blinks and the overlay before requesting a new game, so nothing from the
        /// finished game keeps running.
        /// </summary>
        private void OnNewGameFromEndOfGame()
        {
            StopEndOfGameSequence();
            ctr.Disp.SetMainState(MainStateType.NewGame);
        }

        /// <summary>
        /// Safe to call repeatedly: coroutine fields are cleared after stopping, and the overlay is
        /// only hidden.
        /// </summary>
        public void StopEndOfGameSequence()
        {
            // Ein noch laufender Siegton verstummt
            ctr.Disp.GameAudioSCR?.StopSfx();
            if (currentEogCoroutine != null)
            {
                currentEogCoroutine.Stop();
                currentEogCoroutine = null;
            }
            if (currentIntermediateBlinkCoroutine != null)
            {
                currentIntermediateBlinkCoroutine.Stop();
                currentIntermediateBlinkCoroutine = null;
            }
            if (currentEogOverlay != null)
            {
                currentEogOverlay.Hide();
            }
            AwardsBarController.HideGallery(ctr.Disp);
        }

        /// <summary>
        /// Handles one edit. It exits early outside the game or in solution view. Otherwise it
        /// evaluates the edited cell and plays the move sound, then checks for a finished target. A
        /// finished intermediate target advances to the next one; the final one scores, archives
        /// and starts the end sequence.
        /// </summary>
        public void ProcessEvent()
        {
            if (ctr.Disp.MainState == MainStateType.OuterGame)
            {
                return;
            }
            if (showSolutionMode)
            {
                return;
            }

            // In the creator, state changes are written back into g before evaluation, so targets
            // and sources follow the field.
            if (ctr.Disp.GameMode == GameModeType.Hexcreator && ge.EventType == GameEventType.STATE_CHANGED)
            {
                SyncGameFromPlayField();
            }

            // The sound is reset before ProcessCell so an early return inside it leaves nothing to
            // play.
            pendingMoveSound = MoveSoundOutcome.None;
            ProcessCell(ge.PlayFieldObj);
            PlayMoveSoundIfNeeded();
            if (!TutorialGameLogicFreeze.ShouldFreeze(ctr?.Disp?.TutorialSession) && checkEndOfGame())
            {
                bool valueOnlyGame = IsValueOnlyTargetsGame();
                // Value-only games finish only when all targets are met, so the winning cell of
                // the last target is used as the path end.
                HexaScript target = valueOnlyGame
                    ? FindValueOnlyWinningCell(g.TargetCount - 1)
                    : GetCurrentTargetCell();
                if (target == null)
                {
                    return;
                }

                // A value-only winning cell is an ordinary cell, so it is marked as a fixed Target
                // for the end presentation.
                if (!g.HasTargetLocation(currentTargetIndex)
                    && target.MyState != HexaState.Target
                    && target.MyState != HexaState.TargetAchieved)
                {
                    target.MyState = HexaState.Target;
                    target.RefreshPresentation();
                }

                CalculatePathOfTargetCell(target);
                var cUser = SortPathCalculateComplexity(target);

                // Located targets before the last one only advance and move focus; scoring and the
                // end sequence run once, for the final target.
                if (!valueOnlyGame && currentTargetIndex < g.TargetCount - 1)
                {
                    PromoteCurrentTargetAndAdvance(target);
                    TryAutoFocusReadyTarget();
                    return;
                }

                var competitionActive = ctr.Disp.CompetitionSessionSCR != null
                    && ctr.Disp.CompetitionSessionSCR.IsActive;
                bool gameListActive = ctr.Disp.GameListSessionSCR != null
                    && ctr.Disp.GameListSessionSCR.IsActive;
                // Without an active game list the fanfare always plays; with one, the list
                // decides.
                bool playVictoryFanfare = !gameListActive
                    || GameList.ShouldPlayVictoryFanfare(true,
                        ctr.Disp.GameListSessionSCR.List,
                        ctr.Disp.GameListSessionSCR.CurrentIndex);

                // Im Listenmodus nur, wenn die Liste die Fanfare vorsieht
                if (playVictoryFanfare)
                {
                    ctr.Disp.GameAudioSCR?.PlayVictory();
                }
                // Scoring runs before the session routines start, so CheckSolutionAndWriteToGame
                // inside it has already written g.sol by then.
                AwardScoreAndArchive(cUser);

                if (competitionActive)
                {
                    ctr.Disp.StartCoroutine(
                        ctr.Disp.CompetitionSessionSCR.HandleSolveRoutine(g, cUser));
                }
                else if (gameListActive)
                {
                    ctr.Disp.StartCoroutine(
                        ctr.Disp.GameListSessionSCR.HandleSolveRoutine(g));
                }

                // Switching to OuterGame makes later ProcessEvent calls return at once.
                SetOuterGame();

                if (currentIntermediateBlinkCoroutine != null)
                {
                    currentIntermediateBlinkCoroutine.Stop();
                    currentIntermediateBlinkCoroutine = null;
                }

                // Listenmodus ohne Fanfare: nur kurzes Blinken, damit die Liste zuegig weitergeht.
                // Mit Fanfare richtet sich die Dauer nach deren Laenge.
                float endBlinkTime = gameListActive && !playVictoryFanfare
                    ? 0.35f
                    : (competitionActive || (gameListActive && playVictoryFanfare))
                        ? (ctr.Disp.GameAudioSCR?.VictoryFanfareDurationSeconds ?? GameAudioController.DefaultVictoryFanfareDurationSeconds)
                        : EndOfGameCOR.StandaloneVictoryLifetimeSeconds;
                var endOfGameTargets = valueOnlyGame ? GetAllValueOnlyWinningCells() : GetAllLocatedTargetCells();
                var cor = EndOfGameCOR.GetInstance(ctr, null, null, endBlinkTime,
                    target.Path, target, ctr.Disp.MyUserConf.MyGameSettings,
                    endOfGameTargets);
                currentEogCoroutine = cor;
                cor.Start();

                // Equivalent to: no competition, and either no list or a list that plays the
                // fanfare.
                bool showOverlay = !competitionActive
                    && (!gameListActive
                        || (gameListActive && playVictoryFanfare));
                if (showOverlay)
                {
                    EnsureEndOfGameOverlay().Show();
                }
            }
            else if (!TutorialGameLogicFreeze.ShouldFreeze(ctr?.Disp?.TutorialSession))
            {
                // Ist das Ziel bereit, wird es automatisch fokussiert.
                TryAutoFocusReadyTarget();
            }
        }

        /// <summary>
        /// The intermediate blink is created from the path as it stands now but started only after
        /// the field update. It is kept in currentIntermediateBlinkCoroutine so
        /// StopEndOfGameSequence and the final sequence can stop it.
        /// </summary>
        private void PromoteCurrentTargetAndAdvance(HexaScript achievedTarget)
        {
            // Zwischenblinken: zeigt den Weg zum erreichten Ziel, waehrend das naechste Ziel
            // bereits freigegeben wird.
            var intermediateCor = EndOfGameCOR.GetInstance(ctr, null, OnIntermediateTargetBlinkFinished, -1f,
                achievedTarget.Path, achievedTarget, ctr.Disp.MyUserConf.MyGameSettings, 3, false);
            currentIntermediateBlinkCoroutine = intermediateCor;

            // Erreichtes Ziel bleibt als erreicht markiert.
            achievedTarget.MyState = HexaState.TargetAchieved;
            achievedTarget.IsGrounded = true;
            achievedTarget.RefreshPresentation();

            // The next target, which waited as FutureTarget, is opened empty and editable. When
            // the index passes the end, no cell is touched.
            currentTargetIndex++;
            if (currentTargetIndex < g.t.Length)
            {
                var nextTarget = g.t[currentTargetIndex];
                if (nextTarget != null && nextTarget.Length >= 2)
                {
                    var nextHex = ha.GetObj(nextTarget[0], nextTarget[1]);
                    if (nextHex != null)
                    {
                        nextHex.Text = "";
                        nextHex.MyState = HexaState.TargetMutable;
                        nextHex.IsGrounded = false;
                        nextHex.RefreshPresentation();
                    }
                }
            }

            AwardsBarController.EnsureOn(ctr.Disp)?.RefreshTargetChip();
            // Regrounding follows because the newly achieved target now serves as a grounding
            // root.
            setGroundedFlagGlobally();
            ApplyPlayFieldTreatments(skipCascade: false);
            intermediateCor.Start();
        }

        private void OnIntermediateTargetBlinkFinished()
        {
            currentIntermediateBlinkCoroutine = null;
        }

        /// <summary>
        /// Scores the solve against the best known complexity. Points are added only when the
        /// settings exist and the session mode allows scoring, and are skipped for anonymous users
        /// who are offline. The method also records the lowest complexity in g.gv and writes the
        /// solution into the game.
        /// </summary>
        private void AwardScoreAndArchive(int cUser)
        {
            int cBest = ScoreAward.ResolveCBest(g, cUser);
            // A missing game counts as having full integer and location targets for scoring.
            bool fullIntegerTarget = g == null || g.HasRequiredTargetValue();
            bool fullLocationTarget = g == null || g.HasTargetLocation();
            int pointsThisSolve = ScoreAward.ComputePoints(cBest, cUser, fullIntegerTarget, fullLocationTarget);

            var settings = MyGameSettings;
            if (settings != null && ScoreAward.ShouldAwardPoints(ctr.CurrentFieldSessionMode))
            {
                bool anonymousOwnerActive = AnonymousUserService.IsAnonymousActive();
                if (anonymousOwnerActive && !Assets.Scripts.Auth.GServerConnectivityService.IsOnline)
                {
                    // Anonym und offline: keine Punkte, nur ein Hinweis.
                    Debug.Log(Assets.Scripts.Conf.HexLocalization.Get("anonymous_score.offline_notice"));
                }
                else
                {
                    settings.TotalScore += pointsThisSolve;
                    ctr.Disp.MyUserConf.SaveTotalScore();
                    if (anonymousOwnerActive)
                    {
                        ctr.Disp.StartCoroutine(PushAnonymousScoreRoutine(settings.TotalScore));
                    }
                    ctr.Disp.UpperMenuControllerSCR?.RefreshLevelInfo();
                }
            }

            // Niedrigste bekannte Komplexitaet im Spiel merken
            if (g != null)
            {
                // Keeps the smallest complexity seen; the first solve sets it.
                if (g.gv == null || cUser < g.gv.Value)
                {
                    g.gv = cUser;
                }
            }

            // Runs before the archive post is started, so g already holds the fresh sol when it is
            // passed to PostSolveRoutine.
            CheckSolutionAndWriteToGame();

            if (Assets.Scripts.Auth.GServerConnectivityService.IsOnline)
            {
                // Loesung ans Archiv senden, ohne auf die Antwort zu warten.
                if (ctr?.Disp != null)
                {
                    ctr.Disp.StartCoroutine(GameArchiveClient.PostSolveRoutine(g, cUser));
                }
            }
        }

        /// <summary>
        /// Waits for the upload and only logs a failure; the local total has already been saved,
        /// and nothing is retried.
        /// </summary>
        private static IEnumerator PushAnonymousScoreRoutine(long totalScore)
        {
            string installationId = AnonymousUserService.EnsureInstallationId();
            yield return AnonymousUserApi.PutScore(installationId, totalScore,
                (result, profile) =>
                {
                    if (result == null || !result.Success || profile == null)
                    {
                        Debug.LogWarning(
                            "Anonymous score push failed: "
                            + (result?.ErrorDetail ?? "unknown"));
                    }
                });
        }

        /// <summary>
        /// The order of steps matters. The snapshot comes before any change, the statuses of the
        /// cell and its connected cells before grounding, and the arithmetic error flag before
        /// grounding, because grounding can turn baseless cells into Error. The sound is chosen
        /// after grounding but before treatments that may clear the cell, and diffs are recorded
        /// after treatments so cascade-cleared cells are included.
        /// </summary>
        public void ProcessCell(HexaScript hex)
        {
            if (hex == null)
            {
                return;
            }

            // Im eingefrorenen Tutorial keine Spiellogik.
            if (TutorialGameLogicFreeze.ShouldFreeze(ctr?.Disp?.TutorialSession))
            {
                return;
            }

            // Nach Undo/Redo nur neu bewerten, keine neuen Zugdiffs aufzeichnen.
            if (ctr?.MyGameEventContainer?.LastMutationWasUndoRedo == true)
            {
                // Undo and redo restore values themselves, so the cell is only reevaluated and no
                // new move diffs are made.
                ProcessCellAfterUndoRedo();
                return;
            }

            bool recordMove = ShouldRecordMoveDiffs();
            if (recordMove)
            {
                SnapshotPlayField();
            }

            hex.CheckMyStatus();
            foreach (var connected in hex.GetConnectedCells())
            {
                connected.CheckMyStatus();
            }
            bool arithmeticError = hex.MyState == HexaState.Error;
            setGroundedFlagGlobally();

            CaptureMoveSound(hex, arithmeticError);
            ApplyPlayFieldTreatments(skipCascade: false);

            if (recordMove)
            {
                RecordPlayFieldDiffsFromSnapshot();
                ctr.MyGameEventContainer.CaptureNewAttributesOnCurrentPrimary();
            }

            // Value-only progress runs last so it sees final grounding and cleared cells.
            SyncValueOnlyTargetProgressFromField(allowIntermediateBlink: true);
        }

        /// <summary>
        /// Undo/Redo: die zuletzt geaenderte Gruppe erneut anwenden und das Spielfeld neu bewerten,
        /// ohne leere Zellen kaskadierend zu raeumen.
        /// </summary>
        private void ProcessCellAfterUndoRedo()
        {
            // Cascade clearing is skipped so restored ungrounded values are not wiped again. The
            // undo/redo flag is reset only at the end, after all evaluation is done.
            ctr.MyGameEventContainer?.ReapplyLastMutatedGroup();
            RecheckEmptyPlayFieldCells();
            ApplyPlayFieldTreatments(skipCascade: true);
            SyncValueOnlyTargetProgressFromField();
            ctr.MyGameEventContainer.LastMutationWasUndoRedo = false;
        }

        /// <summary>
        /// Only empty, non-source, non-target cells are rechecked, because filled and target cells
        /// were restored by ReapplyLastMutatedGroup.
        /// </summary>
        private void RecheckEmptyPlayFieldCells()
        {
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || hex.IsSet() || hex.MyState == HexaState.Source
                        || HexaScript.IsAnyTargetState(hex.MyState))
                    {
                        continue;
                    }
                    hex.CheckMyStatus();
                }
            }
        }

        /// <summary>
        /// The dictionary is rebuilt on every recorded move; each entry copies the three values,
        /// since CellSnapshot is a struct.
        /// </summary>
        private void SnapshotPlayField()
        {
            playFieldSnapshot = new Dictionary<HexaScript, CellSnapshot>();
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    playFieldSnapshot[hex] = new CellSnapshot
                    {
                        Text = hex.Text,
                        State = hex.MyState,
                        IsGrounded = hex.IsGrounded,
                    };
                }
            }
        }

        /// <summary>
        /// Zeichnet alle durch den aktuellen Zug veraenderten Nebenzellen (ausser der Primaerzelle)
        /// im laufenden Zug auf, sofern sie dort noch nicht erfasst sind.
        /// </summary>
        private void RecordPlayFieldDiffsFromSnapshot()
        {
            var container = ctr?.MyGameEventContainer;
            if (container == null || playFieldSnapshot == null || ha?.data == null)
            {
                return;
            }

            var primary = container.CurrentGameEvent?.PlayFieldObj;
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || hex == primary)
                    {
                        continue;
                    }
                    if (!playFieldSnapshot.TryGetValue(hex, out var old))
                    {
                        continue;
                    }
                    if (hex.Text == old.Text && hex.MyState == old.State && hex.IsGrounded == old.IsGrounded)
                    {
                        continue;
                    }
                    if (container.IsCellRecordedInCurrentMove(hex))
                    {
                        continue;
                    }
                    container.RecordCellChangeInCurrentMove(hex, old.Text, old.State, old.IsGrounded);
                }
            }
        }

        /// <summary>
        /// Prueft alle Zellen erneut und aktualisiert ihre Darstellung.
        /// </summary>
        public void ReapplyPlayFieldPresentation()
        {
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    hex.CheckMyStatus();
                    hex.RefreshPresentation();
                }
            }
            setGroundedFlagGlobally();
            ApplyPlayFieldTreatments(skipCascade: false);
        }

        private GameSettings TryGameSettings()
        {
            return ctr?.Disp?.MyUserConf?.MyGameSettings;
        }

        /// <summary>
        /// Zugdiffs werden nur fuer einen regulaeren Primaerzug aufgezeichnet, nicht nach Undo/Redo.
        /// </summary>
        private bool ShouldRecordMoveDiffs()
        {
            var container = ctr?.MyGameEventContainer;
            return container != null
                && !container.LastMutationWasUndoRedo
                && container.AfterLastEventIndex > 0
                && container.CurrentGameEvent?.PlayFieldObj != null;
        }

        /// <summary>
        /// Strict construction applies only in play-like mode with the Disable treatment. Missing
        /// settings default to IndicateError, which clears all locks. skipCascade keeps cell values
        /// and only recomputes locks.
        /// </summary>
        private void ApplyPlayFieldTreatments(bool skipCascade)
        {
            var settings = TryGameSettings();
            bool playLike = ctr?.Disp?.IsPlayLikeMode == true;
            var treatment = settings?.BaselessCellTreatment ?? BaselessCellTreatment.IndicateError;
            if (!playLike || treatment != BaselessCellTreatment.Disable)
            {
                ClearStrictConstructionLocks();
                return;
            }

            if (!skipCascade)
            {
                CascadeClearUngroundedFilled();
            }
            ApplyStrictConstructionLocks();
        }

        /// <summary>
        /// Clears ungrounded filled cells round after round. Each round rechecks the cleared cells
        /// and their neighbors and then regrounds the field, because clearing can change the
        /// statuses of other cells. It stops when a round finds nothing to clear, after at most 64
        /// rounds.
        /// </summary>
        private void CascadeClearUngroundedFilled()
        {
            if (ha?.data == null)
            {
                return;
            }

            const int maxIterations = 64;
            for (int iter = 0; iter < maxIterations; iter++)
            {
                var toClear = CollectFilledUngroundedCells();
                if (toClear.Count == 0)
                {
                    return;
                }

                foreach (var hex in toClear)
                {
                    bool isMutableTarget = hex.MyState == HexaState.TargetMutable
                        || hex.IsOpenWritableTargetCell();
                    hex.Text = "";
                    hex.MyState = isMutableTarget ? HexaState.TargetMutable : HexaState.Empty;
                    hex.IsGrounded = false;
                }

                foreach (var hex in toClear)
                {
                    hex.CheckMyStatus();
                    foreach (var neighbor in hex.GetConnectedCells())
                    {
                        neighbor.CheckMyStatus();
                    }
                }
                setGroundedFlagGlobally();
            }
        }

        /// <summary>
        /// Collects filled cells in SetAndUngrounded state, plus editable targets with text that
        /// are not grounded.
        /// </summary>
        private List<HexaScript> CollectFilledUngroundedCells()
        {
            var list = new List<HexaScript>();
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null || !hex.IsSet())
                    {
                        continue;
                    }
                    if (hex.MyState == HexaState.SetAndUngrounded
                        || (hex.MyState == HexaState.TargetMutable && !hex.IsGrounded))
                    {
                        list.Add(hex);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// An editable, empty, non-conflict cell is locked unless it appears in the set returned
        /// for grounded anchors. Cells with text are never locked.
        /// </summary>
        private void ApplyStrictConstructionLocks()
        {
            if (ha?.data == null)
            {
                return;
            }

            var impliedSet = CollectCellsImpliedByGroundedPairs();
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    bool locked = hex.IsEditable()
                        && string.IsNullOrEmpty(hex.Text)
                        && hex.MyState != HexaState.Conflict
                        && !impliedSet.Contains(hex);
                    hex.IsStrictConstructionLocked = locked;
                }
            }
        }

        private void ClearStrictConstructionLocks()
        {
            if (ha?.data == null)
            {
                return;
            }
            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    hex.IsStrictConstructionLocked = false;
                }
            }
        }

        /// <summary>
        /// Anchors are sources and cells currently flagged grounded. The result is whatever the
        /// connection helpers return for pairs among those anchors, as a hash set for the
        /// membership tests in ApplyStrictConstructionLocks.
        /// </summary>
        private HashSet<HexaScript> CollectCellsImpliedByGroundedPairs()
        {
            var anchor = new SortedSet<HexaScript>();
            if (ha?.data == null)
            {
                return new HashSet<HexaScript>();
            }

            foreach (var row in ha.data)
            {
                if (row == null)
                {
                    continue;
                }
                foreach (var hex in row)
                {
                    if (hex == null)
                    {
                        continue;
                    }
                    if (hex.MyState == HexaState.Source || hex.IsGrounded)
                    {
                        anchor.Add(hex);
                    }
                }
            }

            return HexaScriptHelper.FindConnectedHexasByPairList(
                HexaScriptHelper.FindConnectedPairs(new List<HexaScript>(anchor)));
        }

        /// <summary>
        /// Bestimmt den Klang fuer den aktuellen Zug aus altem Wert, neuem Text, Rechenfehler
        /// und Grundierung der Zelle.
        /// </summary>
        private void CaptureMoveSound(HexaScript hex, bool arithmeticError)
        {
            var evt = ge ?? ctr?.MyGameEventContainer?.CurrentGameEvent;
            if (hex == null || evt == null)
            {
                pendingMoveSound = MoveSoundOutcome.None;
                return;
            }

            pendingMoveSound = GameMoveSoundResolver.Resolve(
                isPlayLikeMode: ctr?.Disp?.IsPlayLikeMode == true,
                isUndoRedo: false,
                oldValue: evt.OldValue,
                newValue: hex.Text,
                isArithmeticError: arithmeticError,
                isGrounded: hex.IsGrounded);
        }

        private void PlayMoveSoundIfNeeded()
        {
            ctr.Disp.GameAudioSCR?.OnMoveOutcome(pendingMoveSound);
            pendingMoveSound = MoveSoundOutcome.None;
        }

        /// <summary>
        /// In player mode the first focus is the ready target when there is one, otherwise the
        /// first source cell. In any other mode, or without sources, it is the grid's center cell.
        /// </summary>
        public HexaScript GetFirstFocus()
        {
            if (ctr.Disp.GameMode == GameModeType.Hexplayer)
            {
                var autoTarget = GetReadyAutoFocusTarget();
                if (autoTarget != null)
                {
                    return autoTarget;
                }
                if (g != null && g.s != null && g.s.Length > 0)
                {
                    (int, int, int) typedSCoords = g.getSource(0);
                    int row = typedSCoords.Item1;
                    int col = typedSCoords.Item2;
                    return ha.GetObj(row, col);
                }
            }
            var coords = ha.getTruncatedCenterIdx();
            int centerRow = coords.Item1;
            int centerCol = coords.Item2;
            return ha.GetObj(centerRow, centerCol);
        }

        /// <summary>
        /// Value copy of the three cell attributes a move can change, used to detect and record
        /// those changes.
        /// </summary>
        private struct CellSnapshot
        {
            public string Text;
            public HexaState State;
            public bool IsGrounded;
        }
    }
}
