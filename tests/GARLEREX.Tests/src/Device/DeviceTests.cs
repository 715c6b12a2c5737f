/*
 * Drives the app in-process through DeviceSession or as a separate Host process under its own
 * folder, and checks the results through the Phone and Screen objects or the host's printed screen
 * and error output. The "App" collection keeps xUnit from running these tests in parallel with the
 * other device tests, which share one booted app. Anything that depends on background work is
 * checked through WaitFor, which waits on a condition and returns whether it came true, so a late
 * result fails the assertion instead of blocking.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GARLEREX.HuntTag;
using GARLEREX.HuntTag.CrossPlatform;
using GARLEREX.HuntTag.Droid;
using GARLEREX.HuntTag.Droid.PlatformSpecific;
using GARLEREX.HuntTag.Views;
using HuntTagDevice;
using Xunit;

namespace GARLEREX.Tests.Device
{
    /// <summary>The app on the device stand-in: booted once in this process, and through the program's own start.</summary>
    [Collection("App")]
    public class DeviceTests
    {
        /// <summary>
        /// Before login, the start shows TagsNoDataPage inside AppShell and schedules the sync
        /// worker; logging in then shows TagsPage with the customer list loaded.
        /// </summary>
        [Fact]
        public void StartThenLoginShowsTheCustomersTags()
        {
            DeviceSession.Boot();
            Assert.Equal(typeof(TagsNoDataPage), DeviceSession.FirstPage);
            Assert.IsType<AppShell>(Screen.ShownApplication.MainPage);
            // Phone.Work holds the queued background jobs, and the start itself adds the sync
            // worker before anyone logs in.
            Assert.True(DeviceSession.WaitFor(() => Phone.Work.Any(w => w.WorkerType == typeof(DataSyncBackgroundWorker))));

            DeviceSession.LoggedIn();

            // The cast holds because LoggedIn leaves TagsPage on the screen.
            var tags = ((TagsPage)Screen.ShownPage).TagsViewModel;
            Assert.Equal("Hank Hunter", tags.Customers.First().FullName);
            Assert.Equal(2, tags.Customers.Count);
            Assert.Equal(1001, GARLEREX.HuntTag.App.CurrentCustomerId);

            // A load asked for while one runs is skipped, and lets no third one run beside the first.
            Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => Task.WhenAll(tags.PopulateTags(), tags.PopulateTags(), tags.PopulateTags())).Wait();
            // Two is the count a single load gives, so a skipped call that had run as well would
            // show up here as extra entries.
            Assert.Equal(2, tags.TagDetailsList.Count);
        }

        /// <summary>
        /// A notification with no time shows at once, one with a time shows when its alarm fires,
        /// and tapping the later one raises NotificationReceived with its title and message.
        /// </summary>
        [Fact]
        public void NotificationsShowNowAndLaterAndATapReachesTheApp()
        {
            DeviceSession.Boot();
            var manager = Xamarin.Forms.DependencyService.Get<INotificationManager>();
            NotificationEventArgs received = null;
            manager.NotificationReceived += (sender, args) => received = (NotificationEventArgs)args;
            // Earlier tests in the same session may have left notifications behind, so
            // Skip(before) looks only at the ones this test adds.
            var before = Phone.Notifications.Count;

            // Both sends run on the device loop through Phone.Loop.Invoke rather than on the test
            // thread.
            Phone.Loop.Invoke(() => manager.SendNotification("Now", "shown at once"));
            Phone.Loop.Invoke(() => manager.SendNotification("Later", "shown by the alarm", DateTime.Now.AddSeconds(1)));

            Assert.True(DeviceSession.WaitFor(() => Phone.Notifications.Skip(before).Any(n => n.Title == "Later")));
            Assert.Contains(Phone.Notifications.Skip(before), n => n.Title == "Now" && n.Text == "shown at once");

            // FindIndex is zero-based and the +1 turns it into the position passed to
            // TapNotification, so index 2 becomes 3.
            var later = Phone.Notifications.ToList().FindIndex(n => n.Title == "Later") + 1;
            Phone.Loop.Invoke(() => Phone.TapNotification(later));
            Assert.True(DeviceSession.WaitFor(() => received != null));
            Assert.Equal(("Later", "shown by the alarm"), (received.Title, received.Message));
        }

        /// <summary>
        /// A wrong code keeps the user on LoginPage with the code entry still shown, and the right
        /// code logs in.
        /// </summary>
        [Fact]
        public void AnMfaLoginAsksForTheCodeUntilItIsRight()
        {
            DeviceSession.Boot();
            // The host is disposed when the test ends.
            using var host = new DeviceSession.Host(Path.Combine(DeviceSession.Root, "mfa"));
            Assert.True(host.Shows("=== TagsNoDataPage"));
            // Shows runs the action lines after the first text and reports whether that text then
            // appears; host.Screen becomes the failure message.
            Assert.True(host.Shows("Entry [MFACode]", "tap Log In", "type Username mfauser", "type Password Password2!", "tap LoginButton"), host.Screen);
            Assert.True(host.Shows("The code is not correct. Please try again.", "type MFACode 000000", "tap LoginButton"), host.Screen);
            // LastIndexOf limits the search to the most recent LoginPage print, so an earlier
            // screen cannot satisfy the check.
            Assert.Contains("Entry [MFACode]", host.Screen.Substring(host.Screen.LastIndexOf("=== LoginPage")));
            Assert.Contains("Button [PortalAccount]", host.Screen.Substring(host.Screen.LastIndexOf("=== LoginPage")));
            Assert.True(host.Shows("Login successful.", "type MFACode 123456", "tap LoginButton"), host.Screen);
        }

        [Fact]
        public void BeforeAndroid12TheStartRunsTheForegroundSyncService()
        {
            // The "30" starts the host at that SDK level, where the start runs the foreground sync
            // service.
            using var host = new DeviceSession.Host(Path.Combine(DeviceSession.Root, "sdk30"), "30");
            Assert.True(host.Shows("=== TagsNoDataPage"));
            Assert.Contains("(ongoing)", host.Screen);
            // The service start is reported on the host's error output, so the test waits until it
            // appears there.
            Assert.True(DeviceSession.WaitFor(() => host.Errors.Contains("[device] foreground service DataSyncBackgroundService start")));
        }
    }
}
