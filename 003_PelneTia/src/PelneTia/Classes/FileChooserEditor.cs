/*
 * Serves as a property grid editor that shows a property's value as a file path in a text box,
 * with a "..." button that lets the user pick an image file instead. ResolveEditor builds the
 * panel, keeps the button and text box in fields, and binds the text to the PropertyItem's Value.
 * Both click handlers then use those fields, so ResolveEditor must run before them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Microsoft.Win32;

namespace PelneTia.Classes
{
    public class FileChooserEditor : ITypeEditor
    {

        TextBox tb;
        Button bt;
        #region ITypeEditor Members

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            DockPanel dp = new DockPanel();
            dp.LastChildFill = true;

            bt = new Button();
            bt.Content = "...";
            bt.Click += new RoutedEventHandler(bt_Click);
            bt.MouseEnter += new System.Windows.Input.MouseEventHandler(bt_MouseEnter);
            DockPanel.SetDock(bt, Dock.Right);
            dp.Children.Add(bt);

            tb = new TextBox();
            // Double-clicking the text box opens the same dialog as the button.
            tb.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(bt_Click);
            dp.Children.Add(tb);

            Binding b = new Binding("Value");
            b.Source = propertyItem;
            b.ValidatesOnExceptions = true;
            b.ValidatesOnDataErrors = true;
            // A read-only property gets a one-way binding, so typed text never reaches it.
            b.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;

            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
            return dp;
        }
        #endregion

        /// <summary>
        /// Moving focus onto the button makes the text box lose focus, which commits any typed text
        /// through its LostFocus-triggered binding.
        /// </summary>
        private void bt_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            bt.Focus();
        }

        private void bt_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.DefaultExt = "*.jpg";
            ofd.Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg";
            // ShowDialog returns a nullable bool; cancel or close yields false or null and leaves
            // the value unchanged.
            if (ofd.ShowDialog() == true)
            {
                // SetCurrentValue keeps the binding; a local value would replace a one-way binding
                // (read-only property), leaving none to update below.
                tb.SetCurrentValue(TextBox.TextProperty, ofd.FileName);
                // TextBox.Text commits on LostFocus by default, so the new path is pushed to Value
                // explicitly here.
                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }

        }

    }
}
