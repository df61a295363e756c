/*
 * Holds one document (an Editor of picture frames, a PlaylistEditor and ProjectSettings), tracks
 * whether it has unsaved edits, and stores it as a zip archive holding project.xml,
 * images/imageManager.xml and the frame images. Saving goes from Save(string) through
 * CheckFramesPreview, which waits for previews, into Save(ZipFile), which writes images, prunes
 * unused ones and then serializes the project and the ImageManager. Open reverses this: it
 * deserializes project.xml, then loads the ImageManager, then attaches each frame's bit layer by
 * frame Id. Edits mark the project modified only after HookChanges has subscribed to the editor,
 * settings and playlist. ImageManager.Instance and CustomThreadPool.Instance are process-wide
 * singletons shared with the rest of the program.
 */
using DrawToolsLib.ImageManagment;
using Ionic.Zip;
using TELREVIO.Entities;
using TELREVIO.Manager.Entities;
using PelneTia.Controls.ControlProperty;
using PelneTia.Models.ThreadPool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace PelneTia.Models
{
    public class Project : BaseObject, IDisposable
    {
        /// <summary>
        /// Signature of the completion callback that the constructor hands to CustomThreadPool; it
        /// clears IsRenderingInProgress.
        /// </summary>
        public delegate void RenderPreviewComplete();
        /// <summary>
        /// Signature of the progress callback that the constructor hands to CustomThreadPool; it
        /// sets IsRenderingInProgress.
        /// </summary>
        public delegate void RenderPreviewProgress();

        public const string EditorLayoutFileName = "EditorLayout.xml";
        public const string PlaylistLayoutFileName = "PlaylistLayout.xml";
        const string FILE_ENTRY_PROJECT = "project.xml";
        const int DEFAULT_FRAME_COUNT = 1;
        public const int SECTOR_SIZE = 4096;
        
        private bool disposed = false;
        private bool generatePreview;
        private bool isRenderingInProgress;
        private bool isPlaylistEditorOpen;
        private PlaylistEditor playlistEditor;
        private Editor editor;
        private string fullPath;
        private bool isModified;
        private bool isBusy;
        private bool isLoadFromNewerVersion;
        private ProjectSettings settings;

        /// <summary>
        /// Runs a nested dispatcher loop until ExitFrame, queued at Background priority, stops it.
        /// Pending work of higher priority, such as rendering and input, runs first, so the UI can
        /// refresh during long work on the UI thread.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the nested loop that DoEvents pushed by clearing Continue. The null return only
        /// satisfies the DispatcherOperationCallback signature.
        /// </summary>
        static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        [XmlIgnore]
        public bool Disposed
        {
            get { return this.disposed; }
            set { this.disposed = value; }
        }

        [XmlIgnore]
        public bool GeneratePreview
        {
            get { return this.generatePreview; }
            set
            {
                this.generatePreview = value;
                this.OnPropertyChanged("GeneratePreview");
            }
        }

        /// <summary>
        /// Set only through RenderInProgress and RenderComplete, which the thread pool calls. It
        /// raises no PropertyChanged, so bindings do not see changes.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool IsRenderingInProgress
        {
            get { return this.isRenderingInProgress; }
            set
            {
                this.isRenderingInProgress = value;
            }
        }

        [XmlIgnore()]
        public bool IsPlaylistEditorOpen
        {
            get { return this.isPlaylistEditorOpen; }
            set
            {
                this.isPlaylistEditorOpen = value;
                this.OnPropertyChanged("IsPlaylistEditorOpen");
            }
        }

        /// <summary>
        /// The setter writes the back-reference before notifying, so value must not be null; a null
        /// value throws at the Project assignment.
        /// </summary>
        public PlaylistEditor PlaylistEditor
        {
            get { return this.playlistEditor; }
            set
            {
                this.playlistEditor = value;
                this.playlistEditor.Project = this;
                this.OnPropertyChanged("PlaylistEditor");
            }
        }

        /// <summary>
        /// The first assignment, while the field is still null, raises no PropertyChanged. For
        /// example, the settings constructor sets the Editor silently, and any later replacement
        /// notifies.
        /// </summary>
        public Editor Editor
        {
            get { return this.editor; }
            set
            {
                if (this.editor == null)
                {
                    this.editor = value;
                }
                else
                {
                    this.editor = value;
                    this.OnPropertyChanged("Editor");
                }
            }
        }

        /// <summary>
        /// Written as an XML attribute. Only the settings constructor sets it, to "1.0". A project
        /// that XmlSerializer builds keeps whatever the file held.
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlIgnore()]
        public string FullPath
        {
            get { return this.fullPath; }
            set
            {
                this.fullPath = value;
                this.OnPropertyChanged("FullPath");
            }
        }

        /// <summary>
        /// Example: FullPath "show.zip" gives "show". A null or empty FullPath, as in a project
        /// never saved, gives "Untitled".
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(this.FullPath))
                { return "Untitled"; }
                return Path.GetFileNameWithoutExtension(this.FullPath);
            }
        }

        [XmlIgnore()]
        public bool IsModified
        {
            get { return this.isModified; }
            // Notifies only on a real change, so a burst of edits raises one IsModified
            // notification, not one per edit.
            private set
            {
                if (value != this.isModified)
                {
                    this.isModified = value;
                    this.OnPropertyChanged("IsModified");
                }
            }
        }

        [XmlIgnore()]
        public bool IsBusy
        {
            get { return this.isBusy; }
            set
            {
                this.isBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Not serialized, and nothing in this class sets it.
        /// </summary>
        [XmlIgnore()]
        public bool IsLoadFromNewerVersion
        {
            get { return this.isLoadFromNewerVersion; }
            set
            {
                this.isLoadFromNewerVersion = value;
            }
        }

        public ProjectSettings Settings
        {
            get { return this.settings; }
            set
            {
                this.settings = value;
            }
        }

        /// <summary>
        /// XmlSerializer also uses this constructor when Open deserializes a project. Every
        /// instance therefore gets a PlaylistEditor and takes over the pool callbacks.
        /// </summary>
        public Project()
        {
            this.PlaylistEditor = new PlaylistEditor();
            this.PlaylistEditor.Project = this;
            this.GeneratePreview = true;

            // Replaces the singleton pool's callbacks, so render progress is reported to the most
            // recently constructed Project, including one built during deserialization.
            CustomThreadPool.Instance.RenderPreviewCompleteDelegate = new RenderPreviewComplete(RenderComplete);
            CustomThreadPool.Instance.RenderPreviewProgressDelegate = new RenderPreviewProgress(RenderInProgress);
        }

        /// <summary>
        /// Builds a new, unsaved project with one frame (DEFAULT_FRAME_COUNT). FullPath stays
        /// empty, so Name reports "Untitled".
        /// </summary>
        public Project(ProjectSettings settings)
            : this()
        {
            this.Version = "1.0";
            this.Editor = new Editor(DEFAULT_FRAME_COUNT);
            this.Settings = settings;
            this.GeneratePreview = true;
        }

        public void AddFrame(PictureFrame frame)
        {
            this.Editor.AddFrame(frame);
        }

        public void AddFrameAtIndex(PictureFrame frame, int index)
        {
            this.Editor.AddFrameAtIndex(frame, index);
        }

        public void AddFrames(ObservableCollectionExt<PictureFrame> frames, int index)
        {
            this.Editor.AddFrames(frames, index);
        }

        private void CreateFramesPreviews()
        {
            if (this.Editor != null)
                this.Editor.CreateFramesPreviews();
        }

        public void ShowFrame(PictureFrame pictureFrame)
        {
            this.Editor.ShowFrame(pictureFrame);
        }

        /// <summary>
        /// Requires a non-null Editor. It restores the editor's back-reference, which
        /// deserialization does not set, before subscribing so that nested hooks can reach the
        /// project.
        /// </summary>
        public override void HookChanges()
        {
            this.Editor.Project = this;
            this.Editor.PropertyChanged += new PropertyChangedEventHandler(this.EditorPropertyChanged);
            this.Editor.HookChanges();
            if (this.Settings != null)
                this.Settings.PropertyChanged += new PropertyChangedEventHandler(this.SettingsChanged);
            if (this.PlaylistEditor != null)
                this.PlaylistEditor.PropertyChanged += new PropertyChangedEventHandler(this.PlaylistEditorPropertyChanged);
        }

        /// <summary>
        /// Any property change on the editor, whatever its name, counts as an unsaved edit.
        /// </summary>
        private void EditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsModified = true;
        }

        /// <summary>
        /// Edits of the clips and of the music mark the project modified; choosing a clip or a
        /// frame in the playlist views does not.
        /// </summary>
        private void PlaylistEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Clip" || e.PropertyName == "MusicFile")
                this.IsModified = true;
        }

        /// <summary>
        /// Every settings change marks the project modified. A PartNumber change also rebuilds the
        /// frame previews, since the previews depend on it.
        /// </summary>
        private void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsModified = true;
            ProjectSettings s = sender as ProjectSettings;
            if (s != null && e.PropertyName == "PartNumber")
            {
                this.CreateFramesPreviews();
            }
        }

        /// <summary>
        /// Asks each frame to reload against the current editor. With no editor or no frame list it
        /// does nothing.
        /// </summary>
        public void Reload()
        {
            if (this.Editor != null && this.Editor.Frames != null)
            {
                foreach (PictureFrame frame in this.Editor.Frames)
                    frame.Reload(this.Editor);
            }
        }

        public void RenderComplete()
        {
            this.IsRenderingInProgress = false;
        }

        public void RenderInProgress()
        {
            this.IsRenderingInProgress = true;
        }

        /// <summary>
        /// Sets the busy flag and suppresses collection-change notifications, then pumps the
        /// dispatcher once so the UI can show the busy state before the blocking preview wait and
        /// the zip write.
        /// </summary>
        public void Save(string fullPath)
        {
            IsBusy = true;
            ObservableCollectionExt<object>._SuppressCollectionChanged = true;
            DoEvents();
            try
            {
                CheckFramesPreview();
                // Compared before FullPath is overwritten. Once the assignment runs, the
                // comparison would always be true.
                bool samePath = fullPath == this.FullPath;
                this.FullPath = fullPath;
                // Only a new archive resets ImageManager's reference state. The project's own
                // archive is read and then saved in place with zip.Save(); any other file is
                // replaced by a new archive.
                if (!File.Exists(fullPath) || !samePath)
                {
                    ImageManager.Instance.ResetReferenceState();
                    // we need to create a new zip archive
                    using (ZipFile zip = new ZipFile())
                    {
                        Save(zip);
                        zip.Save(fullPath);
                    }
                }
                else
                {
                    // we need to update the zip file
                    using (ZipFile zip = ZipFile.Read(fullPath))
                    {
                        Save(zip);
                        zip.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                // IsBusy is cleared before the exception propagates. The finally block clears it
                // again and re-enables collection notifications on every path.
                throw ex;
            }
            finally
            {
                // Forces a collection after the archive is written, while busy is still set.
                GC.Collect();
                IsBusy = false;
                ObservableCollectionExt<object>._SuppressCollectionChanged = false;
            }
        }

        /// <summary>
        /// Fills an open archive in a fixed order: current canvas data, frame images, pruning of
        /// unreferenced images, project.xml, then imageManager.xml. The ImageManager state is
        /// serialized after SaveImages and RemoveUnuseImages have run.
        /// </summary>
        void Save(ZipFile zip)
        {
            if (this.Editor != null && this.Editor.ActualFrame != null && this.Editor.ActualBitLayer != null)
            {
                // Copies the active layer's working data into the active frame's own layer, so
                // strokes still on the canvas are part of what SaveImages writes.
                this.Editor.ActualFrame.BitLayer.TempData = this.Editor.ActualBitLayer.TempData;
            }
            
            SaveImages(zip);
            RemoveUnuseImages(zip);
            DoEvents();
            // DotNetZip's AddEntry rejects a name already in the archive. An archive being updated
            // in place therefore needs UpdateEntry. If serialization fails, the byte array is null
            // and an error box has already been shown.
            if (zip.Any(entry => entry.FileName.EndsWith(FILE_ENTRY_PROJECT)))
                zip.UpdateEntry(FILE_ENTRY_PROJECT, this.GetProjectXMLStream());
            else
                zip.AddEntry(FILE_ENTRY_PROJECT, this.GetProjectXMLStream());

            DoEvents();
            // project.xml is always present by this point, so this takes the UpdateEntry branch.
            // UpdateEntry adds imageManager.xml when it is missing and replaces it otherwise.
            if (zip.Any(entry => entry.FileName.EndsWith(FILE_ENTRY_PROJECT)))
                zip.UpdateEntry("images/imageManager.xml", GetImageManagerXMLStream(ImageManager.Instance));
            else
                zip.AddEntry("images/imageManager.xml", GetImageManagerXMLStream(ImageManager.Instance));

            DoEvents();
        }

        /// <summary>
        /// Blocks the UI thread, pumping the dispatcher every 250 ms, until
        /// Editor.FramePreviewRenderLeft is zero and previewCreated is set. previewCreated is set
        /// by the active frame's preview callback, or at once when there is no active frame or no
        /// canvas to render from.
        /// </summary>
        public void CheckFramesPreview()
        {
            if (this.Editor != null && this.Editor.Frames != null)
            {
                // With no active frame there is no preview to wait for.
                bool previewCreated = this.Editor.ActualFrame == null;
                if (!previewCreated)
                {
                    if (this.Editor != null && this.Editor.DrawingCanvas != null)
                    {
                        // Clearing the selection and refreshing draws the canvas without selection
                        // marks before the active frame's preview is rendered from it.
                        this.Editor.DrawingCanvas.UnselectAll();
                        this.Editor.DrawingCanvas.RefreshCanvas();
                        PictureFrame actualFrame = this.Editor.ActualFrame;
                        actualFrame.CreatePreview(new Action<CustomThreadPool.TaskStatus>((st) =>
                        {
                            // The callback writes the captured local that the loop below reads, so
                            // the loop ends only after this callback has run.
                            previewCreated = true;
                        }));
                    }
                    else
                    {
                        previewCreated = true;
                    }
                }

                // The loop body runs at least once. Each pass pumps the dispatcher so that pending
                // preview work and callbacks on the UI thread can complete, then sleeps 250 ms
                // before checking again.
                do
                {
                    Project.DoEvents();
                    Thread.Sleep(250);
                } while (this.Editor.FramePreviewRenderLeft>0 || !previewCreated);

                Console.WriteLine("while End");
            }
        }

        private void SaveImages(ZipFile zipFile)
        {
            // Writes the images of every frame in the editor's list into the archive.
            // RemoveUnuseImages, called next, then prunes against the ImageManager's state.
            PictureFrame.SaveImages(zipFile, this.Editor.Frames.ToList(), true, null);
        }

        /// <summary>
        /// Serializes the ImageManager singleton straight into an output stream. Failures are shown
        /// in a message box and not rethrown.
        /// </summary>
        private void SaveImageManager(ZipOutputStream zipOutputStream)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ImageManager));
                xmlSerializer.Serialize(zipOutputStream, ImageManager.Instance);
            }
            catch (Exception ex)
            { System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n" +
                    "------------------------------------------------------------------------" + "\n" +
                    "Project:SaveImageManager" + "\n" + ex.Message + "\n" +
                    "------------------------------------------------------------------------" + "\n", TELREVIO.Core.Strings.error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);}
        }

        private void RemoveUnuseImages(ZipFile zip)
        {
            ImageManager.Instance.RemoveUnuseImages(zip);
        }

        /// <summary>
        /// Serializes the whole project into a zip output stream. IsModified is cleared only if
        /// serialization succeeds. Errors are shown and swallowed.
        /// </summary>
        private void Save(ZipOutputStream zipOutputStream)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project));
                xmlSerializer.Serialize(zipOutputStream, this);
                this.IsModified = false;
            }
            catch (Exception ex)
            { System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n" +
                    "------------------------------------------------------------------------" + "\n" +
                    "Project:Save" + "\n" + ex.Message + "\n" +
                    "------------------------------------------------------------------------" + "\n", TELREVIO.Core.Strings.error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Serializes the project to a byte array for Save(ZipFile) and clears IsModified. On
        /// failure it shows the error and returns null instead of throwing, so the caller
        /// continues.
        /// </summary>
        private byte[] GetProjectXMLStream()
        {
            try
            {
                MemoryStream projectMemoryStream = new MemoryStream();
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project));
                xmlSerializer.Serialize(projectMemoryStream, this);
                this.IsModified = false;
                return projectMemoryStream.ToArray();
            }
            catch (Exception ex)
            { System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n" +
                    "------------------------------------------------------------------------" + "\n" +
                    "Project:GetProjectXMLStream" + "\n" + ex.Message + "\n" +
                    "------------------------------------------------------------------------" + "\n", TELREVIO.Core.Strings.error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Same scheme as GetProjectXMLStream for the ImageManager. It also clears IsModified on
        /// success, even though only the image state is serialized.
        /// </summary>
        private byte[] GetImageManagerXMLStream(ImageManager imageManager)
        {
            try
            {
                MemoryStream projectMemoryStream = new MemoryStream();
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ImageManager));
                xmlSerializer.Serialize(projectMemoryStream, imageManager);
                this.IsModified = false;
                return projectMemoryStream.ToArray();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n" +
                   "------------------------------------------------------------------------" + "\n" +
                   "Project:GetImageManagerXMLStream" + "\n" + ex.Message + "\n" +
                   "------------------------------------------------------------------------" + "\n", TELREVIO.Core.Strings.error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Order matters here. The project XML is read first, because the frames and their Ids come
        /// from it. Next the ImageManager is loaded. Only then can each frame's bit layer be looked
        /// up in the archive by Id. If project.xml fails to deserialize, the result is null.
        /// </summary>
        public static Project Open(string fullPath)
        {
            DoEvents();
            Project project = null;
            using (ZipFile zipFile = ZipFile.Read(fullPath))
            {
                MemoryStream stream = new MemoryStream();
                ZipEntry zipEntry = zipFile[FILE_ENTRY_PROJECT];
                zipEntry.Extract(stream);
                // Extract leaves the stream position at the end, so it is rewound before
                // deserializing.
                stream.Seek(0, SeekOrigin.Begin);
                project = LoadProject(stream);
                if (project != null)
                {
                    project.FullPath = fullPath;
                }
                else
                {
                    return null;
                }

                // A fresh stream is used for the second entry, so the project bytes cannot be
                // mixed into the ImageManager input.
                stream = new MemoryStream();
                zipEntry = zipFile["images/imageManager.xml"];
                zipEntry.Extract(stream);
                stream.Seek(0, SeekOrigin.Begin);
                ImageManager.LoadManager(stream);

                if (project.Editor.Frames != null)
                {
                    foreach (PictureFrame frame in project.Editor.Frames)
                    {
                        // Each frame's layer is taken from the still-open archive. This must run
                        // inside the using block, before the ZipFile is disposed.
                        frame.BitLayer = ImageManager.Instance.GetBitLayerImageFromZip(zipFile, frame.Id);
                    }
                }
            }
            // Runs after the archive is closed, so it works only on data that has already been
            // extracted. The Frames.Count check below also relies on a non-null frame list.
            project.Editor.AfterSerializerLoad();
            // A project saved with no pictures opens with one empty picture, as a new one does.
            if (project.Editor.Frames.Count == 0)
                project.AddFrame(new PictureFrame());

            return project;
        }

        /// <summary>
        /// PictureFrame.ResetValues runs before deserialization, which constructs the frames. A
        /// failure shows a message box and returns null, and Open returns null in turn.
        /// </summary>
        private static Project LoadProject(MemoryStream stream)
        {
            PictureFrame.ResetValues();
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(Project));
                return (Project)xmlSerializer.Deserialize(stream);
            }
            catch (Exception ex)
            { System.Windows.Forms.MessageBox.Show(TELREVIO.Core.Strings.unknown + "\n" +
                    "------------------------------------------------------------------------" + "\n" +
                    "LoadProject" + "\n" + ex.Message + "\n" +
                    "------------------------------------------------------------------------" + "\n", TELREVIO.Core.Strings.error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return null;
            }
        }

        #region IO

        /// <summary>
        /// Delegates to the Editor, which inserts frames read from fullPath at index under
        /// newFrameName.
        /// </summary>
        public void ImportFrames(string fullPath, int index, string newFrameName)
        {
            this.Editor.ImportFrames(fullPath, index, newFrameName);
        }

        /// <summary>
        /// Delegates to the Editor, which writes the given frames to fullPath.
        /// </summary>
        public void ExportFrames(List<PictureFrame> frames, string fullPath)
        {
            this.Editor.ExportFrames(frames, fullPath);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern: releases owned objects and suppresses finalization, since
        /// cleanup has already run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. The editor handler is removed in both
        /// paths. Only the disposing path clears the shared pool and disposes and nulls the editor,
        /// playlist editor and settings.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (this.Editor != null)
                    this.Editor.PropertyChanged -= new PropertyChangedEventHandler(this.EditorPropertyChanged);

                if (disposing)
                {
                    // The pool is the process-wide singleton, so clearing it drops every queued
                    // task, not only this project's previews.
                    CustomThreadPool.Instance.ClearPool();

                    if (this.editor != null)
                    {
                        this.editor.Dispose();
                        this.editor = null;
                    }
                    if (this.playlistEditor != null)
                    {
                        this.playlistEditor.Dispose();
                        this.playlistEditor = null;
                    }
                    if (this.settings != null)
                    {
                        this.settings.Dispose();
                        this.settings = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion        
    }
}
