using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// A straight line from the corner (Left, Top) to the corner (Right, Bottom). The corners are
    /// not put in order as a rectangle's are, so the line may run up or down; handle 1 is the
    /// start and handle 2 the end.
    /// </summary>
    [LocalizedDisplayName("nameGraphicsLine")]
    public class GraphicsLine : GraphicsRectangleBase
    {
        #region [Constructors]

        /// <summary>
        /// Constructor. The line runs from (left, top) to (right, bottom).
        /// </summary>
        public GraphicsLine(double left, double top, double right, double bottom,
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
        /// Constructor. Creates a line from (0, 0) to (100, 100).
        /// </summary>
        public GraphicsLine() : this(0, 0, 100, 100, 1, Colors.Black, 1.0, 0, 1.0, false, false, 0, 100, 100, true) { }

        #endregion

        #region [Properties]

        [Browsable(false)]
        public Point Start
        {
            get { return new Point(rectangleLeft, rectangleTop); }
        }

        [Browsable(false)]
        public Point End
        {
            get { return new Point(rectangleRight, rectangleBottom); }
        }

        /// <summary>
        /// A line has no fill.
        /// </summary>
        [Browsable(false)]
        public override Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        [Browsable(false)]
        public override int HandleCount
        {
            get { return 2; }
        }

        #endregion

        #region [Methods]

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            drawingContext.DrawLine(new Pen(new SolidColorBrush(ObjectColor), ActualLineWidth), Start, End);
            base.Draw(drawingContext);
        }

        private Geometry GetWidenedGeometry()
        {
            LineGeometry line = new LineGeometry(Start, End);
            return line.GetWidenedPathGeometry(new Pen(Brushes.Black, LineHitTestWidth));
        }

        /// <summary>
        /// Hits within LineHitTestWidth of the line.
        /// </summary>
        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;
            return GetWidenedGeometry().FillContains(point);
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            if (!IsVisible)
                return false;
            rectangle = TranslateRect(rectangle);
            RectangleGeometry rectangleGeometry = new RectangleGeometry(rectangle);
            PathGeometry intersectGeometry = Geometry.Combine(rectangleGeometry, GetWidenedGeometry(), GeometryCombineMode.Intersect, null);
            return !intersectGeometry.IsEmpty();
        }

        public override Point GetHandle(int handleNumber)
        {
            return handleNumber == 1 ? Start : End;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            if (handleNumber == 1 || handleNumber == 2)
                return Cursors.SizeAll;
            return base.GetHandleCursor(handleNumber);
        }

        /// <summary>
        /// Handle 1 moves the start, handle 2 the end; the rotation handle turns the line.
        /// </summary>
        protected override void DoMoveHandleTo(Point point, int handleNumber)
        {
            Point _point = Transform.Inverse.Transform(point);
            switch (handleNumber)
            {
                case 1:
                    rectangleLeft = _point.X;
                    rectangleTop = _point.Y;
                    break;
                case 2:
                    rectangleRight = _point.X;
                    rectangleBottom = _point.Y;
                    break;
                case ROTATION:
                    base.DoMoveHandleTo(point, handleNumber);
                    return;
            }
            if (handleNumber == 1 || handleNumber == 2)
            {
                if (RotateTransform.Angle % 360 != 0)
                {
                    SizeChanged = true;
                }
            }
            RefreshDrawing();
        }

        /// <summary>
        /// A line is the same from either end, so both ends are swapped to make the start the left
        /// end. Swapping only the left and right (or top and bottom) edges, as a rectangle does,
        /// would mirror the line.
        /// </summary>
        public override void Normalize()
        {
            if (rectangleLeft > rectangleRight)
            {
                double x = rectangleLeft;
                rectangleLeft = rectangleRight;
                rectangleRight = x;
                double y = rectangleTop;
                rectangleTop = rectangleBottom;
                rectangleBottom = y;
            }
        }

        /// <summary>
        /// Creates the object which is serialized to save the line.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsLine(this);
        }

        #endregion
    }
}
