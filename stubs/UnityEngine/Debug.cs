// Stand-in for the Unity engine (Debug, LogType, its handling of escaped exceptions): not Unity's code.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        /// <summary>
        /// Like Unity, an exception that escapes a worker thread or an async callback is logged
        /// and the process goes on. Set once, when this assembly loads.
        /// </summary>
        [ModuleInitializer]
        internal static void CatchEscapedExceptions()
        {
            ExceptionHandling.SetUnhandledExceptionHandler(e =>
            {
                LogException(e);
                return true;
            });
        }

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        /// <summary>Lines drawn so far. There is no scene view: a line is only counted.</summary>
        public static int drawnLines;

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
            drawnLines++;
        }

        public static void LogException(Exception exception)
        {
            Send(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            Send(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
        }

        private static void Send(string text, string stackTrace, LogType type)
        {
            Console.WriteLine(text);
            Application.LogCallback[] callbacks;
            lock (Application.logCallbacks)
            {
                callbacks = Application.logCallbacks.ToArray();
            }
            foreach (Application.LogCallback callback in callbacks)
            {
                callback(text, stackTrace, type);
            }
        }
    }
}
