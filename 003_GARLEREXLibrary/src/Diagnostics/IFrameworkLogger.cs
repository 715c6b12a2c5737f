/*
 * Declares a logging facade with Trace, Debug, Information, Warning, Error and Fatal levels. Init
 * takes the underlying logger as a plain object, so the interface itself fixes no logger type.
 * Each level offers overloads that name the source either as an optional Type or as a generic
 * TSource, and most add params property values to go with the message, while Warning, Error and
 * Fatal also accept an exception.
 */
using System;

namespace GARLEREX.Library.Diagnostics
{
    public interface IFrameworkLogger
    {
        void Init(object logger);

        #region Serilog

        void LogTrace(string message, Type source = null);

        void LogTrace<TSource>(string message)
            where TSource : class;

        /// <summary>
        /// A call such as LogTrace(message) or LogTrace(message, type) fits both this and the
        /// overload above, and C# picks the one above because it applies without expanding the
        /// params array.
        /// </summary>
        void LogTrace(string message, Type source = null, params object[] propertyValues);

        /// <summary>
        /// Unlike the generic overload above, TSource has no class constraint here.
        /// </summary>
        void LogTrace<TSource>(string message, params object[] propertyValues);

        void LogDebug(string message, Type source = null);

        void LogDebug<TSource>(string message)
            where TSource : class;

        void LogDebug(string message, Type source = null, params object[] propertyValues);

        void LogDebug<TSource>(string message, params object[] propertyValues);

        void LogInformation(string message, Type source = null);

        void LogInformation<TSource>(string message)
            where TSource : class;

        void LogInformation(string message, Type source = null, params object[] propertyValues);

        void LogInformation<TSource>(string message, params object[] propertyValues);

        void LogWarning(string message, Type source = null);

        void LogWarning(string message, Type source = null, params object[] propertyValues);

        void LogWarning(Exception ex, string message, Type source = null, params object[] propertyValues);

        /// <summary>
        /// LogWarning has no generic overload without params, so LogWarning&lt;T&gt;(message)
        /// resolves here.
        /// </summary>
        void LogWarning<TSource>(string message, params object[] propertyValues);

        void LogWarning<TSource>(Exception ex, string message, params object[] propertyValues);

        void LogError(string message, Type source = null);

        void LogError(Exception ex, string message, Type source = null, params object[] propertyValues);

        void LogError(string message, Type source = null, params object[] propertyValues);

        void LogError<TSource>(string message, params object[] propertyValues);

        void LogError<TSource>(Exception ex, string message, params object[] propertyValues);

        void LogFatal(string message, Type source = null, params object[] propertyValues);

        void LogFatal(Exception ex, string message, Type source = null);

        void LogFatal(Exception ex, string message, Type source = null, params object[] propertyValues);

        void LogFatal<TSource>(string message, params object[] propertyValues);

        void LogFatal<TSource>(Exception ex, string message, params object[] propertyValues);

        #endregion Serilog
    }
}
