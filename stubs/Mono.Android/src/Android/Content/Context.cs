// Stand-in for Android.Content in Mono.Android: Context (system services, starting activities and services), Intent and BroadcastReceiver.
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.OS;
using HuntTagDevice;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Phone.AppContext;

        public Resources Resources => Phone.AppResources;

        /// <summary>The device's service of that name (NotificationManager, AlarmManager), or null.</summary>
        public Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        public void StartActivity(Intent intent) => Phone.StartActivity(intent);

        public void StartService(Intent service) => Phone.StartService(service, false);

        public void StartForegroundService(Intent service) => Phone.StartService(service, true);
    }

    /// <summary>An explicit intent: the component class it is for, and string extras.</summary>
    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }

        /// <summary>Null when the intent has no extras.</summary>
        public Bundle Extras
        {
            get
            {
                lock (_extras)
                {
                    return _extras.Count == 0 ? null : new Bundle(_extras);
                }
            }
        }

        public Intent PutExtra(string name, string value)
        {
            lock (_extras)
            {
                _extras[name] = value;
            }
            return this;
        }

        public string GetStringExtra(string name)
        {
            lock (_extras)
            {
                return _extras.TryGetValue(name, out var value) ? value : null;
            }
        }

        /// <summary>A new intent for the same component with the same extras.</summary>
        internal Intent Copy()
        {
            var copy = new Intent(null, Component);
            lock (_extras)
            {
                foreach (var extra in _extras)
                {
                    copy._extras[extra.Key] = extra.Value;
                }
            }
            return copy;
        }

        public override string ToString() => "Intent { cmp=" + Component?.Name + " }";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public string Label { get; set; }
    }
}
