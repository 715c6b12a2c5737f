using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Helpers
{
    public static class DisplayInfoHelper
    {
        static readonly DisplayInfo mainDisplayInfo;
        /// <summary>
        /// Reads the main display info once, the first time the class is used.
        /// </summary>
        static DisplayInfoHelper()
        {
            mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        }
    }
}
