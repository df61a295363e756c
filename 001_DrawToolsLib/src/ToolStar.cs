using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Draws a star in the rectangle dragged with the mouse.
    /// </summary>
    public class ToolStar : ToolRectangleBase
    {
        public ToolStar()
        {
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }

        /// <summary>
        /// The star (five points, inner radius half the outer one) starts as a one-unit box at the
        /// click point and is then resized by the drag.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            uint lineWidth = 1;
            double rotateAngle = 0;
            double aspectRation = 1;
            bool keepAspectRation = false;
            bool stretch = false;
            uint width = 1;
            uint height = 1;
            uint vertices = 5;
            uint internalRadius = 50;

            ToolObject.AddNewObject(drawingCanvas, new GraphicsStar(point.X, point.Y, point.X + 1, point.Y + 1, lineWidth,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale, drawingCanvas.FillColor,
                rotateAngle, aspectRation, keepAspectRation, stretch, (uint)drawingCanvas.Count,
                width, height, vertices, internalRadius, true));
        }
    }
}
