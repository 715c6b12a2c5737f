// Stand-in for Microsoft.AppCenter.Analytics: events are appended to the local AppCenter record file.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>Records the event, as the real service does only once Analytics was started.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (AppCenter.IsStarted(typeof(Analytics)))
            {
                AppCenter.Record("event", name, properties);
            }
        }
    }
}
