namespace DrawToolsLib
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a spezialized PropertiesGraphicsBase object for freeform drawings.
    /// </summary>
    public class PropertiesGraphicsFreeForm : PropertiesGraphicsBase
    {
        /// <summary>
        /// Points to save.
        /// </summary>
        private List<Point> points;

        /// <summary>
        /// Left value to save.
        /// </summary>
        private double left;

        /// <summary>
        /// Top value to save.
        /// </summary>
        private double top;

        /// <summary>
        /// Right value to save.
        /// </summary>
        private double right;

        /// <summary>
        /// Bottom value to save.
        /// </summary>
        private double bottom;

        /// <summary>
        /// LineWidth value to save.
        /// </summary>
        private uint lineWidth;

        /// <summary>
        /// ObjectColor to save.
        /// </summary>
        private Color objectColor;

        ///<summary>
        /// FillColor to save.
        /// </summary>
        private Color fillColor;

        /// <summary>
        /// Angle for rotation.
        /// </summary>
        private double rotateAngle;

        /// <summary>
        /// Width to save.
        /// </summary>
        protected uint width;

        /// <summary>
        /// Height to save.
        /// </summary>
        protected uint height;

        /// <summary>
        /// Aspect ration to save.
        /// </summary>
        protected double aspectRation;

        /// <summary>
        /// KeepAspectRation to save.
        /// </summary>
        protected bool keepAspectRation;

        /// <summary>
        /// stretch to save.
        /// </summary>
        protected bool stretch;

        /// <summary>
        ///  offset x value of the translate transform
        /// </summary>
        [XmlAttribute]
        public double OffsetX;

        /// <summary>
        /// offset y value of the translate transform
        /// </summary>
        [XmlAttribute]
        public double OffsetY;

        /// <summary>
        /// angle value of the rotate transform
        /// </summary>
        [XmlAttribute]
        public double Angle;

        /// <summary>
        /// center x value of the rotate transform
        /// </summary>
        [XmlAttribute]
        public double CenterX;

        /// <summary>
        /// center y value of the rotate transform
        /// </summary>
        [XmlAttribute]
        public double CenterY;

        /// <summary>
        /// Initializes a new instance of the PropertiesGraphicsFreeForm class.
        /// </summary>
        public PropertiesGraphicsFreeForm()
        {
        }
        /// <summary>
        /// Initializes a new instance of the PropertiesGraphicsFreeForm class with parameter.
        /// </summary>
        /// <param name="freeForm">freeform object</param>
        /// <param name="IsCopy">is flag for copy process</param>
        public PropertiesGraphicsFreeForm(GraphicsFreeForm freeForm,bool IsCopy = false)
        {
            if (freeForm == null)
            {
                throw new System.ArgumentNullException("free form");
            }

            // The saved properties keep their own point list, so later edits to the shape's points
            // (dragging or adding a vertex) leave the saved state, and so undo, unchanged.
            this.points = CreateCopyOfPoints(freeForm.Points);
            this.left = freeForm.Left;
            this.top = freeForm.Top;
            this.right= freeForm.Right;
            this.bottom= freeForm.Bottom;
            this.lineWidth = freeForm.LineWidth;
            this.objectColor = freeForm.ObjectColor;
            this.actualScale = freeForm.ActualScale;
            this.ID = freeForm.Id;
            this.selected= freeForm.IsSelected;
            this.fillColor = freeForm.FillColor;
            this.rotateAngle = freeForm.RotateAngle;
            this.width = freeForm.Width;
            this.height = freeForm.Height;
            this.aspectRation = freeForm.AspectRation;
            this.keepAspectRation = freeForm.KeepAspectRation;
            this.stretch = freeForm.Stretch;
            this.layerDepth=freeForm.LayerDepth;
            this.name=freeForm.Name;
            this.IsVisible = freeForm.IsVisible;
            // The transform values are stored as fields with [XmlAttribute] next to the private
            // fields, so they are written to XML directly.
            this.OffsetX=freeForm.TranslateTransform.X;
            this.OffsetY = freeForm.TranslateTransform.Y;
            this.Angle=freeForm.RotateTransform.Angle;
            this.CenterX = freeForm.RotateTransform.CenterX;
            this.CenterY = freeForm.RotateTransform.CenterY;
        }

        /// <summary>
        /// Gets or sets points to save.
        /// </summary>
        public List<Point> Points
        {
            get
            {
                return this.points;
            }

            set
            {
                this.points = value;
            }
        }

        /// <summary>
        /// Gets or sets left to save.
        /// </summary>
        public double Left
        {
            get
            {
                return this.left;
            }

            set
            {
                this.left = value;
            }
        }

        /// <summary>
        /// Gets or sets top to save.
        /// </summary>
        public double Top
        {
            get
            {
                return this.top;
            }

            set
            {
                this.top = value;
            }
        }

        /// <summary>
        /// Gets or sets right to save.
        /// </summary>
        public double Right
        {
            get
            {
                return this.right;
            }

            set
            {
                this.right = value;
            }
        }

        /// <summary>
        /// Gets or sets bottom to save.
        /// </summary>
        public double Bottom
        {
            get
            {
                return this.bottom;
            }

            set
            {
                this.bottom = value;
            }
        }

        /// <summary>
        /// Gets or sets lineWidth to save.
        /// </summary>
        public uint LineWidth
        {
            get
            {
                return this.lineWidth;
            }

            set
            {
                this.lineWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets objectColor to save.
        /// </summary>
        public Color ObjectColor
        {
            get
            {
                return this.objectColor;
            }

            set
            {
                this.objectColor = value;
            }
        }

        /// <summary>
        /// Gets or sets fillColor to save.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return this.fillColor;
            }

            set
            {
                this.fillColor = value;
            }
        }

        /// <summary>
        /// Gets or sets rotateAngle to save.
        /// </summary>
        public double RotateAngle
        {
            get
            {
                return this.rotateAngle;
            }

            set
            {
                this.rotateAngle = value;
            }
        }

        /// <summary>
        /// Gets or sets width to save.
        /// </summary>
        public uint Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        /// <summary>
        /// Gets or sets height to save.
        /// </summary>
        public uint Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }

        /// <summary>
        /// Gets or sets aspect ration to save.
        /// </summary>
        public double AspectRation
        {
            get
            {
                return this.aspectRation;
            }

            set
            {
                this.aspectRation = value;
            }
        }

        /// <summary>
        /// Gets or sets keepAspectRation to save.
        /// </summary>
        public bool KeepAspectRation
        {
            get
            {
                return this.keepAspectRation;
            }

            set
            {
                this.keepAspectRation = value;
            }
        }

        /// <summary>
        /// Gets or sets stretch to save.
        /// </summary>
        public bool Stretch
        {
            get
            {
                return this.stretch;
            }

            set
            {
                this.stretch = value;
            }
        }

        #region Methods


        /// <summary>
        /// Creates the graphics object for the properties of the core in the context of the specified drawing canvas.
        /// </summary>
        /// <param name="drawingCanvas">the visible panel for drawing for the resulting drawing element</param>
        /// <param name="isCopy">is flag for copy process</param>
        /// <returns>A created drawing element GraphicsObject object.</returns>
        public override GraphicsBase CreateGraphics(DrawingCanvas drawingCanvas, bool isCopy = false)
        {
            // A new list, so neither a copy nor a restored shape shares points with these
            // properties.
            List<Point> pointsCopy = CreateCopyOfPoints(this.points);
            GraphicsShape freeForm = new GraphicsFreeForm(pointsCopy, this.left, this.top,
                this.right, this.bottom, this.lineWidth, this.objectColor, this.actualScale, this.fillColor,
                this.rotateAngle, this.aspectRation, this.keepAspectRation, this.stretch,this.layerDepth,this.width,this.height, this.IsVisible, true);

            //is needed for serialize
            freeForm.RotateTransform.Angle = this.Angle;
            freeForm.RotateTransform.CenterX = this.CenterX;
            freeForm.RotateTransform.CenterY = this.CenterY;
            freeForm.TranslateTransform.X= this.OffsetX;
            freeForm.TranslateTransform.Y = this.OffsetY;

            freeForm.CanvasChangenHandlerDelegate = new DrawingCanvas.CanvasChangenHandler(drawingCanvas.CanvasChanged);
            freeForm.AddToHistoryDelegate=drawingCanvas.AddToHistoryDelegate;
            freeForm.Name = this.name;
            // ID 0 marks a properties object with no saved id; then neither the id nor the
            // selection is restored.
            if (ID != 0)
            {
                if (!isCopy)
                {
                    freeForm.Id = ID;
                }
                else
                {
                    // A copy keeps a new id and instead gets a new name from the type and the
                    // canvas shape count, so it does not clash with the original.
                    freeForm.Name = freeForm.GetGraphicType()+"_"+ drawingCanvas.ShapeCounter.GetShapeCount(freeForm.GetType().Name);
                }
                freeForm.IsSelected = this.selected;
            }
            freeForm.RefreshDrawing();
            return freeForm;
        }

        /// <summary>
        /// Creates the graphics object for the properties of the core.
        /// </summary>
        /// <returns>A created drawing element GraphicsObject object.</returns>
        public override GraphicsBase CreateGraphics()
        {
            // No canvas is given, so the change and history delegates stay unset. The point list
            // is copied, so edits to the new shape leave these properties unchanged.
            List<Point> pointsCopy= CreateCopyOfPoints(this.points);

            GraphicsShape freeForm = new GraphicsFreeForm(pointsCopy, this.left, this.top,
                this.right, this.bottom, this.lineWidth, this.objectColor, this.actualScale, this.fillColor,
                this.rotateAngle, this.aspectRation, this.keepAspectRation, this.stretch, this.layerDepth, this.width, this.height, this.IsVisible, true);
            //is needed for serialize
            freeForm.RotateTransform.Angle = this.Angle;
            freeForm.RotateTransform.CenterX = this.CenterX;
            freeForm.RotateTransform.CenterY = this.CenterY;
            freeForm.TranslateTransform.X = this.OffsetX;
            freeForm.TranslateTransform.Y = this.OffsetY;
            freeForm.Name = this.name;
            if (ID != 0)
            {
                freeForm.Id = ID;
                freeForm.IsSelected = this.selected;
            }
            freeForm.RefreshDrawing();
            return freeForm;
        }

        #endregion
    }
}
