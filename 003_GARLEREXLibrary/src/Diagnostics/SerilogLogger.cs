/*
 * Adapts the framework's logger interface onto the Serilog ILogger that Init stores. Every public
 * Log method, across six levels, funnels into InternalLog with an optional exception, a message
 * template, an optional source type and positional property values. The generic overloads only add
 * typeof(TSource) as the source. InternalLog appends the calling thread's details, then calls the
 * Serilog method for the level, scoping the logger to the source type when one is given. Init must
 * run before any logging call, or InternalLog throws.
 */
using System;
using System.Threading;
using Serilog;
using Serilog.Events;

namespace GARLEREX.Library.Diagnostics
{
    /// <summary>
    /// https://github.com/serilog/serilog/wiki/Writing-Log-Events
    /// https://docs.microsoft.com/en-us/dotnet/api/microsoft.extensions.logging.console.consolelogger?view=dotnet-plat-ext-3.0#Microsoft_Extensions_Logging_Console_ConsoleLogger_LogTrace__1_System_String_System_Object___
    /// </summary>
    public class SerilogLogger : IFrameworkLogger
    {
        /// <summary>
        /// Stays null until Init runs. CheckLoggingInitialized relies on that null to reject
        /// logging before Init.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// The argument must be a Serilog ILogger, otherwise the cast throws. Init then writes one
        /// startup event per level, in order from Verbose to Fatal, each reporting whether that
        /// level is enabled.
        /// </summary>
        public void Init(object logger)
        {
            _logger = (ILogger)logger;
            LogStartup(LogEventLevel.Verbose);
            LogStartup(LogEventLevel.Debug);
            LogStartup(LogEventLevel.Information);
            LogStartup(LogEventLevel.Warning);
            LogStartup(LogEventLevel.Error);
            LogStartup(LogEventLevel.Fatal);
        }

        private void LogStartup(LogEventLevel level)
        {
            // The doubled braces survive interpolation as {LogLevel} and {DebugEnabled}, which
            // Serilog fills in order from the two arguments. These events are written at
            // Information, so they appear only when Information is enabled, whatever they report
            // about other levels.
            _logger.Information($"Logging Initialized. {{LogLevel}} Enabled: {{DebugEnabled}}",
                 level.ToString(), _logger.IsEnabled(level));
        }

        private void CheckLoggingInitialized()
        {
            if (_logger == null)
            {
                throw new Exception("The SerilogLogger Init method must be called before any Log methods can be called.");
            }
        }

        /// <summary>
        /// message must not be null, because Contains is called on it. propertyValues fill the
        /// template's placeholders in order.
        /// </summary>
        private void InternalLog(LogEventLevel logLevel, Exception ex, string message, Type source, params object[] propertyValues)
        {
            CheckLoggingInitialized();

            // The check is case-sensitive and matches anywhere in the text, so any message already
            // containing "Thread" gets no suffix. Example: "Saved order" on an unnamed foreground
            // thread with id 7 becomes "Saved order - Thread: []/[7], Background: [False]".
            if (!message.Contains("Thread"))
            {
                message += $" - Thread: [{Thread.CurrentThread.Name}]/[{Thread.CurrentThread.ManagedThreadId}], Background: [{Thread.CurrentThread.IsBackground}]";
            }

            // Every branch has the same shape; only the Serilog method called for the level
            // changes.
            switch (logLevel)
            {
                case LogEventLevel.Verbose:
                    if (source != null)
                    {
                        // ForContext(Type) attaches the type as the event's SourceContext. A null
                        // source logs through the root logger without one.
                        _logger.ForContext(source)
                            .Verbose(ex, message, propertyValues);
                    }
                    else _logger.Verbose(ex, message, propertyValues);
                    break;
                case LogEventLevel.Debug:
                    if (source != null)
                    {
                        _logger.ForContext(source)
                            .Debug(ex, message, propertyValues);
                    }
                    else _logger.Debug(ex, message, propertyValues);
                    break;
                case LogEventLevel.Information:
                    if (source != null)
                    {
                        _logger.ForContext(source)
                            .Information(ex, message, propertyValues);
                    }
                    else _logger.Information(ex, message, propertyValues);
                    break;
                case LogEventLevel.Warning:
                    if (source != null)
                    {
                        _logger.ForContext(source)
                            .Warning(ex, message, propertyValues);
                    }
                    else _logger.Warning(ex, message, propertyValues);
                    break;
                case LogEventLevel.Error:
                    if (source != null)
                    {
                        _logger.ForContext(source)
                            .Error(ex, message, propertyValues);
                    }
                    else _logger.Error(ex, message, propertyValues);
                    break;
                case LogEventLevel.Fatal:
                    if (source != null)
                    {
                        _logger.ForContext(source)
                            .Fatal(ex, message, propertyValues);
                    }
                    else _logger.Fatal(ex, message, propertyValues);
                    break;
                // A value outside the six defined levels logs nothing and raises no error.
                default:
                    return;
            }
        }

        /// <summary>
        /// The Trace overloads below fix the level at Verbose. The later groups repeat the same
        /// pattern for their own levels.
        /// </summary>
        public void LogTrace(string message, Type source = null)
        {
            InternalLog(LogEventLevel.Verbose, null, message, source);
        }

        public void LogTrace<TSource>(string message) where TSource : class
        {
            LogTrace(message, typeof(TSource));
        }

        /// <summary>
        /// A call with only a message and a source binds to the overload above. That overload
        /// passes an empty property array, so both behave the same.
        /// </summary>
        public void LogTrace(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Verbose, null, message, source, propertyValues);
        }

        /// <summary>
        /// These generic forms only turn TSource into the source type. Unlike the message-only
        /// generic above, they carry no class constraint.
        /// </summary>
        public void LogTrace<TSource>(string message, params object[] propertyValues)
        {
            LogTrace(message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// The exception goes to Serilog as part of the event rather than being folded into the
        /// message text.
        /// </summary>
        public void LogTrace(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Verbose, ex, message, source, propertyValues);
        }

        public void LogTrace<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogTrace(ex, message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// Debug overloads, mirroring the Trace set with LogEventLevel.Debug.
        /// </summary>
        public void LogDebug(string message, Type source = null)
        {
            InternalLog(LogEventLevel.Debug, null, message, source);
        }

        public void LogDebug<TSource>(string message) where TSource : class
        {
            LogDebug(message, typeof(TSource));
        }

        public void LogDebug(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Debug, null, message, source, propertyValues);
        }

        public void LogDebug<TSource>(string message, params object[] propertyValues)
        {
            LogDebug(message, typeof(TSource), propertyValues);
        }

        public void LogDebug(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Debug, ex, message, source, propertyValues);
        }

        public void LogDebug<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogDebug(ex, message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// Information overloads, mirroring the Trace set with LogEventLevel.Information.
        /// </summary>
        public void LogInformation(string message, Type source = null)
        {
            InternalLog(LogEventLevel.Information, null, message, source);
        }

        public void LogInformation<TSource>(string message) where TSource : class
        {
            LogInformation(message, typeof(TSource));
        }

        public void LogInformation(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Information, null, message, source, propertyValues);
        }

        public void LogInformation<TSource>(string message, params object[] propertyValues)
        {
            LogInformation(message, typeof(TSource), propertyValues);
        }

        public void LogInformation(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Information, ex, message, source, propertyValues);
        }

        public void LogInformation<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogInformation(ex, message, typeof(TSource), propertyValues);
        }


        /// <summary>
        /// Warning has no message-only generic overload with a class constraint.
        /// LogWarning&lt;TSource&gt;(message) binds to the params form with no values.
        /// </summary>
        public void LogWarning(string message, Type source = null)
        {
            InternalLog(LogEventLevel.Warning, null, message, source);
        }

        public void LogWarning(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Warning, null, message, source, propertyValues);
        }
        public void LogWarning<TSource>(string message, params object[] propertyValues)
        {
            LogWarning(message, typeof(TSource), propertyValues);
        }

        public void LogWarning(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Warning, ex, message, source, propertyValues);
        }

        public void LogWarning<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogWarning(ex, message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// Error overloads, mirroring the Warning set with LogEventLevel.Error.
        /// </summary>
        public void LogError(string message, Type source = null)
        {
            InternalLog(LogEventLevel.Error, null, message, source);
        }
        public void LogError(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Error, null, message, source, propertyValues);
        }

        public void LogError(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Error, ex, message, source, propertyValues);
        }

        public void LogError<TSource>(string message, params object[] propertyValues)
        {
            LogError(message, typeof(TSource), propertyValues);
        }
        public void LogError<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogError(ex, message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// The first two Fatal overloads require an exception. A Fatal message without one goes
        /// through the params overload below, with or without values.
        /// </summary>
        public void LogFatal(Exception ex, string message, Type source = null)
        {
            InternalLog(LogEventLevel.Fatal, ex, message, source);
        }

        public void LogFatal(Exception ex, string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Fatal, ex, message, source, propertyValues);
        }

        public void LogFatal(string message, Type source = null, params object[] propertyValues)
        {
            InternalLog(LogEventLevel.Fatal, null, message, source, propertyValues);
        }
        public void LogFatal<TSource>(string message, params object[] propertyValues)
        {
            LogFatal(message, typeof(TSource), propertyValues);
        }

        /// <summary>
        /// Passes typeof(TSource) as the source, so the event is scoped to that type through
        /// ForContext.
        /// </summary>
        public void LogFatal<TSource>(Exception ex, string message, params object[] propertyValues)
        {
            LogFatal(ex, message, typeof(TSource), propertyValues);
        }
    }
}
