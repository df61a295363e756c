namespace DrawToolsLib
{
    /// <summary>
    /// Command for changing a property of one shape, the one-object twin of CommandChangeState.
    /// </summary>
    internal class CommandChangeProperty : CommandBase
    {
        /// <summary>
        /// The shape before the change
        /// </summary>
        private PropertiesGraphicsBase objectBefore;
        /// <summary>
        /// The shape after the change
        /// </summary>
        private PropertiesGraphicsBase objectAfter;

        /// <summary>
        /// Captures the shape before it is changed. NewState must be called after the change and
        /// before Redo, because objectAfter stays null until then.
        /// </summary>
        /// <param name="graphicsObject">The shape about to change</param>
        public CommandChangeProperty(GraphicsBase graphicsObject)
        {
            objectBefore = graphicsObject.CreateSerializedObject();
        }

        /// <summary>
        /// Specify new state
        /// </summary>
        /// <param name="graphicsObject">The changed shape</param>
        public void NewState(GraphicsBase graphicsObject)
        {
            objectAfter = graphicsObject.CreateSerializedObject();
        }

        /// <summary>
        /// Restore old state
        /// </summary>
        public override void Undo(DrawingCanvas drawingCanvas)
        {
            ReplaceObject(drawingCanvas, objectBefore);
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }

        /// <summary>
        /// Apply new state
        /// </summary>
        public override void Redo(DrawingCanvas drawingCanvas)
        {
            ReplaceObject(drawingCanvas, objectAfter);
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }

        /// <summary>
        /// Replaces the shape with the snapshot's ID by one created from the snapshot, at the same
        /// index, so its drawing order is kept.
        /// </summary>
        private static void ReplaceObject(DrawingCanvas drawingCanvas, PropertiesGraphicsBase graphics)
        {
            for (int i = 0; i < drawingCanvas.GraphicsList.Count; i++)
            {
                if (((GraphicsBase)drawingCanvas.GraphicsList[i]).Id == graphics.ID)
                {
                    drawingCanvas.GraphicsList.RemoveAt(i);
                    drawingCanvas.GraphicsList.Insert(i, graphics.CreateGraphics(drawingCanvas));
                    break;
                }
            }
        }
    }
}
