/*
 * Checks that the library's Serilog-backed logger and its static logging helper write the expected
 * levels, source context, thread, exceptions and stopwatch timings. The logger tests send output
 * to a real Serilog file sink in a temporary file and read it back. The stopwatch test swaps
 * Console.Out for an in-memory buffer and restores the original afterwards.
 */
using System;
using System.IO;
using GARLEREX.Library.Diagnostics;
using GARLEREX.Library.Helpers;
using Serilog;
using Serilog.Events;
using Xunit;

namespace GARLEREX.Tests.Library
{
    public class LoggingTests
    {
        /// <summary>
        /// Disposing the Serilog logger at the end of the using block flushes and closes the file,
        /// which must happen before the text is read and the file deleted.
        /// </summary>
        private static string WriteThrough(LogEventLevel minimum, Action<IFrameworkLogger> log)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            // The output template prints the level as three upper-case letters and the source
            // context in brackets, which is the shape the assertions match.
            using (var serilog = new LoggerConfiguration().MinimumLevel.Is(minimum)
                .WriteTo.File(path, outputTemplate: "{Level:u3} [{SourceContext}] {Message}{NewLine}{Exception}").CreateLogger())
            {
                var logger = new SerilogLogger();
                logger.Init(serilog);
                log(logger);
            }
            var text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        [Fact]
        public void SerilogLoggerWritesLevelsSourceAndThreadThroughTheSink()
        {
            var text = WriteThrough(LogEventLevel.Debug, logger =>
            {
                logger.LogInformation<LoggingTests>("Tag {TagId} saved", "T-1");
                logger.LogError<LoggingTests>(new InvalidOperationException("upload failed"), "Upload of {TagId}", "T-2");
                logger.LogTrace("not written at debug", null);
            });

            // Serilog renders the string property T-1 in quotes, and the trailing thread text
            // shows that the logger appends the thread to each message.
            Assert.Contains("INF [GARLEREX.Tests.Library.LoggingTests] Tag \"T-1\" saved - Thread: [", text);
            Assert.Contains("ERR [GARLEREX.Tests.Library.LoggingTests] Upload of \"T-2\"", text);
            Assert.Contains("System.InvalidOperationException: upload failed", text);
            // Init logs which levels are enabled. With a Debug minimum, Verbose is reported off
            // and the LogTrace message never reaches the file.
            Assert.Contains("Logging Initialized. \"Debug\" Enabled: True", text);
            Assert.Contains("Logging Initialized. \"Verbose\" Enabled: False", text);
            Assert.DoesNotContain("not written", text);
        }

        [Fact]
        public void LoggingHelperPassesTheExceptionToTheLogger()
        {
            var text = WriteThrough(LogEventLevel.Debug, logger =>
                LoggingHelper.LogWarning<LoggingTests>(logger, "low battery", new Exception("battery")));

            Assert.Contains("WRN [GARLEREX.Tests.Library.LoggingTests] low battery", text);
            Assert.Contains("System.Exception: battery", text);
        }

        [Fact]
        public void StopWritesTheMessageWithTheTimeSinceItsStopwatchStarted()
        {
            var console = new StringWriter();
            var previous = Console.Out;
            // The synchronized wrapper keeps concurrent writes to the shared console buffer from
            // interleaving, and the finally block puts the original writer back even if a call
            // throws.
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                LoggingHelper.AddStopwatch("TEST_STARTUP");
                LoggingHelper.ConsoleWriteLine("Database Filename: test.db3");
                // Stop finds the stopwatch by the name given to AddStopwatch, so the two names
                // must match. It then writes the label with the elapsed milliseconds.
                LoggingHelper.Stop("TEST_STARTUP", "Test.Init");
            }
            finally
            {
                Console.SetOut(previous);
            }

            Assert.Contains("Database Filename: test.db3", console.ToString());
            Assert.Matches(@"Test\.Init: \d+ ms", console.ToString());
        }

        [Fact]
        public void SerilogLoggerMustBeInitialisedFirst()
        {
            // Calling a log method before Init throws a plain Exception. Assert.Throws requires
            // that exact type, not a subclass.
            Assert.Throws<Exception>(() => new SerilogLogger().LogInformation("too early", null));
        }
    }
}
