namespace Assets.Scripts.Util.Qr
{
    /// <summary>Square QR module grid (quiet zone included); y = 0 is the top row.</summary>
    public sealed class QrMatrix
    {
        private readonly bool[,] dark;

        internal QrMatrix(bool[,] dark)
        {
            this.dark = dark;
        }

        /// <summary>Modules per side.</summary>
        public int Size
        {
            get { return dark.GetLength(0); }
        }

        public bool IsDark(int x, int y)
        {
            return dark[y, x];
        }
    }
}
