/*
 * Holds the frames of a picture project and keeps one of them active on a shared DrawingCanvas,
 * switching canvas delegates, images and events whenever the active frame changes. Frames are
 * added, inserted, imported, deleted and exported through the editor, which hooks each frame's
 * PropertyChanged so any frame edit marks the canvas changed. Preview rendering runs through each
 * frame's CreatePreview callback and reports progress on the UI dispatcher. Zoom is kept as a
 * factor from 1 to 10 by the step methods, and the editor disposes its frames and layers when
 * disposed.
 */
using DrawToolsLib;
using DrawToolsLib.ImageManagment;
using PelneTia.Controls;
using PelneTia.Controls.ControlProperty;
using PelneTia.Models;
using PelneTia.Models.ThreadPool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace PelneTia.Models
{
    public class Editor : TELREVIO.Manager.Entities.BaseObject, IDisposable
    {
        /// <summary>
        /// Set once Dispose(bool) has run, so later calls do nothing.
        /// </summary>
        bool disposed = false;
        public delegate void LoadEditorLayout();
        public delegate void SaveEditorLayout();

        /// <summary>
        /// Raised after a non-null frame became active; BeforeFrameChange is raised earlier, while
        /// the previous frame is still active.
        /// </summary>
        public event EventHandler FrameChange;
        public event EventHandler BeforeFrameChange;
        [XmlIgnore]
        public DrawingCanvas.PropertyChangeHandler PropertyChangeHandlerDelegate {
            get { return DrawingCanvas.PropertyChangeHandlerDelegate; }
            set { DrawingCanvas.PropertyChangeHandlerDelegate = value; }
        }
        private Canvas imageDisplayCanvas;
        [XmlIgnore]
        public Canvas ImageDisplayCanvas
        {
            get { return imageDisplayCanvas; }
            set
            {
                imageDisplayCanvas = value;
                OnPropertyChanged("Frames");
            }
        }
        /// <summary>
        /// Static, so it is shared by every Editor instance.
        /// </summary>
        public static bool IsAutoRefresh { get; set; }
        [XmlIgnore]
        public SaveEditorLayout SaveLayoutDelegate { get; set; }
        [XmlIgnore]
        public LoadEditorLayout LoadLayoutDelegate { get; set; }
        private ObservableCollectionExt<PictureFrame> frames;
        [XmlArray("Frames")]
        [XmlArrayItem("Frame")]
        public ObservableCollectionExt<PictureFrame> Frames
        {
            // Created on first read, so callers and the serializer never get null.
            get
            {
                if (frames == null)
                {
                    frames = new ObservableCollectionExt<PictureFrame>();
                }
                return frames;
            }
            set
            {
                frames = value;
                OnPropertyChanged("Frames");
            }
        }
        private PictureFrame actualFrame;
        [XmlIgnore]
        public PictureFrame ActualFrame
        {
            // When nothing is active yet, the first frame is picked lazily. It reads the field, so
            // an empty editor does not create the collection here.
            get
            {
                if (actualFrame == null)
                    if (frames != null && frames.Count > 0 )
                        actualFrame = frames.ElementAt(0);
                return actualFrame;
            }
            set
            {
                // A disposed or orphaned previous frame is dropped, so the leaving steps below are
                // skipped for it.
                if (Frames.Count == 0 || (actualFrame != null && actualFrame.IsDisposed))
                {
                    actualFrame = null;
                }
                // The leaving frame is deselected and deactivated, and the tool is reset to
                // Selection, before listeners hear BeforeFrameChange. Collection-changed
                // notifications stay suppressed until the end of the setter.
                if ( actualFrame != null)
                {
                    drawingCanvas.UnselectAll();
                    drawingCanvas.RefreshCanvas();
                    ObservableCollectionExt<object>._SuppressCollectionChanged = true;
                    actualFrame.IsActiveBitLayer = false;
                    drawingCanvas.ResetCanvasChangeInfo();
                    drawingCanvas.Tool = ToolType.Selection;
                    if (actualFrame.Canvas != null)
                        actualFrame.Canvas.IsActiveCanvas = false;
                    RaiseBeforeFrameChange();
                }
                // The old frame stops notifying the editor and gives up its image, keeping only
                // raw data, so inactive frames keep no image in memory.
                if (actualFrame != null)
                {
                    UnHookFrameChanges(this.ActualFrame);
                    actualFrame.DestroyImageAndStoreRawData();
                }
                actualFrame = value;

                if (actualFrame != null)
                {
                    // The new active frame is hooked again, as the frame left before was unhooked
                    // above.
                    HookFrameChanges(actualFrame);
                    actualFrame.CreateImage();
                    ActualBitLayer = actualFrame.BitLayer;
                    ActualFramePreview = actualFrame.PreviewFrame;
                }

                // FrameChange fires only for a non-null frame. The canvas delegates are rebound
                // afterwards, so they point at the new frame.
                OnPropertyChanged("ActualFrame");
                if (FrameChange != null && value != null) FrameChange(this, new EventArgs());
                SetCanvasChangeHandlers();
                
                // drawingCanvas is used here without a null check, so the canvas must be set
                // before a frame is activated or cleared.
                if (actualFrame != null)
                {
                    // Images of every other frame are destroyed, leaving only the active one
                    // loaded.
                    ClearNonUsagePreviews();
                    actualFrame.IsActiveBitLayer = false;
                    drawingCanvas.Tool = ToolType.Selection;
                    actualFrame.Canvas.IsActiveCanvas = true;
                }
                else
                {
                    ActualBitLayer = null;
                    ActualFramePreview = null;
                    // With no frame the canvas shows no shapes.
                    drawingCanvas.ChangeShapes(new VisualCollection(drawingCanvas), 0, new GraphicsCounter());
                }

                // Change info is reset after the switch, so loading the new frame does not count
                // as an edit.
                drawingCanvas.ResetCanvasChangeInfo();
                ObservableCollectionExt<object>._SuppressCollectionChanged = false;
            }
        }
        private WriteableBitmapLite actualBitLayer;
        [XmlIgnore]
        [Browsable(false)]
        public WriteableBitmapLite ActualBitLayer
        {
            get { return actualBitLayer; }
            set {
                actualBitLayer = value;
                OnPropertyChanged("ActualBitLayer");
            }
        }
        private WriteableBitmapLite actualFramePreview;
        [XmlIgnore]
        [Browsable(false)]
        public WriteableBitmapLite ActualFramePreview
        {
            get { return actualFramePreview; }
            set
            {
                actualFramePreview = value;
                OnPropertyChanged("ActualFramePreview");
            }
        }
        private bool isBitmapToolUsing;
        [XmlIgnore]
        public bool IsBitmapToolUsing {
            get { return isBitmapToolUsing; }
            set { 
                isBitmapToolUsing = value;
                OnPropertyChanged("IsBitmapToolUsing");
            }
        }
        private object editingObject;
        [XmlIgnore]
        public object EditingObject
        {
            get{return editingObject;}
            set{
                editingObject = value;
                OnPropertyChanged("EditingObject");
            }
        }
        private float zoomIndex;
        [XmlIgnore]
        public float ZoomIndex
        {
            get { return zoomIndex; }
            set
            {
                zoomIndex = value;
                OnPropertyChanged("ZoomIndex");
            }
        }
        /// <summary>
        /// Setting the canvas rebinds its delegates to the current active frame.
        /// </summary>
        private DrawingCanvas drawingCanvas;
        [XmlIgnore]
        public DrawingCanvas DrawingCanvas
        {
            get { return drawingCanvas; }
            set { 
                drawingCanvas = value;
                SetCanvasChangeHandlers();
            }
        }
        private Project project;
        [XmlIgnore]
        public Project Project
        {
            get { return project; }
            set{project = value;}
        }

        [XmlIgnore]
        public int FramePreviewRenderLeft;

        public Editor()
        {
            zoomIndex = 1f;
            FramePreviewRenderLeft = 0;
        }
        /// <summary>
        /// PictureFrame.ResetValues runs before the frames are created. With no canvas yet, none of
        /// them is made active through the setter; the getter falls back to the first.
        /// </summary>
        public Editor(int frameCount): this()
        {
            PictureFrame.ResetValues();
            for (int i = 0; i < frameCount; i++)
            {
                AddFrame(new PictureFrame());
            }
        }

        /// <summary>
        /// For bitmap tools the running stroke is interrupted and the bit layer deactivated. Under
        /// Selection only the flag is cleared, and other tools leave everything untouched.
        /// </summary>
        public void CancelBitmapOperation()
        {
            if (DrawingCanvas == null)
                return;
            switch (DrawingCanvas.Tool)
            {
                case ToolType.Brush:
                case ToolType.EraserBrush:
                case ToolType.Bucket:                
                case ToolType.Pipette:
                case ToolType.LineCircle:
                case ToolType.CenterCircle:
                    IsBitmapToolUsing = false;
                    if (ActualFrame != null)
                        ActualFrame.IsActiveBitLayer = false;
                    DrawingCanvas.InterupWork();
                    DrawingCanvas.RefreshCanvas();
                    break;
                case ToolType.Selection:
                    if(IsBitmapToolUsing)
                        IsBitmapToolUsing = false;
                    break;
            }
        }

        /// <summary>
        /// Frames are compared by Id. For every frame but the active one, its preview, the images
        /// of its picture shapes and its bit layer image are destroyed. This needs actualFrame to
        /// be non-null; the setter only calls it then.
        /// </summary>
        private void ClearNonUsagePreviews()
        {
            foreach (PictureFrame frame in Frames)
            {
                if (frame.Id != actualFrame.Id)
                {
                    if(frame.PreviewFrame.Image!=null)
                    {
                        Console.WriteLine("Frame: " + frame.Name + " ma Obrazok");
                        frame.PreviewFrame.DestroyImage();
                    }
                    if (frame.Canvas.GraphicsList != null)
                    {
                        foreach (GraphicsBase gb in frame.Canvas.GraphicsList)
                        {
                            GraphicsPicture gp = gb as GraphicsPicture;
                            if (gp != null && gp.Image.Image != null)
                            {
                                Console.WriteLine("Shape: " + gp.Name + " ma Obrazok");
                                gp.Image.DestroyImage();
                            }
                        }
                    }
                    if (frame.BitLayer.Image!=null)
                    {
                        Console.WriteLine("Shape: " + frame.Name + " ma BitLayer");
                        frame.BitLayer.DestroyImage();
                    }
                }
            }
        }
        private void SetCanvasChangeHandlers()
        {
            if (drawingCanvas != null)
            {
                // The thumbnail, render and shape-list delegates are bound to the active frame's
                // methods. The edit-object and message delegates do not depend on a frame.
                if (ActualFrame != null)
                {
                    drawingCanvas.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(ActualFrame.RefreshThumbnail);
                    drawingCanvas.RenderShapeDelegate = new DrawingCanvas.RenderSelectedShape(ActualFrame.Render);
                    drawingCanvas.GraphicsListChangeDelegate = new DrawingCanvas.GraphicsListChange(ActualFrame.Canvas.RefreshShapeList);
                
                }
                drawingCanvas.EditObjectDelegate = new DrawingCanvas.EditObject(SetEditingObject);
                drawingCanvas.SetMessageDelegate = MessageManager.Instance.SetMessage;
            }
        }
        /// <summary>
        /// Vypocita a ulozi do kazdeho framu jeho preview
        /// </summary>
        public void CreateFramesPreviews()
        {
            CreateFramesPreviews(Frames);

        }
        public void CreateFramesPreviews(IList<PictureFrame> frames)
        {
            if (frames != null)
            {
                int frameCount = frames.Count;
                int framePreviewsCompleteCount = 0;
                int i = 0;
                // The pool is cleared before new preview jobs are queued.
                CustomThreadPool.Instance.ClearPool();
                foreach (PictureFrame frame in frames)
                {
                    frame.IsRenderingPreview = true;
                   
                    MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.msgRenderPreviewLoading 
                        + " " 
                        + ++i + "/" 
                        + frameCount);
                    // The callback marshals to the dispatcher, so the shared counters are touched
                    // only on the UI thread. frameCount is read again on each callback, so the
                    // total follows frames added in the meantime. Example: with 3 frames, the
                    // second callback shows 2/3 and leaves FramePreviewRenderLeft at 1; the third
                    // clears the message.
                    frame.CreatePreview((status) =>
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            frameCount = frames.Count;
                            MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.msgRenderPreview + " " + ++framePreviewsCompleteCount + "/" + frameCount);
                            if (frameCount == framePreviewsCompleteCount)
                            {
                                MessageManager.Instance.SetMessage("");
                            }
                            frame.IsRenderingPreview = false;
                            FramePreviewRenderLeft = frameCount - framePreviewsCompleteCount;
                        }));
                    }
                    );
                }
            }
        }
        public void RaiseBeforeFrameChange()
        {
            if (BeforeFrameChange != null) 
                BeforeFrameChange(this,new EventArgs());
        }
        public void SetEditingObject(object editingObject)
        {
            this.EditingObject = editingObject;
        }
        public void SaveDockLayout()
        {
            if (SaveLayoutDelegate != null)
                SaveLayoutDelegate();
        }
        public void LoadDockLayout()
        {
            if (LoadLayoutDelegate != null)
                LoadLayoutDelegate();
        }

        /// <summary>
        /// Steps by 0.2 up to a cap of 10. From 9.8 it reaches 10.0, and from 9.9 it is set to 10.
        /// </summary>
        public void ZoomIn()
        {
            if (ZoomIndex <= 9.8)
            {
                ZoomIndex += 0.2f;
            }
            else
            {
                ZoomIndex = 10;
            }
        }
        /// <summary>
        /// Steps by 0.2 down to a floor of 1. From 1.1, or from a factor below 1 set by SetZoom, it
        /// jumps to 1.
        /// </summary>
        public void ZoomOut()
        {
            if (ZoomIndex >= 1.2)
            {
                ZoomIndex -= 0.2f;
            }
            else
            {
                ZoomIndex = 1;
            }
        }
        /// <summary>
        /// The percentage is inverted into a factor: 200 gives 0.5, 50 gives 2, 10 gives 10 and
        /// 1000 gives 0.1. Values outside 10–1000 are ignored.
        /// </summary>
        public void SetZoom(int zoomPercent)
        {
            if (zoomPercent >= 10 && zoomPercent <= 1000) 
                ZoomIndex =100f/zoomPercent;
        }
        private void InitFrame(PictureFrame frame)
        {
            HookFrameChanges(frame);

            OnPropertyChanged("Frames");


            frame.Editor = this;
            // A frame added to an editor left with none becomes active through the setter, so the
            // canvas shows it. Before a canvas exists the getter returns the first frame.
            if (actualFrame == null && drawingCanvas != null)
                ActualFrame = frame;
        }
        /// <summary>
        /// A null frame still goes into the collection, but InitFrame then dereferences it.
        /// </summary>
        public void AddFrame(PictureFrame frame)
        {
            if(frame !=null)
                frame.Editor = this;
            Frames.Add(frame);
            InitFrame(frame);
        }
        public void AddFrameAtIndex(PictureFrame frame, int index)
        {
            // A negative index appends at the end.
            if(index<0)
                index = Frames.Count;
            // The new frame is named from the active frame's name.
            if(ActualFrame !=null)
                frame.GenerateNewName(ActualFrame.Name);
            Frames.Insert(index, frame);
            InitFrame(frame);
        }
        /// <summary>
        /// Frames are inserted one after another from index, keeping their order: A and B at index
        /// 2 end up at 2 and 3. This neither hooks the frames nor sets their Editor; ImportFrames
        /// does that first through AfterSerializerLoad.
        /// </summary>
        public void AddFrames(ObservableCollectionExt<PictureFrame> frames,int index)
        {
            if(index<0)
                index = Frames.Count;
            foreach(PictureFrame frame in frames)
            {
               Frames.Insert(index++,frame);               
            }
            OnPropertyChanged("Frames");
            if (actualFrame == null && drawingCanvas != null && frames.Count > 0)
                ActualFrame = frames[0];
        }

        /// <summary>
        /// index selects the frame shown afterwards among the remaining frames; an index past the
        /// end shows null, which clears the canvas.
        /// </summary>
        internal void DeleteFrames(List<PictureFrame> selectedFrames, int index)
        {
            if (selectedFrames == null || selectedFrames.Count == 0)
                return;

            // The whole list is handed to the collection's Remove.
            Frames.Remove(selectedFrames);
            // The deleted frames give up their pictures and are freed.
            foreach (PictureFrame frame in selectedFrames)
            {
                frame.RemoveReferences();
                frame.Dispose();
            }
            // Clearing the field directly skips the leaving steps of the setter, which a disposed
            // frame no longer supports.
            if (actualFrame.IsDisposed) actualFrame = null;
            ShowFrame(index);

            // A collection is forced so memory held by the freed frames is reclaimed now.
            GC.Collect();
            OnPropertyChanged("Frames");
        }

        /// <summary>
        /// Nothing is hooked at editor level; frame subscriptions are made per frame through
        /// HookFrameChanges.
        /// </summary>
        public override void HookChanges()
        {
        }
        public void AfterSerializerLoad()
        {
            AfterSerializerLoad(Frames);
        }
        /// <summary>
        /// Deserialized or imported frames get the back-reference and change hooks, which
        /// deserialization does not set here.
        /// </summary>
        public void AfterSerializerLoad(ObservableCollectionExt<PictureFrame> frames)
        {
            foreach (PictureFrame frame in frames)
            {
                HookFrameChanges(frame);
                frame.Editor = this;
            }
        }
        /// <summary>
        /// Hooks a frame once, however often it is called.
        /// </summary>
        private void HookFrameChanges(PictureFrame frame)
        {
            // Removing before adding keeps a single subscription even when a frame is hooked
            // again.
            frame.PropertyChanged -= PicturePropertyChanged;
            frame.PropertyChanged += PicturePropertyChanged;
            frame.HookChanges();
        }
        private void UnHookFrameChanges(PictureFrame frame)
        {
            frame.PropertyChanged -= PicturePropertyChanged;
            frame.UnHookChanges();
        }
        /// <summary>
        /// Any property change of a hooked frame marks the canvas changed and raises "Frame" on the
        /// editor.
        /// </summary>
        private void PicturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DrawingCanvas != null)
                DrawingCanvas.CanvasChanged();
            OnPropertyChanged("Frame");
        }

        internal void ShowFrame(PictureFrame pictureFrame)
        {
            // The frame is made active first and loaded afterwards, only if it is not loaded yet.
            ActualFrame = pictureFrame;
            if ( pictureFrame != null && !pictureFrame.IsLoaded)
            {
                pictureFrame.Load();
            }
        }

        private void ShowFrame(int index)
        {
            // A negative index shows nothing, leaving the current state as it is.
            if (index > -1 && Frames != null)
                ShowFrame(Frames.ElementAtOrDefault(index));
        }

        /// <summary>
        /// Imported frames are hooked, inserted at index and given previews. Unlike
        /// CreateFramesPreviews, this neither clears the thread pool nor updates
        /// FramePreviewRenderLeft.
        /// </summary>
        internal void ImportFrames(string fullPath,int index,string newFrameName)
        {
            ObservableCollectionExt<PictureFrame> frames = PictureFrame.ImportFrames(fullPath, newFrameName, this);
            AfterSerializerLoad(frames);
            AddFrames(frames, index);
            // Lets the UI process pending work before preview rendering is queued.
            Project.DoEvents();
            int frameCount = frames.Count;
            int framePreviewsCompleteCount = 0;
            int i = 0;
            foreach (PictureFrame frame in frames)
            {
                frame.IsRenderingPreview = true;
                MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.msgRenderPreviewLoading
                        + " "
                        + ++i + "/"
                        + frameCount);
                frame.CreatePreview((status) =>
                {
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        frameCount = frames.Count;
                        MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.msgRenderPreview + " " + ++framePreviewsCompleteCount + "/" + frameCount);

                        if (frameCount == framePreviewsCompleteCount)
                        {
                            MessageManager.Instance.SetMessage("");
                        }
                        frame.IsRenderingPreview = false;
                    }));
                }
                );
            }
        }

        internal void ExportFrames(List<PictureFrame> frames, string fullPath)
        {
            if (frames != null)
            {
                // Each frame is reloaded for this editor before export, yielding to the UI between
                // frames. A null list still reaches PictureFrame.ExportFrames.
                foreach (PictureFrame frame in frames)
                {
                    frame.Reload(this);
                    Project.DoEvents();
                }
            }
            PictureFrame.ExportFrames(frames, fullPath);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Frames, the active frame and both bitmap layers are disposed, and the other references
        /// are dropped. Only the first call does the work.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (PictureFrame frame in Frames)
                    {
                        if (frame != null)
                            frame.Dispose();
                            frames = null;
                    }
                    if (actualFrame != null)
                    {
                        actualFrame.Dispose();
                        actualFrame = null;
                    }
                    if (actualBitLayer != null)
                    {
                        actualBitLayer.Dispose();
                        actualBitLayer = null;
                    }
                    if (actualFramePreview != null)
                    {
                        actualFramePreview.Dispose();
                        actualFramePreview = null;
                    }
                    if (editingObject != null)
                    {
                        editingObject = null;
                    }
                    if (drawingCanvas != null)
                    {
                        drawingCanvas = null;
                    }
                    if (project != null)
                    {
                        project = null;
                    }
                }

                disposed = true;
            }
        }
    }
}
