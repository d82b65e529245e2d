// Stand-in for Unity's Application (+LogCallback, LogType, RuntimePlatform, SystemLanguage,
// NetworkReachability, ThreadPriority): the game runs as an Android player; dataPath is the repository's
// src/ (the game's Assets folder), persistentDataPath is $GAME_DATA_DIR or ./GameData; Quit only sets
// the stand-in's isQuitting flag, which the host reads.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public static class Application
    {
        static string s_DataPath;

        // Stand-in only: set by Quit; the host stops running frames when it is set. Cleared by PlayerLoop.Reset.
        public static bool isQuitting { get; private set; }

        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }

        public static bool isEditor { get { return false; } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // The device's language: the system culture's (its English name), Unknown for one the enum lacks.
        public static SystemLanguage systemLanguage
        {
            get
            {
                string name = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName.Split(' ')[0];
                return Enum.TryParse(name, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static string version { get { return "1.0"; } }

        // The repository's src/ (the folder holding Game.csproj), found from the working directory or the
        // program's folder.
        public static string dataPath
        {
            get
            {
                if (s_DataPath == null) s_DataPath = FindDataPath();
                return s_DataPath;
            }
        }

        static string FindDataPath()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj"))) return Path.Combine(dir.FullName, "src");
                    if (dir.Name == "src" && File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src");
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        // $GAME_DATA_DIR, or GameData under the working directory; read on each use.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
                dir = Path.GetFullPath(dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit()
        {
            isQuitting = true;
        }

        // A new start of the player: no log handlers yet (the game's load-time methods add theirs again).
        internal static void ResetState()
        {
            isQuitting = false;
            logMessageReceived = null;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers != null) handlers(condition, stackTrace, type);
        }
    }
}
