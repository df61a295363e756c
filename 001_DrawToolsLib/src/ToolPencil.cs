/*
 * Pencil tool whose only mouse effect is to raise the canvas-changed notification on mouse up.
 * Mouse down and move do nothing. Its OnMouseUp replaces ToolObject's, so no undo command is added
 * and the active tool is not changed.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrawToolsLib.Properties;

namespace DrawToolsLib
{
    class ToolPencil : ToolObject
    {
        private const double minDistance = 15;
        private double lastX, lastY;
        private GraphicsPolyLine newPolyLine;
        private SolidColorBrush drawingBrush;

        public ToolPencil()
        {
            // Builds the cursor from the Pencil resource bytes. The SetCursor inherited from
            // ToolObject applies it.
            MemoryStream ms = new MemoryStream(Resources.Pencil);
            this.ToolCursor = new Cursor(ms);
            this.drawingBrush = new SolidColorBrush(Colors.Yellow);
        }

        private void DrawPoint(Point pointClicked, DrawingCanvas canvas)
        {
            this.drawingBrush = new SolidColorBrush(Color.FromArgb(255, 232, 0, 0));
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            return;
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Overrides the base mouse-up handling completely, so no normalizing, history, tool switch
        /// or capture release happens here.
        /// </summary>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            drawingCanvas.CanvasChanged();
           
        }
    }
}
