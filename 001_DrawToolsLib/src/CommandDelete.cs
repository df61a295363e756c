using System.Collections.Generic;
using System.Diagnostics;

namespace DrawToolsLib
{
    /// <summary>
    /// This is the undo record for a deletion. It holds serialized clones of the selected shapes so
    /// they can be rebuilt later.
    /// </summary>
    class CommandDelete : CommandBase
    {
        private List<PropertiesGraphicsBase> cloneList; // Clones of deleted object(s), used for undo
        private List<int> indexes; // indexes of the deleted objects

        //-------------------------------------------------------------------
        /// <summary>
        /// Save the command.
        /// </summary>
        /// <param name="drawingCanvas"></param>
        public CommandDelete(DrawingCanvas drawingCanvas)
        {
            // Save a deep clone of each object in the current selection
            cloneList = new List<PropertiesGraphicsBase>();
            indexes = new List<int>();
            foreach (GraphicsBase shape in drawingCanvas.Selection)
            {
                // The clone is taken while the shape is still on the canvas. Undo builds new
                // objects from these clones rather than reusing the removed ones.
                cloneList.Add(shape.CreateSerializedObject(false));
                // This records each shape's position in the list of shapes. Undo inserts at
                // these values.
                indexes.Add(drawingCanvas.GraphicsList.IndexOf(shape));
            }
        }
        //-------------------------------------------------------------------
        public override void Undo(DrawingCanvas drawingCanvas)
        {
            int i = 0;
            int insertIndex;
            // Insert the streams back into the list of shapes and update the drawing in
            // the order in which they appear in the list
            foreach (PropertiesGraphicsBase graphics in cloneList)
            {
                insertIndex = indexes[i];
                // List.Insert accepts an index equal to Count, which appends. Any other
                // out-of-range index falls back to Add and is traced.
                if (insertIndex >= 0 && insertIndex <= drawingCanvas.GraphicsList.Count)
                    drawingCanvas.GraphicsList.Insert(insertIndex, graphics.CreateGraphics(drawingCanvas, false));
                else
                {
                    drawingCanvas.GraphicsList.Add(graphics.CreateGraphics(drawingCanvas, false));
                    Trace.WriteLine("CommandDelete.Undo - incorrect index");
                }
                i++;
            }
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }
        //-------------------------------------------------------------------
        /// <summary>
        /// Remove the deleted shapes from the drawing canvas's
        /// list of shapes again.
        /// </summary>
        /// <param name="drawingCanvas"></param>
        public override void Redo(DrawingCanvas drawingCanvas)
        {
            int count = drawingCanvas.GraphicsList.Count;

            // The loop walks backward so RemoveAt does not shift items not yet visited.
            for (int rit = count - 1; rit >= 0; --rit)
            {
                bool foundShape = false;
                GraphicsBase shape = (GraphicsBase)drawingCanvas.GraphicsList[rit];
                foreach (PropertiesGraphicsBase graphics in cloneList)
                {
                    // Matching is by ID, not by reference, because Undo put newly created objects
                    // on the canvas. Every shape with a matching ID is removed.
                    if (graphics.ID == shape.Id)
                    {
                        foundShape = true;
                        break;
                    }
                }

                if (foundShape)
                {
                    drawingCanvas.GraphicsList.RemoveAt(rit);
                }
            }
            drawingCanvas.GraphicsListChanged();
        }
    }
}
