// Stand-in for Unity's Screen, SleepTimeout, SystemInfo and QualitySettings: plain values of a landscape 1920x1080 phone
// (the game's own comments describe 16:9 landscape screens); setters keep what they are given.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        const int DefaultWidth = 1920;
        const int DefaultHeight = 1080;

        static int s_Width = DefaultWidth;
        static int s_Height = DefaultHeight;

        static Screen()
        {
            PlayerLoop.OnReset += () =>
            {
                s_Width = DefaultWidth;
                s_Height = DefaultHeight;
                fullScreen = true;
                sleepTimeout = SleepTimeout.SystemSetting;
            };
        }

        public static int width => s_Width;
        public static int height => s_Height;
        public static float dpi => 440f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width and height change at once here. In Unity a resolution switch takes effect only
            // when the current frame ends, so width and height keep their old values until then.
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            SetResolution(width, height, fullscreenMode != FullScreenMode.Windowed);
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Stand-in Device";
        public static string deviceName => "stand-in";
        public static string deviceUniqueIdentifier => "00000000000000000000000000000000";
        public static string operatingSystem => "Android OS (stand-in)";
        public static string graphicsDeviceName => "Stand-in GPU";
        public static int graphicsMemorySize => 2048;
        public static int graphicsShaderLevel => 50;
        public static int systemMemorySize => 4096;
        public static int processorCount => Environment.ProcessorCount;
    }

    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Low", "High" };
        static int s_Level = 1;

        static QualitySettings()
        {
            PlayerLoop.OnReset += () => { s_Level = 1; antiAliasing = 0; };
        }

        public static string[] names => (string[])s_Names.Clone();
        public static int antiAliasing { get; set; }

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Math.Max(0, Math.Min(s_Names.Length - 1, index));
        }
    }
}
