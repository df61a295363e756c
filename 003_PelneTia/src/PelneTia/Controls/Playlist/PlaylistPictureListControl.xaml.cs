/*
 * Code-behind for a playlist picture list control. It only loads its XAML layout, and its
 * selection-changed handler has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelneTia.Controls.Playlist
{
    /// <summary>
    /// Interaction logic for PlaylistPictureListControl.xaml
    /// </summary>
    public partial class PlaylistPictureListControl : UserControl
    {
        public PlaylistPictureListControl()
        {
            InitializeComponent();
        }

        private void PictureList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
