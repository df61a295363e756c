/*
 * Snapshots a GraphicsStar into a serializable object and rebuilds a new star from it. The
 * constructor that takes a GraphicsStar copies its geometry, colors, sizing flags, vertex count
 * and internal radius. It also copies the base data (ID, selection, layer depth, name, visibility)
 * and, separately, the live rotate and translate transform values. CreateGraphics feeds the same
 * values back into the GraphicsStar constructor, reapplies the transforms, and calls
 * RefreshDrawing last so the drawing reflects every restored value. The overload that takes a
 * DrawingCanvas also wires the canvas callbacks and handles copies; the parameterless one does
 * neither.
 */
#region

using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using DrawToolsLib;

#endregion

namespace DrawToolsLib {
    /// <summary>
    /// Writable (serialized) version of the GraphicsStar.
    /// </summary>
    public class PropertiesGraphicsStar : PropertiesGraphicsBase {
        #region - Private Variables -

        /// <summary>
        /// XmlSerializer does not write private or protected fields, so these values are stored and
        /// restored only through the public read/write properties further down.
        /// </summary>
        private double left;
        private double top;
        private double right;
        private double bottom;
        private uint lineWidth;
        private Color objectColor;
        private Color fillColor;
        private double rotateAngle;
        protected uint width = 0;
        protected uint height = 0;
        protected double aspectRation;
        protected bool keepAspectRation;
        protected bool stretch = false;
        private uint vertices;
        private uint internalRadius;

        #endregion

        #region - Transform Fields -

        /// <summary>
        /// Public fields marked XmlAttribute are written as attributes of the element instead of
        /// child elements; these five hold the transform state that the constructor reads from
        /// TranslateTransform and RotateTransform.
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

        //----------------------------------------------------------------------------------------

        #region - Constructors -

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PropertiesGraphicsStar() {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="star">Star being deserialized.</param>
        public PropertiesGraphicsStar(GraphicsStar star) {
            // Rejects a null source up front, since every following line dereferences star.
            if (star == null) {
                throw new ArgumentNullException("star");
            }

            left = star.Left;
            top = star.Top;
            right = star.Right;
            bottom = star.Bottom;
            lineWidth = star.LineWidth;
            objectColor = star.ObjectColor;
            // actualScale, ID, selected, layerDepth, name and IsVisible are not declared in this
            // class and come from PropertiesGraphicsBase.
            actualScale = star.ActualScale;
            ID = star.Id;
            selected = star.IsSelected;
            fillColor = star.FillColor;
            rotateAngle = star.RotateAngle;
            width = star.Width;
            height = star.Height;
            aspectRation = star.AspectRation;
            keepAspectRation = star.KeepAspectRation;
            stretch = star.Stretch;
            layerDepth = star.LayerDepth;
            vertices = star.Vertices;
            internalRadius = star.InternalRadius;
            name = star.Name;

	        IsVisible = star.IsVisible;

            // The offsets and rotation center come from the star's transform objects, apart from
            // the rotateAngle field above, so both sets of values are kept and restored.
            OffsetX = star.TranslateTransform.X;
            OffsetY = star.TranslateTransform.Y;
            Angle = star.RotateTransform.Angle;
            CenterX = star.RotateTransform.CenterX;
            CenterY = star.RotateTransform.CenterY;
        }

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Misc Functions -

        /// <summary>
        /// Create a graphics object from the serialized properties.
        /// </summary>
        /// <param name="drawingCanvas">Handle to the drawing canvas.</param>
        /// <param name="isCopy">Whether the new object is a copy and gets a new name.</param>
        /// <returns>New graphics object.</returns>
        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false) {
            // Arguments are positional and must follow the GraphicsStar constructor's parameter
            // order exactly; swapping two of the same type, such as width and height, would still
            // compile and silently exchange them. Transforms are not constructor arguments and are
            // set on the new object afterwards.
            GraphicsShape newStar = new GraphicsStar(left, top, right, bottom, lineWidth, objectColor, actualScale, fillColor, rotateAngle, aspectRation, keepAspectRation, stretch, layerDepth, width, height, vertices, internalRadius, IsVisible);
            newStar.RotateTransform.Angle = Angle;
            newStar.RotateTransform.CenterX = CenterX;
            newStar.RotateTransform.CenterY = CenterY;
            newStar.TranslateTransform.X = OffsetX;
            newStar.TranslateTransform.Y = OffsetY;
            // Connects the new star to this canvas's change notification and history; the
            // parameterless overload skips this step.
            newStar.CanvasChangenHandlerDelegate = drawingCanvas.CanvasChanged;
            newStar.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;

            // The stored name is set first so a copy can overwrite it below. An ID of 0 skips the
            // whole block: the object keeps whatever Id its constructor gave it, keeps the stored
            // name, and gets no selection restored. A non-copy reuses the stored ID. A copy keeps
            // the constructor's Id and is renamed to the graphic type, an underscore and the
            // canvas's count for the runtime type name. For example, type T with count 4 gives
            // "T_4".
            newStar.Name = name;
            if (ID != 0) {
                if (!isCopy) {
                    newStar.Id = ID;
                }
                else {
                    newStar.Name = newStar.GetGraphicType() + "_" + drawingCanvas.ShapeCounter.GetShapeCount(newStar.GetType().Name);
                }
                newStar.IsSelected = selected;
            }
            // Runs after all properties and transforms are set, so the rendering reflects the
            // restored state.
            newStar.RefreshDrawing();

            return newStar;
        }

        /// <summary>
        /// Same reconstruction without a canvas: no change or history delegates, no copy renaming
        /// and no selection restore, and a nonzero ID is always reused.
        /// </summary>
        public override GraphicsBase CreateGraphics() {

            GraphicsShape newStar = new GraphicsStar(left, top, right, bottom, lineWidth, objectColor, actualScale, fillColor, rotateAngle, aspectRation, keepAspectRation, stretch, layerDepth, width, height, vertices, internalRadius, IsVisible);
            newStar.RotateTransform.Angle = Angle;
            newStar.RotateTransform.CenterX = CenterX;
            newStar.RotateTransform.CenterY = CenterY;
            newStar.TranslateTransform.X = OffsetX;
            newStar.TranslateTransform.Y = OffsetY;

            newStar.Name = name;
            if (ID != 0) {
                newStar.Id = ID;
            }
            newStar.RefreshDrawing();

            return newStar;
        }

        #endregion

        //---------------------------------------------------------

        #region - Public Properties -
        //------------------------------

        /// <summary>
        /// Get / Set the left coordinate.
        /// </summary>
        public double Left {
            get { return left; }
            set { left = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the top coordinate.
        /// </summary>
        public double Top {
            get { return top; }
            set { top = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the right coordinate.
        /// </summary>
        public double Right {
            get { return right; }
            set { right = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the bottom coordinate.
        /// </summary>
        public double Bottom {
            get { return bottom; }
            set { bottom = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the line width.
        /// </summary>
        public uint LineWidth {
            get { return lineWidth; }
            set { lineWidth = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the foregroud color.
        /// </summary>
        public Color ObjectColor {
            get { return objectColor; }
            set { objectColor = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the background color.
        /// </summary>
        public Color FillColor {
            get { return fillColor; }
            set { fillColor = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set the rotate angle.
        /// </summary>
        public double RotateAngle {
            get { return rotateAngle; }
            set { rotateAngle = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set graphics width.
        /// </summary>
        public uint Width {
            get { return width; }
            set { width = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set graphics height.
        /// </summary>
        public uint Height {
            get { return height; }
            set { height = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set graphic apsectRatio.
        /// </summary>
        public double AspectRation {
            get { return aspectRation; }
            set { aspectRation = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set keepAspectRatio.
        /// </summary>
        public bool KeepAspectRation {
            get { return keepAspectRation; }
            set { keepAspectRation = value; }
        }
        //------------------------------

        /// <summary>
        /// Get / Set Stretch.
        /// </summary>
        public bool Stretch {
            get { return stretch; }
            set { stretch = value; }
        }

        /// <summary>
        /// Number of star vertices, copied from GraphicsStar.Vertices and passed back to its
        /// constructor.
        /// </summary>
        public uint Vertices {
            get { return vertices; }
            set { vertices = value; }
        }

        /// <summary>
        /// Inner radius of the star, copied from GraphicsStar.InternalRadius; being uint, it holds
        /// no negative or fractional values.
        /// </summary>
        public uint InternalRadius {
            get { return internalRadius; }
            set { internalRadius = value; }
        }
        #endregion
    }
}
