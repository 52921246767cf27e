using UnityEngine;

namespace Assets.Scripts.Util
{
    public static class MyUtil
    {
        /// <summary>Black on light backgrounds, white on dark ones (perceived luminance).</summary>
        public static Color getOppositeBlackWhiteColor(Color background)
        {
            float luminance = 0.299f * background.r + 0.587f * background.g + 0.114f * background.b;
            return luminance >= 0.5f ? Color.black : Color.white;
        }
    }
}
