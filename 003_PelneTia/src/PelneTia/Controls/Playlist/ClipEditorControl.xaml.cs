/*
 * Hosts a clip display, a toolbar and a frame control, and wires them together. Setting Project
 * pushes that project to all three children. It also gives the toolbar the display's picture list
 * view, so the toolbar works on the same list the display shows. Setting PlaylistEditorControl
 * passes that control on to the toolbar as well.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace PelneTia.Controls.Playlist
{
    /// <summary>
    /// Interaction logic for ClipEditorControl.xaml
    /// </summary>
    public partial class ClipEditorControl : UserControl
    {
        private PelneTia.Models.Project project;

        public PelneTia.Models.Project Project
        {
            get { return project; }
            set
            {
                // The field is stored before LoadProject runs because LoadProject reads it back
                // through the Project property.
                project = value;
                LoadProject();
            }
        }

        private PlaylistEditorControl playlistEditorControl;

        public PlaylistEditorControl PlaylistEditorControl
        {
            get { return playlistEditorControl; }
            set { playlistEditorControl = value;
                ClipEditorToolbar.PlaylistEditorControl = value; }
        }




        public ClipEditorControl()
        {
            InitializeComponent();
        }

        private void LoadProject()
        {
            this.ClipEditorDisplay.Project = Project;
            ClipEditorToolbar.Project = Project;
            // The toolbar receives the display's own list view instance, not a copy of its items.
            // This works only after InitializeComponent has created the display's children.
            ClipEditorToolbar.PictureListView = this.ClipEditorDisplay.pictureListView;
            this.ClipEditorFrameControl.Project = Project;
        }
    }
}
