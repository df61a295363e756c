/*
 * Edits and draws a shape made of a list of points, kept in local coordinates and placed on the
 * canvas through the inherited Transform, TranslateTransform and RotateTransform. Mouse positions
 * are first mapped back through the inverse transform, then compared with vertices and edges using
 * squared distances against renderRadius squared. A double-click removes a nearby vertex or
 * inserts a new one on the nearest edge. Moving changes only the translation, dragging a vertex
 * handle replaces that point, and the rotation handle turns the shape about the centre of its
 * bounds. The rotation frame and the hit area of its handle come from the point extents computed
 * while drawing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DrawToolsLib
{
    public abstract class GraphicsMultiPointBase : GraphicsRectangleBase
    {
        //-------------------------------------------------------------------
        List<Point> points;
        //-------------------------------------------------------------------
        double OVER_DISTANCE_SQUARED = renderRadius * renderRadius;
        //-------------------------------------------------------------------
        public GraphicsMultiPointBase()
        {
        }
        //-------------------------------------------------------------------
        //for deserialization
        public GraphicsMultiPointBase(List<Point> points)
            :this()
        {		
            // Stores the caller's list reference, so later changes to that list change this shape;
            // with the parameterless constructor points stays null until the Points setter runs.
            this.points = points;
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public List<Point> Points
        {
            get
            {
                // Returns the live list, not a copy; callers that edit it must call RefreshDrawing
                // themselves.
                return points;
            }
            set
            {
                points = value;
            }
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public override double AspectRation
        {
            // These overrides only forward to the inherited fields; Browsable(false) keeps them
            // out of the property grid for point-based shapes.
            get { return this.aspectRation; }
            set { this.aspectRation = value; }
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public override bool KeepAspectRation
        {
            get { return this.keepAspectRation; }
            set { this.keepAspectRation = value; }
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public override bool Stretch
        {
            get { return this.stretch; }
            set { this.stretch = value; }
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public override uint Height
        {
            get { return this.height; }
            set { this.height = value; }
        }
        //-------------------------------------------------------------------
        [Browsable(false)]
        public override uint Width
        {
            get { return this.width; }
            set { this.width = value; }
        }
        //-------------------------------------------------------------------
        private void AddNewPoint(Point newPoint, int position)
        {
            // position is the index the new point takes, so it lands between the points at
            // position - 1 and position.
            Points.Insert(position, newPoint);

            RefreshDrawing();
        }
        //-------------------------------------------------------------------
        public void AddPoint(Point point)
		{
			Points.Add(point);
            RefreshDrawing(); 
		}
        //-------------------------------------------------------------------
		private Point? GetEdgePoint(Point doubleClickPosition, out int hitPoint)
		{
			// Null tells callers that no edge lies within the hit radius.
			Point? segmentPoint= null;
		
			hitPoint = 0;

			for(int i = 0; i < Points.Count; i++)
			{
				// The modulo wraps the last index to 0, so the closing edge from the last point
				// back to the first is tested too.
				int next = (i + 1) % Points.Count;
				Point? closest;
				double distance = FindDistanceToSegmentSquared(doubleClickPosition, Points[i], Points[next], out closest);
				if (distance < OVER_DISTANCE_SQUARED)
				{
                    // The insertion index is just after the edge's first point; with four points
                    // and a click near the closing edge, i is 3 and hitPoint is 4, which appends
                    // the point between the last and the first.
                    hitPoint = i + 1;
					segmentPoint = closest;
					// The first edge in list order within the radius wins, even if a later edge is
					// nearer.
					break;
				}
			}
			return segmentPoint;
		}
        //-------------------------------------------------------------------
        public Cursor GetNewPointCursor()
        {
            return Cursors.Cross;
        }
        //-------------------------------------------------------------------
        private Point? GetHitPoint(Point doubleClickPosition)
        {
            Point? hitPoint = null;

            // Returns the first vertex within the radius in list order; with overlapping vertices
            // the earlier one is chosen.
            foreach (Point point in Points)
            {
                double distance = FindDistanceToPointSquared(doubleClickPosition, point);
                if (distance < OVER_DISTANCE_SQUARED)
                {
                    hitPoint = point;
                    break;
                }
            }
            return hitPoint;
        }
        //-------------------------------------------------------------------
        // Returns the distance between the two points aquared
        // d = (p1.x - p2.x)2 + (p1.y - p2.y)2
        private double FindDistanceToPointSquared(Point point1, Point point2)
        {
            double dx = point1.X - point2.X;
            double dy = point1.Y - point2.Y;
            return dx * dx + dy * dy;
        }
        //-------------------------------------------------------------------
        // Returns the distance between the given point and
        // the given line segment, squared.  Returns
        // the location of the shortest point on the segment
        // in "closest."
        private double FindDistanceToSegmentSquared(Point clickPoint, Point p1, Point p2, out Point? closest)
        {
            // Segment direction from p1 to p2; its squared length is the divisor for t below.
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                closest = p1;
                dx = clickPoint.X - p1.X;
                dy = clickPoint.Y - p1.Y;
                return dx * dx + dy * dy;
            }

            // Calculate the t that minimizes the distance.
            double t = ((clickPoint.X - p1.X) * dx + (clickPoint.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                // t below 0 means the nearest spot lies before p1, so p1 itself is used; a click
                // at (-2,1) on the same segment gives t = -0.2 and squared distance 5.
                closest = new Point(p1.X, p1.Y);
                dx = clickPoint.X - p1.X;
                dy = clickPoint.Y - p1.Y;
            }
            else if (t > 1)
            {
                closest = new Point(p2.X, p2.Y);
                dx = clickPoint.X - p2.X;
                dy = clickPoint.Y - p2.Y;
            }
            else
            {
                // For 0 <= t <= 1 the nearest spot is inside the segment; the example above gives
                // (4,0) and squared distance 9.
                closest = new Point(p1.X + t * dx, p1.Y + t * dy);
                dx = clickPoint.X - closest.Value.X;
                dy = clickPoint.Y - closest.Value.Y;
            }
            return dx * dx + dy * dy;
        }
        //-------------------------------------------------------------------
        public bool IsMouseOverEdge(Point mousePoint)
        {
            int hitPoint;
            // The mouse point is in canvas coordinates, while Points are local, so it goes back
            // through the full inverse transform first.
            mousePoint = Transform.Inverse.Transform(mousePoint);
            return GetEdgePoint(mousePoint, out hitPoint) != null ? true : false;
        }
        //-------------------------------------------------------------------
        void RefreshCoverReactangle()
        {
            // Bounding box of the raw local points; Enumerable.Min and Max throw on an empty
            // sequence, so Points must hold at least one point here.
            var top = Points.Min(p => p.Y);
            var left = Points.Min(p => p.X);

            var bottom = Points.Max(p => p.Y);
            var right = Points.Max(p => p.X);

            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }
        //-------------------------------------------------------------------
        // MultiPoint processing
        public virtual void HandleDoubleClick(Point doubleClickPosition)
        {
            // Maps the click into the points' local space so it can be compared directly with
            // Points.
            doubleClickPosition = this.Transform.Inverse.Transform(doubleClickPosition);
            bool isPointsChanged = false;
            
            Point? hitPoint = GetHitPoint(doubleClickPosition);
            // A vertex is removed only when HandleCount exceeds 3; otherwise a click on a vertex
            // falls through to the edge test and can add a point there instead.
            if (HandleCount > 3 && hitPoint != null)
            {
                // List.Remove deletes the first point equal to the hit value.
                Points.Remove(hitPoint.Value);
                isPointsChanged = true;
            }
            else
            {
                int hitPointPosition = 0;
                Point? segmentPoint = GetEdgePoint(doubleClickPosition, out hitPointPosition);
                if (segmentPoint != null)
                {
                    AddNewPoint(segmentPoint.Value, hitPointPosition);
                    isPointsChanged = true;
                }
            }
            if (isPointsChanged)
            { 
                RefreshDrawing();
            }
        }
        //-------------------------------------------------------------------
        internal Point GetTransformCenter()
        {
            // Centre of the bounds moved by the translation alone, with rotation left out, giving
            // the pivot on the canvas; it is also stored in CenterPoint.
            CenterPoint = TranslateTransform.Transform(GetCenter());
            return CenterPoint;
        }
        //-------------------------------------------------------------------
        internal override void Delta(Point currentPoint)
        {
            CenterPoint = GetTransformCenter();           
            // Vector from the pivot to the cursor, compared with StartVector, which DoStartMove is
            // expected to set, to get the turn angle.
            Vector current = Point.Subtract(currentPoint, CenterPoint);
            var angle = Vector.AngleBetween(StartVector, current);
            // Vector.AngleBetween gives signed degrees, rounded here to whole degrees; with
            // InitialAngle 10, StartVector (0,-1) and current (1,0) the angle is 90, so the result
            // is 100.
            rotateAngle = InitialAngle + System.Math.Round(angle,0);
            RotateTransform.Angle = InitialAngle + System.Math.Round(angle,0);
            // Keeps the property grid showing the new angle while dragging.
            DrawingCanvas.RefreshPropertyInGrid();
        }
        //-------------------------------------------------------------------
        internal override void DrawRotationTracker(DrawingContext drawingContext)
        {
            if (canRotate && IsSelected)
            {
                // Recomputes Left, Top, Right and Bottom from the points each draw, so the frame
                // follows vertex edits.
                RefreshCoverReactangle();
                var centerPoint = GetCenter();

                uint halfLineWidth = LineWidth / 2;
                // When the line is wider than renderRadius the frame is pushed out by half the
                // excess so it clears the stroke.
                double costylForRotationFrame = LineWidth > renderRadius ? (LineWidth - renderRadius) / 2 : 0;
                double costylForRotationCircle = renderRadius + costylForRotationFrame;

                Point rLT = new Point(this.Left - costylForRotationCircle, this.Top - costylForRotationCircle);
                Point rRT = new Point(this.Right + costylForRotationCircle, this.Top - costylForRotationCircle);
                Point rLB = new Point(this.Left - costylForRotationCircle, this.Bottom + costylForRotationCircle);
                Point rRB = new Point(this.Right + costylForRotationCircle, this.Bottom + costylForRotationCircle);

                // The rotation line starts at the middle of the frame's top edge and the circle
                // sits 30 units above it; these stored points also drive
                // GetHandleRotationRectangle.
                RotationLinePoint = new Point((rLT.X + rRT.X) / 2, rLT.Y);
                RotationCirclePoint = new Point(RotationLinePoint.X, RotationLinePoint.Y - 30);

                DrawRotationRectangle(drawingContext, rLT, rRT, rLB, rRB);
                drawingContext.DrawLine(rotationPen, RotationLinePoint, RotationCirclePoint);
                // Dividing by graphicsActualScale keeps the circle the same on-screen size at any
                // zoom.
                drawingContext.DrawEllipse(rotationBrush, rotationPen, RotationCirclePoint, renderRadius / graphicsActualScale, renderRadius / graphicsActualScale);
            }
        }
        //-------------------------------------------------------------------
        void DrawRotationRectangle(DrawingContext drawingContext, Point leftTop, Point rightTop, Point leftBottom, Point rightBottom)
        {
            drawingContext.DrawLine(rotationPen, leftTop, rightTop);
            drawingContext.DrawLine(rotationPen, leftTop, leftBottom);
            drawingContext.DrawLine(rotationPen, leftBottom, rightBottom);
            drawingContext.DrawLine(rotationPen, rightTop, rightBottom);
        }
        //-------------------------------------------------------------------
        protected override Point GetCenter()
        {
            Rect bounds = GetBounds();
            var leftTop = new Point(bounds.Left, bounds.Top);
            var rightBottom = new Point(bounds.Right, bounds.Bottom);
            // Midpoint of GetBounds, also stored in CenterPoint as a side effect.
            CenterPoint = new Point((leftTop.X + rightBottom.X) / 2, (leftTop.Y + rightBottom.Y) / 2);
            return CenterPoint;
        }
        //-------------------------------------------------------------------
        public override Point GetHandle(int handleNumber)
        {
            Point point;

            // Widths of 10 or less give no offset and widths from 11 to 39 are cut by 10; for
            // LineWidth 25 this leaves 15 and an offset of 7 on each axis by integer division,
            // while 45 stays 45 and gives 22.
            uint lineWidth = LineWidth > 10 ? LineWidth : 0;
            if (lineWidth >= 10 && lineWidth < 20)
            {
                lineWidth -= 10;
            }
            else if (lineWidth >= 20 && lineWidth < 30)
            {
                lineWidth -= 10;
            }
            else if (lineWidth >= 30 && lineWidth < 40)
            {
                lineWidth -= 10;
            }

            // handleNumber is 1-based and clamped to 1..Points.Count, so out-of-range numbers
            // select the first or last point.
            if (handleNumber < 1)
            {
                handleNumber = 1;
            }
            if (handleNumber > Points.Count)
            {
                handleNumber = Points.Count;
            }
            point = Points[handleNumber - 1];

            point.Offset(lineWidth / 2, lineWidth / 2);
            return point;
        }
        //-------------------------------------------------------------------
        public override Rect GetHandleRotationRectangle()
        {
            // Uses the RotationCirclePoint stored by the last DrawRotationTracker call, so the hit
            // area matches what was last drawn.
            var circle = RotationCirclePoint;
            var point = new Point(circle.X, RotationCirclePoint.Y);
            // The square keeps a fixed on-screen size by dividing HandleSize by the zoom scale.
            double extentSize = HandleSize / graphicsActualScale;

            return new Rect(point.X - extentSize / 2, point.Y - extentSize / 2, extentSize, extentSize);
        }
        //-------------------------------------------------------------------
        public override void Move(double deltaX, double deltaY)
        {
            // Only the translation changes; the stored points stay in local coordinates.
            TranslateTransform.X += deltaX;
            TranslateTransform.Y += deltaY;
            RefreshDrawing();
        }
        //-------------------------------------------------------------------
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            // The rotation handle turns the shape; any other number is treated as a 1-based vertex
            // index.
            if (handleNumber == ROTATION)
            {
                Delta(point);
                RefreshDrawing();
            }
            else
            {
                // The dragged position is mapped into local coordinates before it replaces the
                // vertex.
                Point tPoint = Transform.Inverse.Transform(point);

                Points[handleNumber - 1] = tPoint;
            }
            RefreshDrawing();
        }
        //-------------------------------------------------------------------
        public override Point TranslatePoint(Point point)
        {
            // Removes only the translation, not the rotation, from the given point.
            return TranslateTransform.Inverse.Transform(point);
        }
        //-------------------------------------------------------------------
        public override void StartMove(Point startPoint, int handleNumber)
        {
            // The pivot is refreshed before DoStartMove so a rotation drag starts from the current
            // centre.
            CenterPoint = GetTransformCenter();
            DoStartMove(startPoint);
        }
    }
}
