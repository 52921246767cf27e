namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>Outcome of loading a tutorial program from the g-server.</summary>
    public sealed class TutorialLoadResult
    {
        public bool Success;
        public bool Unavailable;
        public string ErrorDetail;
        public TutorialProgram Program;
    }
}
