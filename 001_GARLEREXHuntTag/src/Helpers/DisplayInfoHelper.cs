/*
 * Exposes the main display's size, density, orientation and rotation as static properties.
 */
using Xamarin.Essentials;

namespace GARLEREX.HuntTag.Helpers
{
    public static class DisplayInfoHelper
    {
        static readonly DisplayInfo mainDisplayInfo;
        /// <summary>
        /// The display info is read once, when the class is first used. Every property reads that
        /// stored copy, so later rotation or orientation changes don't show up.
        /// </summary>
        static DisplayInfoHelper()
        {
            mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        }

        public static double Width => mainDisplayInfo.Width;
        public static double Height => mainDisplayInfo.Height;
        public static double Density => mainDisplayInfo.Density;
        public static DisplayOrientation Orientation => mainDisplayInfo.Orientation;
        public static DisplayRotation Rotation => mainDisplayInfo.Rotation;
    }
}
