/*
 * Value converter that returns true when the bound value and the converter parameter, both turned
 * into ints, differ. For example, value 2 with parameter "2" gives false, and value 3 gives true.
 * ConvertBack is not supported.
 */
namespace GARLEREX.HuntTag.Converters
{
    using System;
    using System.Globalization;
    using Xamarin.CommunityToolkit.Extensions.Internals;
    using Xamarin.Forms;

    /// <summary>
    /// ValueConverterExtension lets the converter also be used as a XAML markup extension.
    /// </summary>
    public class IntNotEqualConverter : ValueConverterExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !ConvertInternal(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// System.Convert.ToInt32 turns null into 0 and the string "2" into 2, and text that is not
        /// a number throws FormatException.
        /// </summary>
        internal static bool ConvertInternal(object value, object parameter)
        {
            var intValue = System.Convert.ToInt32(value);
            var intParameter = System.Convert.ToInt32(parameter);

            return intValue.Equals(intParameter);
        }
    }
}
