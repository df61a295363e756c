using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using TELREVIO.Core;
namespace DrawToolsLib
{
    /// <summary>
    /// Base for every shape. Each shape is its own DrawingVisual, the property grid sees only the
    /// "Others" category through ICustomTypeDescriptor, and sorting orders shapes by LayerDepth.
    /// </summary>
    public abstract class GraphicsBase : DrawingVisual, ICustomTypeDescriptor,IComparable<GraphicsBase>
    {
        #region Constants

        // default line width
        private const uint DEFAULT_LINE_WIDTH = 1;

        // hit-testing constants
        protected const double HitTestWidth = 8.0;
        /// <summary>
        /// Handle size on screen; GetHandleRectangle divides it by the scale, so handles stay the
        /// same size when zoomed.
        /// </summary>
        protected const double HandleSize = 12;

        #endregion

        #region Variables

        protected static SolidColorBrush
        handleBrush1 = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)),
        handleBrush2 = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
        handleBrush3 = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));

        protected static int offset = 1;
        /// <summary>
        /// Half of HandleSize: the radius of a handle at scale 1.
        /// </summary>
        protected static double renderRadius = 6.0;
        protected static LinearGradientBrush handleBrush = new LinearGradientBrush(Color.FromArgb(230, 245, 113, 113), Color.FromArgb(230, 245, 233, 233), new Point(0.5, 0), new Point(0.5, 1));
        protected static Pen handlePen = new Pen(new SolidColorBrush(Color.FromArgb(255, 232, 0, 0)), 1);

        // graphics attributes
        protected uint graphicsLineWidth;
        protected uint layerDepth;
        protected string name;
        protected Color graphicsObjectColor;
        protected double graphicsActualScale;
        protected bool selected;
        protected bool isVisible;

        private int objectId;
        protected static LinearGradientBrush rotationBrush = new LinearGradientBrush(Color.FromArgb(230, 233, 245, 233), Color.FromArgb(230, 113, 245, 113), new Point(0.5, 0), new Point(0.5, 1));
        protected static Pen rotationPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 232, 0)), 1);

        #endregion

        #region Constructors

        /// <summary>
        /// The Id starts as the hash code and can be replaced through the Id setter when a shape is
        /// restored.
        /// </summary>
        protected GraphicsBase()
        {
            // create a unique Id
            objectId = this.GetHashCode();
            isVisible = true;
        } /* GraphicsBase() */

        #endregion

        #region Properties

        /// <summary>
        /// Delegate to triger the event that notifies that the canvas changed
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public DrawingCanvas.CanvasChangenHandler CanvasChangenHandlerDelegate { get; set; }

        /// <summary>
        /// Delegate to add a command to the object
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DrawingCanvas.AddToHistory AddToHistoryDelegate { get; set; }

        public bool IsSelected
        {
            get { return this.selected; }
            // Selection only redraws and does not raise a canvas change, so selecting does not
            // count as a modification.
            set { selected = value; RefreshDrawing(); }
        }

        [LocalizedDisplayNameAttribute("propertyIsVisible")]
        [Browsable(true), Category("Others")]
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; RefreshDrawing(); CanvasChange(); }
        }
        
        [Browsable(true), Category("Others")]
        [LocalizedDisplayNameAttribute("propertyLineWidth")]
        public virtual uint LineWidth
        {
            get { return graphicsLineWidth; }
            set
            {
                // Widths over 500 fall back to 1, e.g. 600 becomes 1.
                if (value < 0 || value > 500)
                {
                    value = 1;
                }
                graphicsLineWidth = value;
                RefreshDrawing();
                CanvasChange();
            }
        }

        [Browsable(true), Category("Others")]
        [LocalizedDisplayNameAttribute("propertyLayerDepth")]
        public virtual uint LayerDepth
        {
            get { return layerDepth; }
            set { this.layerDepth = value; RefreshDrawing(); CanvasChange(); }
        }

        [Category("Others")]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("propertyName")]
        public virtual string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        [Browsable(true)]
        [Editor(typeof(DrawToolsLib.ColorManager.CustomColorPickerTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Others")]
        [LocalizedDisplayNameAttribute("propertyObjectColor")]
        public virtual Color ObjectColor
        {
            get { return graphicsObjectColor; }
            set { graphicsObjectColor = value; RefreshDrawing(); CanvasChange(); }
        }

        /// <summary>
        /// A scale change redraws without notifying the canvas.
        /// </summary>
        [Browsable(false)]
        public double ActualScale
        {
            get { return graphicsActualScale; }
            set { graphicsActualScale = value; RefreshDrawing(); }
        }

        [Category("Others")]
        [Browsable(true)]
        [LocalizedDisplayNameAttribute("propertyActualLineWidth")]
        protected double ActualLineWidth
        {
            get
            {
                // A scale of zero or less uses the raw width and so avoids a divide by zero.
                // Example: width 4 at scale 2 gives 2.
                if (graphicsActualScale > 0)
                {
                    return graphicsLineWidth / graphicsActualScale;
                }
                else
                {
                    return graphicsLineWidth;
                }
            }
        }

        [Browsable(false)]
        protected double LineHitTestWidth
        {
            get
            {
                // Thin lines still get at least 8 units of clickable width.
                return Math.Max(HitTestWidth, ActualLineWidth);
            }
        }

        [ReadOnly(true)]
        [Browsable(false)]
        public int Id
        {
            get { return objectId; }
            set { objectId = value; }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating the number
        /// of handles used to edit the object.
        /// </summary>
        /// <value></value>
        /// The number of handles.
        public abstract int HandleCount
        {
            get;
        }

        /// <summary>
        /// Hit Test.
        /// </summary>
        /// <param name="rectangle">Area that counts as a hit while the object is selected.</param>
        /// <param name="point">Point to perform hit test against.</param>
        /// <returns>
        /// Returns 999999999 if the object is selected and the point is inside
        /// the rectangle, 0 if object body is hit, -1 if no hit.
        /// </returns>
        public int MakeHitTest(Rect rectangle,Point point)
        {
            // consider the inverse transform
            point = this.Transform.Inverse.Transform(point);

            // The point is already in the shape's local coordinates, so the rectangle and the body
            // are tested untransformed. A selected shape's handle area wins with 999999999.
            if (IsSelected && rectangle.Contains(point))
                return GraphicsShape.ROTATION;
            if (Contains(point))
                return 0;

            return -1;
        }//End MakeHitTest

        #endregion

        #region Methods
        public abstract bool Contains(Point point);
        public abstract PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false);
        public abstract Point GetHandle(int handleNumber);
        public abstract int MakeHitTest(Point point);
        public abstract bool IntersectsWith(Rect rectangle);
        public virtual void Normalize() { }
        public abstract void Move(double deltaX, double deltaY);
        public abstract void MoveHandleTo(Point point, int handleNumber);

        public virtual void Draw(DrawingContext drawingContext)
        {
            // An invisible shape draws no tracker even when selected.
            if (this.IsSelected && IsVisible)
            {
                DrawTracker(drawingContext);
            }
        }

        public virtual void DrawTracker(DrawingContext drawingContext)
        {
            // Handles are numbered from 1 to HandleCount; with a count of 0 nothing is drawn.
            for (int i = 1; i <= HandleCount; i++)
                DrawTrackerEllipse(drawingContext, GetHandleRectangle(i));
        } /* DrawTracker() */

        /// <summary>
        /// Calls to this method are removed from builds without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public virtual void Dump()
        {
            Trace.WriteLine(this.GetType().Name);
            Trace.WriteLine("ID = " + objectId.ToString(CultureInfo.InvariantCulture) + "   Selected = " + selected.ToString(CultureInfo.InvariantCulture));
            Trace.WriteLine("objectColor = " + GraphicsBase.ColorToDisplay(this.graphicsObjectColor) + "  lineWidth = " + DoubleForDisplay(this.graphicsLineWidth));
        }

        /// <summary>
        /// Unlike the LayerDepth setter, this neither redraws nor notifies the canvas.
        /// </summary>
        public void SetLayerDepth(uint zIndex)
        {
            this.layerDepth = zIndex;
        }

        /// <summary>
        /// Draws the ellipse that fills the handle rectangle, centred in it, so it matches the
        /// hit area at any scale.
        /// </summary>
        private static void DrawTrackerEllipse(DrawingContext drawingContext, Rect rect)
        {
            Point center = new Point(rect.X, rect.Y);
            center.X += rect.Width / 2;
            center.Y += rect.Height / 2;
            drawingContext.DrawEllipse(handleBrush, handlePen, center, rect.Width / 2, rect.Height / 2);
        }

        /// <summary>
        /// Recreate the drawingContext and draw the tracker again
        /// </summary>
        public void RefreshDrawing()
        {
            // RenderOpen replaces all earlier content and Close commits it, so a hidden shape ends
            // up with an empty visual.
            DrawingContext dc  = this.RenderOpen();
            if (dc.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                dc.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate() { }));
            }
            
            if (IsVisible)
                Draw(dc);

            dc.Close();
        }

        /// <summary>
        /// Use to call the delegate that notifies that the canvas changed
        /// </summary>
        protected void CanvasChange()
        {
            // With no canvas attached, as for undo/redo copies, the notification is skipped.
            if (this.CanvasChangenHandlerDelegate != null)
                this.CanvasChangenHandlerDelegate();
        }

        /// <summary>
        /// Use to call the delegate to create a command for the graphics object
        /// </summary>
        protected void AddCommandToHistory(CommandBase command)
        {
            // Like CanvasChange, nothing is recorded when no history delegate is set.
            if (this.AddToHistoryDelegate != null)
                this.AddToHistoryDelegate(command);
        }

        /// <summary>
        /// Gives the name of the actual object type without the Graphics at the begining
        /// </summary>
        /// <returns></returns>
        internal string GetGraphicType()
        {
            // "GraphicsEllipse" gives "Ellipse"; every occurrence of "Graphics" is removed.
            return this.GetType().Name.Replace("Graphics","");
        }
        #region Handles

        /// <summary>
        /// Return the rectangle of the specified handle.
        /// </summary>
        /// <param name="handleNumber">Number of the handle.</param>
        /// <returns>A rectangle around the handle.</returns>
        public Rect GetHandleRectangle(int handleNumber)
        {
            // The handle grows with thick lines. Example: scale 1 and width 20 give max(12, 22) =
            // 22.
            Point point = GetHandle(handleNumber);

            // Handle radius 
            double radius = Math.Max(HandleSize / this.graphicsActualScale, ActualLineWidth * 1.1);

            // Hit testing area.
            return new Rect(point.X - radius / 2, point.Y - radius / 2, radius, radius);
        }

        /// <summary>
        /// Return the correct mouse cursor to use to resize an object by the given handle.
        /// </summary>
        /// <param name="handleNumber">Number of the adorner handle.</param>
        /// <returns>A Cursor object of the one to use.</returns>
        public abstract Cursor GetHandleCursor(int handleNumber);

        #endregion

        private string[] CategoriesToShow = new string[] { "Others" };
        /// <summary>
        /// Only properties in the "Others" category reach the grid; properties with no Category
        /// attribute fall in the default category and are hidden.
        /// </summary>
        private PropertyDescriptorCollection FilterProperties(PropertyDescriptorCollection pdc)
        {
            // Create array list of wanted categories
            ArrayList showThese = new ArrayList();
            foreach (string s in CategoriesToShow)
            {
                showThese.Add(s);
            }

            // copy all property descriptors, whose category is wanted
            PropertyDescriptorCollection pdcOut = new PropertyDescriptorCollection(new PropertyDescriptor[] { });
            foreach (PropertyDescriptor p in pdc)
            {
                if (showThese.Contains(p.Category))
                {
                    pdcOut.Add(p);
                }
            }
            return pdcOut;
        }

        #region custom type descriptor
        public TypeConverter GetConverter()
        {
          return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
          return TypeDescriptor.GetEvents(this, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
          return TypeDescriptor.GetEvents(this, true);
        }

        public string GetComponentName()
        {
          return TypeDescriptor.GetComponentName(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
          // The properties of a shape are always edited on the shape itself.
          return this;
        }

        public AttributeCollection GetAttributes()
        {
          return TypeDescriptor.GetAttributes(this, true);
        }


        /// <summary>
        /// Both GetProperties overloads go through the same filter, so the grid shows the same set
        /// whichever one it calls.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
          PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this, attributes, true);
          
          return this.FilterProperties(props);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
          PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this, true);
          return this.FilterProperties(props);
        }

        public object GetEditor(Type editorBaseType)
        {
          return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
          return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
          return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public string GetClassName()
        {
          return TypeDescriptor.GetClassName(this, true);
        }
        #endregion
        

        private static string DoubleForDisplay(double value)
        {
            return ((float)value).ToString("f2", CultureInfo.InvariantCulture);
        }

        private static string ColorToDisplay(Color value)
        {
            return "R:" + value.R.ToString(CultureInfo.InvariantCulture) + " G:" + value.G.ToString(CultureInfo.InvariantCulture) + " B:" + value.B.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        public int CompareTo(GraphicsBase other)
        {
            // Sorting puts lower LayerDepth first.
            return (int)(this.LayerDepth - other.LayerDepth);
        }
    }
}
