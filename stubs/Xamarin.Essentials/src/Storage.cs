// Stand-in for Xamarin.Essentials FileSystem, Preferences, SecureStorage, VersionTracking and AppInfo: folders and small JSON files under one local root.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The app's private files folder: HUNTTAG_DATA_DIR/files, or .run/device/files under the current directory.</summary>
        public static string AppDataDirectory => Folder("files");

        public static string CacheDirectory => Folder("cache");

        private static string Folder(string name)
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
    }

    /// <summary>A string map kept in one JSON file in the app-data folder, read and written on each call under a lock.</summary>
    internal sealed class SettingsFile
    {
        private readonly string _fileName;
        private readonly object _gate = new object();

        public SettingsFile(string fileName)
        {
            _fileName = fileName;
        }

        public string Get(string key)
        {
            lock (_gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_gate)
            {
                var all = Load();
                if (value == null)
                {
                    all.Remove(key);
                }
                else
                {
                    all[key] = value;
                }
                Save(all);
            }
        }

        public bool Remove(string key)
        {
            lock (_gate)
            {
                var all = Load();
                var removed = all.Remove(key);
                Save(all);
                return removed;
            }
        }

        public void Clear()
        {
            lock (_gate)
            {
                Save(new Dictionary<string, string>());
            }
        }

        private string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        private Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }

        private void Save(Dictionary<string, string> all)
        {
            // Written aside and moved into place, so a reader never sees a half-written file.
            File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(all));
            File.Move(FilePath + ".tmp", FilePath, true);
        }
    }

    /// <summary>
    /// Values are kept as strings in preferences.json, ints in invariant culture and bools as True
    /// or False, rather than in the platform's preference store as in Xamarin.Essentials.
    /// </summary>
    public static class Preferences
    {
        private static readonly SettingsFile Store = new SettingsFile("preferences.json");

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static int Get(string key, int defaultValue)
        {
            return int.TryParse(Store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return bool.TryParse(Store.Get(key), out var value) ? value : defaultValue;
        }

        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => Store.Set(key, value);

        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
    }

    /// <summary>
    /// Values sit as plain JSON text in securestorage.json, unlike Xamarin.Essentials, which
    /// encrypts them with the platform key store.
    /// </summary>
    public static class SecureStorage
    {
        private static readonly SettingsFile Store = new SettingsFile("securestorage.json");

        /// <summary>Null when the key is not stored.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);

        public static void RemoveAll() => Store.Clear();
    }

    public static class AppInfo
    {
        /// <summary>The versionName of the AndroidManifest.xml that the Android head ships beside the app, as Android gives it.</summary>
        public static string VersionString => Manifest("versionName");

        /// <summary>The manifest's versionCode.</summary>
        internal static string BuildString => Manifest("versionCode");

        /// <summary>
        /// Only writes a line to the console; unlike Xamarin.Essentials, no settings screen opens.
        /// </summary>
        public static void ShowSettingsUI() => Console.WriteLine("[device] open settings: app info");

        /// <summary>
        /// Loads the manifest beside the binaries on every call and throws if the file or the
        /// attribute is missing, where Xamarin.Essentials reads the installed package's info
        /// instead.
        /// </summary>
        private static string Manifest(string attribute) =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root
                .Attribute(XName.Get(attribute, "http://schemas.android.com/apk/res/android")).Value;
    }

    /// <summary>Every version and build the app has run as, in first-run order, kept in Preferences.</summary>
    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";
        private static readonly object Gate = new object();
        private static List<string> _versions;
        private static List<string> _builds;
        private static bool _isFirstLaunchEver;
        private static bool _isFirstLaunchForCurrentVersion;
        private static bool _isFirstLaunchForCurrentBuild;

        /// <summary>Records the current version and build; later calls in the same run do nothing.</summary>
        public static void Track()
        {
            lock (Gate)
            {
                if (_versions != null)
                {
                    return;
                }

                _versions = Load(VersionsKey);
                _builds = Load(BuildsKey);
                _isFirstLaunchEver = _versions.Count == 0 && _builds.Count == 0;
                _isFirstLaunchForCurrentVersion = Record(_versions, VersionsKey, CurrentVersion);
                _isFirstLaunchForCurrentBuild = Record(_builds, BuildsKey, CurrentBuild);
            }
        }

        public static bool IsFirstLaunchEver => Tracked(() => _isFirstLaunchEver);

        public static bool IsFirstLaunchForCurrentVersion => Tracked(() => _isFirstLaunchForCurrentVersion);

        public static bool IsFirstLaunchForCurrentBuild => Tracked(() => _isFirstLaunchForCurrentBuild);

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        public static string PreviousVersion => Tracked(() => Before(_versions, CurrentVersion));

        public static string PreviousBuild => Tracked(() => Before(_builds, CurrentBuild));

        public static string FirstInstalledVersion => Tracked(() => _versions.FirstOrDefault());

        public static string FirstInstalledBuild => Tracked(() => _builds.FirstOrDefault());

        public static IEnumerable<string> VersionHistory => Tracked(() => _versions.ToArray());

        public static IEnumerable<string> BuildHistory => Tracked(() => _builds.ToArray());

        private static T Tracked<T>(Func<T> read)
        {
            Track();
            lock (Gate)
            {
                return read();
            }
        }

        private static List<string> Load(string key)
        {
            return Preferences.Get(key, string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static bool Record(List<string> history, string key, string current)
        {
            if (history.Contains(current))
            {
                return false;
            }

            history.Add(current);
            Preferences.Set(key, string.Join("|", history));
            return true;
        }

        private static string Before(List<string> history, string current)
        {
            var index = history.IndexOf(current);
            return index > 0 ? history[index - 1] : null;
        }
    }
}
