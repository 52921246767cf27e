/*
 * Tracks idle time since the last edit. Each NoteEdit restarts the wait, ShouldConfirm turns true
 * once timeoutMs has passed, and Cancel or a non-positive timeout keeps it false.
 */
using System;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Idle auto-confirm timer for changing live inputs (numbers, text).
    /// </summary>
    public sealed class ChangingInputAutoConfirmTimer
    {
        private DateTime? startedAt;

        public void NoteEdit(DateTime now)
        {
            startedAt = now;
        }

        public void Cancel()
        {
            startedAt = null;
        }

        public bool ShouldConfirm(DateTime now, int timeoutMs)
        {
            if (timeoutMs <= 0 || startedAt == null) return false;
            return (now - startedAt.Value).TotalMilliseconds >= timeoutMs;
        }
    }
}
