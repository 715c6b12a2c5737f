/*
 * Launcher activity that shows the splash theme while Xamarin.Essentials and Xamarin.Forms are set
 * up, then opens MainActivity.
 */
using System.Diagnostics;
using System.IO;

using Android.App;
using Serilog;

using Xamarin.Essentials;
using Xamarin.Forms;

using AndroidX.AppCompat.App;

using Android.Content;
using Android.OS;
using System.Threading.Tasks;

using GARLEREX.HuntTag.Droid.PlatformSpecific;

namespace GARLEREX.HuntTag.Droid
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once MainActivity opens, so Back does not
    /// return to the splash.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Setup and the start of MainActivity run on a thread-pool task. OnCreate returns
            // without waiting, so the splash theme stays on screen in the meantime.
            _ = Task.Run(() =>
            {
                Platform.Init(this, savedInstanceState);
                Forms.Init(this, savedInstanceState);

                StartActivity(new Intent(Application.ApplicationContext, typeof(MainActivity)));
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// The body is empty, so a new Intent delivered to this activity is ignored and the base
        /// method is not called.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Hands a notification's title and message extras to the registered INotificationManager,
        /// which raises NotificationReceived.
        /// </summary>
        void CreateNotificationFromIntent(Intent intent)
        {
            if (intent?.Extras != null)
            {
                string? title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                string? message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);

                DependencyService.Get<CrossPlatform.INotificationManager>()
                    .ReceiveNotification(title, message);
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled away in builds
        /// without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        void DisplayCrashReport()
        {
            // Shows the text of Fatal.log from the Personal folder, if the file exists. Clear
            // deletes the file, and Close leaves it in place.
            string cacheDocFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string errorFilePath = Path.Combine(cacheDocFolder, "Fatal.log");

            if (!File.Exists(errorFilePath))
            {
                return;
            }

            string errorText = File.ReadAllText(errorFilePath);

            new Android.App.AlertDialog.Builder(this)
                .SetPositiveButton("Clear", (sender, e) =>
                {
                    File.Delete(errorFilePath);
                })
            .SetNegativeButton("Close", (sender, e) =>
            {
            })
            .SetMessage(errorText)
            .SetTitle("Crash Report")
            .Show();
        }
    }
}
