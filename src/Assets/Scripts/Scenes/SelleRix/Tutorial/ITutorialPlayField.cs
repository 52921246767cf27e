/*
 * Lists every effect the tutorial command machine can have outside itself. Cells can be changed
 * all at once or by address lists, for enabling, visibility, values, source and target attributes,
 * and colours; single cells can be read, written, activated and focused. The top and bottom text
 * bars, the keypad's representation and mode, and tutorial music are covered as well.
 * TutorialCommandMachine holds one instance and turns its field-related opcodes into these calls.
 * A RECVAL activates and focuses its cell, and ending a RECVAL clears the focus.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// What the tutorial machine does on the play field, the text bars, the keypad mode and the music.
    /// Implemented by TutorialPlayFieldAdapter.
    /// </summary>
    public interface ITutorialPlayField
    {
        void DisableAllCells();
        void EnableAllCells();
        void SetAllCellsVisible(bool visible);
        void ClearAllCellValues();
        void DisableCells(IReadOnlyList<TutorialCellAddress> addresses);
        void EnableCells(IReadOnlyList<TutorialCellAddress> addresses);
        void SetCellsVisible(IReadOnlyList<TutorialCellAddress> addresses, bool visible);
        void ClearCellValues(IReadOnlyList<TutorialCellAddress> addresses);
        void ActivateCells(IReadOnlyList<TutorialCellAddress> addresses);
        void PutCells(IReadOnlyList<TutorialCellValue> cells);

        void WriteTutorialText(string text);
        void ClearTutorialText();
        void ShowTopText();
        void HideTopText();
        void WriteBottomText(string text);
        void ShowBottomText();
        void HideBottomText();

        /// <summary>
        /// Receives SWCFLD's string argument, a representation code.
        /// </summary>
        void SwitchChoiceField(string representationCode);
        void SwitchMode(string mode);

        string GetCellText(int x, int y);
        void SetCellText(int x, int y, string text);
        void ClearCellText(int x, int y);
        void ActivateCell(int x, int y);

        void FocusCell(int x, int y);
        void SetFocusLensVisible(bool visible);
        void ClearPlayFieldFocus();
        void SetSourceCells(IReadOnlyList<TutorialCellAddress> addresses);
        void SetTargetCells(IReadOnlyList<TutorialCellAddress> addresses);
        void UnsetAttributeCells(IReadOnlyList<TutorialCellAddress> addresses);
        void UnsetAllAttributeCells();
        void SetCellColors(IReadOnlyList<TutorialCellAddress> addresses, Color color);
        void ResetCellColors(IReadOnlyList<TutorialCellAddress> addresses);
        void ResetAllCellColors();

        /// <summary>
        /// The machine passes BEGMUS's string argument as kind and its bool argument as cyclic.
        /// </summary>
        void BeginMusic(string kind, bool cyclic);

        /// <summary>Ends the given tutorial music (FANFARE); null or another kind ends all tutorial music.</summary>
        void EndMusic(string kind = null);
    }
}
