/*
 * Android implementation of IClearCookies, registered with the Xamarin.Forms DependencyService.
 */
using Android.Webkit;


using GARLEREX.HuntTag.CrossPlatform;

[assembly: Xamarin.Forms.Dependency(typeof(GARLEREX.HuntTag.Droid.PlatformSpecific.ClearCookies))]

namespace GARLEREX.HuntTag.Droid.PlatformSpecific
{
    public class ClearCookies : IClearCookies
    {
        public void ClearAllCookies()
        {
            var cookieManager = CookieManager.Instance;

            // Removes every cookie held by the WebView CookieManager for this app.
            cookieManager.RemoveAllCookie();
        }
    }
}
