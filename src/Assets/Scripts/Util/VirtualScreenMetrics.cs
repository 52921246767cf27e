using System;

namespace Assets.Scripts.Util
{
    /// <summary>
    /// Virtual-screen percentages in the layout units of the game's canvases
    /// (CanvasScaler: scale with screen size, reference 1080x1920, match 0.5).
    /// </summary>
    public static class VirtualScreenMetrics
    {
        private const float ReferenceWidth = 1080f;
        private const float ReferenceHeight = 1920f;

        /// <summary>The given percent of the virtual-screen height in canvas layout units.</summary>
        public static float HeightLayoutUnits(float percent, VirtualScreenRect vs, float physicalWidth, float physicalHeight)
        {
            return vs.Height * percent / 100f / CanvasScale(physicalWidth, physicalHeight);
        }

        /// <summary>The given percent of the virtual-screen width in canvas layout units.</summary>
        public static float WidthCanvasUnits(float percent, VirtualScreenRect vs)
        {
            return vs.Width * percent / 100f / CanvasScale(vs.PhysicalWidth, vs.PhysicalHeight);
        }

        /// <summary>Scale factor of a canvas matching width and height half and half (geometric mean).</summary>
        private static float CanvasScale(float physicalWidth, float physicalHeight)
        {
            if (physicalWidth <= 0f || physicalHeight <= 0f)
            {
                return 1f;
            }
            return (float)Math.Sqrt(physicalWidth / ReferenceWidth * (physicalHeight / ReferenceHeight));
        }
    }
}
