/*
 * Contract the canvas uses to pass mouse events and cursor requests to the active tool. The
 * double-click handler is optional and does nothing unless overridden; the other handlers and
 * SetCursor must be implemented.
 */
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Base class for all tool objects
    /// </summary>
    public abstract class Tool
    {
        public abstract void OnMouseDown(DrawingCanvas drawingCanvas,MouseButtonEventArgs e);
        public abstract void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e);
        public abstract void OnMouseUp(DrawingCanvas drawingCanvas,MouseButtonEventArgs e);
        public virtual void OnMouseDoubleClick(DrawingCanvas drawingCanvas,MouseButtonEventArgs e) { }
        public abstract void SetCursor(DrawingCanvas drawingCanvas);
    }
}
