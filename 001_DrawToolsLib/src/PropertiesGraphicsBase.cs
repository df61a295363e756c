using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;

namespace DrawToolsLib
{
	/// <summary>
	/// Base class for the objects used to serialize the graphics objects for XML.
	/// </summary>
    [XmlInclude(typeof(PropertiesGraphicsText))]
    [XmlInclude(typeof(PropertiesGraphicsRectangle))]
    [XmlInclude(typeof(PropertiesGraphicsEllipse))]
    [XmlInclude(typeof(PropertiesGraphicsFreeForm))]
    [XmlInclude(typeof(PropertiesGraphicsPicture))]
    [XmlInclude(typeof(PropertiesGraphicsLine))]
    [XmlInclude(typeof(PropertiesGraphicsStar))]
    [XmlInclude(typeof(PropertiesGraphicsPolyLine))]
    public abstract class PropertiesGraphicsBase
    {
		/// <summary>
		/// XmlSerializer writes only public members, so these internal and protected fields reach
		/// the XML only through the public properties below; ID and selected are never written.
		/// </summary>
		[XmlIgnore]
		internal double actualScale;
		internal int ID;
		[XmlIgnore]
		internal bool selected;
        protected uint layerDepth;
        internal string name;
        private bool isVisible;

		#region General methods

        /// <summary>
        /// Rebuilds a live shape attached to drawingCanvas; with isCopy the shape is treated as a
        /// duplicate rather than a restore.
        /// </summary>
        public abstract GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false);
        /// <summary>
        /// This method is like CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false) without the drawingCanvas,
        /// this was made to support Undo/Redo system from the derived class of GraphicsBase.
        /// This includes:
        ///     GraphicsEllipse
        ///     GraphicsFreeForm
        ///     GraphicsLine
        ///     GraphicsPicture
        ///     GraphicsPolyLine
        ///     GraphicsRectangle
        ///     GraphicsStar
        ///     GraphicsText
        /// </summary>
        /// <returns></returns>
        public abstract GraphicsBase CreateGraphics();

        #endregion
        #region Properties

        public uint LayerDepth
        {
            get { return this.layerDepth; }
            set { this.layerDepth = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        #endregion
        #region Protected Helper

        /// <summary>
        /// Never returns null: a null list gives an empty list, and the result is always a new list
        /// separate from the input.
        /// </summary>
        protected List<Point> CreateCopyOfPoints(List<Point> points)
        {
            List<Point> pointsNew = new List<Point>();
            if (points != null)
            {
                foreach (Point point in points)
                    pointsNew.Add(this.CreateCopyPoint(point));
            }
            return pointsNew;
        }

        protected Point CreateCopyPoint(Point point)
        {
            return new Point(point.X, point.Y);
        }
        #endregion

    }//End Class

}//End Namespace
