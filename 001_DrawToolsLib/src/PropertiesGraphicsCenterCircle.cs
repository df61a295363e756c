namespace DrawToolsLib
{
    public class PropertiesGraphicsCenterCircle : PropertiesGraphicsBase
    {
        /// <summary>
        /// Both overloads return null, so no center-circle object is rebuilt from these properties.
        /// </summary>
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
