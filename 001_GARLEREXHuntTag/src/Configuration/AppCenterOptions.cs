/*
 * Holds the App Center key for each platform as settable strings.
 */
namespace GARLEREX.HuntTag.Configuration
{
    public class AppCenterOptions
    {
        public string iOSAppCenterKey { get; set; }

        public string AndroidAppCenterKey { get; set; }
    }
}
