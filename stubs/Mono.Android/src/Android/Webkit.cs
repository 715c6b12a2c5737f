// Stand-in for Android.Webkit.CookieManager in Mono.Android: the app's cookie store, by host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Webkit
{
    public sealed class CookieManager : Java.Lang.Object
    {
        private readonly object _gate = new object();
        private readonly Dictionary<string, Dictionary<string, string>> _byHost = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private CookieManager()
        {
        }

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>Stores one "name=value[; attributes]" cookie for the url's host, replacing a cookie of that name.</summary>
        public void SetCookie(string url, string value)
        {
            var pair = value.Split(';')[0];
            var equals = pair.IndexOf('=');
            var name = (equals < 0 ? pair : pair.Substring(0, equals)).Trim();
            var cookieValue = equals < 0 ? string.Empty : pair.Substring(equals + 1).Trim();
            lock (_gate)
            {
                var host = new Uri(url).Host;
                if (!_byHost.TryGetValue(host, out var cookies))
                {
                    cookies = new Dictionary<string, string>();
                    _byHost[host] = cookies;
                }
                cookies[name] = cookieValue;
            }
        }

        /// <summary>The url host's cookies as "name=value; name2=value2", or null when it has none.</summary>
        public string GetCookie(string url)
        {
            lock (_gate)
            {
                if (!_byHost.TryGetValue(new Uri(url).Host, out var cookies) || cookies.Count == 0)
                {
                    return null;
                }
                return string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
            }
        }

        public void RemoveAllCookie()
        {
            lock (_gate)
            {
                _byHost.Clear();
            }
        }
    }
}
