// Stand-in for Android.App's notifications, pending intents and alarms in Mono.Android: NotificationManager shows on the device's screen, AlarmManager sends at its time.
using System;
using System.Collections.Generic;
using Android.Content;
using HuntTagDevice;

namespace Android.App
{
    public sealed class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; set; }

        internal string Title { get; set; }

        internal string Text { get; set; }

        internal PendingIntent ContentIntent { get; set; }

        internal Android.Graphics.Bitmap LargeIcon { get; set; }

        internal int SmallIcon { get; set; }

        internal int Defaults { get; set; }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        internal string Id { get; }

        internal string Name { get; }

        internal NotificationImportance Importance { get; }

        public string Description { get; set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // Only the id reaches the device, so the channel's name, importance and description
            // are dropped, while Android keeps them and shows them in the app's notification
            // settings.
            Phone.CreateChannel(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            Phone.Notify(id, notification, false);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000
    }

    /// <summary>
    /// An intent the device sends later for the app. One exists per kind, request code and component:
    /// UpdateCurrent gives the existing one the new extras, CancelCurrent cancels it and makes a new one.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<(bool, int, Type), PendingIntent> Existing = new Dictionary<(bool, int, Type), PendingIntent>();

        private PendingIntent(bool forActivity, Intent intent)
        {
            ForActivity = forActivity;
            Intent = intent;
        }

        internal bool ForActivity { get; }

        internal Intent Intent { get; private set; }

        internal bool Canceled { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        private static PendingIntent Get(bool forActivity, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The key holds only the component, so two intents for the same class with different
            // actions, data or categories share one pending intent here, while Android also
            // compares those fields.
            var key = (forActivity, requestCode, intent.Component);
            lock (Existing)
            {
                if (Existing.TryGetValue(key, out var existing))
                {
                    if ((flags & PendingIntentFlags.CancelCurrent) != 0)
                    {
                        existing.Canceled = true;
                    }
                    else
                    {
                        if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        {
                            existing.Intent = intent.Copy();
                        }
                        return existing;
                    }
                }

                var created = new PendingIntent(forActivity, intent.Copy());
                Existing[key] = created;
                return created;
            }
        }

        /// <summary>Delivers the intent to its activity or broadcast receiver; a canceled one is not delivered.</summary>
        internal void Send()
        {
            if (Canceled)
            {
                Console.Error.WriteLine("[device] pending intent was canceled: " + Intent);
                return;
            }
            if (ForActivity)
            {
                Phone.StartActivity(Intent);
            }
            else
            {
                Phone.SendBroadcast(Intent);
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    public sealed class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager()
        {
        }

        /// <summary>Sends the operation at triggerAtMillis (ms since 1970-01-01 UTC); a time already past sends it at once.</summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Phone.SetAlarm(triggerAtMillis, operation);
        }
    }
}
