/*
 * Captures an ellipse-like shape's bounds, colors, sizing flags, transforms and identity in a
 * plain object that XmlSerializer can write, and rebuilds a live shape from it. The constructor
 * copies these values from a GraphicsRectangleBase. Both CreateGraphics overloads build the shape
 * through NewShape and then reapply the stored transforms and name. The canvas overload also
 * reconnects the change and history delegates and handles the copy case. The parameterless
 * overload, used for undo and redo, restores only the Id.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DrawToolsLib
{
	/// <summary>
	/// Object used to serialize a GraphicsEllipse object for XML.
	/// </summary>
    public class PropertiesGraphicsEllipse : PropertiesGraphicsBase
    {
        #region Variables
        /// <summary>
        /// Bounding-box edges as the source shape reports them. The rotate and translate transforms
        /// are stored separately in the attribute fields below.
        /// </summary>
        double left;
        double top;
        double right;
        double bottom;
        uint lineWidth;
        Color objectColor;
        Color fillColor;
        double rotateAngle;

        /// <summary>
        /// Size and aspect settings, passed unchanged to the shape constructor in NewShape.
        /// </summary>
        protected uint width;
        protected uint height;
        protected double aspectRation;
        protected bool keepAspectRation;
        protected bool stretch;
        #endregion

        #region Xml Attributes

        /// <summary>
        /// Translation offset, rotation angle and rotation centre are written as XML attributes.
        /// CreateGraphics copies them straight back onto the new shape's TranslateTransform and
        /// RotateTransform.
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
        #endregion
        #region public Methods

        public double AspectRation
        {
            get { return this.aspectRation; }
            set { this.aspectRation = value; }
        }

        public bool KeepAspectRation
        {
            get { return this.keepAspectRation; }
            set { this.keepAspectRation = value; }
        }

        public bool Stretch
        {
            get { return this.stretch; }
            set { this.stretch = value; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before
        /// filling in its members.
        /// </summary>
        public PropertiesGraphicsEllipse()
        {
        }

        /// <summary>
        /// Use to help serialize the GraphicsEllipse object to XML.
        /// </summary>
        /// <param name="ellipse"></param>
        public PropertiesGraphicsEllipse(GraphicsRectangleBase ellipse)
        {
            if (ellipse == null)
                throw new ArgumentNullException("ellipse");

            this.left = ellipse.Left;
            this.top = ellipse.Top;
            this.right = ellipse.Right;
            this.bottom = ellipse.Bottom;
            this.lineWidth = ellipse.LineWidth;
            this.objectColor = ellipse.ObjectColor;
            // actualScale, ID and selected are not public, so XmlSerializer does not write them.
            // They carry over only when this object is used in memory.
            this.actualScale = ellipse.ActualScale;
            this.ID = ellipse.Id;
            this.selected = ellipse.IsSelected;
            this.fillColor = ellipse.FillColor;
            this.rotateAngle = ellipse.RotateAngle;
            this.width = ellipse.Width;
            this.height = ellipse.Height;
            this.aspectRation = ellipse.AspectRation;
            this.keepAspectRation = ellipse.KeepAspectRation;
            this.stretch = ellipse.Stretch;
            this.layerDepth = ellipse.LayerDepth;
            this.name = ellipse.Name;
            // Goes through the inherited property because the base class keeps its visibility
            // field private.
            this.IsVisible = ellipse.IsVisible;
            //Extended transformation
            this.OffsetX = ellipse.TranslateTransform.X;
            this.OffsetY = ellipse.TranslateTransform.Y;
            // Stores the RotateTransform angle and centre separately from rotateAngle, which is
            // passed to the shape constructor instead.
            this.Angle = ellipse.RotateTransform.Angle;
            this.CenterX = ellipse.RotateTransform.CenterX;
            this.CenterY = ellipse.RotateTransform.CenterY;
        }

        #endregion
        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false)
        {
            // The shape returned here already holds the bounds, colors, sizes, layer depth and
            // visibility. Only the transforms, delegates, name and identity are applied
            // afterwards.
            GraphicsShape graphPlot = NewShape();

            //Used to extend transformation
            graphPlot.RotateTransform.Angle = this.Angle;
            graphPlot.RotateTransform.CenterX = this.CenterX;
            graphPlot.RotateTransform.CenterY = this.CenterY;
            graphPlot.TranslateTransform.X = this.OffsetX;
            graphPlot.TranslateTransform.Y = this.OffsetY;
            // Reconnects the shape to this canvas so its property setters can raise CanvasChanged
            // and add undo commands. GraphicsBase skips both calls while the delegates are null.
            graphPlot.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(drawingCanvas.CanvasChanged);
            graphPlot.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;
            graphPlot.Name = this.name;

            // With ID 0 the shape keeps the Id it got at construction, and its selection is left
            // as constructed.
            if (ID != 0)
            {
                // A copy keeps the new shape's own Id rather than the source's, and gets a fresh
                // name. That name is the type name without "Graphics", an underscore, then the
                // counter; for example, GraphicsEllipse with a count of 3 gives "Ellipse_3".
                if (!isCopy)
                    graphPlot.Id = ID;
                else
                    graphPlot.Name = graphPlot.GetGraphicType() + "_" + drawingCanvas.ShapeCounter.GetShapeCount(graphPlot.GetType().Name);

                graphPlot.IsSelected = selected;
            }

            // Renders once all values are in place. When ID is 0 the IsSelected setter, which also
            // redraws, is skipped, so this call is still needed.
            graphPlot.RefreshDrawing();

            return graphPlot;
        }
        /// <summary>
        /// The shape both CreateGraphics overloads restore; a rectangle, line or text, stored the
        /// same way, gives its own.
        /// </summary>
        protected virtual GraphicsShape NewShape()
        {
            // Arguments follow the GraphicsEllipse constructor's order. The shape's rotateAngle
            // and layer depth come from here, not from the transform fields.
            return new GraphicsEllipse(left, top, right, bottom, lineWidth, objectColor, actualScale, fillColor, rotateAngle, this.aspectRation, this.keepAspectRation, this.stretch, layerDepth, width, height, this.IsVisible);
        }

        //Used for Undo/Redo
        public override GraphicsBase CreateGraphics()
        {
            // Same rebuild as the canvas overload, but without delegates, renaming or selection.
            // The returned shape therefore raises no change notification and adds no history until
            // its delegates are set.
            GraphicsShape graphPlot = NewShape();

            //Used to extend transformation
            graphPlot.RotateTransform.Angle = this.Angle;
            graphPlot.RotateTransform.CenterX = this.CenterX;
            graphPlot.RotateTransform.CenterY = this.CenterY;
            graphPlot.TranslateTransform.X = this.OffsetX;
            graphPlot.TranslateTransform.Y = this.OffsetY;
            graphPlot.Name = this.name;

            // There is no copy case here, so any stored nonzero Id is restored as is.
            if (ID != 0)
                graphPlot.Id = ID;

            graphPlot.RefreshDrawing();

            return graphPlot;
        }
        #region Properties

        /// <summary>
        /// Public wrappers over the private fields. XmlSerializer reads and writes these as child
        /// elements.
        /// </summary>
        public double Left
        {
            get { return this.left; }
            set { this.left = value; }
        }

        public double Top
        {
            get { return this.top; }
            set { this.top = value; }
        }

        public double Right
        {
            get { return this.right; }
            set { this.right = value; }
        }

        public double Bottom
        {
            get { return this.bottom; }
            set { this.bottom = value; }
        }
        public uint LineWidth
        {
            get { return this.lineWidth; }
            set { this.lineWidth = value; }
        }

        public Color ObjectColor
        {
            get { return this.objectColor; }
            set { this.objectColor = value; }
        }

        public Color FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        public double RotateAngle
        {
            get { return this.rotateAngle; }
            set { this.rotateAngle = value; }
        }

        public uint Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public uint Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        #endregion
    }
}
