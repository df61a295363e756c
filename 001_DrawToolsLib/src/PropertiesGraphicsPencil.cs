/*
 * Both CreateGraphics overloads return null, so this properties type never rebuilds a graphics
 * object, with or without a canvas.
 */
using TELREVIO;
using TELREVIO.Core;
using System.Windows;

namespace DrawToolsLib
{
    public class PropertiesGraphicsPencil : PropertiesGraphicsBase
    {

        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas = null, bool isCopy = false)
        {
            return null;
        }

        public override GraphicsBase CreateGraphics()
        {
            return null;
        }


    }
}
