/*
 * Runs the flyout menu's jobs on the shared, logged-in app by sending command lines through Run,
 * which returns the text the device shows. Checks whether each job worked through app state,
 * Preferences, SecureStorage, the mail outbox, and files under Root. Printed is used when the
 * result is written to the console (browser, launcher and settings) rather than shown on the
 * screen. Because every test drives the same app, each one ends by dismissing its alerts, going
 * back online and returning to a plain page, so the next test starts from a known screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon;
using GARLEREX.HuntTag;
using GARLEREX.HuntTag.Views;
using GARLEREX.Library.Helpers;
using HuntTagDevice;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static GARLEREX.Tests.Device.DeviceSession;
using AppClass = GARLEREX.HuntTag.App;

namespace GARLEREX.Tests.Device
{
    /// <summary>The flyout's jobs on the logged-in device: licences, help, web links, theme, language, settings, about, diagnostics and the developer options.</summary>
    [Collection("App")]
    public class MenuTests
    {
        /// <summary>Types the lines and returns what the device printed (browser, launcher, settings) once it shows the text.</summary>
        private static string Printed(string text, params string[] lines)
        {
            // Console.Out is swapped for a synchronized StringWriter so that writes from device
            // threads land whole while the test reads them. The finally block restores the real
            // writer even when Run throws. The result of WaitFor is ignored, so after a timeout
            // the method returns whatever was captured.
            var screen = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                Run(lines);
                WaitFor(() => printed.ToString().Contains(text));
            }
            finally
            {
                Console.SetOut(screen);
            }
            return printed.ToString();
        }

        /// <summary>
        /// Checks that a voided licence is left out, that a swipe shows the next person's licences,
        /// and that closing help returns to the licences page rather than the tags page.
        /// </summary>
        [Fact]
        public void LicencesListEachPersonsLicencesButNotTheVoidedOnes()
        {
            LoggedIn();
            var licences = Run("open Current Licenses");
            Assert.Contains("AZ-2026-100100", licences);
            Assert.DoesNotContain("AZ-2026-100101", licences);
            // A right swipe moves to the next person, whose licence must be listed.
            Assert.Contains("AZ-2026-100200", Run("swipe right"));

            Run("tap ToolbarHelp");
            Assert.True(WaitFor(() => Screen.ShownPage is HelpPage), Run("screen"));
            Run("tap CloseHelp");
            Assert.True(WaitFor(() => Screen.ShownPage is LicensesPage), Run("screen"));
        }

        /// <summary>
        /// The first tap on a guide downloads the file and stores its ETag. A changed object is
        /// downloaded again into the same cached path. When offline, the cached copies are opened.
        /// </summary>
        [Fact]
        public async Task HelpDownloadsAChangedPdfOnceAndOfflineOpensTheCachedCopy()
        {
            LoggedIn();
            const string bucket = "garlerex-etag-public", general = "Arizona-E-Tag-General-Instructions.pdf";
            using (var s3 = new Amazon.S3.AmazonS3Client("testing", "testing", RegionEndpoint.USWest2))
            {
                // A null bucket list counts as missing: !null stays null, and ?? true then creates
                // the bucket.
                if (!(await s3.ListBucketsAsync()).Buckets?.Any(b => b.BucketName == bucket) ?? true)
                    await s3.PutBucketAsync(new Amazon.S3.Model.PutBucketRequest { BucketName = bucket, BucketRegionName = "us-west-2" });
            }
            await S3Helper.PutS3Object(RegionEndpoint.USWest2, "testing", "testing", bucket, general, "general help, version one");
            await S3Helper.PutS3Object(RegionEndpoint.USWest2, "testing", "testing", bucket, "Arizona-E-Tag-Tagging-Instructions.pdf", "tagging help");
            // Downloads land in AppDataDirectory under the object's name, and the launcher is
            // handed that path.
            var cached = Path.Combine(FileSystem.AppDataDirectory, general);
            var opened = "launcher opens " + cached;

            Run("open Help");
            Assert.Contains(opened, Printed(opened, "tap General"));
            // After the first download, the object's ETag is stored in Preferences under
            // "AWSETag-" plus the file name.
            var etag = Preferences.Get("AWSETag-" + general, null);
            Assert.False(string.IsNullOrEmpty(etag));

            // Writing version two changes the ETag, so the next tap on General must fetch the file
            // again and store the new tag.
            await S3Helper.PutS3Object(RegionEndpoint.USWest2, "testing", "testing", bucket, general, "general help, version two");
            Assert.Contains("Tagging-Instructions.pdf", Printed("Tagging-Instructions.pdf", "tap Tagging"));
            Assert.Contains(opened, Printed(opened, "tap General"));
            Assert.Equal("general help, version two", File.ReadAllText(cached));
            Assert.NotEqual(etag, Preferences.Get("AWSETag-" + general, null));

            Run("offline");
            // Offline, both guides still open from the cache, but the app help button raises a
            // Help Unavailable alert instead.
            Assert.Contains(opened, Printed(opened, "tap Tagging", "tap General"));
            Assert.Contains("alert \"Help Unavailable\"", Run("tap AppHelpButton"));
            // The test goes back online and closes help so that later tests start from the tags
            // page.
            Run("answer Cancel", "online", "tap CloseHelp");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsPage), Run("screen"));
        }

        [Fact]
        public void WebLinksOpenTheirAddressesInTheBrowserOnlyWhenOnline()
        {
            LoggedIn();
            // Printed waits for "browser opens", and the test then checks that the full address
            // from AppOptions followed it.
            Assert.Contains("browser opens " + Startup.AppOptions.GARLEREXHomePage, Printed("browser opens", "open Home Page"));
            Assert.Contains("browser opens " + Startup.AppOptions.LicensePurchasePage, Printed("browser opens", "open Purchase License"));

            Run("offline");
            // Any string contains the empty string, so Printed returns as soon as Run does and
            // captures only what the offline tap wrote.
            var offline = Printed(string.Empty, "open Transfer Tag");
            Assert.DoesNotContain("browser opens", offline);
            Assert.Contains("alert \"No Connection\"", Run("screen"));
            // Answering the alert and going back online leaves the app usable for later tests.
            Run("answer OK", "online");
        }

        [Fact]
        public async Task ThemeLanguageSettingsAndAboutFollowTheMenu()
        {
            LoggedIn();
            var theme = Application.Current.RequestedTheme;
            // The test opens the opposite of the current theme so that it works from either start;
            // from Light, for example, it opens Dark Mode and the menu then offers Light Mode.
            Run("open " + (theme == OSAppTheme.Dark ? "Light Mode" : "Dark Mode"));
            Assert.NotEqual(theme, Application.Current.RequestedTheme);
            Assert.Contains(theme == OSAppTheme.Dark ? "Dark Mode" : "Light Mode", Run("menu"));

            Run("open Cambiar Al Español");
            // The close button's text shows when the language switch has taken effect; the menu
            // text and the stored DefaultLanguage are then checked.
            Assert.True(WaitFor(() => Run("screen").Contains("Button [Close] \"Cerrar\"")), Run("screen"));
            Run("tap Cerrar");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsNoDataPage or TagsPage), Run("screen"));
            Assert.Contains("Mis etiquetas", Run("menu"));
            Assert.Equal("es", await SecureStorage.GetAsync("DefaultLanguage"));

            Run("open Change To English");
            Assert.True(WaitFor(() => Run("screen").Contains("Button [Close] \"Close\"")), Run("screen"));
            Run("tap Close");
            Assert.True(WaitFor(() => Screen.ShownPage is TagsNoDataPage or TagsPage), Run("screen"));
            Assert.Contains("My Tags", Run("menu"));
            // Switching back stores "en-US", not "en", as the default language.
            Assert.Equal("en-US", await SecureStorage.GetAsync("DefaultLanguage"));

            // Settings only prints a request to open the app info screen, and About shows its
            // version in an alert that the next line dismisses.
            Assert.Contains("open settings: app info", Printed("open settings", "open Settings"));
            Assert.Contains("Version: ", Run("open About"));
            Run("answer OK", "open My Tags");
        }

        [Fact]
        public void AShakeBringsBackDiagnosticsWhichMailsTheDatabasesAndLogs()
        {
            LoggedIn();
            // Each download of the customer's data takes the item away again.
            AppClass.LockAPISyncing();
            // The shake brings back the Diagnostics menu item, which the next line waits for.
            Run("shake");
            Assert.True(WaitFor(() => Run("menu").Contains("  Diagnostics")));
            // Counting the mails first lets Skip(before) isolate the single message this test
            // sends.
            var before = Mail().Length;

            Run("open Diagnostics", "answer Email Database/Log File");
            Assert.True(Shows("alert \"Files Sent\""));
            Run("answer OK");
            // Syncing is unlocked only after the mail is sent, so that a sync cannot remove the
            // menu item during the test.
            AppClass.UnlockAPISyncing();
            // Single fails if the diagnostics mail went out twice or not at all.
            var message = Mail().Skip(before).Single();
            Assert.Contains(Startup.SendGridOptions.ToEmail, message);
            Assert.Contains("HuntTagDatabase-", message);
            Assert.Contains("HuntTagLogDatabase-", message);
        }

        [Fact]
        public void CustomerOptionsSetAndClearAFakeDateAndToggleGettingData()
        {
            LoggedIn();
            Run("open Customer Options", "answer Set Fake Current Date");
            // Month 31 is not a valid date, so the fake date is refused with an alert.
            Assert.Contains("alert \"Invalid Date\"", Run("answer 31/31/2026"));
            Run("answer OK", "answer 12/20/2026");
            Assert.True(Shows("alert \"Fake Date\""));
            // An accepted date becomes App.CurrentDate until Clear Fake Date turns
            // IsFakeCurrentDate off again.
            Assert.Equal(new DateTime(2026, 12, 20), AppClass.CurrentDate);
            Run("answer OK", "open Customer Options", "answer Clear Fake Date");
            Assert.True(Shows("alert \"Fake Date Cleared\""));
            Assert.False(AppClass.IsFakeCurrentDate);

            Run("answer OK", "open Customer Options", "answer Toggle Get Data (On)");
            // The button's "(On)" label shows the state before the toggle; afterwards the app
            // stops processing server requests.
            Assert.True(Shows("GetCustomerData is enabled: False"));
            Assert.False(AppClass.ProcessServerRequests);
            // Opening the menu turns getting data back on.
            Run("answer OK", "open Customer Options", "answer Enter Customer Id");
            Assert.True(AppClass.ProcessServerRequests);
            // "12x" is not a number, so the customer id is refused.
            Assert.Contains("alert \"Customer Id Invalid\"", Run("answer 12x"));
            Run("answer OK", "answer Cancel", "open My Tags");
        }

        [Fact]
        public void ExceptionReportsAreMailedToTheDevelopersAndRecorded()
        {
            LoggedIn();
            var before = Mail().Length;

            // The report is mailed to the developer address. It says only whether the customer
            // access token is set, not the token itself. It is also appended to the log file
            // checked below.
            AppClass.HandleException(new InvalidOperationException("report this"), "A test of the exception report");

            Assert.True(WaitFor(() => Mail().Length > before));
            var message = Mail().Skip(before).First();
            Assert.Contains(Startup.AppOptions.DeveloperCommunicationEmail, message);
            Assert.Contains("report this", message);
            Assert.Contains("Customer Access Token: SET", message);
            var recorded = Path.Combine(Root, "appcenter", "log.jsonl");
            // The log file is written in the background, so the test waits until it holds the
            // message as JSON.
            Assert.True(WaitFor(() => File.ReadAllText(recorded).Contains("\"message\":\"report this\"")));
        }

        [Fact]
        public void LogsGoToTheCloudWatchStreamOfThisDevice()
        {
            Boot();
            AppClass.AppLogger.LogWarning<AppClass>("a line for the log stream");

            // One folder per log group, one file per stream: {environment}_{device}_{customer}.
            var cloudWatch = Path.Combine(Root, "cloudwatch");
            // The trailing * matches any customer part of the stream name, so the test finds this
            // device's stream whoever is logged in.
            Assert.True(WaitFor(() => Directory.GetFiles(cloudWatch, $"local_{AppClass.UniqueDeviceId}_*.log", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f).Contains("a line for the log stream"))));

            // A level lowered later reaches the stream too.
            AppClass.ChangeLogLevel("Debug");
            AppClass.AppLogger.LogDebug<AppClass>("a debug line for the log stream");
            AppClass.ChangeLogLevel("Information");
            Assert.True(WaitFor(() => Directory.GetFiles(cloudWatch, $"local_{AppClass.UniqueDeviceId}_*.log", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f).Contains("a debug line for the log stream"))));
        }
    }
}
