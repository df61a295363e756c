using Ionic.Zip;
using PelneTia.Controls.ControlProperty;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace PelneTia.Models
{
    /// <summary>
    /// The playlist of a project: its clips and the music, saved inside project.xml, plus what the
    /// playlist views share at run time (the selected clip and frame, the list views, the busy
    /// indicator). Every change of a clip or of the clip list raises PropertyChanged, which marks
    /// the project modified.
    /// </summary>
    public partial class PlaylistEditor : TELREVIO.Manager.Entities.BaseObject, IDisposable
    {
        const string FILE_ENTRY_CLIPS = "clips.xml";

        private bool disposed = false;
        private Project project;
        private Xceed.Wpf.Toolkit.BusyIndicator busyIndicator;
        private ObservableCollectionExt<Clip> clips;
        private Clip actualClip;
        private ObservableCollectionExt<PictureFrame> actualListOfFrames = new ObservableCollectionExt<PictureFrame>();
        private PictureFrame actualPictureFrame;
        private ListView pictureListView;
        private ListView playListListView;
        private ListView dragsource;
        private string musicFile;
        private double totalTime;

        [XmlIgnore]
        public Project Project
        {
            get { return this.project; }
            set { this.project = value; }
        }

        [XmlIgnore]
        public Xceed.Wpf.Toolkit.BusyIndicator BusyIndicator
        {
            get { return this.busyIndicator; }
            set { this.busyIndicator = value; }
        }

        /// <summary>
        /// The clips in playing order.
        /// </summary>
        [XmlArray("Clips")]
        [XmlArrayItem("Clip")]
        public ObservableCollectionExt<Clip> Clip
        {
            get
            {
                if (this.clips == null)
                {
                    this.clips = new ObservableCollectionExt<Clip>();
                    this.clips.CollectionChanged += this.ClipCollectionChanged;
                }
                return this.clips;
            }
            set
            {
                if (this.clips != null)
                {
                    this.clips.CollectionChanged -= this.ClipCollectionChanged;
                    foreach (Clip clip in this.clips)
                        clip.PropertyChanged -= this.ClipPropertyChanged;
                }
                this.clips = value;
                this.clips.CollectionChanged += this.ClipCollectionChanged;
                foreach (Clip clip in this.clips)
                    clip.PropertyChanged += this.ClipPropertyChanged;
                this.OnPropertyChanged("Clip");
            }
        }

        [XmlIgnore]
        public Clip ActualClip
        {
            get { return this.actualClip; }
            set
            {
                this.actualClip = value;
                this.OnPropertyChanged("ActualClip");
            }
        }

        /// <summary>
        /// The frames shown in the clip editor, normally ActualClip.ListOfFrames.
        /// </summary>
        [XmlIgnore]
        public ObservableCollectionExt<PictureFrame> ActualListOfFrames
        {
            get { return this.actualListOfFrames; }
            set
            {
                this.actualListOfFrames = value;
                this.OnPropertyChanged("ActualListOfFrames");
            }
        }

        /// <summary>
        /// The frame selected in the clip editor; the player shows it and "Edit frame" opens it.
        /// </summary>
        [XmlIgnore]
        public PictureFrame ActualPictureFrame
        {
            get { return this.actualPictureFrame; }
            set
            {
                this.actualPictureFrame = value;
                this.OnPropertyChanged("ActualPictureFrame");
            }
        }

        /// <summary>
        /// The frame list of the clip editor.
        /// </summary>
        [XmlIgnore]
        public ListView PictureListView
        {
            get { return this.pictureListView; }
            set { this.pictureListView = value; }
        }

        /// <summary>
        /// The clip list.
        /// </summary>
        [XmlIgnore]
        public ListView PlayListListView
        {
            get { return this.playListListView; }
            set { this.playListListView = value; }
        }

        /// <summary>
        /// The list a drag last left, so a drop into the clip editor knows where its frames come
        /// from; null when no drag from another list is pending.
        /// </summary>
        [XmlIgnore]
        public ListView Dragsource
        {
            get { return this.dragsource; }
            set { this.dragsource = value; }
        }

        /// <summary>
        /// Full path of the music played with the whole playlist.
        /// </summary>
        public string MusicFile
        {
            get { return this.musicFile; }
            set
            {
                this.musicFile = value;
                this.OnPropertyChanged("MusicFile");
            }
        }

        /// <summary>
        /// Seconds the whole playlist plays, the sum of the clips' TotalTime (set by
        /// recalcTotalTime).
        /// </summary>
        [XmlIgnore]
        public double TotalTime
        {
            get { return this.totalTime; }
            set
            {
                this.totalTime = value;
                this.OnPropertyChanged("TotalTime");
            }
        }

        /// <summary>
        /// Inserts the clip at index (0 puts it first, Clip.Count last). While no clip is the
        /// actual one, the new clip becomes it, so frames can be added to it at once. The clip
        /// editor's frame list, whose DragEnter turns drops off while there is no clip, takes
        /// them again, whichever way the clip came (add, paste, import).
        /// </summary>
        public void addClip(Clip clip, int index)
        {
            this.Clip.Insert(index, clip);
            if (this.ActualClip == null)
            {
                this.ActualClip = clip;
                this.ActualListOfFrames = clip.ListOfFrames;
            }
            if (this.PictureListView != null)
            {
                this.PictureListView.AllowDrop = true;
            }
            this.reindexClip();
            this.recalcTotalTime();
        }

        public void removeClip(Clip clip)
        {
            this.Clip.Remove(clip);
            this.reindexClip();
            this.recalcTotalTime();
        }

        /// <summary>
        /// Numbers the clips from 1 in list order.
        /// </summary>
        public void reindexClip()
        {
            for (int i = 0; i < this.Clip.Count; i++)
            {
                this.Clip[i].ClipIndex = Convert.ToString(i + 1);
            }
        }

        public void recalcTotalTime()
        {
            this.TotalTime = this.Clip.Sum(clip => clip.TotalTime);
        }

        /// <summary>
        /// Redraws the clip list, whose items show the first frame of each clip, after the frames
        /// of a clip were reordered.
        /// </summary>
        public void RefreshClipThumbnails()
        {
            if (this.PlayListListView != null)
            {
                this.PlayListListView.Items.Refresh();
            }
        }

        #region IO

        /// <summary>
        /// Writes the clips to a .nmdc file: the editor frames they use, as a frame export (.nmdf
        /// layout), and clips.xml with the clips themselves. The frames are written in the order of
        /// GetFrameNames, which ImportClips relies on.
        /// </summary>
        public void ExportClips(List<Clip> clips, string fullPath)
        {
            List<PictureFrame> frames = new List<PictureFrame>();
            foreach (string frameName in GetFrameNames(clips))
            {
                PictureFrame frame = this.Project.Editor.Frames.FirstOrDefault(f => f.Name == frameName);
                if (frame != null)
                    frames.Add(frame);
            }
            this.Project.ExportFrames(frames, fullPath);

            MemoryStream stream = new MemoryStream();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Clip>));
            xmlSerializer.Serialize(stream, clips);
            using (ZipFile zipFile = File.Exists(fullPath) ? ZipFile.Read(fullPath) : new ZipFile())
            {
                zipFile.UpdateEntry(FILE_ENTRY_CLIPS, stream.ToArray());
                zipFile.Save(fullPath);
            }
        }

        /// <summary>
        /// Reads a .nmdc file: its frames are added to the editor under newFrameName, and its clips
        /// are appended to the playlist with their frames linked to those new frames, the way
        /// MainWindow links clip frames after Open.
        /// </summary>
        public void ImportClips(string fullPath, Editor editor, string newFrameName)
        {
            List<Clip> clips;
            using (ZipFile zipFile = ZipFile.Read(fullPath))
            {
                MemoryStream stream = new MemoryStream();
                zipFile[FILE_ENTRY_CLIPS].Extract(stream);
                stream.Seek(0, SeekOrigin.Begin);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Clip>));
                clips = (List<Clip>)xmlSerializer.Deserialize(stream);
            }

            // The imported frames follow the editor's last frame, in the order ExportClips wrote
            // them, so a frame name of the file finds its new frame by its place in GetFrameNames.
            int firstFrame = editor.Frames.Count;
            editor.ImportFrames(fullPath, -1, newFrameName);
            List<string> frameNames = GetFrameNames(clips);

            foreach (Clip clip in clips)
            {
                ObservableCollectionExt<PictureFrame> listOfFrames = new ObservableCollectionExt<PictureFrame>();
                foreach (PictureFrame clipFrame in clip.ListOfFrames)
                {
                    PictureFrame frame = editor.Frames[firstFrame + frameNames.IndexOf(clipFrame.Name)];
                    PictureFrame pictureFrame = new PictureFrame(frame, false);
                    frame.PictureFrameCopies.Add(pictureFrame);
                    listOfFrames.Add(pictureFrame);
                }
                clip.ListOfFrames = listOfFrames;
                this.addClip(clip, this.Clip.Count);
            }
        }

        /// <summary>
        /// The names of the frames the clips use, each once, in the order they first appear.
        /// </summary>
        private static List<string> GetFrameNames(List<Clip> clips)
        {
            List<string> frameNames = new List<string>();
            foreach (Clip clip in clips)
            {
                foreach (PictureFrame frame in clip.ListOfFrames)
                {
                    if (!frameNames.Contains(frame.Name))
                        frameNames.Add(frame.Name);
                }
            }
            return frameNames;
        }

        #endregion

        /// <summary>
        /// Clips added to the list (also by drag and drop, paste, import or Open) are watched, and
        /// every change of the list is reported.
        /// </summary>
        private void ClipCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Clip clip in e.OldItems)
                    clip.PropertyChanged -= this.ClipPropertyChanged;
            }
            if (e.NewItems != null)
            {
                foreach (Clip clip in e.NewItems)
                    clip.PropertyChanged += this.ClipPropertyChanged;
            }
            this.OnPropertyChanged("Clip");
        }

        private void ClipPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged("Clip");
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops watching the clips and lets go of the views and the project. The clip frames are
        /// not disposed: they share their canvas and preview with the editor's frames, which the
        /// editor disposes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.clips != null)
                    {
                        this.clips.CollectionChanged -= this.ClipCollectionChanged;
                        foreach (Clip clip in this.clips)
                            clip.PropertyChanged -= this.ClipPropertyChanged;
                    }
                    this.actualClip = null;
                    this.actualListOfFrames = null;
                    this.actualPictureFrame = null;
                    this.pictureListView = null;
                    this.playListListView = null;
                    this.dragsource = null;
                    this.busyIndicator = null;
                    this.project = null;
                }
                this.disposed = true;
            }
        }

        #endregion
    }
}
