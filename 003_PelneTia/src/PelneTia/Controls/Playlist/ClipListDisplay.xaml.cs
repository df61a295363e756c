/*
 * Code-behind for a playlist clip list: it ties a list view to the project's playlist editor, runs
 * the copy, paste, delete, add, import and export commands on clips, and acts as a drag-and-drop
 * target that reorders or inserts items. Setting Project runs LoadProject, which sets up the list
 * view that the commands and the selection handler use, so a project must be assigned before they
 * run. Copy keeps references to the selected clips in clipCollection, and paste builds new clips
 * from them with makeNewClip. After a selection change or a drop, the editor's reindexClip is
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using TELREVIO.Core;
using PelneTia.Controls.ControlProperty;
using PelneTia.Dialogs;
using PelneTia.Models;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace PelneTia.Controls.Playlist {
    public partial class ClipListDisplay : IDropTarget {

        /// <summary>
        /// Holds the clips chosen by the last copy. Paste reads this list but does not clear it, so
        /// the same clips can be pasted more than once.
        /// </summary>
        private Collection<Clip> clipCollection = new Collection<Clip>();

        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private Project project;

        public Project Project {
            get { return this.project; }
            set {
                this.project = value;
                // The value must not be null, because LoadProject reads its PlaylistEditor.
                this.LoadProject();
            }
        }

        /// <summary>
        /// Set by LoadProject, or through the ListView property. The clip commands read it, so they
        /// need a project to be assigned first.
        /// </summary>
        private ListView listView;

        public ListView ListView {
            get { return this.listView; }
            set { this.listView = value; }
        }

        /// <summary>
        /// Assigned from outside this class. AddClip turns on dropping into it, and export reads
        /// its selection.
        /// </summary>
        private ListView pictureListView;

        public ListView PictureListView {
            get { return this.pictureListView; }
            set { this.pictureListView = value; }
        }

        private ClipListToolbarControl clipListToolbarControl;

        public ClipListToolbarControl ClipListToolbarControl {
            get { return this.clipListToolbarControl; }
            set { this.clipListToolbarControl = value; }
        }

        public ClipListDisplay() {

            InitializeComponent();
            this.InitializeDialog();
        }

        private void LoadProject() {

            // Bindings in the list view resolve against this control's properties, and the editor
            // is given a reference to the same list view.
            this.ClipListView.DataContext = this;
            this.ListView = ClipListView;
            this.project.PlaylistEditor.PlayListListView = this.ClipListView;
        }

        private void ListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {

            // Selection changes are ignored while the playlist is empty. Otherwise the selected
            // clip becomes the editor's current clip, its frames become the current frame list,
            // reindexClip runs, and dropping into the clip list is turned on.
            if (this.Project.PlaylistEditor.Clip.Count != 0) {

                ListView listView = sender as ListView;

                if (listView.SelectedIndex != -1) {

                    this.Project.PlaylistEditor.ActualClip = (Clip)listView.SelectedItem;
                    this.Project.PlaylistEditor.ActualListOfFrames = this.Project.PlaylistEditor.ActualClip.ListOfFrames;
                    this.Project.PlaylistEditor.reindexClip();
                    this.ClipListView.AllowDrop = true;
                }
            }
        }

        #region ClipOperation

        /// <summary>
        /// Builds a paste copy of a clip. Each frame is cloned with the PictureFrame constructor,
        /// and then its thumbnail, preview, graphics list and picture hash are carried over.
        /// </summary>
        private Clip makeNewClip(Clip clipOriginal) {

            Clip clip = new Clip();

            foreach (PictureFrame frame in clipOriginal.ListOfFrames) {

                PictureFrame frameCopy = new PictureFrame(frame, false);
                frameCopy.Canvas.CanvasThumbnailImage = frame.Canvas.CanvasThumbnailImage;
                frameCopy.SetPreviewFrame(frame.PreviewFrame);
                frameCopy.Canvas.GraphicsList = frame.Canvas.GraphicsList;
                frameCopy.PictureHashCode = frame.PictureHashCode;
                // The source frame records each copy made from it, so every paste adds one more
                // entry here.
                frame.PictureFrameCopies.Add(frameCopy);
                clip.addFrame(frameCopy, -1);
            }

            // These totals are copied from the source clip rather than derived from the frames
            // added above.
            clip.FramesCount = clipOriginal.FramesCount;
            clip.PictureDuration = clipOriginal.PictureDuration;
            clip.RepeatCount = clipOriginal.RepeatCount;
            clip.TotalTime = clipOriginal.TotalTime;

            return clip;
        }

        #endregion

        #region Events MenuContext

        private void ClipListView_PreviewDragLeave(object sender, System.Windows.DragEventArgs e) {

            // When a drag leaves the clip list, the list view it came from is stored in the editor
            // as the drag source.
            this.Project.PlaylistEditor.Dragsource = (ListView)e.Source;
        }

        private void CopyClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            // With no selection, nothing changes, so the clips from an earlier copy stay ready to
            // paste.
            if (this.listView.SelectedIndex != -1) {

                this.clipCollection.Clear();

                foreach (var selecteditem in this.listView.SelectedItems) {

                    this.clipCollection.Add((Clip)selecteditem);
                }
            }
        }

        private void PasteClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            if (this.clipCollection.Count > 0) {

                // Pasting starts after the selected clip. With no selection, SelectedIndex is -1,
                // so the index is 0 and the clips go to the front.
                int index = this.listView.SelectedIndex + 1;

                foreach (Clip item in this.clipCollection) {

                    // Each clip goes after the one pasted before it, so the pasted clips keep
                    // their order.
                    this.Project.PlaylistEditor.addClip(makeNewClip(item), index++);
                }
            }
        }

        private void DeleteClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            // Deleting needs a non-empty playlist and a Yes answer to the confirmation.
            if (this.Project.PlaylistEditor.Clip.Count != 0 && MessageBox.Show(TELREVIO.Core.Strings.msgConfirmDelete, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {

                // The selected clips are gathered into a separate list first, because removing
                // clips from the playlist can change SelectedItems while it is being enumerated.
                Collection<Clip> itemstoRemove = new Collection<Clip>();

                foreach (var selecteditem in this.listView.SelectedItems) {

                    itemstoRemove.Add((Clip)selecteditem);
                }

                foreach (var item in itemstoRemove) {

                    this.Project.PlaylistEditor.removeClip(item);
                }

                this.listView.Focus();
                // After deletion the first clip is selected. If the playlist is now empty,
                // SelectedItem is null and the editor gets an empty frame list instead.
                this.listView.SelectedIndex = 0;

                this.Project.PlaylistEditor.ActualClip = (Clip)this.listView.SelectedItem;

                if (this.Project.PlaylistEditor.ActualClip != null) {
                    this.Project.PlaylistEditor.ActualListOfFrames = this.Project.PlaylistEditor.ActualClip.ListOfFrames;
                }
                else {
                    this.Project.PlaylistEditor.ActualListOfFrames = new ObservableCollectionExt<PictureFrame>();
                }
            }
        }

        private void AddClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            Clip clip = new Clip();

            // The new empty clip goes after the selection, or at index 0 when nothing is selected.
            this.Project.PlaylistEditor.addClip(clip, this.listView.SelectedIndex + 1);
            this.PictureListView.AllowDrop = true;
        }

        /// <summary>
        /// The dialogs are created once, and the same two instances are reused for every import and
        /// export.
        /// </summary>
        private void InitializeDialog() {

            this.openFileDialog = new Microsoft.Win32.OpenFileDialog();
            this.openFileDialog.DefaultExt = ".nmdc";
            this.openFileDialog.Filter = "TelvaLia Designer Clip|*.nmdc";
            this.saveFileDialog = new SaveFileDialog();
            this.saveFileDialog.FileName = "";
            this.saveFileDialog.DefaultExt = ".nmdc";
            this.saveFileDialog.Filter = "TelvaLia Designer Clip|*.nmdc";
        }

        /// <summary>
        /// Export reads the selection from PictureListView, which ClipListControl points at the clip
        /// list, and warns when it is empty.
        /// </summary>
        private void ExportClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            if (this.PictureListView.SelectedItem == null) {

                MessageBox.Show(TELREVIO.Core.Strings.errWriteFramesEmpty, TELREVIO.Core.Strings.exportClip, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The save dialog opens only after the selection check. Every selected clip is handed
            // to the editor's ExportClips together with the chosen path.
            if (this.Project != null && this.saveFileDialog.ShowDialog() == true) { 

                String filename = saveFileDialog.FileName;
                List<Clip> clips = new List<Clip>();

                foreach (Clip itemselected in this.PictureListView.SelectedItems) { clips.Add(itemselected); }

                this.Project.PlaylistEditor.ExportClips(clips, filename);
            }
        }

        private void ImportClip_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {

            if (this.Project != null && this.openFileDialog.ShowDialog() == true) { 

                String filename = this.openFileDialog.FileName;

                try {

                    // The file name without its extension is offered as the default name, and the
                    // text the user confirms becomes the name passed to ImportClips.
                    String name = Path.GetFileNameWithoutExtension(filename);

                    RenameDialog dialog = new RenameDialog(TELREVIO.Core.Strings.importPictures, TELREVIO.Core.Strings.msgConfirmName, name, MessageBoxButton.OK);
                    bool? dialog_res = dialog.ShowDialog();

                    if (dialog_res == true && this.Project != null) {

                        name = dialog.TextBoxText;
                        this.Project.PlaylistEditor.ImportClips(filename, this.Project.Editor, name);
                    }
                }
                catch (Exception ex) {
                    // An exception from the rename dialog or the import is shown as a message and
                    // does not propagate.
                    MessageBox.Show(String.Format(TELREVIO.Core.Strings.msgErrorLoadingClip, ex.Message), TELREVIO.Core.Strings.errLoadingClip);
                }
            }
        }

        #endregion

        #region DraggingLogic

        public void DragOver(IDropInfo dropInfo) {
            // Only data that CanAcceptData approves gets a Copy effect and an insert marker;
            // otherwise nothing is set.
            if (ClipListDisplay.CanAcceptData(dropInfo)) {

                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        /// <summary>
        /// Inserts the dragged items at the drop position. For a drag within the same control, each
        /// item is first removed from its source list. When an item is removed from above the
        /// insert point in the same list, later items shift up, so insertIndex drops by one.
        /// Example: in A,B,C,D,E, moving B with insert index 4 removes it, the index becomes 3, and
        /// the result is A,C,D,B,E.
        /// </summary>
        public void Drop(IDropInfo dropInfo) {

            int insertIndex = dropInfo.InsertIndex;
            IList destinationList = ClipListDisplay.GetList(dropInfo.TargetCollection);
            var data = ClipListDisplay.ExtractData(dropInfo.Data);

            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget) {
                IList sourceList = ClipListDisplay.GetList(dropInfo.DragInfo.SourceCollection);

                foreach (var o in data) {
                    int index = sourceList.IndexOf(o);
                    if (index != -1) {
                        sourceList.RemoveAt(index);

                        if (sourceList == destinationList && index < insertIndex) {
                            --insertIndex;
                        }
                    }
                }
            }

            // Items take consecutive positions, so they keep the order of the dragged data.
            foreach (var o in data) {
                destinationList.Insert(insertIndex++, o);
            }

            this.Project.PlaylistEditor.reindexClip();
        }

        /// <summary>
        /// A drag within one collection is allowed whenever the target resolves to a list. A drag
        /// from another collection is refused when the source is a control's ItemCollection or the
        /// target has no collection. Otherwise the data must fit the target's element type, and the
        /// target item must not sit inside the dragged item.
        /// </summary>
        public static bool CanAcceptData(IDropInfo dropInfo) {

            if (dropInfo == null || dropInfo.DragInfo == null) {
                return false;
            }

            if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection) {
                return ClipListDisplay.GetList(dropInfo.TargetCollection) != null;
            }

            if (dropInfo.DragInfo.SourceCollection is System.Windows.Controls.ItemCollection) {
                return false;
            }

            if (dropInfo.TargetCollection == null) {
                return false;
            }

            return ClipListDisplay.TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data) && !ClipListDisplay.IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem);
        }

        /// <summary>
        /// Any sequence except a string is treated as a set of items. Anything else, including a
        /// string, is wrapped as a single item, since a string would otherwise enumerate as
        /// characters.
        /// </summary>
        public static IEnumerable ExtractData(object data) {

            if (data is IEnumerable && !(data is string)) {
                return (IEnumerable)data;
            }
            else {
                return Enumerable.Repeat(data, 1);
            }
        }

        /// <summary>
        /// A collection view is unwrapped to its source collection. The result is null when neither
        /// is an IList, and CanAcceptData treats that as not droppable.
        /// </summary>
        public static IList GetList(IEnumerable enumerable) {

            if (enumerable is System.ComponentModel.ICollectionView) {
                return ((System.ComponentModel.ICollectionView)enumerable).SourceCollection as IList;
            }

            return enumerable as IList;
        }

        /// <summary>
        /// Walks up from the target container through each ItemsControl that owns it. It returns
        /// true if the source item is on that chain, which stops an item from being dropped inside
        /// itself.
        /// </summary>
        protected static bool IsChildOf(System.Windows.UIElement targetItem, System.Windows.UIElement sourceItem) {

            var parent = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(targetItem);
            while (parent != null) {
                if (parent == sourceItem) {
                    return true;
                }
                parent = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(parent);
            }

            return false;
        }

        /// <summary>
        /// Collects the element type of every IEnumerable&lt;T&gt; the target implements. The data
        /// is accepted when one of these types can hold the data's common base class, so a
        /// collection of Clip refuses a dragged string. A target with no generic IEnumerable
        /// accepts the data only if it is an IList.
        /// </summary>
        protected static bool TestCompatibleTypes(IEnumerable target, object data) {

            TypeFilter filter = (t, o) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>);

            Type[] possibleInterfaces = target.GetType().FindInterfaces(filter, null);
            var genericIEnumerables = possibleInterfaces.Select(i => i.GetGenericArguments().Single());

            if (genericIEnumerables.Count() > 0) {
                Type dataType = TypeUtilities.GetCommonBaseClass(ClipListDisplay.ExtractData(data));
                return genericIEnumerables.Any(t => t.IsAssignableFrom(dataType));
            }

            return target is IList;
        }
        #endregion
    }
}
