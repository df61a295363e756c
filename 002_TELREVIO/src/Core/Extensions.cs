using System;
using System.Collections.Generic;
using System.Drawing;

namespace TELREVIO.Core
{
    public static class Extensions
    {
        private static readonly Dictionary<int, SolidBrush> brushes = new Dictionary<int, SolidBrush>();

        public static Rectangle Round(this RectangleF r)
        {
            return Rectangle.Round(r);
        }

        /// <summary>
        /// One shared brush per colour; the brushes are kept for the life of the program.
        /// </summary>
        public static Brush GetSolidBrush(this Color c)
        {
            lock (brushes)
            {
                SolidBrush brush;
                if (!brushes.TryGetValue(c.ToArgb(), out brush))
                {
                    brush = new SolidBrush(c);
                    brushes.Add(c.ToArgb(), brush);
                }
                return brush;
            }
        }
    }
}
