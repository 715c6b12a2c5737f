// Stand-in for Android.Content.PM in Mono.Android: the manifest enums the head's attributes use and the permission result.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        ScreenLayout = 0x100
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    public enum ScreenOrientation
    {
        SensorPortrait = 7
    }

    public enum Permission
    {
    }

    [Flags]
    public enum ForegroundService
    {
        ServiceTypeDataSync = 1
    }
}
