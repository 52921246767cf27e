using UnityEngine;

namespace Assets.Scripts.Util
{
    public static class VirtualScreen
    {
        /// <summary>
        /// The largest centred area of the physical screen whose height/width ratio is at least
        /// minimalYXRatioPercent/100; on wider screens the rest are side margins.
        /// </summary>
        public static VirtualScreenRect Compute(float physicalWidth, float physicalHeight, float minimalYXRatioPercent)
        {
            float width = physicalWidth;
            if (minimalYXRatioPercent > 0f && physicalHeight * 100f < physicalWidth * minimalYXRatioPercent)
            {
                width = physicalHeight * 100f / minimalYXRatioPercent;
            }
            float left = (physicalWidth - width) / 2f;
            return new VirtualScreenRect
            {
                Left = left,
                Right = left + width,
                Bottom = 0f,
                Top = physicalHeight,
                PhysicalWidth = physicalWidth,
                PhysicalHeight = physicalHeight
            };
        }

        public static VirtualScreenRect ComputeCurrent(float minimalYXRatioPercent)
        {
            return Compute(Screen.width, Screen.height, minimalYXRatioPercent);
        }
    }
}
