// Stand-in for the GongSolutions.Wpf.DragDrop library (outside code that no package registry here
// serves): what is known about the drag in progress. Written from the program's callers.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        /// <summary>
        /// The items control the drag started from.
        /// </summary>
        UIElement VisualSource { get; }

        /// <summary>
        /// The source's ItemsSource (its Items when it has none).
        /// </summary>
        IEnumerable SourceCollection { get; }

        /// <summary>
        /// The item container the drag started on.
        /// </summary>
        UIElement VisualSourceItem { get; }
    }

    internal class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, IEnumerable sourceCollection, UIElement visualSourceItem)
        {
            VisualSource = visualSource;
            SourceCollection = sourceCollection;
            VisualSourceItem = visualSourceItem;
        }

        public UIElement VisualSource { get; private set; }
        public IEnumerable SourceCollection { get; private set; }
        public UIElement VisualSourceItem { get; private set; }
    }
}
