/*
 * Rectangle drawing tool whose cursor is loaded from an embedded resource. On mouse down it builds
 * a 1 by 1 rectangle at the click point, using the canvas colour, fill, scale and shape count,
 * with no rotation, aspect ratio 1 and no aspect lock or stretch, and hands it to
 * ToolObject.AddNewObject flagged as a new shape.
 */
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
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }
        //----------------------------------------------------------------------
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            int rotateAngle = 0;
            int aspectRation = 1;
            bool keepAspectRation = false;
            bool stretch = false;
            uint width = 1;
            uint height = 1;

            // The shape starts one unit wide and high at the click point; the trailing true marks
            // it as a new shape.
            ToolObject.AddNewObject(drawingCanvas, new GraphicsRectangle(point.X, point.Y, point.X + 1, point.Y + 1, 1,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale, drawingCanvas.FillColor,
                rotateAngle, aspectRation, keepAspectRation, stretch, (uint)drawingCanvas.Count,
                width, height, true)); // true == isNewShape
        }
    }
}
