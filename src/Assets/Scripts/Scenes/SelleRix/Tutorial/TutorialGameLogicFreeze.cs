namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// While a tutorial runs, the program alone drives the board: GameLogic does not evaluate cells,
    /// does not check for the end of the game and does not move the focus.
    /// </summary>
    public static class TutorialGameLogicFreeze
    {
        public static bool ShouldFreeze(TutorialSessionController session)
        {
            return session != null && session.IsRunning;
        }
    }
}
