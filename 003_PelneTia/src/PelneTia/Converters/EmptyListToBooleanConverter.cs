/*
 * Returns true when the bound value is a frame list or a clip list with at least one item, and
 * false when the list is empty. Any other value, null included, also gives false. ConvertBack
 * ignores its input and returns true.
 */
using System;
using System.Globalization;
using PelneTia.Controls.ControlProperty;
using PelneTia.Models;

namespace PelneTia.Converters {
    public class EmptyListToBooleanConverter : System.Windows.Data.IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only these two exact collection types are matched; a collection of any other element
            // type falls through to the final false.
            if(value is ObservableCollectionExt<PictureFrame>) {
                ObservableCollectionExt<PictureFrame> PictureFrameList = value as ObservableCollectionExt<PictureFrame>;
                return PictureFrameList.Count == 0 ? false : true;
            }
            else if(value is ObservableCollectionExt<Clip>) {
                ObservableCollectionExt<Clip> clipList = value as ObservableCollectionExt<Clip>;
                return clipList.Count == 0 ? false : true;
            }
            else {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return true;
        }
    }
}
