using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DrawToolsLib.Properties;

namespace DrawToolsLib
{
    /// <summary>
    /// An open line through its points, drawn like GraphicsFreeForm but neither closed nor filled.
    /// </summary>
    [TELREVIO.Core.LocalizedDisplayName("nameGraphicsPolyLine")]
    public class GraphicsPolyLine : GraphicsMultiPointBase
    {
        #region [Variables]

        /// <summary>
        /// Cached path used by Contains and IntersectsWith, rebuilt on every Draw.
        /// </summary>
        private PathGeometry pathGeometry;
        /// <summary>
        /// False while points are still being placed: a dashed line runs from the last point to
        /// finalSegmentPoint and the rotation tracker is hidden.
        /// </summary>
        private bool isFinished;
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
        /// Constructor. The parameters are those of the <see cref="GraphicsFreeForm"/> constructor
        /// without the fill color; isFinished is false only while the line is being drawn.
        /// </summary>
        public GraphicsPolyLine(List<Point> points, double left, double top, double right,
            double bottom, uint lineWidth, Color objectColor, double actualScale,
            double rotateAngle, double aspectRation,
            bool keepAspectRation, bool stretch, uint layerDepth,
            uint width, uint height, bool isVisible,
            bool isFinished = true)
            : base(points)
        {
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            this.rotateAngle = rotateAngle;
            this.aspectRation = aspectRation;
            this.keepAspectRation = keepAspectRation;
            this.stretch = stretch;
            this.layerDepth = layerDepth;
            this.width = width;
            this.height = height;
            this.isFinished = isFinished;
            this.isVisible = isVisible;
            canRotate = true;
        }

        /// <summary>
        /// Constructor. Creates a finished line through three default points.
        /// </summary>
        public GraphicsPolyLine() : this(
            new List<Point>() { new Point(0, 0), new Point(100, 100), new Point(0, 100) },
            0, 0, 100, 100, 1, Colors.Black, 1.0, 0, 1.0, false, false, 0, 100, 100, true, true) { }

        static GraphicsPolyLine()
        {
            MemoryStream stream = new MemoryStream(Resources.PolyHandle);
            handleCursor = new Cursor(stream);
        }

        #endregion

        #region [Properties]

        [Browsable(false)]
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

        /// <summary>
        /// A poly-line has no fill.
        /// </summary>
        [Browsable(false)]
        public override Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        /// <summary>
        /// One handle per point.
        /// </summary>
        public override int HandleCount
        {
            get { return this.Points.Count; }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// Moves the dashed preview end and redraws. It is only visible while the line is not
        /// finished.
        /// </summary>
        internal void DrawNextSegmentDashed(Point point)
        {
            this.finalSegmentPoint = point;
            RefreshDrawing();
        }

        /// <summary>
        /// Call when the user finishes placing points: the preview goes and the rotation tracker
        /// comes back.
        /// </summary>
        public void EndOfCreatingPolyLine()
        {
            this.isFinished = true;
            RefreshDrawing();
        }

        /// <summary>
        /// An open, unfilled figure through the points.
        /// </summary>
        private PathGeometry GetGeometryFromPoints(List<Point> points)
        {
            PathFigure figure = new PathFigure();
            if (points.Count >= 1)
                figure.StartPoint = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                figure.Segments.Add(new LineSegment(points[i], true));
            }
            figure.IsClosed = false;
            figure.IsFilled = false;

            return new PathGeometry() { Figures = { figure } };
        }

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            this.PathGeometry = GetGeometryFromPoints(Points);
            drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), this.PathGeometry);
            if (!isFinished)
            {
                Pen pen = new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth);
                pen.DashStyle = DashStyles.Dash;
                drawingContext.DrawLine(pen, Points[Points.Count - 1], finalSegmentPoint);
            }
            base.Draw(drawingContext);
        }

        /// <summary>
        /// Hits within LineHitTestWidth of the line.
        /// </summary>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;
            return this.PathGeometry.StrokeContains(new Pen(Brushes.Black, this.LineHitTestWidth), point);
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            if (!IsVisible)
                return false;
            rectangle = TranslateRect(rectangle);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rectangle);
            Geometry line = this.PathGeometry.GetWidenedPathGeometry(new Pen(Brushes.Black, this.LineHitTestWidth));
            PathGeometry intersectGeometry = Geometry.Combine(rectangleGeometry, line, GeometryCombineMode.Intersect, null);
            return !intersectGeometry.IsEmpty();
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return handleCursor;
        }

        /// <summary>
        /// The rotation tracker appears only for a finished line.
        /// </summary>
        internal override void DrawRotationTracker(DrawingContext drawingContext)
        {
            if (isFinished)
                base.DrawRotationTracker(drawingContext);
        }

        /// <summary>
        /// Creates the object which is serialized to save the poly-line.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsPolyLine(this);
        }

        #endregion
    }
}
