// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves): what is known about a drag over a drop target (each one a vertical list). Written from
// the program's callers.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged item, or a list of them when several selected items are dragged.
        /// </summary>
        object Data { get; }

        /// <summary>
        /// The drag this drop belongs to.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// Where in the target collection the data would go: before the item under the mouse, or
        /// after it when the mouse is on its second half; the item count below the last item.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// The target's ItemsSource (its Items when it has none).
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// The element that is the drop target.
        /// </summary>
        UIElement VisualTarget { get; }

        /// <summary>
        /// The target's item container under the mouse, or null.
        /// </summary>
        UIElement VisualTargetItem { get; }

        /// <summary>
        /// Set by the handler in DragOver; None (the start value) refuses the drop.
        /// </summary>
        DragDropEffects Effects { get; set; }

        /// <summary>
        /// Set by the handler to show a marker over the target, e.g. DropTargetAdorners.Insert.
        /// </summary>
        Type DropTargetAdorner { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, object data, IDragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            Data = data;
            DragInfo = dragInfo;

            ItemsControl itemsControl = visualTarget as ItemsControl;
            if (itemsControl != null)
            {
                TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                InsertIndex = itemsControl.Items.Count;

                UIElement container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource) as UIElement;
                if (container != null)
                {
                    VisualTargetItem = container;
                    InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    Point p = e.GetPosition(container);
                    if (p.Y > container.RenderSize.Height / 2)
                    {
                        InsertIndex++;
                    }
                }
            }
        }

        public object Data { get; private set; }
        public IDragInfo DragInfo { get; private set; }
        public int InsertIndex { get; private set; }
        public IEnumerable TargetCollection { get; private set; }
        public UIElement VisualTarget { get; private set; }
        public UIElement VisualTargetItem { get; private set; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
    }
}
