/*
 * Abstract base for edits that reverse or reapply themselves on a DrawingCanvas.
 */
namespace DrawToolsLib
{
    public abstract class CommandBase
    {
        public abstract void Undo(DrawingCanvas drawingCanvas);
        public abstract void Redo(DrawingCanvas drawingCanvas);
    }
}
