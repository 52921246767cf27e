/*
 * Decides what a pointer gesture means. While the pointer is held, movement beyond a slop gives
 * Scroll, otherwise reaching the hold time arms a drag, otherwise the gesture stays Pending. On
 * release, small movement counts as a tap. It also decides which source kinds may arm a drag, and
 * whether a pointer-up should end the gesture. All distances are Manhattan (|dx| + |dy|).
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Classifies pointer gestures as tap, scroll or drag.</summary>
    public static class UserGamesTapDragClassifier
    {
        public static float DefaultHoldSeconds => 0.45f;
        public static float DefaultHoldSlopPixels => 10f;
        /// <summary>
        /// The tap threshold comes from game configuration rather than a constant here.
        /// </summary>
        public static float DefaultTapMaxPixels => Conf.GameSettings.CLICK_DEFINITION_MAX_PIXELS_DIFF_FOR_CLICK;

        public static bool HasMoved(Vector2 downPos, Vector2 currentPos, float maxPixels)
        {
            float dx = Mathf.Abs(downPos.x - currentPos.x);
            float dy = Mathf.Abs(downPos.y - currentPos.y);
            // Strictly greater than the limit. Example with a limit of 10: from (100,100) to
            // (106,105) is 6 + 5 = 11, so it has moved; exactly 10 has not.
            return dx + dy > maxPixels;
        }

        public static UserGamesPointerIntent ClassifyWhileHeld(
            Vector2 downPos,
            Vector2 currentPos,
            float elapsedSeconds,
            float holdSeconds,
            float slopPixels)
        {
            // Movement is checked before time, so a pointer past the slop is Scroll even after the
            // hold time has elapsed.
            if (HasMoved(downPos, currentPos, slopPixels))
                return UserGamesPointerIntent.Scroll;
            // Inclusive: an elapsed time of exactly 0.45 seconds with the defaults gives ArmDrag.
            if (elapsedSeconds >= holdSeconds)
                return UserGamesPointerIntent.ArmDrag;
            return UserGamesPointerIntent.Pending;
        }

        public static UserGamesPointerIntent ClassifyWhileHeld(
            Vector2 downPos,
            Vector2 currentPos,
            float elapsedSeconds)
        {
            return ClassifyWhileHeld(
                downPos,
                currentPos,
                elapsedSeconds,
                DefaultHoldSeconds,
                DefaultHoldSlopPixels);
        }

        public static bool IsTapOnRelease(Vector2 downPos, Vector2 upPos, float maxPixels)
        {
            // A release counts as a tap when the total movement is at most maxPixels.
            return !HasMoved(downPos, upPos, maxPixels);
        }

        public static bool IsTapOnRelease(Vector2 downPos, Vector2 upPos)
        {
            return IsTapOnRelease(downPos, upPos, DefaultTapMaxPixels);
        }

        /// <summary>True when this source may become an active drag (protected roots are never sources).</summary>
        public static bool CanArmDrag(
            UserGamesTransferSourceKind source,
            bool isFolder,
            bool canArmZone,
            bool isProtectedRoot = false)
        {
            // isProtectedRoot affects only StorageFolder sources. Source kinds not listed here
            // cannot arm a drag.
            switch (source)
            {
                case UserGamesTransferSourceKind.StorageFile:
                    return !isFolder;
                case UserGamesTransferSourceKind.StorageFolder:
                    return isFolder && !isProtectedRoot;
                case UserGamesTransferSourceKind.FieldContent:
                    return canArmZone;
                case UserGamesTransferSourceKind.SharingClipboard:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>True when a pointer-up should finish a gesture: no mouse button or touch is still down.</summary>
        public static bool ShouldHonorPointerEnd(bool mouseButtonHeld, int touchCount)
        {
            if (mouseButtonHeld)
                return false;
            // This overload rejects the gesture end while any touch is counted, whatever its
            // phase.
            if (touchCount > 0)
                return false;
            return true;
        }

        /// <summary>Same check against the live Unity mouse/touch state at call time.</summary>
        public static bool ShouldHonorPointerEnd()
        {
            if (Input.GetMouseButton(0))
                return false;
            if (Input.touchCount > 0)
            {
                // Only the first touch is inspected. If it is Ended or Canceled, the pointer-up is
                // honoured even though touchCount is still above zero.
                var phase = Input.GetTouch(0).phase;
                if (phase != TouchPhase.Ended && phase != TouchPhase.Canceled)
                    return false;
            }
            return true;
        }
    }
}
