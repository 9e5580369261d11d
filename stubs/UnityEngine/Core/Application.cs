// Stand-in for UnityEngine.Application (Unity's engine core). persistentDataPath comes from the
// IXMEZO_PERSISTENT_DATA_PATH environment variable (default: ~/.local/share/Ixmezo); Quit ends the
// host's loop; OpenURL only logs the address.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_persistentDataPath;

        public static event LogCallback logMessageReceived;

        public static string version => "1.0.0";

        public static bool isEditor => false;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>True once Application.Quit was called: the host stops its frame loop.</summary>
        public static bool HasQuit { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    string configured = Environment.GetEnvironmentVariable("IXMEZO_PERSISTENT_DATA_PATH");
                    s_persistentDataPath = string.IsNullOrEmpty(configured)
                        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Ixmezo")
                        : configured;
                    Directory.CreateDirectory(s_persistentDataPath);
                }
                return s_persistentDataPath;
            }
        }

        public static void Quit()
        {
            HasQuit = true;
        }

        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived == null) return;
            foreach (LogCallback callback in logMessageReceived.GetInvocationList())
            {
                // As in Unity, a failing log handler doesn't reach the code that logged: it is only printed.
                try
                {
                    callback(condition, stackTrace, type);
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"[Exception in a log handler] {exception}");
                }
            }
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            HasQuit = false;
            s_persistentDataPath = null;
        }
    }
}
