/*
 * Base for graphics defined by two opposite corners. The four edge fields may be stored in either
 * order, and Rectangle, Normalize and the handle code turn them into an ordered box. The Width,
 * Height, KeepAspectRation and Stretch setters edit those edges, use CheckAspectRation to keep
 * width and height tied to the stored ratio, and then redraw and notify the canvas. Eight resize
 * handles plus a rotation handle drive DoMoveHandleTo, which maps the mouse point back through the
 * shape's transform before moving edges. GetHitTest checks handles ahead of the body.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TELREVIO.Core;
using Ionic.Zip;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Ink;
using DrawToolsLib.ColorManager;

namespace DrawToolsLib
{
    public abstract class GraphicsRectangleBase : GraphicsShape
    {
        /// <summary>
        /// Raw edge coordinates as set by dragging or moving; left may exceed right and top may
        /// exceed bottom until Normalize runs.
        /// </summary>
        protected double rectangleLeft;
        protected double rectangleTop;
        protected double rectangleRight;
        protected double rectangleBottom;
        protected Color fillColor;
        /// <summary>
        /// Width divided by height, captured when KeepAspectRation is turned on; CheckAspectRation
        /// derives the other dimension from it.
        /// </summary>
        protected double aspectRation;
        protected bool keepAspectRation;
        protected bool stretch;
        /// <summary>
        /// Sizes written by the size setters and CheckAspectRation; the Width and Height getters
        /// read the edges instead.
        /// </summary>
        protected uint width;
        protected uint height;
        public GraphicsRectangleBase( ) { }

        [Browsable( false )]
        public Rect Rectangle
        {
            // Builds an ordered box without changing the fields: the smaller coordinate becomes
            // the origin and the difference becomes the size. For example, left 200 and right 50
            // give X 50 and width 150. The locals named right and bottom hold that width and
            // height.
            get
            {
                double left, right;
                if (rectangleLeft <= rectangleRight)
                {
                    left = rectangleLeft;
                    right = rectangleRight - rectangleLeft;
                }
                else
                {
                    left = rectangleRight;
                    right = rectangleLeft - rectangleRight;
                }
                double top, bottom;
                if (rectangleTop <= rectangleBottom)
                {
                    top = rectangleTop;
                    bottom = rectangleBottom - rectangleTop;
                }
                else
                {
                    top = rectangleBottom;
                    bottom = rectangleTop - rectangleBottom;
                }
                return new Rect(left, top, right, bottom);
            }
        }

        [Browsable( false )]
        public double Left
        {
            get { return rectangleLeft; }
            set { rectangleLeft = value; }
        }

        [Browsable( false )]
        public double Top
        {
            get { return rectangleTop; }
            set { rectangleTop = value; }
        }

        [Browsable( false )]
        public double Right
        {
            get { return rectangleRight; }
            set { rectangleRight = value; }
        }

        [Browsable( false )]
        public double Bottom
        {
            get { return rectangleBottom; }
            set { rectangleBottom = value; }
        }

        [Editor( typeof( DrawToolsLib.ColorManager.CustomColorPickerTypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        [Browsable( true )]
        [LocalizedDisplayName( "propertyFillColor" )]
        [Category( "Others" )]
        public virtual Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                RefreshDrawing( );
                CanvasChange( );
            }
        }

        [Browsable( true )]
        [Category( "Others" )]
        [LocalizedDisplayName( "propertyWidth" )]
        public virtual uint Width
        {
            get
            {
                // Truncates toward zero, so a box 99.7 units wide reports 99.
                return (uint)Rectangle.Width;
            }
            set
            {
                // Width is applied by moving the right edge to left plus value; the left edge
                // stays put.
                if (KeepAspectRation)
                {
                    //If Keep Aspect Ratio, will caculate follow aspectRatio
                    rectangleRight = rectangleLeft + value;
                    width = value;
                    // Keeps the ratio by recomputing the height from the new width; for example,
                    // ratio 2 and width 300 give a height of 150 below the current top.
                    CheckAspectRation(value, Height, true);
                    DrawingCanvas.RefreshPropertyInGrid();
                }
                else
                {
                    rectangleRight = rectangleLeft + value;
                    // Only the unconstrained path swaps the edges back into order.
                    Normalize( );
                    width = value;
                }
                // Any resize through this setter cancels stretch mode, and the property grid is
                // refreshed to show it.
                if (Stretch)
                {
                    Stretch = false;
                    DrawingCanvas.RefreshPropertyInGrid();
                }
                RefreshDrawing( );
                CanvasChange( );
            }
        }

        [Category( "Others" )]
        [Browsable( true )]
        [LocalizedDisplayName( "propertyHeight" )]
        public virtual uint Height
        {
            get
            {
                return (uint)Rectangle.Height;
            }
            set
            {
                if (KeepAspectRation)
                {
                    rectangleBottom = rectangleTop + value;
                    height = value;
                    // The height flag is passed as the second flag, so CheckAspectRation derives
                    // the width as height times ratio; for example, 100 at ratio 1.5 gives 150.
                    CheckAspectRation(Width, value, false, true);
                    DrawingCanvas.RefreshPropertyInGrid();
                }
                else
                {
                    rectangleBottom = rectangleTop + value;
                    Normalize( );
                    height = value;
                }
                if (Stretch)
                {
                    Stretch = false;
                    DrawingCanvas.RefreshPropertyInGrid();
                }
                RefreshDrawing( );
                CanvasChange( );
            }
        }

        [Browsable( false )]
        public virtual double AspectRation
        {
            get { return aspectRation; }
            set
            {
                aspectRation = value;
            }
        }

        [Browsable(true)]
        [Category( "Others" )]
        [LocalizedDisplayName( "propertyKeepAspectRation" )]
        public virtual bool KeepAspectRation
        {
            get
            {
                return keepAspectRation;
            }
            set
            {
                keepAspectRation = value;
                if(value)
                {
                    // The ratio is captured from the current size; with a height of 0 the double
                    // division gives infinity or NaN.
                    aspectRation = (double)Width / (double)Height;
                    RefreshDrawing( );
                }
            }
        }

        [LocalizedDisplayName( "propertyStretch" )]
        [Category( "Others" )]
        [Browsable( true )]
        public virtual bool Stretch
        {
            get { return stretch; }
            set
            {
                // Only setting true does any work. The shape is placed at the origin and made 512
                // by 512, or 512 wide with the height derived from the ratio when the ratio is
                // kept.
                if (value == true)
                {
                    // Captures the state before any change, so the whole stretch is recorded as a
                    // single command with old and new state.
                    CommandChangeProperty command = new CommandChangeProperty(this);
                    rectangleLeft = 0;
                    rectangleTop = 0;
                    Width = 512;
                    if (KeepAspectRation == false)
                    {
                        Height = 512;
                    }
                    // Rotation is zeroed during the refresh and then put back before the new state
                    // is recorded, so that state keeps the original angle.
                    double angle = RotateAngle;
                    RotateAngle = 0;
                    TranslateTransform.X = 0;
                    TranslateTransform.Y = 0;
                    CanvasChange( );
                    RefreshDrawing( );
                    DrawingCanvas.RefreshPropertyInGrid();
                    RotateAngle = angle;
                    command.NewState(this);
                    AddCommandToHistory(command);
                }
                // The field is written only after the block, so the Width and Height setters
                // called above still read the previous value of Stretch.
                stretch = value;
            }
        }

        [Browsable( false )]
        public override int HandleCount
        {
            // Handles are numbered 1 to 8 clockwise from the top-left corner; the rotation handle
            // is handled separately through ROTATION.
            get { return 8; }
        }

        public override Point GetHandle( int handleNumber )
        {
            double x, y;
            // Right- and bottom-side handles are pushed outward by an offset derived from the
            // stroke width in bands. Widths up to 10 give 0, 15 gives 5, 30 gives 22, 60 gives 56
            // and 100 gives 98. Widths from 121 to 150 stay unchanged, and above 150 the width
            // gains 4 per whole hundred, so 250 gives 258.
            uint worldLineWidth = LineWidth;
            if (worldLineWidth <= 10)
            {
                worldLineWidth = 0;
            }
            else if (worldLineWidth <= 20)
            {
                worldLineWidth = worldLineWidth - 10;
            }
            else if (worldLineWidth <= 40)
            {
                worldLineWidth = worldLineWidth - 8;
            }
            else if (worldLineWidth <= 80)
            {
                worldLineWidth = worldLineWidth - 4;
            }
            else if (worldLineWidth <= 120)
            {
                worldLineWidth = worldLineWidth - 2;
            }
            else if (worldLineWidth > 150)
            {
                worldLineWidth = worldLineWidth + worldLineWidth / 100 * 4;
            }

            // The centres include half the offset, so the middle handles shift along with the
            // outward-pushed sides.
            double xCenter = (rectangleRight + rectangleLeft + worldLineWidth) / 2;
            double yCenter = (rectangleBottom + rectangleTop + worldLineWidth) / 2;
            x = rectangleLeft + worldLineWidth;
            y = rectangleTop + worldLineWidth;
            // Top and left handles use the raw edges, while right and bottom ones add the offset.
            // Handle numbers outside 1 to 8 keep the defaults set above.
            switch ( handleNumber )
            {
                case 1:
                    x = rectangleLeft ;
                    y = rectangleTop;
                    break;
                case 2:
                    x = xCenter;
                    y = rectangleTop;
                    x = (Rectangle.Left + Rectangle.Right) / 2 + worldLineWidth / 2;
                    break;
                case 3:
                    x = rectangleRight + worldLineWidth;
                    y = rectangleTop;
                    break;
                case 4:
                    x = rectangleRight + worldLineWidth;
                    y = yCenter;
                    break;
                case 5:
                    x = rectangleRight + worldLineWidth;
                    y = rectangleBottom + worldLineWidth;
                    break;
                case 6:
                    x = xCenter;
                    y = rectangleBottom + worldLineWidth;
                    break;
                case 7:
                    x = rectangleLeft;
                    y = rectangleBottom + worldLineWidth;
                    break;
                case 8:
                    x = rectangleLeft;
                    y = yCenter;
                    break;
            }
            return new Point(x, y);
        }

        protected override int GetHitTest( Point point )
        {
            if (IsSelected)
            {
                // Any hit the base class finds is returned before the eight resize handles are
                // tried.
                int hit = base.GetHitTest(point);
                if (hit >= 0)
                    return hit;

                // Handles can only be hit while the shape is selected; where handle rectangles
                // overlap, the lowest-numbered one wins.
                for (int i = 1; i <= HandleCount; i += 1 )
                {
                    if (GetHandleRectangle( i ).Contains( point ))
                    {
                        return i;
                    }
                }
            }
            // 0 means the body was hit and -1 means a miss.
            if (Contains( point ))
            {
                return 0;
            }
            return -1;
        }

        public override Cursor GetHandleCursor( int handleNumber )
        {
            // Corners get diagonal cursors and side midpoints straight ones, matching the
            // direction each handle resizes.
            switch ( handleNumber )
            {
                case 1:
                    return Cursors.SizeNWSE;
                case 2:
                    return Cursors.SizeNS;
                case 3:
                    return Cursors.SizeNESW;
                case 4:
                    return Cursors.SizeWE;
                case 5:
                    return Cursors.SizeNWSE;
                case 6:
                    return Cursors.SizeNS;
                case 7:
                    return Cursors.SizeNESW;
                case 8:
                    return Cursors.SizeWE;
                case ROTATION:
                    return Cursors.ScrollAll;
                default:
                    return HelperFunctions.DefaultCursor;
            }
        }

        protected override void DoMoveHandleTo( Point point, int handleNumber )
        {
            // The mouse point is mapped through the inverse transform into the shape's own
            // unrotated space, so edges move along the shape's axes even when it is rotated.
            Point  _point = Transform.Inverse.Transform(point);
            bool leftChange = false;
            bool topChange = false;
            bool widthChange = false;
            // Each case moves the edges under that handle and then lets CheckAspectRation restore
            // the ratio if it is kept. Edges may cross here and stay unordered until Normalize
            // runs.
            switch ( handleNumber )
            {
                case 1://top left
                    topChange = false;
                    leftChange = true;
                    widthChange = true;
                    rectangleLeft = _point.X;
                    rectangleTop = _point.Y;
                    CheckAspectRation(Width, Height , leftChange, topChange, widthChange);
                    break;
                case 2://top middle
                    rectangleTop = _point.Y;
                    topChange = true;
                    CheckAspectRation(Width, Height, leftChange, topChange, widthChange);
                    break;
                case 3://top right
                    topChange = false;
                    leftChange = true;
                    widthChange = true;
                    rectangleRight = _point.X;
                    rectangleTop = _point.Y;
                    CheckAspectRation(Width, Height, leftChange, topChange, widthChange);
                    break;
                case 4://middle right
                    rectangleRight = _point.X;
                    leftChange = true;
                    CheckAspectRation(Width, Height, leftChange, topChange);
                    break;
                case 5://bottom right
                    topChange = false;
                    leftChange = true;
                    rectangleRight = _point.X;
                    rectangleBottom = _point.Y;
                    CheckAspectRation(Width, Height, leftChange, topChange);
                    break;
                case 6://bottom middle
                    rectangleBottom = _point.Y;
                    topChange = true;
                    CheckAspectRation(Width, Height, leftChange, topChange);
                    break;
                case 7://bottom left
                    topChange = false;
                    leftChange = true;
                    rectangleLeft = _point.X;
                    rectangleBottom = _point.Y;
                    CheckAspectRation(Width, Height,  leftChange, topChange);
                    break;
                case 8://middle left
                    rectangleLeft = _point.X;
                    leftChange = true;
                    CheckAspectRation(Width,Height, leftChange, topChange);
                    break;
                // The rotation handle passes the untransformed point on to the base class.
                case ROTATION://Rotate
                    base.DoMoveHandleTo( point, handleNumber );
                    break;
            }
            // A resize of a rotated shape is flagged through SizeChanged; angles that are
            // multiples of 360, such as 0 or 720, leave it unset.
            if (handleNumber > 0 && handleNumber <= 8)
            {
                if (RotateTransform.Angle % 360 != 0)
                {
                    SizeChanged = true;
                }
            }
            RefreshDrawing( );
        }

        public override bool IntersectsWith( Rect rectangle )
        {
            // Hidden shapes never intersect, so they drop out of rectangle intersection tests.
            if (IsVisible == false)
                return false;
            // The query rectangle goes through TranslateRect before the comparison;
            // IsIntersectsWith below uses it as given and ignores visibility.
            return Rectangle.IntersectsWith( TranslateRect(rectangle) );
        }

        public override void DoMove( Point point )
        {
            // point is a delta, not a position. Every edge shifts by it; for example, an offset of
            // (10, -5) moves left and right by 10 and top and bottom up by 5.
            rectangleLeft += point.X;
            rectangleRight += point.X;
            rectangleTop += point.Y;
            rectangleBottom += point.Y;
            // The rotation centre moves with the edges, so a rotated shape slides by the delta.
            RotateTransform.CenterX += point.X;
            RotateTransform.CenterY += point.Y;
            RefreshDrawing( );
        }

        public override void Normalize( )
        {
            // Swaps the fields so left is at most right and top at most bottom, making the stored
            // edges match the Rectangle getter.
            if (rectangleLeft > rectangleRight)
            {
                double tmp = rectangleLeft;
                rectangleLeft = rectangleRight;
                rectangleRight = tmp;
            }
            if (rectangleTop > rectangleBottom)
            {
                double tmp = rectangleTop;
                rectangleTop = rectangleBottom;
                rectangleBottom = tmp;
            }
        }

        public override void DrawTracker( DrawingContext drawingContext )
        {
            base.DrawTracker( drawingContext );
        }

        public override bool IsIntersectsWith( Rect rectangle )
        {
            return Rectangle.IntersectsWith(rectangle);
        }

        /// <summary>
        /// The bounds are the ordered box, so reversed edges still give a positive size.
        /// </summary>
        protected override Rect GetBounds( )
        {
            return Rectangle;
        }

        public override int GetHandleCountNeeded( )
        {
            return HandleCount;
        }

        public virtual Rect GetHandleRotationRectangle( )
        {
            double x, y;
            // Placed 30 units above the top edge, centred horizontally.
            double xCenter = (rectangleRight + rectangleLeft) / 2;
            x = xCenter;
            y = rectangleTop - 30;
            Point p = new Point(x, y);
            // The size scales inversely with graphicsActualScale. The handle is lifted by half of
            // any stroke wider than the handle plus half a handle. For example, HandleSize 8 at
            // scale 2 gives size 4, and a line width of 10 gives a lift of 3 + 2 = 5.
            double size = HandleSize / graphicsActualScale;
            double lineSize = ActualLineWidth - size > 0 ? ActualLineWidth - size : 0;
            lineSize = lineSize / 2 + size / 2;
            return new Rect(p.X - size / 2, p.Y - lineSize - size / 2, size, size);
        }

        public double GetRenderRadius()
        {
            return GraphicsBase.renderRadius;
        }
        /// <summary>
        /// Reapplies the stored ratio after one side changed. A width change sets the height to
        /// width divided by the ratio, truncated to uint, and moves the bottom edge. A height
        /// change sets the width to height times the ratio and moves the right edge. Any call also
        /// ends stretch mode.
        /// </summary>
        private void CheckAspectRation(uint newWidth, uint newHeight, bool isWidthChange, bool isHeightChange = false, bool isTop = false)
        {
            if (KeepAspectRation)
            {
                if (isWidthChange)
                { 
                    height = (uint)(newWidth / aspectRation);
                    if (isTop)
                    {
                        rectangleTop = rectangleBottom - height;
                    }
                    else
                    {
                        rectangleBottom = rectangleTop + height;
                    }
                    rectangleBottom = rectangleTop + height;
                }
                if (isHeightChange)
                {
                    width = (uint)(newHeight / (1 / aspectRation));
                    rectangleRight = rectangleLeft + width;
                }
            }
            if (Stretch)
            {
                Stretch = false;
                DrawingCanvas.RefreshPropertyInGrid();
            }
        }
    }
}
