/*
 * Shows a project's picture frames in a list view and links the selected frame to the project's
 * editor. Assigning Project runs LoadProject, which rebinds the control and gives the embedded
 * toolbar this list view and the project. Copy, paste, delete, add, export, import and rename
 * commands are passed on to the toolbar, and renaming is skipped while the playlist editor is
 * open. Selecting a frame displays it and makes it the editing object. With the playlist editor
 * open, double-clicking a frame appends a copy of it to the current clip.
 */
using PelneTia.Controls.ControlProperty;
using PelneTia.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelneTia
{

    public partial class ImageListControl : UserControl
    {
        /// <summary>
        /// The mouse-up handler and EditObject read this field directly and expect it to be set.
        /// </summary>
        private Project project;
        private ObservableCollectionExt<PictureFrame> frames;

        public Project Project
        {
            get
            {
                return project;
            }
            set
            {
                // Every assignment reruns LoadProject, including null or the same project.
                project = value;
                LoadProject();
            }
        }

        public ImageListControl()
        {
            InitializeComponent();
        }

        private void LoadProject()
        {
            // Assigned even when null, so the bindings clear for an empty project.
            DataContext = Project;

            if (Project != null)
            {
                frames = Project.Editor.Frames;                
            }
            // The toolbar acts on this list view's selection for copy, delete, export and rename.
            imageListToolbarControl.FrameListView = pictureListView;
            imageListToolbarControl.Project = Project;
        }

        #region Event Handlers

        private void PictureList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PictureFrame frame = GetSelectedFrame(sender);
            // The selection can become empty, for example after a delete, and then nothing is
            // shown.
            if (frame == null)
                return;

            ShowFrame(frame);
        }

        private void pictureListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
                ListView listView = sender as ListView;

                if (listView != null && listView.SelectedItems.Count == 1)
                {
                    
                    PictureFrame frame = GetSelectedFrame(sender);
                    
                    if (frame != null)
                    {
                        // The before-change event is raised while the old editing object is still
                        // current, and only then is the editing object switched.
                        project.Editor.RaiseBeforeFrameChange();
                        EditObject(frame);
                    }
                }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Both branches take the primary SelectedItem, so several selected items still yield one
        /// frame. The context menu items are shown or hidden as a side effect, depending on whether
        /// anything is selected.
        /// </summary>
        private PictureFrame GetSelectedFrame(object sender)
        {
            PictureFrame frame = null;
            ListView listView = sender as ListView;
            if (listView != null)
            {
                if (listView.SelectedItems.Count == 1)
                {
                    if (Project != null)
                    {
                        frame = listView.SelectedItem as PictureFrame;
                    }
                }
                else
                {
                    if (Project != null)
                    {
                        frame = listView.SelectedItem as PictureFrame;
                    }
                }

                if (listView.SelectedItem != null)
                {
                    ContextMenuItemsVisibility(true);
                }
                else
                {
                    ContextMenuItemsVisibility(false);
                }
            }

            return frame;
        }

        private void ShowFrame(PictureFrame frame)
        {
            if (Project != null)
            {
                Project.ShowFrame(frame);
                // The frame is displayed first and then made the editing object.
                EditObject(frame);
            }
        }

        private void EditObject(PictureFrame frame)
        {
            
            project.Editor.SetEditingObject(frame);  
        }

        private void ContextMenuItemsVisibility(bool IsVisible)
        {
            Visibility visible = IsVisible ? Visibility.Visible : Visibility.Collapsed;
            copyMenuItem.Visibility = visible;
            renameMenuItem.Visibility = visible;
            deleteMenuItem.Visibility = visible;
            exportMenuItem.Visibility = visible;
            // Paste is toggled together with the others, so it is hidden whenever nothing is
            // selected.
            pasteMenuItem.Visibility = visible;
        }
        #endregion

        #region basic operations with frames

        private void CopyFrame_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.CopySelectedFrame();
        }
        private void PasteFrame_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.PasteSelectedFrame();
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.DeleteFrame();
        }

        private void AddPicture_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.AddNewFrame();
        }

        private void ExportPictures_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.ExportSelectedFrames();
        }

        private void ImportPictures_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            imageListToolbarControl.ImportFrames();
        }

        private void RenamePictures_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!Project.IsPlaylistEditorOpen)
            {
                imageListToolbarControl.RenameFrames();
            }
        }
        #endregion

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!Project.IsPlaylistEditorOpen)
            {
                imageListToolbarControl.RenameFrames();
            }
        }

        private void pictureListView_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // The playlist editor records this list view as the drag source when a drag leaves it.
            Project.PlaylistEditor.Dragsource = (ListView)e.Source;
        }

        private void pictureListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This runs only when the playlist editor is open and its Clip collection is not
            // empty.
            if (Project.IsPlaylistEditorOpen && Project.PlaylistEditor.Clip.Count != 0)
            {

                Clip actualClip = Project.PlaylistEditor.ActualClip;
                ListView listview = sender as ListView;
                if (listview == null || listview.SelectedItem == null)
                    return;
                // The new frame is built from the selected one, and its thumbnail, preview,
                // graphics list and hash code are then taken over from the source.
                PictureFrame frame = new PictureFrame((PictureFrame)listview.SelectedItem, false);
                frame.Canvas.CanvasThumbnailImage = ((PictureFrame)listview.SelectedItem).Canvas.CanvasThumbnailImage;
                frame.SetPreviewFrame(((PictureFrame)listview.SelectedItem).PreviewFrame);
                frame.Canvas.GraphicsList = ((PictureFrame)listview.SelectedItem).Canvas.GraphicsList;
                frame.PictureHashCode = ((PictureFrame)listview.SelectedItem).PictureHashCode;
                ((PictureFrame)listview.SelectedItem).PictureFrameCopies.Add(frame);
                actualClip.addFrame(frame, -1);
                // After the copy is added to the actual clip, the editor's frame list is pointed
                // at the clip's list and the total time is recalculated, so the playlist reflects
                // the new frame.
                Project.PlaylistEditor.ActualListOfFrames = actualClip.ListOfFrames;
                Project.PlaylistEditor.recalcTotalTime();
            }
        }
    }
}
