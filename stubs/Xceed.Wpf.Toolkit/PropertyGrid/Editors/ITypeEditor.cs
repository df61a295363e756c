// Stand-in for the Extended WPF Toolkit's PropertyGrid (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers: a class named by a property's
// [Editor(typeof(X), ...)] attribute that implements this builds that property's editor.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        /// <summary>
        /// Returns the editor for the row; it edits the property by binding to propertyItem.Value.
        /// </summary>
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
