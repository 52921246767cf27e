/*
 * Three save kinds: the task alone, with solution, or with state.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum GameSaveKind
    {
        TaskOnly,
        WithSolution,
        WithState
    }
}
