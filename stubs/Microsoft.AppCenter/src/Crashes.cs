// Stand-in for Microsoft.AppCenter.Crashes: errors go to the local record file; an unhandled exception leaves a crash report for the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static bool _enabled = true;
        private static bool _handlerAdded;
        private static ErrorReport _lastSessionCrash;

        private static string CrashFile => Path.Combine(AppCenter.Folder, "crash.json");

        public static Task SetEnabledAsync(bool enabled)
        {
            // The switch lives only in this process and is true again at the next start, while App
            // Center keeps the enabled state across restarts.
            _enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (_enabled && AppCenter.IsStarted(typeof(Crashes)))
            {
                AppCenter.Record("error", exception.GetType().FullName, properties, exception);
            }
        }

        /// <summary>Crashes the app, so the next start has a crash report.</summary>
        public static void GenerateTestCrash() => throw new TestCrashException();

        public static Task<bool> HasCrashedInLastSessionAsync()
        {
            return Task.FromResult(_lastSessionCrash != null);
        }

        public static Task<ErrorReport> GetLastSessionCrashReportAsync()
        {
            return Task.FromResult(_lastSessionCrash);
        }

        /// <summary>
        /// Takes the crash report the previous run left (moved into reported/ so it is reported once) and
        /// watches this run for an unhandled exception.
        /// </summary>
        internal static void StartSession()
        {
            var file = CrashFile;
            if (File.Exists(file))
            {
                _lastSessionCrash = JsonSerializer.Deserialize<ErrorReport>(File.ReadAllText(file));
                var reported = Path.Combine(AppCenter.Folder, "reported");
                Directory.CreateDirectory(reported);
                File.Move(file, Path.Combine(reported, _lastSessionCrash.Id + ".json"), true);
            }

            if (!_handlerAdded)
            {
                _handlerAdded = true;
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!_enabled)
            {
                return;
            }

            var exception = e.ExceptionObject as Exception;
            var stackTrace = exception?.ToString() ?? e.ExceptionObject?.ToString();
            var report = new ErrorReport
            {
                Id = Guid.NewGuid().ToString(),
                AppStartTime = AppCenter.StartTime,
                AppErrorTime = DateTimeOffset.Now,
                StackTrace = stackTrace,
                Device = new Device
                {
                    OemName = Environment.MachineName,
                    OsName = RuntimeInformation.OSDescription,
                    OsVersion = Environment.OSVersion.VersionString,
                },
                AndroidDetails = new AndroidErrorDetails
                {
                    StackTrace = stackTrace,
                    ThreadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString(),
                },
            };
            File.WriteAllText(CrashFile, JsonSerializer.Serialize(report));
        }
    }

    public class TestCrashException : Exception
    {
    }

    /// <summary>What is known of a crash of an earlier run.</summary>
    public class ErrorReport
    {
        public string Id { get; set; }

        public DateTimeOffset AppStartTime { get; set; }

        public DateTimeOffset AppErrorTime { get; set; }

        public Device Device { get; set; }

        public string StackTrace { get; set; }

        public AndroidErrorDetails AndroidDetails { get; set; }

        public AppleErrorDetails AppleDetails { get; set; }
    }

    public class AndroidErrorDetails
    {
        public string StackTrace { get; set; }

        public string ThreadName { get; set; }
    }

    public class AppleErrorDetails
    {
        public long AppProcessIdentifier { get; set; }

        public string ExceptionName { get; set; }

        public string ExceptionReason { get; set; }

        public string ReporterKey { get; set; }

        public string Signal { get; set; }
    }
}
