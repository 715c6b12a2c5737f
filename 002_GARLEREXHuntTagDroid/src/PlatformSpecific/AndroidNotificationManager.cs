/*
 * Posts local notifications on Android, either at once or later through AlarmManager. Delayed
 * requests are packed into a broadcast Intent for AlarmHandler, which calls Show when the alarm
 * fires. Show builds a notification that reopens MainActivity with the same title and message
 * extras when tapped. The first instance created becomes Instance and sets up the notification
 * channel. ReceiveNotification lets platform code pass a tapped notification's contents on to
 * NotificationReceived subscribers.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Android.Graphics;
using Java.Lang;

using AndroidX.Core.App;

using GARLEREX.HuntTag.CrossPlatform;

[assembly: Xamarin.Forms.Dependency(typeof(GARLEREX.HuntTag.Droid.PlatformSpecific.AndroidNotificationManager))]

namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    public class AndroidNotificationManager : INotificationManager
    {
        const string channelId = "default";
        const string channelName = "Default";
        const string channelDescription = "The default channel for notifications.";

        /// <summary>
        /// Extra keys shared with AlarmHandler and SplashActivity, which read the title and message
        /// back out of the Intent.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";

        bool channelInitialized = false;
        /// <summary>
        /// Counters: messageId gives each notification its own id, so a new one is added rather
        /// than replacing the last. pendingIntentId gives each PendingIntent its own request code.
        /// </summary>
        int messageId = 0;
        int pendingIntentId = 0;

        NotificationManager? manager;

        public event EventHandler NotificationReceived;

        public static AndroidNotificationManager Instance { get; private set; }

        public AndroidNotificationManager()
        {
            Initialize();
        }

        /// <summary>
        /// Only the first call in the process creates the channel and claims Instance; later
        /// instances leave both as they are.
        /// </summary>
        public void Initialize()
        {
            if (Instance == null)
            {
                CreateNotificationChannel();
                Instance = this;
            }
        }

        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            if (!channelInitialized)
            {
                CreateNotificationChannel();
            }

            if (notifyTime != null)
            {
                Intent? intent = new Intent(Android.App.Application.Context, typeof(AlarmHandler));
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);

                // Each alarm gets a distinct request code because of CancelCurrent: a second alarm
                // with the same code and an equal Intent would cancel the first one while it is
                // still pending.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
                var triggerTime = GetNotifyTime(notifyTime.Value);
                AlarmManager? alarmManager = Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                // RtcWakeup takes wall-clock milliseconds since the Unix epoch in UTC, and wakes
                // the device if it is asleep.
                alarmManager.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
            }
            else
            {
                Show(title, message);
            }
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
            };
            
            // Raised with a null sender, so subscribers get only the args.
            NotificationReceived?.Invoke(null, args);
        }

        public void Show(string title, string message)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var builder = new NotificationCompat.Builder(Android.App.Application.Context, channelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetLargeIcon(BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.huntTag))
                .SetSmallIcon(Resource.Drawable.noticeTri)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);

            Notification notification = builder.Build();
            manager.Notify(messageId++, notification);
        }

        void CreateNotificationChannel()
        {
            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

            // Notification channels exist from Android 8.0 (API 26). On older versions only the
            // manager is fetched, and notifications go out without a channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channelNameJava = new Java.Lang.String(channelName);
                var channel = new NotificationChannel(channelId, channelNameJava, NotificationImportance.Default)
                {
                    Description = channelDescription
                };
                manager.CreateNotificationChannel(channel);
            }

            channelInitialized = true;
        }

        /// <summary>
        /// Converts a DateTime to Unix milliseconds. Local or unspecified times are first turned
        /// into UTC. Subtracting the seconds between DateTime.MinValue and 1970-01-01 then leaves
        /// ticks since the epoch. For example, 1970-01-01 00:00:01 UTC gives 10,000,000 ticks, and
        /// 10,000,000 / 10,000 = 1000 ms.
        /// </summary>
        private long GetNotifyTime(DateTime notifyTime)
        {
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            double epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            return utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
