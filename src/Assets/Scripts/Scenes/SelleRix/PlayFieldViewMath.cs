/*
 * Models zoom and pan for the play field as a scale and an offset, mapping layout points to world
 * points by world = layout·scale + offset. Callers keep the scale and offset themselves and pass
 * them into each call. The gesture classifier reads the same zoom test to choose pinch, pan or
 * nothing for a touch count.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// SelleRix play-field zoom/pan model: scale/offset math.
    /// </summary>
    public static class PlayFieldViewMath
    {
        public const float MinScale = 1f;
        public const float MaxScale = 3f;
        /// <summary>
        /// Tolerance for float noise, so a scale that lands a hair above 1 still counts as
        /// unzoomed.
        /// </summary>
        public const float ZoomEpsilon = 0.001f;

        public static float ClampScale(float scale)
        {
            return Mathf.Clamp(scale, MinScale, MaxScale);
        }

        public static bool IsZoomed(float scale)
        {
            return scale > MinScale + ZoomEpsilon;
        }

        public static Vector2 LayoutToWorld(Vector2 layout, float scale, Vector2 offset)
        {
            return layout * scale + offset;
        }

        /// <summary>
        /// Inverts LayoutToWorld. A scale near zero returns the origin instead of dividing.
        /// </summary>
        public static Vector2 WorldToLayout(Vector2 world, float scale, Vector2 offset)
        {
            if (Mathf.Abs(scale) < 0.0001f)
            {
                return Vector2.zero;
            }

            return (world - offset) / scale;
        }

        /// <summary>
        /// Lets the zoomed content move at most half the viewport times (scale − 1) each way. For
        /// example, a half-width of 400 at scale 2 gives ±400. When the view is unzoomed the offset
        /// resets to zero.
        /// </summary>
        public static Vector2 ClampOffset(Vector2 offset, float scale, float viewportHalfWidth, float viewportHalfHeight)
        {
            if (!IsZoomed(scale))
            {
                return Vector2.zero;
            }

            float maxX = Mathf.Max(0f, viewportHalfWidth * (scale - 1f));
            float maxY = Mathf.Max(0f, viewportHalfHeight * (scale - 1f));
            return new Vector2(
                Mathf.Clamp(offset.x, -maxX, maxX),
                Mathf.Clamp(offset.y, -maxY, maxY));
        }

        /// <summary>
        /// Keeps layoutPoint pinned under worldAnchor. For example, a layout point of (100,0), an
        /// anchor of (150,0) and a scale of 2 give an offset of (−50,0). The offset is not clamped
        /// here.
        /// </summary>
        public static void ApplyScaleAround(ref float scale, ref Vector2 offset, float newScale,
            Vector2 layoutPoint, Vector2 worldAnchor)
        {
            scale = ClampScale(newScale);
            offset = worldAnchor - layoutPoint * scale;
        }
    }

    public static class PlayFieldGestureClassifier
    {
        public static PlayFieldGestureKind Classify(int touchCount, float scale, bool userGesturesAllowed)
        {
            if (!userGesturesAllowed)
            {
                return PlayFieldGestureKind.None;
            }

            // Two or more touches count as a pinch whether or not the view is zoomed. One touch
            // pans only while zoomed, and zero touches give None.
            if (touchCount >= 2)
            {
                return PlayFieldGestureKind.Pinch;
            }

            if (touchCount == 1 && PlayFieldViewMath.IsZoomed(scale))
            {
                return PlayFieldGestureKind.Pan;
            }

            return PlayFieldGestureKind.None;
        }

        /// <summary>
        /// Returns the ratio of finger distances, so 200 to 250 gives 1.25. A previous distance
        /// near zero returns 1, which means no change.
        /// </summary>
        public static float PinchScaleFactor(float previousDistance, float currentDistance)
        {
            if (previousDistance < 0.0001f)
            {
                return 1f;
            }

            return currentDistance / previousDistance;
        }

        /// <summary>
        /// Swipes are allowed only at base scale, because a one-finger drag pans while the view is
        /// zoomed.
        /// </summary>
        public static bool AllowsTutorialSwipe(float scale)
        {
            return !PlayFieldViewMath.IsZoomed(scale);
        }
    }
}
