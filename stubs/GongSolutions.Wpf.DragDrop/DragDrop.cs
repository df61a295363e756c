// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves), written from the program's callers: the attached properties that make an items control a
// drag source (its selected items are dragged) and a drop target (its DropHandler decides).
// A drag the handler does not take is left unhandled, so the element's own drag events still run.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        /// <summary>
        /// The data format the dragged items travel under.
        /// </summary>
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        // The items control and item the left button went down on, until a drag starts or the
        // button goes up.
        private static ItemsControl pressedSource;
        private static UIElement pressedItem;
        private static Point pressedPosition;
        // A press on an item of a multiple selection keeps the selection, so all of it can be
        // dragged; a release without a drag then selects that item alone, as the click would have.
        private static bool selectOnRelease;

        // The drag in progress, and the insertion line shown over its target.
        private static DragInfo dragInfo;
        private static DropTargetInsertionAdorner adorner;

        #region Attached properties

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        #endregion

        #region Drag source

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on one of the items (not on a scroll bar or the empty area) can start a drag.
            ItemsControl itemsControl = sender as ItemsControl;
            pressedSource = null;
            if (itemsControl == null || e.ClickCount != 1)
            {
                return;
            }

            pressedItem = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource) as UIElement;
            if (pressedItem != null)
            {
                pressedSource = itemsControl;
                pressedPosition = e.GetPosition(itemsControl);

                ListBoxItem listBoxItem = pressedItem as ListBoxItem;
                ListBox listBox = itemsControl as ListBox;
                selectOnRelease = listBoxItem != null && listBox != null && listBoxItem.IsSelected &&
                    listBox.SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None;
                if (selectOnRelease)
                {
                    e.Handled = true;
                    listBoxItem.Focus();
                }
            }
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (pressedSource == sender && selectOnRelease)
            {
                ((ListBox)pressedSource).SelectedItem = pressedSource.ItemContainerGenerator.ItemFromContainer(pressedItem);
            }
            pressedSource = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (pressedSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(pressedSource) - pressedPosition;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            ItemsControl source = pressedSource;
            pressedSource = null;

            object data = DraggedData(source, pressedItem);
            dragInfo = new DragInfo(source, source.ItemsSource ?? source.Items, pressedItem);
            try
            {
                System.Windows.DragDrop.DoDragDrop(source, new DataObject(DataFormat, data), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                dragInfo = null;
                RemoveAdorner();
            }
        }

        /// <summary>
        /// The selected items in list order when the pressed item is one of several selected, else
        /// the pressed item alone.
        /// </summary>
        private static object DraggedData(ItemsControl source, UIElement container)
        {
            object item = source.ItemContainerGenerator.ItemFromContainer(container);
            IList selected = source is ListBox ? ((ListBox)source).SelectedItems
                : source is MultiSelector ? ((MultiSelector)source).SelectedItems
                : null;

            if (selected != null && selected.Count > 1 && selected.Contains(item))
            {
                return selected.Cast<object>().OrderBy(o => source.Items.IndexOf(o)).ToList();
            }
            return item;
        }

        #endregion

        #region Drop target

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = Offer((UIElement)sender, e);
            if (dropInfo == null)
            {
                RemoveAdorner();
                return;
            }

            e.Effects = dropInfo.Effects;
            e.Handled = true;

            if (dropInfo.DropTargetAdorner == DropTargetAdorners.Insert)
            {
                ShowInsertionAdorner((UIElement)sender, dropInfo.InsertIndex);
            }
            else
            {
                RemoveAdorner();
            }
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Leave is also raised when the mouse moves from one item to the next; the marker goes
            // only when the mouse has left the target itself.
            UIElement target = (UIElement)sender;
            if (!new Rect(target.RenderSize).Contains(e.GetPosition(target)))
            {
                RemoveAdorner();
            }
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();

            DropInfo dropInfo = Offer((UIElement)sender, e);
            if (dropInfo == null)
            {
                return;
            }

            GetDropHandler((UIElement)sender).Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// Asks the target's handler about a drag of this library's data; returns the drop info when
        /// the handler takes it (Effects other than None), else null.
        /// </summary>
        private static DropInfo Offer(UIElement target, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler(target);
            if (handler == null || dragInfo == null || !e.Data.GetDataPresent(DataFormat))
            {
                return null;
            }

            DropInfo dropInfo = new DropInfo(target, e, e.Data.GetData(DataFormat), dragInfo);
            handler.DragOver(dropInfo);
            return dropInfo.Effects == DragDropEffects.None ? null : dropInfo;
        }

        private static void ShowInsertionAdorner(UIElement target, int insertIndex)
        {
            if (adorner != null && adorner.AdornedElement != target)
            {
                RemoveAdorner();
            }
            if (adorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
                if (layer == null)
                {
                    return;
                }
                adorner = new DropTargetInsertionAdorner(target);
                layer.Add(adorner);
            }
            adorner.InsertIndex = insertIndex;
        }

        private static void RemoveAdorner()
        {
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
                adorner = null;
            }
        }

        #endregion
    }
}
