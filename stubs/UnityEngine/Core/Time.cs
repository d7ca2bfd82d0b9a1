// Stand-in for Unity's UnityEngine.Time and Screen: frame times the EngineLoop advances, and the screen size the host sets.
namespace UnityEngine
{
    public class Time
    {
        static float s_DeltaTime;
        internal static double s_Time; // scaled time since the start, for WaitForSeconds

        // Scaled by timeScale; inside FixedUpdate it is fixedDeltaTime, as in Unity.
        public static float deltaTime => EngineLoop.s_InFixedStep ? fixedDeltaTime : s_DeltaTime;

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        // Frames run since the start (or the last EngineLoop.Reset).
        public static int frameCount => EngineLoop.s_FrameCount;

        internal static void Advance(float frameTime)
        {
            unscaledDeltaTime = frameTime;
            s_DeltaTime = frameTime * timeScale;
            s_Time += s_DeltaTime;
        }

        internal static void ResetTime()
        {
            s_DeltaTime = 0f;
            s_Time = 0;
            unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public sealed class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
