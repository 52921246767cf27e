/*
 * Interprets a program as a stack of frames over command lists. Run executes from the top frame
 * until a command moves the state away from Running, popping finished frames and rewinding loop
 * frames to their start. Start scans the top-level list for chapter starts and runs; Tick counts
 * down waits and resumes. OnCellTextCommitted, NextChapter and PreviousChapter resume as well.
 * Variables and the last RECVAL outcome persist across chapters until Start or Stop resets them.
 * Tick must be called regularly, because timed waits end and Finished is raised only there.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// Runs a parsed tutorial program on an ITutorialPlayField. Instant commands run at once;
    /// WAIMSE waits its milliseconds (advanced by Tick), RECVAL waits until the user commits the
    /// expected value into the target cell (or its timeout, when above 0, runs out), BLKSEP waits
    /// at the end of a chapter until NextChapter or PreviousChapter.
    /// </summary>
    public sealed class TutorialCommandMachine
    {
        /// <summary>
        /// A command list plus the index of the next command to run. A loop frame restarts at 0
        /// when it runs out instead of being popped.
        /// </summary>
        private sealed class Frame
        {
            public List<TutorialCommand> Commands;
            public int Index;
            public bool IsLoop;
        }

        private readonly ITutorialPlayField field;
        /// <summary>
        /// The bottom frame is always the top-level list, and IFELSE, CHKVAR and STRLOO push frames
        /// above it. CurrentChapter reads frames[0] for that reason.
        /// </summary>
        private readonly List<Frame> frames = new List<Frame>();
        /// <summary>
        /// Names compare ordinally, and a name never set reads as 0 through GetVariable.
        /// </summary>
        private readonly Dictionary<string, long> variables = new Dictionary<string, long>(StringComparer.Ordinal);
        // Top-level command index where each chapter begins (0, then after each top-level BLKSEP).
        private readonly List<int> chapterStarts = new List<int>();
        private List<TutorialCommand> topCommands;
        /// <summary>
        /// Shared by WAIMSE and a RECVAL timeout; only one of them can be pending, since the state
        /// allows a single wait.
        /// </summary>
        private float waitRemainingSeconds;
        private bool recValHasTimeout;
        private TutorialCellValue recCell;
        /// <summary>
        /// Read by IFELSE. It is false before any RECVAL, and it keeps the last outcome until the
        /// next RECVAL ends or Reset runs.
        /// </summary>
        private bool lastRecValAccepted;
        private bool finishedRaised;

        public TutorialCommandMachine(ITutorialPlayField field)
        {
            this.field = field;
        }

        /// <summary>Raised once, from Tick, after the program ran past its last command.</summary>
        public event Action Finished;

        public TutorialMachineState State { get; private set; } = TutorialMachineState.Idle;

        public void Start(TutorialProgram program)
        {
            // Reset must run before the scan, because chapterStarts only grows. For [A, BLKSEP, B,
            // BLKSEP, C] the starts become 0, 2 and 4.
            Reset();
            topCommands = program.Commands;
            chapterStarts.Add(0);
            for (int i = 0; i < topCommands.Count; i++)
            {
                if (topCommands[i].Code == TutorialCommandCodes.BLKSEP)
                {
                    chapterStarts.Add(i + 1);
                }
            }
            frames.Add(new Frame { Commands = topCommands });
            State = TutorialMachineState.Running;
            // Commands run right away, up to the first wait. If the program ends here, Finished is
            // still raised only by the next Tick.
            Run();
        }

        public void Tick(float deltaSeconds)
        {
            if (State == TutorialMachineState.WaitingTimer)
            {
                // Time overshooting the wait is not carried over to later waits.
                waitRemainingSeconds -= deltaSeconds;
                if (waitRemainingSeconds <= 0f)
                {
                    State = TutorialMachineState.Running;
                }
            }
            else if (State == TutorialMachineState.WaitingRecVal && recValHasTimeout)
            {
                waitRemainingSeconds -= deltaSeconds;
                if (waitRemainingSeconds <= 0f)
                {
                    EndRecVal(false);
                }
            }

            // A wait that ended in this tick lets the program continue in the same tick.
            if (State == TutorialMachineState.Running)
            {
                Run();
            }
            // This also catches a finish reached from Start, NextChapter, PreviousChapter or
            // OnCellTextCommitted, so the event can come a tick after the last command.
            if (State == TutorialMachineState.Finished && !finishedRaised)
            {
                finishedRaised = true;
                Finished?.Invoke();
            }
        }

        /// <summary>Stops the program without raising Finished.</summary>
        public void Stop()
        {
            // Reset sets the state to Idle and clears finishedRaised, so Tick raises nothing
            // afterwards.
            Reset();
        }

        /// <summary>At a chapter break: go on with the next chapter.</summary>
        public void NextChapter()
        {
            if (State != TutorialMachineState.WaitingForBlockNav)
                return;
            // The paused frame's index already points past the BLKSEP, so Run continues right
            // after it, even when the BLKSEP sat inside a branch or loop.
            State = TutorialMachineState.Running;
            Run();
        }

        /// <summary>At a chapter break: run the chapter before the one just shown again (the first one when there is none).</summary>
        public void PreviousChapter()
        {
            if (State != TutorialMachineState.WaitingForBlockNav)
                return;
            // Example with starts 0, 2 and 4: pausing at the BLKSEP at index 3 gives position 3
            // and chapter 1, so running restarts at chapterStarts[0] = 0. Pausing at the BLKSEP at
            // index 1 gives chapter 0, and Math.Max keeps the restart at 0.
            int current = CurrentChapter();
            int start = chapterStarts[Math.Max(0, current - 1)];
            // Nested frames are dropped, but variables, the last RECVAL outcome and everything
            // already done to the play field are kept.
            frames.Clear();
            frames.Add(new Frame { Commands = topCommands, Index = start });
            State = TutorialMachineState.Running;
            Run();
        }

        /// <summary>A user edit was committed; at RECVAL the expected value in the target cell ends the wait.</summary>
        public void OnCellTextCommitted(int x, int y, string text)
        {
            if (State != TutorialMachineState.WaitingRecVal || x != recCell.X || y != recCell.Y)
                return;
            // Both sides are trimmed, null counts as empty, and case is ignored, so " 1a " matches
            // "1A".
            if (!string.Equals((text ?? string.Empty).Trim(), (recCell.Value ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                return;
            // EndRecVal only switches to Running; Run then continues the program within this call.
            EndRecVal(true);
            Run();
        }

        /// <summary>Only the RECVAL target cell may be edited, and only while the machine waits for it.</summary>
        public bool AllowsEditingCell(int x, int y)
        {
            return State == TutorialMachineState.WaitingRecVal && x == recCell.X && y == recCell.Y;
        }

        public bool TryGetRecValTarget(out int x, out int y)
        {
            // (0, 0) is a valid cell, so callers must check the return value rather than the
            // coordinates.
            if (State != TutorialMachineState.WaitingRecVal)
            {
                x = 0;
                y = 0;
                return false;
            }
            x = recCell.X;
            y = recCell.Y;
            return true;
        }

        private void Reset()
        {
            frames.Clear();
            variables.Clear();
            chapterStarts.Clear();
            topCommands = null;
            waitRemainingSeconds = 0f;
            recValHasTimeout = false;
            recCell = default(TutorialCellValue);
            lastRecValAccepted = false;
            finishedRaised = false;
            State = TutorialMachineState.Idle;
        }

        private void Run()
        {
            while (State == TutorialMachineState.Running)
            {
                // Running out of frames means the top-level list has been run to its end.
                if (frames.Count == 0)
                {
                    State = TutorialMachineState.Finished;
                    return;
                }

                Frame frame = frames[frames.Count - 1];
                if (frame.Index >= frame.Commands.Count)
                {
                    // The parent frame's index already points past the command that pushed this
                    // frame, so popping resumes right after it.
                    if (frame.IsLoop)
                        frame.Index = 0;
                    else
                        frames.RemoveAt(frames.Count - 1);
                    continue;
                }
                // The index is advanced before Execute. A command that pushes a frame or starts a
                // wait therefore leads, once that finishes, to the command after it.
                Execute(frame.Commands[frame.Index++]);
            }
        }

        private void Execute(TutorialCommand cmd)
        {
            // A code not listed below is skipped, with no effect.
            switch (cmd.Code)
            {
                case TutorialCommandCodes.DISALL: field.DisableAllCells(); break;
                case TutorialCommandCodes.ENAALL: field.EnableAllCells(); break;
                case TutorialCommandCodes.VISALL: field.SetAllCellsVisible(true); break;
                case TutorialCommandCodes.INVALL: field.SetAllCellsVisible(false); break;
                case TutorialCommandCodes.CLRALL: field.ClearAllCellValues(); break;
                case TutorialCommandCodes.DISLST: field.DisableCells(cmd.Addresses); break;
                case TutorialCommandCodes.ENALST: field.EnableCells(cmd.Addresses); break;
                case TutorialCommandCodes.VISLST: field.SetCellsVisible(cmd.Addresses, true); break;
                case TutorialCommandCodes.INVLST: field.SetCellsVisible(cmd.Addresses, false); break;
                case TutorialCommandCodes.CLRLST: field.ClearCellValues(cmd.Addresses); break;
                case TutorialCommandCodes.PUTLST: field.PutCells(cmd.CellValues); break;
                case TutorialCommandCodes.SETSRC: field.SetSourceCells(cmd.Addresses); break;
                case TutorialCommandCodes.SETTRG: field.SetTargetCells(cmd.Addresses); break;
                case TutorialCommandCodes.RSTATT:
                // RSTATT and USETAT make the same call.
                case TutorialCommandCodes.USETAT: field.UnsetAttributeCells(cmd.Addresses); break;
                case TutorialCommandCodes.RSTALA: field.UnsetAllAttributeCells(); break;
                case TutorialCommandCodes.SETCOL: field.SetCellColors(cmd.Addresses, cmd.ColorArg); break;
                case TutorialCommandCodes.RSTCOL: field.ResetCellColors(cmd.Addresses); break;
                case TutorialCommandCodes.RSTALC: field.ResetAllCellColors(); break;
                case TutorialCommandCodes.WRITXT:
                    // WRITXT null clears the top text.
                    if (cmd.TextArg == null)
                        field.ClearTutorialText();
                    else
                        field.WriteTutorialText(cmd.TextArg);
                    break;
                case TutorialCommandCodes.SHOTXT: field.ShowTopText(); break;
                case TutorialCommandCodes.HIDTXT: field.HideTopText(); break;
                // Unlike WRITXT, a null text is passed on as is.
                case TutorialCommandCodes.WRITXB: field.WriteBottomText(cmd.TextArg); break;
                case TutorialCommandCodes.SHOTXB: field.ShowBottomText(); break;
                case TutorialCommandCodes.HIDTXB: field.HideBottomText(); break;
                case TutorialCommandCodes.SWCFLD: field.SwitchChoiceField(cmd.StringArg); break;
                case TutorialCommandCodes.SWMODE: field.SwitchMode(cmd.StringArg); break;
                case TutorialCommandCodes.BEGMUS: field.BeginMusic(cmd.StringArg, cmd.BoolArg); break;
                case TutorialCommandCodes.ENDMUS: field.EndMusic(cmd.StringArg); break;
                case TutorialCommandCodes.WAIMSE:
                    // A time of 0 or less does not wait at all; 1500 waits 1.5 seconds.
                    if (cmd.IntArg > 0)
                    {
                        waitRemainingSeconds = cmd.IntArg / 1000f;
                        State = TutorialMachineState.WaitingTimer;
                    }
                    break;
                case TutorialCommandCodes.RECVAL:
                    BeginRecVal(cmd);
                    break;
                case TutorialCommandCodes.IFELSE:
                    // The branch follows the outcome of the last RECVAL (value entered, not timed out).
                    Push(lastRecValAccepted ? cmd.ThenCommands : cmd.ElseCommands, false);
                    break;
                case TutorialCommandCodes.SETVAR:
                    // SETVAR overwrites any earlier value.
                    variables[cmd.VarName] = cmd.VarValue;
                    break;
                case TutorialCommandCodes.ADDVAR:
                    // An unset variable counts as 0, so ADDVAR 5 on a fresh name stores 5.
                    variables[cmd.VarName] = GetVariable(cmd.VarName) + cmd.VarValue;
                    break;
                case TutorialCommandCodes.CHKVAR:
                    Push(Compare(GetVariable(cmd.VarName), cmd.CompareOp, cmd.VarValue) ? cmd.ThenCommands : cmd.ElseCommands, false);
                    break;
                case TutorialCommandCodes.STRLOO:
                    // The body is pushed as a loop frame and repeats until EXILOO removes it.
                    Push(cmd.LoopCommands, true);
                    break;
                case TutorialCommandCodes.EXILOO:
                    // With no enclosing loop this does nothing.
                    ExitInnermostLoop();
                    break;
                case TutorialCommandCodes.BLKSEP:
                    // Leaving the Running state ends the loop in Run; the program stays paused
                    // until NextChapter or PreviousChapter.
                    State = TutorialMachineState.WaitingForBlockNav;
                    break;
            }
        }

        private void BeginRecVal(TutorialCommand cmd)
        {
            // State and target first: focusing asks AllowsEditingCell for this cell.
            recCell = cmd.RecCell;
            // A timeout of 0 or less means no timeout; 3000 gives 3 seconds.
            recValHasTimeout = cmd.IntArg > 0;
            waitRemainingSeconds = cmd.IntArg / 1000f;
            State = TutorialMachineState.WaitingRecVal;
            field.ActivateCell(recCell.X, recCell.Y);
            field.FocusCell(recCell.X, recCell.Y);
        }

        private void EndRecVal(bool accepted)
        {
            // Serves both a matching commit (true) and a timeout (false). It does not run the next
            // commands itself; Tick or OnCellTextCommitted calls Run afterwards.
            lastRecValAccepted = accepted;
            State = TutorialMachineState.Running;
            field.ClearPlayFieldFocus();
        }

        private void Push(List<TutorialCommand> commands, bool isLoop)
        {
            // The new frame starts at index 0.
            frames.Add(new Frame { Commands = commands, IsLoop = isLoop });
        }

        private void ExitInnermostLoop()
        {
            // The innermost loop frame is removed together with every frame above it, such as
            // branches inside the loop. With frames [top, loop, branch], only [top] is left, and
            // execution continues after the STRLOO.
            for (int i = frames.Count - 1; i >= 0; i--)
            {
                if (frames[i].IsLoop)
                {
                    frames.RemoveRange(i, frames.Count - i);
                    return;
                }
            }
        }

        private int CurrentChapter()
        {
            // The top-level command being run: the BLKSEP itself, or the one holding a nested BLKSEP.
            int position = frames[0].Index - 1;
            int chapter = 0;
            // The chapter is the last one whose start is at or before position; with starts 0, 2
            // and 4, position 3 gives chapter 1.
            for (int i = 1; i < chapterStarts.Count; i++)
            {
                if (chapterStarts[i] <= position)
                    chapter = i;
            }
            return chapter;
        }

        private long GetVariable(string name)
        {
            long value;
            return variables.TryGetValue(name, out value) ? value : 0L;
        }

        private static bool Compare(long left, string op, long right)
        {
            // Any other operator compares false, so CHKVAR then takes its Else list.
            switch (op)
            {
                case "<": return left < right;
                case "<=": return left <= right;
                case "=": return left == right;
                case ">=": return left >= right;
                case ">": return left > right;
                default: return false;
            }
        }
    }
}
