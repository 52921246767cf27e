using UnityEngine;

namespace Assets.Scripts.Util
{
    public static class VirtualScreenUiLayout
    {
        /// <summary>
        /// Anchors a full-canvas UI rect horizontally to the virtual screen (inside the side margins) and
        /// vertically between the given fractions of the screen height.
        /// </summary>
        public static void ApplyHorizontalBounds(RectTransform rt, float anchorMinY, float anchorMaxY, float minimalYXRatioPercent)
        {
            if (rt == null)
            {
                return;
            }
            VirtualScreenRect vs = VirtualScreen.ComputeCurrent(minimalYXRatioPercent);
            rt.anchorMin = new Vector2(vs.NormalizedX(0f), anchorMinY);
            rt.anchorMax = new Vector2(vs.NormalizedX(1f), anchorMaxY);
            rt.offsetMin = new Vector2(0f, rt.offsetMin.y);
            rt.offsetMax = new Vector2(0f, rt.offsetMax.y);
        }
    }
}
