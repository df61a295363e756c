/*
 * Rubber-band rectangle for a selection drag. It reuses the edge fields and Rectangle ordering of
 * GraphicsRectangleBase, draws a dashed black outline over a solid white one, and hit-tests only
 * against its own bounds.
 */
using System;
using System.Windows.Media;
using System.Windows;
using TELREVIO.Core;

namespace DrawToolsLib
{
    class GraphicsSelectionRectangle : GraphicsRectangleBase
    {
        /// <summary>
        /// The edges are taken as given and may be reversed; Rectangle orders them when drawing.
        /// </summary>
        public GraphicsSelectionRectangle( double left, double top, double right, double bottom, double actualScale )
        {
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = 1;
            graphicsActualScale = actualScale;
            layerDepth = uint.MaxValue;
        }

        public GraphicsSelectionRectangle( )
            : this( 0, 0, 100, 100, 1 )
        {
        }

        public override void Draw( DrawingContext drawingContext )
        {
            // Draw a white rectangle
            drawingContext.DrawRectangle( null, new Pen( Brushes.White, ActualLineWidth ), Rectangle);

            // Draw a dotted black rectangle
            DashStyle dashStyle = new DashStyle();
            // A single dash entry repeats as a dash and a gap of equal length, 4 times the pen
            // thickness, so the white outline shows through the gaps.
            dashStyle.Dashes.Add( 4 );
            Pen tmpPen = new Pen( Brushes.Black, ActualLineWidth );
            tmpPen.DashStyle = dashStyle;
            drawingContext.DrawRectangle( null, tmpPen , Rectangle);
        }

        public override bool Contains( Point point )
        {
            return Rectangle.Contains( point );
        }

        /// <summary>
        /// Returns null, so this shape yields no properties snapshot.
        /// </summary>
        public override PropertiesGraphicsBase CreateSerializedObject(bool IsCopy = false)
        {
            return null;
        }
    }
}
