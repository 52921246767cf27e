/*
 * Handling of a received board: none, apply state, or solution.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum ReceivedBoardAction
    {
        None,
        ApplyState,
        ApplySolutionEditable,
        ShowSolutionReadOnly
    }
}
