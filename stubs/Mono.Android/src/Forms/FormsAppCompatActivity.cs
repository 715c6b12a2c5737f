// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity whose loaded application the device's screen shows.
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private bool _started;
        private bool _paused;

        /// <summary>Layout resource ids of the tab bar and toolbar; they must be set before base.OnCreate.</summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The application this activity shows.</summary>
        internal Application LoadedApplication { get; private set; }

        /// <summary>Shows the app's MainPage; the app gets OnStart when the activity first resumes.</summary>
        protected void LoadApplication(Application application)
        {
            Xamarin.Forms.Application.SetCurrentApplication(application);
            LoadedApplication = application;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (LoadedApplication == null)
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                LoadedApplication.SendStart();
            }
            else if (_paused)
            {
                LoadedApplication.SendResume();
            }
            _paused = false;
        }

        internal override void PerformPause()
        {
            if (LoadedApplication != null && !_paused)
            {
                _paused = true;
                LoadedApplication.SendSleep();
            }
        }
    }
}
