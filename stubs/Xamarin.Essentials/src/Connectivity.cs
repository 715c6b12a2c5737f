// Stand-in for Xamarin.Essentials Connectivity: on WiFi until the device or a test sets other profiles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum ConnectionProfile
    {
        Unknown,
        WiFi
    }

    public static class Connectivity
    {
        private static ConnectionProfile[] _profiles = { ConnectionProfile.WiFi };

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => _profiles;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Switches the connection (no profiles = offline) and raises ConnectivityChanged.</summary>
        public static void SetConnectionProfiles(params ConnectionProfile[] profiles)
        {
            _profiles = profiles.ToArray();
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(_profiles));
        }
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(IEnumerable<ConnectionProfile> connectionProfiles)
        {
            ConnectionProfiles = connectionProfiles;
        }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }
}
