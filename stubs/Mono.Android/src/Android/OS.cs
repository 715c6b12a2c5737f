// Stand-in for Android.OS in Mono.Android: Bundle, IBinder and Build.VERSION.SdkInt (from the device's setting HUNTTAG_SDK_INT).
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>A copy of an intent's extras.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal Bundle(IDictionary<string, string> values)
        {
            Values = new Dictionary<string, string>(values);
        }

        internal Dictionary<string, string> Values { get; }
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level the device plays, see HuntTagDevice.Phone.SdkInt.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)HuntTagDevice.Phone.SdkInt;
        }
    }
}
