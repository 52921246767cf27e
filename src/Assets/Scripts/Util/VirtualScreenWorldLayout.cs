/*
 * Fits a world-space sprite to the virtual screen. It turns the virtual screen's pixel corners
 * into world points through the main camera, then stretches and centres the transform so that the
 * sprite's bounds span those points, keeping the z scale and z position.
 */
using UnityEngine;

namespace Assets.Scripts.Util
{
    public static class VirtualScreenWorldLayout
    {
        /// <summary>Scales and centres the sprite on t so that it covers the virtual screen as seen by the main camera.</summary>
        public static void FitSpriteToVirtualScreen(Transform t, float minimalYXRatioPercent)
        {
            SpriteRenderer sr = t != null ? t.GetComponent<SpriteRenderer>() : null;
            Camera cam = Camera.main;
            if (sr == null || sr.sprite == null || cam == null)
            {
                return;
            }

            VirtualScreenRect vs = VirtualScreen.ComputeCurrent(minimalYXRatioPercent);
            Vector3 leftBottom = cam.ScreenToWorldPoint(new Vector3(vs.Left, vs.Bottom, 0f));
            Vector3 rightTop = cam.ScreenToWorldPoint(new Vector3(vs.Right, vs.Top, 0f));
            Vector3 spriteSize = sr.sprite.bounds.size;
            if (spriteSize.x <= 0f || spriteSize.y <= 0f)
            {
                return;
            }

            // Each axis is scaled separately as world span over sprite size, so the sprite's
            // aspect ratio is not kept. For example, a span of 10 units over a 2-unit sprite gives
            // an x scale of 5.
            t.localScale = new Vector3(
                (rightTop.x - leftBottom.x) / spriteSize.x,
                (rightTop.y - leftBottom.y) / spriteSize.y,
                t.localScale.z);
            t.position = new Vector3(
                (leftBottom.x + rightTop.x) / 2f,
                (leftBottom.y + rightTop.y) / 2f,
                t.position.z);
        }
    }
}
