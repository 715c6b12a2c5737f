/*
 * Checks storage read or write permission and asks the user only when it is not already granted.
 * On iOS, a Denied status is returned as-is without a second prompt.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Helpers
{
    public static class PermissionsHelper
    {
        public static async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

            // An already granted permission returns at once, so the user sees no prompt.
            if (status == PermissionStatus.Granted)
                return status;

            //On iOS, you don't need to request.Permission.StorageRead as the read permission group already grants access to write https://github.com/xamarin/Xamarin.Essentials/issues/442
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return status;

            // On every other status, including Denied on Android, the system prompt is shown. The
            // user's answer becomes the result.
            status = await Permissions.RequestAsync<Permissions.StorageRead>();
            return status;
        }

        public static async Task<PermissionStatus> CheckAndRequestStorageWritePermission()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();

            if (status == PermissionStatus.Granted)
                return status;

            // Uses the same iOS rule as the read check. Denied is returned without asking again.
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                return status;

            status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            return status;
        }
    }
}
