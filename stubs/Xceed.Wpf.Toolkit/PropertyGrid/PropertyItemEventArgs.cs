// Stand-in for the Extended WPF Toolkit's PropertyGrid (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers: the arguments of
// PropertyGrid.PreparePropertyItem.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public delegate void PropertyItemEventHandler(object sender, PropertyItemEventArgs e);

    public class PropertyItemEventArgs : EventArgs
    {
        public PropertyItemEventArgs(PropertyItem propertyItem, object item)
        {
            PropertyItem = propertyItem;
            Item = item;
        }

        /// <summary>
        /// The row being prepared.
        /// </summary>
        public PropertyItem PropertyItem { get; private set; }

        /// <summary>
        /// The row's item; for a grid built from SelectedObject that is the PropertyItem itself.
        /// </summary>
        public object Item { get; private set; }
    }
}
