// Stand-in for the services Xamarin.Forms.Platform.Android gives Xamarin.Forms (platform services, device info, ticker, system resources, property store), played on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HuntTagDevice
{
    /// <summary>
    /// Supplies Xamarin.Forms with platform services that run on Phone.Loop: main-thread checks,
    /// posts, timers and a 16 ms animation ticker all go through that loop. User storage and
    /// Application.Properties are plain files under the app's isolated data folder, and named
    /// sizes, system styles and the screen size are fixed numbers.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Phone.Loop.IsMainThread;

        /// <summary>
        /// Always Light, whereas the Android platform follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Phone.Loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>Android's text sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Phone.DataFolder("isolated"));

        /// <summary>
        /// Only logs the address; the Android platform starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Error.WriteLine("[device] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.Loop.StartTimer(interval, callback);

        public void QuitApplication() => Console.Error.WriteLine("[device] the app asked to quit");

        /// <summary>The text screen lays nothing out; every view asks for one line of text.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 20));
        }

        private static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    /// <summary>A portrait phone: 1080 x 2340 pixels at 2.75 pixels per unit.</summary>
    internal sealed class PhoneDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        /// <summary>
        /// Fixed, unlike the Android platform, which reads the display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    /// <summary>Animation frames on the main loop, about 60 a second while an animation runs.</summary>
    internal sealed class LoopTicker : Ticker
    {
        private LoopTimer _timer;

        protected override void EnableTimer()
        {
            _timer = Phone.Loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                SendSignals();
                return true;
            });
        }

        protected override void DisableTimer()
        {
            _timer?.Cancel();
            _timer = null;
        }
    }

    /// <summary>The styles the platform gives Device.Styles (title, body, caption ...).</summary>
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                { Device.Styles.TitleStyleKey, LabelStyle(24) },
                { Device.Styles.SubtitleStyleKey, LabelStyle(16) },
                { Device.Styles.BodyStyleKey, LabelStyle(16) },
                { Device.Styles.CaptionStyleKey, LabelStyle(12) },
                { Device.Styles.ListItemTextStyleKey, LabelStyle(16) },
                { Device.Styles.ListItemDetailTextStyleKey, LabelStyle(14) },
            };
        }

        private static Style LabelStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }

    /// <summary>Application.Properties, kept in PropertyStore.forms in the app's isolated folder.</summary>
    internal sealed class PropertiesDeserializer : IDeserializer
    {
        private static string FilePath => Path.Combine(Phone.DataFolder("isolated"), "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using (var stream = File.OpenRead(FilePath))
            {
                return Task.FromResult((IDictionary<string, object>)Serializer().ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(FilePath))
            {
                Serializer().WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }

        private static DataContractSerializer Serializer() => new DataContractSerializer(typeof(Dictionary<string, object>));
    }

    /// <summary>Xamarin.Forms' user store: files under one folder.</summary>
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));

        private string Full(string path) => Path.Combine(_root, path);
    }
}
