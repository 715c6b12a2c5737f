// Stand-in for Android.Content.Res in Mono.Android: the app's resources and a one-colour ColorStateList.
using Android.Graphics;

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Color color)
        {
            DefaultColor = color;
        }

        internal Color DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);

        public override string ToString() => DefaultColor.ToString();
    }
}
