using UnityEngine;

namespace Assets.Scripts.Conf
{
    /// <summary>Sprite geometry for the translucent focus-lens overlay.</summary>
    public static class FocusLensGeometry
    {
        /// <summary>Outer hex corner radius of the runtime hex mesh in local units.</summary>
        public const float HexSpriteCircumradius = 0.5f;

        /// <summary>
        /// Fallback sprite stroke mid-circle radius in local units.
        /// </summary>
        public const float RingSpriteCircumradius = 0.35f;

        /// <summary>
        /// Factor applied to max(extents.x, extents.y) of the ring sprite bounds.
        /// </summary>
        public const float RingStrokeExtentFactor = 0.7f;

        /// <summary>
        /// Extent factor for target-field hover halos.
        /// </summary>
        public const float TargetRingStrokeExtentFactor = 0.9f;

        /// <summary>Sprite render opacity (RGB unchanged).</summary>
        public const float RingOpacity = 0.5f;

        /// <summary>High order: drawn above field-surface / background sprites in play mode.</summary>
        public const int SortingOrder = 1000;

        /// <summary>
        /// Local Z toward the camera.
        /// </summary>
        public const float TowardCameraLocalZ = -3f;

        /// <summary>
        /// Flat-top outer-corner angles: first corner at 0°, ccw each 60°.
        /// </summary>
        private const float FlatTopVertexStartAngleDeg = 0f;

        /// <summary>
        /// Hex mesh (flat-top, circumradius <c>m</c>).
        /// Returns the euclidean radius of the farthest outer corner after applying
        /// <paramref name="focusScaleFactor"/> to the pre-focus local scale.
        /// </summary>
        public static float ComputeHexVertexRadiusWorld(float focusScaleFactor, Vector3 hexLocalScaleBeforeFocus)
        {
            // X and Y are scaled separately. A non-uniform scale stretches the hex, so the
            // farthest corner has to be searched for. A negative scale is squared away below.
            float mx = hexLocalScaleBeforeFocus.x * focusScaleFactor * HexSpriteCircumradius;
            float my = hexLocalScaleBeforeFocus.y * focusScaleFactor * HexSpriteCircumradius;
            float max = 0f;
            for (int i = 0; i < 6; ++i)
            {
                // With scale (2, 1), factor 1: mx = 1 and my = 0.5. The 0° corner gives 1, and the
                // 60° corner gives sqrt(0.5² + 0.433²) ≈ 0.661, so the result is 1.
                float angleRad = (FlatTopVertexStartAngleDeg + i * 60f) * Mathf.Deg2Rad;
                float lx = mx * Mathf.Cos(angleRad);
                float ly = my * Mathf.Sin(angleRad);
                max = Mathf.Max(max, Mathf.Sqrt(lx * lx + ly * ly));
            }
            return max;
        }

        /// <summary>
        /// Lens local scale: same distance as the hex circumradius from center,
        /// divided by the default sprite ring circumradius.
        /// </summary>
        public static float ComputeFocusLensScale(float focusScaleFactor, Vector3 hexLocalScaleBeforeFocus)
        {
            return ComputeFocusLensScale(focusScaleFactor, hexLocalScaleBeforeFocus, RingSpriteCircumradius);
        }

        /// <summary>Lens local scale matching a resolved sprite-ring stroke radius.</summary>
        public static float ComputeFocusLensScale(
            float focusScaleFactor,
            Vector3 hexLocalScaleBeforeFocus,
            float ringStrokeRadius)
        {
            // A zero or negative radius would divide by zero or flip the scale, so it falls back
            // to 0.35.
            if (ringStrokeRadius <= 0f)
            {
                ringStrokeRadius = RingSpriteCircumradius;
            }

            // At uniform scale 1 and factor 1, this is 0.5 / 0.35 ≈ 1.43.
            return ComputeHexVertexRadiusWorld(focusScaleFactor, hexLocalScaleBeforeFocus)
                / ringStrokeRadius;
        }

        /// <summary>
        /// Sprite-ring mid-circle radius for the focus lens.
        /// </summary>
        public static float ResolveRingStrokeRadius(Sprite ringSprite)
        {
            return ResolveRingStrokeRadius(ringSprite, RingStrokeExtentFactor);
        }

        /// <summary>Sprite-ring mid-circle radius for target-field hover halos.</summary>
        public static float ResolveTargetRingStrokeRadius(Sprite ringSprite)
        {
            return ResolveRingStrokeRadius(ringSprite, TargetRingStrokeExtentFactor);
        }

        public static float ResolveRingStrokeRadius(Sprite ringSprite, float extentFactor)
        {
            // A missing sprite or a non-positive factor falls back to the fixed 0.35 radius.
            if (ringSprite == null || extentFactor <= 0f)
            {
                return RingSpriteCircumradius;
            }

            // Extents are half sizes, and the larger axis is used. With extents (0.5, 0.4) and
            // factor 0.7, the radius is 0.35.
            return Mathf.Max(ringSprite.bounds.extents.x, ringSprite.bounds.extents.y)
                * extentFactor;
        }

        public static Color WithRingOpacity(Color color)
        {
            // Any incoming alpha is discarded; only RGB from the caller is kept.
            color.a = RingOpacity;
            return color;
        }

        /// <summary>Play mode: stay on, tinted to the given color.</summary>
        public static void ShowForPlay(GameObject focusLens, Color color)
        {
            // SetVisible already ignores null, so activation comes first and the null check below
            // only guards the property access.
            SetVisible(focusLens, true);
            if (focusLens == null)
            {
                return;
            }

            // Centers the lens on its parent and overwrites any previous offset.
            focusLens.transform.localPosition = new Vector3(0f, 0f, TowardCameraLocalZ);
            var sr = focusLens.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.color = WithRingOpacity(color);
                sr.sortingOrder = SortingOrder;
            }
        }

        /// <summary>Shows or hides the focus lens.</summary>
        public static void SetVisible(GameObject focusLens, bool visible)
        {
            if (focusLens == null)
            {
                return;
            }

            focusLens.SetActive(visible);
        }
    }
}
