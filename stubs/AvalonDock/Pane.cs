// Stand-in for the AvalonDock 1.x library (outside code that no package registry here serves),
// written from the program's callers: the panes a DockingManager's ResizingPanels hold. A pane shows
// its selected content, with a tab (headed by the content's Title) per content when it holds more
// than one. Contents cannot be dragged out or floated.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace AvalonDock
{
    public abstract class Pane : TabControl
    {
        protected Pane()
        {
            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));

            FrameworkElementFactory tabs = new FrameworkElementFactory(typeof(TabPanel));
            tabs.SetValue(Panel.IsItemsHostProperty, true);
            tabs.SetValue(DockPanel.DockProperty, Dock.Top);
            dock.AppendChild(tabs);

            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter), "PART_SelectedContentHost");
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectedContentProperty));
            border.AppendChild(content);
            dock.AppendChild(border);

            Template = new ControlTemplate(typeof(Pane)) { VisualTree = dock };
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TabItem tab = (TabItem)element;
            tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Title") { Source = item });
            tab.Visibility = Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // A lone content shows without a tab.
            for (int i = 0; i < Items.Count; i++)
            {
                UIElement tab = ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                if (tab != null)
                {
                    tab.Visibility = Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }

    /// <summary>
    /// The pane for the main document(s).
    /// </summary>
    public class DocumentPane : Pane
    {
    }

    /// <summary>
    /// A pane for tool contents.
    /// </summary>
    public class DockablePane : Pane
    {
    }
}
