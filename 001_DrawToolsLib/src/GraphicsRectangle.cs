using System;
using System.Windows;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// Rectangle class.
    /// </summary>
    [TELREVIO.Core.LocalizedDisplayName("nameGraphicsRectangle")]
    public class GraphicsRectangle : GraphicsRectangleBase
    {
        #region [Constructors]

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsRectangle"/> class; the
        /// parameters are those of the <see cref="GraphicsEllipse"/> constructor.
        /// </summary>
        public GraphicsRectangle(double left, double top, double right,
            double bottom, uint lineWidth, Color objectColor, double actualScale, Color fillColor, double rotateAngle,
            double aspectRation, bool keepAspectRation, bool stretch, uint layerDepth, uint width, uint height, bool isVisible)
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
            this.isVisible = isVisible;
        }

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsRectangle"/> class
        /// with default values.
        /// </summary>
        public GraphicsRectangle() : this(0, 0, 100, 100, 1, Colors.Black, 1.0, Colors.Transparent, 0, 1.0, false, false, 0, 100, 100, true) { }
        #endregion

        #region [Methods]

        /// <summary>
        /// Draw the rectangle-object using the specified drawing context.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            drawingContext.DrawRectangle(new SolidColorBrush(this.fillColor),
                new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), Rectangle);
            base.Draw(drawingContext);
        }

        /// <summary>
        /// A selected rectangle hits anywhere in its bounds; otherwise inside it or on its outline.
        /// </summary>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;

            if (IsSelected)
                return Rectangle.Contains(point);
            RectangleGeometry rg = new RectangleGeometry(Rectangle);
            return rg.FillContains(point) || rg.StrokeContains(new Pen(Brushes.Black, ActualLineWidth), point);
        }

        /// <summary>
        /// Creates the object which is serialized to save the rectangle.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsRectangle(this);
        }
        #endregion
    }
}
