/*
 * Turns each frame's user event into edits of play-field cells and into game events recorded by
 * the game event container. A two-state machine drives it. In INIT, clicks move focus between
 * cells, run undo and redo, toggle source and target marks, or start an edit. In CHANGING, digits,
 * minus and delete change the focused cell's text until a confirm, a focus move, an idle timeout
 * or a complete finite token commits it, or escape or undo restores it. Focusing enlarges a cell,
 * raises its sort order, places a lens over it and stores its text, state and scale as the
 * baseline used for restoring and for firing events, while a running tutorial can pin focus and
 * limit which cells may be edited.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Tutorial;
using Prefabs;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix {

    /// <summary>
    /// Interprets clicks and keys each frame against the current UI state, manages focus and text editing,
    /// and produces <see cref="GameEvent"/> entries through <see cref="GameEventContainer"/>.
    /// </summary>
    public class UserEventMachine {

        /// <summary>
        /// Added to the focused cell's sort order on focus and subtracted again on unfocus, so the
        /// cell returns to its own order only if every boost is paired with a removal.
        /// </summary>
        private const int FocusedCellSortingBoost = 100;
        /// <summary>
        /// Added to the lens's world z after it is copied from the focused cell's position, so the
        /// lens sits at a different depth from the cell it covers.
        /// </summary>
        private const float FocusLensZOffset = -3f;
        /// <summary>
        /// Fixed sort order written to the lens renderer on every focus, independent of the cell's
        /// own boosted order.
        /// </summary>
        private const int FocusLensSortingOrder = 1000;

        private GameControllerScript gCtr;
        private GameSettings gset;

        /// <summary>
        /// The cell now being edited or navigated from; null means no focus, and most edit paths
        /// then do nothing.
        /// </summary>
        private HexaScript focusedPfCell;
        /// <summary>
        /// Baseline text taken when a cell gains focus or after a commit; CancelChangingAsEscape
        /// restores it, and FireNewEvent receives it as the previous text.
        /// </summary>
        private string focusedPfCellOldText = "";
        private HexaState focusedPfCellOldState;
        /// <summary>
        /// Scale the focused cell had before enlargement; it must be restored before a new cell
        /// overwrites it, or the previous cell stays enlarged.
        /// </summary>
        private Vector3 focusedPfCellOldLocalScale;

        /// <summary>
        /// Starts as INIT (the enum default) and becomes CHANGING only while an edit is open;
        /// LeaveChangingState is the only way back.
        /// </summary>
        private UEM_STATE currentStateOfMachine;
        /// <summary>
        /// A single shared machine, so focus, baseline and edit state survive when GetInstance is
        /// called with a new controller.
        /// </summary>
        private static UserEventMachine instance;

        /// <summary>
        /// Tracks the time of the last edit so TickChangingAutoConfirm can commit after an idle
        /// delay; it is cancelled whenever CHANGING ends.
        /// </summary>
        private readonly ChangingInputAutoConfirmTimer changingAutoConfirmTimer =
            new ChangingInputAutoConfirmTimer();

        private UserEventMachine(GameControllerScript gCtr) {
            this.gCtr = gCtr;
            gset = gCtr.Disp.MyUserConf.MyGameSettings;
        }

        /// <summary>
        /// The first call creates the machine; later calls only rebind the controller and settings,
        /// leaving focus, baseline and state untouched.
        /// </summary>
        public static UserEventMachine GetInstance(GameControllerScript gCtr) {
            if (instance == null) {
                instance = new UserEventMachine(gCtr);
            } else {
                instance.gCtr = gCtr;
                instance.gset = gCtr.Disp.MyUserConf.MyGameSettings;
            }
            return instance;
        }

        /// <summary>
        /// Looks up the key's entry in the controller's choice-field map and returns its text part,
        /// or an empty string when the map is null or the key is absent.
        /// </summary>
        public string ChoiceFieldText(KeyCode key) {
            if (gCtr?.ChoiceFieldKeysAndTexts == null) {
                return "";
            }
            return gCtr.ChoiceFieldKeysAndTexts.GetValueOrDefault(key, (0, 0, "")).Item3;
        }

        /// <summary>
        /// Converts a choice field's text into the purpose string that clicked cells are compared
        /// against.
        /// </summary>
        public string ChoiceFieldPurpose(KeyCode key) {
            return HexLocalization.ResolvePurpose(ChoiceFieldText(key));
        }

        /// <summary>
        /// A digit is a single-character purpose on an enabled cell, checked in lower case against
        /// the active finite number set or, if the set is infinite, against the active
        /// representation.
        /// </summary>
        public bool ClickedDigit(HexaScript hex) {
            if (hex == null || hex.MyState == HexaState.Disabled) {
                return false;
            }
            if (hex.Purpose == null || hex.Purpose.Length != 1) {
                return false;
            }
            // Lowering the case lets a purpose such as "A" match the allowed digit 'a'.
            char digit = char.ToLowerInvariant(hex.Purpose[0]);
            NumberSetSpec activeSet = NumberSet.Active;
            if (activeSet.IsFinite) {
                return activeSet.IsDigitAllowed(digit);
            }
            return NumberRepresentation.Active.IsDigitAllowed(digit);
        }

        /// <summary>
        /// Unlike the IsPurpose-based checks, minus also rejects a disabled cell.
        /// </summary>
        public bool ClickedMinus(HexaScript hex) {
            return hex != null && hex.MyState != HexaState.Disabled && hex.Purpose != null &&
                hex.Purpose == ChoiceFieldPurpose(KeyCode.Minus);
        }

        public bool ClickedDigitOrMinus(HexaScript hex) {
            return ClickedDigit(hex) || ClickedMinus(hex);
        }

        public bool ClickedDel(HexaScript hex) {
            return IsPurpose(hex, KeyCode.Delete);
        }

        public bool ClickedDigitOrMinusOrDel(HexaScript hex) {
            return ClickedDigit(hex) || ClickedMinus(hex) || ClickedDel(hex);
        }

        /// <summary>
        /// True when the clicked cell's purpose matches either the Escape or the PageUp choice
        /// field.
        /// </summary>
        public bool ClickedEscapeOrUndo(HexaScript hex) {
            return hex != null && hex.Purpose != null &&
                (hex.Purpose == ChoiceFieldPurpose(KeyCode.Escape) || hex.Purpose == ChoiceFieldPurpose(KeyCode.PageUp));
        }

        /// <summary>
        /// True when the clicked cell's purpose matches either the Return or the PageDown choice
        /// field.
        /// </summary>
        public bool ClickedOKOrRedo(HexaScript hex) {
            return hex != null && hex.Purpose != null &&
                (hex.Purpose == ChoiceFieldPurpose(KeyCode.Return) || hex.Purpose == ChoiceFieldPurpose(KeyCode.PageDown));
        }

        public bool ClickedUndo(HexaScript hex) {
            return IsPurpose(hex, KeyCode.PageUp);
        }

        public bool ClickedRedo(HexaScript hex) {
            return IsPurpose(hex, KeyCode.PageDown);
        }

        public bool ClickedRight(HexaScript hex) {
            return IsPurpose(hex, KeyCode.RightArrow);
        }

        public bool ClickedLeft(HexaScript hex) {
            return IsPurpose(hex, KeyCode.LeftArrow);
        }

        public bool ClickedUp(HexaScript hex) {
            return IsPurpose(hex, KeyCode.UpArrow);
        }

        public bool ClickedDown(HexaScript hex) {
            return IsPurpose(hex, KeyCode.DownArrow);
        }

        public bool ClickedEscape(HexaScript hex) {
            return IsPurpose(hex, KeyCode.Escape);
        }

        public bool ClickedOK(HexaScript hex) {
            return IsPurpose(hex, KeyCode.Return);
        }

        public bool ClickedMenu(HexaScript hex) {
            return IsPurpose(hex, KeyCode.M);
        }

        public bool ClickedTarget(HexaScript hex) {
            return IsPurpose(hex, KeyCode.T);
        }

        public bool ClickedSource(HexaScript hex) {
            return IsPurpose(hex, KeyCode.S);
        }

        public bool ClickedReset(HexaScript hex) {
            return IsPurpose(hex, KeyCode.R);
        }

        /// <summary>
        /// Shared test for command cells: the purpose must equal the purpose resolved for that key;
        /// the cell's Disabled state is not checked here.
        /// </summary>
        private bool IsPurpose(HexaScript hex, KeyCode key) {
            return hex != null && hex.Purpose != null && hex.Purpose == ChoiceFieldPurpose(key);
        }

        /// <summary>
        /// Drops a leading "0": in PositiveOnly sign mode, a zero typed into an empty focused cell
        /// is ignored. For example, "0" on an empty cell does nothing, while "1" then "0" gives
        /// "10".
        /// </summary>
        private bool ShouldIgnoreDigitInput(HexaScript cfCell) {
            if (cfCell == null || focusedPfCell == null) {
                return false;
            }
            // This compares the choice cell's displayed Text, not its Purpose, with "0".
            if (!ClickedDigit(cfCell) || cfCell.Text != "0") {
                return false;
            }
            return string.IsNullOrEmpty(focusedPfCell.Text) &&
                gset.EffectiveNumberSignMode == NumberSignMode.PositiveOnly;
        }

        /// <summary>
        /// Moves focus to a cell while keeping the previous cell's layout consistent; it returns
        /// early for null, the already-focused cell, a Disabled cell, or a cell the running
        /// tutorial does not allow.
        /// </summary>
        public void DoFocusPlayFieldCell(HexaScript pfCell) {
            if (pfCell == null) {
                return;
            }
            // Because of this early return, refocusing the same cell does not refresh the
            // baseline, so callers that need a fresh baseline call
            // RememberFocusedCellBaselineFromCell.
            if (focusedPfCell == pfCell) {
                return;
            }
            if (pfCell.MyState == HexaState.Disabled) {
                return;
            }
            TutorialSessionController tutorial = gCtr?.Disp?.TutorialSession;
            if (tutorial != null && tutorial.IsRunning && !tutorial.AllowsEditingCell(pfCell.X, pfCell.Y)) {
                return;
            }
            // The previous cell is restored before the scale field is overwritten, since that
            // field holds only one cell's original scale.
            if (focusedPfCell != null) {
                focusedPfCell.transform.localScale = focusedPfCellOldLocalScale;
                AdjustFocusedCellSortingOrder(focusedPfCell, -FocusedCellSortingBoost);
            }
            // The baseline is captured before any edit, so escape restores exactly what the cell
            // showed when focus arrived.
            focusedPfCell = pfCell;
            focusedPfCellOldText = pfCell.Text;
            focusedPfCellOldState = pfCell.MyState;
            focusedPfCellOldLocalScale = pfCell.transform.localScale;
            // Each axis is multiplied by FocusScaleFactor; for example, a scale of 1 with a factor
            // of 1.2 becomes 1.2, and it returns to 1 on unfocus.
            focusedPfCell.transform.localScale = new Vector3(
                focusedPfCellOldLocalScale.x * gset.FocusScaleFactor,
                focusedPfCellOldLocalScale.y * gset.FocusScaleFactor,
                focusedPfCellOldLocalScale.z * gset.FocusScaleFactor);
            AdjustFocusedCellSortingOrder(focusedPfCell, FocusedCellSortingBoost);
            PlayClickIfAllowed();

            // Without a lens object, focus still works; only the lens placement is skipped.
            if (gCtr.FocusLensGO == null) {
                return;
            }
            FocusLensGeometry.SetVisible(gCtr.FocusLensGO, true);
            Transform lensTransform = gCtr.FocusLensGO.transform;
            Vector3 lensPosition = focusedPfCell.transform.position;
            lensPosition.z += FocusLensZOffset;
            lensTransform.position = lensPosition;
            SpriteRenderer lensRenderer = gCtr.FocusLensGO.GetComponent<SpriteRenderer>();
            if (lensRenderer != null) {
                lensRenderer.sortingOrder = FocusLensSortingOrder;
                lensRenderer.color = FocusLensGeometry.WithRingOpacity(lensRenderer.color);
            }
            // A missing renderer passes a null sprite to ResolveRingStrokeRadius instead of
            // skipping the calculation.
            float ringStrokeRadius = FocusLensGeometry.ResolveRingStrokeRadius(
                lensRenderer != null ? lensRenderer.sprite : null);
            // The lens scale is based on the cell's original scale, not the enlarged one, with the
            // focus factor passed separately.
            float lensScale = FocusLensGeometry.ComputeFocusLensScale(
                gset.FocusScaleFactor, focusedPfCellOldLocalScale, ringStrokeRadius);
            lensTransform.localScale = new Vector3(lensScale, lensScale, 1f);
        }

        private static void AdjustFocusedCellSortingOrder(HexaScript cell, int delta) {
            cell?.AdjustPresentationSortingOrder(delta);
        }

        /// <summary>
        /// The click sound plays only in play-like display modes; a missing controller or display
        /// counts as not allowed.
        /// </summary>
        private void PlayClickIfAllowed() {
            if (gCtr?.Disp?.IsPlayLikeMode ?? false) {
                gCtr.Disp.GameAudioSCR?.PlayClick();
            }
        }

        /// <summary>
        /// With no running tutorial, editing is allowed even when no cell has focus, so callers
        /// still check focusedPfCell themselves. Under a tutorial, a focused cell that the tutorial
        /// permits is required.
        /// </summary>
        private bool CanEditFocusedPlayFieldCell() {
            TutorialSessionController tutorial = gCtr?.Disp?.TutorialSession;
            if (tutorial == null || !tutorial.IsRunning) {
                return true;
            }
            if (focusedPfCell == null) {
                return false;
            }
            return tutorial.AllowsEditingCell(focusedPfCell.X, focusedPfCell.Y);
        }

        /// <summary>
        /// Called at the start of every frame's processing, so a running tutorial keeps pulling
        /// focus back to its target cell whenever one is reported.
        /// </summary>
        private void EnsureTutorialRecValFocus() {
            TutorialSessionController tutorial = gCtr?.Disp?.TutorialSession;
            if (tutorial == null || !tutorial.IsRunning) {
                return;
            }
            int targetX, targetY;
            if (!tutorial.TryGetRecValTarget(out targetX, out targetY)) {
                return;
            }
            HexaScript targetCell = gCtr?.PlayFieldScript?.HpArr?.GetObj(targetX, targetY);
            // Skipping the already-focused cell avoids a refocus that would only hit
            // DoFocusPlayFieldCell's early return anyway.
            if (targetCell == null || targetCell == focusedPfCell) {
                return;
            }
            // Focus can still be refused here if the target cell is Disabled or not editable under
            // the tutorial.
            DoFocusPlayFieldCell(targetCell);
        }

        /// <summary>
        /// Clearing focus first restores the old cell's scale and sort order, and it also makes
        /// refocusing the same cell take effect instead of hitting the same-cell early return.
        /// </summary>
        public void Init(HexaScript firstInFocus) {
            ClearFocusPreservingCellLayout();
            DoFocusPlayFieldCell(firstInFocus);
            currentStateOfMachine = UEM_STATE.INIT;
            // The timer is cancelled so an edit from before Init cannot auto-confirm afterwards.
            changingAutoConfirmTimer.Cancel();
        }

        /// <summary>
        /// Releases play-field focus (1:1 overlay returns to its baseline layout) without choosing a new cell.
        /// </summary>
        public void ClearPlayFieldFocus() {
            ClearFocusPreservingCellLayout();
        }

        /// <summary>
        /// Drops the focused cell and restores its baseline layout (1:1 size and sort order) without
        /// fabricating a replacement focus.
        /// </summary>
        private void ClearFocusPreservingCellLayout() {
            // The baseline text and state fields are left as they are; the next
            // DoFocusPlayFieldCell overwrites them.
            if (focusedPfCell == null) {
                return;
            }
            Transform oldTransform = focusedPfCell.transform;
            if (oldTransform != null) {
                oldTransform.localScale = focusedPfCellOldLocalScale;
                AdjustFocusedCellSortingOrder(focusedPfCell, -FocusedCellSortingBoost);
            }
            focusedPfCell = null;
        }

        /// <summary>
        /// Cleans text while typing. A finite number set uses its own rules and ignores allowMinus;
        /// otherwise the minus sign is kept only when the caller allows it and the active
        /// representation uses one.
        /// </summary>
        private string correctTextForInteger(string text, bool allowMinus = false) {
            NumberSetSpec activeSet = NumberSet.Active;
            if (activeSet.IsFinite) {
                return activeSet.SanitizeTyping(text);
            }
            return NumberRepresentation.Active.SanitizeTyping(
                text,
                allowMinus && NumberRepresentation.Active.UsesMinus);
        }

        /// <summary>
        /// Finishes a CHANGING edit: finite mode maps empty glyphs to in-set zero and formats the token to one
        /// canonical string.
        /// </summary>
        private string correctTextForCommit(string text, bool allowMinus = false) {
            NumberSetSpec activeSet = NumberSet.Active;
            if (activeSet.IsFinite) {
                string committed = activeSet.CommitTyping(text);
                int parsed;
                // Parsing and then formatting makes different spellings of the same value produce
                // one canonical string; text that does not parse is returned exactly as
                // CommitTyping left it.
                if (activeSet.TryParse(committed, out parsed)) {
                    return activeSet.Format(parsed);
                }
                return committed;
            }
            return NumberRepresentation.Active.CommitTyping(
                text,
                allowMinus && NumberRepresentation.Active.UsesMinus);
        }

        /// <summary>
        /// Runs one frame of input: it first applies tutorial focus, then acts on the controller's
        /// current user event according to the machine state, and returns the container's
        /// CheckEventIsFired result after any events fired above.
        /// </summary>
        public bool ProcessUserEventCheckGameEvent() {
            EnsureTutorialRecValFocus();

            UserEvent ue = gCtr.MyUserEvent;

            // INIT recognizes play-field clicks through this event-type test, while CHANGING uses
            // the event's own IsPfCellClicked and ClickedPfCell.
            bool PfCellClicked() {
                return ue.EventType == UserEventType.PLAY_FIELD_CLICKED;
            }

            GameEventContainer gec = gCtr.MyGameEventContainer;

            // The else-if order sets priority: a play-field click wins, then navigation, undo,
            // redo, delete, digits, menu, target, source and reset.
            if (currentStateOfMachine == UEM_STATE.INIT) {
                // input initiates changing value or focuses other playfield cell
                if (PfCellClicked() && ue.ClickedCell != null) {
                    DoFocusPlayFieldCell(ue.ClickedCell);
                } else if (ClickedLeft(ue.ClickedCell) || ClickedUp(ue.ClickedCell) ||
                        ClickedRight(ue.ClickedCell) || ClickedDown(ue.ClickedCell)) {
                    if (CanEditFocusedPlayFieldCell()) {
                        HexaScript focusedCell = NavigateFromFocused(ue.ClickedCell);
                        if (focusedCell != null) {
                            DoFocusPlayFieldCell(focusedCell);
                        }
                    }
                } else if (ClickedUndo(ue.ClickedCell)) {
                    // Undo needs at least one event before the current index, and redo needs one
                    // after it; both then move focus to the affected cell.
                    if (CanEditFocusedPlayFieldCell() && gec.AfterLastEventIndex > 0) {
                        gec.UndoGameEvent();
                        DoFocusPlayFieldCell(gec.CurrentGameEvent.PlayFieldObj);
                        // Needed because the event's cell may already hold focus, in which case
                        // DoFocusPlayFieldCell keeps a stale baseline.
                        RememberFocusedCellBaselineFromCell();
                    }
                } else if (ClickedRedo(ue.ClickedCell)) {
                    if (CanEditFocusedPlayFieldCell() && gec.AfterLastEventIndex < gec.GameEventStack.Count) {
                        gec.RedoGameEvent();
                        DoFocusPlayFieldCell(gec.CurrentGameEvent.PlayFieldObj);
                        RememberFocusedCellBaselineFromCell();
                    }
                } else if (ClickedDel(ue.ClickedCell)) { // turn display to empty
                    // Read-only cells can be cleared only in Hexcreator mode. The baseline is
                    // refreshed before the text is emptied, so escape restores the value shown
                    // before the delete.
                    if (CanEditFocusedPlayFieldCell() && focusedPfCell != null && (!focusedPfCell.IsReadOnly() || gCtr.Disp.GameMode == GameModeType.Hexcreator)) {
                        RememberFocusedCellBaselineFromCell();
                        focusedPfCell.Text = "";
                        focusedPfCell.MyState = HexaState.Changing;
                        currentStateOfMachine = UEM_STATE.CHANGING;
                        NoteChangingEdit();
                        PlayClickIfAllowed();
                    }
                } else if (ClickedDigitOrMinus(ue.ClickedCell)) {
                    // A minus is accepted only when the settings allow negative input, and a
                    // leading zero can be dropped by ShouldIgnoreDigitInput.
                    if (CanEditFocusedPlayFieldCell() && focusedPfCell != null && (!focusedPfCell.IsReadOnly() || gCtr.Disp.GameMode == GameModeType.Hexcreator) && !ShouldIgnoreDigitInput(ue.ClickedCell) && (!ClickedMinus(ue.ClickedCell) || gset.AllowsNegativeInput())) {
                        // The first key of an edit replaces the cell's text rather than appending
                        // to it, so typing "5" on a cell showing "12" starts from "5".
                        focusedPfCell.Text = ue.ClickedCell.Text;
                        focusedPfCell.Text = correctTextForInteger(
                            focusedPfCell.Text,
                            gset.AllowsNegativeInput());
                        focusedPfCell.MyState = HexaState.Changing;
                        currentStateOfMachine = UEM_STATE.CHANGING;
                        NoteChangingEdit();
                        PlayClickIfAllowed();
                        // With a finite set, one key may already finish the token, and the edit is
                        // then committed within this same frame.
                        TryAutoConfirmFiniteTypingComplete();
                    }
                } else if (ClickedMenu(ue.ClickedCell)) {
                    PlayClickIfAllowed();
                    gCtr.Disp.UpperMenuControllerSCR.MenuButtonClick();
                } else if (ClickedTarget(ue.ClickedCell)) {
                    // The target toggle also rejects a Disabled command cell. A cell already in
                    // any target state is reset to None and the event gets its old state;
                    // otherwise it becomes Target.
                    if (ue.ClickedCell.MyState != HexaState.Disabled && CanEditFocusedPlayFieldCell() && focusedPfCell != null) {
                        HexaState oldState = focusedPfCell.MyState;
                        if (HexaScript.IsAnyTargetState(oldState)) {
                            focusedPfCell.MyState = HexaState.None;
                            gec.FireNewEvent(focusedPfCell, oldState);
                            PlayClickIfAllowed();
                        } else {
                            focusedPfCell.MyState = HexaState.Target;
                            // preserves Source↔SourceTarget on the same cell
                            gec.FireNewEvent(focusedPfCell, oldState == HexaState.Source ? HexaState.Source : HexaState.None);
                            PlayClickIfAllowed();
                        }
                    }
                } else if (ClickedSource(ue.ClickedCell)) {
                    // The source toggle: a Source cell goes back to None, and any other cell
                    // becomes Source, with the event given the old state only when that state was
                    // a target state.
                    if (CanEditFocusedPlayFieldCell() && focusedPfCell != null) {
                        HexaState oldState = focusedPfCell.MyState;
                        if (oldState == HexaState.Source) {
                            focusedPfCell.MyState = HexaState.None;
                            gec.FireNewEvent(focusedPfCell, oldState);
                            PlayClickIfAllowed();
                        } else {
                            focusedPfCell.MyState = HexaState.Source;
                            // preserves a Target component on an existing SourceTarget cell
                            gec.FireNewEvent(focusedPfCell, HexaScript.IsAnyTargetState(oldState) ? oldState : HexaState.None);
                            PlayClickIfAllowed();
                        }
                    }
                } else if (ClickedReset(ue.ClickedCell)) {
                    // Reset acts only on a Source cell or a cell in a target state, and the event
                    // records that state.
                    if (CanEditFocusedPlayFieldCell() && focusedPfCell != null && (focusedPfCell.MyState == HexaState.Source || HexaScript.IsAnyTargetState(focusedPfCell.MyState))) {
                        HexaState oldState = focusedPfCell.MyState;
                        focusedPfCell.MyState = HexaState.None;
                        gec.FireNewEvent(focusedPfCell, oldState);
                        PlayClickIfAllowed();
                    }
                }
            } else if (currentStateOfMachine == UEM_STATE.CHANGING) {
                // input editing
                if (ue.IsPfCellClicked() && ue.ClickedPfCell != null) {
                    if (CanEditFocusedPlayFieldCell()) {
                        // Leaving an incomplete finite token cancels the edit, while anything else
                        // is committed; focus then moves to the clicked cell in both cases.
                        if (ShouldCancelIncompleteFiniteLeave()) {
                            CancelChangingAsEscape();
                        } else {
                            focusedPfCell.Text = correctTextForCommit(
                                focusedPfCell.Text,
                                gset.AllowsNegativeInput());
                            // The error mark is applied before FireNewEvent, so the cell already
                            // holds Error when the event is fired.
                            ApplyFiniteCommitErrorIfNeeded();
                            gec.FireNewEvent(focusedPfCell, focusedPfCellOldText, focusedPfCellOldState);
                            LeaveChangingState();
                            // Keeps the baseline correct if the clicked cell is the focused one,
                            // since refocusing it would return early.
                            RememberFocusedCellBaselineFromCell();
                        }
                        DoFocusPlayFieldCell(ue.ClickedPfCell);
                    }
                } else {
                    // Arrow keys commit or cancel the open edit before moving; if no neighbor
                    // exists, the edit still closes and focus stays on the same cell.
                    if (ClickedLeft(ue.ClickedCell) || ClickedUp(ue.ClickedCell) ||
                            ClickedRight(ue.ClickedCell) || ClickedDown(ue.ClickedCell)) {
                        if (CanEditFocusedPlayFieldCell()) {
                            if (ShouldCancelIncompleteFiniteLeave()) {
                                CancelChangingAsEscape();
                            } else {
                                focusedPfCell.Text = correctTextForCommit(
                                    focusedPfCell.Text,
                                    gset.AllowsNegativeInput());
                                ApplyFiniteCommitErrorIfNeeded();
                                gec.FireNewEvent(focusedPfCell, focusedPfCellOldText, focusedPfCellOldState);
                                LeaveChangingState();
                            }
                            HexaScript focusedCell = NavigateFromFocused(ue.ClickedCell);
                            if (focusedCell != null) {
                                DoFocusPlayFieldCell(focusedCell);
                            }
                        }
                    }
                    // This chain runs after the arrow check rather than as its else branch. Undo
                    // and Escape both discard the edit and restore the baseline text and state.
                    if (ClickedUndo(ue.ClickedCell) || ClickedEscape(ue.ClickedCell)) {
                        if (CanEditFocusedPlayFieldCell()) {
                            CancelChangingAsEscape();
                        }
                    } else if (ClickedRedo(ue.ClickedCell) || ClickedOK(ue.ClickedCell)) {
                        if (CanEditFocusedPlayFieldCell()) {
                            if (ShouldCancelIncompleteFiniteLeave()) {
                                CancelChangingAsEscape();
                            } else {
                                ConfirmChangingKeepFocus();
                            }
                        }
                    } else if (ClickedDel(ue.ClickedCfCell)) {
                        // The text is emptied but the edit stays open; delete and digit input here
                        // test ClickedCfCell instead of ClickedCell.
                        if (CanEditFocusedPlayFieldCell()) {
                            focusedPfCell.Text = "";
                            NoteChangingEdit();
                            PlayClickIfAllowed();
                        }
                    } else if (ClickedDigitOrMinus(ue.ClickedCfCell)) {
                        if (CanEditFocusedPlayFieldCell() && !ShouldIgnoreDigitInput(ue.ClickedCfCell)) {
                            // Digits are appended and the whole text is then cleaned; for example,
                            // "1" followed by "2" becomes "12" before sanitizing.
                            focusedPfCell.Text += ue.ClickedCfCell.Text;
                            focusedPfCell.Text = correctTextForInteger(
                                focusedPfCell.Text,
                                gset.AllowsNegativeInput());
                            NoteChangingEdit();
                            PlayClickIfAllowed();
                            TryAutoConfirmFiniteTypingComplete();
                        }
                    } else if (ClickedMenu(ue.ClickedCfCell)) {
                        // The open edit is closed first, so the menu never opens while the cell is
                        // still in CHANGING.
                        if (CanEditFocusedPlayFieldCell()) {
                            if (ShouldCancelIncompleteFiniteLeave()) {
                                CancelChangingAsEscape();
                            } else {
                                ConfirmChangingKeepFocus();
                            }
                            PlayClickIfAllowed();
                            gCtr.Disp.UpperMenuControllerSCR.MenuButtonClick();
                        }
                    }
                }
            }
            return gec.CheckEventIsFired();
        }

        /// <summary>
        /// When CHANGING has been idle past the configured delay, confirm the edit and keep the focus
        /// on the current cell.
        /// </summary>
        public bool TickChangingAutoConfirm(DateTime now) {
            // Only an open edit can auto-confirm, and finite sets for which the policy skips idle
            // confirm never auto-confirm here.
            if (currentStateOfMachine != UEM_STATE.CHANGING) {
                return false;
            }
            if (FiniteCellInputPolicy.SkipIdleAutoConfirm(NumberSet.Active)) {
                return false;
            }
            // The default constant is used when no settings are bound.
            int autoMs = gset != null ? gset.ChangingInputAutoConfirmMilliseconds : GameSettings.CHANGING_INPUT_AUTO_CONFIRM_MILLISECONDS;
            // The timer compares `now` with the last NoteChangingEdit stamp, which uses
            // DateTime.UtcNow, so callers should pass a UTC time.
            if (!changingAutoConfirmTimer.ShouldConfirm(now, autoMs)) {
                return false;
            }
            if (!CanEditFocusedPlayFieldCell()) {
                return false;
            }
            // The idle path commits directly without the incomplete-token check that the leave
            // paths perform.
            ConfirmChangingKeepFocus();
            return gCtr.MyGameEventContainer.CheckEventIsFired();
        }

        /// <summary>
        /// Commits the open edit and keeps focus on the cell. The event is fired with the baseline
        /// as the previous value, and the new baseline is then taken from the committed cell, so
        /// the next edit's undo starts from this value.
        /// </summary>
        private void ConfirmChangingKeepFocus() {
            if (focusedPfCell == null) {
                return;
            }
            focusedPfCell.Text = correctTextForCommit(focusedPfCell.Text, gset.AllowsNegativeInput());
            ApplyFiniteCommitErrorIfNeeded();
            gCtr.MyGameEventContainer.FireNewEvent(
                focusedPfCell,
                focusedPfCellOldText,
                focusedPfCellOldState);
            LeaveChangingState();
            RememberFocusedCellBaselineFromCell();
        }

        /// <summary>
        /// Refresh edit baseline after a commit; CHANGING uses Changing, not the committed error/solvable state.
        /// </summary>
        private void RememberFocusedCellBaselineFromCell() {
            if (focusedPfCell == null) {
                return;
            }
            // A null cell text is stored as an empty string, so later restores never write null
            // back.
            focusedPfCellOldText = focusedPfCell.Text ?? "";
            // Transient UI states such as Changing are not kept as the baseline state, so a cancel
            // restores the last durable state.
            if (!GameEvent.IsTransientUiState(focusedPfCell.MyState)) {
                focusedPfCellOldState = focusedPfCell.MyState;
            }
        }

        /// <summary>
        /// Escape path: restores the baseline text and state and closes the edit; with no focused
        /// cell it still leaves CHANGING so the machine cannot stay in it.
        /// </summary>
        private void CancelChangingAsEscape() {
            if (focusedPfCell == null) {
                LeaveChangingState();
                return;
            }
            focusedPfCell.Text = focusedPfCellOldText;
            focusedPfCell.MyState = focusedPfCellOldState;
            LeaveChangingState();
        }

        /// <summary>
        /// Incomplete finite token on leave/focus move → escape path (1:1 intent), not silent 0.
        /// </summary>
        private bool ShouldCancelIncompleteFiniteLeave() {
            return focusedPfCell != null &&
                FiniteCellInputPolicy.ShouldCancelIncompleteLeave(
                    NumberSet.Active, focusedPfCell.Text);
        }

        /// <summary>
        /// Commits at once when the finite policy reports the typed token as complete, without
        /// waiting for OK or the idle timer.
        /// </summary>
        private void TryAutoConfirmFiniteTypingComplete() {
            if (focusedPfCell == null) {
                return;
            }
            if (!FiniteCellInputPolicy.ShouldAutoConfirmAfterTyping(
                    NumberSet.Active, focusedPfCell.Text)) {
                return;
            }
            ConfirmChangingKeepFocus();
        }

        /// <summary>
        /// Can only set Error; it never clears an Error state left by an earlier commit.
        /// </summary>
        private void ApplyFiniteCommitErrorIfNeeded() {
            if (focusedPfCell == null) {
                return;
            }
            if (FiniteCellInputPolicy.ShouldMarkErrorOnCommit(
                    NumberSet.Active, focusedPfCell.Text)) {
                focusedPfCell.MyState = HexaState.Error;
            }
        }

        /// <summary>
        /// Cancelling the timer here makes every path out of CHANGING drop any pending idle
        /// confirm.
        /// </summary>
        private void LeaveChangingState() {
            currentStateOfMachine = UEM_STATE.INIT;
            changingAutoConfirmTimer.Cancel();
        }

        /// <summary>
        /// Maps an arrow command to the focused cell's neighbor in that direction; it returns null
        /// without focus, without a command, or for a non-arrow command, and callers then keep the
        /// current focus.
        /// </summary>
        private HexaScript NavigateFromFocused(HexaScript choiceCell) {
            if (focusedPfCell == null || choiceCell == null) {
                return null;
            }
            if (ClickedUp(choiceCell)) {
                return focusedPfCell.UpObj();
            }
            if (ClickedDown(choiceCell)) {
                return focusedPfCell.DownObj();
            }
            if (ClickedLeft(choiceCell)) {
                return focusedPfCell.LeftObj();
            }
            if (ClickedRight(choiceCell)) {
                return focusedPfCell.RightObj();
            }
            return null;
        }

        /// <summary>
        /// Each edit restarts the idle delay, so auto-confirm counts from the last keystroke, not
        /// from the first.
        /// </summary>
        private void NoteChangingEdit() {
            changingAutoConfirmTimer.NoteEdit(DateTime.UtcNow);
        }

        /// <summary>
        /// INIT accepts navigation and commands; CHANGING means the focused cell holds uncommitted
        /// text.
        /// </summary>
        private enum UEM_STATE {
            INIT,
            CHANGING,
        }
    }
}
