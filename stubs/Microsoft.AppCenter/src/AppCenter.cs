// Stand-in for Microsoft.AppCenter's AppCenter class: starts the services and keeps their records in local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Microsoft.AppCenter
{
    public class AppCenter
    {
        private static readonly object _gate = new object();
        private static readonly List<Type> _started = new List<Type>();

        private AppCenter()
        {
        }

        /// <summary>When this session started; a crash report carries it.</summary>
        internal static DateTimeOffset StartTime { get; private set; } = DateTimeOffset.Now;

        /// <summary>Starts the given services (Analytics, Crashes). The secret is not checked: nothing is sent anywhere.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (_gate)
            {
                StartTime = DateTimeOffset.Now;
                foreach (var service in services ?? Array.Empty<Type>())
                {
                    if (_started.Contains(service))
                    {
                        continue;
                    }

                    _started.Add(service);
                    if (service == typeof(Crashes.Crashes))
                    {
                        Crashes.Crashes.StartSession();
                    }
                }
            }
        }

        internal static bool IsStarted(Type service)
        {
            lock (_gate)
            {
                return _started.Contains(service);
            }
        }

        /// <summary>The folder of the records: HUNTTAG_DATA_DIR/appcenter, or .run/device/appcenter under the current directory.</summary>
        internal static string Folder
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("HUNTTAG_DATA_DIR");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Directory.GetCurrentDirectory(), ".run", "device");
                }

                var path = Path.Combine(Path.GetFullPath(root), "appcenter");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Appends one record as a JSON line to appcenter/log.jsonl.</summary>
        internal static void Record(string kind, string name, IDictionary<string, string> properties, Exception exception = null)
        {
            var entry = new Dictionary<string, object>
            {
                { "time", DateTimeOffset.Now },
                { "kind", kind },
                { "name", name },
                { "properties", properties == null ? null : properties.ToDictionary(p => p.Key, p => p.Value) },
            };
            if (exception != null)
            {
                entry.Add("exception", exception.GetType().FullName);
                entry.Add("message", exception.Message);
                entry.Add("stackTrace", exception.StackTrace);
            }

            var line = JsonSerializer.Serialize(entry);
            lock (_gate)
            {
                File.AppendAllText(Path.Combine(Folder, "log.jsonl"), line + Environment.NewLine);
            }
        }
    }

    /// <summary>The device a crash report was made on.</summary>
    public class Device
    {
        public string OemName { get; set; }

        public string OsName { get; set; }

        public string OsVersion { get; set; }

        public string ScreenSize { get; set; }
    }
}
