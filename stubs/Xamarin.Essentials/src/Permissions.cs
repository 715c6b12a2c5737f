// Stand-in for Xamarin.Essentials Permissions: every permission is granted.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    /// <summary>
    /// Both calls give Granted at once without asking, unlike Xamarin.Essentials, which checks the
    /// device and may prompt the user.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePlatformPermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePlatformPermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public class BasePlatformPermission
        {
            /// <summary>The Android permissions this permission stands for.</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => Array.Empty<(string, bool)>();
        }

        public class StorageRead : BasePlatformPermission
        {
        }

        public class StorageWrite : BasePlatformPermission
        {
        }
    }
}
