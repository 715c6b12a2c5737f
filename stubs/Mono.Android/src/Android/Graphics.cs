// Stand-in for Android.Graphics in Mono.Android: Color.Transparent and bitmaps decoded from the app's resource ids.
using Android.Content.Res;

namespace Android.Graphics
{
    public readonly struct Color
    {
        private Color(int argb)
        {
            Argb = argb;
        }

        public static Color Transparent => new Color(0);

        internal int Argb { get; }

        public override string ToString() => "#" + Argb.ToString("X8");
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId)
        {
            ResourceId = resourceId;
        }

        internal int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>The bitmap of a drawable resource; the device keeps no pixels, only which drawable it is.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return new Bitmap(id);
        }
    }
}
