/*
 * Chooses the sound for a cell edit from flags the caller supplies. Nothing plays outside
 * play-like modes or on undo or redo. An empty new value plays a delete sound only if the cell
 * held something before. Otherwise an arithmetic error outranks grounding, and grounding picks a
 * good move over an unconnected one.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public static class GameMoveSoundResolver
    {
        public static MoveSoundOutcome Resolve(
            bool isPlayLikeMode,
            bool isUndoRedo,
            string oldValue,
            string newValue,
            bool isArithmeticError,
            bool isGrounded)
        {
            if (!isPlayLikeMode || isUndoRedo)
            {
                return MoveSoundOutcome.None;
            }

            if (string.IsNullOrEmpty(newValue))
            {
                return string.IsNullOrEmpty(oldValue)
                    ? MoveSoundOutcome.None
                    : MoveSoundOutcome.CellDeleted;
            }

            if (isArithmeticError)
            {
                return MoveSoundOutcome.WrongMove;
            }

            return isGrounded
                ? MoveSoundOutcome.GoodMove
                : MoveSoundOutcome.UnconnectedMove;
        }
    }
}
