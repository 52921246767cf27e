namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Which save kinds (task / solution / state) a save, share or load form shows and lets the player
    /// pick, and whether it offers "current game only" while a game list is open.
    /// </summary>
    public class SaveKindUiState
    {
        public bool Visible;
        public bool ShowTask;
        public bool ShowSolution;
        public bool ShowState;
        public bool CanSelectTask;
        public bool CanSelectSolution;
        public bool CanSelectState;
        /// <summary>Solution selectable when only the current game of the list is saved.</summary>
        public bool CanSelectSolutionCurrentGame;
        /// <summary>State selectable when only the current game of the list is saved.</summary>
        public bool CanSelectStateCurrentGame;
        public bool ShowCurrentGameOnly;
        public bool DefaultCurrentGameOnly;
    }
}
