/*
 * Tracks whether the device has any network connection profile, using Xamarin.Essentials. The
 * constructor caches the current profiles and subscribes to change events, and each event replaces
 * that cache. IsConnected reports true when at least one cached profile's name is not "Unknown".
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Services
{
    public class ConnectivityTest
    {
        private List<ConnectionProfile> _connectionProfile;

        public ConnectivityTest()
        {
            _connectionProfile = AssignConnectionProfiles(Connectivity.ConnectionProfiles);
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public bool IsConnected => _connectionProfile.Where(c => c.ToString() != "Unknown").ToList().Count > 0;

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e) => _connectionProfile = AssignConnectionProfiles(e.ConnectionProfiles);

        private List<ConnectionProfile> AssignConnectionProfiles(IEnumerable<ConnectionProfile> updatedProfiles)
        {
            // A null profile set becomes an empty list, so IsConnected reports false instead of
            // throwing.
            if (updatedProfiles == null)
            {
                return new List<ConnectionProfile>();
            }

            return updatedProfiles.ToList();
        }
    }
}
