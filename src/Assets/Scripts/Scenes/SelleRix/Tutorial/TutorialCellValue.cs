namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    /// <summary>A play-field cell with the value written into it (PUTLST) or expected from the user (RECVAL).</summary>
    public readonly struct TutorialCellValue
    {
        public TutorialCellValue(int x, int y, string value)
        {
            X = x;
            Y = y;
            Value = value;
        }

        public int X { get; }
        public int Y { get; }
        public string Value { get; }
    }
}
