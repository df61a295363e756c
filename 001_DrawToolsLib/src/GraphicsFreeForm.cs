using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DrawToolsLib.Properties;

namespace DrawToolsLib
{
    /// <summary>
    /// Implements a FreeForm drawing class.
    /// </summary>
    [TELREVIO.Core.LocalizedDisplayName("nameGraphicsFreeForm")]
    public class GraphicsFreeForm : GraphicsMultiPointBase
    {
        #region [Variables]

        /// <summary>
        /// Cached outline used by Contains and IntersectsWith. It is built on first access and
        /// rebuilt on every Draw, so hit tests see the points as of the last draw.
        /// </summary>
        private PathGeometry pathGeometry;
        /// <summary>
        /// False while points are still being placed. The outline stays open, a dashed line runs
        /// from the last point to finalSegmentPoint, and the rotation tracker is hidden.
        /// </summary>
        private bool showFullPolygon;
        /// <summary>
        /// Current rubber-band end point, set by DrawNextSegmentDashed.
        /// </summary>
        private Point finalSegmentPoint;
        /// <summary>
        /// Shared by all instances and loaded once from the PolyHandle resource bytes.
        /// </summary>
        static Cursor handleCursor;

        #endregion

        #region [Constructors]

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsFreeForm"/> 
        /// class with the specified points, line with, object color and 
        /// actual scale.
        /// </summary>
        /// <param name="points">Stores the points of each corner of the polygon</param>
        /// <param name="left">Specifies a value indicating the left side of the rectangle</param>
        /// <param name="top">Specifies a value indicating the top side of the rectangle</param>
        /// <param name="right">Specifies a value indicating the right side of the rectangle</param>
        /// <param name="bottom">Specifies a value indicating the bottom side of the rectangle</param>
        /// <param name="lineWidth">Specifies the drawing line width</param>
        /// <param name="objectColor">Specifies the drawing line color</param>
        /// <param name="actualScale">Specifies the actual scale</param>
        /// <param name="fillColor">Specifies the fill color</param>
        /// <param name="rotateAngle">Specifies the rotation angle</param>
        /// <param name="showFullPolygon">Indicates whether the polygon is finished</param>
        public GraphicsFreeForm(List<Point> points, double left, double top, double right,
            double bottom, uint lineWidth, Color objectColor, double actualScale,
            Color fillColor, double rotateAngle, double aspectRation,
            bool keepAspectRation, bool stretch, uint layerDepth,
            uint width, uint height, bool isVisible,
            bool showFullPolygon = true)
            : base(points)
        {
            // showFullPolygon defaults to true, so shapes created without it come out closed. Pass
            // false only while drawing interactively.
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            this.fillColor = fillColor;
            this.rotateAngle = rotateAngle;
            this.aspectRation = aspectRation;
            this.keepAspectRation = keepAspectRation;
            this.stretch = stretch;
            this.layerDepth = layerDepth;
            this.width = width;
            this.height = height;
            this.showFullPolygon = showFullPolygon;
            this.isVisible = isVisible;
            canRotate = true;
        }

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsFreeForm"/>
        /// class with default points, line width, colors and scale.
        /// </summary>
        public GraphicsFreeForm() : this(
            new List<Point>() { new Point(0, 0), new Point(100, 100), new Point(0, 100) },
            0, 0, 100, 100, 1, Colors.Black, 1.0, Colors.Transparent, 0, 1.0, false, false, 0, 100, 100, true, true) { }

        static GraphicsFreeForm()
        {
            MemoryStream stream = new MemoryStream(Resources.PolyHandle);
            handleCursor = new Cursor(stream);
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Gets the pathGeometry of the polygon.
        /// </summary>
        /// <value>A <see cref="Geometry"/> used to render the control.</value>
        [System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public PathGeometry PathGeometry
        {
            get
            {
                if (pathGeometry == null)
                {
                    pathGeometry = GetGeometryFromPoints(Points);
                }
                return pathGeometry;
            }
            private set
            {
                pathGeometry = value;
            }
        }
        #endregion

        #region [Methods]
        /// <summary>
        /// Moves the dashed preview end and redraws. It is only visible while showFullPolygon is
        /// false.
        /// </summary>
        internal void DrawNextSegmentDashed(Point point)
        {
            this.finalSegmentPoint = point;
            RefreshDrawing();
        }

        /// <summary>
        /// Get geometry from points.
        /// </summary>
        /// <param name="points">Input points over which create the geometry</param>
        /// <returns>Geometry created from the list of points</returns>
        private PathGeometry GetGeometryFromPoints(List<Point> points)
        {
            // Example: for (0,0),(100,100),(0,100) the figure starts at (0,0) and gets segments to
            // all three points, the first of zero length. Closing then adds the edge back to
            // (0,0). An empty list gives a figure with no segments.
            PathFigure figure = new PathFigure();
            if (points.Count >= 1)
                figure.StartPoint = points[0];
            for (int i = 0; i <= points.Count; i++)
            {
                if (i != points.Count)
                {
                    LineSegment lineSegment = new LineSegment(points[i], true);
                    figure.Segments.Add(lineSegment);
                }
            }
            // Closed only once finished, so the outline under construction is not joined back to
            // its start.
            figure.IsClosed = showFullPolygon;

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Call when the user finishes placing points. It closes the outline and brings back the
        /// rotation tracker.
        /// </summary>
        public void EndOfCreatingPolygon()
        {
            this.showFullPolygon = true;
            RefreshDrawing();
        }

        /// <summary>
        /// Draw the polygon-object using the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">Drawing context to use to draw the polygon</param>
        /// <exception cref="ArgumentNullException">Throws exception if drawingContext isn't specified</exception>
        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            // Rebuilt each draw so point edits show, and this also refreshes the cache used for
            // hit testing.
            this.PathGeometry = GetGeometryFromPoints(Points);
            drawingContext.DrawGeometry(new SolidColorBrush(this.fillColor), new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth),
                this.PathGeometry);
            // The preview reads the last point, so at least one point must exist while unfinished.
            if (!showFullPolygon)
            {
                Pen pen = new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth);
                pen.DashStyle = DashStyles.Dash;
                drawingContext.DrawLine(pen, Points[Points.Count - 1], finalSegmentPoint);
            }
            // The base draws afterwards, so its overlays sit on top of the shape.
            base.Draw(drawingContext);
        }

        /// <summary>
        /// Does hit test on object.
        /// </summary>
        /// <remarks>
        /// Overrode to make hit test on the path itself instead of the
        /// bounding rectangle.
        /// </remarks>
        /// <param name="point">Specified point to test</param>
        /// <returns>Returns Value indicating if object is being hit</returns>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;
            // A point hits anywhere inside the enclosed area, even with a transparent fill, or
            // within LineHitTestWidth of the outline.
            return this.PathGeometry.FillContains(point) ||
                this.PathGeometry.StrokeContains(new Pen(Brushes.Black, this.LineHitTestWidth), point);
        }

        /// <summary>
        /// Creates a deep copy PropertiesGraphicsBase class,
        /// which will be serialized to save the object.
        /// </summary>
        /// <returns>Copy of the <see cref="PropertiesGraphicsBase"/> class.</returns>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            // Unlike the ellipse, IsCopy is passed on.
            return new PropertiesGraphicsFreeForm(this, IsCopy);
        }

        /// <summary>
        /// Get the number of handles.
        /// </summary>
        public override int HandleCount
        {
            // One handle per vertex, so a triangle has three.
            get { return this.Points.Count; }
        }

        /// <summary>
        /// Gets cursor for the handle
        /// </summary>
        /// <param name="handleNumber">Handle index</param>
        /// <returns>Returns instance of System.Windows.Input.Cursor class which value indicates the cursor to display</returns>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            // Every vertex handle uses the same cursor.
            return handleCursor;
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            if (!IsVisible)
                return false;
            // The selection rectangle goes through TranslateRect before being compared with the
            // area of the path.
            rectangle = TranslateRect(rectangle);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rectangle);
            PathGeometry intersectGeometry = Geometry.Combine(rectangleGeometry, this.PathGeometry, GeometryCombineMode.Intersect, null);
            return !intersectGeometry.IsEmpty();
        }

        internal override void DrawRotationTracker(DrawingContext drawingContext)
        {
            // The rotation tracker appears only for a finished polygon.
            if (showFullPolygon)
                base.DrawRotationTracker(drawingContext);
        }
        #endregion
    }
}
