// Stand-in for Android.App's Service in Mono.Android: the device calls OnStartCommand for each start; StartForeground shows the service's notification.
using System;
using Android.Content;
using Android.OS;
using HuntTagDevice;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }

        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    public enum StartCommandResult
    {
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.NotSticky;
        }

        public void StartForeground(int id, Notification notification)
        {
            Phone.StartForeground(this, id, notification);
        }
    }

    /// <summary>Thrown by StartForegroundService when the app may not start a foreground service (API 31 on, app in the background).</summary>
    public class ForegroundServiceStartNotAllowedException : InvalidOperationException
    {
        public ForegroundServiceStartNotAllowedException(string message)
            : base(message)
        {
        }
    }
}
