namespace DrawToolsLib
{
    /// <summary>
    /// The undo record for a new shape. It holds a serialized clone of the shape as it was when
    /// the command was built, so Redo can rebuild it after Undo removed it.
    /// </summary>
    public class CommandAdd : CommandBase
    {
        private PropertiesGraphicsBase newObjectClone; // Clone of the added object

        //-------------------------------------------------------------------
        /// <summary>
        /// Build the command after the shape is complete and on the canvas.
        /// </summary>
        public CommandAdd(GraphicsBase newObject)
        {
            newObjectClone = newObject.CreateSerializedObject();
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Remove the added shape. It is found by ID, because Redo puts a newly created object
        /// with the same ID on the canvas.
        /// </summary>
        public override void Undo(DrawingCanvas drawingCanvas)
        {
            for (int i = drawingCanvas.GraphicsList.Count - 1; i >= 0; i--)
            {
                if (((GraphicsBase)drawingCanvas.GraphicsList[i]).Id == newObjectClone.ID)
                {
                    drawingCanvas.GraphicsList.RemoveAt(i);
                    break;
                }
            }
            drawingCanvas.GraphicsListChanged();
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Add the shape again at the end of the list, where it was added, as the only selected
        /// shape.
        /// </summary>
        public override void Redo(DrawingCanvas drawingCanvas)
        {
            HelperFunctions.UnselectAll(drawingCanvas);
            drawingCanvas.GraphicsList.Add(newObjectClone.CreateGraphics(drawingCanvas));
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }
    }
}
