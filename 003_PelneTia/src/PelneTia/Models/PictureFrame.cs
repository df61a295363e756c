using DrawToolsLib;
using DrawToolsLib.ImageManagment;
using Ionic.Zip;
using PelneTia.Controls.ControlProperty;
using PelneTia.Models.ThreadPool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using TELREVIO.Entities;

namespace PelneTia.Models
{
    /// <summary>
    /// One picture of the blade: the shapes and background of its Canvas, the pixel layer
    /// (BitLayer) and the ring image made from them for the blade (PreviewFrame), whose raw data
    /// are the bytes written to the device. A clip holds light copies of the frames it shows; they
    /// share the canvas, the bit layer and the preview with their frame. In the project file the
    /// frame is an element of project.xml; its bit layer is bitLayers/&lt;Id&gt;.png and its
    /// pictures are images/&lt;name&gt;, written by SaveImages.
    /// </summary>
    public class PictureFrame : TELREVIO.Manager.Entities.BaseObject, IDisposable
    {
        /// <summary>
        /// The frames in a frames file (.nmdf): a zip like the project file, with this entry for
        /// the frames, images/&lt;name&gt; for their pictures and bitLayers/&lt;Id&gt;.png for their bit
        /// layers.
        /// </summary>
        public const string FILE_ENTRY_FRAMES = "frames.xml";

        /// <summary>
        /// Side of the square the frame is drawn in, in pixels: the round display of the blade,
        /// centred in it.
        /// </summary>
        public const int CANVAS_SIZE = 512;

        /// <summary>
        /// Side of the thumbnail in the frame lists, in pixels.
        /// </summary>
        const int THUMBNAIL_SIZE = 64;

        const string DEFAULT_NAME = "Picture";

        /// <summary>
        /// Matches the characters a frame name must not hold: those not allowed in a file name.
        /// </summary>
        public static readonly Regex InvalidFileRegex = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");

        /// <summary>
        /// A name ending in a number: the text before it (without the blanks) and the number.
        /// </summary>
        static readonly Regex NumberedName = new Regex(@"^(.*?)\s*(\d+)$");

        // The last Id and the last name number handed out. Every Id and name a frame gets, also
        // from a file, moves them on, so new frames never take the Id or name of another.
        static long lastId;
        static int lastNameNumber;

        static XmlSerializer framesSerializer;

        private bool isDisposed;
        private bool isLoaded;
        private bool isCopy;
        private bool isHooked;
        private bool isActiveBitLayer;
        private bool isRefreshingThumbnail;
        private bool isLoadingImages;
        private long id;
        private string name;
        private int pictureHashCode;
        private Color backgroundColor;
        private FrameCanvas canvas;
        private WriteableBitmapLite bitLayer;
        private WriteableBitmapLite previewFrame;
        private GraphicsCounter graphicsCounter;
        private List<PictureFrame> pictureFrameCopies;

        // Previews are rendered off the UI thread, possibly several of one frame at once; only a
        // render newer than the one shown is taken.
        private readonly object previewLock = new object();
        private long previewVersion;
        private long shownPreviewVersion;

        #region Constructors

        /// <summary>
        /// A new empty frame with the next Id and name. Cheap, as XmlSerializer makes one for
        /// every frame it reads; the bit layer is made when it is first needed.
        /// </summary>
        public PictureFrame()
        {
            Id = ++lastId;
            Name = DEFAULT_NAME + " " + ++lastNameNumber;
            pictureHashCode = GetHashCode();
            backgroundColor = Colors.Black;
            canvas = new FrameCanvas();
            previewFrame = new WriteableBitmapLite();
            graphicsCounter = new GraphicsCounter();
            pictureFrameCopies = new List<PictureFrame>();
        }

        /// <summary>
        /// A new empty frame; with createImages its images are made at once, ready to be shown.
        /// </summary>
        public PictureFrame(bool createImages)
            : this()
        {
            if (createImages)
                CreateImage();
        }

        /// <summary>
        /// A copy of source with its Id, name and picture id. A light copy (deep false), as clips
        /// hold, shares the canvas, bit layer, preview and shape counter with source. A deep copy is
        /// independent: its own canvas with copies of the shapes, its own bit layer, preview and
        /// shape counter.
        /// </summary>
        public PictureFrame(PictureFrame source, bool deep)
        {
            id = source.id;
            name = source.name;
            pictureHashCode = source.pictureHashCode;
            backgroundColor = source.backgroundColor;
            editor = source.editor;
            pictureFrameCopies = new List<PictureFrame>();
            if (deep)
            {
                canvas = new FrameCanvas(source.Canvas);
                bitLayer = new WriteableBitmapLite(source.BitLayer);
                previewFrame = new WriteableBitmapLite(source.PreviewFrame);
                graphicsCounter = new GraphicsCounter(source.GraphicsCounter);
            }
            else
            {
                isCopy = true;
                isLoaded = source.isLoaded;
                canvas = source.Canvas;
                bitLayer = source.BitLayer;
                previewFrame = source.PreviewFrame;
                graphicsCounter = source.GraphicsCounter;
            }
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public long Id
        {
            get { return id; }
            set
            {
                id = value;
                if (id > lastId)
                    lastId = id;
            }
        }

        /// <summary>
        /// Unique in the editor: clip frames are linked to their frame by name.
        /// </summary>
        [ReadOnly(true)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                Match match = NumberedName.Match(name ?? string.Empty);
                int number;
                if (match.Success && int.TryParse(match.Groups[2].Value, out number) && number > lastNameNumber)
                    lastNameNumber = number;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The name of the picture on the device.
        /// </summary>
        [Browsable(false)]
        public int PictureHashCode
        {
            get { return pictureHashCode; }
            set { pictureHashCode = value; }
        }

        /// <summary>
        /// The colour behind the background picture, the bit layer and the shapes.
        /// </summary>
        [Editor(typeof(DrawToolsLib.ColorManager.CustomColorPickerTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TELREVIO.Core.LocalizedDisplayName("propertyBackgroundColor")]
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// The file of the background picture, chosen in the property grid. The picture is loaded
        /// through the ImageManager into the canvas, which keeps its image reference; its bytes go
        /// to images/ of the project file, so this path is not part of the XML.
        /// </summary>
        [XmlIgnore]
        [TELREVIO.Core.LocalizedDisplayName("propertyBackgroundImage")]
        [Editor(typeof(PelneTia.Classes.FileChooserEditor), typeof(PelneTia.Classes.FileChooserEditor))]
        public string BackgroundImage
        {
            get { return Canvas.ImageReference != null ? Canvas.ImageReference.ImagePath : null; }
            set { Canvas.CanvasImage = ImageManager.Instance.LoadWriteableImage(value, Id, Canvas); }
        }

        [Browsable(false)]
        public FrameCanvas Canvas
        {
            get { return canvas; }
            set
            {
                if (canvas != null && isHooked)
                    canvas.PropertyChanged -= CanvasPropertyChanged;
                canvas = value;
                if (canvas != null && isHooked)
                    canvas.PropertyChanged += CanvasPropertyChanged;
            }
        }

        /// <summary>
        /// The pixel layer, painted by the bit tools. A frame without one gets an empty layer.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public WriteableBitmapLite BitLayer
        {
            get
            {
                if (bitLayer == null)
                    bitLayer = new WriteableBitmapLite(CANVAS_SIZE, CANVAS_SIZE, 96, 96, PixelFormats.Pbgra32, null);
                return bitLayer;
            }
            set { bitLayer = value; }
        }

        /// <summary>
        /// The frame as the blade shows it; RawData and RawDataReversed are its device bytes.
        /// </summary>
        [Browsable(false)]
        public WriteableBitmapLite PreviewFrame
        {
            get { return previewFrame; }
            set { previewFrame = value; }
        }

        /// <summary>
        /// The ring image of the frame, as the clip player shows it.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public ImageSource Image
        {
            get
            {
                if (PreviewFrame.Image == null)
                    PreviewFrame.CreateImage();
                return PreviewFrame.Image;
            }
        }

        private Editor editor;
        [XmlIgnore]
        [Browsable(false)]
        public Editor Editor
        {
            get { return editor; }
            set { editor = value; }
        }

        /// <summary>
        /// The light copies of this frame in the clips.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public List<PictureFrame> PictureFrameCopies
        {
            get { return pictureFrameCopies; }
        }

        /// <summary>
        /// Numbers the shapes of this frame.
        /// </summary>
        [Browsable(false)]
        public GraphicsCounter GraphicsCounter
        {
            get { return graphicsCounter; }
            set { graphicsCounter = value; }
        }

        /// <summary>
        /// True while the mouse paints the bit layer instead of drawing shapes.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsActiveBitLayer
        {
            get { return isActiveBitLayer; }
            set
            {
                if (isActiveBitLayer != value)
                {
                    isActiveBitLayer = value;
                    OnPropertyChanged("IsActiveBitLayer");
                }
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsRenderingPreview { get; set; }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// True once the frame's shapes are in its GraphicsList (Load).
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        // A light copy is written to the XML by its name and Id only: on Open it is linked to its
        // frame again, and takes the frame's data.
        public bool ShouldSerializeCanvas() { return !isCopy; }
        public bool ShouldSerializePreviewFrame() { return !isCopy; }
        public bool ShouldSerializeGraphicsCounter() { return !isCopy; }

        #endregion

        #region Identity

        /// <summary>
        /// Starts the Ids and names anew, before a project is made or read.
        /// </summary>
        public static void ResetValues()
        {
            lastId = 0;
            lastNameNumber = 0;
        }

        public void GenerateNewId()
        {
            Id = lastId + 1;
        }

        /// <summary>
        /// Names the frame after name with a new number, e.g. "Picture 4" gives "Picture 7" when
        /// 6 is the last number handed out; the name is not one of another frame of the editor.
        /// A frame that already has a name of that kind which no other frame has (the one it got
        /// when it was made) keeps it.
        /// </summary>
        public void GenerateNewName(string name)
        {
            string baseName = BaseName(name);
            if (NumberedName.IsMatch(Name ?? string.Empty) && BaseName(Name) == baseName && !IsNameUsed(Name))
                return;

            string newName;
            do
            {
                newName = baseName + " " + ++lastNameNumber;
            } while (IsNameUsed(newName));
            Name = newName;
        }

        /// <summary>
        /// The name without its number; "Picture" when nothing else is left.
        /// </summary>
        private static string BaseName(string name)
        {
            string baseName = name ?? string.Empty;
            Match match = NumberedName.Match(baseName);
            if (match.Success)
                baseName = match.Groups[1].Value;
            if (baseName.Trim().Length == 0)
                baseName = DEFAULT_NAME;
            return baseName;
        }

        /// <summary>
        /// Gives the frame and its clip copies the name; a name another frame has already is given
        /// a number (GenerateNewName), so names stay unique.
        /// </summary>
        public void Rename(string newName)
        {
            if (IsNameUsed(newName))
                GenerateNewName(newName);
            else
                Name = newName;
            NameCopies();
        }

        /// <summary>
        /// Gives the clip copies this frame's name, and the copies pasted from them too, since a
        /// clip frame is re-linked to its picture by name.
        /// </summary>
        private void NameCopies()
        {
            foreach (PictureFrame copy in PictureFrameCopies)
            {
                copy.Name = Name;
                copy.NameCopies();
            }
        }

        private bool IsNameUsed(string name)
        {
            return Editor != null && Editor.Frames.Any(frame => frame != this && frame.Name == name);
        }

        /// <summary>
        /// True when frame needs a new picture id: another frame of the editor has its id (a
        /// pasted or imported frame has that of its original).
        /// </summary>
        public bool IsHashCodeTaken(PictureFrame frame)
        {
            return Editor != null && Editor.Frames.Any(other => other != frame && other.PictureHashCode == frame.PictureHashCode);
        }

        /// <summary>
        /// Registers this frame (e.g. a pasted copy, after GenerateNewId) as user of its pictures.
        /// </summary>
        public void AddReferenceFromCopies()
        {
            ImageManager.Instance.AddReferenceFromCopies(Canvas, Id);
            foreach (PictureImage picture in PictureImages())
                ImageManager.Instance.AddReferenceFromCopies(picture, Id);
        }

        /// <summary>
        /// This frame (e.g. a deleted one) no longer uses its pictures; those no frame uses are
        /// removed from the project file when it is saved.
        /// </summary>
        public void RemoveReferences()
        {
            ImageManager.Instance.RemoveReference(Canvas.GetImageReference(), Id);
            foreach (PictureImage picture in PictureImages())
                ImageManager.Instance.RemoveReference(picture.GetImageReference(), Id);
        }

        #endregion

        #region Images

        /// <summary>
        /// Turns the shapes read with the frame into shapes of its GraphicsList (made on the
        /// editor's canvas when it has none), after fetching their pictures and the background
        /// picture from the project file.
        /// </summary>
        public void Load()
        {
            LoadImages();
            DrawingCanvas drawingCanvas = Editor != null ? Editor.DrawingCanvas : null;
            if (Canvas.GraphicsList == null && drawingCanvas != null)
                Canvas.SetGraphicsList(drawingCanvas);
            if (Canvas.GraphicsList == null)
                return;

            if (Canvas.StoredShapes != null)
            {
                // In their order below any shape drawn on the list before Load.
                int index = 0;
                foreach (PropertiesGraphicsBase properties in Canvas.StoredShapes)
                {
                    GraphicsBase shape = drawingCanvas != null ? properties.CreateGraphics(drawingCanvas) : properties.CreateGraphics();
                    if (shape != null)
                        Canvas.GraphicsList.Insert(index++, shape);
                }
                Canvas.StoredShapes = null;
            }
            if (Canvas.CanvasImage != null && Canvas.CanvasImage.Image == null)
                Canvas.CanvasImage.CreateImage();
            isLoaded = true;

            // The canvas may show the list already (it is switched to the frame before Load);
            // the new shapes then get its clip and zoom.
            if (drawingCanvas != null && drawingCanvas.GraphicsList == Canvas.GraphicsList)
            {
                drawingCanvas.RefreshClip();
                drawingCanvas.GraphicsListChanged();
            }
            Canvas.RefreshShapeList();
        }

        /// <summary>
        /// Brings every image of the frame into memory from the project file as it is now, so
        /// that the frame can be written completely into another file (Save As, export).
        /// </summary>
        public void Reload(Editor editor)
        {
            Editor = editor;
            LoadImages();
            BitLayer.StoreRawData();
        }

        /// <summary>
        /// Decodes the images the frame shows: bit layer, background, pictures and preview.
        /// </summary>
        public void CreateImage()
        {
            if (!isCopy)
            {
                if (BitLayer.Image == null)
                    BitLayer.CreateImage();
                if (Canvas.CanvasImage != null && Canvas.CanvasImage.Image == null)
                    Canvas.CanvasImage.CreateImage();
                if (Canvas.GraphicsList != null)
                {
                    foreach (GraphicsPicture picture in Canvas.GraphicsList.OfType<GraphicsPicture>())
                    {
                        if (picture.Image.Image == null)
                        {
                            picture.Image.CreateImage();
                            picture.RefreshDrawing();
                        }
                    }
                }
            }
            if (PreviewFrame.Image == null)
                PreviewFrame.CreateImage();
            // Image is shown by the clip player, which shows copies. A frame of the image editor
            // is hooked by the editor, which takes every change as an edit; it is not told.
            if (isCopy)
                OnPropertyChanged("Image");
        }

        /// <summary>
        /// Frees the decoded images of the frame; the bit layer keeps its pixels as PNG.
        /// </summary>
        public void DestroyImageAndStoreRawData()
        {
            if (isCopy)
                return;
            BitLayer.DestroyImageAndStoreRawData();
            PreviewFrame.DestroyImage();
            if (Canvas.CanvasImage != null)
                Canvas.CanvasImage.DestroyImage();
        }

        public void SetPreviewFrame(WriteableBitmapLite preview)
        {
            PreviewFrame = preview;
        }

        /// <summary>
        /// "#AARRGGBB" of the background colour.
        /// </summary>
        public string GetBackgroundColor()
        {
            Color color = BackgroundColor;
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Fetches from the project file the pictures of the shapes read with the frame and the
        /// background picture, those that are not in memory and are stored in it.
        /// </summary>
        private void LoadImages()
        {
            string projectFilePath = ImageManager.Instance.ProjectFilePath;
            foreach (PictureImage picture in PictureImages())
            {
                ImageReference imageReference = SharedReference(picture);
                if (picture.Image == null && imageReference != null && imageReference.IsSaved && !string.IsNullOrEmpty(projectFilePath))
                    picture.Image = ImageManager.Instance.LoadLocalWriteableImage(imageReference.Name, projectFilePath);
            }

            ImageReference background = SharedReference(Canvas);
            if (Canvas.CanvasImage == null && background != null && background.IsSaved && !string.IsNullOrEmpty(projectFilePath))
            {
                // Fetching the picture is no change of the frame.
                isLoadingImages = true;
                try
                {
                    Canvas.CanvasImage = ImageManager.Instance.LoadLocalWriteableImage(background.Name, projectFilePath);
                }
                finally
                {
                    isLoadingImages = false;
                }
            }
        }

        /// <summary>
        /// A reference read with the frame from the XML is an object of its own. The ImageManager's
        /// one for the same image is given to the user instead, as the ImageManager does for every
        /// image it loads, so that the saved state is one (e.g. reset for Save As).
        /// </summary>
        private static ImageReference SharedReference(IImageReference user)
        {
            ImageReference imageReference = user.GetImageReference();
            if (imageReference != null && ImageManager.Instance.Images.ContainsKey(imageReference.MD5HashValue))
            {
                imageReference = ImageManager.Instance.Images[imageReference.MD5HashValue];
                user.SetImageReference(imageReference);
            }
            return imageReference;
        }

        /// <summary>
        /// Reads the pictures of an imported frame (its background and the pictures of its shapes)
        /// from the frames file into the ImageManager, for this frame's Id.
        /// </summary>
        private void ImportImages(string zipFilePath)
        {
            if (Canvas.GetImageReference() != null)
                Canvas.CanvasImage = ImageManager.Instance.ImportWriteableImage(Id, Canvas, zipFilePath);
            foreach (PictureImage picture in PictureImages())
            {
                if (picture.GetImageReference() != null)
                    picture.Image = ImageManager.Instance.ImportWriteableImage(Id, picture, zipFilePath);
            }
        }

        /// <summary>
        /// The pictures of the frame's shapes: those in GraphicsList and those of the shapes read
        /// with the frame that Load has not made yet.
        /// </summary>
        private List<PictureImage> PictureImages()
        {
            List<PictureImage> pictures = new List<PictureImage>();
            if (Canvas.GraphicsList != null)
                pictures.AddRange(Canvas.GraphicsList.OfType<GraphicsPicture>().Select(picture => new PictureImage(picture)));
            if (Canvas.StoredShapes != null)
                pictures.AddRange(Canvas.StoredShapes.OfType<PropertiesGraphicsPicture>().Select(picture => new PictureImage(picture)));
            return pictures;
        }

        /// <summary>
        /// The picture and image reference of a picture shape, or of its properties when the
        /// frame has not made its shapes yet.
        /// </summary>
        private class PictureImage : IImageReference
        {
            private readonly GraphicsPicture shape;
            private readonly PropertiesGraphicsPicture properties;

            public PictureImage(GraphicsPicture shape)
            {
                this.shape = shape;
            }

            public PictureImage(PropertiesGraphicsPicture properties)
            {
                this.properties = properties;
            }

            public WriteableBitmapLite Image
            {
                get { return shape != null ? shape.Image : properties.Image; }
                set
                {
                    if (shape != null)
                        shape.Image = value;
                    else
                        properties.Image = value;
                }
            }

            public ImageReference GetImageReference()
            {
                return shape != null ? shape.ImageReference : properties.ImageReference;
            }

            public void SetImageReference(ImageReference imageReference)
            {
                if (shape != null)
                    shape.ImageReference = imageReference;
                else
                    properties.ImageReference = imageReference;
            }
        }

        #endregion

        #region Thumbnail and preview

        /// <summary>
        /// Draws the thumbnail of the frame lists again (also the target of the canvas's change
        /// notice), starts a new preview when the project generates previews, and tells the
        /// frame's listeners that it changed. The canvas change they report back arrives while
        /// this runs and starts no second refresh.
        /// </summary>
        public void RefreshThumbnail()
        {
            if (isRefreshingThumbnail || isDisposed)
                return;
            isRefreshingThumbnail = true;
            try
            {
                Canvas.CanvasThumbnailImage.BitmapImage = RenderThumbnail();
                if (Editor != null && Editor.Project != null && Editor.Project.GeneratePreview)
                    CreatePreview(null);
                OnPropertyChanged("Canvas");
            }
            finally
            {
                isRefreshingThumbnail = false;
            }
        }

        /// <summary>
        /// The frame at THUMBNAIL_SIZE: background colour, background picture, bit layer and shapes.
        /// PNG encoded, as the thumbnail is written to project.xml.
        /// </summary>
        private BitmapImage RenderThumbnail()
        {
            Rect area = new Rect(0, 0, CANVAS_SIZE, CANVAS_SIZE);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                double scale = (double)THUMBNAIL_SIZE / CANVAS_SIZE;
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                drawingContext.DrawRectangle(new SolidColorBrush(BackgroundColor), null, area);
                if (Canvas.CanvasImage != null && Canvas.CanvasImage.Image != null)
                    drawingContext.DrawImage(Canvas.CanvasImage.Image, area);
                if (BitLayer.Image != null)
                    drawingContext.DrawImage(BitLayer.Image, area);
                if (Canvas.GraphicsList != null)
                {
                    foreach (GraphicsBase shape in Canvas.GraphicsList)
                        DrawShape(drawingContext, shape);
                }
                drawingContext.Pop();
            }

            RenderTargetBitmap target = new RenderTargetBitmap(THUMBNAIL_SIZE, THUMBNAIL_SIZE, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(target));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            stream.Seek(0, SeekOrigin.Begin);

            BitmapImage thumbnail = new BitmapImage();
            thumbnail.BeginInit();
            thumbnail.StreamSource = stream;
            thumbnail.CacheOption = BitmapCacheOption.OnLoad;
            thumbnail.EndInit();
            return thumbnail;
        }

        /// <summary>
        /// Draws what the shape shows, moved and turned as on the canvas.
        /// </summary>
        private static void DrawShape(DrawingContext drawingContext, GraphicsBase shape)
        {
            Drawing drawing = VisualTreeHelper.GetDrawing(shape);
            if (drawing == null)
                return;
            drawingContext.PushTransform(shape.Transform ?? Transform.Identity);
            drawingContext.DrawDrawing(drawing);
            drawingContext.Pop();
        }

        /// <summary>
        /// Renders the preview of the frame on the CustomThreadPool from copies of its bit layer,
        /// background and shapes, taken here on the UI thread. callback is called once, from the
        /// pool, whatever becomes of the render (done, failed or dropped by ClearPool).
        /// </summary>
        public void CreatePreview(Action<CustomThreadPool.TaskStatus> callback)
        {
            WriteableBitmapLite preview = PreviewFrame;
            long version = ++previewVersion;
            byte[] bitLayerData = null;
            byte[] backgroundData = null;
            string backgroundColor = null;
            PropertiesGraphicsBase[] shapes = null;
            ProjectSettings settings = null;
            Exception error = null;
            try
            {
                LoadImages();
                BitLayer.StoreRawData();
                bitLayerData = BitLayer.TempData;
                if (Canvas.CanvasImage != null)
                    backgroundData = Canvas.CanvasImage.TempData;
                backgroundColor = GetBackgroundColor();
                shapes = Canvas.CreateShapeSnapshot(true);
                if (Editor != null && Editor.Project != null)
                    settings = Editor.Project.Settings;
            }
            catch (Exception ex)
            {
                error = ex;
            }

            CustomThreadPool.Instance.QueueTask(
                (status) =>
                {
                    if (error != null)
                        throw error;
                    // Rendered apart and then taken over whole, so that the device bytes of the
                    // preview are never half written.
                    WriteableBitmapLite rendered = new WriteableBitmapLite();
                    rendered.UpdateThumbnail(bitLayerData, backgroundData, backgroundColor, shapes, settings, CANVAS_SIZE, CANVAS_SIZE, true);
                    lock (previewLock)
                    {
                        if (rendered.TempData != null && version > shownPreviewVersion)
                        {
                            preview.TempData = rendered.TempData;
                            preview.RawData = rendered.RawData;
                            preview.RawDataReversed = rendered.RawDataReversed;
                            // The decoded image is the old preview; it is made anew when shown.
                            preview.DestroyImage();
                            shownPreviewVersion = version;
                        }
                    }
                },
                (status) =>
                {
                    try
                    {
                        if (status.State == CustomThreadPool.TaskState.Completed)
                            ShowPreview(preview);
                    }
                    finally
                    {
                        if (callback != null)
                            callback(status);
                    }
                });
        }

        /// <summary>
        /// Shows the new preview where the image editor shows this frame's preview.
        /// </summary>
        private void ShowPreview(WriteableBitmapLite preview)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Editor != null && Editor.ActualFramePreview == preview)
                    preview.CreateImage();
            }));
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Renders the selected shapes into the bit layer; they are then deleted from the canvas
        /// (which can undo the deletion).
        /// </summary>
        public void Render()
        {
            DrawingCanvas drawingCanvas = Editor != null ? Editor.DrawingCanvas : null;
            if (drawingCanvas == null)
                return;
            List<GraphicsBase> shapes = drawingCanvas.Selection.ToList();
            if (shapes.Count == 0)
                return;

            WriteableBitmap layer = BitLayerImage();
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                drawingContext.DrawImage(layer, new Rect(0, 0, layer.PixelWidth, layer.PixelHeight));
                foreach (GraphicsBase shape in shapes)
                {
                    // Drawn without the handles of the selection.
                    shape.IsSelected = false;
                    DrawShape(drawingContext, shape);
                    shape.IsSelected = true;
                }
            }
            RenderTargetBitmap target = new RenderTargetBitmap(layer.PixelWidth, layer.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            int stride = layer.PixelWidth * 4;
            byte[] pixels = new byte[stride * layer.PixelHeight];
            target.CopyPixels(pixels, stride, 0);
            layer.WritePixels(new Int32Rect(0, 0, layer.PixelWidth, layer.PixelHeight), pixels, stride, 0);

            drawingCanvas.DeleteSelectedShapes();
        }

        /// <summary>
        /// Clears the active layer: the bit layer is replaced by an empty one, or the shapes are
        /// deleted from the canvas (which can undo it).
        /// </summary>
        public void ClearFrame()
        {
            if (IsActiveBitLayer)
            {
                BitLayer = null;
                BitLayerImage();
            }
            else if (Editor != null && Editor.DrawingCanvas != null)
            {
                DrawingCanvas drawingCanvas = Editor.DrawingCanvas;
                for (int i = 0; i < drawingCanvas.Count; i++)
                    drawingCanvas[i].IsSelected = true;
                drawingCanvas.DeleteSelectedShapes();
            }
        }

        /// <summary>
        /// Paints a dot of the given width (diameter in pixels) at the point.
        /// </summary>
        public void DrawPoint(Point point, int width, Color color)
        {
            PaintDot(point, width, color);
        }

        /// <summary>
        /// Clears a dot of the given width at the point.
        /// </summary>
        public void ErasePoint(Point point, int width)
        {
            PaintDot(point, width, Colors.Transparent);
        }

        /// <summary>
        /// Paints a ring around the centre of the round display through the point, width pixels
        /// wide: the LEDs at that distance from the hub all the way round.
        /// </summary>
        public void DrawLineCircle(Point point, int width, Color color)
        {
            Point centre = DisplayCentre();
            double radius = (point - centre).Length;
            double halfWidth = Math.Max(width, 1) / 2.0;
            Paint(centre, radius + halfWidth, color, (distance) => Math.Abs(distance - radius) <= halfWidth);
        }

        /// <summary>
        /// Paints the disc around the centre of the round display out to the point, its edge where
        /// the ring of a line circle of that width ends.
        /// </summary>
        public void DrawCenterCircle(Point point, int width, Color color)
        {
            Point centre = DisplayCentre();
            double radius = (point - centre).Length + Math.Max(width, 1) / 2.0;
            Paint(centre, radius, color, (distance) => distance <= radius);
        }

        private void PaintDot(Point point, int width, Color color)
        {
            // Centred on the pixel under the point, so that width 1 is that pixel.
            Point centre = new Point(Math.Floor(point.X) + 0.5, Math.Floor(point.Y) + 0.5);
            double radius = width / 2.0;
            Paint(centre, radius, color, (distance) => distance <= radius);
        }

        private Point DisplayCentre()
        {
            WriteableBitmap layer = BitLayerImage();
            return new Point(layer.PixelWidth / 2.0, layer.PixelHeight / 2.0);
        }

        private WriteableBitmap BitLayerImage()
        {
            if (BitLayer.Image == null)
                BitLayer.CreateImage();
            return BitLayer.Image;
        }

        /// <summary>
        /// Sets to color every pixel of the bit layer within radius of centre whose distance from
        /// centre (to the pixel's middle) isInside accepts.
        /// </summary>
        private void Paint(Point centre, double radius, Color color, Func<double, bool> isInside)
        {
            WriteableBitmap layer = BitLayerImage();
            int left = Math.Max(0, (int)Math.Floor(centre.X - radius));
            int top = Math.Max(0, (int)Math.Floor(centre.Y - radius));
            int right = Math.Min(layer.PixelWidth, (int)Math.Ceiling(centre.X + radius) + 1);
            int bottom = Math.Min(layer.PixelHeight, (int)Math.Ceiling(centre.Y + radius) + 1);
            if (right <= left || bottom <= top)
                return;

            Int32Rect area = new Int32Rect(left, top, right - left, bottom - top);
            int stride = area.Width * 4;
            byte[] pixels = new byte[stride * area.Height];
            layer.CopyPixels(area, pixels, stride, 0);
            // Pbgra32: blue, green, red, alpha, the colours multiplied by alpha.
            byte alpha = color.A;
            byte red = (byte)(color.R * alpha / 255);
            byte green = (byte)(color.G * alpha / 255);
            byte blue = (byte)(color.B * alpha / 255);
            for (int y = 0; y < area.Height; y++)
            {
                for (int x = 0; x < area.Width; x++)
                {
                    double dx = left + x + 0.5 - centre.X;
                    double dy = top + y + 0.5 - centre.Y;
                    if (isInside(Math.Sqrt(dx * dx + dy * dy)))
                    {
                        int i = y * stride + x * 4;
                        pixels[i] = blue;
                        pixels[i + 1] = green;
                        pixels[i + 2] = red;
                        pixels[i + 3] = alpha;
                    }
                }
            }
            layer.WritePixels(area, pixels, stride, 0);
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes the images of the frames into the zip: each bit layer as bitLayers/&lt;Id&gt;.png,
        /// and the background and shape pictures as images/&lt;name&gt;. intoProject writes the
        /// project file: the pictures not yet saved in it, and only the bit layers of these frames.
        /// Otherwise (an export) every picture missing from the zip is written and its other
        /// entries stay. progress, when given, is told how many frames of how many are done.
        /// </summary>
        public static void SaveImages(ZipFile zipFile, List<PictureFrame> frames, bool intoProject, Action<int, int> progress)
        {
            ImageManager imageManager = ImageManager.Instance;
            if (intoProject)
                imageManager.RemoveBitLayerImageFromZip(zipFile);

            int done = 0;
            foreach (PictureFrame frame in frames)
            {
                // The pixels of the frame being edited are only in its image until stored.
                frame.BitLayer.StoreRawData();
                imageManager.SaveBitLayerImageIntoZip(zipFile, frame.Id, frame.BitLayer);
                SaveImage(zipFile, intoProject, frame.Canvas.GetImageReference(), frame.Canvas.CanvasImage);
                foreach (PictureImage picture in frame.PictureImages())
                    SaveImage(zipFile, intoProject, picture.GetImageReference(), picture.Image);
                if (progress != null)
                    progress(++done, frames.Count);
            }
        }

        private static void SaveImage(ZipFile zipFile, bool intoProject, ImageReference imageReference, WriteableBitmapLite image)
        {
            if (intoProject)
                ImageManager.Instance.SaveWriteableImageIntoProject(zipFile, imageReference, image);
            else
                ImageManager.Instance.SaveWriteableImageIntoZipFile(zipFile, imageReference, image);
        }

        /// <summary>
        /// Writes the frames to a frames file (.nmdf): frames.xml, their bit layers and pictures.
        /// An existing file is updated: the entries written here are replaced and the others
        /// stay (a clips file adds its own).
        /// </summary>
        public static void ExportFrames(List<PictureFrame> frames, string fullPath)
        {
            bool update = File.Exists(fullPath);
            using (ZipFile zipFile = update ? ZipFile.Read(fullPath) : new ZipFile())
            {
                SaveImages(zipFile, frames, false, (done, count) =>
                {
                    MessageManager.Instance.SetMessage(TELREVIO.Core.Strings.exportPictures + " " + done + "/" + count);
                    Project.DoEvents();
                });

                MemoryStream stream = new MemoryStream();
                FramesSerializer.Serialize(stream, frames);
                zipFile.UpdateEntry(FILE_ENTRY_FRAMES, stream.ToArray());

                if (update)
                    zipFile.Save();
                else
                    zipFile.Save(fullPath);
            }
            MessageManager.Instance.SetMessage("");
        }

        /// <summary>
        /// Reads the frames of a frames file (.nmdf, or a clips file, whose other entries are not
        /// looked at). The frames get new Ids and names made from newFrameName, in the order of
        /// the file, and a new picture id where theirs is taken; their bit layers and pictures
        /// are read into the ImageManager. They are not added to the editor.
        /// </summary>
        public static ObservableCollectionExt<PictureFrame> ImportFrames(string fullPath, string newFrameName, Editor editor)
        {
            ObservableCollectionExt<PictureFrame> frames = new ObservableCollectionExt<PictureFrame>();
            using (ZipFile zipFile = ZipFile.Read(fullPath))
            {
                MemoryStream stream = new MemoryStream();
                zipFile[FILE_ENTRY_FRAMES].Extract(stream);
                stream.Seek(0, SeekOrigin.Begin);
                List<PictureFrame> fileFrames = (List<PictureFrame>)FramesSerializer.Deserialize(stream);

                foreach (PictureFrame frame in fileFrames)
                {
                    long fileId = frame.Id;
                    frame.Editor = editor;
                    frame.GenerateNewId();
                    frame.GenerateNewName(newFrameName);
                    if (frame.IsHashCodeTaken(frame))
                        frame.PictureHashCode = frame.GetHashCode();
                    frame.BitLayer = ImageManager.Instance.GetBitLayerImageFromZip(zipFile, fileId);
                    frame.ImportImages(fullPath);
                    frames.Add(frame);
                }
            }
            return frames;
        }

        private static XmlSerializer FramesSerializer
        {
            get
            {
                if (framesSerializer == null)
                    framesSerializer = new XmlSerializer(typeof(List<PictureFrame>), new XmlRootAttribute("Frames"));
                return framesSerializer;
            }
        }

        #endregion

        #region Changes

        /// <summary>
        /// A new background picture is a change of the frame. The other properties of the canvas
        /// follow the editor's own work (active canvas, shape list, thumbnail).
        /// </summary>
        public override void HookChanges()
        {
            UnHookChanges();
            isHooked = true;
            if (canvas != null)
                canvas.PropertyChanged += CanvasPropertyChanged;
        }

        public void UnHookChanges()
        {
            isHooked = false;
            if (canvas != null)
                canvas.PropertyChanged -= CanvasPropertyChanged;
        }

        private void CanvasPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanvasImage" && !isLoadingImages)
                OnPropertyChanged("Canvas");
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the images and the shape counter; a light copy leaves them to its frame.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    UnHookChanges();
                    if (!isCopy)
                    {
                        if (bitLayer != null)
                            bitLayer.Dispose();
                        if (previewFrame != null)
                            previewFrame.Dispose();
                        if (graphicsCounter != null)
                            graphicsCounter.Dispose();
                        if (canvas != null)
                            canvas.Dispose();
                    }
                    pictureFrameCopies.Clear();
                    editor = null;
                }
                isDisposed = true;
            }
        }

        #endregion
    }
}
