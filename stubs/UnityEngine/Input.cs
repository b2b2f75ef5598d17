// Stands in for the Unity engine: Screen (a fixed size) and Input (one finger, both the mouse and the first touch as on a
// device; nothing else is pressed). The finger is moved through Finger, the stand-in's own API, which the host's console uses.
namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1 }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // What the frame reads: taken from Finger when the frame starts.
        static bool s_Held, s_Down, s_Up;
        static Vector3 s_Position, s_Delta;

        // A touch lasts from the frame it goes down to the frame it is lifted in, both included.
        public static int touchCount { get { return s_Held || s_Up ? 1 : 0; } }
        public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }
        public static Touch GetTouch(int index)
        {
            if (index >= touchCount) throw new UnityException("Index out of bounds.");
            return new Touch { position = s_Position, deltaPosition = s_Delta, phase = s_Down ? TouchPhase.Began : TouchPhase.Moved };
        }
        public static Vector3 mousePosition { get { return s_Position; } }
        public static bool mousePresent { get { return false; } }
        public static bool anyKey { get { return s_Held; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_Held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
        public static float GetAxis(string axisName) { return 0f; }

        internal static void NextFrame()
        {
            s_Down = Finger.s_Pressed && !s_Held;
            s_Up = !Finger.s_Pressed && s_Held;
            s_Held = Finger.s_Pressed;
            s_Delta = Finger.s_Position - s_Position;
            s_Position = Finger.s_Position;
        }
        internal static void Reset()
        {
            s_Held = s_Down = s_Up = Finger.s_Pressed = false;
            s_Position = s_Delta = Finger.s_Position = Vector3.zero;
        }
    }

    /// <summary>The stand-in's own API (not Unity's): the finger on the screen, in pixels. Input shows a change from the next frame on.</summary>
    public static class Finger
    {
        internal static bool s_Pressed;
        internal static Vector3 s_Position;

        public static void Press(Vector2 position) { s_Position = position; s_Pressed = true; }
        public static void MoveTo(Vector2 position) { s_Position = position; }
        public static void Release() { s_Pressed = false; }
    }
}
