using System.Collections.Generic;
using System.Windows.Media;

namespace DrawToolsLib
{
    /// <summary>
    /// Command for changing the state of selected objects
    /// </summary>
    internal class CommandChangeState : CommandBase
    {
        /// <summary>
        /// List of modified objects
        /// </summary>
        private List<PropertiesGraphicsBase> listBefore;
        /// <summary>
        /// List of objects after modification
        /// </summary>
        private List<PropertiesGraphicsBase> listAfter;
        /// <summary>
        /// Initializes a new instance of the CommandChangeState class
        /// </summary>
        /// <param name="drawingCanvas">Reference to the Drawing Canvas</param>
        public CommandChangeState(DrawingCanvas drawingCanvas)
        {
            // Captures snapshots of the objects selected at this moment. NewState must be called
            // after the change and before Redo, because listAfter stays null until then.
            FillList(drawingCanvas.GraphicsList, ref listBefore);
        }

        /// <summary>
        /// Specify new state
        /// </summary>
        /// <param name="drawingCanvas">Reference to the Drawing Canvas</param>
        public void NewState(DrawingCanvas drawingCanvas)
        {
            FillList(drawingCanvas.GraphicsList, ref listAfter);
        }

        /// <summary>
        /// Restore old state
        /// </summary>
        /// <param name="drawingCanvas">Reference to the Drawing Canvas</param>
        public override void Undo(DrawingCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas.GraphicsList, listBefore, drawingCanvas);
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }

        /// <summary>
        /// Apply new state
        /// </summary>
        /// <param name="drawingCanvas">Reference to the Drawing Canvas</param>
        public override void Redo(DrawingCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas.GraphicsList, listAfter, drawingCanvas);
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }

        /// <summary>
        /// Replace modified objects in base of the given serializable object
        /// </summary>
        /// <param name="graphicsList">List containing objects</param>
        /// <param name="list">List containing serialize base to recreate and assign to objects in another list</param>
        private static void ReplaceObjects(VisualCollection graphicsList, List<PropertiesGraphicsBase> list, DrawingCanvas drawingCanvas)
        {
            // Objects are matched by ID. Canvas objects without a snapshot are left as they are,
            // and snapshots whose object is no longer on the canvas are ignored.
            for (int i = 0; i < graphicsList.Count; i++)
            {
                PropertiesGraphicsBase realGraphicsBase = null;
                foreach (PropertiesGraphicsBase graphicsBase in list)
                {
                    if (graphicsBase.ID == ((GraphicsBase)graphicsList[i]).Id)
                    {
                        realGraphicsBase = graphicsBase;
                        break;
                    }
                }
                if (realGraphicsBase != null)
                {
                    // Replacing at the same index keeps the object's position in the visual
                    // collection, and so its drawing order.
                    graphicsList.RemoveAt(i);
                    graphicsList.Insert(i, realGraphicsBase.CreateGraphics(drawingCanvas));
                }
            }
        }

        /// <summary>
        /// Fills the list with copies of selected objects
        /// </summary>
        /// <param name="graphicsList">List of graphics objects of Drawing Canvas</param>
        /// <param name="listToFill">List to fill with copies of selected objects</param>
        private static void FillList(VisualCollection graphicsList, ref List<PropertiesGraphicsBase> listToFill)
        {
            listToFill = new List<PropertiesGraphicsBase>();
            foreach (GraphicsBase graphicsItem in graphicsList)
            {
                if (graphicsItem.IsSelected)
                {
                    // Uses the default IsCopy of false, so a picture snapshot shares its bitmap
                    // with the live object.
                    listToFill.Add(graphicsItem.CreateSerializedObject());
                }
            }
        }
    }
}
