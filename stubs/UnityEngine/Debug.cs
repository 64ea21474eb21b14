// Stand-in for the Unity engine's Debug class: only the members that XEvaluation calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes the library's messages to the console in place of Unity's log.
    /// </summary>
    public static class Debug
    {
        /// <summary>
        /// Writes a message to standard output.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>
        /// Writes an error message to standard error.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
