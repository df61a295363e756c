// Stand-in for the Extended WPF Toolkit's ColorItem (Xceed.Wpf.Toolkit; outside code that no
// package registry here serves), written from the program's callers: one entry of a ColorPicker's
// palette.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color? Color { get; private set; }

        /// <summary>
        /// Shown as the entry's tool tip.
        /// </summary>
        public string Name { get; private set; }
    }
}
