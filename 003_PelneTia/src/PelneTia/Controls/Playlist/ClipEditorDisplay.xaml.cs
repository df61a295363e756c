/*
 * Holds the playlist's frame strip for the clip being edited and keeps the project's playlist
 * editor in step with changes to it. Setting Project binds the list view and hands it to the
 * playlist editor, so that must happen before any handler runs, since every handler reads
 * Project.PlaylistEditor. Frames come in two ways: PictureList_Drop adds copies of frames dragged
 * from another list, and the IDropTarget methods reorder frames already in this list. Copy, paste
 * and delete commands share the pictureFrameCollection buffer, and each change writes the clip's
 * frame list back to the editor and recalculates the total time.
 */
using GongSolutions.Wpf.DragDrop;
using PelneTia.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace PelneTia.Controls.Playlist
{
    /// <summary>Interaction logic for ClipEditorDisplay.xaml</summary>
    public partial class ClipEditorDisplay : UserControl, IDropTarget
    {
        private Project project;

        public Project Project
        {
            get { return project; }
            set
            {
                project = value;

                LoadProject();
            }
        }

        public ClipEditorDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copy buffer: it holds the original frames, not copies, so each paste makes new copies
        /// and pasting twice never shares one copy between two places.
        /// </summary>
        private Collection<PictureFrame> pictureFrameCollection = new Collection<PictureFrame>();

        private void LoadProject()
        {
            pictureListView.DataContext = this;
            // The playlist editor keeps this list view so that other controls can reach it.
            project.PlaylistEditor.PictureListView = this.pictureListView;
        }

        private void PictureList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Project.PlaylistEditor.ActualPictureFrame = (PictureFrame) pictureListView.SelectedItem;
            // Any pending outside drag is dropped once the selection changes here, so a later Drop
            // does not take frames from a stale source.
            Project.PlaylistEditor.Dragsource = null;
        }

        private void PictureList_Drop(object sender, DragEventArgs e)
        {
            // Dragsource is only set while frames are dragged in from another list, so reorders
            // inside this list skip this handler's copying.
            if (Project.PlaylistEditor.Dragsource != null)
            {
                if (Project.PlaylistEditor.Dragsource.SelectedItem is PictureFrame)
                {
                    foreach (PictureFrame frame in Project.PlaylistEditor.Dragsource.SelectedItems)
                    {
                        Clip actualClip = Project.PlaylistEditor.ActualClip;

                        // Each copy shares the original's thumbnail, preview, hash code and
                        // graphics list, and it is registered in the original's
                        // PictureFrameCopies.
                        PictureFrame pictureFrame = new PictureFrame(frame, false);
                        pictureFrame.Canvas.CanvasThumbnailImage = frame.Canvas.CanvasThumbnailImage;
                        pictureFrame.SetPreviewFrame(frame.PreviewFrame);
                        pictureFrame.PictureHashCode = frame.PictureHashCode;
                        pictureFrame.Canvas.GraphicsList = frame.Canvas.GraphicsList;
                        frame.PictureFrameCopies.Add(pictureFrame);

                        // The copy is added with index -1, unlike paste, which passes a list
                        // position.
                        actualClip.addFrame(pictureFrame, -1);
                        Project.PlaylistEditor.ActualListOfFrames = actualClip.ListOfFrames;
                        Project.PlaylistEditor.recalcTotalTime();
                    }
                }

                Project.PlaylistEditor.Dragsource = null;
                e.Handled = true;
            }
        }

        private void PictureList_DragEnter(object sender, DragEventArgs e)
        {
            ListView listView = sender as ListView;

            // With no clip in the playlist there is nothing to take frames, so the list refuses
            // the drop.
            if (Project.PlaylistEditor.Clip.Count == 0)
            {
                listView.AllowDrop = false;
            }
            else
            {
                listView.AllowDrop = true;
            }
        }

        private void CopyFrames_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With nothing selected the old buffer is kept, so a later paste still pastes the
            // earlier copy.
            if (pictureListView.SelectedIndex != -1)
            {
                pictureFrameCollection.Clear();
                foreach (PictureFrame pictureFrame in pictureListView.SelectedItems)
                {
                    pictureFrameCollection.Add(pictureFrame);
                }
            }
        }

        /// <summary>
        /// Pasting an empty buffer does nothing, and so does pasting while the playlist has no clip
        /// to take the frames (as DragEnter refuses drops then).
        /// </summary>
        private void PasteFrames_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (pictureFrameCollection.Count > 0 && Project.PlaylistEditor.Clip.Count != 0)
            {
                Clip actualClip = Project.PlaylistEditor.ActualClip;
                // With frame 2 selected and three frames in the buffer, the copies land at 3, 4
                // and 5; with no selection, SelectedIndex is -1 and they start at 0.
                int index = pictureListView.SelectedIndex + 1;

                foreach (PictureFrame pictureFrame in pictureFrameCollection)
                {
                    PictureFrame pictureFrameCopy = new PictureFrame(pictureFrame, false);
                    pictureFrameCopy.Canvas.CanvasThumbnailImage = pictureFrame.Canvas.CanvasThumbnailImage;
                    pictureFrameCopy.SetPreviewFrame(pictureFrame.PreviewFrame);
                    pictureFrameCopy.Canvas.GraphicsList = pictureFrame.Canvas.GraphicsList;
                    pictureFrame.PictureFrameCopies.Add(pictureFrameCopy);
                    // The frames go in after the selected one, each after the one pasted before
                    // it, so they keep the buffer order; with no selection they start at 0.
                    actualClip.addFrame(pictureFrameCopy, index++);
                }

                Project.PlaylistEditor.ActualListOfFrames = actualClip.ListOfFrames;
                Project.PlaylistEditor.recalcTotalTime();
            }
        }

        private void DeleteFrames_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Project.PlaylistEditor.ActualListOfFrames.Count != 0)
            {
                Clip actualClip = Project.PlaylistEditor.ActualClip;

                // This local list hides the copy buffer field, so deleting leaves the buffer as it
                // was. The selected items are copied first so the removal loop does not walk
                // SelectedItems while removals can change it.
                Collection<PictureFrame> pictureFrameCollection = new Collection<PictureFrame>();
                foreach (PictureFrame pictureFrame in pictureListView.SelectedItems)
                {
                    pictureFrameCollection.Add(pictureFrame);
                }
                foreach (PictureFrame pictureFrame in pictureFrameCollection)
                {
                    actualClip.removeFrame(pictureFrame);
                }

                Project.PlaylistEditor.ActualListOfFrames = actualClip.ListOfFrames;
                Project.PlaylistEditor.recalcTotalTime();

                // After the removal, the selection goes back to the first frame.
                pictureListView.SelectedIndex = 0;
            }
        }

        #region IDropTarget methods
        /// <summary>
        /// Without a call to CanAcceptData passing, Effects keeps its default and the drop is
        /// refused. Only frames dragged inside this list are taken here; frames from the image
        /// list are left to PictureList_Drop, which adds copies of them to the clip.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo) && dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            // In the same-list case, insertIndex is moved down for each removed item that sat
            // before it. With A B C D and A dropped at index 3, A is removed from 0, insertIndex
            // becomes 2, and the result is B C A D.
            int insertIndex = dropInfo.InsertIndex;
            var destinationList = GetList(dropInfo.TargetCollection);
            var data = ExtractData(dropInfo.Data);

            
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                var sourceList = GetList(dropInfo.DragInfo.SourceCollection);

                foreach (var o in data)
                {
                    int index = sourceList.IndexOf(o);
                    if (index != -1)
                    {
                        sourceList.RemoveAt(index);

                        // When you remove an item from the List in front of the insert index, everything shifts by one
                        if (sourceList == destinationList && index < insertIndex)
                        {
                            insertIndex--;
                        }
                    }
                }
            }

            foreach (var o in data)
            {
                destinationList.Insert(insertIndex++, o);
            }

            // The clip thumbnails are rebuilt after the order changes.
            Project.PlaylistEditor.RefreshClipThumbnails();
        }

        /// <summary>
        /// Returns false for a missing drop or drag info. A drag within one collection is accepted
        /// when that collection resolves to an IList. A source that is a plain ItemCollection is
        /// refused, as is a null target. Otherwise the types must match, and the target may not sit
        /// inside the dragged item.
        /// </summary>
        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
                return false;

            if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                return GetList(dropInfo.TargetCollection) != null;
            }

            if (dropInfo.DragInfo.SourceCollection is ItemCollection)
            {
                return false;
            }

            if (dropInfo.TargetCollection == null)
                return false;

            return
                TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data) &&
                !IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem);
        }

        public static IEnumerable ExtractData(object data)
        {
            // A string is an IEnumerable of characters, but it is treated here as one item.
            if (data is IEnumerable && !(data is string))
            {
                return (IEnumerable)data;
            }
            return Enumerable.Repeat(data, 1);
        }

        public static IList GetList(IEnumerable enumerable)
        {
            // For a collection view, the list behind it is used. Anything that is not an IList
            // gives null, and callers treat null as not droppable.
            if (enumerable is ICollectionView)
            {
                return ((ICollectionView)enumerable).SourceCollection as IList;
            }
            return enumerable as IList;
        }

        protected static bool IsChildOf(UIElement targetItem, UIElement sourceItem)
        {
            // This walks up from the target container through each ItemsControl that owns it, and
            // returns true if the dragged item is found on the way.
            var parent = ItemsControl.ItemsControlFromItemContainer(targetItem);
            while (parent != null)
            {
                if (parent == sourceItem)
                    return true;
                parent = ItemsControl.ItemsControlFromItemContainer(parent);
            }

            return false;
        }

        protected static bool TestCompatibleTypes(IEnumerable target, object data)
        {
            // check if the target can receive an IEnumerable of the dragged items (collection to collection)
            var filter = new TypeFilter((t, o) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            // A target such as ObservableCollection<PictureFrame> exposes
            // IEnumerable<PictureFrame>, so PictureFrame data passes when the common base class of
            // the dragged items is assignable to it.
            var bindableInterfaces = target.GetType().FindInterfaces(filter, null);
            var types = bindableInterfaces.Select(i => i.GetGenericArguments().Single());
            if (types.Count() > 0)
            {
                var commonType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
                return types.Any(t => t.IsAssignableFrom(commonType));
            }

            // A target with no generic IEnumerable is accepted only if it is a non-generic IList.
            return target is IList;

        }
        #endregion IDropTarget methods
    }
}
