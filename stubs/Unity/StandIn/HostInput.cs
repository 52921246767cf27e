// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Input from the host, seen by the game in the next Player.Step. PressKey: GetKeyDown and GetKey are true in
    /// that frame only. SetMousePosition: Input.mousePosition from the next frame on. MouseButtonDown/Up: the edge
    /// (GetMouseButtonDown/Up) in the next frame, GetMouseButton held from the down frame until the up frame.
    /// Edges that would repeat within a frame (down then up of one button, a key twice) wait for the frame after,
    /// so Click(pos) = position and button-0 down in the next frame, button-0 up in the frame after.
    /// </summary>
    public static class HostInput
    {
        private enum Kind
        {
            Key,
            Position,
            Down,
            Up
        }

        private struct Event
        {
            public Kind kind;
            public KeyCode key;
            public int button;
            public Vector3 position;
        }

        private static readonly List<Event> pending = new List<Event>();

        public static void PressKey(KeyCode key)
        {
            pending.Add(new Event { kind = Kind.Key, key = key });
        }

        public static void SetMousePosition(Vector3 screenPos)
        {
            pending.Add(new Event { kind = Kind.Position, position = screenPos });
        }

        public static void MouseButtonDown(int button)
        {
            pending.Add(new Event { kind = Kind.Down, button = button });
        }

        public static void MouseButtonUp(int button)
        {
            pending.Add(new Event { kind = Kind.Up, button = button });
        }

        public static void Click(Vector3 screenPos)
        {
            SetMousePosition(screenPos);
            MouseButtonDown(0);
            MouseButtonUp(0);
        }

        internal static void ResetAll()
        {
            pending.Clear();
        }

        /// <summary>Turns the queued events of this frame into Input state.</summary>
        internal static void ApplyFrame()
        {
            // Held keys are cleared every frame, so GetKey is true only in the press frame; Unity
            // keeps it true while the key stays down.
            Input.keysDown.Clear();
            Input.keysHeld.Clear();
            for (int i = 0; i < 3; i++)
            {
                Input.mouseDown[i] = false;
                Input.mouseUp[i] = false;
            }
            bool[] touched = new bool[3];
            int used = 0;
            foreach (Event e in pending)
            {
                if (e.kind == Kind.Key)
                {
                    if (Input.keysDown.Contains(e.key)) break;
                    Input.keysDown.Add(e.key);
                    Input.keysHeld.Add(e.key);
                }
                else if (e.kind == Kind.Position)
                {
                    if (touched[0] || touched[1] || touched[2]) break;
                    Input.mousePositionValue = e.position;
                }
                else if (e.button >= 0 && e.button < 3)
                {
                    if (touched[e.button]) break;
                    touched[e.button] = true;
                    bool down = e.kind == Kind.Down;
                    Input.mouseDown[e.button] = down;
                    Input.mouseUp[e.button] = !down;
                    Input.mouseHeld[e.button] = down;
                }
                used++;
            }
            pending.RemoveRange(0, used);
        }
    }
}
