// Stand-in for Unity's UnityEngine.Input, Touch and TouchPhase: the mouse and touch state the host (or a test) sets each frame.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Input
    {
        static bool s_Held, s_PreviousHeld;
        static Touch[] s_Touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }

        // Button 0 is the one the host holds; the others are never pressed.
        public static bool GetMouseButton(int button) => button == 0 && s_Held;

        public static bool GetMouseButtonDown(int button) => button == 0 && s_Held && !s_PreviousHeld;

        public static bool GetMouseButtonUp(int button) => button == 0 && !s_Held && s_PreviousHeld;

        public static int touchCount => s_Touches.Length;

        public static Touch GetTouch(int index) => s_Touches[index];

        // Host-facing: the mouse for the coming frame; Down/Up follow from the previous frame's held state.
        public static void SetMouse(Vector3 position, bool buttonHeld)
        {
            mousePosition = position;
            s_Held = buttonHeld;
        }

        // Host-facing: the touches for the coming frames, phases as the caller gives them; none = no touch.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches ?? new Touch[0];
        }

        internal static void EndFrame() => s_PreviousHeld = s_Held;

        internal static void ResetInput()
        {
            s_Held = s_PreviousHeld = false;
            s_Touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
