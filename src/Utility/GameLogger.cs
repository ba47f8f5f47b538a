using UnityEngine;

namespace GarviTec.Core.Utility
{
    /// <summary>
    /// Logs to the Unity console with the context's LogTag in front. A context whose EnableLogging
    /// is off prints nothing, errors included; a message without a context is always printed.
    /// </summary>
    public class GameLogger
    {
        protected GameLogger()
        {
        }

        public static void Log(string message, ILoggable context = null)
        {
            if (IsEnabled(context))
            {
                Debug.Log(Format(message, context), context as Object);
            }
        }

        public static void LogWarning(string message, ILoggable context = null)
        {
            if (IsEnabled(context))
            {
                Debug.LogWarning(Format(message, context), context as Object);
            }
        }

        public static void LogError(string message, ILoggable context = null)
        {
            if (IsEnabled(context))
            {
                Debug.LogError(Format(message, context), context as Object);
            }
        }

        private static bool IsEnabled(ILoggable context)
        {
            return context == null || context.EnableLogging;
        }

        private static string Format(string message, ILoggable context)
        {
            return context == null ? message : $"[{context.LogTag}] {message}";
        }
    }
}
