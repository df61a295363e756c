using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Draws an ellipse in the rectangle dragged with the mouse.
    /// </summary>
    public class ToolEllipse : ToolRectangleBase
    {
        public ToolEllipse()
        {
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }

        /// <summary>
        /// The ellipse starts as a one-unit box at the click point and is then resized by the drag.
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

            ToolObject.AddNewObject(drawingCanvas, new GraphicsEllipse(point.X, point.Y, point.X + 1, point.Y + 1, lineWidth,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale, drawingCanvas.FillColor,
                rotateAngle, aspectRation, keepAspectRation, stretch, (uint)drawingCanvas.Count,
                width, height, true));
        }
    }
}
