// Stand-in for the Extended WPF Toolkit's PropertyGrid (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers: one row of the grid (the
// property's display name and its editor). Value holds the property's value; a change of Value made
// by the editor is written to the object through the PropertyDescriptor.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private readonly PropertyGrid grid;
        private bool reading;

        internal PropertyItem(PropertyGrid grid, object instance, PropertyDescriptor descriptor)
        {
            this.grid = grid;
            Instance = instance;
            PropertyDescriptor = descriptor;
            Focusable = false;
            // A row given Height 0 disappears entirely.
            ClipToBounds = true;
            ReadValue();
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string DisplayName
        {
            get { return PropertyDescriptor.DisplayName; }
        }

        public bool IsReadOnly
        {
            get { return PropertyDescriptor.IsReadOnly; }
        }

        public PropertyDescriptor PropertyDescriptor { get; private set; }

        /// <summary>
        /// The object whose property the row edits.
        /// </summary>
        public object Instance { get; private set; }

        /// <summary>
        /// Lays the row out: the name in the grid's shared name column, the editor beside it.
        /// </summary>
        internal void SetEditor(FrameworkElement editor)
        {
            Grid row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "PropertyName" });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            TextBlock name = new TextBlock { Text = DisplayName, Margin = new Thickness(4, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
            row.Children.Add(name);
            editor.Margin = new Thickness(0, 1, 2, 1);
            Grid.SetColumn(editor, 1);
            row.Children.Add(editor);
            Content = row;
        }

        /// <summary>
        /// Takes the property's current value into Value without writing it back.
        /// </summary>
        internal void ReadValue()
        {
            reading = true;
            try
            {
                Value = PropertyDescriptor.GetValue(Instance);
            }
            finally
            {
                reading = false;
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyItem item = (PropertyItem)d;
            if (!item.reading && !item.IsReadOnly)
            {
                item.Write(e.NewValue);
            }
        }

        /// <summary>
        /// Writes an edited value to the object, text going through the property's type converter.
        /// A value that does not convert (or that the property refuses) throws, which the editor's
        /// binding shows as a validation error. Setting one property can change others, so the
        /// whole grid is read again afterwards.
        /// </summary>
        private void Write(object value)
        {
            Type type = PropertyDescriptor.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                value = value is string
                    ? PropertyDescriptor.Converter.ConvertFromString(null, CultureInfo.CurrentCulture, (string)value)
                    : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture);
            }
            PropertyDescriptor.SetValue(Instance, value);
            grid.Update();
        }
    }
}
