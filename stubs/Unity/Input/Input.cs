// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What the host pressed this frame (see UnityEngine.StandIn.HostInput); no touches.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly bool[] mouseDown = new bool[3];
        internal static readonly bool[] mouseUp = new bool[3];
        internal static readonly bool[] mouseHeld = new bool[3];
        internal static Vector3 mousePositionValue;

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return keysHeld.Contains(key);
        }

        public static bool anyKeyDown
        {
            get { return keysDown.Count > 0 || mouseDown[0] || mouseDown[1] || mouseDown[2]; }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < 3 && mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < 3 && mouseUp[button];
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < 3 && mouseHeld[button];
        }

        public static Vector3 mousePosition
        {
            get { return mousePositionValue; }
        }

        /// <summary>
        /// Always zero in this stub, unlike Unity, which reports how far the mouse wheel scrolled
        /// in the current frame.
        /// </summary>
        public static Vector2 mouseScrollDelta
        {
            get { return Vector2.zero; }
        }

        /// <summary>
        /// Always 0 in this stub, unlike Unity, which counts the fingers currently touching the
        /// screen.
        /// </summary>
        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new UnityException("Index out of bounds.");
        }

        internal static void ResetAll()
        {
            keysDown.Clear();
            keysHeld.Clear();
            for (int i = 0; i < 3; i++)
            {
                mouseDown[i] = false;
                mouseUp[i] = false;
                mouseHeld[i] = false;
            }
            mousePositionValue = Vector3.zero;
        }
    }
}
