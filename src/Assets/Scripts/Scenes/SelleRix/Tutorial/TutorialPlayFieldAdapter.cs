/*
 * Adapts tutorial commands for cells, text, focus, mode and music onto the game's play field. Cell
 * commands find each (x, y) as a HexaScript in the controller's PlayFieldScript.HpArr, either
 * across the whole grid or for a given address list. Small helpers then change the cell's MyState,
 * Text, visibility or color. The helpers share one rule: Source and target states survive enabling
 * and text writes, while Disabled and plain cells follow their text (empty means None, otherwise
 * Player). Text writes through SetCellText end with GameLogic.ProcessCell when a game logic
 * exists, and text, mode and music calls go to collaborators that may be null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Conf;
using Prefabs;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// ITutorialPlayField implementation. Services the contract with
    /// GameControllerScript's play-field state model (PlayFieldScript.HpArr
    /// + HexaScript) and TutorialTextBarController for text display.
    /// </summary>
    public sealed class TutorialPlayFieldAdapter : ITutorialPlayField
    {
        /// <summary>
        /// Supplies the play field, game logic, user event machine, focus lens and audio; cell
        /// lookups go through null-conditional access, so with no controller the cell commands do
        /// nothing.
        /// </summary>
        private readonly GameControllerScript controller;
        private readonly TutorialTextBarController textBar;
        private readonly TutorialTextBarBottomController bottomTextBar;

        public TutorialPlayFieldAdapter(
            GameControllerScript controller,
            TutorialTextBarController textBar,
            TutorialTextBarBottomController bottomTextBar)
        {
            this.controller = controller;
            this.textBar = textBar;
            this.bottomTextBar = bottomTextBar;
        }

        // ---------------- bulk cell grammar ----------------

        /// <summary>
        /// Sets every cell to the Disabled state, which keeps Text.
        /// </summary>
        public void DisableAllCells()
        {
            // Source and target cells become Disabled too, and a later enable turns them into
            // Player or None rather than restoring their attribute.
            ForEachPlayCell(DisableCellKeepValue);
        }

        /// <summary>
        /// Shows every cell and re-enables disabled ones. Does NOT clear Text
        /// and leaves source and target tiles in their state.
        /// </summary>
        public void EnableAllCells()
        {
            // Also makes every cell visible, including Source and target cells.
            ForEachPlayCell(EnableCellKeepValue);
        }

        public void SetAllCellsVisible(bool visible)
        {
            // Hiding deactivates each cell's GameObject as well as clearing IsVisible.
            ForEachPlayCell(hex => SetVisible(hex, visible));
        }

        /// <summary>
        /// Clears the text of every cell without changing whether it is
        /// enabled.
        /// </summary>
        public void ClearAllCellValues()
        {
            // Disabled, Source and target cells lose their text but keep their state; only plain
            // cells drop to None.
            ForEachPlayCell(ClearValueKeepEnable);
        }

        public void DisableCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            ForEachAddress(addresses, DisableCellKeepValue);
        }

        public void EnableCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            ForEachAddress(addresses, EnableCellKeepValue);
        }

        public void SetCellsVisible(IReadOnlyList<TutorialCellAddress> addresses, bool visible)
        {
            if (addresses == null)
                return;
            // Addresses whose lookup yields null are skipped, as in ForEachAddress.
            foreach (TutorialCellAddress addr in addresses)
            {
                HexaScript hex = GetHex(addr.X, addr.Y);
                if (hex == null)
                    continue;
                SetVisible(hex, visible);
            }
        }

        /// <summary>clearCells</summary>
        public void ClearCellValues(IReadOnlyList<TutorialCellAddress> addresses)
        {
            ForEachAddress(addresses, ClearValueKeepEnable);
        }

        /// <summary>activateCells</summary>
        public void ActivateCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            EnableCells(addresses);
        }

        /// <summary>putCells: activate, write the value, process the cell.</summary>
        public void PutCells(IReadOnlyList<TutorialCellValue> cells)
        {
            if (cells == null)
                return;
            foreach (TutorialCellValue cell in cells)
            {
                // Activating first returns a Disabled cell to None or Player before the text write
                // recomputes its state from the new text, so a Disabled empty cell given "3" ends
                // as Player.
                ActivateCell(cell.X, cell.Y);
                SetCellText(cell.X, cell.Y, cell.Value);

                HexaScript hex = GetHex(cell.X, cell.Y);
                if (hex != null && controller.MyGameLogic != null)
                {
                    controller.MyGameLogic.ProcessCell(hex);
                }
            }
        }

        // ---------------- text ----------------

        public void WriteTutorialText(string text)
        {
            // With no top text bar, the write is silently dropped; the other text calls behave the
            // same way.
            textBar?.ShowText(text);
        }

        public void ClearTutorialText()
        {
            textBar?.ClearText();
        }

        public void ShowTopText()
        {
            textBar?.Show();
        }

        public void HideTopText()
        {
            textBar?.Hide();
        }

        public void WriteBottomText(string text)
        {
            bottomTextBar?.ShowText(text);
        }

        public void ShowBottomText()
        {
            bottomTextBar?.Show();
        }

        public void HideBottomText()
        {
            bottomTextBar?.Hide();
        }

        // ---------------- mode ----------------

        public void SwitchChoiceField(string representationCode)
        {
            // Does nothing when there is no controller, as does SwitchMode.
            controller?.ForceTutorialRepresentation(representationCode);
        }

        public void SwitchMode(string mode)
        {
            controller?.ApplyTutorialMode(mode);
        }

        // ---------------- initial-board seed ----------------

        public string GetCellText(int x, int y)
        {
            HexaScript hex = GetHex(x, y);
            // Never returns null: a missing cell or null text both give an empty string.
            return hex != null ? (hex.Text ?? string.Empty) : string.Empty;
        }

        /// <summary>
        /// Tile-level generic-value write: activate + keep the cell
        /// attribute (source/target survive), so only the text changes
        /// there; then resolve the visuals.
        /// </summary>
        public void SetCellText(int x, int y, string text)
        {
            HexaScript hex = GetHex(x, y);
            if (hex == null)
                return;

            ActivateCell(x, y);
            // A null argument is stored as an empty string, so the state check below treats it as
            // empty.
            hex.Text = text ?? string.Empty;
            // Source and target cells keep their attribute; any other cell follows its new text,
            // for example "" gives None and "5" gives Player.
            if (hex.MyState != HexaState.Source && !HexaScript.IsAnyTargetState(hex.MyState))
            {
                hex.MyState = string.IsNullOrEmpty(hex.Text) ? HexaState.None : HexaState.Player;
            }
            // The controller is non-null here, because GetHex would otherwise have returned null
            // and the method would have exited.
            if (controller.MyGameLogic != null)
            {
                controller.MyGameLogic.ProcessCell(hex);
            }
        }

        public void ClearCellText(int x, int y)
        {
            HexaScript hex = GetHex(x, y);
            if (hex == null)
                return;
            // Unlike SetCellText, clearing does not call ProcessCell.
            ClearValueKeepEnable(hex);
        }

        public void ActivateCell(int x, int y)
        {
            HexaScript hex = GetHex(x, y);
            if (hex == null)
                return;
            // Activation also makes the cell visible and leaves Source and target states
            // untouched.
            EnableCellKeepValue(hex);
        }

        // ---------------- focus / attribute / color ----------------

        /// <summary>
        /// Focuses the cell through the user event machine and shows the
        /// focus lens.
        /// </summary>
        public void FocusCell(int x, int y)
        {
            HexaScript hex = GetHex(x, y);
            // Without a user event machine neither the focus nor the lens is changed.
            if (hex == null || controller?.MyUserEventMachine == null)
                return;
            controller.MyUserEventMachine.DoFocusPlayFieldCell(hex);
            // The lens is shown only after the event machine has taken the focus.
            SetFocusLensVisible(true);
        }

        /// <summary>
        /// Hiding also clears the play-field focus.
        /// </summary>
        public void SetFocusLensVisible(bool visible)
        {
            // Only hiding touches the focus; showing the lens leaves the current focus as it is.
            if (!visible)
            {
                controller?.MyUserEventMachine?.ClearPlayFieldFocus();
            }

            Assets.Scripts.Conf.FocusLensGeometry.SetVisible(
                controller?.FocusLensGO, visible);
        }

        /// <summary>
        /// Tutorial focus cleanup.
        /// </summary>
        public void ClearPlayFieldFocus()
        {
            // Has the same effect as SetFocusLensVisible(false).
            controller?.MyUserEventMachine?.ClearPlayFieldFocus();
            Assets.Scripts.Conf.FocusLensGeometry.SetVisible(
                controller?.FocusLensGO, false);
        }

        /// <summary>Activate + Source state per cell.</summary>
        public void SetSourceCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            if (addresses == null)
                return;
            foreach (TutorialCellAddress addr in addresses)
            {
                HexaScript hex = GetHex(addr.X, addr.Y);
                if (hex == null)
                    continue;
                // Activation runs first, so the cell is visible and out of Disabled before Source
                // overwrites its state; its text is kept.
                ActivateCell(addr.X, addr.Y);
                hex.MyState = HexaState.Source;
            }
        }

        /// <summary>Activate + TargetMutable per cell.</summary>
        public void SetTargetCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            if (addresses == null)
                return;
            foreach (TutorialCellAddress addr in addresses)
            {
                HexaScript hex = GetHex(addr.X, addr.Y);
                if (hex == null)
                    continue;
                ActivateCell(addr.X, addr.Y);
                // Always sets TargetMutable, although the helpers recognise any target state
                // through IsAnyTargetState.
                hex.MyState = HexaState.TargetMutable;
            }
        }

        /// <summary>
        /// Clear cell attribute only (source/target → Player, or None when
        /// the value is empty).
        /// </summary>
        public void UnsetAttributeCells(IReadOnlyList<TutorialCellAddress> addresses)
        {
            ForEachAddress(addresses, UnsetAttributeKeepValue);
        }

        /// <summary>Whole-board attribute sweep.</summary>
        public void UnsetAllAttributeCells()
        {
            ForEachPlayCell(UnsetAttributeKeepValue);
        }

        public void SetCellColors(IReadOnlyList<TutorialCellAddress> addresses, Color color)
        {
            // The color is temporary; ResetCellColors or ResetAllCellColors restores it through
            // ResetColor.
            ForEachAddress(addresses, hex => hex.SetTemporaryColor(color));
        }

        public void ResetCellColors(IReadOnlyList<TutorialCellAddress> addresses)
        {
            ForEachAddress(addresses, hex => hex.ResetColor());
        }

        public void ResetAllCellColors()
        {
            ForEachPlayCell(hex => hex.ResetColor());
        }

        // ---------------- tutorial music ----------------

        public void BeginMusic(string kind, bool cyclic)
        {
            // Does nothing when the controller, Disp or audio component is missing; EndMusic
            // passes a null kind through unchanged.
            controller?.Disp?.GameAudioSCR?.BeginTutorialMusic(kind, cyclic);
        }

        public void EndMusic(string kind = null)
        {
            controller?.Disp?.GameAudioSCR?.EndTutorialMusic(kind);
        }

        // ---------------- cell state helpers ----------------

        private void DisableCellKeepValue(HexaScript hex)
        {
            // A Disabled cell keeps its text, so EnableCellKeepValue can later choose Player or
            // None from it.
            if (hex == null)
                return;
            // Text is untouched.
            hex.MyState = HexaState.Disabled;
        }

        /// <summary>
        /// Shows the cell; a disabled cell goes back to Player (or None when
        /// empty); source/target keep their state.
        /// </summary>
        private void EnableCellKeepValue(HexaScript hex)
        {
            if (hex == null)
                return;
            SetVisible(hex, true);
            // Source and target cells are made visible but keep their attribute.
            if (hex.MyState == HexaState.Source || HexaScript.IsAnyTargetState(hex.MyState))
                return;
            // None and Player cells are already enabled and stay as they are.
            if (hex.MyState == HexaState.Disabled)
            {
                hex.MyState = string.IsNullOrEmpty(hex.Text) ? HexaState.None : HexaState.Player;
            }
        }

        private static void UnsetAttributeKeepValue(HexaScript hex)
        {
            if (hex == null)
                return;
            // Disabled, None and Player cells are not changed; only an attribute is removed, and
            // text picks the new state.
            if (hex.MyState == HexaState.Source || HexaScript.IsAnyTargetState(hex.MyState))
            {
                hex.MyState = string.IsNullOrEmpty(hex.Text) ? HexaState.None : HexaState.Player;
            }
        }

        /// <summary>
        /// Text = ""; plain cells go back to None, regardless of GameObject
        /// enable state.
        /// </summary>
        private static void ClearValueKeepEnable(HexaScript hex)
        {
            if (hex == null)
                return;
            hex.Text = "";
            // A Disabled cell stays Disabled after clearing, so clearing never re-enables a cell.
            if (hex.MyState != HexaState.Source
                && !HexaScript.IsAnyTargetState(hex.MyState)
                && hex.MyState != HexaState.Disabled)
            {
                hex.MyState = HexaState.None;
            }
        }

        private static void SetVisible(HexaScript hex, bool visible)
        {
            if (hex == null)
                return;
            // SetVisible(false) is the SetActive(false) equivalent.
            hex.IsVisible = visible;
            // The IsVisible flag and the GameObject's active state are set together so they stay
            // in step.
            hex.gameObject.SetActive(visible);
        }

        // ---------------- array accessors ----------------

        private void ForEachPlayCell(Action<HexaScript> action)
        {
            FieldScript field = controller?.PlayFieldScript;
            if (field?.HpArr == null || action == null)
                return;

            // Applies to every cell in every state
            int columns = field.HpArr.GetColumnCount();
            for (int x = 0; x < columns; x++)
            {
                int rows = field.HpArr.GetRowCount(x);
                for (int y = 0; y < rows; y++)
                {
                    HexaScript hex = field.HpArr.GetObj(x, y);
                    if (hex != null)
                    {
                        action(hex);
                    }
                }
            }
        }

        private void ForEachAddress(
            IReadOnlyList<TutorialCellAddress> addresses, Action<HexaScript> action)
        {
            // A null list or action does nothing, and addresses whose lookup yields null are
            // skipped.
            if (addresses == null || action == null)
                return;
            foreach (TutorialCellAddress addr in addresses)
            {
                HexaScript hex = GetHex(addr.X, addr.Y);
                if (hex != null)
                {
                    action(hex);
                }
            }
        }

        private HexaScript GetHex(int x, int y)
        {
            // Returns null when the controller, field or array is missing, which every caller
            // treats as "no cell".
            return controller?.PlayFieldScript?.HpArr?.GetObj(x, y);
        }
    }
}
