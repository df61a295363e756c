using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Base of the tools that draw a shape by pressing, dragging and releasing: OnMouseDown adds
    /// the new shape (ToolObject.AddNewObject, which captures the mouse), OnMouseMove drags its
    /// bottom right handle, and ToolObject.OnMouseUp finishes it.
    /// </summary>
    public abstract class ToolRectangleBase : ToolObject
    {
        /// <summary>
        /// Handle of the new shape that follows the pointer: the bottom right corner, unless a
        /// tool gives another.
        /// </summary>
        protected virtual int ResizeHandle
        {
            get { return 5; }
        }

        /// <summary>
        /// While the left button is down and the canvas holds the mouse, the last shape on the
        /// canvas (the one just added) is resized to the pointer.
        /// </summary>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            drawingCanvas.Cursor = ToolCursor;

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (!drawingCanvas.IsMouseCaptured)
            {
                return;
            }

            if (drawingCanvas.Count > 0)
            {
                drawingCanvas[drawingCanvas.Count - 1].MoveHandleTo(e.GetPosition(drawingCanvas), ResizeHandle);
            }
        }
    }
}
