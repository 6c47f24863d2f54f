// Stand-in for the Unity engine's Debug (this machine has no Unity): messages go to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);

        public static void Assert(bool condition, object message = null)
        {
            if (!condition) LogError("Assertion failed: " + message);
        }
    }
}
