using DrawToolsLib;
using DrawToolsLib.ImageManagment;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace PelneTia.Models
{
    /// <summary>
    /// The drawing data of one frame: its shapes, its background picture and the thumbnail the
    /// frame lists show. Once the frame has been shown, its shapes are visuals in GraphicsList;
    /// project.xml keeps them as their serialisable properties (Shapes), because a
    /// VisualCollection cannot be serialised. It holds the image reference of the background
    /// picture for the ImageManager.
    /// </summary>
    public class FrameCanvas : TELREVIO.Manager.Entities.BaseObject, IImageReference, IDisposable
    {
        private bool disposed;
        private VisualCollection graphicsList;
        private PropertiesGraphicsBase[] storedShapes;
        private SerializeBitmapImage canvasThumbnailImage;
        private WriteableBitmapLite canvasImage;
        private ImageReference imageReference;
        private bool isActiveCanvas;

        public FrameCanvas()
        {
            canvasThumbnailImage = new SerializeBitmapImage();
        }

        /// <summary>
        /// Independent copy: its own thumbnail and background picture, and copies of the shapes as
        /// properties (the read ones themselves when the source was never loaded), which the copied
        /// frame turns into shapes when it is loaded. The background keeps its image reference, so
        /// the ImageManager stores the picture once.
        /// </summary>
        public FrameCanvas(FrameCanvas source)
        {
            canvasThumbnailImage = new SerializeBitmapImage(source.CanvasThumbnailImage);
            if (source.canvasImage != null)
                canvasImage = source.canvasImage.Clone();
            imageReference = source.imageReference;
            storedShapes = source.CreateShapeSnapshot(true);
        }

        /// <summary>
        /// The shapes of the frame, owned by the drawing canvas that SetGraphicsList was given.
        /// Null until the frame is first shown.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public VisualCollection GraphicsList
        {
            get { return graphicsList; }
            set
            {
                graphicsList = value;
                OnPropertyChanged("GraphicsList");
            }
        }

        /// <summary>
        /// The shapes as they are written to the XML: the ones read with the frame and not yet
        /// turned into shapes, and those of GraphicsList.
        /// </summary>
        [XmlArray("Shapes")]
        [XmlArrayItem("Shape")]
        [Browsable(false)]
        public PropertiesGraphicsBase[] Shapes
        {
            get { return CreateShapeSnapshot(false); }
            set { storedShapes = value; }
        }

        /// <summary>
        /// The shapes read with the frame that Load has not yet turned into shapes.
        /// </summary>
        internal PropertiesGraphicsBase[] StoredShapes
        {
            get { return storedShapes; }
            set { storedShapes = value; }
        }

        /// <summary>
        /// The thumbnail of the frame lists (its BitmapImage is the shown image). Clip frames share
        /// it with the frame they were copied from.
        /// </summary>
        [Browsable(false)]
        public SerializeBitmapImage CanvasThumbnailImage
        {
            get
            {
                if (canvasThumbnailImage == null)
                    canvasThumbnailImage = new SerializeBitmapImage();
                return canvasThumbnailImage;
            }
            set
            {
                canvasThumbnailImage = value;
                OnPropertyChanged("CanvasThumbnailImage");
            }
        }

        /// <summary>
        /// The background picture of the frame. Its bytes are stored as images/&lt;name&gt; in the
        /// project file, so it is not part of the XML.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public WriteableBitmapLite CanvasImage
        {
            get { return canvasImage; }
            set
            {
                canvasImage = value;
                OnPropertyChanged("CanvasImage");
            }
        }

        /// <summary>
        /// The reference of the background picture, with which the ImageManager finds its bytes.
        /// </summary>
        [Browsable(false)]
        public ImageReference ImageReference
        {
            get { return imageReference; }
            set { imageReference = value; }
        }

        /// <summary>
        /// True for the canvas of the frame shown in the image editor.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsActiveCanvas
        {
            get { return isActiveCanvas; }
            set
            {
                isActiveCanvas = value;
                OnPropertyChanged("IsActiveCanvas");
            }
        }

        /// <summary>
        /// Makes the list for the frame's shapes. A VisualCollection needs the visual that shows
        /// its items, so the list belongs to the given canvas.
        /// </summary>
        public void SetGraphicsList(DrawingCanvas drawingCanvas)
        {
            GraphicsList = new VisualCollection(drawingCanvas);
        }

        /// <summary>
        /// Shapes were added to or removed from GraphicsList; the views listing them read it again.
        /// </summary>
        public void RefreshShapeList()
        {
            OnPropertyChanged("GraphicsList");
        }

        /// <summary>
        /// The shapes as properties, in their order: the ones read and not yet made (Load puts
        /// them below the others), then those of GraphicsList; with isCopy these hold copies of
        /// their data (a picture its own bitmap), so they can be used apart from the shapes.
        /// </summary>
        internal PropertiesGraphicsBase[] CreateShapeSnapshot(bool isCopy)
        {
            if (graphicsList == null)
                return storedShapes;
            PropertiesGraphicsBase[] shapes = graphicsList.Cast<GraphicsBase>().Select(shape => shape.CreateSerializedObject(isCopy)).ToArray();
            if (storedShapes == null)
                return shapes;
            return storedShapes.Concat(shapes).ToArray();
        }

        public ImageReference GetImageReference()
        {
            return ImageReference;
        }

        public void SetImageReference(ImageReference imageReference)
        {
            ImageReference = imageReference;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (canvasImage != null)
                        canvasImage.Dispose();
                    if (canvasThumbnailImage != null)
                        canvasThumbnailImage.Dispose();
                    graphicsList = null;
                    storedShapes = null;
                }
                disposed = true;
            }
        }
    }
}
