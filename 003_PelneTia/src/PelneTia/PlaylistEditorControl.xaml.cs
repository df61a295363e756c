/*
 * Passes the assigned project to each child control and links them: the clip list, the clip player
 * and the project's playlist editor get one shared busy indicator, the clip list gets the clip
 * editor, and the player gets the image list's list view.
 */
using System.Windows;
using System.Windows.Controls;
using PelneTia.Controls.Playlist;
using PelneTia.Models;

namespace PelneTia
{
    /// <summary>
    /// Interaction logic for PlaylistEditorControl.xaml
    /// </summary>
    public partial class PlaylistEditorControl : UserControl
    {
        private Project project;

        public Project Project
        {
            get => project;
            // A null project fails in LoadProject when it reads Project.PlaylistEditor.
            set { project = value; LoadProject(); }
        }

        public PlaylistEditorControl()
        {
            InitializeComponent();

            // The cast throws unless the application's main window is a MainWindow.
            PlaylistEditorDockPanel.DataContext = (MainWindow) Application.Current.MainWindow;
        }

        private void LoadProject()
        {
            ImageListControl.Project = Project;
            mainToolBarControl.Project = project;
            BusyIndicator.DataContext = Project;
            ClipListControl.BusyIndicator = BusyIndicator;
            ClipListControl.Project = Project;
            ClipListControl.MyClipEditorControl = ClipEditorControl;
            ClipEditorControl.Project = Project;
            ClipPlayerControl.Project = Project;
            ClipPlayerControl.ImageListView = ImageListControl.pictureListView;

            Project.PlaylistEditor.BusyIndicator = BusyIndicator;
        }

    }
}
