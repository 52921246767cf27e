using Assets.Scripts.Util.Qr;
using UnityEngine;
using Xunit;

namespace SelleRix.Tests
{
    public class QrCodeEncoderTests
    {
        // A short share link (53 bytes) needs version 4 at level M: 33 modules per side.
        [Fact]
        public void ShareUrlGivesVersionSizePlusQuietZoneWithThreeFinderPatterns()
        {
            // Quiet zone of 4 light modules on every side.
            const int quiet = 4;
            Assert.True(QrCodeEncoder.TryEncode("https://games.example/arcoring/play/current?s=Ab3dE9x",
                out QrMatrix m, out string error, QrErrorCorrectionLevel.M, quiet));
            Assert.Null(error);
            // Version 4 is 17 + 4 * 4 = 33 modules, plus 4 on each side = 41.
            Assert.Equal(33 + 2 * quiet, m.Size);
            // Left or top edge of a far-side finder: 41 - 4 - 7 = 30.
            int far = m.Size - quiet - 7;
            AssertFinder(m, quiet, quiet);
            AssertFinder(m, far, quiet);
            AssertFinder(m, quiet, far);
            // Corners lie in the quiet zone, so they are light.
            Assert.False(m.IsDark(0, 0));
            Assert.False(m.IsDark(m.Size - 1, m.Size - 1));

            // The texture has the top row (y = 0) at its top, i.e. at the highest texture row.
            Texture2D tex = QrCodeTextureFactory.Create(m, 2);
            Assert.Equal(m.Size * 2, tex.width);
            for (int y = 0; y < m.Size; y++)
                for (int x = 0; x < m.Size; x++)
                    Assert.Equal(m.IsDark(x, y), tex.GetPixel(2 * x + 1, 2 * (m.Size - 1 - y) + 1).r < 0.5f);
        }

        [Fact]
        public void TextPastByteCapacityFailsWithError()
        {
            // One byte past what level M can hold.
            string text = new string('a', QrCodeEncoder.MaxByteCapacity(QrErrorCorrectionLevel.M) + 1);
            Assert.False(QrCodeEncoder.TryEncode(text, out QrMatrix m, out string error, QrErrorCorrectionLevel.M, 4));
            // No matrix on failure, only the error text.
            Assert.Null(m);
            Assert.False(string.IsNullOrEmpty(error));
        }

        // 7x7 finder: dark ring, light ring, dark 3x3 core; light separator around it inside the symbol.
        private static void AssertFinder(QrMatrix m, int left, int top)
        {
            for (int y = 0; y < 7; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    bool ring = x == 0 || y == 0 || x == 6 || y == 6;
                    bool core = x >= 2 && x <= 4 && y >= 2 && y <= 4;
                    Assert.Equal(ring || core, m.IsDark(left + x, top + y));
                }
            }
        }
    }
}
