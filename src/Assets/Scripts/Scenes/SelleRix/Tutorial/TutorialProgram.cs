using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>
    /// A parsed tutorial program: a flat list of commands (chapters are separated by BLKSEP).
    /// </summary>
    public sealed class TutorialProgram
    {
        public string Name { get; set; }
        public string Lang { get; set; }
        public List<TutorialCommand> Commands { get; } = new List<TutorialCommand>();
    }
}
