using System.Windows;
using System.Windows.Input;

namespace DrawToolsLib
{
    /// <summary>
    /// The pointer tool: a click selects a shape, a drag moves the selected shapes, a drag on a
    /// handle of a selected shape resizes it (or turns it on the rotation handle), and a drag on
    /// empty canvas selects every shape the rubber band touches. Ctrl adds to the selection.
    /// Each move or resize is recorded as a CommandChangeState, so it can be undone.
    /// </summary>
    class ToolPointer : Tool
    {
        private enum SelectionMode
        {
            None,
            Move,           // object(s) are moved
            Size,           // object is resized or turned by a handle
            GroupSelection  // rubber-band selection
        }

        private SelectionMode selectMode = SelectionMode.None;

        // Object used in Size mode and the handle that is dragged
        private GraphicsBase resizedObject;
        private int handleToMove;

        // Keep state about last and current point (used to move object)
        private Point lastPoint;

        // The rubber band while it is dragged
        private GraphicsSelectionRectangle selectionRectangle;

        // Snapshot of the selection taken when a move or resize starts
        private CommandChangeState commandChangeState;
        private bool wasMoved;

        /// <summary>
        /// Handles first (the top-most selected shape wins), then the body of the top-most
        /// visible shape, and otherwise a rubber band on the empty canvas.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            Point point = e.GetPosition(drawingCanvas);
            selectMode = SelectionMode.None;
            commandChangeState = null;
            wasMoved = false;

            // Test for a handle of a selected shape
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                GraphicsBase shape = drawingCanvas[i];
                if (shape.IsSelected && shape.IsVisible)
                {
                    int handleNumber = shape.MakeHitTest(point);
                    if (handleNumber > 0)
                    {
                        selectMode = SelectionMode.Size;
                        resizedObject = shape;
                        handleToMove = handleNumber;
                        // Only the resized shape stays selected, so the snapshot holds just it.
                        HelperFunctions.UnselectAll(drawingCanvas);
                        shape.IsSelected = true;
                        commandChangeState = new CommandChangeState(drawingCanvas);
                        GraphicsShape graphicsShape = shape as GraphicsShape;
                        if (graphicsShape != null)
                        {
                            graphicsShape.StartMove(point, handleNumber);
                        }
                        break;
                    }
                }
            }

            // Test for the body of a shape
            if (selectMode == SelectionMode.None)
            {
                GraphicsBase movedObject = ShapeAt(drawingCanvas, point);

                if (movedObject != null)
                {
                    selectMode = SelectionMode.Move;
                    // A click on an unselected shape without Ctrl starts a new selection; a click
                    // on a selected one keeps the selection, so the whole selection moves.
                    if (!movedObject.IsSelected && Keyboard.Modifiers != ModifierKeys.Control)
                    {
                        HelperFunctions.UnselectAll(drawingCanvas);
                    }
                    movedObject.IsSelected = true;
                    commandChangeState = new CommandChangeState(drawingCanvas);
                }
                else
                {
                    if (Keyboard.Modifiers != ModifierKeys.Control)
                    {
                        HelperFunctions.UnselectAll(drawingCanvas);
                    }
                    selectMode = SelectionMode.GroupSelection;
                    // The band is drawn on the canvas as its last visual until the button is
                    // released.
                    selectionRectangle = new GraphicsSelectionRectangle(point.X, point.Y, point.X + 1, point.Y + 1, drawingCanvas.ActualScale);
                    drawingCanvas.GraphicsList.Add(selectionRectangle);
                }
            }

            lastPoint = point;
            drawingCanvas.CaptureMouse();
        }

        /// <summary>
        /// Without a button the cursor tells what a press would do; with the left button held it
        /// drags in the mode chosen by OnMouseDown.
        /// </summary>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            Point point = e.GetPosition(drawingCanvas);

            if (e.LeftButton == MouseButtonState.Released)
            {
                drawingCanvas.Cursor = GetCursor(drawingCanvas, point);
                return;
            }

            if (!drawingCanvas.IsMouseCaptured)
            {
                return;
            }

            double dx = point.X - lastPoint.X;
            double dy = point.Y - lastPoint.Y;
            lastPoint = point;

            switch (selectMode)
            {
                case SelectionMode.Size:
                    resizedObject.MoveHandleTo(point, handleToMove);
                    drawingCanvas.Cursor = resizedObject.GetHandleCursor(handleToMove);
                    wasMoved = true;
                    break;
                case SelectionMode.Move:
                    for (int i = 0; i < drawingCanvas.Count; i++)
                    {
                        if (drawingCanvas[i].IsSelected)
                        {
                            drawingCanvas[i].Move(dx, dy);
                        }
                    }
                    drawingCanvas.Cursor = Cursors.SizeAll;
                    wasMoved = true;
                    break;
                case SelectionMode.GroupSelection:
                    // Handle 5 is the bottom right corner of the band.
                    selectionRectangle.MoveHandleTo(point, 5);
                    break;
            }
        }

        /// <summary>
        /// Ends the drag: the rubber band selects what it touches, and a move or resize that
        /// changed something is put into the history.
        /// </summary>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (selectMode == SelectionMode.GroupSelection && selectionRectangle != null)
            {
                Rect rectangle = selectionRectangle.Rectangle;
                drawingCanvas.GraphicsList.Remove(selectionRectangle);
                selectionRectangle = null;

                for (int i = 0; i < drawingCanvas.Count; i++)
                {
                    if (drawingCanvas[i].IntersectsWith(rectangle))
                    {
                        drawingCanvas[i].IsSelected = true;
                    }
                }
            }

            if (commandChangeState != null && wasMoved)
            {
                if (selectMode == SelectionMode.Size)
                {
                    resizedObject.Normalize();
                }
                commandChangeState.NewState(drawingCanvas);
                drawingCanvas.AddCommandToHistory(commandChangeState);
                drawingCanvas.CanvasChanged();
                DrawingCanvas.RefreshPropertyInGrid();
            }

            commandChangeState = null;
            resizedObject = null;
            wasMoved = false;
            selectMode = SelectionMode.None;
            drawingCanvas.ReleaseMouseCapture();
            drawingCanvas.EditSelectedObject();
        }

        /// <summary>
        /// A double click on a selected poly shape adds a point on the edge under the pointer, or
        /// removes the point under it; the change can be undone.
        /// </summary>
        public override void OnMouseDoubleClick(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            Point point = e.GetPosition(drawingCanvas);
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                GraphicsMultiPointBase shape = drawingCanvas[i] as GraphicsMultiPointBase;
                if (shape != null && shape.IsSelected && shape.IsVisible && (shape.MakeHitTest(point) >= 0 || shape.IsMouseOverEdge(point)))
                {
                    CommandChangeState command = new CommandChangeState(drawingCanvas);
                    shape.HandleDoubleClick(point);
                    command.NewState(drawingCanvas);
                    drawingCanvas.AddCommandToHistory(command);
                    drawingCanvas.CanvasChanged();
                    break;
                }
            }
        }

        public override void SetCursor(DrawingCanvas drawingCanvas)
        {
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// The handle cursor over a handle of a selected shape, the new-point cursor over an edge
        /// of a selected poly shape, the move cursor over any shape, otherwise the default.
        /// </summary>
        private static Cursor GetCursor(DrawingCanvas drawingCanvas, Point point)
        {
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                GraphicsBase shape = drawingCanvas[i];
                if (shape.IsSelected && shape.IsVisible)
                {
                    int handleNumber = shape.MakeHitTest(point);
                    if (handleNumber > 0)
                    {
                        return shape.GetHandleCursor(handleNumber);
                    }
                    GraphicsMultiPointBase multiPoint = shape as GraphicsMultiPointBase;
                    if (multiPoint != null && multiPoint.IsMouseOverEdge(point))
                    {
                        return multiPoint.GetNewPointCursor();
                    }
                }
            }

            return ShapeAt(drawingCanvas, point) != null ? Cursors.SizeAll : HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// The topmost visible shape whose body is under the point, or null.
        /// </summary>
        private static GraphicsBase ShapeAt(DrawingCanvas drawingCanvas, Point point)
        {
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                GraphicsBase shape = drawingCanvas[i];
                if (shape.IsVisible && shape.MakeHitTest(point) == 0)
                {
                    return shape;
                }
            }
            return null;
        }
    }
}
