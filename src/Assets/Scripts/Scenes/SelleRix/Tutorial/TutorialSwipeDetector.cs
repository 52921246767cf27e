/*
 * Classifies one pointer gesture as a horizontal left or right swipe. Begin records the start,
 * Cancel drops it, and End classifies only while a gesture is still tracked, which also ends
 * tracking.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    using UnityEngine;
    using Assets.Scripts.Scenes.SelleRix.Ui;

    /// <summary>
    /// Detects a horizontal swipe for tutorial chapter navigation (not pan/pinch).
    /// </summary>
    public sealed class TutorialSwipeDetector
    {
        public float MinDistancePixels { get; set; }
        public float MaxVerticalRatio { get; set; }

        public TutorialSwipeDetector()
        {
            // Defaults: at least 80 px of horizontal travel, and vertical travel at most 0.75 of
            // horizontal.
            MinDistancePixels = 80f;
            MaxVerticalRatio = 0.75f;
        }

        private Vector2 startPos;
        private bool tracking;

        public void Begin(Vector2 screenPos)
        {
            startPos = screenPos;
            tracking = true;
        }

        public void Cancel()
        {
            tracking = false;
        }

        public TutorialSwipeDirection End(Vector2 screenPos)
        {
            if (!tracking)
                return TutorialSwipeDirection.None;

            // Tracking is cleared, so a second End without Begin returns None.
            tracking = false;
            return Classify(startPos, screenPos, MinDistancePixels, MaxVerticalRatio);
        }

        public static TutorialSwipeDirection Classify(
            Vector2 start, Vector2 end,
            float minDistancePixels, float maxVerticalRatio)
        {
            Vector2 delta = end - start;
            float absDx = Mathf.Abs(delta.x);
            float absDy = Mathf.Abs(delta.y);
            // Example: from (0,0) to (-100,60), absDx 100 ≥ 80 and absDy 60 ≤ 75, so the result is
            // Left. Ending at (-100,80) gives None.
            if (absDx < minDistancePixels)
                return TutorialSwipeDirection.None;
            if (absDy > absDx * maxVerticalRatio)
                return TutorialSwipeDirection.None;
            return delta.x < 0f ? TutorialSwipeDirection.Left : TutorialSwipeDirection.Right;
        }
    }
}
