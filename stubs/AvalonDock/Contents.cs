// Stand-in for the AvalonDock 1.x library (outside code that no package registry here serves),
// written from the program's callers: the contents a pane shows, each with the Title its tab shows.
// DockingManager.SaveLayout/RestoreLayout know a content by its Name.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// A content with the Title its tab shows.
    /// </summary>
    public abstract class TitledContent : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TitledContent));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }

    /// <summary>
    /// A document shown in a DocumentPane.
    /// </summary>
    public class DocumentContent : TitledContent
    {
    }

    /// <summary>
    /// A tool content shown in a DockablePane.
    /// </summary>
    public class DockableContent : TitledContent
    {
    }
}
