/*
 * Shared base for tools that draw a new canvas object. AddNewObject selects and names the new
 * shape, appends it to the canvas and captures the mouse. OnMouseUp then normalizes the last-added
 * object, records it for undo, and switches one-shot tools back to the pointer. SetCursor applies
 * the cursor that a derived tool stored in ToolCursor.
 */
using System.Windows;
using System.Windows.Input;
using System;

namespace DrawToolsLib
{
    public abstract class ToolObject : Tool
    {

        #region Variables

        private Cursor toolCursor;

        #endregion

        #region Properties

        protected Cursor ToolCursor
        {
            get {return this.toolCursor;}
            set {this.toolCursor = value;}
        }

        #endregion

        #region Methods

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {

            if (drawingCanvas.Count > 0)
            {
                // Works on the last item because AddNewObject appends the shape being drawn. The
                // Count test avoids an index of -1 on an empty canvas.
                drawingCanvas[drawingCanvas.Count - 1].Normalize();

                // create a command for drawObject object and add to history
                drawingCanvas.AddCommandToHistory(new CommandAdd(drawingCanvas[drawingCanvas.Count - 1]));
                drawingCanvas.CanvasChanged();
            }

            /* Switch back to pointer tool */
            if (drawingCanvas.Tool == ToolType.Ellipse || drawingCanvas.Tool == ToolType.Picture || drawingCanvas.Tool == ToolType.Rectangle || drawingCanvas.Tool == ToolType.Text) {
                // Only the ellipse, picture, rectangle and text tools refresh the property grid
                // after drawing.
                DrawingCanvas.RefreshPropertyInGrid();
            }
            // Pencil, erase, centre-circle and line-circle tools stay active for repeated use;
            // every other tool reverts to Pointer.
            if (drawingCanvas.Tool != ToolType.Pencil && drawingCanvas.Tool != ToolType.Erase && drawingCanvas.Tool != ToolType.CenterCircle && drawingCanvas.Tool != ToolType.LineCircle)
            {
                drawingCanvas.Tool = ToolType.Pointer;
            }
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            // Releases the mouse capture taken in AddNewObject.
            drawingCanvas.ReleaseMouseCapture();
        }

        public static void AddNewObject(DrawingCanvas drawingCanvas, GraphicsBase shape)
        {
            // Clears every other selection first, so the new shape ends up as the only selected
            // object.
            HelperFunctions.UnselectAll(drawingCanvas);
            shape.IsSelected = true;
            shape.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(drawingCanvas.CanvasChanged);
            shape.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;
            // Names the shape by its type without "Graphics" plus a counter value; for example,
            // GraphicsRectangle with a count of 2 becomes "Rectangle_2".
            shape.Name = shape.GetGraphicType() + "_" + drawingCanvas.ShapeCounter.GetShapeCount(shape.GetType().Name);
            drawingCanvas.GraphicsList.Add(shape);
            drawingCanvas.CaptureMouse();
            drawingCanvas.GraphicsListChanged();

        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = this.toolCursor;
        }

        #endregion
    }
}
