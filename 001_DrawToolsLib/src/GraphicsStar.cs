using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// Star class: a star polygon inscribed in the rectangle, with its first point at the top.
    /// </summary>
    [LocalizedDisplayName("nameGraphicsStar")]
    public class GraphicsStar : GraphicsRectangleBase
    {
        #region [Variables]

        private uint vertices;
        /// <summary>
        /// Radius of the inner corners in percent of the outer radius.
        /// </summary>
        private uint internalRadius;

        #endregion

        #region [Constructors]

        /// <summary>
        /// Constructor. The parameters are those of the <see cref="GraphicsEllipse"/> constructor,
        /// followed by the number of points and the inner radius (percent of the outer radius).
        /// </summary>
        public GraphicsStar(double left, double top, double right, double bottom, uint lineWidth, Color objectColor,
            double actualScale, Color fillColor, double rotateAngle, double aspectRation, bool keepAspectRation,
            bool stretch, uint layerDepth, uint width, uint height, uint vertices, uint internalRadius, bool isVisible)
        {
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
            this.vertices = vertices;
            this.internalRadius = internalRadius;
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Constructor. Creates a five-pointed star in a 100 by 100 box at the origin.
        /// </summary>
        public GraphicsStar() : this(0, 0, 100, 100, 1, Colors.Black, 1.0, Colors.Transparent, 0, 1.0, false, false, 0, 100, 100, 5, 50, true) { }

        #endregion

        #region [Properties]

        /// <summary>
        /// Number of points of the star.
        /// </summary>
        [Browsable(true), Category("Others")]
        [LocalizedDisplayName("propertyVertices")]
        public uint Vertices
        {
            get { return vertices; }
            set { vertices = value; RefreshDrawing(); CanvasChange(); }
        }

        /// <summary>
        /// Radius of the inner corners in percent of the outer radius.
        /// </summary>
        [Browsable(true), Category("Others")]
        [LocalizedDisplayName("propertyInternalRadius")]
        public uint InternalRadius
        {
            get { return internalRadius; }
            set { internalRadius = value; RefreshDrawing(); CanvasChange(); }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// The star's outline: 2 * Vertices corners, alternately on the ellipse inscribed in the
        /// rectangle and on the inner ellipse, starting at the top middle.
        /// </summary>
        private Geometry GetGeometry()
        {
            Rect rect = Rectangle;
            Point center = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            double xradius = rect.Width / 2;
            double yradius = rect.Height / 2;
            double inner = internalRadius / 100.0;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < 2 * vertices; i++)
                {
                    double angle = -Math.PI / 2 + i * Math.PI / vertices;
                    double radius = (i % 2 == 0) ? 1 : inner;
                    Point corner = new Point(center.X + xradius * radius * Math.Cos(angle), center.Y + yradius * radius * Math.Sin(angle));
                    if (i == 0)
                        context.BeginFigure(corner, true, true);
                    else
                        context.LineTo(corner, true, true);
                }
            }
            return geometry;
        }

        /// <summary>
        /// Draw the star using the specified drawing context.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            drawingContext.DrawGeometry(new SolidColorBrush(this.fillColor),
                new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), GetGeometry());
            base.Draw(drawingContext);
        }

        /// <summary>
        /// A selected star hits anywhere in its rectangle; otherwise inside the star or on its
        /// outline.
        /// </summary>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;

            if (IsSelected)
                return Rectangle.Contains(point);
            Geometry geometry = GetGeometry();
            return geometry.FillContains(point) || geometry.StrokeContains(new Pen(Brushes.Black, ActualLineWidth), point);
        }

        /// <summary>
        /// Tests the star itself, not its rectangle, against the selection rectangle.
        /// </summary>
        public override bool IntersectsWith(Rect rectangle)
        {
            if (!IsVisible)
                return false;
            rectangle = TranslateRect(rectangle);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rectangle);
            PathGeometry intersectGeometry = Geometry.Combine(rectangleGeometry, GetGeometry(), GeometryCombineMode.Intersect, null);
            return !intersectGeometry.IsEmpty();
        }

        /// <summary>
        /// Creates the object which is serialized to save the star.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsStar(this);
        }

        #endregion
    }
}
