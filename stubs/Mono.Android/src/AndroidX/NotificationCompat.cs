// Stand-in for AndroidX.Core.App.NotificationCompat in the AndroidX bindings: builds the notification the device shows.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification _notification = new Notification();

            /// <summary>
            /// The context is not kept here, while the AndroidX builder holds it to look up
            /// resources for the notification.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                _notification.LargeIcon = icon;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                _notification.Defaults = defaults;
                return this;
            }

            public Notification Build()
            {
                return new Notification
                {
                    ChannelId = _notification.ChannelId,
                    Title = _notification.Title,
                    Text = _notification.Text,
                    ContentIntent = _notification.ContentIntent,
                    LargeIcon = _notification.LargeIcon,
                    SmallIcon = _notification.SmallIcon,
                    Defaults = _notification.Defaults,
                };
            }
        }
    }
}
