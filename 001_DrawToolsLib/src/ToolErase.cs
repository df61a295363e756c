/*
 * A tool whose mouse-down and mouse-move handlers do nothing; releasing the mouse only notifies
 * the canvas through CanvasChanged.
 */
namespace DrawToolsLib
{
    using System.Windows;
    using System.Windows.Input;

    class ToolErase : ToolObject
    {
        //--------------------------------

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

		public ToolErase()
		{
	    }
    }
}
