namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>A play-field cell: column X, row Y (0-based).</summary>
    public readonly struct TutorialCellAddress
    {
        public TutorialCellAddress(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }
}
