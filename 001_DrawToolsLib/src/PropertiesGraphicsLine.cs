namespace DrawToolsLib
{
	/// <summary>
	/// Object used to serialize a GraphicsLine object for XML. A line is stored as an ellipse is;
	/// only the shape it restores differs.
	/// </summary>
    public class PropertiesGraphicsLine : PropertiesGraphicsEllipse
    {
        public PropertiesGraphicsLine()
        {
        }

        public PropertiesGraphicsLine(GraphicsLine line)
            : base(line)
        {
        }

        protected override GraphicsShape NewShape()
        {
            // The argument order must match the GraphicsLine constructor.
            return new GraphicsLine(Left, Top, Right, Bottom, LineWidth, ObjectColor, actualScale, RotateAngle, AspectRation, KeepAspectRation, Stretch, LayerDepth, Width, Height, IsVisible);
        }
    }
}
