using System.Windows;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace DrawToolsLib.ColorManager
{
    /// <summary>
    /// A colour picker offering the palette of ColorPickerAvaiableColors, the colours the device
    /// can show. The program sets that palette up at start, before any picker is made.
    /// </summary>
    public class CustomColorPicker : ColorPicker
    {
        public CustomColorPicker()
        {
            if (ColorPickerAvaiableColors.CustomColors != null)
            {
                AvailableColors = ColorPickerAvaiableColors.CustomColors;
            }
        }
    }

    /// <summary>
    /// Property grid editor of a colour property: a CustomColorPicker bound to the row's value.
    /// </summary>
    public class CustomColorPickerTypeEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            CustomColorPicker colorPicker = new CustomColorPicker();

            Binding binding = new Binding("Value");
            binding.Source = propertyItem;
            // Read-only properties bind one way, so a pick never writes back.
            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            BindingOperations.SetBinding(colorPicker, ColorPicker.SelectedColorProperty, binding);

            return colorPicker;
        }
    }
}
