// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves): the markers a drop handler can ask for, and the insertion line they draw.
// Written from the program's callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line across the target where the dragged items would be inserted.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    /// <summary>
    /// Draws a line above the item at the insert index of a vertical items control, or below its
    /// last item.
    /// </summary>
    internal class DropTargetInsertionAdorner : Adorner
    {
        private static readonly Pen pen = new Pen(Brushes.Gray, 2);
        private int insertIndex;

        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        public int InsertIndex
        {
            get { return insertIndex; }
            set
            {
                if (insertIndex != value)
                {
                    insertIndex = value;
                    InvalidateVisual();
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ItemsControl itemsControl = AdornedElement as ItemsControl;
            if (itemsControl == null || itemsControl.Items.Count == 0)
            {
                return;
            }

            bool after = insertIndex >= itemsControl.Items.Count;
            UIElement container = itemsControl.ItemContainerGenerator.ContainerFromIndex(after ? itemsControl.Items.Count - 1 : insertIndex) as UIElement;
            if (container == null)
            {
                // The container is scrolled out of view (virtualized), so there is nothing to mark.
                return;
            }

            Rect r = new Rect(container.TranslatePoint(new Point(), AdornedElement), container.RenderSize);
            double y = after ? r.Bottom : r.Top;
            drawingContext.DrawLine(pen, new Point(r.Left, y), new Point(r.Right, y));
        }
    }
}
