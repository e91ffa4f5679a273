// Stand-in for the Unity engine (Input, Touch, TouchPhase, KeyCode): not Unity's code. There is no
// device here: the input is state that a test sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>The touches of this frame; touchCount follows it.</summary>
        public static Touch[] touches { get; set; } = new Touch[0];

        public static int touchCount { get { return touches.Length; } }

        public static Vector3 mousePosition { get; set; }

        /// <summary>Mouse buttons held down.</summary>
        public static readonly HashSet<int> mouseButtonsHeld = new HashSet<int>();

        /// <summary>Mouse buttons released this frame; cleared when PlayerLoop.Step ends the frame.</summary>
        public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();

        /// <summary>Keys pressed this frame; cleared when PlayerLoop.Step ends the frame.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetMouseButton(int button)
        {
            return mouseButtonsHeld.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return mouseButtonsUp.Contains(button);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        internal static void EndFrame()
        {
            mouseButtonsUp.Clear();
            keysDown.Clear();
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
    }

    public enum KeyCode
    {
        Escape = 27,
    }
}
