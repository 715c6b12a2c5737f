// The device itself (Android's system side): boots the app's launcher activity and delivers intents to activities, services, receivers and workers; keeps notifications and alarms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using AndroidX.Work;

namespace HuntTagDevice
{
    public static class Phone
    {
        private static readonly object Gate = new object();
        private static readonly List<Activity> ActivityStack = new List<Activity>();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private static readonly List<string> Channels = new List<string>();
        private static readonly List<ShownNotification> Shown = new List<ShownNotification>();
        private static readonly List<ScheduledAlarm> Scheduled = new List<ScheduledAlarm>();
        private static readonly List<WorkRecord> WorkRecords = new List<WorkRecord>();
        private static readonly NotificationManager NotificationManagerService = new NotificationManager();
        private static readonly AlarmManager AlarmManagerService = new AlarmManager();
        private static Application _appContext;
        private static int _startId;

        public static MainLoop Loop { get; } = new MainLoop();

        /// <summary>The API level (Build.VERSION.SdkInt): HUNTTAG_SDK_INT, else 33.</summary>
        public static int SdkInt { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("HUNTTAG_SDK_INT"), out var sdk) ? sdk : 33;

        /// <summary>The app's context (Android.App.Application.Context).</summary>
        public static Application AppContext
        {
            get
            {
                lock (Gate)
                {
                    return _appContext ??= new Application();
                }
            }
        }

        internal static Resources AppResources { get; } = new Resources();

        public static Activity TopActivity => Locked(() => ActivityStack.LastOrDefault());

        /// <summary>The notifications in the shade, oldest first (the screen numbers them from 1).</summary>
        public static IReadOnlyList<ShownNotification> Notifications => Locked(() => Shown.ToArray());

        public static IReadOnlyList<WorkRecord> Work => Locked(() => WorkRecords.ToArray());

        /// <summary>Starts the main loop and launches the activity the app marks MainLauncher.</summary>
        public static void Boot(Assembly app)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException(app.GetName().Name + " has no activity with MainLauncher = true.");
            }

            // The app's personal (documents) folder, where it keeps its databases, is Documents under
            // the device's home.
            var home = Path.GetDirectoryName(DataFolder("Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            Loop.Start();
            StartActivity(new Intent(AppContext, launcher));
        }

        /// <summary>The app's folder of that name under HUNTTAG_DATA_DIR (else .run/device under the current directory).</summary>
        public static string DataFolder(string name)
        {
            var root = Environment.GetEnvironmentVariable("HUNTTAG_DATA_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Directory.GetCurrentDirectory(), ".run", "device");
            }
            var path = Path.Combine(Path.GetFullPath(root), name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Taps the notification with that number on the screen (1 = oldest): its content intent is sent.</summary>
        public static void TapNotification(int number)
        {
            var shown = Notifications;
            if (number < 1 || number > shown.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(number), "There is no notification " + number + ".");
            }
            shown[number - 1].ContentIntent?.Send();
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case Context.NotificationService:
                    return NotificationManagerService;
                case Context.AlarmService:
                    return AlarmManagerService;
                default:
                    // Any other name gives null in this stub, including names for which Android
                    // returns a system service.
                    return null;
            }
        }

        internal static void StartActivity(Intent intent)
        {
            var copy = intent.Copy();
            Loop.Post(() => Launch(copy));
        }

        internal static void StartService(Intent intent, bool foreground)
        {
            var copy = intent.Copy();
            Loop.Post(() =>
            {
                Service service;
                int startId;
                lock (Gate)
                {
                    if (!RunningServices.TryGetValue(copy.Component, out service))
                    {
                        // A service created here gets only OnStartCommand, with flags 0, while
                        // Android calls onCreate once before the first onStartCommand.
                        service = (Service)Activator.CreateInstance(copy.Component);
                        RunningServices[copy.Component] = service;
                    }
                    startId = ++_startId;
                }
                Console.Error.WriteLine("[device] " + (foreground ? "foreground " : "") + "service " + copy.Component.Name + " start " + startId);
                service.OnStartCommand(copy, 0, startId);
            });
        }

        internal static void StartForeground(Service service, int id, Notification notification)
        {
            // The service argument is ignored, so this only posts the notification as ongoing,
            // under the same channel rule as Notify; Android's startForeground also puts the
            // service itself in the foreground state.
            Notify(id, notification, true);
        }

        internal static void SendBroadcast(Intent intent)
        {
            var copy = intent.Copy();
            Loop.Post(() =>
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(copy.Component);
                receiver.OnReceive(AppContext, copy);
            });
        }

        internal static void CreateChannel(string id)
        {
            lock (Gate)
            {
                if (!Channels.Contains(id))
                {
                    Channels.Add(id);
                }
            }
        }

        /// <summary>Shows the notification, replacing one with the same id; from API 26 on its channel must exist.</summary>
        internal static void Notify(int id, Notification notification, bool ongoing)
        {
            lock (Gate)
            {
                if (SdkInt >= 26 && !Channels.Contains(notification.ChannelId))
                {
                    Console.Error.WriteLine("[device] notification " + id + " not posted: no channel \"" + notification.ChannelId + "\"");
                    return;
                }

                var shown = new ShownNotification(id, notification.Title, notification.Text, notification.ChannelId, ongoing, notification.ContentIntent);
                var index = Shown.FindIndex(n => n.Id == id);
                if (index >= 0)
                {
                    Shown[index] = shown;
                }
                else
                {
                    Shown.Add(shown);
                }
            }
        }

        /// <summary>AlarmManager.Set: an alarm for the same pending intent replaces the earlier one.</summary>
        internal static void SetAlarm(long triggerAtMillis, PendingIntent operation)
        {
            var due = DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis);
            lock (Gate)
            {
                foreach (var earlier in Scheduled.Where(a => a.Operation == operation).ToArray())
                {
                    earlier.Timer.Cancel();
                    Scheduled.Remove(earlier);
                }

                var alarm = new ScheduledAlarm(due, operation);
                Scheduled.Add(alarm);
                alarm.Timer = Loop.PostDelayed(due - DateTimeOffset.UtcNow, () =>
                {
                    lock (Gate)
                    {
                        Scheduled.Remove(alarm);
                    }
                    operation.Send();
                });
            }
        }

        /// <summary>WorkManager: each enqueued request runs its worker's DoWork once on a background thread.</summary>
        internal static void Enqueue(WorkRequest request)
        {
            var record = new WorkRecord(request.Id, request.WorkerType);
            lock (Gate)
            {
                WorkRecords.Add(record);
            }

            Loop.BeginBackground();
            Task.Run(() =>
            {
                try
                {
                    record.State = "RUNNING";
                    var worker = (Worker)Activator.CreateInstance(request.WorkerType, AppContext, new WorkerParameters(request.Id));
                    var result = worker.DoWork();
                    record.State = result.Succeeded ? "SUCCEEDED" : "FAILED";
                    Console.Error.WriteLine("[device] work " + request.WorkerType.Name + " " + record.State);
                }
                catch (Exception e)
                {
                    record.State = "FAILED";
                    Console.Error.WriteLine("[device] work " + request.WorkerType.Name + " failed: " + e);
                }
                finally
                {
                    Loop.EndBackground();
                }
            });
        }

        private static void Launch(Intent intent)
        {
            var attribute = intent.Component.GetCustomAttribute<ActivityAttribute>();
            var top = TopActivity;
            if (top != null && top.GetType() == intent.Component && attribute?.LaunchMode == LaunchMode.SingleTop)
            {
                Console.Error.WriteLine("[device] new intent for " + intent.Component.Name);
                top.PerformNewIntent(intent);
                return;
            }

            Console.Error.WriteLine("[device] start activity " + intent.Component.Name);
            // The covered activity is only paused here, while Android normally also stops it once
            // the new activity fills the screen.
            top?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            lock (Gate)
            {
                ActivityStack.Add(activity);
            }
            activity.PerformStart();

            // A NoHistory activity is only dropped from the stack here, with no further lifecycle
            // call, while Android finishes it, which ends in onDestroy.
            if (top != null && top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                lock (Gate)
                {
                    ActivityStack.Remove(top);
                }
            }
        }

        private static T Locked<T>(Func<T> read)
        {
            lock (Gate)
            {
                return read();
            }
        }
    }

    /// <summary>A notification in the shade.</summary>
    public sealed class ShownNotification
    {
        internal ShownNotification(int id, string title, string text, string channelId, bool ongoing, PendingIntent contentIntent)
        {
            Id = id;
            Title = title;
            Text = text;
            ChannelId = channelId;
            Ongoing = ongoing;
            ContentIntent = contentIntent;
        }

        public int Id { get; }

        public string Title { get; }

        public string Text { get; }

        public string ChannelId { get; }

        /// <summary>Shown by a foreground service (StartForeground).</summary>
        public bool Ongoing { get; }

        public PendingIntent ContentIntent { get; }
    }

    public sealed class ScheduledAlarm
    {
        internal ScheduledAlarm(DateTimeOffset due, PendingIntent operation)
        {
            Due = due;
            Operation = operation;
        }

        public DateTimeOffset Due { get; }

        public PendingIntent Operation { get; }

        internal LoopTimer Timer { get; set; }
    }

    public sealed class WorkRecord
    {
        internal WorkRecord(Guid id, Type workerType)
        {
            Id = id;
            WorkerType = workerType;
        }

        public Guid Id { get; }

        public Type WorkerType { get; }

        /// <summary>ENQUEUED, RUNNING, SUCCEEDED or FAILED.</summary>
        public string State { get; internal set; } = "ENQUEUED";
    }
}
