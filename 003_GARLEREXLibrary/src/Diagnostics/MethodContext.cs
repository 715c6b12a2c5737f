using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GARLEREX.Library.Diagnostics
{
    /// <summary>
    /// Opened at the start of a method and ended in its finally block; when timing is on, End logs
    /// how long the method took. A null logger logs nothing.
    /// </summary>
    public class MethodContext
    {
        private readonly IFrameworkLogger _logger;
        private readonly string _methodName;
        private readonly Stopwatch _stopwatch;

        public MethodContext(IFrameworkLogger logger, bool timeMethod, [CallerMemberName] string methodName = "")
        {
            _logger = logger;
            _methodName = methodName;
            _stopwatch = timeMethod ? Stopwatch.StartNew() : null;
        }

        public void LogDebug<TSource>(string message, params object[] propertyValues)
        {
            _logger?.LogDebug<TSource>(message, propertyValues);
        }

        public void End(string message = null)
        {
            if (_stopwatch == null)
                return;

            _stopwatch.Stop();
            _logger?.LogDebug("{MethodName} {EndMessage} took {ElapsedMilliseconds} ms", null, _methodName, message, _stopwatch.ElapsedMilliseconds);
        }
    }
}
