/*
 * Defines a canvas object with no handles, no movement and no hit area. Containment and
 * intersection always answer false, moves and handle drags are ignored, and the cursor is always
 * the arrow. Serializing it yields a new PropertiesGraphicsCenterCircle that receives none of this
 * object's values. Its layer depth, visibility and name are hidden from the property grid.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using TELREVIO.Core;
namespace DrawToolsLib
{
    [LocalizedDisplayNameAttribute("nameGraphicsCenterCircle")]
    public class GraphicsCenterCircle : GraphicsBase 
    {
        public override int HandleCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Unlike the base setter, this one stores the depth without redrawing and without raising
        /// the canvas-changed notification.
        /// </summary>
        [Browsable(false)]
        public override uint LayerDepth
        {
            get { return layerDepth; }
            set { this.layerDepth = value; }
        }
        [Browsable(false)]
        public virtual bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
        [Browsable(false)]
        public virtual string Name
        {
            get { return name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Returns the origin for any number. With HandleCount at 0, DrawTracker's loop from 1 to 0
        /// never asks for a handle.
        /// </summary>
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

        public override void Move(double deltaX, double deltaY)
        {
            return;
        }

        public override void MoveHandleTo(Point point, int handleNumber)
        {
            return;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return Cursors.Arrow;
        }

        public override bool Contains(Point point)
        {
            return false;
        }

        /// <summary>
        /// No position, color, name or Id of this object is passed on, so nothing but the type is
        /// carried into the properties object.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy =false)
        {
            return new PropertiesGraphicsCenterCircle();
        }
    }
}
