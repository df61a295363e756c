using System.Windows.Input;
namespace DrawToolsLib
{
    /// <summary>
    /// Bit tool for the centre circle. The circle is painted into the frame's bit layer by the
    /// program, which reads CenterCircleProperties; like ToolLineCircle it derives from Tool
    /// directly, sets no cursor, and a mouse release only notifies the canvas.
    /// </summary>
    class ToolCenterCircle : Tool
    {
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
        }

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            drawingCanvas.CanvasChanged();
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
        }
    }
}
