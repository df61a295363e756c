using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    class ToolRectangle : ToolRectangleBase
    {
        //----------------------------------------------------------------------
        public ToolRectangle()
        {
            // The cursor image is stored as resource bytes, so it is wrapped in a stream to build
            // the Cursor.
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }
        //----------------------------------------------------------------------
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            int cornerRadius = 0;
            int penType = 1;
            bool isFilled = false;
            bool isRound = false;
            uint width = 1;
            uint height = 1;

            // The shape starts as a one-unit rectangle at the click point, X to X + 1 and Y to Y +
            // 1, so it is never zero-sized before it is resized.
            ToolObject.AddNewObject(drawingCanvas, new GraphicsRectangle(point.X, point.Y, point.X + 1, point.Y + 1, 1,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale, drawingCanvas.FillColor,
                cornerRadius, penType, isFilled, isRound, (uint)drawingCanvas.Count,
                width, height, true)); // true == isNewShape
        }
    }
}
