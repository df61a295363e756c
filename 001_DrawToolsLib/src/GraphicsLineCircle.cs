namespace DrawToolsLib
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using TELREVIO.Core;

    /// <summary>
    /// Represents a GraphicsLineCircle object.
    /// </summary>
    [LocalizedDisplayNameAttribute("nameGraphicsLineCircle")]
    public class GraphicsLineCircle : GraphicsBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GraphicsLineCircle class.
        /// </summary>
        public GraphicsLineCircle()
            : base()
        {
        }

        #endregion
        #region Properties

        /// <summary>
        /// Number of handles for this graphic object.
        /// </summary>
        public override int HandleCount
        {
            get
            {
                // Zero handles, so the handle-based methods below are never given a valid index.
                return 0;
            }
        }


        /// <summary>
        /// Gets or sets value of graphic depth.
        /// </summary>
        [Browsable(false)]
        public override uint LayerDepth
        {
            get { return this.layerDepth; }
            set { this.layerDepth = value; }
        }

        /// <summary>
        /// Gets or sets a bool value indicating whether is visible.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsVisible
        {
            get { return this.isVisible; }
            set { this.isVisible = value; }
        }

        /// <summary>
        /// Gets or sets a name of graphic object.
        /// </summary>
        [Browsable(false)]
        public virtual string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returned the handle with the specified handleNumber.
        /// </summary>
        /// <param name="handleNumber">number of handle.</param>
        /// <returns>a handle for visible rectengle.</returns>
        public override Point GetHandle(int handleNumber)
        {
            return new Point();
        }

        /// <summary>
        /// Makes a hit test for a logic handle.
        /// </summary>
        /// <param name="point">a point for the test.</param>
        /// <returns>the number of the handle when hit.</returns>
        public override int MakeHitTest(Point point)
        {
            // Zero means no handle was hit.
            return 0;
        }

        /// <summary>
        /// Gets a value indicating whether this object bounds intersect with rectangle.
        /// </summary>
        /// <param name="rectangle">A rectangle for verification.</param>
        /// <returns>A value indicating whether object was intersects.</returns>
        public override bool IntersectsWith(Rect rectangle)
        {
            return false;
        }

        /// <summary>
        /// Moves this graphic object.
        /// </summary>
        /// <param name="deltaX">The dp value for x axis moving.</param>
        /// <param name="deltaY">The dp value for y axis moving.</param>
        public override void Move(double deltaX, double deltaY)
        {
        }

        /// <summary>
        /// Move the handle to the point specified.
        /// </summary>
        /// <param name="point">destination of handle</param>
        /// <param name="handleNumber">number of handle.</param>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
        }

        /// <summary>
        /// Returns the cursor for the given handle.
        /// </summary>
        /// <param name="handleNumber">Handlenumber where cursor should taken .</param>
        /// <returns>A cursor for the handle.</returns>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            return Cursors.Arrow;
        }

        /// <summary>
        /// Gets a value indicating whether this handler contains the point specified.
        /// </summary>
        /// <param name="point">A point for containing verification.</param>
        /// <returns>true if contains, otherwise false.</returns>
        public override bool Contains(Point point)
        {
            return false;
        }

        /// <summary>
        /// Create serialize version from this object
        /// </summary>
        /// <param name="IsCopy">is flag for copy process</param>
        /// <returns>Object to serialize</returns>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            // None of this object's state is written, so a reload gives a default
            // GraphicsLineCircle.
            return new PropertiesGraphicsLineCircle();
        }
        #endregion
    }
}
