using System;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Options of the save dialog: which save kinds it shows, which one is preselected,
    /// and which ones may be chosen (for the whole list and for the current game).
    /// </summary>
    public class SaveGameOptions
    {
        public bool showTaskOnly = true;
        public bool showWithSolution = true;
        public bool showWithState = true;
        public GameSaveKind defaultKind = GameSaveKind.TaskOnly;
        public Func<GameSaveKind, bool> canSelect;
        public Func<GameSaveKind, bool> canSelectCurrentGame;

        /// <summary>Only <paramref name="kind"/> is shown, preselected and selectable.</summary>
        public static SaveGameOptions ForcedKind(GameSaveKind kind)
        {
            return new SaveGameOptions
            {
                showTaskOnly = kind == GameSaveKind.TaskOnly,
                showWithSolution = kind == GameSaveKind.WithSolution,
                showWithState = kind == GameSaveKind.WithState,
                defaultKind = kind,
                canSelect = k => k == kind,
                canSelectCurrentGame = k => k == kind,
            };
        }
    }
}
