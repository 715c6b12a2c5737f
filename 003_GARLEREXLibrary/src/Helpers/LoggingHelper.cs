/*
 * Static wrappers that forward messages to an optional IFrameworkLogger, using a type parameter as
 * the source. The class also keeps named stopwatches for console timing. The log wrappers do
 * nothing when the logger is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GARLEREX.Library.Diagnostics;

namespace GARLEREX.Library.Helpers
{
    public class LoggingHelper
    {
        /// <summary>
        /// Shared by all callers in the process. A name must be added with AddStopwatch before Stop
        /// can use it.
        /// </summary>
        private static Dictionary<string, Stopwatch> _stopwatches = new Dictionary<string, Stopwatch>();

        public static void ConsoleWriteLine(string message)
        {
            Console.WriteLine(message);
        }

        public static void LogDebug<T>(IFrameworkLogger logger, string message)
        {
            logger?.LogDebug<T>(message);
        }

        public static void LogInformation<T>(IFrameworkLogger logger, string message)
        {
            logger?.LogInformation<T>(message);
        }

        public static void LogWarning<T>(IFrameworkLogger logger, string message, Exception ex)
        {
            logger?.LogWarning<T>(ex, message);
        }

        public static void LogError<T>(IFrameworkLogger logger, string message, Exception ex)
        {
            logger?.LogError<T>(ex, message);
        }

        public static void AddStopwatch(string name)
        {
            // Reusing a name restarts the timing by replacing the earlier stopwatch.
            _stopwatches[name] = Stopwatch.StartNew();
        }

        public static void Stop(string name, string message)
        {
            // An unknown name throws KeyNotFoundException. The entry stays in the dictionary after
            // it is stopped.
            var stopwatch = _stopwatches[name];
            stopwatch.Stop();
            ConsoleWriteLine($"{message}: {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
