using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Draws a straight line: press at the start, drag, release at the end.
    /// </summary>
    public class ToolLine : ToolRectangleBase
    {
        /// <summary>
        /// Handle of GraphicsLine at the end of the line: it follows the pointer while dragging.
        /// </summary>
        protected override int ResizeHandle
        {
            get { return 2; }
        }

        public ToolLine()
        {
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }

        /// <summary>
        /// The line starts and ends at the click point until the drag moves its end.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            uint lineWidth = 1;
            double rotateAngle = 0;
            double aspectRation = 1;
            bool keepAspectRation = false;
            bool stretch = false;
            uint width = 0;
            uint height = 0;

            ToolObject.AddNewObject(drawingCanvas, new GraphicsLine(point.X, point.Y, point.X, point.Y, lineWidth,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale,
                rotateAngle, aspectRation, keepAspectRation, stretch, (uint)drawingCanvas.Count,
                width, height, true));
        }
    }
}
