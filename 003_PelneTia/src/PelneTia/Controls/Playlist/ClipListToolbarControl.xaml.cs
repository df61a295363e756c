/*
 * A toolbar control that edits a project's playlist of clips: it adds, reorders and deletes clips,
 * attaches a music file, and exports or imports clips as .nmdc files. The hosting view supplies
 * the Project, the BusyIndicator and both list views through the public properties. The handlers
 * read the user's selection from PlayListView and change Project.PlaylistEditor and its Clip
 * collection. After a move or delete they set ActualClip and ActualListOfFrames to match the new
 * selection. The file dialogs are built once in the constructor and reused by the handlers, and
 * export and import raise BusyIndicator while they work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System.IO;
using GongSolutions.Wpf.DragDrop;
using DrawToolsLib;
using AvalonDock;

using TELREVIO;
using TELREVIO.Core;
using PelneTia.Controls;
using PelneTia.Controls.ControlProperty;
using PelneTia.Dialogs;
using PelneTia.Models;

using MessageBox = System.Windows.MessageBox;

namespace PelneTia.Controls.Playlist
{
    /// <summary>
    /// Interaction logic for ClipListToolbarControl.xaml
    /// </summary>
    public partial class ClipListToolbarControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Created once by InitializeDialog and reused, so the dialogs can keep their state between
        /// uses.
        /// </summary>
        SaveFileDialog saveFileDialog;
        OpenFileDialog openFileDialog;

        OpenFileDialog musicFileDialog;

        Project project;

        BusyIndicator busyIndicator;

        ListView playListView;

        ListView clipListView;

        #endregion

        #region Methods

        /// <summary>
        /// Setting the project also makes it the DataContext, so the bindings in the control's XAML
        /// resolve against it.
        /// </summary>
        public Project Project
        {
            set
            {
                project = value;
                LoadProject();
            }
 
            get
            {
                return project;
            }
        }

        /// <summary>
        /// BusyIndicator and the two list views are set by the host. The handlers use them without
        /// null checks, so all of them must be assigned before any toolbar button is clicked.
        /// </summary>
        public BusyIndicator BusyIndicator
        {
            get 
            {
                return busyIndicator;
            }
            set
            {
                busyIndicator = value;
            }
        }

        public ListView PlayListView
        {
            get
            {
                return playListView;
            }
            set
            {
                playListView = value;
            }
        }

        public ListView ClipListView
        {
            get
            {
                return clipListView;
            }
            set
            {
                clipListView = value;
            }
        }

        public ClipListToolbarControl()
        {
            InitializeComponent();
            // Must run in the constructor because the music, export and import handlers call
            // ShowDialog on these fields without creating them.
            InitializeDialog();
        }

        private void LoadProject()
        {
            DataContext = Project;

        }

        private void AddButton_Click(object sender, RoutedEventArgs e) 
        {
            Clip clip = new Clip();
            // The new clip goes right after the selected clip. With no selection, SelectedIndex is
            // -1, so it is inserted at position 0.
            Project.PlaylistEditor.addClip(clip, PlayListView.SelectedIndex+1);

            ClipListView.AllowDrop = true;
        }
 
        private void MoveUp_Click(object sender, RoutedEventArgs e) 
        {
            // Starts from the view's SelectedIndex, which is -1 when nothing is selected.
            int index = PlayListView.SelectedIndex;

            Collection<Clip> selected = new Collection<Clip>();

            foreach (Clip c in PlayListView.SelectedItems) 
            {
                selected.Add(c);
            }

            if (index >= 1) 
            {
                // Reinserting from the last selected clip up keeps the block's order.
                selected = new Collection<Clip>(selected.Reverse().ToList());

                foreach (Clip clip in selected)
                {
                    int newIndex = index - selected.Count;

                    // Keeps Insert from getting a negative position.
                    if (newIndex >= 0)
                    {
                        Project.PlaylistEditor.Clip.Remove(clip);
                        Project.PlaylistEditor.Clip.Insert(newIndex, clip);
                    }
                }
                // The selection set below then falls on the block's new first place.
                index -= selected.Count - 1;
            }

            // The cases below handle no selection (-1) and a clip already at the top (0): both end
            // with SelectedIndex -1, which then becomes 0. For a single clip at index 3, it is
            // reinserted at 2, index stays 3, and selection lands on 2.
            if ( index == -1)
            {
                index = 0;
            }

            PlayListView.SelectedIndex = index - 1;

            //selecting the first item
            if (PlayListView.SelectedIndex == -1)
            {
                PlayListView.SelectedIndex = 0;
            }

            // The editor's current clip and its frame list are set from whatever the view now
            // selects, so the frames that are shown follow the clip that moved.
            Project.PlaylistEditor.ActualClip = (Clip)PlayListView.SelectedItem;

            if (Project.PlaylistEditor.ActualClip != null)
            {
                Project.PlaylistEditor.ActualListOfFrames = Project.PlaylistEditor.ActualClip.ListOfFrames;
            }
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e) 
        {
            int index = PlayListView.SelectedIndex;

            Collection<Clip> selected = new Collection<Clip>();

            foreach (Clip c in PlayListView.SelectedItems)
            {
                selected.Add(c);
            }

            // Moves only when the block fits below the start index. For one clip at index 2 in a
            // list of 5, 2 < 4 holds, so the clip is reinserted at 3 and selected there.
            if (index < Project.PlaylistEditor.Clip.Count - selected.Count)
            {
                selected.Reverse();

                foreach (Clip clip in selected)
                {
                    Project.PlaylistEditor.Clip.Remove(clip);
                    Project.PlaylistEditor.Clip.Insert(index + selected.Count, clip);
                }
                PlayListView.SelectedIndex = index+selected.Count;
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens on an empty playlist. Otherwise the user must answer Yes before
            // anything is removed.
            if (Project.PlaylistEditor.Clip.Count != 0)
            {
                if (MessageBox.Show(Strings.msgConfirmDelete, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The selection is copied first so the removal loop does not enumerate the
                    // view's live SelectedItems while removals may change it.
                    Collection<Clip> selected = new Collection<Clip>();

                    foreach (Clip c in PlayListView.SelectedItems)
                    {
                        selected.Add(c);
                    }

                    foreach (Clip clip in selected)
                    {
                        Project.PlaylistEditor.removeClip(clip);
                    }

                    PlayListView.Focus();

                    //selecting first clip
                    PlayListView.SelectedIndex = 0;

                    // After deleting every clip, SelectedItem is null. The frame list is then
                    // replaced with a new empty collection instead of keeping the deleted clip's
                    // frames.
                    Project.PlaylistEditor.ActualClip = (Clip)PlayListView.SelectedItem;

                    if (Project.PlaylistEditor.ActualClip != null)
                    {
                        Project.PlaylistEditor.ActualListOfFrames = Project.PlaylistEditor.ActualClip.ListOfFrames;
                    }
                    else
                    {
                        Project.PlaylistEditor.ActualListOfFrames = new ObservableCollectionExt<PictureFrame>();
                    }
                }
            }
        }

        private void AddMusicButton_Click(object sender, RoutedEventArgs e)
        {
            // Music is only offered once the playlist has at least one clip.
            if (Project.PlaylistEditor.Clip.Count != 0)
            {
                bool? result = musicFileDialog.ShowDialog();

                if (result == true)
                {
                    string filename = musicFileDialog.FileName;

                    try
                    {
                        //load it in the project
                        Project.PlaylistEditor.MusicFile = filename;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format(Strings.msgErrorLoadingMusic, ex.Message), Strings.errLoadingMusic);
                    }
                }
            }
        }

        #endregion

        private void WritePlaylistButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ReadPlaylistButton_Click(object sender, RoutedEventArgs e)
        {

        }



        private void InitializeDialog()
        {
            // Configure open file dialog box for importing clips
            openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".nmdc";
            // A filter is a "label|pattern" pair. The import and export dialogs both accept only
            // .nmdc files.
            openFileDialog.Filter = "TelvaLia Designer Clip|*.nmdc";

            // Configure save file dialog box for exporting clips
            saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = ""; // Default file name
            saveFileDialog.DefaultExt = ".nmdc"; // Default file extension
            saveFileDialog.Filter = "TelvaLia Designer Clip|*.nmdc";

            // Configure open file dialog box for music files
            musicFileDialog = new OpenFileDialog();
            musicFileDialog.DefaultExt = ""; // Default file extension
            // Two filter entries: one music entry with semicolon-separated patterns, and a
            // catch-all "All Files" entry.
            musicFileDialog.Filter = "Music Files|*.asf;*.wma;*.asx;*.wax;*.wmx;*.wpl;*.dvr-ms;*.wmd;*.avi;*.mpg;*.mpeg;*.m1v;*.mp2;*.mp3;*.mpa;*.mpe;*.m3u;*.mid;*.midi;*.rmi;*.aif;*.aifc;*.aiff;*.au;*.snd;*.wav;*.cda;*.ivf;*.m4a;*.mp4;*.3g2;*.3gp2;*.3gp;*.3gpp;*.aac|All Files (*.*)|*.*";
        }

        private void ExportClipButton_Click(object sender, RoutedEventArgs e)
        {
            // Export needs at least one selected clip. Without one, the user sees a warning and no
            // dialog opens.
            if (PlayListView.SelectedItem == null)
            {
                MessageBox.Show(Strings.errWriteFramesEmpty, Strings.exportClip, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {

                if (Project != null)
                {
                    bool? result = saveFileDialog.ShowDialog();

                    if (result == true)
                    {
                        //show a progress box, it can make depress the user...
                        BusyIndicator.IsBusy = true;

                        string filename = saveFileDialog.FileName;


                        // The selected clips are copied into a plain list that is passed to
                        // ExportClips, with Project.DoEvents called after each one.
                        List<Clip> newSelection =new List<Clip>();
                        foreach(Clip c in PlayListView.SelectedItems)
                        {
                            newSelection.Add(c);

                            Project.DoEvents();
                        }


                        // IsBusy is set back to false only after ExportClips returns.
                        Project.PlaylistEditor.ExportClips(newSelection, filename);

                        BusyIndicator.IsBusy = false;
                    }
                }
            }
        }

        private void ImportClipButton_Click(object sender, RoutedEventArgs e)
        {
            if (Project != null)
            {
                bool? result = openFileDialog.ShowDialog();

                if (result == true)
                {
                    //Open the file
                    string filename = openFileDialog.FileName;

                    try
                    {
                        //show a progress box, it can make depress the user...
                        BusyIndicator.IsBusy = true;

                        // The file name without its extension becomes the suggested clip name. For
                        // example, "C:\clips\intro.nmdc" gives "intro", which the user can edit in
                        // the rename dialog.
                        string clipName = Path.GetFileNameWithoutExtension(filename);
                        RenameDialog renameDialog = new RenameDialog(Strings.importPictures, Strings.msgConfirmName, clipName, MessageBoxButton.OK);
                        bool? nameConfirmed = renameDialog.ShowDialog();

                        // The import runs only when the name is confirmed. Cancelling the dialog
                        // still clears the busy indicator on the next step.
                        if (nameConfirmed == true && Project != null)
                        {
                            clipName = renameDialog.TextBoxText;
                            Project.PlaylistEditor.ImportClips(filename, Project.Editor, clipName);
                        }

                        BusyIndicator.IsBusy = false;
                    }
                    catch (Exception ex)
                    {
                        // The busy indicator is also cleared here, because an exception skips the
                        // reset in the try block.
                        BusyIndicator.IsBusy = false;
                        MessageBox.Show(string.Format(Strings.msgErrorLoadingClip, ex.Message), Strings.errLoadingClip);
                    }
                }
            }
        }
    }
}
