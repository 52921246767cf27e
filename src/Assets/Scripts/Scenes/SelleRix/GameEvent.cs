using UnityEngine;
using System;
using Assets.Scripts.Conf;
using Prefabs;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Game Event: one recorded change of a play field cell.
    /// It holds value, state and grounded flag before and after the change and is used for undo, redo and replay.
    /// </summary>
    public class GameEvent
    {

        // --------------------------
        // Member variables 
        // --------------------------

        /// <summary>
        /// If a move touches several pieces at once, moveGroupId groups them so Ctrl+Z undoes the whole move in one step.
        /// </summary>
        public int MoveGroupId;

        /// <summary>Timestamp of the game event.</summary>
        public DateTime Ts;

        /// <summary>The cell that changed</summary>
        public HexaScript PlayFieldObj;

        /// <summary>New value of the field.</summary>
        public string NewValue;

        /// <summary>previous value of the field.</summary>
        public string OldValue;

        /// <summary>The previous state of the field</summary>
        public HexaState OldState;

        /// <summary>The new state of the field</summary>
        public HexaState NewState;

        /// <summary>Grounded flag of the cell before and after the change.</summary>
        public bool OldIsGrounded;
        public bool NewIsGrounded;

        // --------------------------
        // Properties
        // --------------------------
        /// <summary>Kind of change (state or value).</summary>
        public GameEventType EventType
        {
            get
            {
                return NewState == OldState ? GameEventType.VALUE_CHANGED : GameEventType.STATE_CHANGED;
            }
        }

        // --------------------------
        // Methods
        // --------------------------
        /// <summary>
        /// Default constructor.
        /// </summary>
        public GameEvent()
        {
            Ts = DateTime.MinValue;
            PlayFieldObj = null;
            OldValue = "";
            NewValue = "";
            OldState = HexaState.None;
            NewState = HexaState.None;
            OldIsGrounded = false;
            NewIsGrounded = false;
            MoveGroupId = 0;
        }

        /// <summary>
        /// Every parameter set.
        /// </summary>
        /// <param name="ts">timestamp</param>
        /// <param name="argPlayFieldObj">PlayFieldObj</param>
        /// <param name="argOldValue">Old  value</param>
        /// <param name="argOldState">OldState</param>
        public GameEvent(DateTime ts, HexaScript argPlayFieldObj, string argOldValue, HexaState argOldState)
        {
            Ts = ts;
            PlayFieldObj = argPlayFieldObj;
            OldValue = argOldValue;
            NewValue = argPlayFieldObj.Text;
            OldState = argOldState;
            NewState = argPlayFieldObj.MyState;
            OldIsGrounded = argPlayFieldObj.IsGrounded;
            NewIsGrounded = argPlayFieldObj.IsGrounded;
        }

        /// <summary>
        /// with OldState and current time
        /// </summary>
        /// <param name="argPlayFieldObj">PlayFieldObj</param>
        /// <param name="argOldValue">Old old value</param>
        /// <param name="argOldState">The old state</param>
        public GameEvent(HexaScript argPlayFieldObj, string argOldValue, HexaState argOldState)
            : this(DateTime.Now, argPlayFieldObj, argOldValue, argOldState)
        {
        }

        /// <summary>
        /// Old value and current time
        /// </summary>
        /// <param name="argPlayFieldObj">PlayFieldObj</param>
        /// <param name="argOldValue">Old old value</param>
        public GameEvent(HexaScript argPlayFieldObj, string argOldValue)
            : this(DateTime.Now, argPlayFieldObj, argOldValue, HexaState.None)
        {
        }


        /// <summary>
        /// Override ToString function
        /// </summary>
        /// <returns>long info string of the object.</returns>
        public override string ToString()
        {
            return "{ts:" + Ts.ToString() + ", playFieldObj:" + PlayFieldObj.ToString() + ", oldValue:" + OldValue
                   + ", oldState:" + OldState.ToString() + ", newState:" + NewState.ToString() + "}";
        }


        /// <summary> Reset all fields to default </summary>
        public void Init()
        {
            Ts = DateTime.MinValue;
            PlayFieldObj = null;
            OldValue = "";
            NewValue = "";
            OldState = HexaState.None;
            NewState = HexaState.None;
            OldIsGrounded = false;
            NewIsGrounded = false;
            MoveGroupId = 0;
        }

        /// <summary>Deep copy for the current-event delta (all fields).</summary>
        public void CopyFrom(GameEvent other)
        {
            Ts = other.Ts;
            CopyFields(other);
        }

        /// <summary>Copies game state fields but keeps <see cref="Ts" /> (for undo-with-restore logging).</summary>
        public void CopyFromWithoutTs(GameEvent other)
        {
            CopyFields(other);
        }

        private void CopyFields(GameEvent other)
        {
            PlayFieldObj = other.PlayFieldObj;
            OldValue = other.OldValue;
            NewValue = other.NewValue;
            OldState = other.OldState;
            NewState = other.NewState;
            OldIsGrounded = other.OldIsGrounded;
            NewIsGrounded = other.NewIsGrounded;
            MoveGroupId = other.MoveGroupId;
            ApplyNewToCell(other);
        }

        /// <summary>Visuals-only UI states must not land on undo/replay targets.</summary>
        public static bool IsTransientUiState(HexaState state)
        {
            return state == HexaState.Changing || state == HexaState.Activ;
        }

        /// <summary>
        /// Durable state for a cell whose committed glyph is <paramref name="value"/>.
        /// Empty commit → <see cref="HexaState.None"/>; glyph + parked → SetAndUngrounded.
        /// </summary>
        public static HexaState DurableStateForUndo(string value, bool isGrounded)
        {
            if (string.IsNullOrEmpty(value))
            {
                return HexaState.None;
            }

            return isGrounded ? HexaState.SetAndGrounded : HexaState.SetAndUngrounded;
        }

        /// <summary>Replay one sub-event toward its pre-move snapshot (Ctrl+Z).</summary>
        public static void ApplyOldToCell(GameEvent e)
        {
            if (e?.PlayFieldObj == null)
            {
                return;
            }

            e.PlayFieldObj.Text = e.OldValue;
            HexaState targetState = e.OldState;
            if (IsTransientUiState(targetState))
            {
                targetState = DurableStateForUndo(e.OldValue, e.OldIsGrounded);
            }

            e.PlayFieldObj.MyState = targetState;
            e.PlayFieldObj.IsGrounded = e.OldIsGrounded;
        }

        /// <summary>Replay one sub-event toward its post-move snapshot (Ctrl+Y / undone Set restore).</summary>
        public static void ApplyNewToCell(GameEvent e)
        {
            if (e?.PlayFieldObj == null)
            {
                return;
            }

            e.PlayFieldObj.Text = e.NewValue;
            HexaState targetState = e.NewState;
            if (IsTransientUiState(targetState))
            {
                targetState = DurableStateForUndo(e.NewValue, e.NewIsGrounded);
            }

            e.PlayFieldObj.MyState = targetState;
            e.PlayFieldObj.IsGrounded = e.NewIsGrounded;
        }

        /// <summary>
        /// This method is necessary for the Undo and Redo functions, because the entries are only swapped
        /// </summary>
        public void SwapValues()
        {
            string tempValue = OldValue;
            string newValue = NewValue;
            NewValue = tempValue;
            OldValue = newValue;
            PlayFieldObj.Text = NewValue;
        }

    } // End of class GameEvent
} // End Namespace 
