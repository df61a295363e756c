/*
 * Stores a poly-line's points, bounds, style, layer, visibility, name and transforms in plain
 * fields and XML attributes, and rebuilds a GraphicsPolyLine from them. The constructor copies
 * every value from a live shape. CreateGraphics(DrawingCanvas, bool) rebuilds the shape for a
 * canvas: it wires up the canvas's change and history delegates and settles the Id and name of a
 * pasted copy. The parameterless CreateGraphics rebuilds it for undo and redo with no canvas
 * wiring. Both overloads pass the shape a copy of the point list made by CreateCopyOfPoints.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DrawToolsLib
{
    /// <summary>
    /// Object used to serialize a GraphicsPolyLine object for XML.
    /// </summary>
    public class PropertiesGraphicsPolyLine : PropertiesGraphicsBase
    {
        #region Variables
        List<Point> points;
        double left;
        double top;
        double right;
        double bottom;
        uint lineWidth;
        Color objectColor;
        double rotateAngle;
        protected uint width;
        protected uint height;
        protected double aspectRation;
        protected bool keepAspectRation;
        protected bool stretch;
        #endregion

        #region Xml Attributes

        /// <summary>
        /// The transform values are kept apart from the bounds. The constructor reads them from the
        /// shape's TranslateTransform and RotateTransform, and both CreateGraphics overloads write
        /// them back after the shape is built, because they are not among its constructor's
        /// arguments.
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

        #region Constructors

        public PropertiesGraphicsPolyLine()
        {
        }

        /// <summary>
        /// Use to help serialize the GraphicsPolyLine object to XML. The points are copied, so
        /// later edits to the line leave the saved state unchanged.
        /// </summary>
        public PropertiesGraphicsPolyLine(GraphicsPolyLine polyLine)
        {
            // Throws before any field is set, so a null shape leaves no half-filled snapshot.
            if (polyLine == null)
                throw new ArgumentNullException("polyLine");

            this.points = CreateCopyOfPoints(polyLine.Points);
            this.left = polyLine.Left;
            this.top = polyLine.Top;
            this.right = polyLine.Right;
            this.bottom = polyLine.Bottom;
            this.lineWidth = polyLine.LineWidth;
            this.objectColor = polyLine.ObjectColor;
            this.actualScale = polyLine.ActualScale;
            this.ID = polyLine.Id;
            this.selected = polyLine.IsSelected;
            this.rotateAngle = polyLine.RotateAngle;
            this.width = polyLine.Width;
            this.height = polyLine.Height;
            this.aspectRation = polyLine.AspectRation;
            this.keepAspectRation = polyLine.KeepAspectRation;
            this.stretch = polyLine.Stretch;
            this.layerDepth = polyLine.LayerDepth;
            this.name = polyLine.Name;
            this.IsVisible = polyLine.IsVisible;
            this.OffsetX = polyLine.TranslateTransform.X;
            this.OffsetY = polyLine.TranslateTransform.Y;
            this.Angle = polyLine.RotateTransform.Angle;
            this.CenterX = polyLine.RotateTransform.CenterX;
            this.CenterY = polyLine.RotateTransform.CenterY;
        }

        #endregion

        /// <summary>
        /// Rebuilds the poly-line on the canvas; a copy keeps its new Id and gets a new name.
        /// </summary>
        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false)
        {
            // A fresh copy of the points lets the same snapshot be restored more than once:
            // pasting it twice gives two shapes whose later edits do not touch each other or the
            // stored list.
            GraphicsShape polyLine = new GraphicsPolyLine(CreateCopyOfPoints(this.points), left, top, right, bottom, lineWidth, objectColor, actualScale,
                rotateAngle, this.aspectRation, this.keepAspectRation, this.stretch, layerDepth, width, height, this.IsVisible, true);

            polyLine.RotateTransform.Angle = this.Angle;
            polyLine.RotateTransform.CenterX = this.CenterX;
            polyLine.RotateTransform.CenterY = this.CenterY;
            polyLine.TranslateTransform.X = this.OffsetX;
            polyLine.TranslateTransform.Y = this.OffsetY;
            // Connects the rebuilt shape to the canvas's change notification and undo history;
            // drawingCanvas must not be null here.
            polyLine.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(drawingCanvas.CanvasChanged);
            polyLine.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;
            polyLine.Name = this.name;

            // An ID of 0 means no id was stored; the shape then keeps the one its constructor gave
            // it, and its selection is not restored. For a copy the new Id is kept and the name is
            // rebuilt from the type text and the counter, for example "_3" when GetShapeCount
            // returns 3.
            if (ID != 0)
            {
                if (!isCopy)
                    polyLine.Id = ID;
                else
                    polyLine.Name = polyLine.GetGraphicType() + "_" + drawingCanvas.ShapeCounter.GetShapeCount(polyLine.GetType().Name);

                polyLine.IsSelected = selected;
            }

            // Redraws only after the transforms, name and Id are set, so the first drawing shows
            // the restored state.
            polyLine.RefreshDrawing();

            return polyLine;
        }

        //Used for Undo/Redo
        public override GraphicsBase CreateGraphics()
        {
            // Undo and redo path: no canvas delegates are attached here, any stored nonzero ID is
            // always put back, and the selection is not touched.
            GraphicsShape polyLine = new GraphicsPolyLine(CreateCopyOfPoints(this.points), left, top, right, bottom, lineWidth, objectColor, actualScale,
                rotateAngle, this.aspectRation, this.keepAspectRation, this.stretch, layerDepth, width, height, this.IsVisible, true);

            polyLine.RotateTransform.Angle = this.Angle;
            polyLine.RotateTransform.CenterX = this.CenterX;
            polyLine.RotateTransform.CenterY = this.CenterY;
            polyLine.TranslateTransform.X = this.OffsetX;
            polyLine.TranslateTransform.Y = this.OffsetY;
            polyLine.Name = this.name;

            if (ID != 0)
                polyLine.Id = ID;

            polyLine.RefreshDrawing();

            return polyLine;
        }

        #region Properties

        /// <summary>
        /// Unlike the constructor and CreateGraphics, the getter and setter hand over the list
        /// itself and make no copy.
        /// </summary>
        public List<Point> Points
        {
            get { return this.points; }
            set { this.points = value; }
        }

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
    }
}
