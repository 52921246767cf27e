/*
 * Four main states: OuterGame, NewGame, InGame and End.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum MainStateType
    {
        OuterGame,
        NewGame,
        InGame,
        End
    }
}
