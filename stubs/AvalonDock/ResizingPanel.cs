// Stand-in for the AvalonDock 1.x library (outside code that no package registry here serves),
// written from the program's callers: the panel that lays panes (and nested ResizingPanels) out in a
// row or a column, each child taking an equal share of the length. Shares cannot be dragged.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class ResizingPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ResizingPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int n = InternalChildren.Count;
            if (n == 0)
            {
                return new Size();
            }

            bool horizontal = Orientation == Orientation.Horizontal;
            Size share = horizontal ? new Size(availableSize.Width / n, availableSize.Height) : new Size(availableSize.Width, availableSize.Height / n);
            double along = 0, across = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(share);
                along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int n = InternalChildren.Count;
            bool horizontal = Orientation == Orientation.Horizontal;
            double share = (horizontal ? finalSize.Width : finalSize.Height) / Math.Max(n, 1);
            for (int i = 0; i < n; i++)
            {
                InternalChildren[i].Arrange(horizontal
                    ? new Rect(i * share, 0, share, finalSize.Height)
                    : new Rect(0, i * share, finalSize.Width, share));
            }
            return finalSize;
        }
    }
}
