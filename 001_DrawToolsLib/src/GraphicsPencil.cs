/*
 * A drawing object that has no handles and is never hit by a point or a rectangle. Moving and
 * handle moves do nothing. It saves as an empty PropertiesGraphicsPencil that holds none of its
 * state.
 */
using System.Windows;
using System.Windows.Input;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// Implements a Pencil drawing class.
    /// </summary>
    [LocalizedDisplayName("nameGraphicsPencil")]
    public class GraphicsPencil : GraphicsBase
    {
        #region [Constructors]

        /// <summary>
        /// Constructor. Creates an instance of the <see cref="GraphicsPencil"/>
        /// class.
        /// </summary>
        public GraphicsPencil() { }
        #endregion

        #region [Properties]

        /// <summary>
        /// Gets the number of handles.
        /// </summary>
        /// <value>A value indicating the number of handles</value>
        public override int HandleCount
        {
            get
            {
                // With zero handles there is never a handle to draw, hit or drag, so GetHandle and
                // MoveHandleTo are never asked for a real one.
                return 0;
            }
        }

        /// <summary>
        /// LayerDepth, IsVisible and Name keep their values but are marked non-browsable, so a
        /// property grid hides them for this object.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override uint LayerDepth { get => layerDepth; set => layerDepth = value; }

        [System.ComponentModel.Browsable(false)]
        public virtual bool IsVisible { get => isVisible; set => isVisible = value; }

        [System.ComponentModel.Browsable(false)]
        public virtual string Name { get => name; set => name = value; }

        #endregion
        #region [Methods]

        /// <summary>
        /// Returns false for every point, and IntersectsWith returns false for every rectangle, so
        /// this object never reports a hit.
        /// </summary>
        public override bool Contains(Point point)
        {
            return false;
        }

        /// <summary>
        /// Takes nothing from this instance, so line, colour, layer, visibility and name are not
        /// saved with it.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return new PropertiesGraphicsPencil();
        }

        public override Point GetHandle(int handleNumber)
        {
            return new Point();
        }

        public override int MakeHitTest(Point point)
        {
            return 0;
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            return false;
        }

        public override void Move(double deltaX, double deltaY) { }

        public override void MoveHandleTo(Point point, int handleNumber) { }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return Cursors.Arrow;
        }

        #endregion
    }
}
