// Stand-in for the Extended WPF Toolkit's PropertyGrid (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers. It lists the browsable
// properties of SelectedObject as TypeDescriptor reports them (so an ICustomTypeDescriptor,
// DisplayName, Category and Editor attributes count), grouped under their categories, one
// PropertyItem row each, and raises PreparePropertyItem for every row it makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
                new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Rebuild()));

        private readonly List<PropertyItem> items = new List<PropertyItem>();
        private Panel rows;

        public PropertyGrid()
        {
            Background = SystemColors.WindowBrush;

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            FrameworkElementFactory scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel), "PART_Rows");
            panel.SetValue(Grid.IsSharedSizeScopeProperty, true);
            scroll.AppendChild(panel);
            border.AppendChild(scroll);
            Template = new ControlTemplate(typeof(PropertyGrid)) { VisualTree = border };
        }

        /// <summary>
        /// The object whose properties are listed; setting it builds the rows anew.
        /// </summary>
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Raised for each row once it is built, before it is shown.
        /// </summary>
        public event PropertyItemEventHandler PreparePropertyItem;

        /// <summary>
        /// Reads every row's value from the object again.
        /// </summary>
        public void Update()
        {
            foreach (PropertyItem item in items)
            {
                item.ReadValue();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            rows = (Panel)GetTemplateChild("PART_Rows");
            Rebuild();
        }

        private void Rebuild()
        {
            items.Clear();
            if (rows == null)
            {
                // Built when the template is applied.
                return;
            }
            rows.Children.Clear();

            object instance = SelectedObject;
            if (instance == null)
            {
                return;
            }

            IEnumerable<PropertyDescriptor> descriptors = TypeDescriptor.GetProperties(instance).Cast<PropertyDescriptor>()
                .Where(p => p.IsBrowsable)
                .OrderBy(p => p.Category, StringComparer.CurrentCulture)
                .ThenBy(p => p.DisplayName, StringComparer.CurrentCulture);

            string category = null;
            foreach (PropertyDescriptor descriptor in descriptors)
            {
                if (descriptor.Category != category)
                {
                    category = descriptor.Category;
                    rows.Children.Add(new TextBlock
                    {
                        Text = category,
                        FontWeight = FontWeights.Bold,
                        Background = SystemColors.ControlBrush,
                        Padding = new Thickness(4, 2, 4, 2)
                    });
                }

                PropertyItem item = new PropertyItem(this, instance, descriptor);
                item.SetEditor(CreateEditor(item));
                items.Add(item);
                if (PreparePropertyItem != null)
                {
                    PreparePropertyItem(this, new PropertyItemEventArgs(item, item));
                }
                rows.Children.Add(item);
            }
        }

        /// <summary>
        /// The editor of the property's [Editor] attribute when that names an ITypeEditor, else a
        /// check box (bool) or a text box (the rest), each bound to the row's Value.
        /// </summary>
        private static FrameworkElement CreateEditor(PropertyItem item)
        {
            foreach (Attribute attribute in item.PropertyDescriptor.Attributes)
            {
                EditorAttribute editor = attribute as EditorAttribute;
                Type editorType = editor == null ? null : Type.GetType(editor.EditorTypeName);
                if (editorType != null && typeof(ITypeEditor).IsAssignableFrom(editorType))
                {
                    return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(item);
                }
            }

            Type type = Nullable.GetUnderlyingType(item.PropertyDescriptor.PropertyType) ?? item.PropertyDescriptor.PropertyType;
            if (type == typeof(bool))
            {
                return Bind(new CheckBox { IsEnabled = !item.IsReadOnly, VerticalAlignment = VerticalAlignment.Center }, CheckBox.IsCheckedProperty, item);
            }
            return Bind(new TextBox { IsReadOnly = item.IsReadOnly }, TextBox.TextProperty, item);
        }

        private static FrameworkElement Bind(FrameworkElement editor, DependencyProperty property, PropertyItem item)
        {
            editor.SetBinding(property, new Binding("Value")
            {
                Source = item,
                Mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                // Text shows in the culture PropertyItem parses it with.
                ConverterCulture = CultureInfo.CurrentCulture,
                ValidatesOnExceptions = true
            });
            return editor;
        }
    }
}
