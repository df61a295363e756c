/*
 * Holds a plain snapshot of a GraphicsPicture's geometry, colors, aspect settings, bitmap and
 * transforms, so it can be written as XML and turned back into a picture. The constructor copies
 * the values in, keeping the bitmap and image reference by reference, and flattens the transforms
 * into public XML-attribute fields. Both CreateGraphics overloads rebuild a GraphicsPicture from
 * these values. The canvas overload wires canvas callbacks and handles copies, while the
 * parameterless one gives the result a bitmap rebuilt from TempData.
 */
using DrawToolsLib.ImageManagment;
using TELREVIO;
using TELREVIO.Core;
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DrawToolsLib
{
    /// <summary>
    /// Stores graphics picture properties that could be easily serialized
    /// </summary>
    public class PropertiesGraphicsPicture : PropertiesGraphicsBase
    {
        private double left;
        private double top;
        private double right;
        private double bottom;
        /// <summary>
        /// Line width
        /// </summary>
        private uint lineWidth;
        /// <summary>
        /// Object color
        /// </summary>
        private Color objectColor;
        /// <summary>
        /// This private field is never written by XmlSerializer, and Image is marked XmlIgnore, so
        /// after deserialization image stays null and only the image reference survives.
        /// </summary>
        private ImageReference imageReference;
        private WriteableBitmapLite image;
        /// <summary>
        /// Rotate angle
        /// </summary>
        private double rotateAngle;
         
        protected uint width;
        protected uint height;
        protected double aspectRation;
        protected bool keepAspectRation;
        protected bool stretch;

        /// <summary>
        /// Transform state is kept as public fields written as XML attributes. The offsets come
        /// from TranslateTransform, and the angle and centre come from RotateTransform.
        /// </summary>
        [XmlAttribute]
        public double OffsetX;
        [XmlAttribute]
        public double OffsetY;

        [XmlAttribute]
        public double Angle;
        [XmlAttribute]
        public double CenterX;
        [XmlAttribute]
        public double CenterY;

        public double AspectRation
        {
            get { return aspectRation; }
            set { aspectRation = value; }
        }

        public bool KeepAspectRation
        {
            get { return keepAspectRation; }
            set { keepAspectRation = value; }
        }

        public bool Stretch
        {
            get { return stretch; }
            set { stretch = value; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the fields keep their defaults until
        /// deserialization sets the public members.
        /// </summary>
        public PropertiesGraphicsPicture()
        {
        }

        /// <summary>
        /// Initializes a new instance of PropertiesGraphicsPicture class
        /// </summary>
        /// <param name="picture">Picture that will be serialized</param>
        public PropertiesGraphicsPicture(GraphicsPicture picture)
        {
            if (picture == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            left = picture.Left;
            top = picture.Top;
            right = picture.Right;
            bottom = picture.Bottom;
            lineWidth = picture.LineWidth;
            objectColor = picture.ObjectColor;
            actualScale = picture.ActualScale;
            ID = picture.Id;
            selected = picture.IsSelected;
            rotateAngle = picture.RotateAngle;
            imageReference = picture.ImageReference;
            // Stored by reference, so CreateGraphics(DrawingCanvas) hands this same bitmap object
            // to the new picture, as happens on undo and redo in CommandChangeState.
            image = picture.Image;
            width = picture.Width;
            height = picture.Height;
            aspectRation = picture.AspectRation;
            keepAspectRation = picture.KeepAspectRation;
            stretch = picture.Stretch;
            layerDepth = picture.LayerDepth;
            name = picture.Name;
            IsVisible = picture.IsVisible;

            // Angle is kept apart from rotateAngle, and Angle is the value CreateGraphics writes
            // back onto the new RotateTransform.
            OffsetX = picture.TranslateTransform.X;
            OffsetY = picture.TranslateTransform.Y;
            Angle = picture.RotateTransform.Angle;
            CenterX = picture.RotateTransform.CenterX;
            CenterY = picture.RotateTransform.CenterY;
        }


        /// <summary>
        /// Creates the graphics part of the picture based on the properties of the drawing canvas on which it will be placed
        /// </summary>
        /// <param name="drawingCanvas">The drawing surface on which the picture will be placed</param>
        /// <returns>The graphics object</returns>
        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false)
        {
            // The constructor supplies only geometry and settings; transforms, bitmap, callbacks,
            // name, id and selection are applied after it.
            GraphicsPicture picture = new GraphicsPicture(left, top, right, bottom, lineWidth, objectColor, actualScale,
               rotateAngle, aspectRation, keepAspectRation, stretch, layerDepth, width, height,IsVisible);
            picture.RotateTransform.Angle = this.Angle;
            picture.RotateTransform.CenterX = this.CenterX;
            picture.RotateTransform.CenterY = this.CenterY;
            picture.TranslateTransform.X = this.OffsetX;
            picture.TranslateTransform.Y = this.OffsetY;
            picture.ImageReference = imageReference;
            // The stored bitmap object is handed over as is. If it is null, the Image getter gives
            // the picture an empty bitmap, so CreateImage always has an object to work on.
            picture.Image = image;
            picture.Image.CreateImage();
            // This overload needs a non-null drawingCanvas, whose CanvasChanged and
            // AddToHistoryDelegate become the picture's callbacks.
            picture.CanvasChangenHandlerDelegate = drawingCanvas.CanvasChanged;
            picture.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;
            picture.Name = name;
            // An ID of 0 leaves the id and selection the constructor gave. For a non-zero ID, a
            // restore keeps the stored id, while a copy keeps the constructor's id and is renamed
            // as graphic type, underscore and the canvas shape count. Selection is restored in
            // both cases.
            if (ID != 0)
            {
                if (!isCopy)
                    picture.Id = ID;
                else
                    picture.Name = picture.GetGraphicType()+"_"+drawingCanvas.ShapeCounter.GetShapeCount(picture.GetType().Name);
                picture.IsSelected = selected;
            }
            // Runs only after every value above is applied, so the refresh sees the final
            // transforms, bitmap and name.
            picture.RefreshDrawing();
            return picture;
        }


        /// <summary>
        /// Creates the graphics part of the picture
        /// </summary>
        /// <returns>The graphics object</returns>
        public override GraphicsBase CreateGraphics()
        {
            // Same rebuild as the canvas overload, but with no canvas callbacks, selection or copy
            // renaming; only a non-zero ID is carried over.
            GraphicsPicture picture = new GraphicsPicture(left, top, right, bottom, lineWidth, objectColor, actualScale,
               rotateAngle, aspectRation, keepAspectRation, stretch, layerDepth, width, height, IsVisible);
            picture.RotateTransform.Angle = this.Angle;
            picture.RotateTransform.CenterX = this.CenterX;
            picture.RotateTransform.CenterY = this.CenterY;
            picture.TranslateTransform.X = this.OffsetX;
            picture.TranslateTransform.Y = this.OffsetY;
            picture.ImageReference = imageReference;
            // Rebuilt from TempData so the result owns its bitmap. XML deserialization does not
            // set image, because Image is ignored; then, as above, the Image getter supplies an
            // empty bitmap.
            if (image != null)
                picture.Image = new WriteableBitmapLite(image.TempData,false);
            picture.Image.CreateImage();
            picture.Name = name;
            if (ID != 0)
                picture.Id = ID;
            picture.RefreshDrawing();
            return picture;
        }

        /// <summary>
        /// Left coordinate
        /// </summary>
        public double Left
        {
            get { return left; }
            set { left = value; }
        }

        /// <summary>
        /// Top coordinate
        /// </summary>
        public double Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// Right coordinate
        /// </summary>
        public double Right
        {
            get { return right; }
            set { right = value; }
        }

        /// <summary>
        /// Bottom coordinate
        /// </summary>
        public double Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// Line width
        /// </summary>
        public uint LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

        /// <summary>
        /// Object color
        /// </summary>
        public Color ObjectColor
        {
            get { return objectColor; }
            set { objectColor = value; }
        }

        /// <summary>
        /// Rotate angle
        /// </summary>
        public double RotateAngle
        {
            get { return rotateAngle; }
            set { rotateAngle = value; }
        }

        public ImageReference ImageReference
        {
            get { return imageReference; }
            set { imageReference = value; }
        }


        /// <summary>
        /// Kept out of XML output, so the bitmap travels only with in-memory snapshots such as
        /// those used for undo and copying.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WriteableBitmapLite Image
        {
            get { return image; }
            set { image = value; }
        }


        public uint Width
        {
            get { return width; }
            set { width = value; }
        }

        public uint Height
        {
            get { return height; }
            set { height = value; }
        }
    }
}
