// Stand-in for Xamarin.Essentials DeviceInfo, DeviceDisplay, MainThread and the Android Platform class: an Android phone played on this machine.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every value here is fixed, unlike Xamarin.Essentials, which reads them from the device the
    /// app runs on; only Name varies, giving this machine's name.
    /// </summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Virtual;

        public static string Model => "HuntTag stand-in phone";

        public static string Manufacturer => "GARLEREX stand-in";

        public static string Name => Environment.MachineName;

        public static string VersionString => "13";
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Tizen { get; } = new DevicePlatform("Tizen");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name ?? string.Empty;
    }

    /// <summary>
    /// Only Virtual is defined here, so DeviceType never reports a physical device as the
    /// Xamarin.Essentials enum can.
    /// </summary>
    public enum DeviceType
    {
        Virtual
    }

    public static class DeviceDisplay
    {
        /// <summary>A portrait phone screen, in pixels.</summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }

        public DisplayRotation Rotation { get; }
    }

    public enum DisplayOrientation
    {
        Portrait
    }

    public enum DisplayRotation
    {
        Rotation0
    }

    public static class MainThread
    {
        /// <summary>Set by the device loop; while unset every thread counts as the main thread.</summary>
        public static Func<bool> IsMainThreadProvider { get; set; }

        public static bool IsMainThread => IsMainThreadProvider?.Invoke() ?? true;
    }

    /// <summary>The Android-only entry points 002 calls; Android types are taken as object so this needs no Android assembly.</summary>
    public static class Platform
    {
        public static object CurrentActivity { get; private set; }

        /// <summary>
        /// Only the activity is kept and the bundle is ignored, unlike Xamarin.Essentials, which
        /// also hooks into the application's activity lifecycle.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>Permission requests are granted at once (see Permissions), so no request is waiting for this answer.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
