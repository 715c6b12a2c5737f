/*
 * Returns the Color stored under a resource key, or Transparent when the key is absent.
 */
using System.Linq;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.Helpers
{
    public static class StyleHelper
    {
        public static Color ApplyColorFromResources(string styleNameKey)
        {
            if (Application.Current.Resources.Any(w => w.Key == styleNameKey))
            {
                return (Color)Application.Current.Resources[styleNameKey];
            }
            return Color.Transparent;
        }
    }
}
