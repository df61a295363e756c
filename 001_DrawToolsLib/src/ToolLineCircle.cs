/*
 * Tool that ignores mouse down and mouse move and sets no cursor. On mouse up it only tells the
 * canvas it changed, without adding any history.
 */
using System.Windows.Input;
namespace DrawToolsLib
{
    class ToolLineCircle : Tool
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
