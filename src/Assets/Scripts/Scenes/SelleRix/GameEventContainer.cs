using UnityEngine;
using System;
using System.Collections.Generic;
using Prefabs;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Container for game events (undo/redo).
    /// </summary>
    public class GameEventContainer
    {
        // --------------------------
        // Member variables 
        // --------------------------

        readonly List<GameEvent> lastMutatedGroupApplyOrder = new List<GameEvent>();

        int nextMoveGroupId = 1;

        /// <summary>The record of the current game event</summary>
        public GameEvent CurrentGameEvent = new GameEvent();

        /// <summary>List of all events that occurred in the game (undo stack + future events).</summary>
        public List<GameEvent> GameEventStack = new List<GameEvent>();

        /// <summary>The last event that took place / you are currently. From here until the end you are undone events.</summary>
        public int AfterLastEventIndex;

        /// <summary>Event (firing new event). Have to be observed from externe handler.</summary>
        public bool IsFired;

        /// <summary>True when the last mutation was an undo or a redo.</summary>
        public bool LastMutationWasUndoRedo;

        /// <summary>True when the last mutation was Ctrl+Z (used with <see cref="LastMutationWasUndoRedo" /> by triangle/HexaText).</summary>
        public bool LastMutationWasUndo;

        // --------------------------
        // Methods
        // --------------------------

        /// <summary>Return if an event has been fired. Reset IsFired if true.</summary>
        /// <returns>True if an event has been fired.</returns>
        public bool CheckEventIsFired()
        {
            bool ret = false;
            if (IsFired)
            {
                IsFired = false;
                ret = true;
            }
            return ret;
        }


        /// <summary>Create and save a new Game Event.</summary>
        public void FireNewEvent(HexaScript pfCell, string oldValue)
        {
            FireNewEvent(pfCell, oldValue, pfCell.MyState);
        }

        /// <summary>Create and save a new Game Event.</summary>
        public void FireNewEvent(HexaScript pfCell, HexaState oldState)
        {
            FireNewEvent(pfCell, pfCell.Text, oldState);
        }

        /// <summary>Create and save a new Game Event.</summary>
        public void FireNewEvent(HexaScript pfCell, string oldValue, HexaState oldState)
        {
            GameEvent newEvent = new GameEvent(pfCell, oldValue, oldState);
            if (GameEvent.IsTransientUiState(newEvent.OldState))
            {
                newEvent.OldState = GameEvent.DurableStateForUndo(oldValue, pfCell.IsGrounded);
            }
            newEvent.MoveGroupId = nextMoveGroupId++;
            DiscardRedoTail();
            PushEvent(newEvent);
            CurrentGameEvent.CopyFrom(newEvent);
            LastMutationWasUndoRedo = false;
            LastMutationWasUndo = false;
            IsFired = true;

        }

        /// <summary>
        /// Register a cell change inside the already open move so HexaText / triangle visual updates can share the same undo group.
        /// Does not increment <see cref="nextMoveGroupId" />.
        /// </summary>
        public void RecordCellChangeInCurrentMove(
            HexaScript pfCell,
            string oldValue,
            HexaState oldState,
            bool oldIsGrounded)
        {
            GameEvent newEvent = new GameEvent(pfCell, oldValue, oldState);
            newEvent.OldIsGrounded = oldIsGrounded;
            newEvent.MoveGroupId = CurrentGameEvent.MoveGroupId;
            PushEvent(newEvent);
        }

        /// <summary>
        /// Drop any future events past the undo cursor so a brand-new action starts a fresh timeline.
        /// </summary>
        void DiscardRedoTail()
        {
            if (AfterLastEventIndex < GameEventStack.Count)
            {
                GameEventStack.RemoveRange(AfterLastEventIndex, GameEventStack.Count - AfterLastEventIndex);
            }
        }


        /// <summary>
        /// Adds an event at the current undo cursor and advances the cursor past it.
        /// </summary>
        /// <param name="newEvent">Game event</param>
        void PushEvent(GameEvent newEvent)
        {
            if (GameEventStack.Count == AfterLastEventIndex)
            {
                GameEventStack.Add(newEvent);
                AfterLastEventIndex = GameEventStack.Count;
            }
            else
            {
                GameEventStack[AfterLastEventIndex] = newEvent;
                AfterLastEventIndex++;
            }
        }


        /// <summary>
        /// Undo <b>one whole move</b>: every sub-event that belongs to the last <see cref="GameEvent.MoveGroupId" /> stack, not just
        /// the final cell (so several touched cells roll back together).
        /// </summary>
        public void UndoGameEvent()
        {
            if (AfterLastEventIndex <= 0)
            {
                return;
            }

            lastMutatedGroupApplyOrder.Clear();
            int gid = GameEventStack[AfterLastEventIndex - 1].MoveGroupId;
            int writeStart = AfterLastEventIndex - 1;
            while (writeStart > 0 && GameEventStack[writeStart - 1].MoveGroupId == gid)
            {
                writeStart--;
            }

            for (int i = AfterLastEventIndex - 1; i >= writeStart; i--)
            {
                GameEvent.ApplyOldToCell(GameEventStack[i]);
                lastMutatedGroupApplyOrder.Add(GameEventStack[i]);
            }

            AfterLastEventIndex = writeStart;
            GameEvent head = GameEventStack[writeStart];
            CurrentGameEvent.PlayFieldObj = head.PlayFieldObj;
            CurrentGameEvent.OldValue = head.NewValue;
            CurrentGameEvent.NewValue = head.OldValue;
            CurrentGameEvent.OldState = head.NewState;
            CurrentGameEvent.NewState = head.OldState;
            CurrentGameEvent.OldIsGrounded = head.NewIsGrounded;
            CurrentGameEvent.NewIsGrounded = head.OldIsGrounded;
            CurrentGameEvent.MoveGroupId = head.MoveGroupId;
            CurrentGameEvent.Ts = DateTime.Now;
            LastMutationWasUndoRedo = true;
            LastMutationWasUndo = true;
            IsFired = true;
        }

        /// <summary>Copy final <c>playFieldObj</c> values into the primary sub-event of the current move (Set-tool finalize).</summary>
        public void CaptureNewAttributesOnCurrentPrimary()
        {
            if (AfterLastEventIndex <= 0)
            {
                return;
            }

            int gid = CurrentGameEvent.MoveGroupId;
            int writeStart = AfterLastEventIndex - 1;
            while (writeStart > 0 && GameEventStack[writeStart - 1].MoveGroupId == gid)
            {
                writeStart--;
            }

            GameEvent head = GameEventStack[writeStart];
            if (head.PlayFieldObj == null)
            {
                return;
            }

            head.NewValue = head.PlayFieldObj.Text;
            head.NewState = head.PlayFieldObj.MyState;
            head.NewIsGrounded = head.PlayFieldObj.IsGrounded;
            CurrentGameEvent.NewValue = head.NewValue;
            CurrentGameEvent.NewState = head.NewState;
            CurrentGameEvent.NewIsGrounded = head.NewIsGrounded;
        }

        /// <summary>
        /// True when the open move already logged a row for this cell,
        /// so HexaText must not open a second group.
        /// </summary>
        public bool IsCellRecordedInCurrentMove(HexaScript hex)
        {
            if (hex == null || AfterLastEventIndex <= 0)
            {
                return false;
            }

            int gid = CurrentGameEvent.MoveGroupId;
            for (int i = AfterLastEventIndex - 1; i >= 0; i--)
            {
                GameEvent ev = GameEventStack[i];
                if (ev.MoveGroupId != gid)
                {
                    break;
                }

                if (ev.PlayFieldObj == hex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Re-apply each cell of the last undone or redone group from the tracked snapshot.
        /// </summary>
        public void ReapplyLastMutatedGroup()
        {
            foreach (GameEvent e in lastMutatedGroupApplyOrder)
            {
                if (LastMutationWasUndo)
                {
                    GameEvent.ApplyOldToCell(e);
                }
                else
                {
                    GameEvent.ApplyNewToCell(e);
                }
            }
        }

        /// <summary>
        /// Redo <b>one whole move</b>: every sub-event in the next <see cref="GameEvent.MoveGroupId" /> after <see cref="AfterLastEventIndex" />
        /// (same thing as replaying up until the following breakpoint), not only the final cell.
        /// </summary>
        public void RedoGameEvent()
        {
            if (AfterLastEventIndex >= GameEventStack.Count)
            {
                return;
            }

            lastMutatedGroupApplyOrder.Clear();
            int gid = GameEventStack[AfterLastEventIndex].MoveGroupId;
            int start = AfterLastEventIndex;
            int j = start;
            while (j < GameEventStack.Count && GameEventStack[j].MoveGroupId == gid)
            {
                GameEvent.ApplyNewToCell(GameEventStack[j]);
                lastMutatedGroupApplyOrder.Add(GameEventStack[j]);
                j++;
            }

            GameEvent head = GameEventStack[start];
            CurrentGameEvent.PlayFieldObj = head.PlayFieldObj;
            CurrentGameEvent.OldValue = head.OldValue;
            CurrentGameEvent.NewValue = head.NewValue;
            CurrentGameEvent.OldState = head.OldState;
            CurrentGameEvent.NewState = head.NewState;
            CurrentGameEvent.OldIsGrounded = head.OldIsGrounded;
            CurrentGameEvent.NewIsGrounded = head.NewIsGrounded;
            CurrentGameEvent.MoveGroupId = head.MoveGroupId;
            CurrentGameEvent.Ts = DateTime.Now;
            LastMutationWasUndoRedo = true;
            LastMutationWasUndo = false;
            AfterLastEventIndex = j;
            IsFired = true;
        }

        /// <summary>
        /// Resets stack/index, flags plus <see cref="CurrentGameEvent" />.
        /// </summary>
        public void Init()
        {
            GameEventStack.Clear();
            AfterLastEventIndex = 0;
            IsFired = false;
            LastMutationWasUndoRedo = false;
            LastMutationWasUndo = false;
            lastMutatedGroupApplyOrder.Clear();
            nextMoveGroupId = 1;

            CurrentGameEvent.Init();
        }} // End of class GameEventContainer
} // End Namespace 
