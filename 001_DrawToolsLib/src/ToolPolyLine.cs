using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Draws a poly-line as ToolFreeForm draws a free form: each left click adds a point, moving
    /// the mouse shows the next segment dashed, and a right click ends the line.
    /// </summary>
    public class ToolPolyLine : ToolRectangleBase
    {
        private GraphicsPolyLine newPolyLine;

        public ToolPolyLine()
        {
            var stream = new MemoryStream(Properties.Resources.Pencil);
            ToolCursor = new Cursor(stream);
        }

        /// <summary>
        /// The first press starts a new line at the click point; later left presses add points,
        /// and a right press ends the line.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (newPolyLine == null)
            {
                var point = e.GetPosition(drawingCanvas);
                uint lineWidth = 1;
                var rotateAngle = 0.0;
                var aspectRation = 1.0;
                var keepAspectRation = false;
                var stretch = false;
                uint width = 1;
                uint height = 1;
                var isFinished = false;

                newPolyLine = new GraphicsPolyLine(new List<Point> { point },
                                                   point.X,
                                                   point.Y,
                                                   point.X + 1.0,
                                                   point.Y + 1.0,
                                                   lineWidth,
                                                   drawingCanvas.ObjectColor,
                                                   drawingCanvas.ActualScale,
                                                   rotateAngle,
                                                   aspectRation,
                                                   keepAspectRation,
                                                   stretch,
                                                   (uint)drawingCanvas.Count,
                                                   width,
                                                   height,
                                                   true,
                                                   isFinished);

                AddNewObject(drawingCanvas, newPolyLine);
            }
            else
            {
                var position = e.GetPosition(drawingCanvas);

                drawingCanvas.Cursor = ToolCursor;

                // The right press ends the line; the base mouse-up records it and goes back to
                // the pointer.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    newPolyLine.EndOfCreatingPolyLine();
                    newPolyLine = null;
                    base.OnMouseUp(drawingCanvas, e);
                    return;
                }
                else if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                if (!drawingCanvas.IsMouseCaptured)
                {
                    return;
                }

                newPolyLine.AddPoint(position);
            }
        }

        /// <summary>
        /// Previews the next segment as a dashed line toward the cursor.
        /// </summary>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            if (newPolyLine != null)
            {
                newPolyLine.DrawNextSegmentDashed(e.GetPosition(drawingCanvas));
            }

            e.Handled = true;
        }

        /// <summary>
        /// Releasing a button does not end the line; only a right press does.
        /// </summary>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Drops the line in progress, as ToolFreeForm.CancelOperation does.
        /// </summary>
        public void CancelOperation()
        {
            newPolyLine = null;
        }
    }
}
