// Stand-in for Android.Webkit.CookieManager in Mono.Android: no web view on this device keeps cookies, so removing them has nothing to clear.
namespace Android.Webkit
{
    public sealed class CookieManager : Java.Lang.Object
    {
        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie()
        {
        }
    }
}
