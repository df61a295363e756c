/*
 * Converts a bound value to true when it is non-null and false when it is null; converting back
 * always gives true.
 */
using System;

using System.Windows.Data;
using System.Globalization;

namespace PelneTia.Converters
{
    public class NullPointerToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value != null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }
    }
}
