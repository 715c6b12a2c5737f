/*
 * Supplies icon images drawn from the font file exported under the alias "FA-S". Each property
 * builds a new FontImageSource on every access through one of two FontSource overloads. The
 * overload that takes a color fixes both the color and the size, while the other leaves the size
 * at its default and ties the color to two theme resources.
 */
using Xamarin.Forms;

[assembly: ExportFont("fa-solid-900.ttf", Alias = "FA-S")]
namespace GARLEREX.HuntTag.Style.Fonts
{
    public static class DefinedFonts
    {
        public static ImageSource ToggleOn => FontSource("FA-S", "\uf205");
        public static ImageSource Record => FontSource("FA-S", "\uf024");
        public static ImageSource ToggleOff => FontSource("FA-S", "\uf204");
        public static ImageSource Eye => FontSource("FA-S", "\uf06e");
        public static ImageSource EyeSlash => FontSource("FA-S", "\uf070");
        /// <summary>
        /// This is the only icon with a fixed color (dark red) and the 30-unit size, so it does not
        /// change with the app theme.
        /// </summary>
        public static ImageSource NewData => FontSource("FA-S", "\uf02c", Color.DarkRed);
        public static ImageSource CustomerData => FontSource("FA-S", "\uf14a");
        public static ImageSource Diagnostics => FontSource("FA-S", "\uf7d9");

        private static FontImageSource FontSource(string fontFamily, string glyph, Color color, double size = 30)
        {
            FontImageSource fontImageSource = new FontImageSource()
            {
                FontFamily = fontFamily,
                Glyph = glyph,
                Color = color,
                Size = size
            };

            return fontImageSource;
        }

        private static FontImageSource FontSource(string fontFamily, string glyph)
        {
            FontImageSource fontImageSource = new FontImageSource()
            {
                FontFamily = fontFamily,
                Glyph = glyph,
            };

            // Uses PrimaryTextColorOnLight in the light theme and PrimaryTextColorOnDark in the
            // dark theme. Both keys must exist in Application.Current.Resources, or the lookup
            // throws when the icon is built.
            fontImageSource.SetAppThemeColor(FontImageSource.ColorProperty, (Color)Application.Current.Resources["PrimaryTextColorOnLight"], (Color)Application.Current.Resources["PrimaryTextColorOnDark"]);

            return fontImageSource;
        }
    }
}
