using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GARLEREX.HuntTag.Droid;
using GARLEREX.HuntTag.Views;
using HuntTagApi;
using HuntTagDevice;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace GARLEREX.Tests.Device
{
    /// <summary>
    /// One device per test process: the app booted on it, the backend stand-in where the app's
    /// settings point, and the login job run once through the screen.
    /// </summary>
    public static class DeviceSession
    {
        /// <summary>Stops the backend stand-in when the app's tests are done, so the test process can end.</summary>
        public sealed class Shutdown : IDisposable
        {
            public void Dispose() => _api?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        private static readonly object Gate = new object();
        private static WebApplication _api;
        private static bool _loggedIn;

        /// <summary>This test run's files: the device's, the backend's data and its mail.</summary>
        public static string Root { get; } = Path.Combine(Path.GetTempPath(), "hunttag-tests-" + Guid.NewGuid().ToString("N"));

        public static Type FirstPage { get; private set; }

        public static ApiSettings Api { get; private set; }

        /// <summary>Starts the program as scripts/start.sh does: the backend stand-in, then the device with the app.</summary>
        public static void Boot()
        {
            lock (Gate)
            {
                if (Phone.Loop.IsStarted)
                    return;
                Api = ApiSettings.FromEnvironment();
                Api.DataPath = Path.Combine(Root, "api-data.json");
                Api.MailDir = Path.Combine(Root, "mail");
                _api = HuntTagApi.Program.StartAsync(Api).GetAwaiter().GetResult();
                Environment.SetEnvironmentVariable("HUNTTAG_DATA_DIR", Root);
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER", _api.Urls.First());
                Environment.SetEnvironmentVariable("SENDGRID_HOST", _api.Urls.First());
                Phone.Boot(typeof(MainActivity).Assembly);
                Commands.WaitForStart(TimeSpan.FromSeconds(60));
                FirstPage = Screen.ShownPage?.GetType();
            }
        }

        public static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(20))
                Thread.Sleep(50);
            return condition();
        }

        /// <summary>Answers from the network arrive after the device has gone idle.</summary>
        public static bool Shows(string text) => WaitFor(() => Commands.Run("screen").Contains(text));

        public static string Run(params string[] lines)
        {
            var screen = string.Empty;
            foreach (var line in lines)
                screen = Commands.Run(line);
            return screen;
        }

        /// <summary>Taps the button of that text on the card that shows <paramref name="card"/>, as a hunter finds it on the screen.</summary>
        public static string TapOnCard(string card, string button)
        {
            var lines = Run("screen").Split('\n').Select(l => l.Trim()).ToList();
            var at = lines.FindIndex(lines.FindIndex(l => l.EndsWith("\"" + card + "\"")), l => l == "Button \"" + button + "\"");
            return Run("tap Button#" + lines.Take(at + 1).Count(l => l.StartsWith("Button ")));
        }

        /// <summary>The login job, with its error messages, the first time a test needs a customer.</summary>
        public static void LoggedIn()
        {
            lock (Gate)
            {
                Boot();
                if (_loggedIn)
                    return;


                Run("tap Log In");
                // The form is enabled once the page has appeared.
                Assert.True(WaitFor(() => !Run("type Username hunter1").Contains("is disabled")));
                Run("type Password wrong", "tap LoginButton");
                Assert.True(Shows("The username or password for hunter1 is incorrect."));
                Run("type Username nobody", "tap LoginButton");
                Assert.True(Shows("The username nobody was not found."));
                Run("type Username hunter1", "type Password Password1!", "tap LoginButton");
                Assert.True(Shows("Login successful."));
                Run("tap CloseButton");
                Assert.True(WaitFor(() => Screen.ShownPage is TagsPage page && page.TagsViewModel.TagDetailsList.Count == 2), Run("screen"));
                _loggedIn = true;
            }
        }

        /// <summary>Every message the mail stand-in has kept, oldest first.</summary>
        public static string[] Mail() => Directory.Exists(Api.MailDir)
            ? Directory.GetFiles(Api.MailDir, "message.json", SearchOption.AllDirectories).OrderBy(File.GetCreationTimeUtc).Select(File.ReadAllText).ToArray()
            : new string[0];

        /// <summary>The program's own start in a process of its own, with its own device files, driven through its standard input.</summary>
        public sealed class Host : IDisposable
        {
            private readonly Process _process;
            private readonly StringBuilder _screen = new StringBuilder();

            public Host(string dataDir, string sdk = "33")
            {
                var start = new ProcessStartInfo("dotnet", ApiSettings.RepoPath("stubs/HuntTagHost/bin/Debug/net10.0/HuntTagHost.dll"))
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
                };
                start.Environment["HUNTTAG_SDK_INT"] = sdk;
                start.Environment["HUNTTAG_DATA_DIR"] = dataDir;
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, line) =>
                {
                    lock (_screen)
                    {
                        _screen.AppendLine(line.Data);
                        if (line.Data?.StartsWith("> ") == true)
                            _answered++;
                    }
                };
                _process.ErrorDataReceived += (sender, line) => { lock (_screen) _errors.AppendLine(line.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            private readonly StringBuilder _errors = new StringBuilder();
            private int _typed, _answered;

            public string Screen { get { lock (_screen) return _screen.ToString(); } }

            /// <summary>What the device and the app's log printed.</summary>
            public string Errors { get { lock (_screen) return _errors.ToString(); } }

            public void Type(params string[] lines)
            {
                foreach (var line in lines)
                {
                    lock (_screen)
                        _typed++;
                    _process.StandardInput.WriteLine(line);
                }
            }

            /// <summary>Types the lines, then looks at the screen until it shows the text.</summary>
            public bool Shows(string text, params string[] lines)
            {
                var from = Screen.Length;
                Type(lines);
                return WaitFor(() =>
                {
                    // Looks again only once the device has answered every line typed so far.
                    bool idle;
                    lock (_screen)
                        idle = _answered >= _typed;
                    if (idle && !_process.HasExited)
                        Type("screen");
                    Thread.Sleep(100);
                    return Screen.IndexOf(text, from) >= 0;
                });
            }

            public bool Exited() => _process.WaitForExit(20000);

            public void Dispose()
            {
                if (!_process.HasExited)
                {
                    _process.StandardInput.WriteLine("quit");
                    if (!_process.WaitForExit(20000))
                        _process.Kill();
                }
                _process.Dispose();
            }
        }
    }
}
