namespace DrawToolsLib
{
	/// <summary>
	/// Object used to serialize a GraphicsText object for XML. A text is stored as an ellipse is,
	/// with its text and font size; it restores a text.
	/// </summary>
    public class PropertiesGraphicsText : PropertiesGraphicsEllipse
    {
        string text;
        double fontSize;

        public PropertiesGraphicsText()
        {
        }

        public PropertiesGraphicsText(GraphicsText textShape)
            : base(textShape)
        {
            this.text = textShape.Text;
            this.fontSize = textShape.FontSize;
        }

        protected override GraphicsShape NewShape()
        {
            // The argument order must match the GraphicsText constructor.
            return new GraphicsText(Left, Top, Right, Bottom, ObjectColor, actualScale, RotateAngle, AspectRation, KeepAspectRation, Stretch, LayerDepth, Width, Height, IsVisible, text, fontSize);
        }

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        public double FontSize
        {
            get { return this.fontSize; }
            set { this.fontSize = value; }
        }
    }
}
