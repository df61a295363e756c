/*
 * Inserts a picture shape at the click point. Mouse down builds a 1 by 1 GraphicsPicture, wires it
 * to the canvas's change and history callbacks, gives it the canvas's ShapeImage, and adds it.
 * Whether an image was assigned is recorded in the successful field. Mouse up reads that flag:
 * without an image it removes the last object from the graphics list and returns the canvas to the
 * pointer tool; otherwise the base mouse-up handling runs. The flag is meaningful only after a
 * mouse down has set it.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using DrawToolsLib;
using DrawToolsLib.ImageManagment;

#endregion

namespace DrawToolsLib {
    /// <summary>
    /// Picture insert tool.
    /// </summary>
    internal class ToolPicture : ToolRectangleBase {
        #region - Private Variables -

        private OpenFileDialog openFileDialog;
        /// <summary>
        /// Result of the image assignment in the latest OnMouseDown, read by OnMouseUp.
        /// </summary>
        private bool successful;

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Constructors -

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToolPicture() {
            var stream = new MemoryStream(Properties.Resources.Picture);
            ToolCursor = new Cursor(stream);
            InitializeDialog();
        }

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Misc Functions -

        private void InitializeDialog() {
            // Configures a file dialog limited to jpg, jpeg, gif, bmp and png files.
            openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "*.jpg";
            openFileDialog.Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg";
        }

        #endregion

        #region - Event Handlers -

        /// <summary>
        /// On mouse down event handler.
        /// </summary>
        /// <param name="drawingCanvas">Drawing canvas.</param>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e) {
            var point = e.GetPosition(drawingCanvas);

            // Create new picture.
            uint lineWidth = 0;
            var rotateAngle = 0;
            var aspectRatio = 1;
            var keepAspectRatio = true;
            var stretch = false;
            uint width = 1;
            uint height = 1;

            var graphicsPicture = new GraphicsPicture(
                    point.X,
                    point.Y,
                    point.X + 1.0,
                    point.Y + 1.0,
                    lineWidth,
                    drawingCanvas.ObjectColor,
                    drawingCanvas.ActualScale,
                    rotateAngle,
                    aspectRatio,
                    keepAspectRatio,
                    stretch,
                    (uint) drawingCanvas.Count,
                    width,
                    height,
                    true);

	        // Connects the picture to the canvas's change notification and history before it is
	        // added.
	        graphicsPicture.CanvasChangenHandlerDelegate = drawingCanvas.CanvasChanged;
	        graphicsPicture.AddToHistoryDelegate = drawingCanvas.AddToHistoryDelegate;

            // Set up image.
            successful = InsertCanvasImage(graphicsPicture, drawingCanvas.ShapeImage);

            // The picture is added even when no image was assigned; OnMouseUp removes it again in
            // that case.
            AddNewObject(drawingCanvas, graphicsPicture);
        }

        /// <summary>
        /// On mouse up event handler.
        /// </summary>
        /// <param name="drawingCanvas">Drawing canvas.</param>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e) {
            // Guards the RemoveAt below, which would get index -1 on an empty list.
            if (drawingCanvas.Count == 0) {
                return;
            }

            if (!successful) {
                // Removes the last entry of the graphics list, which is the failed picture as long
                // as AddNewObject appended it at the end. The tool then reverts to Pointer, the
                // cursor to its default, and mouse capture is released.
                drawingCanvas.GraphicsList.RemoveAt(drawingCanvas.Count - 1);
                drawingCanvas.Tool = ToolType.Pointer;
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor; // Restore mouse cursor to default.
                drawingCanvas.ReleaseMouseCapture();
                return;
            }

            // Call base tool mouse up event handler.
            base.OnMouseUp(drawingCanvas, e);
        }

        #endregion

        //----------------------------------------------------------------------------------------

        #region - Misc Funtions -

        private void InsertCanvasImage(GraphicsPicture graphicsPicture, string fileName, long frameId) {
            // Loads the given frame of the file through the shared ImageManager instance and
            // assigns it with the overload below.
            var image = ImageManager.Instance.LoadWriteableImage(fileName, frameId, graphicsPicture);
            InsertCanvasImage(graphicsPicture, image);
        }

        /// <summary>
        /// Assigns the image and returns true only when both the picture and the image are
        /// non-null; otherwise it leaves the picture unchanged and returns false.
        /// </summary>
        private bool InsertCanvasImage(GraphicsPicture graphicsPicture, WriteableBitmapLite shapeImage) {
            if (graphicsPicture != null && shapeImage != null) {
                graphicsPicture.Image = shapeImage;
                return true;
            }

            return false;
        }

        #endregion
    }
}
