using System.Windows.Controls;
using PelneTia.Models;

namespace PelneTia.Controls.Playlist
{
    /// <summary>
    /// Toolbar of the clip editor: copy, paste and delete the frames of the clip. The buttons send
    /// the commands to the clip editor's frame list, whose ClipEditorDisplay carries them out, as
    /// its context menu and keys do.
    /// </summary>
    public partial class ClipEditorToolbarControl : UserControl
    {
        private ListView pictureListView;

        public Project Project { get; set; }

        /// <summary>
        /// The clip editor's frame list; the buttons act on it.
        /// </summary>
        public ListView PictureListView
        {
            get { return pictureListView; }
            set
            {
                pictureListView = value;
                copyButton.CommandTarget = value;
                pasteButton.CommandTarget = value;
                deleteButton.CommandTarget = value;
            }
        }

        public PlaylistEditorControl PlaylistEditorControl { get; set; }

        public ClipEditorToolbarControl()
        {
            InitializeComponent();
        }
    }
}
