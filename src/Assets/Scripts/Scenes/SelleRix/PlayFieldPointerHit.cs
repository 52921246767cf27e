/*
 * Decides what a pointer press means. A point is tested against an inclusive rectangle, and the
 * two hit results become a user event, with the choice field taking priority. A press counts as a
 * drag or drop rather than a click once the pointer has moved or been held past configured limits.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// SelleRix click hit classification and click/drag distinction.
    /// </summary>
    public static class PlayFieldPointerHit
    {
        /// <summary>
        /// Inclusive on all four edges, so a point lying exactly on a border counts as inside.
        /// </summary>
        public static bool Contains(float x, float y, float left, float bottom, float right, float top)
        {
            return x >= left && x <= right && y >= bottom && y <= top;
        }

        /// <summary>
        /// The choice-field test comes first, so a press that hits both areas reports
        /// CHOICE_FIELD_CLICKED.
        /// </summary>
        public static UserEventType Classify(bool worldInChoiceField, bool layoutInPlayField)
        {
            if (worldInChoiceField)
            {
                return UserEventType.CHOICE_FIELD_CLICKED;
            }

            if (layoutInPlayField)
            {
                return UserEventType.PLAY_FIELD_CLICKED;
            }

            return UserEventType.NONE;
        }
    }

    public static class PointerClickClassifier
    {
        /// <summary>
        /// Uses the click limits from Conf.GameSettings for the pixel and seconds thresholds.
        /// </summary>
        public static bool IsDragOrDrop(Vector3 downPos, Vector3 currentPos, double elapsedSeconds)
        {
            return IsDragOrDrop(downPos, currentPos, elapsedSeconds,
                Conf.GameSettings.CLICK_DEFINITION_MAX_PIXELS_DIFF_FOR_CLICK,
                Conf.GameSettings.CLICK_DEFINITION_MAX_SECONDS_DIFF_FOR_CLICK);
        }

        public static bool IsDragOrDrop(Vector3 downPos, Vector3 currentPos, double elapsedSeconds,
            int maxPixels, double maxSeconds)
        {
            // Movement is the Manhattan distance in x and y, and z is ignored. For example,
            // (10,10) to (14,13) gives 4+3=7. Values equal to either limit still count as a click.
            if (System.Math.Abs(downPos.x - currentPos.x) + System.Math.Abs(downPos.y - currentPos.y) > maxPixels)
            {
                return true;
            }

            if (elapsedSeconds > maxSeconds)
            {
                return true;
            }

            return false;
        }
    }
}
