/*
 * A rectangular canvas shape that draws an outlined, filled box with a bitmap inside and carries
 * its own rotation and translation transforms. The copy constructor rebuilds the bitmap from its
 * TempData and clones both transforms, and Copy and CreateSerializedObject use it to produce an
 * independent picture or a PropertiesGraphicsPicture snapshot. SetAspectRationDimension sizes the
 * shape from a bitmap's pixel dimensions. The KeepAspectRation setter redraws and notifies the
 * canvas when its value changes.
 */
using DrawToolsLib.ImageManagment;
using TELREVIO;
using TELREVIO.Core;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DrawToolsLib
{
    /// <summary>
    /// Stores properties and visualising methods to draw a picture
    /// </summary>
    [LocalizedDisplayName("nameGraphicsPicture")]
    public class GraphicsPicture : GraphicsRectangleBase, IImageReference
    {
        /// <summary>
        /// Passed on by reference, not cloned, by both the copy constructor and the
        /// PropertiesGraphicsPicture constructor.
        /// </summary>
        DrawToolsLib.ImageManagment.ImageReference imageReference;
        /// <summary>
        /// Path to image file
        /// </summary>
        public ImageReference ImageReference
        {
            get { return imageReference; }
            set { imageReference = value; }
        }

        private WriteableBitmapLite image;

        /// <summary>
        /// When the field is null, the getter stores and returns a new empty bitmap, so Image never
        /// yields null. Draw reads the field directly and skips the bitmap if nothing was ever
        /// assigned or read.
        /// </summary>
        public WriteableBitmapLite Image
        {
            get
            {
                if (image == null)
                {
                    image = new WriteableBitmapLite();
                }
                return image;
            }
            set { image = value; }
        }



        /// <summary>
        /// Initializes a new instance of the GraphicsPicture class
        /// </summary>
        /// <param name="left">left coordinate</param>
        /// <param name="top">top coordinate</param>
        /// <param name="right">right coordinate</param>
        /// <param name="bottom">bottom coordinate</param>
        /// <param name="lineWidth">line width</param>
        /// <param name="objectColor">object color</param>
        /// <param name="actualScale">actual scale</param>
        /// <param name="rotateAngle">rotate angle</param>
        /// <param name="aspectRation">image aspect ration</param>
        /// <param name="keepAspectRation">keep aspect ration</param>
        /// <param name="stretch">stretch image</param>
        public GraphicsPicture(double left, double top, double right, double bottom,
                                uint lineWidth, Color objectColor, double actualScale, double rotateAngle,
                                double aspectRation, bool keepAspectRation, bool stretch, uint layerDepth, uint width, uint height, bool isVisible)
        {
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            fillColor = fillColor;
            this.rotateAngle = rotateAngle;
            this.aspectRation = aspectRation;
            this.keepAspectRation = keepAspectRation;
            this.stretch = stretch;
            this.layerDepth = layerDepth;
            this.width = width;
            this.height = height;
            this.isVisible = isVisible;
            // Reached by all three constructors, since the copy and default ones chain here, so
            // every picture can rotate.
            canRotate = true;
        }


        public GraphicsPicture(GraphicsPicture graphicsPicture)
            : this(graphicsPicture.Left, graphicsPicture.Top, graphicsPicture.Right, graphicsPicture.Bottom,
                    graphicsPicture.LineWidth, graphicsPicture.ObjectColor, graphicsPicture.ActualScale, graphicsPicture.RotateAngle,
                    graphicsPicture.AspectRation, graphicsPicture.KeepAspectRation, graphicsPicture.Stretch, graphicsPicture.LayerDepth, graphicsPicture.Width, graphicsPicture.Height, graphicsPicture.IsVisible)
        {
            // The copy gets a distinct bitmap built from the source's TempData rather than the
            // same object. Reading graphicsPicture.Image also creates an empty bitmap on the
            // source if it had none.
            Image = new WriteableBitmapLite(graphicsPicture.Image.TempData, false);
            // Cloned so that later rotating or moving the copy leaves the original's transforms
            // untouched.
            RotateTransform = graphicsPicture.RotateTransform.Clone();
            TranslateTransform = graphicsPicture.TranslateTransform.Clone();
            ImageReference = graphicsPicture.ImageReference;
            CanvasChangenHandlerDelegate = graphicsPicture.CanvasChangenHandlerDelegate;
            AddToHistoryDelegate = graphicsPicture.AddToHistoryDelegate;
            this.selected = graphicsPicture.IsSelected;
            this.isVisible = graphicsPicture.IsVisible;
            // Rotation is added before translation, so WPF rotates the picture about its centre
            // first and then shifts the result by the offset.
            var transform = new TransformGroup();
            transform.Children.Add(RotateTransform);
            transform.Children.Add(TranslateTransform);
            Transform = transform;
        }

        /// <summary>
        /// Defaults are a 100 by 100 square at the origin with a 1-unit black outline, scale 1, no
        /// rotation, aspect ratio 1 kept, no stretching, layer 0, and visible.
        /// </summary>
        public GraphicsPicture()
            : this(0,0,100,100, 1, Colors.Black, 1, 0, 1, true, false, 0, 100, 100, true)
        {

        }
        /// <summary>
        /// Draw method
        /// </summary>
        /// <param name="drawingContext">the drawing context to use</param>
        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }

            // The fill and outline are drawn first, so the bitmap drawn into the same Rectangle
            // covers the fill, and base.Draw paints over both.
            drawingContext.DrawRectangle(new SolidColorBrush(fillColor), new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), Rectangle);
            if (image != null)
            {
                drawingContext.DrawImage(image.Image, Rectangle);
            }
            base.Draw(drawingContext);
        }

        /// <summary>
        /// See the base class
        /// </summary>
        public override bool Contains(Point point)
        {
            return Rectangle.Contains(point);
        }

        /// <summary>
        /// Creates PropertiesGraphicsPicture object that contains picture properties 
        /// which could be later serialized
        /// </summary>
        /// <returns>created serializable object</returns>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            PropertiesGraphicsPicture serializedObject;
            GraphicsPicture tempImage = this;
            // With IsCopy the snapshot comes from a fresh copy, so it holds a bitmap rebuilt from
            // TempData instead of the bitmap object this picture draws, which the snapshot would
            // otherwise keep by reference.
            if (IsCopy)
            {
                tempImage = Copy();   
            }
            serializedObject = new PropertiesGraphicsPicture(tempImage);
            return serializedObject;
        }
        public GraphicsPicture Copy()
        {
            return new GraphicsPicture(this);
        }

        /// <summary>
        /// Hidden from the property grid; the value still sets the fill brush in Draw.
        /// </summary>
        [Browsable(false)]
        public override Color FillColor { get { return fillColor; } set { fillColor = value; } }

        [Browsable(true)]
        [Category("Others")]
        public override bool KeepAspectRation { get { return keepAspectRation; } set {
            // RefreshDrawing and CanvasChange run only on a change, and both run before the new
            // value is stored. Writing the current value stores it silently.
            if (keepAspectRation != value)
            {
                RefreshDrawing();
                CanvasChange();
            }
          keepAspectRation = value; } }

        public ImageReference GetImageReference()
        {
            return ImageReference;
        }

        public void SetImageReference(ImageReference imageReference)
        {
            ImageReference = imageReference;
        }

        public void SetAspectRationDimension(int pixelWidth, int pixelHeight, double defaultSize)
        {
            // The ratio is width over height, so a 400x200 bitmap gives 2, and heights below are
            // found by dividing by it.
            aspectRation = (double)pixelWidth / pixelHeight;

            // The size is capped at the bitmap's pixel width, and a cap under 70 is raised to 70.
            // For example, a 50-pixel-wide bitmap with defaultSize 300 yields 70.
            if (defaultSize > pixelWidth) {
                defaultSize = pixelWidth;
                if (defaultSize < 70)
                {
                    defaultSize = 70;
                }
            }

            int minSize = 100;
            // A size not above rectangleLeft + 100 gets rectangleLeft added: with left 50, a size
            // of 120 becomes 170. Example: a 400x200 bitmap, defaultSize 300 and left 0 give width
            // 300 and height 150.
            defaultSize = (defaultSize > rectangleLeft + minSize) ? defaultSize : defaultSize+ rectangleLeft;
            width = (uint)defaultSize;
            height = (uint)(defaultSize / aspectRation);
            // Right becomes the size itself rather than left plus size, and bottom becomes top
            // plus the derived height.
            rectangleRight = defaultSize;
            rectangleBottom = rectangleTop + defaultSize / aspectRation;
            Console.WriteLine(aspectRation);
        }
    }
}
