// Stand-in for Unity's Debug: each message is one line on the console with its level, and is passed to
// Application.logMessageReceived. DrawLine draws nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        [ThreadStatic] static bool s_InHandler;

        static void Write(LogType type, string condition, string stackTrace)
        {
            string line = (condition + (string.IsNullOrEmpty(stackTrace) ? "" : " | " + stackTrace.Trim()))
                .Replace("\r\n", " | ").Replace('\n', ' ').Replace('\r', ' ');
            Console.Out.WriteLine("[" + type + "] " + line);
            if (s_InHandler) return;
            s_InHandler = true;
            try
            {
                Application.RaiseLog(condition, stackTrace ?? "", type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("[Exception] in Application.logMessageReceived: " + e.Message);
            }
            finally
            {
                s_InHandler = false;
            }
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        /// <summary>
        /// Handlers of Application.logMessageReceived get an empty stack trace here, whereas Unity
        /// by default passes the calling script's stack trace for Log, LogWarning and LogError.
        /// </summary>
        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }

        /// <summary>
        /// The context object is ignored here, as in the other context overloads below; in Unity it
        /// links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }

        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }

        public static void LogWarning(object message, Object context) { LogWarning(message); }

        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }

        public static void LogError(object message) { Write(LogType.Error, Text(message), ""); }

        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", "");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, Text(message), "");
        }

        public static void DrawLine(Vector3 start, Vector3 end) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
