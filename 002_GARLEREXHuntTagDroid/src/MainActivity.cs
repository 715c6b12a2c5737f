/*
 * Boots the Android host for the Xamarin.Forms app. OnCreate times startup and builds the App and
 * its Serilog logger before anything logs. It then forwards any notification extras on the launch
 * intent, requests storage permission and initializes the notification manager. Background data
 * sync starts by one of three routes chosen by OS level: a WorkManager one-time request on Android
 * 12 and later, a foreground service on Android 8 through 11, or a plain started service below
 * that. The static logger set during creation is shared with the unobserved-task handler, and any
 * exception thrown during startup is logged and swallowed.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Work;
using GARLEREX.HuntTag.CrossPlatform;
using GARLEREX.HuntTag.Droid.PlatformSpecific;
using GARLEREX.HuntTag.Helpers;
using GARLEREX.Library.Diagnostics;
using GARLEREX.Library.Helpers;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace GARLEREX.HuntTag.Droid
{
    /// <summary>
    /// Because of SingleTop, a relaunch while this activity is already on top arrives through
    /// OnNewIntent instead of a new OnCreate. The listed configuration changes do not recreate the
    /// activity.
    /// </summary>
    [Activity(ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.ScreenLayout | global::Android.Content.PM.ConfigChanges.SmallestScreenSize | global::Android.Content.PM.ConfigChanges.UiMode, Label = "GARLEREX.HuntTag", Theme ="@style/MainTheme", LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Static so the static exception handlers can reach it; it stays null until
        /// CreateAppAndLogging runs.
        /// </summary>
        private static Serilog.ILogger _logger;

        /// <summary>
        /// Nothing can await this async void method, so the outer try is the only place exceptions
        /// from the awaited steps are caught.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                LoggingHelper.AddStopwatch("ANDROID_STARTUP");
                // Set before base.OnCreate so the Forms activity uses these layouts for its tabs
                // and toolbar.
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;

                base.OnCreate(savedInstanceState);
                // Must run before App.Start and before anything touches App.AppLogger, because
                // both depend on the loaded App.
                CreateAppAndLogging();

                // Covers a notification tap that cold-starts the activity; taps while it is
                // already running come through OnNewIntent.
                CreateNotificationFromIntent(Intent);

                App.Start();

                // Resize makes the window shrink when the soft keyboard opens, so focused inputs
                // stay visible.
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

                // The result is not checked, so startup continues whether the permission is
                // granted or denied.
                await Permissions.RequestAsync<ReadWriteStoragePermission>();
                App.NotificationManager = DependencyService.Get<INotificationManager>();
                App.NotificationManager.Initialize();
                
                TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

                App.AppLogger.LogDebug<DataSyncBackgroundService>("Starting Android Data Sync Service.");

                // S is API 31.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                {
                    // Integer division truncates: 60000 ms logs as 60 seconds, while 1500 ms logs
                    // as 1.
                    App.AppLogger.LogDebug<DataSyncBackgroundService>("Creating Worker Background Service should fire every {BackgroundRepeatSeconds} seconds.", Startup.AppOptions.BackgroundRepeatMilliseconds / 1000);
                    // Enqueues a single run, not a repeating schedule.
                    CreateOneTimeWorkRequest();
                }
                else
                {
                    Android.Content.Intent startServiceIntent = new Android.Content.Intent(this.ApplicationContext, typeof(DataSyncBackgroundService));

                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        try
                        {
#pragma warning disable CA1416 // Validate platform compatibility
                            // From API 26 on, a service started this way must promote itself to
                            // the foreground, or the system stops it.
                            StartForegroundService(startServiceIntent);
#pragma warning restore CA1416 
                        }
                        catch (ForegroundServiceStartNotAllowedException fgEx)
                        {
                            // https://developer.android.com/guide/components/foreground-services
                            // App is in Background
                            App.AppLogger.LogWarning<ForegroundService>(fgEx,
                                "The ForegroundService was not allowed to start. See https://developer.android.com/guide/components/foreground-services for more information.");

                            // Startup carries on after the alert, so the app runs without the sync
                            // service.
                            await App.ShowAlert("E-Tag Data Sync Failure", "The E-Tag Tag and License Sync Service failed to start. You will not receive any tags or licences.Try closing the E-Tag App an see if the problem goes away.");
                        }
                        catch (Exception ex)
                        {
                            // Other failures are only reported to App Center, and the user sees no
                            // alert.
                            AppCenterService.Current.LogException(ex, "The ForegroundService failed to start for an unknown reason.");
                        }
                    }
                    else
                    {
                        App.AppLogger.LogDebug<DataSyncBackgroundService>("Starting the Background Service. " +
                        "Should fire every {BackgroundRepeatSeconds} seconds.", Startup.AppOptions.BackgroundRepeatMilliseconds / 1000);
                        // Below API 26 a plain started service is allowed.
                        ApplicationContext.StartService(startServiceIntent);
                    }
                }

                // Skipped when an earlier step throws, so in that case the total time is never
                // logged.
                LoggingHelper.Stop("ANDROID_STARTUP", "ANDROID TOTAL STARTUP TIME");
            }
            catch (Exception ex)
            {
                // The whole exception is serialized into the message so all its details reach the
                // log.
                LoggingHelper.LogError<MainActivity>(null, $"Exception in MainActivity: {GeneralHelper.NewtonsoftJsonStringify(ex)}", ex);
            }
        }

        /// <summary>
        /// A new request is enqueued each time OnCreate runs, using the current activity as the
        /// WorkManager context.
        /// </summary>
        public void CreateOneTimeWorkRequest()
        {
            var request = OneTimeWorkRequest.Builder
                .From<DataSyncBackgroundWorker>()
                .Build();

            WorkManager.GetInstance(Platform.CurrentActivity)
                .Enqueue(request);
        }

        private void CreateAppAndLogging()
        {
            App app = new App();
            // The returned logger is also kept in _logger for the static exception handlers.
            _logger = App.SetupStandardSerilogCloudWatch();
            app.SetupLogger(_logger);
            LoadApplication(app);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // With SingleTop launch mode, notification taps on a running activity land here.
            CreateNotificationFromIntent(intent);
        }

        private void CreateNotificationFromIntent(Intent intent)
        {
            // Runs only when extras exist; title or message is null when its key is absent.
            if (intent?.Extras != null)
            {
                string title = intent.GetStringExtra("title");
                string message = intent.GetStringExtra("message");
                DependencyService.Get<INotificationManager>().ReceiveNotification(title, message);
            }
        }

        /// <summary>
        /// Wrapping the exception tags the log entry with its source. SetObserved marks it handled
        /// so the runtime does not escalate it.
        /// </summary>
        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            Exception ex = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            _logger.Error(ex, "General Exception in Android.");
            unobservedTaskExceptionEventArgs.SetObserved();
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            Exception ex = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            _logger.Error(ex, $"CurrentDomainOnUnhandledException - {ex.Message}\n{ex.StackTrace}");
        }

        /// <summary>
        /// Calls are removed from non-DEBUG builds. It shows Fatal.log from the personal folder,
        /// and Clear deletes that file.
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayCrashReport()
        {
            var errorFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Fatal.log");

            if (!File.Exists(errorFilePath))
            {
                return;
            }

            var errorText = File.ReadAllText(errorFilePath);
            new AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, args) =>
                {
                    File.Delete(errorFilePath);
                })
                .SetNegativeButton("Close", (sender, args) =>
                {
                    // User pressed no 
                })
                .SetMessage(errorText)
                .SetTitle("Crash Report")
                .Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding lets Xamarin.Essentials complete pending Permissions.RequestAsync calls,
            // such as the awaited storage request in OnCreate.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Any failure while logging or collecting is ignored, so the low-memory callback never
            // throws.
            try
            {
                App.AppLogger.LogWarning<MainActivity>("AppDelegate OnTrimMemory has been received.");

                // Call the garbage collector to free up memory
                System.GC.Collect();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Read and write external storage are requested together, both as runtime permissions.
        /// </summary>
        public class ReadWriteStoragePermission : Xamarin.Essentials.Permissions.BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
                new List<(string androidPermission, bool isRuntime)>
                {
                    (Android.Manifest.Permission.ReadExternalStorage, true),
                    (Android.Manifest.Permission.WriteExternalStorage, true)
                }.ToArray();
        }
    }
}
