using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// Base for the shapes that can be moved, resized and rotated on the canvas. The shape keeps its
    /// own coordinates unrotated; Transform is RotateTransform (about the middle of the shape)
    /// followed by TranslateTransform, so every canvas point is mapped through Transform.Inverse
    /// before it is compared with the shape.
    /// </summary>
    public abstract class GraphicsShape : GraphicsBase
    {
        #region Constants

        /// <summary>
        /// Handle number of the rotation handle, the same number GraphicsBase.MakeHitTest(Rect,
        /// Point) returns for it.
        /// </summary>
        public const int ROTATION = 999999999;

        /// <summary>
        /// Distance of the rotation handle above the top of the shape.
        /// </summary>
        private const double RotationHandleDistance = 30;

        #endregion

        #region Variables

        protected double rotateAngle;
        protected bool canRotate;

        private RotateTransform rotateTransform;
        private TranslateTransform translateTransform;
        private Vector startVector;
        private double initialAngle;

        #endregion

        #region Constructors

        protected GraphicsShape()
        {
            rotateTransform = new RotateTransform();
            translateTransform = new TranslateTransform();
            // Rotation first, then translation, as the copy constructor of GraphicsPicture rebuilds
            // it.
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(rotateTransform);
            transform.Children.Add(translateTransform);
            Transform = transform;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Angle in degrees. The shape turns about its middle and stays where it is on the canvas.
        /// </summary>
        [Browsable(true), Category("Others")]
        [LocalizedDisplayName("propertyRotateAngle")]
        public double RotateAngle
        {
            get { return rotateAngle; }
            set
            {
                CenterRotation();
                rotateAngle = value;
                RotateTransform.Angle = value;
                RefreshDrawing();
                CanvasChange();
            }
        }

        [Browsable(false)]
        public RotateTransform RotateTransform
        {
            get { return rotateTransform; }
            set { rotateTransform = value; }
        }

        [Browsable(false)]
        public TranslateTransform TranslateTransform
        {
            get { return translateTransform; }
            set { translateTransform = value; }
        }

        /// <summary>
        /// Middle of the shape on the canvas while it is rotated by the handle.
        /// </summary>
        [Browsable(false)]
        public Point CenterPoint { get; set; }

        /// <summary>
        /// From CenterPoint to the point where the rotation started.
        /// </summary>
        [Browsable(false)]
        public Vector StartVector
        {
            get { return startVector; }
        }

        /// <summary>
        /// Angle of the shape when the rotation started.
        /// </summary>
        [Browsable(false)]
        public double InitialAngle
        {
            get { return initialAngle; }
        }

        /// <summary>
        /// Foot of the rotation handle's line, in the shape's own coordinates.
        /// </summary>
        [Browsable(false)]
        public Point RotationLinePoint { get; set; }

        /// <summary>
        /// Middle of the rotation handle, in the shape's own coordinates. It is set when the
        /// selected shape is drawn, and hit tests read it back.
        /// </summary>
        [Browsable(false)]
        public Point RotationCirclePoint { get; set; }

        /// <summary>
        /// Set when a rotated shape was resized: its middle moved away from the rotation centre, so
        /// the centre is put back in the middle. The translation takes up the difference, so the
        /// shape stays where it is on the canvas.
        /// </summary>
        [Browsable(false)]
        public bool SizeChanged
        {
            set
            {
                if (value)
                {
                    CenterRotation();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hit test on the canvas point: the rotation handle gives ROTATION, the other results come
        /// from GetHitTest in the shape's own coordinates.
        /// </summary>
        public override int MakeHitTest(Point point)
        {
            return GetHitTest(Transform.Inverse.Transform(point));
        }

        /// <summary>
        /// Moves the shape by the given canvas distance.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            DoMove(new Point(deltaX, deltaY));
        }

        /// <summary>
        /// Moves the handle to the canvas point. StartMove must have been called when the drag
        /// began, so that the rotation handle turns the shape from where it was taken.
        /// </summary>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            DoMoveHandleTo(point, handleNumber);
        }

        /// <summary>
        /// The point is in the shape's own coordinates. Returns ROTATION on the rotation handle of a
        /// selected shape, otherwise -1.
        /// </summary>
        protected virtual int GetHitTest(Point point)
        {
            if (canRotate && IsSelected)
            {
                double size = HandleSize / graphicsActualScale;
                Rect handle = new Rect(RotationCirclePoint.X - size / 2, RotationCirclePoint.Y - size / 2, size, size);
                if (handle.Contains(point))
                {
                    return ROTATION;
                }
            }
            return -1;
        }

        /// <summary>
        /// The point is on the canvas. Here only the rotation handle is handled.
        /// </summary>
        protected virtual void DoMoveHandleTo(Point point, int handleNumber)
        {
            if (handleNumber == ROTATION && canRotate)
            {
                Delta(point);
                RefreshDrawing();
            }
        }

        /// <summary>
        /// Moves the whole shape by the distance given as a point.
        /// </summary>
        public abstract void DoMove(Point delta);

        public abstract bool IsIntersectsWith(Rect rectangle);

        /// <summary>
        /// Bounds in the shape's own coordinates.
        /// </summary>
        protected abstract Rect GetBounds();

        public abstract int GetHandleCountNeeded();

        /// <summary>
        /// Turns the shape while the rotation handle is dragged: the angle between StartVector and
        /// the pointer, seen from CenterPoint, rounded to whole degrees, is added to InitialAngle.
        /// </summary>
        internal virtual void Delta(Point currentPoint)
        {
            Vector current = Point.Subtract(currentPoint, CenterPoint);
            double angle = Vector.AngleBetween(StartVector, current);
            rotateAngle = InitialAngle + Math.Round(angle, 0);
            RotateTransform.Angle = rotateAngle;
            DrawingCanvas.RefreshPropertyInGrid();
        }

        /// <summary>
        /// Draws a line from the middle of the top edge up to the rotation handle, and the handle,
        /// for a selected shape that can rotate.
        /// </summary>
        internal virtual void DrawRotationTracker(DrawingContext drawingContext)
        {
            if (canRotate && IsSelected)
            {
                Rect bounds = GetBounds();
                // Thick lines lift the handle further, as in GetHandleRotationRectangle.
                double size = HandleSize / graphicsActualScale;
                double lineSize = ActualLineWidth - size > 0 ? ActualLineWidth - size : 0;
                lineSize = lineSize / 2 + size / 2;

                RotationLinePoint = new Point((bounds.Left + bounds.Right) / 2, bounds.Top);
                RotationCirclePoint = new Point(RotationLinePoint.X, bounds.Top - RotationHandleDistance - lineSize);

                drawingContext.DrawLine(rotationPen, RotationLinePoint, RotationCirclePoint);
                drawingContext.DrawEllipse(rotationBrush, rotationPen, RotationCirclePoint, size / 2, size / 2);
            }
        }

        /// <summary>
        /// The handles first, then the rotation tracker on top of them.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            base.Draw(drawingContext);
            DrawRotationTracker(drawingContext);
        }

        /// <summary>
        /// Middle of the bounds, in the shape's own coordinates.
        /// </summary>
        protected virtual Point GetCenter()
        {
            Rect bounds = GetBounds();
            return new Point((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
        }

        /// <summary>
        /// Maps a canvas point into the shape's own coordinates.
        /// </summary>
        public virtual Point TranslatePoint(Point point)
        {
            return Transform.Inverse.Transform(point);
        }

        /// <summary>
        /// Call when a drag of the shape or one of its handles starts, with the pointer position.
        /// </summary>
        public virtual void StartMove(Point start, int handleNumber)
        {
            DoStartMove(start);
        }

        /// <summary>
        /// Maps a canvas rectangle (e.g. the selection rectangle) into the shape's own coordinates.
        /// </summary>
        protected Rect TranslateRect(Rect rectangle)
        {
            return Transform.Inverse.TransformBounds(rectangle);
        }

        /// <summary>
        /// Records where a rotation starts: the rotation centre is put in the middle of the shape,
        /// CenterPoint is that middle on the canvas, StartVector points from it to the pointer and
        /// InitialAngle is the present angle.
        /// </summary>
        protected void DoStartMove(Point start)
        {
            CenterRotation();
            CenterPoint = TranslateTransform.Transform(GetCenter());
            startVector = Point.Subtract(start, CenterPoint);
            initialAngle = RotateTransform.Angle;
        }

        /// <summary>
        /// Puts the rotation centre in the middle of the shape without moving the shape on the
        /// canvas: with the centre moved from c to m, the translation grows by (c - m) turned back
        /// by the rotation, i.e. (c - m) - R(c - m).
        /// </summary>
        private void CenterRotation()
        {
            Point center = GetCenter();
            Vector shift = new Point(RotateTransform.CenterX, RotateTransform.CenterY) - center;
            Matrix rotation = Matrix.Identity;
            rotation.Rotate(RotateTransform.Angle);
            Vector rotated = rotation.Transform(shift);
            TranslateTransform.X += shift.X - rotated.X;
            TranslateTransform.Y += shift.Y - rotated.Y;
            RotateTransform.CenterX = center.X;
            RotateTransform.CenterY = center.Y;
        }

        #endregion
    }
}
