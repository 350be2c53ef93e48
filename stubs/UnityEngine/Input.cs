// Stand-in for Unity's input, screen, time and cursor: no device is attached, so input stays neutral.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Escape = 27,
        Space = 32,
        A = 97, C = 99, D = 100, E = 101, O = 111, P = 112, Q = 113, R = 114, S = 115, U = 117, W = 119, Z = 122,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, LeftControl = 306,
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static bool anyKeyDown => false;

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;
    }

    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3,
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Unity applies a resolution change at the end of the frame. Here width, height and
            // fullScreen change at once.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode == FullScreenMode.FullScreenWindow;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;

        public int systemHeight => 1080;
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public static class Time
    {
        public static float deltaTime => FrameLoop.DeltaTime;

        /// <summary>
        /// Fixed at 0.02 and read-only, unlike Unity, where this value can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        public static float time => FrameLoop.Time;
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
