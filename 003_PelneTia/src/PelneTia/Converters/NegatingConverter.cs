/*
 * Negates a Boolean binding value in both directions, so a bound flag can drive a property that
 * needs the opposite state.
 */
using System;
using System.Windows.Data;

namespace PelneTia.Converters
{
    public class NegatingConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The value must be a Boolean. The cast throws for any other type, and also for null.
            return !(Boolean)value;
        }

        public object ConvertBack(object value,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return !(Boolean)value;
        }

        #endregion
    }
}
