/*
 * Adds, deletes, copies, pastes, imports, exports and renames picture frames of the current
 * Project. It uses the ListView assigned to FrameListView for the selection and as the insertion
 * point. New and pasted frames go in just after the selected item and then become selected. Copy
 * keeps the original frames together with deep copies of them; the first paste inserts those
 * copies, and later pastes make fresh copies of the originals. Import and export use reused file
 * dialogs and mark the project busy while they run.
 */
using Microsoft.Win32;
using PelneTia.Controls.ControlProperty;
using PelneTia.Dialogs;
using PelneTia.Models;
using TELREVIO.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelneTia
{
    public partial class ImageListToolbarControl : System.Windows.Controls.UserControl
    {
        private Project project ;
        private ObservableCollectionExt<PictureFrame> frameCopies;
        private ObservableCollectionExt<PictureFrame> selectedFramesToCopy;
        private ListView frameListView;
        /// <summary>
        /// True from a copy until the first paste. It tells PasteSelectedFrame whether FrameCopies
        /// still holds unused copies or must be rebuilt from SelectedFramesToCopy.
        /// </summary>
        private bool isFirstCopy;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        public Project Project 
        { 
            get { return project; }
            set { project = value; }
        }
        /// <summary>
        /// Created on first read, so callers never get null. The setter replaces the whole list, as
        /// PasteSelectedFrame does.
        /// </summary>
        public ObservableCollectionExt<PictureFrame> FrameCopies
        {
            get
            {
                if (frameCopies == null)
                {
                    frameCopies = new ObservableCollectionExt<PictureFrame>();
                }
                return frameCopies;
            }
            set { frameCopies = value; }
        }
        /// <summary>
        /// Holds the original frames chosen at copy time and is created lazily like FrameCopies.
        /// Pastes after the first one copy from these again.
        /// </summary>
        public ObservableCollectionExt<PictureFrame> SelectedFramesToCopy
        {
            get
            {
                if (selectedFramesToCopy == null)
                {
                    selectedFramesToCopy = new ObservableCollectionExt<PictureFrame>();
                }
                return selectedFramesToCopy;
            }
            set { selectedFramesToCopy = value; }
        }
        public ListView FrameListView
        {
            get { return frameListView; }
            set { frameListView = value; }
        }
        public ImageListToolbarControl()
        {
            InitializeComponent();
            InitializeDialogs();
            // Toolbar bindings resolve against the application's main window rather than against
            // this control.
            this.ImageListToolbar.DataContext = (MainWindow)Application.Current.MainWindow;
        }

        /// <summary>
        /// Both dialogs are built once and reused by every import and export, and each filters for
        /// the frame file extension.
        /// </summary>
        private void InitializeDialogs() {
            openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "nmdf";
            openFileDialog.Filter = Strings.nmdFrames + "|*.nmdf";

            saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "";
            saveFileDialog.DefaultExt = ".nmdf";
            saveFileDialog.Filter = Strings.nmdFrames + "|*.nmdf";
        }

        private void AddNewFrame_Click(object sender, RoutedEventArgs e)
        {
            AddNewFrame();
        }
        
        private void DeleteFrame_Click(object sender, RoutedEventArgs e)
        {
            DeleteFrame();
        }

        private void CopySelectedFrame_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedFrame();
        }

        private void PasteSelectedFrame_Click(object sender, RoutedEventArgs e)
        {
            PasteSelectedFrame();
        }

        private void ImportFrames_Click(object sender, RoutedEventArgs e)
        {
            ImportFrames();
        }

        private void ExportFrame_Click(object sender, RoutedEventArgs e)
        {
            ExportSelectedFrames();
        }

        /// <summary>
        /// Gives the index just after the selection, or -1 when nothing is selected or no list view
        /// is set. With item 2 selected the result is 3. Callers pass -1 on to the project
        /// unchanged.
        /// </summary>
        private int GetNextToSelectedIndex()
        {
            int newIndex = -1;
            if (FrameListView != null)
            {
                newIndex = FrameListView.SelectedIndex < 0 ?
                  FrameListView.SelectedIndex : FrameListView.SelectedIndex + 1;
            }
            return newIndex;
        }

        /// <summary>
        /// An out-of-range index, -1 included, leaves the selection as it is.
        /// </summary>
        private void SelectFrameAtIndex(int index)
        {
            if (FrameListView != null)
            {
                if (index >= 0 && index < FrameListView.Items.Count)
                {
                    FrameListView.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Creates a frame bound to the project's editor, inserts it after the selection and
        /// selects it. Nothing happens until both Project and FrameListView are set.
        /// </summary>
        public void AddNewFrame()
        {
            if (Project != null && FrameListView != null)
            {
                int newIndex = GetNextToSelectedIndex();
                PictureFrame newFrame = new PictureFrame(true);
                newFrame.Editor = Project.Editor;

                Project.AddFrameAtIndex(newFrame, newIndex);
                SelectFrameAtIndex(newIndex);
            }
        }

        /// <summary>
        /// A frame counts as in use when any clip in the playlist holds a frame with the same Name.
        /// Matching is by name, not by reference.
        /// </summary>
        private bool canBeDeleted(PictureFrame pictureFrame) {
            foreach (Clip clip in Project.PlaylistEditor.Clip) {
                foreach (PictureFrame clipFrame in clip.ListOfFrames)
                    if (clipFrame.Name == pictureFrame.Name)
                        return false;
            }
            return true;
        }

        public void DeleteFrame()
        {
            if (FrameListView != null && FrameListView != null)
            {
                if (MessageBox.Show(Strings.msgConfirmDelete, "",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Frames still used by a clip are skipped, with one message for each. The
                    // remaining selected frames are deleted together in one call.
                    IList pictureFrameList = FrameListView.SelectedItems;
                    if (pictureFrameList.Count > 0)
                    {
                        List<PictureFrame> framesToDelete = new List<PictureFrame>();
                        foreach (PictureFrame pictureFrame in pictureFrameList) {
                            if (canBeDeleted(pictureFrame))
                                framesToDelete.Add(pictureFrame);
                            else
                            {
                                MessageBox.Show(Strings.msgConfirmPictureDelete);
                            }
                        }

                        // SelectedIndex is the first selected item's index, so the preferred new
                        // selection is the item before it, or 0 when the first item was selected.
                        int newIndex = FrameListView.SelectedIndex > 0 ?
                            FrameListView.SelectedIndex - 1 : 0;
                        Project.Editor.DeleteFrames(framesToDelete, newIndex);
                        ObservableCollectionExt<PictureFrame> editorframes = Project.Editor.Frames;

                        // If the preferred index no longer exists after deletion, the code tries
                        // one lower and then falls back to 0. For example, with five frames and
                        // items 3 and 4 selected, newIndex is 2; three frames remain, so index 2
                        // is kept.
                        if (editorframes.Count <= 0 || editorframes.ElementAtOrDefault(newIndex) == null )
                        {
                            if (editorframes.Count <= 0 || editorframes.ElementAtOrDefault(--newIndex) == null)
                            {                                
                                newIndex = 0;
                            }
                        }
                        FrameListView.SelectedIndex = newIndex;
                    }
                }
            }
        }

        public void CopySelectedFrame() {
            if (FrameListView != null)
            {
                CopyFrames(FrameListView.SelectedItems);
            }
        }

        /// <summary>
        /// Replaces any earlier copy by clearing both lists first. Each live frame is then kept as
        /// an original and deep-copied at once; null and disposed entries are skipped.
        /// </summary>
        public void CopyFrames(IList frames)
        {
            ClearFrameCopies();

            foreach (PictureFrame frame in frames)
            {
                if (frame != null && !frame.IsDisposed)
                {
                    frame.BitLayer.StoreRawData();
                    SelectedFramesToCopy.Add(frame);
                    PictureFrame frameDeepCopy = DeepCopy(frame);
                    FrameCopies.Add(frameDeepCopy);
                }
            }

            isFirstCopy = true;
        }

        /// <summary>
        /// A frame that is not loaded gets loaded first, so the copy is made from a loaded frame.
        /// If its canvas has no graphics list, it first receives the editor's drawing canvas.
        /// </summary>
        private PictureFrame DeepCopy(PictureFrame frame) {
            if (!frame.IsLoaded) {
                if (frame.Canvas.GraphicsList == null) {
                    frame.Canvas.SetGraphicsList(Project.Editor.DrawingCanvas);
                }
                frame.Load();
            }
            return new PictureFrame(frame, true);
        }

        public void PasteSelectedFrame()
        {
            if ((Project != null) && (SelectedFramesToCopy != null))
            {
                if (SelectedFramesToCopy.Count > 0)
                {
                    // After the first paste the prepared copies are already in the project, so
                    // fresh deep copies of the originals are made here. Pasting twice therefore
                    // never inserts the same frame objects twice.
                    if (!isFirstCopy)
                    {
                        ObservableCollectionExt<PictureFrame> copyFrameCopies = new ObservableCollectionExt<PictureFrame>();
                        foreach (PictureFrame frame in SelectedFramesToCopy)
                        {
                            if (frame != null && !frame.IsDisposed)
                            {                                
                                PictureFrame frameDeepCopy = DeepCopy(frame);
                                copyFrameCopies.Add(frameDeepCopy);
                            }
                        }
                        FrameCopies = copyFrameCopies;
                    }

                    // Each copy gets a new id and a name derived from its current one. A picture
                    // hash code that is already taken is replaced with the object's own hash code.
                    foreach (PictureFrame frame in FrameCopies)
                    {
                        frame.GenerateNewId();
                        frame.GenerateNewName(frame.Name);                        
                        frame.AddReferenceFromCopies();

                        if (frame.IsHashCodeTaken(frame))
                        {
                            frame.PictureHashCode = frame.GetHashCode();
                        }
                    }

                    // The copies go through the editor's post-load step before they are added at
                    // the index after the selection.
                    int newIndex = GetNextToSelectedIndex();
                    Project.Editor.AfterSerializerLoad(FrameCopies);
                    Project.AddFrames(FrameCopies, newIndex);
                    SelectFrameAtIndex(newIndex);

                    // Marks the prepared copies as used, so the next paste rebuilds them.
                    isFirstCopy = false;
                }
            }
        }

        /// <summary>
        /// Clears both the copies and the originals. The lazy getters ensure neither list is null
        /// here.
        /// </summary>
        public void ClearFrameCopies()
        {
            FrameCopies.Clear();
            SelectedFramesToCopy.Clear();
        }

        public void ImportFrames()
        {
            if (Project != null)
            {
                // Nothing happens if the file dialog is cancelled.
                bool? result = openFileDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    string filePath = openFileDialog.FileName;
                    try
                    {
                        // The file name without its extension is offered as the default name that
                        // is passed on to the import.
                        string pictureName = Path.GetFileNameWithoutExtension(filePath);
                        RenameDialog dialog = new RenameDialog(Strings.importPictures, 
                            Strings.msgConfirmName,
                            pictureName, 
                            MessageBoxButton.OK);

                        bool? dialogResult = dialog.ShowDialog();
                        if (dialogResult.HasValue && dialogResult.Value)
                        {
                            string frameName = dialog.TextBoxText;

                            if (Project != null)
                            {
                                // IsBusy is set before the import and reset in the finally block,
                                // so it is cleared after success, cancel or failure.
                                Project.IsBusy = true;
                                Project.DoEvents();
                                int newIndex = GetNextToSelectedIndex();
                                Project.ImportFrames(filePath, newIndex, frameName);
                                SelectFrameAtIndex(newIndex);
                                Project.DoEvents();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while naming or importing is reported as an invalid project
                        // file, with the exception message. The finally block still resets IsBusy
                        // after the return.
                        MessageBox.Show(string.Format(Strings.msgInvalidProjectFileReason, string.Format("{0}", ex.Message)), Strings.invalidProjectFile);
                        return;
                    }
                    finally
                    {
                        Project.IsBusy = false;
                    }
                }
            }
        }

        public void ExportSelectedFrames() {
            // Export needs a selection. With none, a warning is shown and no file dialog opens.
            if (FrameListView.SelectedItem == null) {
                MessageBox.Show(Strings.errWriteFramesEmpty, Strings.exportPictures, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (Project != null)
            {
                bool? result = saveFileDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    try
                    {
                        Project.IsBusy = true;
                        Project.DoEvents();
                        string filePath = saveFileDialog.FileName;

                        // The selected items are gathered into a list before export. There is no
                        // catch, so an export error propagates after IsBusy is reset.
                        List<PictureFrame> framesToExport = new List<PictureFrame>();
                        foreach (PictureFrame frame in FrameListView.SelectedItems)
                        {
                            framesToExport.Add(frame);
                            Project.DoEvents();
                        }
                        Project.ExportFrames(framesToExport, filePath); 
                    }
                    finally
                    {
                        Project.IsBusy = false;
                    }
                }                
            }
        }

        internal void RenameFrames() {
            // The selected frame's name is offered as the default, or "Picture" when nothing is
            // selected.
            PictureFrame selectedFrame = FrameListView.SelectedItem as PictureFrame;
            string nameValue = selectedFrame != null ? selectedFrame.Name : "Picture";

            RenameDialog dialog = new RenameDialog(Strings.msgRenamePicture, Strings.msgEnterName, nameValue);
            // The dialog opens centred on the mouse pointer and is kept within the primary screen.
            Point point = GetDialogPosition(dialog);
            dialog.Left = point.X;
            dialog.Top = point.Y;

            bool? result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                string name = dialog.TextBoxText;
                // Each selected frame gets the entered name; Rename numbers it when another frame
                // has that name already, so the names stay unique.
                foreach (PictureFrame frame in FrameListView.SelectedItems)
                {
                    frame.Rename(name);
                }
            }
        }

        /// <summary>
        /// Centres the dialog on the mouse position in screen coordinates, then clamps it to the
        /// primary screen. The 35-unit taskbar margin applies only when the dialog would overflow
        /// at the bottom. For example, with a 1920×1080 screen, a 400×200 dialog and the mouse at
        /// (1900, 1060), centring gives (1700, 960); clamping then gives X = 1520 and Y = 1080 −
        /// 200 − 35 = 845. A mouse at (100, 50) clamps to (0, 0).
        /// </summary>
        private Point GetDialogPosition(Window renameDialog)
        {
            Point point = this.PointToScreen(Mouse.GetPosition(this));
            if (renameDialog == null)
            {
                return point;
            }

            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            double width = renameDialog.Width / 2;
            double height = renameDialog.Height / 2;

            double taskBarHeight = 35;

            point.X = point.X - width;
            point.Y = point.Y - height;

            point.X = point.X < 0 ? 0 : point.X;
            point.Y = point.Y < 0 ? 0 : point.Y;

            point.X = point.X + renameDialog.Width > screenWidth
                ? screenWidth - renameDialog.Width : point.X;
            point.Y = point.Y + renameDialog.Height > screenHeight
                ? screenHeight - renameDialog.Height - taskBarHeight : point.Y;

            return point;
        }
    }
}
