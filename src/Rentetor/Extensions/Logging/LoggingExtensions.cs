using UnityEngine;

namespace Rentetor.Extensions.Logging
{
    /// <summary>Logging with the object as context, so the console entry leads to it.</summary>
    public static class LoggingExtensions
    {
        public static void Log(this Object context, string message) => Debug.Log(message, context);

        public static void LogError(this Object context, string message) => Debug.LogError(message, context);
    }
}
