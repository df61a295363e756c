using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// Places a text: a click writes it from the click point, a drag gives the rectangle it is
    /// wrapped in. The new text is selected, so its words and size are then edited in the property
    /// grid.
    /// </summary>
    public class ToolText : ToolRectangleBase
    {
        /// <summary>
        /// Font size of a new text, in canvas units.
        /// </summary>
        private const double DefaultFontSize = 40;

        private GraphicsText newText;

        public ToolText()
        {
            MemoryStream ms = new MemoryStream(Properties.Resources.Rectangle);
            ToolCursor = new Cursor(ms);
        }

        /// <summary>
        /// The text, at first the localized name of the text shape, starts in a one-unit box at the
        /// click point, which the drag resizes.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            double rotateAngle = 0;
            double aspectRation = 1;
            bool keepAspectRation = false;
            bool stretch = false;
            uint width = 1;
            uint height = 1;

            newText = new GraphicsText(point.X, point.Y, point.X + 1, point.Y + 1,
                drawingCanvas.ObjectColor, drawingCanvas.ActualScale,
                rotateAngle, aspectRation, keepAspectRation, stretch, (uint)drawingCanvas.Count,
                width, height, true, TELREVIO.Core.Strings.nameGraphicsText, DefaultFontSize);
            ToolObject.AddNewObject(drawingCanvas, newText);
        }

        /// <summary>
        /// After a click (no rectangle dragged) the rectangle is made as large as the text.
        /// </summary>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (newText != null)
            {
                if (newText.Rectangle.Width <= 1 && newText.Rectangle.Height <= 1)
                {
                    newText.SizeToText();
                }
                newText = null;
            }
            base.OnMouseUp(drawingCanvas, e);
        }
    }
}
