using System.ComponentModel;
using System.Windows.Media;
using TELREVIO.Core;

namespace DrawToolsLib
{
    /// <summary>
    /// Holds the width of the eraser for the property grid. It is the pencil holder without a
    /// colour, since erasing paints none.
    /// </summary>
    [LocalizedDisplayName("nameGraphicsErase")]
    public class GraphicsErase : GraphicsPencil
    {
        [Browsable(false)]
        public override Color ObjectColor
        {
            get { return graphicsObjectColor; }
            set { graphicsObjectColor = value; }
        }
    }
}
