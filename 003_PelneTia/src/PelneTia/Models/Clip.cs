using PelneTia.Controls.ControlProperty;
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace PelneTia.Models
{
    /// <summary>
    /// One clip of the playlist: its frames are shown one after another, each for PictureDuration
    /// seconds, and the whole run is repeated RepeatCount times. The frames are copies of the
    /// editor's frames; project.xml keeps them and MainWindow links them again by Name on Open.
    /// A property raises PropertyChanged only when its value really changes, so what the views
    /// write back unchanged (the timing editors, reindexing) is no edit of the playlist.
    /// </summary>
    public class Clip : TELREVIO.Manager.Entities.BaseObject
    {
        private string clipIndex;
        private int repeatCount;
        private string repeatCountFormatted;
        private double pictureDuration;
        private double totalTime;
        private string framesCount;
        private ObservableCollectionExt<PictureFrame> listOfFrames;

        /// <summary>
        /// A new clip is shown once, one second per picture.
        /// </summary>
        public Clip()
        {
            this.ListOfFrames = new ObservableCollectionExt<PictureFrame>();
            this.RepeatCount = 1;
            this.PictureDuration = 1;
        }

        /// <summary>
        /// Position of the clip in the playlist, counted from 1 (set by PlaylistEditor.reindexClip).
        /// </summary>
        public string ClipIndex
        {
            get { return this.clipIndex; }
            set
            {
                if (this.clipIndex == value)
                    return;
                this.clipIndex = value;
                this.OnPropertyChanged("ClipIndex");
            }
        }

        public int RepeatCount
        {
            get { return this.repeatCount; }
            set
            {
                if (this.repeatCount == value)
                    return;
                this.repeatCount = value;
                this.RepeatCountFormatted = value + "x";
                this.OnPropertyChanged("RepeatCount");
                this.UpdateTotals();
            }
        }

        /// <summary>
        /// The repeat count as shown in the clip list, e.g. "3x".
        /// </summary>
        public string RepeatCountFormatted
        {
            get { return this.repeatCountFormatted; }
            set
            {
                if (this.repeatCountFormatted == value)
                    return;
                this.repeatCountFormatted = value;
                this.OnPropertyChanged("RepeatCountFormatted");
            }
        }

        /// <summary>
        /// Seconds each picture is shown.
        /// </summary>
        public double PictureDuration
        {
            get { return this.pictureDuration; }
            set
            {
                if (this.pictureDuration == value)
                    return;
                this.pictureDuration = value;
                this.OnPropertyChanged("PictureDuration");
                this.UpdateTotals();
            }
        }

        /// <summary>
        /// Seconds the clip plays: frames × repeats × seconds per picture. The frame list and the
        /// two timing setters keep it up to date.
        /// </summary>
        public double TotalTime
        {
            get { return this.totalTime; }
            set
            {
                if (this.totalTime == value)
                    return;
                this.totalTime = value;
                this.OnPropertyChanged("TotalTime");
            }
        }

        public string FramesCount
        {
            get { return this.framesCount; }
            set
            {
                if (this.framesCount == value)
                    return;
                this.framesCount = value;
                this.OnPropertyChanged("FramesCount");
            }
        }

        /// <summary>
        /// The frames in showing order. Putting in another list (MainWindow does so when it links
        /// the frames after Open) only updates the counts; a change inside the list is an edit
        /// and raises "ListOfFrames".
        /// </summary>
        [XmlArray("Frames")]
        [XmlArrayItem("Frame")]
        public ObservableCollectionExt<PictureFrame> ListOfFrames
        {
            get { return this.listOfFrames; }
            set
            {
                if (this.listOfFrames != null)
                    this.listOfFrames.CollectionChanged -= this.ListOfFramesChanged;
                this.listOfFrames = value;
                this.listOfFrames.CollectionChanged += this.ListOfFramesChanged;
                this.UpdateTotals();
            }
        }

        /// <summary>
        /// Inserts the frame at index; -1 appends it after the last frame.
        /// </summary>
        public void addFrame(PictureFrame frame, int index)
        {
            if (index < 0)
                this.ListOfFrames.Add(frame);
            else
                this.ListOfFrames.Insert(index, frame);
        }

        public void removeFrame(PictureFrame frame)
        {
            this.ListOfFrames.Remove(frame);
        }

        /// <summary>
        /// Every change of the frame list (add, remove, paste, reorder by drag) updates the counts
        /// and tells the playlist that the clip changed.
        /// </summary>
        private void ListOfFramesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateTotals();
            this.OnPropertyChanged("ListOfFrames");
        }

        private void UpdateTotals()
        {
            this.FramesCount = Convert.ToString(this.listOfFrames.Count);
            this.TotalTime = this.listOfFrames.Count * this.repeatCount * this.pictureDuration;
        }
    }
}
