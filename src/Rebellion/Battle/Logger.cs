/*
 * Forwards log, warning and error messages unchanged to Unity's Debug console, giving battle code
 * one output point.
 */
using UnityEngine;

namespace Rebellion.Battle
{
    public static class Logger
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }
    }
}
