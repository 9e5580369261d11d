// Stand-in for UnityEngine.Debug (Unity's engine core): prints to the console and raises
// Application.logMessageReceived with the entry's LogType, as Unity's log does; like a Unity player, it
// writes the log to Player.log in the persistent data folder, started afresh with each "process".
using System;
using System.IO;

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

    public static class Debug
    {
        private static StreamWriter s_playerLog;

        static Debug()
        {
            FrameDriver.Resetting += () => { s_playerLog?.Dispose(); s_playerLog = null; };
        }

        public static void Log(object message) => Write(LogType.Log, message, Environment.StackTrace);
        public static void LogWarning(object message) => Write(LogType.Warning, message, Environment.StackTrace);
        public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        internal static void LogAssertion(object message) => Write(LogType.Assert, message, Environment.StackTrace);

        // Drawing in the scene view and pausing the editor have nothing to act on outside Unity.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void Break() { }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            s_playerLog ??= new StreamWriter(new FileStream(Path.Combine(Application.persistentDataPath, "Player.log"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true };
            s_playerLog.WriteLine(type == LogType.Log ? text : $"{text}\n{stackTrace}");
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}
