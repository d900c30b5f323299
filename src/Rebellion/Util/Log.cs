using UnityEngine;

namespace Rebellion.Util
{
    /// <summary>
    /// Log lines of the game's own.
    /// </summary>
    public static class Log
    {
        /// <summary>Logs a timing measurement, formatted like string.Format.</summary>
        public static void OutputProfiler(string format, params object[] args)
        {
            Debug.LogFormat(format, args);
        }
    }
}
