/*
 * Undoable delete-all. The constructor snapshots every graphic on the canvas as a serialized
 * properties object. Redo clears the canvas list, and Undo rebuilds graphics from those snapshots
 * and appends them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;

namespace DrawToolsLib
{
    class CommandDeleteAll : CommandBase
    {
        List<PropertiesGraphicsBase> cloneList;
        public CommandDeleteAll(DrawingCanvas drawingCanvas) 
        {
            // The snapshots are taken here, so the command must be created while the list still
            // holds the graphics, before Redo clears it.
            cloneList = new List<PropertiesGraphicsBase>();
            foreach (GraphicsBase item in drawingCanvas.GraphicsList)
            {
                cloneList.Add(item.CreateSerializedObject());
            }
        }
        public override void Undo(DrawingCanvas drawingCanvas) 
        {
            foreach (var item in cloneList)
            {
                drawingCanvas.GraphicsList.Add(item.CreateGraphics(drawingCanvas, false));
            }
            drawingCanvas.RefreshClip();
            drawingCanvas.GraphicsListChanged();
        }
        public override void Redo(DrawingCanvas drawingCanvas) 
        {
            drawingCanvas.GraphicsList.Clear();
            drawingCanvas.GraphicsListChanged();
        }
    }
}
