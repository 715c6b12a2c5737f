// Stand-in for Android.App's Activity, Application and ActivityAttribute in Mono.Android: the device creates, resumes and pauses activities.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using HuntTagDevice;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }

        public string Label { get; set; }

        public string Theme { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The app's context.</summary>
        public static Context Context => Phone.AppContext;
    }

    public class Activity : Context
    {
        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; set; }

        public Application Application => Phone.AppContext;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        /// <summary>Leaves the foreground (another activity starts, or the device stops the app).</summary>
        internal virtual void PerformPause()
        {
        }

        internal void PerformStart()
        {
            // The bundle is always null here and no OnStart runs between create and resume, while
            // Android calls OnStart after OnCreate and passes the saved state when it recreates an
            // activity.
            OnCreate(null);
            OnPostCreate(null);
            OnResume();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }
}
