// Stand-in for UnityEngine.Debug: the log goes to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message, null);
        public static void Log(object message, Object context) => Write("Log", message, context);
        public static void LogWarning(object message) => Write("Warning", message, null);
        public static void LogWarning(object message, Object context) => Write("Warning", message, context);
        public static void LogError(object message) => Write("Error", message, null);
        public static void LogError(object message, Object context) => Write("Error", message, context);
        public static void LogException(Exception exception) => Write("Exception", exception, null);

        private static void Write(string level, object message, Object context)
        {
            var text = level == "Log" ? $"{message}" : $"[{level}] {message}";
            // The context's name is added to the text, which the engine does not do: it only links
            // the entry to the object.
            if (context is not null)
            {
                text += $" ({context.name})";
            }
            if (level == "Log")
            {
                Console.Out.WriteLine(text);
            }
            else
            {
                Console.Error.WriteLine(text);
            }
        }
    }
}
