// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;

namespace UnityEngine
{
    /// <summary>Logs to the console: messages and warnings to standard output, errors to standard error.</summary>
    public static class Debug
    {
        /// <summary>
        /// A null message prints an empty line here; Unity logs "Null".
        /// </summary>
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("WARNING: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("ERROR: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("EXCEPTION: " + exception); }
    }
}
