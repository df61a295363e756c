/*
 * Turns a boolean into inverted visibility: false gives Visible, while true, null or any non-bool
 * gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
 
namespace PelneTia.Converters
{
    class NegatingBooleanToVisibleCollapsedConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType,
                      object parameter, System.Globalization.CultureInfo culture)
        {
            bool b = false;
            if (value is bool)
                b = !((bool)value);
            return (b) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
                       object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack returns true for Hidden or Collapsed. It returns false for Visible or a
            // non-Visibility value.
            return (value is Visibility &&
                    (Visibility)value != Visibility.Visible);
        }

        #endregion

    }
}
