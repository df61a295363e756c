/*
 * Turns a WPF canvas into a small PNG image and can reshape that image into a disc of concentric
 * rings cut into equal angular segments. Each ring cell gets the most frequent colour sampled
 * under it, reduced to the project's colour format and then packed into per-segment byte arrays,
 * once in forward and once in reverse column order. TransformShape must run the steps in order:
 * stretch the image to 512x512, fill the static colorData grid, draw the rings, which read
 * colorData, then clear it. The image also round-trips to PNG bytes through the ImageSerialized
 * property, which is the only image element written to XML.
 */
namespace DrawToolsLib.ImageManagment
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml;
    using System.Xml.Serialization;
    using TELREVIO.Core;
    using TELREVIO.Manager.Entities;
    using TELREVIO.Manager.Structure;
    using TELREVIO.Entities;
    using Color = System.Windows.Media.Color;
    using PixelFormat = System.Drawing.Imaging.PixelFormat;

    /// <summary>
    /// Holds one image plus the ring-packed bytes derived from it; the sampling grid and the
    /// scratch fill colour are static and so shared by every instance, which means only one
    /// transform can use them at a time.
    /// </summary>
    public class SerializeBitmapImage : BaseObject, IDisposable
    {
        /// <summary>
        /// Sampling grid indexed [x, y] over the 512x512 stretched image; filled by
        /// setColorDataFromBitmap, read by getColorForFill and zeroed by ClearData.
        /// </summary>
        private static MyColor[,] colorData = new MyColor[0x200, 0x200];
        private BitmapImage bitmapImage;
        /// <summary>
        /// Scratch tally of colour to pixel count for the cell currently being sampled; cleared at
        /// the start of every getColorForFill call.
        /// </summary>
        private Dictionary<MyColor, int> colorList = new Dictionary<MyColor, int>();
        private bool disposed;
        private static Color fillColor;
        private byte[] imageSerialized;
        private byte[] rawData;
        private byte[] rawDataReversed;
        private List<KeyValuePair<MyColor, int>> sortedList;
        /// <summary>
        /// Scratch vertex coordinates of the current quadrilateral cell, handed to isInPoly as two
        /// parallel arrays of four.
        /// </summary>
        private double[] vertx = new double[4];
        private double[] verty = new double[4];

        public SerializeBitmapImage()
        {
        }

        /// <summary>
        /// Copies another instance's image by encoding it to PNG and decoding it again through the
        /// ImageSerialized setter, so this instance gets its own BitmapImage. Any failure,
        /// including a null argument, is shown in a message box and the instance keeps the
        /// placeholder image.
        /// </summary>
        public SerializeBitmapImage(SerializeBitmapImage serializeBitmapImage)
        {
            try
            {
                this.ImageSerialized = serializeBitmapImage.Serialize();
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.unknown + "\n------------------------------------------------------------------------\nSerializeBitmapImage:SerializeBitmapImage\n" + exception.Message + "\n------------------------------------------------------------------------\n", Strings.error);
            }
        }

        /// <summary>
        /// Renders the canvas at its current render size and 96 dpi, encodes it as PNG into memory,
        /// and decodes it back at the requested pixel size. The ring transform runs only when
        /// settings are given, preview is true and the width is not the default 40, so default
        /// 40x40 thumbnails are never reshaped.
        /// </summary>
        public void UpdateThumbnail(System.Windows.Controls.Canvas canvas, ProjectSettings settings, int pixelWidth = 40, int pixelHeight = 40, bool preview = true)
        {
            if (canvas == null)
            {
                return;
            }
            Rect bounds = new Rect(canvas.RenderSize);
            // The rectangle starts at the origin, so Right and Bottom equal the canvas's rendered
            // width and height, truncated to whole pixels.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96.0, 96.0, PixelFormats.Default);
            renderBitmap.Render(canvas);
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            BitmapImage thumbnail = new BitmapImage();
            thumbnail.BeginInit();
            thumbnail.StreamSource = new MemoryStream();
            encoder.Save(thumbnail.StreamSource);
            // Decoding at a fixed width and height scales the rendered canvas to that exact size,
            // and OnLoad reads the whole stream during EndInit.
            thumbnail.DecodePixelWidth = pixelWidth;
            thumbnail.DecodePixelHeight = pixelHeight;
            thumbnail.CacheOption = BitmapCacheOption.OnLoad;
            thumbnail.EndInit();
            this.BitmapImage = thumbnail;
            // At this point BitmapImage holds the freshly decoded thumbnail, so TransformShape
            // samples the thumbnail rather than the full-size render.
            if (settings != null && pixelWidth != 40)
            {
                if (preview)
                {
                    this.TransformShape(this.BitmapImage, settings);
                }
            }
            renderBitmap = null;
            GC.Collect();
        }

        private void ClearData()
        {
            // Zeroes the shared sampling grid so the next transform cannot read stale pixels from
            // an earlier image.
            Array.Clear(colorData, 0, colorData.Length);
        }

        /// <summary>
        /// Converts a WPF bitmap to a GDI+ Bitmap by encoding it as BMP into memory and loading
        /// that stream.
        /// </summary>
        public static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                // A GDI+ Bitmap built from a stream needs the stream to stay open; copying it into
                // a new Bitmap makes the result independent of the stream that is disposed when
                // the method returns.
                using (Bitmap bitmap = new Bitmap(stream))
                    return new Bitmap(bitmap);
            }
        }

        public void TransformShape(BitmapImage bitmapImage, ProjectSettings settings)
        {
            // Millisecond timestamps around the stretch step; the elapsed time is written to the
            // console only.
            long startMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            int width = 0x200;
            int height = 0x200;
            float hubRadius = height / 2f * (settings.RotorPropeller / settings.FullPropeller);
            Bitmap bitmap = new Bitmap(width, height);
            float ringThicknessX = ((width / 2f) - hubRadius) / settings.Rows;
            float ringThicknessY = ((height / 2f) - hubRadius) / settings.Rows;
            Math.Sqrt(ringThicknessX * ringThicknessY);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                // The picture is stretched to exactly 512x512 so that colorData, whose size is
                // fixed at 512, can hold every pixel.
                graphics.Clear(System.Drawing.Color.Transparent);
                System.Drawing.Drawing2D.GraphicsContainer gContainer = graphics.BeginContainer();
                Rectangle destRect = new Rectangle(0, 0, width, height);
                using (Bitmap source = BitmapImage2Bitmap(bitmapImage))
                    graphics.DrawImage(source, destRect);
                graphics.EndContainer(gContainer);
            }
            long endMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            Console.WriteLine("DrawImage " + (endMs - startMs));


            // Sampling has to happen before Transform, because getColorForFill reads colorData
            // while each segment is drawn.
            setColorDataFromBitmap(bitmap);
            // The WPF image passed in is handed on, but the ring drawing samples from the
            // stretched 512x512 GDI+ bitmap through colorData.
            WriteableBitmap writeableBitmap = this.Transform(bitmapImage, new Rectangle(0, 0, width, height), settings, bitmap);
            bitmap.Dispose();
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(writeableBitmap));
            MemoryStream transformedStream = new MemoryStream();
            encoder.Save(transformedStream);
            BitmapImage transformedImage = new BitmapImage();
            transformedImage.BeginInit();
            transformedImage.StreamSource = transformedStream;
            // The reshaped 512x512 result is decoded back to the source image's width and height,
            // so the replacement keeps the thumbnail's size.
            transformedImage.DecodePixelWidth = (int)bitmapImage.Width;
            transformedImage.DecodePixelHeight = (int)bitmapImage.Height;
            transformedImage.CacheOption = BitmapCacheOption.OnLoad;
            transformedImage.EndInit();
            this.BitmapImage = transformedImage;
            // Runs after the new image is stored, leaving colorData zeroed for the next call.
            this.ClearData();
        }

        /// <summary>
        /// Copies the locked pixels into colorData as alpha, red, green, blue. A new Bitmap(width,
        /// height) is 32bpp ARGB, so TransformShape's bitmap meets the 4-bytes-per-pixel layout the
        /// walk relies on.
        /// </summary>
        private void setColorDataFromBitmap(Bitmap bitmap) {
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0,
            bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            // Throws for any format other than the 24 and 32 bit ones, before any pixel is copied.
            byte bitsPerPixel = GetBitsPerPixel(bitmapData.PixelFormat);

            var size = bitmapData.Stride * bitmapData.Height;
            byte[] buffer = new byte[size];
            Marshal.Copy(bitmapData.Scan0, buffer, 0, size);

            int x = 0;
            int y = 0;
            // Walks the locked buffer one pixel at a time and wraps x after 512 pixels. The walk
            // assumes that stride equals 512 * bytes per pixel and that the buffer is in B,G,R,A
            // order. For 24bpp data, buffer[i + 3] reads the next pixel's first byte, not an
            // alpha value.
            for (int i = 0; i < size - 1; i += bitsPerPixel / 8)
            {
                colorData[x, y] = new MyColor(buffer[i + 3], buffer[i + 2], buffer[i + 1], buffer[i]);
                x++;
                if (x >= 512)
                {
                    y++;
                    x = 0;
                }
            }

            bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Maps the supported GDI+ pixel formats to their bit depth: 24 for 24bpp RGB and 32 for
        /// the three 32bpp formats; any other format raises ArgumentException.
        /// </summary>
        public static byte GetBitsPerPixel(PixelFormat pixelFormat)
        {        
            switch (pixelFormat)
            {
                case PixelFormat.Format24bppRgb:
                    return 24;

                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb:
                    return 32;

                default:
                    throw new ArgumentException("Only 24 and 32 bit images are supported");
            }
        }

        /// <summary>
        /// Side length of a regular n-gon with circumradius r, 2r sin(pi/n). Example: n = 6, r =
        /// 256 gives 2 * 256 * 0.5 = 256.
        /// </summary>
        private double getAFromPolygon(int n, int r)
        {
            return ((2 * r) * Math.Sin((Math.PI / n)));
        }

        /// <summary>
        /// Angular width in degrees of one segment, 360 / n, for the segment counts 512, 256, 18
        /// and 6 (e.g. 360 / 512 = 0.703125). Any other count gets the 512-segment angle.
        /// </summary>
        private double getAngleFromPolygon(int n)
        {
            switch (n)
            {
                case 0x200:
                    return 0.703125;

                case 0x100:
                    return 1.40625;

                case 0x12:
                    return 20.0;

                case 6:
                    return 60.0;

                default:
                    return 0.703125;
            }
        }

        /// <summary>
        /// Draws the ring disc into a new 512x512 image and records each cell's colour in
        /// rawDataFirst[ring, segment], then packs that table into RawData and RawDataReversed. The
        /// ring loop uses the fixed centre and radius 256, so drawRectangle is expected to be
        /// 512x512.
        /// </summary>
        public WriteableBitmap Transform(BitmapImage bitmapImage, Rectangle drawRectangle, ProjectSettings projectSettings, Bitmap bitmap) {
            WriteableBitmap writeableBitmap;
            writeableBitmap = new WriteableBitmap(512, 512, 96, 96, PixelFormats.Pbgra32, null);
            // Outer radius is half the draw height. hubRadius is the inner hub radius, and the rings
            // share the band between the two.
            float outerRadius = drawRectangle.Height / 2f;
            float hubRadius = outerRadius * (projectSettings.RotorPropeller / projectSettings.FullPropeller);
          
            System.Windows.Point point = new System.Windows.Point(drawRectangle.Left + (drawRectangle.Width / 2), drawRectangle.Top + (drawRectangle.Height / 2));
            // Black disc with a white outline as the background; cells that get no colour of their
            // own stay black.
            writeableBitmap.FillEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(drawRectangle.Width / 2), Convert.ToInt32(drawRectangle.Width / 2), System.Windows.Media.Colors.Black);
            writeableBitmap.DrawEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(drawRectangle.Width / 2), Convert.ToInt32(drawRectangle.Width / 2), System.Windows.Media.Colors.White);
            // Columns is the number of segments per ring, so each ring is split into Columns cells
            // of this many degrees.
            double angleFromPolygon = this.getAngleFromPolygon(projectSettings.Columns);
            double outerX = 512.0;
            double outerY = 256.0;
            double innerX = 512.0;
            double innerY = 256.0;
            // Colour table of Rows rings by Columns segments; ring 0 is the outermost.
            Color[,] rawDataFirst = new Color[projectSettings.Rows, projectSettings.Columns];
            // Passed by value, so every ring starts again from black when its first cell finds no
            // pixel to sample.
            Color lastColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            int polygon = projectSettings.Columns;
            // ringRadius is the current ring's inner radius, stepped down from 256 by the ring
            // thickness ceil((256 - hub) / Rows). Example: hub 0, Rows 32 gives thickness 8, so
            // the first ring spans radius 248..256.
            int ringRadius = 0x100;
            for (int i = 0; i < projectSettings.Rows; i++)
            {
                // Each ring starts at its rightmost point (x = 256 + radius, y = 256), the outer
                // vertex first and the inner vertex one thickness further in. Example: hub 64,
                // Rows 16 gives thickness ceil(192 / 16) = 12, so ring 0 runs from radius 244 to
                // 256 and the last ring ends at 64.
                outerX = 256 + ringRadius;
                innerX = (256 + ringRadius) - ((int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows));
                ringRadius -= (int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows);
                this.DrawOneCircle(writeableBitmap, outerX, outerY, innerX, innerY, angleFromPolygon, polygon, ringRadius, (int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows), lastColor, projectSettings, i, rawDataFirst, false, null);
            }
            // The hub is painted white last. Because Ceiling rounds the thickness up, the rings
            // together can reach inside the hub radius, and this fill covers that overlap.
            writeableBitmap.FillEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(hubRadius), Convert.ToInt32(hubRadius), System.Windows.Media.Colors.White);
            // Only the forward transform packs the colour table; TransformBack leaves RawData and
            // RawDataReversed unchanged.
            this.transformToCorrectRawData(rawDataFirst, projectSettings);

            return writeableBitmap;
        }

        /// <summary>
        /// Draws the same ring and segment layout as Transform, but fills every cell with one fixed
        /// colour instead of sampling colorData, and does not pack the colour table.
        /// </summary>
        public WriteableBitmap TransformBack(ProjectSettings projectSettings, Direction direction, byte[] data) {
            WriteableBitmap writeableBitmap;
            writeableBitmap = new WriteableBitmap(512, 512, 96, 96, PixelFormats.Pbgra32, null);
            Rectangle drawRectangle = new Rectangle(0, 0, 512,512);
            float radius = 256;
            float hubRadius = radius * (projectSettings.RotorPropeller / projectSettings.FullPropeller);

            System.Windows.Point point = new System.Windows.Point(drawRectangle.Left + (drawRectangle.Width / 2), drawRectangle.Top + (drawRectangle.Height / 2));
            writeableBitmap.FillEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(drawRectangle.Width / 2), Convert.ToInt32(drawRectangle.Width / 2), System.Windows.Media.Colors.Black);
            writeableBitmap.DrawEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(drawRectangle.Width / 2), Convert.ToInt32(drawRectangle.Width / 2), System.Windows.Media.Colors.White);
            double angleFromPolygon = this.getAngleFromPolygon(projectSettings.Columns);
            double outerX = 512.0;
            double outerY = 256.0;
            double innerX = 512.0;
            double innerY = 256.0;
            Color[,] rawDataFirst = new Color[projectSettings.Rows, projectSettings.Columns];
            Color lastColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            int polygon = projectSettings.Columns;
            int ringRadius = 0x100;
            for (int i = 0; i < projectSettings.Rows; i++)
            {
                outerX = 256 + ringRadius;
                innerX = (256 + ringRadius) - ((int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows));
                ringRadius -= (int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows);
                // back = true makes DrawOneCircle skip sampling and colour reduction, so this call
                // does not depend on colorData having been filled.
                this.DrawOneCircle(writeableBitmap, outerX, outerY, innerX, innerY, angleFromPolygon, polygon, ringRadius, (int)Math.Ceiling((256f - hubRadius) / projectSettings.Rows), lastColor, projectSettings, i, rawDataFirst, true, data);
            }
            writeableBitmap.FillEllipseCentered(Convert.ToInt32(point.X), Convert.ToInt32(point.Y), Convert.ToInt32(hubRadius), Convert.ToInt32(hubRadius), System.Windows.Media.Colors.White);

            return writeableBitmap;
        }

        /// <summary>
        /// Never returns null: an unset image is replaced on read by a placeholder loaded from a
        /// relative URI. Setting it raises PropertyChanged so bound views refresh.
        /// </summary>
        [XmlIgnore]
        public BitmapImage BitmapImage
        {
            get
            {
                if (this.bitmapImage == null)
                {
                    this.bitmapImage = new BitmapImage(new Uri("/Images/EmptyPicture.png", UriKind.Relative));
                }
                return this.bitmapImage;
            }
            set
            {
                this.bitmapImage = value;
                this.OnPropertyChanged("BitmapImage");
            }
        }

        /// <summary>
        /// The XML form of the image as PNG bytes. Reading re-encodes the current image each time;
        /// writing decodes the bytes into a new BitmapImage.
        /// </summary>
        [XmlElement("Image")]
        public byte[] ImageSerialized
        {
            get
            {
                if (this.BitmapImage == null)
                {
                    return null;
                }
                // Serialize returns null for images with no StreamSource, such as the URI-loaded
                // placeholder, so the placeholder is written as no image.
                this.imageSerialized = this.Serialize();
                return this.imageSerialized;
            }
            set
            {
                // Setting null clears the image; the next read of BitmapImage then yields the
                // placeholder again.
                if (value == null)
                {
                    this.imageSerialized = null;
                    this.BitmapImage = null;
                }
                else
                {
                    this.imageSerialized = value;
                    this.BitmapImage = this.Deserialize(value);
                }
            }
        }

        /// <summary>
        /// Packed segment bytes in forward column order, produced by transformToCorrectRawData
        /// during Transform.
        /// </summary>
        public byte[] RawData
        {
            get
            {
                return this.rawData;
            }
            set
            {
                this.rawData = value;
            }
        }

        /// <summary>
        /// Packed segment bytes in the opposite column order, with each segment's bytes in the
        /// reverse byte order of RawData.
        /// </summary>
        public byte[] RawDataReversed
        {
            get
            {
                return this.rawDataReversed;
            }
            set
            {
                this.rawDataReversed = value;
            }
        }

        /// <summary>
        /// Rearranges the ring-by-segment colour table into segment columns and packs every column
        /// into bytes. Rows are flipped so row 0 is the innermost ring, and columns start at index
        /// ceil(Columns * 270 / 360) and count down with wraparound.
        /// </summary>
        private void transformToCorrectRawData(Color[,] rawDataFirst, ProjectSettings projectSettings)
        {
            Color[,] transposed = new Color[projectSettings.Columns, projectSettings.Rows];
            Color[,] reordered = new Color[projectSettings.Columns, projectSettings.Rows];
            for (int i = 0; i < projectSettings.Rows; i++)
            {
                for (int j = 0; j < projectSettings.Columns; j++)
                {
                    // Flips the ring index: ring 0, the outermost, lands in row Rows - 1, and the
                    // innermost ring lands in row 0.
                    transposed[j, (projectSettings.Rows - i) - 1] = rawDataFirst[i, j];
                }
            }
            // Starting column example: Columns 6 gives ceil(4.5) = 5, so the order is 5,4,3,2,1,0;
            // Columns 18 gives 14, so the order is 14..0 then 17,16,15. Segment indices grow
            // anticlockwise on screen, so counting down walks the disc clockwise.
            double startColumn = projectSettings.Columns / 360f * 270f;
            int column = (int)Math.Ceiling(startColumn);
            int outputColumn = 0;
            for (int k = 0; k < projectSettings.Columns; k++)
            {
                for (int m = 0; m < projectSettings.Rows; m++)
                {
                    reordered[outputColumn, m] = transposed[column, m];
                }
                column--;
                outputColumn++;
                if (column < 0)
                {
                    column = projectSettings.Columns - 1;
                }
            }
            // Both arrays are rebuilt from empty on every Transform, and each column appends
            // BytesPerSegment bytes.
            this.rawData = new byte[0];
            this.rawDataReversed = new byte[0];

            // Forward output: columns in reordered order, each packed without reversing.
            for (int n = 0; n < projectSettings.Columns; n++)
            {
                this.rawData = this.rawData.Concat<byte>(this.convertRawDataToBinary(projectSettings, this.getSegment(n, reordered, projectSettings.Rows), false)).ToArray<byte>();
            }

            // Reversed output: the same columns from last to first, each packed with reverse =
            // true.
            for (int n = projectSettings.Columns - 1; n >= 0; n--)
            {
                this.rawDataReversed = this.rawDataReversed.Concat<byte>(this.convertRawDataToBinary(projectSettings, this.getSegment(n, reordered, projectSettings.Rows), true)).ToArray<byte>();
            }

        }

        /// <summary>
        /// Copies one column of a [column, row] table into an array of length rows, with the
        /// innermost ring at index 0.
        /// </summary>
        private Color[] getSegment(int segment, Color[,] rawData, int rows)
        {
            Color[] colorArray = new Color[rows];
            for (int i = 0; i < rows; i++)
            {
                colorArray[i] = rawData[segment, i];
            }
            return colorArray;
        }

        /// <summary>
        /// One bit per channel, R,G,B per row, so 3*rows bits must fit in bitCount (=
        /// BytesPerSegment*8). The bit count has to be a multiple of 8. Example: 32 rows needs 96
        /// bits, which is 12 bytes.
        /// </summary>
        private byte[] convertRawDataToBinary3Bpp(int rows, Color[] segmentData, int bitCount, bool reverse) {
            // data holds one 0/1 entry per bit. Rows fill the first 3*rows entries as R,G,B and
            // the remaining entries stay 0.
            int index = 0;
            byte[] data = new byte[bitCount];
            for (int i = 0; i < rows; i++) {
                data[index] = this.getValueFromColor(segmentData[i].R);
                data[index + 1] = this.getValueFromColor(segmentData[i].G);
                data[index + 2] = this.getValueFromColor(segmentData[i].B);
                index += 3;
            }
            // index starts one past the last output byte, and both packing loops write downward
            // from there.
            index = bitCount / 8;
            byte[] encodedData = new byte[bitCount / 8];
            // Reverse pass: bits 8k..8k+7 go into byte k with the lowest bit index as the least
            // significant bit. Example with 96 bits: byte 0 holds R0,G0,B0,R1,G1,B1,R2,G2 of the
            // innermost rows.
            if (reverse) {
                for (int i = bitCount - 1; i >= 0; i -= 8) {
                    byte value = 0;
                    if (data[i - 7] == 1) {
                        value = (byte)(value + 1);
                    }
                    if (data[i - 6] == 1) {
                        value = (byte)(value + 2);
                    }
                    if (data[i - 5] == 1) {
                        value = (byte)(value + 4);
                    }
                    if (data[i - 4] == 1) {
                        value = (byte)(value + 8);
                    }
                    if (data[i - 3] == 1) {
                        value = (byte)(value + 0x10);
                    }
                    if (data[i - 2] == 1) {
                        value = (byte)(value + 0x20);
                    }
                    if (data[i - 1] == 1) {
                        value = (byte)(value + 0x40);
                    }
                    if (data[i] == 1) {
                        value = (byte)(value + 0x80);
                    }
                    encodedData[index - 1] = value;
                    index--;
                }
            } else {
                // Forward pass: the same 8-bit groups, but written from the last byte downward, so
                // bits 8k..8k+7 land in byte (bitCount/8 - 1 - k). With 96 bits, the innermost
                // rows end up in byte 11.
                for (int i = 0; i < bitCount; i += 8) {
                    byte value = 0;
                    if (data[i] == 1) {
                        value = (byte)(value + 1);
                    }
                    if (data[i + 1] == 1) {
                        value = (byte)(value + 2);
                    }
                    if (data[i + 2] == 1) {
                        value = (byte)(value + 4);
                    }
                    if (data[i + 3] == 1) {
                        value = (byte)(value + 8);
                    }
                    if (data[i + 4] == 1) {
                        value = (byte)(value + 0x10);
                    }
                    if (data[i + 5] == 1) {
                        value = (byte)(value + 0x20);
                    }
                    if (data[i + 6] == 1) {
                        value = (byte)(value + 0x40);
                    }
                    if (data[i + 7] == 1) {
                        value = (byte)(value + 0x80);
                    }
                    encodedData[index - 1] = value;
                    index--;
                }
            }
            return encodedData;
        }

        private byte getValueFromColor(int color)
        {
            // A channel above the midpoint turns its LED on, as in get3BitColor, so the 16-bit
            // colours, whose channels top out at 248, light too.
            return (byte)((color > 0x7f) ? 1 : 0);
        }

        /// <summary>
        /// Every ImageFormat case, and the fallback, calls convertRawDataToBinary3Bpp with the same
        /// arguments, so the packed layout is the same for any format. The segment size comes from
        /// the device platform's BytesPerSegment.
        /// </summary>
        private byte[] convertRawDataToBinary(ProjectSettings projectSettings, Color[] segmentData, bool reverse)
        {
            switch (projectSettings.ImageFormat)
            {
                case ImageDataFormat.IMAGE_24_BIT:
                    return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);

                case ImageDataFormat.IMAGE_01_BIT:
                    return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);

                case ImageDataFormat.IMAGE_03_BIT:
                    return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);
            }
            return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);
        }

        /// <summary>
        /// Draws one ring as polygon quadrilaterals, walking from the rightmost point anticlockwise
        /// on screen. Outer and inner vertices each step along their own circle by one chord, and
        /// each cell's colour is stored in rawDataFirst[rawDataIndex, segment].
        /// </summary>
        private void DrawOneCircle(WriteableBitmap writeableBitmap, double xFirst, double yFirst, double xSecond, double ySecond, double uholPolygonu, int polygon, int r, int thickness, Color lastColor, ProjectSettings projectSettings, int rawDataIndex, Color[,] rawDataFirst, bool back, byte[] data)  {
            System.Windows.Point point = new System.Windows.Point();
            System.Windows.Point point2 = new System.Windows.Point();
            System.Windows.Point point3 = new System.Windows.Point();
            System.Windows.Point point4 = new System.Windows.Point();
            
            // Five closed x,y pairs for FillPolygon: outer start, outer end, inner end, inner
            // start, and the outer start again.
            int[] polygonPoints = new int[10];
            for (int i = 1; i <= polygon; i++) {
                // The chord direction is taken at the middle of the segment's arc. Starting at
                // angle 0 and stepping by angle a, moving by (-a*sin, -a*cos) lands exactly on the
                // circle at the next multiple of the segment angle.
                double angle = ((i - 1) * uholPolygonu) + (uholPolygonu / 2.0);
                double radians = (Math.PI * angle) / 180.0;
                double cos = Math.Cos(radians);
                double sin = Math.Sin(radians);
                // Moves along the outer chord (radius r+thickness) by one polygon side, turning each
                // segment. Outer and inner vertices advance separately, which builds the
                // quadrilateral.
                double dx = this.getAFromPolygon(polygon, r + thickness) * sin;
                double dy = this.getAFromPolygon(polygon, r + thickness) * cos;
                point.X = xFirst;
                point.Y = yFirst;
                xFirst -= dx;
                yFirst -= dy;
                point2.X = xFirst;
                point2.Y = yFirst;
                dx = this.getAFromPolygon(polygon, r) * sin;
                dy = this.getAFromPolygon(polygon, r) * cos;
                point3.X = xSecond;
                point3.Y = ySecond;
                xSecond -= dx;
                ySecond -= dy;
                point4.X = xSecond;
                point4.Y = ySecond;

                // In back mode every cell gets the same fixed colour; otherwise the cell is
                // sampled from colorData and reduced to the project's colour format.
                if (back){
                    fillColor = System.Windows.Media.Color.FromRgb(40, 210, 78);
                }else{
                    // Vertices are passed in polygon order, outer start, outer end, inner end,
                    // inner start, so the inside test sees a simple quadrilateral.
                    fillColor = this.getColorForFill(point, point2, point4, point3, lastColor);
                    fillColor = this.transformColor(fillColor, projectSettings);
                }
                // The stored colour is the already reduced one, which is the colour that later
                // gets thresholded into bits.
                rawDataFirst[rawDataIndex, i-1] = fillColor;
                polygonPoints[0] = Convert.ToInt32(point.X);
                polygonPoints[1] = Convert.ToInt32(point.Y);
                polygonPoints[2] = Convert.ToInt32(point2.X);
                polygonPoints[3] = Convert.ToInt32(point2.Y);
                polygonPoints[4] = Convert.ToInt32(point4.X);
                polygonPoints[5] = Convert.ToInt32(point4.Y);
                polygonPoints[6] = Convert.ToInt32(point3.X);
                polygonPoints[7] = Convert.ToInt32(point3.Y);
                polygonPoints[8] = Convert.ToInt32(point.X);
                polygonPoints[9] = Convert.ToInt32(point.Y);
                writeableBitmap.FillPolygon(polygonPoints, fillColor);
                // A cell too thin to cover any whole pixel inherits this colour, which is the
                // previous cell's colour in the same ring.
                lastColor = fillColor;
            }
        }

        /// <summary>
        /// Reduces a sampled colour for the project's ImageFormat; formats not listed, including
        /// IMAGE_16_BIT's neighbours not named here, fall through unchanged.
        /// </summary>
        private Color transformColor(Color fillColor, ProjectSettings projectSettings) {
            switch (projectSettings.ImageFormat) {
                case ImageDataFormat.DISPLAY_8_BIT:
                    // The 1-bit mapping serves DISPLAY_8_BIT. IMAGE_01/03 are thresholded per
                    // channel like IMAGE_24_BIT.
                    return this.get1BitColor(fillColor);
                case ImageDataFormat.IMAGE_24_BIT:
                    return this.get3BitColor(fillColor);

                case ImageDataFormat.IMAGE_16_BIT:
                    return this.get16BitColor(fillColor);

                case ImageDataFormat.IMAGE_01_BIT:
                    return this.get3BitColor(fillColor);

                case ImageDataFormat.IMAGE_03_BIT:
                    return this.get3BitColor(fillColor);
            }
            return fillColor;
        }

        /// <summary>
        /// Any non-black colour, whatever its alpha, becomes opaque white; pure black stays black.
        /// </summary>
        private Color get1BitColor(Color fullColor)
        {
            byte r = 0;
            byte g = 0;
            byte b = 0;
            if ((fullColor.R != 0) || (fullColor.G != 0) || (fullColor.B != 0))
            {
                r = 0xFF;
                g = 0xFF;
                b = 0xFF;
            }

            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Scales each channel from 0..255 to 0..31 and shifts it back up by 3 bits. Example: 200 *
        /// 31 / 255 = 24, and 24 &lt;&lt; 3 = 192; 255 becomes 248. The scaled alpha is not used,
        /// and the result is always opaque.
        /// </summary>
        private Color get16BitColor(Color fullColor) {
            byte[] color = new byte[4];
            color[0] = (byte)(((fullColor.A) * 31) / 255);
            color[1] = (byte)(((fullColor.R) * 31) / 255);
            color[2] = (byte)(((fullColor.G) * 31) / 255);
            color[3] = (byte)(((fullColor.B) * 31) / 255);
            color[1] = (byte)(color[1] << 3);
            color[2] = (byte)(color[2] << 3);
            color[3] = (byte)(color[3] << 3);
            return System.Windows.Media.Color.FromArgb(0xFF, color[1], color[2], color[3]);
        }

        /// <summary>
        /// Thresholds each channel at its midpoint: 128..255 becomes 255 and 0..127 becomes 0,
        /// which gives eight possible colours.
        /// </summary>
        private Color get3BitColor(Color fullColor)
        {
            byte r = fullColor.R > 127 ? (byte)255 : (byte)0;
            byte g = fullColor.G > 127 ? (byte)255 : (byte)0;
            byte b = fullColor.B > 127 ? (byte)255 : (byte)0;
            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Returns the most frequent colour among the grid pixels whose integer coordinates fall
        /// inside the quadrilateral, or lastColor when none do. When counts tie, List.Sort is
        /// unstable, so which of the tied colours is returned is not fixed.
        /// </summary>
        private Color getColorForFill(System.Windows.Point point1, System.Windows.Point point2, System.Windows.Point point3, System.Windows.Point point4, Color lastColor)
        {
            this.colorList.Clear();
            int x = 0;
            int y = 0;
            this.vertx[0] = point1.X;
            this.vertx[1] = point2.X;
            this.vertx[2] = point3.X;
            this.vertx[3] = point4.X;
            this.verty[0] = point1.Y;
            this.verty[1] = point2.Y;
            this.verty[2] = point3.Y;
            this.verty[3] = point4.Y;
            // Only integer points inside the vertex bounding box are tested: min is rounded up and
            // max rounded down.
            int xMin = (int)Math.Ceiling(this.vertx.Min());
            int yMin = (int)Math.Ceiling(this.verty.Min());
            int xMax = (int)Math.Floor(this.vertx.Max());
            int yMax = (int)Math.Floor(this.verty.Max());
            for (int i = xMin; i <= xMax; i++)
            {
                for (int j = yMin; j <= yMax; j++)
                {
                    if (this.isInPoly(4, this.vertx, this.verty, i, j))
                    {
                        // The sample is taken one pixel left of and one above the tested point,
                        // clamped to 0. Since vertices reach at most 512, this also keeps the
                        // index at 511 or below.
                        x = i - 1;
                        y = j - 1;
                        if (x < 0)
                        {
                            x = 0;
                        }
                        if (y < 0)
                        {
                            y = 0;
                        }
                        if (this.colorList.ContainsKey(colorData[x, y]))
                        {
                            int count = this.colorList[colorData[x, y]];
                            this.colorList[colorData[x, y]] = count + 1;
                        }
                        else
                        {
                            this.colorList.Add(colorData[x, y], 1);
                        }
                    }
                }
            }
            this.sortedList = this.colorList.ToList<KeyValuePair<MyColor, int>>();
            // Ascending sort by count, so the most frequent colour ends up last.
            this.sortedList.Sort((firstPair, nextPair) => firstPair.Value.CompareTo(nextPair.Value));
            if (this.sortedList.Count == 0)
            {
                return lastColor;
            }
            MyColor key = this.sortedList.ElementAt(this.sortedList.Count() - 1).Key;
            return System.Windows.Media.Color.FromArgb(key.a, key.r, key.g, key.b);
        }

        /// <summary>
        /// Even-odd crossing test: a horizontal ray from the test point toggles inside at each edge
        /// it crosses. Points exactly on an edge may count either way.
        /// </summary>
        private bool isInPoly(int nvert, double[] vertx, double[] verty, double testx, double testy)
        {
            int i = 0;
            int j = 0;
            bool inside = false;
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                // The division runs only when the two endpoints lie on opposite sides of testy, so
                // their y values differ and the divisor is never zero.
                if (((verty[i] > testy) != (verty[j] > testy)) && (testx < ((((vertx[j] - vertx[i]) * (testy - verty[i])) / (verty[j] - verty[i])) + vertx[i])))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Writes the canvas to a PNG file at the URI's local path, overwriting any existing file.
        /// A null path does nothing.
        /// </summary>
        public void ExportToPng(Uri path, System.Windows.Controls.Canvas surface)
        {
            if (path != null)
            {
                // The layout transform is removed so the export keeps its unscaled size, and it is
                // put back afterwards, also when the export throws.
                Transform layoutTransform = surface.LayoutTransform;
                surface.LayoutTransform = null;
                try
                {
                    // Measure and Arrange at the canvas's declared Width and Height lay it out at
                    // that size, so the render matches the bitmap dimensions.
                    System.Windows.Size size = new System.Windows.Size(surface.Width, surface.Height);
                    surface.Measure(size);
                    surface.Arrange(new Rect(size));
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96.0, 96.0, PixelFormats.Pbgra32);
                    bmp.Render(surface);
                    using (FileStream stream = new FileStream(path.LocalPath, FileMode.Create))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bmp));
                        encoder.Save(stream);
                    }
                }
                finally
                {
                    surface.LayoutTransform = layoutTransform;
                }
            }
        }

        /// <summary>
        /// Encodes the current image as PNG bytes. Images without a StreamSource, such as the
        /// URI-loaded placeholder, give null.
        /// </summary>
        private byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = null;
                if ((this.BitmapImage != null) && this.BitmapImage.StreamSource != null)
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(this.BitmapImage));
                    stream.Seek(0L, SeekOrigin.Begin);
                    stream.ToArray();
                    encoder.Save(stream);
                    buffer = stream.ToArray();
                }
                return buffer;
            }
        }

        /// <summary>
        /// Decodes PNG bytes into a new BitmapImage backed by a memory stream over the array. Null
        /// input returns an uninitialised BitmapImage.
        /// </summary>
        private BitmapImage Deserialize(byte[] value)
        {

            BitmapImage image = new BitmapImage();
            if (value != null)
            {
                MemoryStream stream;
                stream = new MemoryStream(value);
                
                stream.Position = 0L;
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }

        /// <summary>
        /// Standard dispose pattern; repeated calls do nothing after the first.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the image and its serialised bytes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.bitmapImage = null;
                    this.imageSerialized = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Pixel colour used as a dictionary key in getColorForFill. Default struct equality
        /// compares all four bytes, so colours that differ only in alpha are counted separately.
        /// </summary>
        public struct MyColor
        {
            public byte a;
            public byte r;
            public byte g;
            public byte b;
            public MyColor(byte a, byte r, byte g, byte b)
            {
                this.a = a;
                this.r = r;
                this.g = g;
                this.b = b;
            }

            public override string ToString()
            {
                return string.Format("({0},{1},{2},{3})", this.a, this.r, this.g, this.b);
            }
        }
    }
}
