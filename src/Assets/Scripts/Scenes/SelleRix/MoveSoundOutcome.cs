/*
 * Possible move outcomes for sound, with None as the default value.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum MoveSoundOutcome
    {
        None,
        CellDeleted,
        WrongMove,
        GoodMove,
        UnconnectedMove
    }
}
