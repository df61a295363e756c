using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Helpers shared by the tools and the shapes.
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>
        /// The cursor the canvas shows when no tool or handle asks for another one.
        /// </summary>
        public static Cursor DefaultCursor
        {
            get { return Cursors.Arrow; }
        }

        /// <summary>
        /// Takes the selection off every shape of the canvas.
        /// </summary>
        public static void UnselectAll(DrawingCanvas drawingCanvas)
        {
            for (int i = 0; i < drawingCanvas.Count; i++)
            {
                drawingCanvas[i].IsSelected = false;
            }
        }
    }
}
