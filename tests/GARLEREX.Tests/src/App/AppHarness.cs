using System;
using System.IO;
using System.Reflection;
using GARLEREX.HuntTag;
using GARLEREX.Library.Diagnostics;
using Serilog;
using Xamarin.Essentials;

namespace GARLEREX.Tests.App
{
    /// <summary>
    /// Starts the app's services once per test run, the way App.Init does, with its files in a
    /// temporary folder and work running off the main thread.
    /// </summary>
    public static class AppHarness
    {
        private static readonly object Gate = new object();
        private static bool _started;

        public static string Root { get; } = Path.Combine(Path.GetTempPath(), "hunttag-tests-" + Guid.NewGuid().ToString("N"));

        public static void Start()
        {
            lock (Gate)
            {
                if (_started)
                    return;

                Directory.CreateDirectory(Path.Combine(Root, "Documents"));
                Environment.SetEnvironmentVariable("HOME", Root);
                Environment.SetEnvironmentVariable("HUNTTAG_DATA_DIR", Root);
                MainThread.IsMainThreadProvider = () => false;

                var logger = new SerilogLogger();
                logger.Init(new LoggerConfiguration().CreateLogger());
                GARLEREX.HuntTag.App.AppLogger = logger;
                // App.Init keeps the customer API that Startup.Init returns.
                typeof(GARLEREX.HuntTag.App).GetField("_customerApi", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, Startup.Init());
                // Mail goes to the backend stand-in, where the device tests start it.
                Environment.SetEnvironmentVariable("SENDGRID_HOST", Startup.AppOptions.BaseServiceUrl);
                _started = true;
            }
        }
    }
}
