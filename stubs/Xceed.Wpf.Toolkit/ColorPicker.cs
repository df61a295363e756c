// Stand-in for the Extended WPF Toolkit's ColorPicker (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers: a swatch of SelectedColor that
// opens (on a click, or when IsOpen is set) a popup listing AvailableColors (the palette the
// program sets); choosing one sets SelectedColor and closes the popup.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
    {
        /// <summary>
        /// Changing SelectedColor raises no SelectedColorChanged event in this stub, unlike the
        /// toolkit's ColorPicker.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ColorPicker),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// There is no default palette here, so the popup stays empty until the program sets
        /// AvailableColors; the toolkit fills AvailableColors with its own list of colours.
        /// </summary>
        public static readonly DependencyProperty AvailableColorsProperty =
            DependencyProperty.Register("AvailableColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker));

        public ColorPicker()
        {
            ColorToBrush toBrush = new ColorToBrush();
            RelativeSource parent = new RelativeSource(RelativeSourceMode.TemplatedParent);
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(Grid));

            FrameworkElementFactory swatch = new FrameworkElementFactory(typeof(Border), "PART_Swatch");
            swatch.SetValue(MinWidthProperty, 16.0);
            swatch.SetValue(MinHeightProperty, 16.0);
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetBinding(Border.BackgroundProperty, new Binding("SelectedColor") { RelativeSource = parent, Converter = toBrush });
            root.AppendChild(swatch);

            // The popup lists only AvailableColors; the toolkit's popup also has standard and
            // recent colour sections and an advanced mode, none of which exists here.
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { RelativeSource = parent, Mode = BindingMode.TwoWay });
            FrameworkElementFactory frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            frame.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            frame.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            frame.SetValue(Border.PaddingProperty, new Thickness(2));
            FrameworkElementFactory list = new FrameworkElementFactory(typeof(ItemsControl), "PART_Colors");
            list.SetValue(MaxWidthProperty, 200.0);
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AvailableColors") { RelativeSource = parent });
            list.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
            FrameworkElementFactory entry = new FrameworkElementFactory(typeof(Button));
            entry.SetValue(MarginProperty, new Thickness(1));
            entry.SetValue(PaddingProperty, new Thickness(0));
            entry.SetBinding(ToolTipProperty, new Binding("Name"));
            FrameworkElementFactory entrySwatch = new FrameworkElementFactory(typeof(Border));
            entrySwatch.SetValue(WidthProperty, 14.0);
            entrySwatch.SetValue(HeightProperty, 14.0);
            entrySwatch.SetBinding(Border.BackgroundProperty, new Binding("Color") { Converter = toBrush });
            entry.AppendChild(entrySwatch);
            list.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate(typeof(ColorItem)) { VisualTree = entry });
            frame.AppendChild(list);
            popup.AppendChild(frame);
            root.AppendChild(popup);

            Template = new ControlTemplate(typeof(ColorPicker)) { VisualTree = root };
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty); }
            set { SetValue(AvailableColorsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((UIElement)GetTemplateChild("PART_Swatch")).MouseLeftButtonDown += (s, e) => SetCurrentValue(IsOpenProperty, true);
            ((UIElement)GetTemplateChild("PART_Colors")).AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Color_Click));
        }

        private void Color_Click(object sender, RoutedEventArgs e)
        {
            ColorItem item = ((FrameworkElement)e.OriginalSource).DataContext as ColorItem;
            if (item != null)
            {
                SetCurrentValue(SelectedColorProperty, item.Color);
                SetCurrentValue(IsOpenProperty, false);
            }
            // The click stays here, so a button the picker sits in does not take it as its own.
            e.Handled = true;
        }

        /// <summary>
        /// A Color? as a solid brush; no colour gives a transparent one (which still takes clicks).
        /// </summary>
        private class ColorToBrush : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Color ? new SolidColorBrush((Color)value) : Brushes.Transparent;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Binding.DoNothing;
            }
        }
    }
}
