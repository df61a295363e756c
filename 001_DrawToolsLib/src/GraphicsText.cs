using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// A text written in the object color, wrapped inside its rectangle.
    /// </summary>
    [LocalizedDisplayName("nameGraphicsText")]
    public class GraphicsText : GraphicsRectangleBase
    {
        #region [Variables]

        private string text;
        private double fontSize;

        #endregion

        #region [Constructors]

        /// <summary>
        /// Constructor. The text is written from the top left corner of the rectangle.
        /// </summary>
        public GraphicsText(double left, double top, double right, double bottom, Color objectColor, double actualScale,
                            double rotateAngle, double aspectRation, bool keepAspectRation, bool stretch, uint layerDepth,
                            uint width, uint height, bool isVisible, string text, double fontSize)
        {
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            this.rotateAngle = rotateAngle;
            canRotate = true;
            this.aspectRation = aspectRation;
            this.keepAspectRation = keepAspectRation;
            this.stretch = stretch;
            this.layerDepth = layerDepth;
            this.width = width;
            this.height = height;
            this.isVisible = isVisible;
            this.text = text;
            this.fontSize = fontSize;
        }

        #endregion

        #region [Properties]

        [Browsable(true), Category("Others")]
        [LocalizedDisplayName("propertyText")]
        public string Text
        {
            get { return text; }
            set { text = value; RefreshDrawing(); CanvasChange(); }
        }

        [Browsable(true), Category("Others")]
        [LocalizedDisplayName("propertyTextFontSize")]
        public double FontSize
        {
            get { return fontSize; }
            set { fontSize = value; RefreshDrawing(); CanvasChange(); }
        }

        /// <summary>
        /// A text has no outline.
        /// </summary>
        [Browsable(false)]
        public override uint LineWidth
        {
            get { return graphicsLineWidth; }
            set { graphicsLineWidth = value; }
        }

        /// <summary>
        /// A text has no fill.
        /// </summary>
        [Browsable(false)]
        public override Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        #endregion

        #region [Methods]

        /// <summary>
        /// The text laid out at the font size; with maxWidth and maxHeight above zero it is wrapped
        /// to that width and cut at that height.
        /// </summary>
        private FormattedText GetFormattedText(double maxWidth, double maxHeight)
        {
            FormattedText formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontSize, new SolidColorBrush(ObjectColor), VisualTreeHelper.GetDpi(this).PixelsPerDip);
            if (maxWidth > 0)
                formattedText.MaxTextWidth = maxWidth;
            if (maxHeight > 0)
                formattedText.MaxTextHeight = maxHeight;
            return formattedText;
        }

        /// <summary>
        /// Makes the rectangle as large as the text on one line, e.g. after a click that drew no
        /// rectangle.
        /// </summary>
        public void SizeToText()
        {
            FormattedText formattedText = GetFormattedText(0, 0);
            rectangleRight = rectangleLeft + formattedText.WidthIncludingTrailingWhitespace;
            rectangleBottom = rectangleTop + formattedText.Height;
            RefreshDrawing();
        }

        public override void Draw(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            Rect rect = Rectangle;
            if (fontSize > 0)
            {
                drawingContext.DrawText(GetFormattedText(rect.Width, rect.Height), rect.TopLeft);
            }
            base.Draw(drawingContext);
        }

        public override bool Contains(Point point)
        {
            if (!IsVisible)
                return false;
            return Rectangle.Contains(point);
        }

        /// <summary>
        /// Creates the object which is serialized to save the text.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsText(this);
        }

        #endregion
    }
}
