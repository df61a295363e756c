/*
 * Builds a GraphicsFreeForm shape point by point from mouse clicks. The first mouse down creates a
 * one-point shape and adds it to the canvas. Later left clicks append points while the canvas
 * holds mouse capture, and mouse moves draw a dashed preview toward the cursor. A right click
 * finishes the shape and hands off to the base mouse-up handling. The newFreeForm field carries
 * the shape between events, with null meaning none is in progress, and OnMouseUp does nothing, so
 * the shape survives between clicks.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using DrawToolsLib;

#endregion

namespace DrawToolsLib {
    /// <summary>
    /// Handle creating free form lines.
    /// </summary>
    internal class ToolFreeForm : ToolRectangleBase {
        #region - Private Variables -

        private const double minDistance = 15.0;

        /// <summary>
        /// Position of the most recently added point, updated on creation and on each appended
        /// point.
        /// </summary>
        private double lastX;
        private double lastY;

        /// <summary>
        /// Shape under construction; set on the first mouse down and cleared by a right click or
        /// CancelOperation.
        /// </summary>
        private GraphicsFreeForm newFreeForm;

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Constructors -

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ToolFreeForm() {
            // Loads the pencil cursor image from embedded resources.
            var stream = new MemoryStream(Properties.Resources.Pencil);
            ToolCursor = new Cursor(stream);
        }

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Event Handlers -

        /// <summary>
        /// On mouse down event handler.
        /// </summary>
        /// <param name="drawingCanvas">Drawing canvas.</param>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e) {
            // No button is checked here, so any mouse button starts a new shape at the click
            // position.
            if (newFreeForm == null) {
                var point = e.GetPosition(drawingCanvas);
                uint lineWidth = 1;
                var fillColor = Colors.Transparent;
                var rotateAngle = 0.0;
                var aspectRatio = 1.0;
                var keepAspectRatio = false;
                var stretch = false;
                uint width = 1;
                uint height = 1;
                var close = false;

                // The initial bounds are a 1 by 1 box at the click point: a click at (10, 20)
                // gives left 10, top 20, right 11, bottom 21. The point list starts with that
                // single point, and the layer depth is the canvas's current object count.
                newFreeForm = new GraphicsFreeForm(new List<Point> {point},
                                                   point.X,
                                                   point.Y,
                                                   point.X + 1.0,
                                                   point.Y + 1.0,
                                                   lineWidth,
                                                   drawingCanvas.ObjectColor,
                                                   drawingCanvas.ActualScale,
                                                   fillColor,
                                                   rotateAngle,
                                                   aspectRatio,
                                                   keepAspectRatio,
                                                   stretch,
                                                   (uint) drawingCanvas.Count,
                                                   width,
                                                   height,
                                                   true,
                                                   close);

                AddNewObject(drawingCanvas, newFreeForm);
                lastX = point.X;
                lastY = point.Y;
            }
            else {
                var position = e.GetPosition(drawingCanvas);

                drawingCanvas.Cursor = ToolCursor; // Set cursor.

                // The right button is checked first, so a right click finishes the shape without
                // adding its own position as a point.
                if (e.RightButton == MouseButtonState.Pressed) {
                    newFreeForm.EndOfCreatingPolygon();
                    newFreeForm = null;
                    base.OnMouseUp(drawingCanvas, e); // Stop handling events.
                    return;
                }
                else if (e.LeftButton != MouseButtonState.Pressed) {
                    return;
                }

                // Left clicks made while the canvas lacks mouse capture add no point.
                if (!drawingCanvas.IsMouseCaptured || newFreeForm == null) {
                    return;
                }

                newFreeForm.AddPoint(position);
                lastX = position.X;
                lastY = position.Y;
            }
        }

        /// <summary>
        /// On mouse move event handler.
        /// </summary>
        /// <param name="drawingCanvas">Drawing canvas.</param>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e) {
            if (newFreeForm != null) {
                // Draws a dashed preview toward the cursor without adding a point; points are
                // committed only in OnMouseDown.
                newFreeForm.DrawNextSegmentDashed(e.GetPosition(drawingCanvas));
            }

            e.Handled = true;
        }

        /// <summary>
        /// On mouse event handler.
        /// </summary>
        /// <param name="drawingCanvas">Drawing canvas.</param>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e) {
            // Only marks the event handled, so releasing a button neither finishes the shape nor
            // ends the tool.
            e.Handled = true;
        }

        /// <summary>
        /// Only clears the reference, so the next mouse down starts a fresh shape; the object
        /// already added to the canvas is not removed here.
        /// </summary>
        public void CancelOperation() {
            newFreeForm = null;
        }

        #endregion
    }
}
