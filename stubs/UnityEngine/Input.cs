// Stand-in for Unity's Input and KeyCode: there is no pointer or keyboard; taps on controls reach the game through the
// host's `click` lines instead, so every key reads as up and the pointer sits at (0, 0). A tap anywhere (Tap, the host's
// `tap`) holds the mouse button and a touch down in the next frame and lifts them in the one after. A drag (Drag, the
// host's `drag`) holds them at a point on the screen now and in the next frame and lifts them there in the one after.
namespace UnityEngine
{
    public static class Input
    {
        internal static int s_TapFrame = -2, s_DragFrame = -2;
        static Vector3 s_DragPosition;

        /// <summary>Stand-in only: a tap anywhere on the screen, from the next frame.</summary>
        public static void Tap() { s_TapFrame = Time.frameCount + 1; }

        /// <summary>Stand-in only: a drag (its press already made) held at that screen point, let go there after the next frame.</summary>
        public static void Drag(Vector3 position) { s_DragFrame = Time.frameCount + 1; s_DragPosition = position; }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => Time.frameCount <= s_DragFrame + 1 ? s_DragPosition : Vector3.zero;
        public static int touchCount => GetMouseButton(0) || GetMouseButtonUp(0) ? 1 : 0;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;

        public static bool GetMouseButton(int button) => GetMouseButtonDown(button) || button == 0 && Time.frameCount <= s_DragFrame;
        public static bool GetMouseButtonDown(int button) => button == 0 && Time.frameCount == s_TapFrame;
        public static bool GetMouseButtonUp(int button) => button == 0 && (Time.frameCount == s_TapFrame + 1 || Time.frameCount == s_DragFrame + 1);

        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(string name) => false;

        public static float GetAxis(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
