// Stand-in for the WriteableBitmapEx library (outside code that no package registry here serves).
// Only the four WriteableBitmap extension methods DrawToolsLib calls, written from those callers:
// they draw shapes in one colour straight into the back buffer of a Pbgra32 bitmap (the format every
// caller's bitmap has), overwriting the pixels (no blending), clipped to the bitmap.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Fills the rectangle from (x1, y1) up to, but not including, (x2, y2).
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            using (Surface s = new Surface(bmp, color))
            {
                for (int y = y1; y < y2; y++)
                {
                    s.Span(y, x1, x2 - 1);
                }
            }
        }

        /// <summary>
        /// Fills the ellipse centred on (xc, yc) with radii xr and yr: every pixel whose offset from
        /// the centre satisfies (dx/xr)^2 + (dy/yr)^2 &lt;= 1.
        /// </summary>
        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color)
        {
            using (Surface s = new Surface(bmp, color))
            {
                for (int dy = -yr; dy <= yr; dy++)
                {
                    int w = HalfChord(xr, yr, dy);
                    s.Span(yc + dy, xc - w, xc + w);
                }
            }
        }

        /// <summary>
        /// Draws the one pixel wide outline of the ellipse centred on (xc, yc) with radii xr and yr.
        /// The outline is traced row by row and column by column, so it has no gaps where it runs
        /// flat or steep.
        /// </summary>
        public static void DrawEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color)
        {
            using (Surface s = new Surface(bmp, color))
            {
                for (int dy = -yr; dy <= yr; dy++)
                {
                    int w = HalfChord(xr, yr, dy);
                    s.Span(yc + dy, xc - w, xc - w);
                    s.Span(yc + dy, xc + w, xc + w);
                }
                for (int dx = -xr; dx <= xr; dx++)
                {
                    int h = HalfChord(yr, xr, dx);
                    s.Span(yc - h, xc + dx, xc + dx);
                    s.Span(yc + h, xc + dx, xc + dx);
                }
            }
        }

        /// <summary>
        /// Fills the polygon given as x,y pairs (the last point repeats the first to close it).
        /// A pixel is filled when its centre lies inside (even-odd rule), so polygons that share an
        /// edge tile without gaps or double pixels.
        /// </summary>
        public static void FillPolygon(this WriteableBitmap bmp, int[] points, Color color)
        {
            int n = points.Length / 2;
            int minY = int.MaxValue, maxY = int.MinValue;
            for (int i = 0; i < n; i++)
            {
                minY = Math.Min(minY, points[2 * i + 1]);
                maxY = Math.Max(maxY, points[2 * i + 1]);
            }

            using (Surface s = new Surface(bmp, color))
            {
                List<double> xs = new List<double>();
                for (int y = Math.Max(minY, 0); y < Math.Min(maxY, s.Height); y++)
                {
                    double cy = y + 0.5;
                    xs.Clear();
                    for (int i = 0; i < n - 1; i++)
                    {
                        double ax = points[2 * i], ay = points[2 * i + 1];
                        double bx = points[2 * i + 2], by = points[2 * i + 3];
                        if ((ay <= cy && cy < by) || (by <= cy && cy < ay))
                        {
                            xs.Add(ax + (cy - ay) * (bx - ax) / (by - ay));
                        }
                    }
                    xs.Sort();
                    for (int i = 0; i + 1 < xs.Count; i += 2)
                    {
                        // Pixel x is inside when its centre x + 0.5 lies in [xs[i], xs[i + 1]).
                        s.Span(y, (int)Math.Ceiling(xs[i] - 0.5), (int)Math.Ceiling(xs[i + 1] - 0.5) - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Half the width of the ellipse row at offset d from the centre (radius r along the row,
        /// radius rd across the rows).
        /// </summary>
        private static int HalfChord(int r, int rd, int d)
        {
            if (rd == 0)
            {
                return r;
            }
            double t = 1.0 - (double)d * d / ((double)rd * rd);
            return (int)Math.Round(r * Math.Sqrt(Math.Max(t, 0.0)));
        }

        /// <summary>
        /// The locked back buffer with the pixel value to write; disposing marks the touched area
        /// dirty and unlocks the bitmap.
        /// </summary>
        private sealed class Surface : IDisposable
        {
            private readonly WriteableBitmap bmp;
            private readonly IntPtr buffer;
            private readonly int stride;
            private readonly int value;
            private int[] row = new int[0];
            private int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;

            public readonly int Width;
            public readonly int Height;

            public Surface(WriteableBitmap bmp, Color color)
            {
                this.bmp = bmp;
                Width = bmp.PixelWidth;
                Height = bmp.PixelHeight;

                int a = color.A, r = color.R * a / 255, g = color.G * a / 255, b = color.B * a / 255;
                value = (a << 24) | (r << 16) | (g << 8) | b;

                bmp.Lock();
                buffer = bmp.BackBuffer;
                stride = bmp.BackBufferStride;
            }

            /// <summary>
            /// Writes the pixels x1..x2 (both included) of row y, clipped to the bitmap.
            /// </summary>
            public void Span(int y, int x1, int x2)
            {
                if (y < 0 || y >= Height)
                {
                    return;
                }
                x1 = Math.Max(x1, 0);
                x2 = Math.Min(x2, Width - 1);
                if (x1 > x2)
                {
                    return;
                }

                // The pixel run grows to the longest span drawn, not the bitmap's width: most shapes
                // drawn here are a few pixels wide.
                int count = x2 - x1 + 1;
                if (row.Length < count)
                {
                    row = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        row[i] = value;
                    }
                }
                Marshal.Copy(row, 0, buffer + y * stride + x1 * 4, count);
                left = Math.Min(left, x1);
                right = Math.Max(right, x2);
                top = Math.Min(top, y);
                bottom = Math.Max(bottom, y);
            }

            public void Dispose()
            {
                if (right >= 0)
                {
                    bmp.AddDirtyRect(new Int32Rect(left, top, right - left + 1, bottom - top + 1));
                }
                bmp.Unlock();
            }
        }
    }
}
