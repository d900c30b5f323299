// Stand-in for UnityEngine.Debug and its logger: writes log lines to the console, draws nothing.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;

        public void Log(LogType logType, object message)
        {
            if (!logEnabled) return;
            string text = message == null ? "Null" : message.ToString();
            // Plain messages go to standard output, other types to standard error with a bracketed
            // type prefix; Unity sends all to its console and log unprefixed.
            string line = logType == LogType.Log ? text : "[" + logType + "] " + text;
            if (logType == LogType.Log) Console.Out.WriteLine(line);
            else Console.Error.WriteLine(line);
        }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger();

        public static ILogger unityLogger => s_Logger;

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        /// <summary>
        /// The context is ignored here; in Unity it links the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => s_Logger.Log(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.Log(LogType.Warning, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.Log(LogType.Error, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => s_Logger.Log(LogType.Exception, exception);
        /// <summary>
        /// Checked in every build here; Unity compiles Debug.Assert calls out where
        /// UNITY_ASSERTIONS is undefined.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
