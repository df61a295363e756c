using System;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// Ellipse class.
    /// </summary>
    [TELREVIO.Core.LocalizedDisplayName("nameGraphicsEllipse")]
    public class GraphicsEllipse : GraphicsRectangleBase
    {
        #region [Constructors]

        /// <summary>
/// Constructor. Creates an instance of the <see cref="GraphicsEllipse"/>
/// class with the specified left, top, right, bottom, line width,
/// object color, actual scale and fill color.
/// </summary>
/// <param name="left">Specifies a value indicating the left side
/// of the rectangle</param>
/// <param name="top">Specifies a value indicating the top side
/// of the rectangle</param>
/// <param name="right">Specifies a value indicating the right side
/// of the rectangle</param>
/// <param name="bottom">Specifies a value indicating the bottom side
/// of the rectangle</param>
/// <param name="lineWidth">Specifies a drawing line width</param>
/// <param name="objectColor">Specifies a drawing line color</param>
/// <param name="actualScale">Specifies an actual scale</param>
/// <param name="fillColor">Specified a fill color</param>
/// <param name="rotateAngle">Specifies a rotating angle</param>
        public GraphicsEllipse(double left, double top, double right,
            double bottom, uint lineWidth, Color objectColor, double actualScale, Color fillColor, double rotateAngle,
            double aspectRation, bool keepAspectRation, bool stretch, uint layerDepth, uint width, uint height, bool isVisible)
        {
            // Same property setup as the freeform shape, and rotation is always allowed. The
            // parameterless constructor gives a 100 by 100 box at the origin with a black outline
            // of width 1 and a transparent fill.
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            this.fillColor = fillColor;
            this.rotateAngle = rotateAngle;
            canRotate = true;
            this.aspectRation = aspectRation;
            this.keepAspectRation = keepAspectRation;
            this.stretch = stretch;
            this.layerDepth = layerDepth;
            this.width = width;
            this.height = height;
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsEllipse"/> class 
        /// with default values.
        /// </summary>
        public GraphicsEllipse() : this(0, 0, 100, 100, 1, Colors.Black, 1.0, Colors.Transparent, 0, 1.0, false, false, 0, 100, 100, true) { }
        #endregion

        #region [Methods]

        /// <summary>
        /// Draw the ellipse-object using the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">Drawing context to use to draw the ellipse</param>
        /// <exception cref="ArgumentNullException">Throws exception if drawingContext isn't specified</exception>
        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            // The ellipse is inscribed in Rectangle. Example: (0,0)-(100,60) gives centre (50,30)
            // and radii 50 and 30. Rect widths are never negative, so neither are the radii.
            Rect rect = Rectangle;
            Point center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            double xradius = (rect.Right - rect.Left) / 2;
            double yradius = (rect.Bottom - rect.Top) / 2;
            drawingContext.DrawEllipse(new SolidColorBrush(this.fillColor),
                new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), center, xradius, yradius);
            // The base draws afterwards, so its overlays sit on top of the ellipse.
            base.Draw(drawingContext);
        }

        /// <summary>
        /// Tests whether the point is contained in the object.
        /// </summary>
        /// <param name="point">Specified point to test</param>
        /// <returns>Returns value indicates whether the point is contained in the ellipse-object</returns>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;

            // A selected ellipse hits anywhere in its bounding box, including the corners outside
            // the curve. An unselected one hits only on the ellipse itself.
            if (IsSelected)
                return Rectangle.Contains(point);
            EllipseGeometry eg = new EllipseGeometry(Rectangle);
            // Stroke tolerance here is ActualLineWidth, not LineHitTestWidth as in the freeform
            // shape.
            return eg.FillContains(point) || eg.StrokeContains(new Pen(Brushes.Black, ActualLineWidth), point);
        }

        /// <summary>
        /// Tests whether any part of the object lies within the specified bounding rectangle.
        ///</summary>
        ///<param name="rectangle">Specified rectangle to test</param>
        ///<returns>Returns value indicates whether the bounding object and the specified rectangle 
        ///intersect</returns>
        public override bool IntersectsWith(Rect rectangle)
        {
            if (!IsVisible)
                return false;
            // Tests against the ellipse area, not its bounding box, so a rectangle covering only a
            // corner of the box does not select it.
            rectangle = TranslateRect(rectangle);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rectangle);
            EllipseGeometry eg = new EllipseGeometry(Rectangle);
            PathGeometry intersectGeometry = Geometry.Combine(rectangleGeometry, eg, GeometryCombineMode.Intersect, null);
            return !intersectGeometry.IsEmpty();
        }

        /// <summary>
        /// Creates a deep copy PropertiesGraphicsBase class, 
        /// which will be serialized to save the object.
        /// </summary>
        /// <returns>Copy of the <see cref="PropertiesGraphicsBase"/> class.</returns>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            // IsCopy is not passed to the properties object.
            return new PropertiesGraphicsEllipse(this);
        }
    }
    #endregion
}
