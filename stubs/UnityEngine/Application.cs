// Stand-in for the Unity engine (Application, RuntimePlatform, Security): not Unity's code. The
// paths, platform and isEditor are settings that the start or a test sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static readonly List<LogCallback> logCallbacks = new List<LogCallback>();
        internal static bool quitRequested;

        public static string dataPath { get; set; }
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }

        /// <summary>True once Quit has been asked for; the start ends its frames then.</summary>
        public static bool isQuitRequested { get { return quitRequested; } }

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void RegisterLogCallbackThreaded(LogCallback handler)
        {
            lock (logCallbacks)
            {
                logCallbacks.Add(handler);
            }
        }
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Security
    {
        /// <summary>Web players fetched a socket policy before connecting; there is nothing to fetch here.</summary>
        public static bool PrefetchSocketPolicy(string ip, int atPort)
        {
            return true;
        }
    }
}
