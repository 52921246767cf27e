using Assets.Scripts.Util;
using Xunit;

namespace SelleRix.Tests
{
    public class VirtualScreenTests
    {
        [Theory]
        [InlineData(1920f, 1080f, 100f, 420f, 1500f)]   // landscape: a centred 1080 x 1080 square, side margins
        [InlineData(1080f, 1920f, 100f, 0f, 1080f)]     // portrait: the whole screen
        [InlineData(1000f, 1500f, 200f, 125f, 875f)]    // at least twice as high as wide
        public void VirtualScreenIsTheLargestCentredAreaWithTheMinimalRatio(float w, float h, float ratio, float left, float right)
        {
            // Width is min(w, h * 100 / ratio), centred. For 1000 x 1500 at 200: 750 wide, so left
            // 125 and right 875.
            VirtualScreenRect vs = VirtualScreen.Compute(w, h, ratio);
            Assert.Equal(left, vs.Left, 3);
            Assert.Equal(right, vs.Right, 3);
            // The virtual screen always takes the full screen height.
            Assert.Equal(h, vs.Height, 3);
            Assert.Equal(left > 0f, vs.UsesSideMargins);
            Assert.Equal(right / w, vs.NormalizedRight, 4);
        }

        [Fact]
        public void MetricsAreVirtualScreenPercentsInCanvasUnits()
        {
            // 2160 x 3840 is the 1080 x 1920 reference canvas scaled by 2.
            VirtualScreenRect vs = VirtualScreen.Compute(2160f, 3840f, 100f);
            // At scale 2, 10% of 3840 is 384 pixels, which is 192 canvas units.
            Assert.Equal(192f, VirtualScreenMetrics.HeightLayoutUnits(10f, vs, 2160f, 3840f), 3);
            // 10% of the 2160-pixel virtual width is 216 pixels, which is 108 canvas units.
            Assert.Equal(108f, VirtualScreenMetrics.WidthCanvasUnits(10f, vs), 3);
            // 2000 x 1000 gives a 1000-wide area from 500 to 1500. The point a quarter of the way
            // across is at 750, and 750 / 2000 = 0.375.
            Assert.Equal(0.375f, VirtualScreen.Compute(2000f, 1000f, 100f).NormalizedX(0.25f), 4);
        }
    }
}
