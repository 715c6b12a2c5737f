/*
 * Receives the broadcast that an alarm from AndroidNotificationManager.SendNotification fires, and
 * turns its title and message extras into a visible notification.
 */
using Android.Content;

namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    [BroadcastReceiver(Enabled = true, Label = "Hunt Tag API Processing")]
    public class AlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent? intent)
        {
            if (intent?.Extras != null)
            {
                string? title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                string? message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);

                // Creates a manager when none exists yet in this process; its constructor then
                // registers it as Instance.
                AndroidNotificationManager manager = AndroidNotificationManager.Instance ?? new AndroidNotificationManager();
                manager.Show(title, message);
            }
        }
    }
}
