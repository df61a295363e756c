namespace DrawToolsLib
{
	/// <summary>
	/// Object used to serialize a GraphicsRectangle object for XML. A rectangle is stored as an
	/// ellipse is; only the shape it restores differs.
	/// </summary>
    public class PropertiesGraphicsRectangle : PropertiesGraphicsEllipse
    {
        public PropertiesGraphicsRectangle()
        {
        }

        public PropertiesGraphicsRectangle(GraphicsRectangle rectangle)
            : base(rectangle)
        {
        }

        protected override GraphicsShape NewShape()
        {
            // The argument order must match the GraphicsRectangle constructor.
            return new GraphicsRectangle(Left, Top, Right, Bottom, LineWidth, ObjectColor, actualScale, FillColor, RotateAngle, AspectRation, KeepAspectRation, Stretch, LayerDepth, Width, Height, IsVisible);
        }
    }
}
