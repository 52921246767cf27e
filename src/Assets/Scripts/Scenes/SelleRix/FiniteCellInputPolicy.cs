namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Shared “when should we auto-confirm typed cell text” rules for finite sets
    /// (e.g. Roman numerals 1–7).
    /// </summary>
    public static class FiniteCellInputPolicy
    {
        /// <summary>
        /// Idle (untouched) empty finite cells must not be auto-confirmed by play
        /// recognition or hint suggestions. The user has to enter at least one
        /// (sanitized) character and let <see cref="NumberSetSpec.IsTypingComplete"/>
        /// flip the cell to Confirmed before the engine sees a value.
        /// </summary>
        public static bool SkipIdleAutoConfirm(NumberSetSpec set)
        {
            return set != null && set.IsFinite;
        }

        /// <summary>
        /// True when the current sanitized text already forms a valid finite token
        /// and typing should auto-confirm to the next axis cell.
        /// </summary>
        public static bool ShouldAutoConfirmAfterTyping(NumberSetSpec set, string cellText)
        {
            return set != null && set.IsTypingComplete(cellText);
        }

        /// <summary>
        /// Focus leave while typing: finite partial input is kept and cancelled so the
        /// cell shows red (invalid) instead of committing an incomplete token.
        /// </summary>
        public static bool ShouldCancelIncompleteLeave(NumberSetSpec set, string cellText)
        {
            if (set == null || !set.IsFinite)
            {
                return false;
            }

            string sanitized = set.SanitizeTyping(cellText);
            if (string.IsNullOrEmpty(sanitized))
            {
                return false;
            }

            return !set.IsTypingComplete(sanitized);
        }

        /// <summary>At commit time, mark user cells whose text is not a valid finite token.</summary>
        public static bool ShouldMarkErrorOnCommit(NumberSetSpec set, string committedText)
        {
            return set != null
                   && set.IsFinite
                   && !string.IsNullOrEmpty(committedText)
                   && !set.TryParse(committedText, out _);
        }
    }
}
