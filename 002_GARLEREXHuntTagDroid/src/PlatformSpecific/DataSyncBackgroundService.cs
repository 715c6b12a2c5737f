/*
 * Runs the app's periodic customer data sync as an Android foreground service. Starting the
 * service shows a persistent notification, then schedules four Xamarin.Forms timers. Two refresh
 * override settings, once and then repeatedly, and two run customer syncs, once and then
 * repeatedly, each with a delay from Startup.AppOptions. Every sync run goes through
 * ProcessRequest, which uploads tag responses, fetches the customer and tells the UI through
 * MessagingCenter. DataSyncBackgroundWorker also calls the static Setup methods, and a shared
 * semaphore keeps sync runs from overlapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

using Xamarin.Forms;

using Serilog;

using GARLEREX.HuntTag.Resources;


namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    [Service(Label = "Data Sync Service", ForegroundServiceType = Android.Content.PM.ForegroundService.ServiceTypeDataSync)]
    public class DataSyncBackgroundService : Service
    {
        /// <summary>
        /// Both constants hold the same value. SERVICE_RUNNING_NOTIFICATION_ID serves as the
        /// foreground notification id and also as the PendingIntent request code.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 50112202;
        public const int NOTIFICATION_ID = 50112202;

        const string TitleKey = "title";
        const string MessageKey = "message";
        const string channelId = "default";
        const string channelName = "Default";

        /// <summary>
        /// Process-wide semaphore with a count of one, so only one ProcessRequest talks to the
        /// customer API at a time (.NET on Linux has no named semaphores).
        /// </summary>
        static Semaphore _apiSemaphore = new Semaphore(1, 1);

        /// <summary>
        /// Returning null means the service cannot be bound; it can only be started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        Notification GetNotification(string title, string message)
        {
            var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // A fixed request code with UpdateCurrent reuses one PendingIntent across calls,
            // refreshing its extras instead of adding new PendingIntents.
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, SERVICE_RUNNING_NOTIFICATION_ID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = new AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, channelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.huntTag))
                .SetSmallIcon(Resource.Drawable.noticeTri)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);

            return builder.Build();
        }

        /// <summary>
        /// The foreground notification goes up first. The timers scheduled next run later in the
        /// process, not within this call.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
        {
            InitializeForeground();

            SetupInitialOverrideSettings();
            SetupInitialCustomerDataSync();
            SetupRepeatCustomerDataSync();
            SetupRepeatOverrideSettings();

            // With NotSticky, a service killed by the system is not restarted until something
            // starts it again.
            return StartCommandResult.NotSticky;
        }

        void InitializeForeground()
        {
            App.AppLogger.LogDebug<DataSyncBackgroundService>("Starting Android Foreground Data Sync Service.");

            Notification notification = GetNotification(AppResources.AndroidServiceTitle, AppResources.AndroidServiceDescription);
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);

            App.AppLogger.LogDebug<DataSyncBackgroundService>("Android Background Service Configured.");
        }

        /// <summary>
        /// Device.StartTimer keeps repeating while the callback returns true. The work is handed to
        /// a task so the callback returns at once, and the timer fires every
        /// OverrideSettingsCheckRepeatMilliseconds however long each update takes.
        /// </summary>
        public static void SetupRepeatOverrideSettings()
        {
            var checkTimeout = TimeSpan.FromMilliseconds(Startup.AppOptions.OverrideSettingsCheckRepeatMilliseconds);
            Device.StartTimer(checkTimeout, () =>
            {
                Task.Factory.StartNew(() =>
                {
                    App.AppLogger.LogDebug<App>("Updating Settings");

                    App.UpdateOverrideSettings();

                    App.AppLogger.LogDebug<App>("Updated Settings");
                });

                return true;
            });
        }

        public static void SetupRepeatCustomerDataSync()
        {
            var checkTimeout = TimeSpan.FromMilliseconds(Startup.AppOptions.BackgroundRepeatMilliseconds);
            Device.StartTimer(checkTimeout, () =>
            {
                // Because the lambda is async, StartNew returns a Task<Task>. The outer task
                // finishes at the first await while ProcessRequest runs on, and the semaphore
                // keeps passes from overlapping.
                Task.Factory.StartNew(async () =>
                {
                    await ProcessRequest();
                });

                return true;
            });
        }

        public static void SetupInitialCustomerDataSync()
        {
            var checkTimeout = TimeSpan.FromMilliseconds(Startup.AppOptions.InitialBackgroundStartupDelayMilliseconds);
            Device.StartTimer(checkTimeout, () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    await ProcessRequest();
                });

                // Returning false makes this a one-shot timer that fires once after
                // InitialBackgroundStartupDelayMilliseconds.
                return false;
            });
        }

        public static void SetupInitialOverrideSettings()
        {
            var checkTimeout = TimeSpan.FromMilliseconds(Startup.AppOptions.InitialOverrideSettingsDelayMilliseconds);
            Device.StartTimer(checkTimeout, () =>
            {
                Task.Factory.StartNew(() =>
                {
                    App.AppLogger.LogDebug<App>("Initial Updating Settings");

                    App.UpdateOverrideSettings();

                    App.AppLogger.LogDebug<App>("Initial Updated Settings");
                });

                // One-shot as well: settings are refreshed once after
                // InitialOverrideSettingsDelayMilliseconds, before the repeating timer takes over.
                return false;
            });
        }

        /// <summary>
        /// Runs one sync pass for the saved customer. An id of 0 means no customer is saved, so the
        /// method returns before taking the semaphore. The lookup before the upload decides the UI
        /// message: a customer that already exists (non-null) gets NewDataInDatabase, otherwise
        /// LoadDataFromDatabase is sent.
        /// </summary>
        static async Task ProcessRequest()
        {
            int savedCustomerId = App.CurrentCustomerId;

            if (savedCustomerId == 0) return;

            // Blocks the current thread until no other pass holds the semaphore.
            _apiSemaphore.WaitOne();

            // This call sits outside the try; GetCustomerAsync logs its own exceptions and returns
            // null, so none skips the finally that releases the semaphore.
            Models.Customer? customer = await App.CustomerApi.GetCustomerAsync(savedCustomerId);
            bool isExistingCustomer = customer != null;

            App.AppLogger.LogDebug<DataSyncBackgroundService>("Android Background Service. Is Background Thread: {IsBackground}", System.Threading.Thread.CurrentThread.IsBackground);
            Helpers.AppCenterService.Current.BackgroundFetch();

            App.AppLogger.LogDebug<DataSyncBackgroundService>("Android Background Service - Upload Tag Responses");

            // An upload failure is logged and does not stop the customer retrieval below.
            try
            {
                await App.CustomerApi.UploadTagResponses();
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"{nameof(DataSyncBackgroundService)} - FATAL EXCEPTION: Attempting to upload tag responses for CustomerId: {savedCustomerId}");
            }

            try
            {
                var fetchedCustomer = await App.CustomerApi.RetrieveCustomerAsync(savedCustomerId);
                // Messages go out only when the retrieved customer passes Models.Customer.IsValid,
                // and are posted to the main thread through BeginInvokeOnMainThread.
                if (Models.Customer.IsValid(fetchedCustomer))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (isExistingCustomer)
                        {
                            Xamarin.Forms.MessagingCenter.Send<Apis.ICustomerApi>(App.CustomerApi, "NewDataInDatabase");
                        }
                        else
                        {
                            Xamarin.Forms.MessagingCenter.Send<Apis.ICustomerApi>(App.CustomerApi, "LoadDataFromDatabase");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                App.HandleException(ex, $"{nameof(DataSyncBackgroundService)} - FATAL EXCEPTION: Attempting retrieve CustomerId: {savedCustomerId}");
            }
            finally
            {
                // Released in finally, so a failing retrieval cannot leave the semaphore held and
                // block every later pass.
                _apiSemaphore.Release();
            }
        }
    }
}
