/*
 * Converts a ushort into four uppercase hexadecimal digits for display; converting back is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace RGBMatrix
{
    public class UshortToHexStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Pads with zeros, so 255 becomes "00FF".
            return ((ushort)value).ToString("X4");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
