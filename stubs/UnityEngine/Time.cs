// Stand-in for Unity's Time: frame-based, every frame lasts 1/30 s (deltaTime = 1/30 * timeScale), so every
// run repeats exactly; realtimeSinceStartup counts unscaled frame time, not the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 30f;

        internal static double s_Time;       // scaled
        internal static double s_Unscaled;
        static int s_FrameCount;
        static float s_TimeScale = 1f;

        public static float deltaTime { get { return Step * s_TimeScale; } }

        public static float unscaledDeltaTime { get { return Step; } }

        public static float time { get { return (float)s_Time; } }

        public static float unscaledTime { get { return (float)s_Unscaled; } }

        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }

        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        // PlayerLoop, at the start of each frame.
        internal static void Advance()
        {
            s_FrameCount++;
            s_Time += Step * s_TimeScale;
            s_Unscaled += Step;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_Unscaled = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
