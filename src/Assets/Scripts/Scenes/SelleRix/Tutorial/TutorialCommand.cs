/*
 * One command stored as a flat record. Code selects the opcode, and only the fields that opcode
 * reads matter; the Has flags record which optional arguments were given. IFELSE and CHKVAR carry
 * Then and Else lists and STRLOO a loop body, which the machine runs as nested frames.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// One parsed tutorial command: the opcode and the arguments it takes.
    /// </summary>
    public sealed class TutorialCommand
    {
        public string Code;

        public List<TutorialCellAddress> Addresses;
        public List<TutorialCellValue> CellValues;

        public Color ColorArg;
        public bool HasColorArg;

        public string TextArg;
        public bool HasTextArg;

        public int IntArg;
        public bool HasIntArg;

        public string StringArg;

        public bool BoolArg;
        public bool HasBoolArg;

        public TutorialCellValue RecCell;

        public string VarName;
        public long VarValue;
        public bool HasVarValue;
        public string CompareOp;

        public List<TutorialCommand> ThenCommands;
        public List<TutorialCommand> ElseCommands;
        public List<TutorialCommand> LoopCommands;
    }
}
