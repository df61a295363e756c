/*
 * Holds one picture as encoded bytes and, on demand, as a WPF WriteableBitmap, and turns rendered
 * pictures into a ring-shaped view plus packed bit data. Encoded bytes live in tempData:
 * CreateImage decodes them into Image, and StoreRawData encodes Image back into tempData as PNG.
 * The UpdateThumbnail overloads render a canvas, either given or built from a background colour,
 * images and shapes, into a BitmapImage at the requested size. In preview mode, with settings
 * present and a width other than 40, they pass that image to TransformShape. TransformShape
 * samples the picture at 512×512, Transform draws Rows rings of Columns quads and records each
 * quad's colour, and transformToCorrectRawData packs those colours into rawData and
 * rawDataReversed.
 */
using System;
namespace DrawToolsLib.ImageManagment
{
    using TELREVIO.Core;
    using TELREVIO.Entities;
    using TELREVIO.Manager;
    using TELREVIO.Manager.Entities;
    using System.IO;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;

    using System.Collections.Generic;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Windows;    
    using System.Windows.Input;
    using DrawToolsLib;
    using System.Collections.Concurrent;

    /// <summary>
    /// getColorForFill and DrawOneCircle reuse instance fields as scratch space (colorList,
    /// sortedList, vertx, verty, fillColor, lastColor), so two transforms running at once on one
    /// instance would share them.
    /// </summary>
    public class WriteableBitmapLite : BaseObject, IDisposable
    {
        /// <summary>
        /// indicates whether the object was disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Histogram entries from the latest getColorForFill call, sorted by ascending count so
        /// that the last entry is the most frequent colour.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<MyColor, int>> sortedList;

        /// <summary>
        /// When true, reading Image decodes tempData on first access if no bitmap exists yet.
        /// </summary>
        public bool IsThumbnail { get; set; }

        /// <summary>
        /// Colour of the quad that DrawOneCircle is painting; it is set afresh for every quad.
        /// </summary>
        private Color fillColor;

        /// <summary>
        /// Per-quad colour histogram, cleared at the start of each getColorForFill call. Add goes
        /// through the IDictionary interface and throws on a duplicate key, which is why the
        /// counting code checks ContainsKey first.
        /// </summary>
        private System.Collections.Generic.IDictionary<MyColor, int> colorList = new ConcurrentDictionary<MyColor, int>();

        /// <summary>
        /// Kept out of XML; the bitmap is rebuilt from tempData. For thumbnails the getter may
        /// decode, so a read can be costly, and it still returns null when tempData is null.
        /// </summary>
        [XmlIgnore]
        public WriteableBitmap Image
        {
            get
            {
                if (this.IsThumbnail && this.image == null)
                {
                    this.CreateImage();
                }

                return image;
            }

            // Assigning through the setter calls OnPropertyChanged with "Image"; DestroyImage,
            // Dispose and the pixel-size constructor write the field directly and raise nothing.
            private set
            {
                image = value;
                this.OnPropertyChanged("Image");
            }
        }

        private WriteableBitmap image;

        /// <summary>
        /// Packed segment bytes in forward column order, filled by transformToCorrectRawData:
        /// Columns segments of BytesPerSegment bytes each.
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// The same segments in reverse column order, packed with the reverse bit walk.
        /// </summary>
        private byte[] rawDataReversed;

        /// <summary>
        /// Encoded image bytes for CreateImage: PNG from this class's encoders, or BMP from the
        /// frame resource. TransformShape overwrites it with the ring image.
        /// </summary>
        private byte[] tempData;

        /// <summary>
        /// X coordinates of the four quad vertices, refilled by getColorForFill for each quad and
        /// passed to isInPoly; verty holds the matching Y values.
        /// </summary>
        private double[] vertx = new double[4]; 
        
        private double[] verty = new double[4]; 

        /// <summary>
        /// Colour of the previously painted quad. It carries across quads and across calls as the
        /// fallback when a quad covers no pixel centre, and starts as opaque black.
        /// </summary>
        private Color lastColor = Color.FromArgb(255, 0, 0, 0);

        private WriteableBitmapLite writeableBitmapLite;

        /// <summary>
        /// Plain ARGB value type used as a histogram key. Default struct equality compares all four
        /// bytes, so colours that differ only in alpha are different keys. The all-zero default is
        /// transparent black.
        /// </summary>
        public struct MyColor {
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
                return String.Format("({0},{1},{2},{3})", a, r, g, b);
            }
        }

        /// <summary>
        /// Serialized under the element name "RawwData"; the TempData property takes the element
        /// name "RawData".
        /// </summary>
        [XmlElement("RawwData")]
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

        [XmlElement("RawwDataReversed")]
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
        /// Serialized as element "RawData", so the XML element of that name holds the encoded image
        /// bytes, not the packed segment data.
        /// </summary>
        [XmlElement("RawData")]
        public byte[] TempData
        {
            get
            {
                return tempData;
            }

            set
            {
                this.tempData = value;
            }
        }

        /// <summary>
        /// Lets XmlSerializer create instances. Every buffer stays null until a property is set or
        /// an image is stored.
        /// </summary>
        public WriteableBitmapLite()
        {
        }

        /// <summary>
        /// Starts from the Frame resource. Image stays null until CreateImage runs or, for a
        /// thumbnail, until Image is first read.
        /// </summary>
        public WriteableBitmapLite(bool isThumbnail)
        {
            this.IsThumbnail = isThumbnail;

            // The resource is a GDI+ image and is saved as BMP bytes, which BitmapImage can decode
            // later.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                DrawToolsLib.Properties.Resources.Frame.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                this.tempData = memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Copies the bytes, so later changes to the caller's array do not reach this instance. A
        /// null array throws on Length.
        /// </summary>
        public WriteableBitmapLite(byte[] tempData, bool isThumbnail = false)
        {
            this.IsThumbnail = isThumbnail;

            this.tempData = new byte[tempData.Length];
            Array.Copy(tempData, 0, this.tempData, 0, tempData.Length);            
        }

        /// <summary>
        /// Encodes source to PNG and decodes it straight back, so Image becomes a writable Pbgra32
        /// copy that does not share pixels with source.
        /// </summary>
        public WriteableBitmapLite(BitmapSource source)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                memoryStream.Seek(0, SeekOrigin.Begin);
                encoder.Save(memoryStream);
                this.tempData = memoryStream.ToArray();
            }

            this.CreateImage();;
        }

        /// <summary>
        /// Deep-copies the three byte buffers when present. Image, IsThumbnail and the scratch
        /// state are not copied, so the copy is not a thumbnail and has no bitmap until CreateImage
        /// runs.
        /// </summary>
        public WriteableBitmapLite(WriteableBitmapLite writeableBitmapLite)
        {
            if (writeableBitmapLite.tempData != null)
            {
                this.tempData = new byte[writeableBitmapLite.tempData.Length];
                Array.Copy(writeableBitmapLite.TempData, 0, this.tempData, 0, writeableBitmapLite.TempData.Length);
            }

            if (writeableBitmapLite.rawData != null)
            {
                this.rawData = new byte[writeableBitmapLite.rawData.Length];
                Array.Copy(writeableBitmapLite.RawData, 0, this.rawData, 0, writeableBitmapLite.RawData.Length);
            }

            if (writeableBitmapLite.RawDataReversed != null)
            {
                this.rawDataReversed = new byte[writeableBitmapLite.rawDataReversed.Length];
                Array.Copy(writeableBitmapLite.RawDataReversed, 0, this.rawDataReversed, 0, writeableBitmapLite.RawDataReversed.Length);
            }
        }

        /// <summary>
        /// Creates a blank bitmap and immediately PNG-encodes it into tempData, so the instance can
        /// later be serialized or rebuilt from bytes.
        /// </summary>
        public WriteableBitmapLite (
            int pixelWidth,
            int pixelHeight,
            double dpiX,
            double dpiY,
            System.Windows.Media.PixelFormat pixelFormat,
            BitmapPalette palette)
        {
            this.image = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
            this.StoreRawData();
        }

        /// <summary>
        /// Copies only tempData: the clone is never a thumbnail and has no decoded bitmap or packed
        /// data. A null tempData makes the copy step throw.
        /// </summary>
        public WriteableBitmapLite Clone()
        {
            return new WriteableBitmapLite(tempData, false);
        }

        /// <summary>
        /// Decodes tempData, converts it to Pbgra32, then wraps it as writable. The WriteableBitmap
        /// constructor copies the pixels while the stream is still open, so the bitmap keeps them
        /// after the stream is disposed.
        /// </summary>
        public void CreateImage()
        {
            // A null tempData leaves Image as it was.
            if (this.tempData == null)
            {
                return;
            }

            using (var stream = new MemoryStream(this.tempData))
            {
                stream.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                // Converting gives every decoded image the same premultiplied 32-bit layout,
                // whatever the source format.
                this.Image = new WriteableBitmap(new FormatConvertedBitmap(bitmapImage, PixelFormats.Pbgra32, null, 0));
            }
        }

        /// <summary>
        /// Drops the decoded bitmap without notification. tempData is kept, so a thumbnail's Image
        /// getter can decode it again.
        /// </summary>
        public void DestroyImage()
        {
            this.image = null;
        }

        /// <summary>
        /// Order matters: encoding first captures the current pixels, including anything drawn onto
        /// the bitmap, before the bitmap is dropped.
        /// </summary>
        public void DestroyImageAndStoreRawData()
        {
            this.StoreRawData();
            this.DestroyImage();
        }

        /// <summary>
        /// Reads through the Image getter, so a thumbnail with no bitmap first decodes tempData and
        /// then re-encodes it as PNG.
        /// </summary>
        public void StoreRawData()
        {
            if (this.Image == null)
            {
                return;
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                // Any encoding error is swallowed, and tempData keeps its previous bytes.
                try
                {
                    encoder.Frames.Add(BitmapFrame.Create(this.Image));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    encoder.Save(memoryStream);
                    this.tempData = memoryStream.ToArray();
                }
                catch (Exception)
                {                    
                }
            }
        }

        /// <summary>
        /// Renders the canvas at its RenderSize and 96 DPI, round-trips it through PNG into a
        /// BitmapImage decoded at pixelWidth×pixelHeight, and hands the result to TransformShape
        /// only in preview mode. Otherwise nothing is stored and the render is discarded. Sizes are
        /// truncated to whole pixels.
        /// </summary>
        public void UpdateThumbnail(Canvas canvas, ProjectSettings settings, int pixelWidth, int pixelHeight, bool preview)
        {
            if (canvas == null)
            {
                return;
            }

            Rect rc = new Rect(canvas.RenderSize);
            var renderTarget = new RenderTargetBitmap((int)rc.Right, (int)rc.Bottom, 96, 96, PixelFormats.Default);
            renderTarget.Render(canvas);

            var pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTarget));
            
            var bitmapImage = new BitmapImage();
            
            bitmapImage.BeginInit();
            
            // The PNG is written into the stream that the BitmapImage decodes. OnLoad makes it
            // decode fully at EndInit, scaled to the requested pixel size.
            bitmapImage.StreamSource = new MemoryStream();  
            pngImage.Save(bitmapImage.StreamSource);
            bitmapImage.DecodePixelWidth = pixelWidth;
            bitmapImage.DecodePixelHeight = pixelHeight;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            // A width of exactly 40 skips the ring transform even in preview. TransformShape
            // dereferences settings, hence the null check.
            if (settings != null && pixelWidth != 40)
            {
                if (preview) 
                {             
                    this.TransformShape(bitmapImage, settings);
                }               
            }
            renderTarget = null;
        }

        /// <summary>
        /// Builds an off-screen DrawingCanvas from raw parts and renders it the same way as the
        /// Canvas overload. Children are added in this order: background colour, background image
        /// sized to the canvas, bit-layer image, then visible shapes. It ends by dropping Image, so
        /// only tempData survives, and that is replaced only in preview.
        /// </summary>
        public void UpdateThumbnail(byte[] bitLayerRawData, byte[] backgroundImageRawData, string backgroundColor, PropertiesGraphicsBase[] graphics, ProjectSettings settings, int pixelWidth, int pixelHeight, bool preview)
        {
            // The milliseconds from here to the end of layout are written to the console.
            long startMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // Returns null only when both sizes are zero; a zero in just one still builds a
            // canvas.
            DrawingCanvas canvas = InitCanvas(pixelWidth, pixelHeight);

            if (canvas == null)
            {
                return;
            }

            WriteableBitmapLite bitWriteableBitmapLite = null;
            if (bitLayerRawData != null)
            {
                // Each layer is decoded right away so that AddImage receives a ready bitmap.
                bitWriteableBitmapLite = new WriteableBitmapLite(bitLayerRawData, false);
                bitWriteableBitmapLite.CreateImage();
            }

            WriteableBitmapLite backgroundImageWriteableBitmapLite = null;
            if (backgroundImageRawData != null)
            {
                backgroundImageWriteableBitmapLite = new WriteableBitmapLite(backgroundImageRawData, false);
                backgroundImageWriteableBitmapLite.CreateImage();
            }

            SetBackgroundColor(canvas, backgroundColor);
            AddImage(canvas, backgroundImageWriteableBitmapLite, true);
            AddImage(canvas, bitWriteableBitmapLite);
            AddShapes(canvas, graphics);
            // Forces layout so the added children are measured and positioned before Render reads
            // them.
            canvas.UpdateLayout();
            long endMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            Console.WriteLine("Cas " + (endMs - startMs));

            // The render size comes from the requested pixel size, not from the canvas's own size.
            Rect rc = new Rect(new Point(0, 0), new Point(pixelWidth, pixelHeight));
            var renderTarget = new RenderTargetBitmap((int)rc.Right, (int)rc.Bottom, 96, 96, PixelFormats.Default);
            renderTarget.Render(canvas);

            var pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(renderTarget));

            var bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();

            bitmapImage.StreamSource = new MemoryStream();
            pngImage.Save(bitmapImage.StreamSource);
            bitmapImage.DecodePixelWidth = pixelWidth;
            bitmapImage.DecodePixelHeight = pixelHeight;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            if (settings != null && pixelWidth != 40)
            {
                if (preview)
                {
                    this.TransformShape(bitmapImage, settings);
                }
            }

            this.DestroyImage();
            renderTarget = null;
        }

        /// <summary>
        /// Adds an Image element even when image is null, which gives an empty child. A background
        /// image gets the canvas's Width and Height; other images get no explicit size.
        /// </summary>
        private void AddImage(Canvas canvas, WriteableBitmapLite image, bool isBackgroundImage = false)
        {
            if (canvas == null)
            {
                return;
            }

            Image img = new Image();

            if (image != null)
            {
                if (isBackgroundImage)
                {
                    img.Width = canvas.Width;
                    img.Height = canvas.Height;
                }

                // Decodes on demand if the caller has not done so yet; with null tempData the
                // source stays null.
                if (image.Image == null)
                {
                    image.CreateImage();
                }

                img.Source = image.Image;
            }

            canvas.Children.Add(img);
        }

        /// <summary>
        /// Parses names or hex strings through ColorConverter. An unparsable string throws, and
        /// null leaves the background unset.
        /// </summary>
        private void SetBackgroundColor(Canvas canvas, string backgroundColor)
        {
            if (backgroundColor == null || canvas == null)
            {
                return;
            }

            canvas.Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString(backgroundColor));
        }

        /// <summary>
        /// Null and invisible entries are skipped. The new collection is assigned to GraphicsList
        /// instead of being appended to the existing one.
        /// </summary>
        private void AddShapes(DrawingCanvas canvas, PropertiesGraphicsBase[] graphics)
        {
            if (graphics == null || canvas == null) {
                return;
            }

            // A VisualCollection parented to the canvas makes the canvas the visual parent of each
            // created graphic.
            VisualCollection vc = new VisualCollection(canvas);
            foreach (var graphic in graphics)
            {
                if (graphic != null && graphic.IsVisible)
                {
                    vc.Add(graphic.CreateGraphics());
                }
            }

            canvas.GraphicsList = vc;
        }

        /// <summary>
        /// Measures and arranges the canvas at the target size before setting Width and Height, so
        /// it has a render size without ever being shown.
        /// </summary>
        private DrawingCanvas InitCanvas(int pixelWidth, int pixelHeight)
        {
            if (pixelWidth == 0 && pixelHeight == 0)
            {
                return null;
            }

            DrawingCanvas canvas = new DrawingCanvas(true);
            var visibleSize = new Size(pixelWidth, pixelHeight);
            canvas.Measure(visibleSize);
            canvas.Arrange(new Rect(visibleSize));
            canvas.Width = pixelWidth;
            canvas.Height = pixelHeight;

            return canvas;
        }

        /// <summary>
        /// Public entry point that forwards its arguments unchanged to TransformShape.
        /// </summary>
        public void hardwareTransformShape(BitmapImage bitmapImage, ProjectSettings settings)
        {
            this.TransformShape(bitmapImage, settings);
        }

        /// <summary>
        /// Resets every element to the default MyColor, all four bytes zero.
        /// </summary>
        private void ClearData(WriteableBitmapLite.MyColor[,] colorData)
        {
            Array.Clear(colorData, 0, colorData.Length);
        }

        /// <summary>
        /// Converts through an in-memory BMP. A GDI+ Bitmap built from a stream depends on that
        /// stream, so a copy is made while the stream is still open. The caller owns and must
        /// dispose the returned copy.
        /// </summary>
        public static System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream))
                    return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Resamples the rendered picture to 512×512, maps it onto rings, and stores the ring image
        /// as PNG in tempData. The rings draw on a 256 radius whatever the source size, so
        /// Transform is handed the 512×512 rectangle for the hub too.
        /// </summary>
        public void TransformShape(BitmapImage bitmapImage, ProjectSettings settings)
        {
            // Start time for the DrawImage timing printed below.
            long startMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            MyColor[,] colorData = new MyColor[512, 512];
            int height = 512;
            int width = 512;
            // Example: a RotorPropeller to FullPropeller ratio of 0.25 gives a hub radius of 128 ×
            // 0.25 = 32 pixels.
            float hubRadius = (height / 2) * (settings.RotorPropeller / settings.FullPropeller);
            System.Drawing.Bitmap drawingBitmap = new System.Drawing.Bitmap(width, height);

            float ringThicknessX = (width / 2 - hubRadius) / settings.Rows;
            float ringThicknessY = (height / 2 - hubRadius) / settings.Rows;
            double avgRingThickness = Math.Sqrt(ringThicknessX * ringThicknessY);

            var graphics = System.Drawing.Graphics.FromImage(drawingBitmap);
            try
            {
                // Starting from transparent means transparent parts of the source are sampled with
                // zero alpha.
                graphics.Clear(System.Drawing.Color.Transparent);

                var container = graphics.BeginContainer();
                // Drawing into the full 512×512 rectangle scales the source, whatever its size, to
                // fill it exactly.
                var rect = new System.Drawing.Rectangle(0, 0, width, height);
                using (var source = BitmapImage2Bitmap(bitmapImage))
                    graphics.DrawImage(source, rect);
                graphics.EndContainer(container);
            }
            finally { graphics?.Dispose(); }
            long endMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            Console.WriteLine("DrawImage " + (endMs - startMs));

            // colorData[x, y] now mirrors the 512×512 bitmap, and getColorForFill samples from it.
            setColorDataFromBitmap(drawingBitmap, colorData);

            // Transform also fills rawData and rawDataReversed.
            var tempResult = Transform(bitmapImage, new System.Drawing.Rectangle(0, 0, width, height), settings, drawingBitmap, colorData);
            drawingBitmap.Dispose();

            BitmapEncoder transformedEncoder = new PngBitmapEncoder();
            transformedEncoder.Frames.Add(BitmapFrame.Create(tempResult));
            var transformedStream = new MemoryStream();
            transformedEncoder.Save(transformedStream);

            var transformedBitmapImage = new BitmapImage();
            transformedBitmapImage.BeginInit();
            transformedBitmapImage.StreamSource = transformedStream;
            // The ring image is decoded back at the incoming picture's Width and Height. These are
            // device-independent units, truncated to int, which match pixels at 96 DPI.
            transformedBitmapImage.DecodePixelWidth = (int)bitmapImage.Width;
            transformedBitmapImage.DecodePixelHeight = (int)bitmapImage.Height;
            transformedBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            transformedBitmapImage.EndInit();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // tempData ends up holding the resized ring image as PNG, replacing whatever it
                // held before.
                if (transformedBitmapImage != null && transformedBitmapImage.StreamSource != null)
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(transformedBitmapImage));
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    encoder.Save(memoryStream);
                    this.tempData = memoryStream.ToArray();                        
                }                    
            }

            ClearData(colorData);
        }

        /// <summary>
        /// Reads pixels row by row into colorData[x, y], where x is the column. It assumes a
        /// stride of exactly 512·4 bytes, which holds for the 32bpp 512-wide bitmap made in
        /// TransformShape. A 24bpp bitmap would fail on i + 3 and on the row wrap.
        /// </summary>
        private void setColorDataFromBitmap(System.Drawing.Bitmap bitmap, MyColor[,] colorData)
        {
            // Locking with the bitmap's own format, 32bpp ARGB for a new Bitmap(width, height),
            // gives bytes in memory order B, G, R, A, which the loop reads.
            var bmpData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            var bitsPerPixel = GetBitsPerPixel(bmpData.PixelFormat);

            var size = bmpData.Stride * bmpData.Height;
            var data = new byte[size];

            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, data, 0, size);

            int colorDataX = 0;
            int colorDataY = 0;
            // Example: at i = 2048 (512 pixels × 4 bytes), colorDataX has wrapped to 0 and
            // colorDataY is 1. The bound size − 1 still admits the last pixel, which starts at
            // size − 4.
            for (int i = 0; i < size - 1; i += bitsPerPixel / 8)
            {
                colorData[colorDataX, colorDataY] = new MyColor() { b = data[i], g = data[i + 1], r = data[i + 2], a = data[i + 3] };
                colorDataX++;
                if (colorDataX >= 512)
                {
                    colorDataY++;
                    colorDataX = 0;
                }
            }

            // The bytes were only read, even though the lock mode is ReadWrite.
            bitmap.UnlockBits(bmpData);

            return;

        }

        /// <summary>
        /// Maps GDI+ formats to bit depth. Any other format, including 16-bit and indexed ones,
        /// throws ArgumentException.
        /// </summary>
        public static byte GetBitsPerPixel(System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return (24);

                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return (32);

                default:
                    throw new ArgumentException("Only 24 and 32 bit images are supported");
            }
        }

        /// <summary>
        /// Side length of a regular n-gon inscribed in a circle of radius r, 2r·sin(π/n). Example:
        /// n = 6 and r = 256 give 2·256·0.5 = 256.
        /// </summary>
        private double getAFromPolygon(int n, int r)
        {
            return 2 * r * Math.Sin(Math.PI / n);
        }

        /// <summary>
        /// Returns 360/n degrees for the listed column counts: 512 → 0.703125, 256 → 1.40625, 18 →
        /// 20, 6 → 60. Any other count gets the 512-column angle.
        /// </summary>
        private double getAngleFromPolygon(int n)
        {
            switch (n)
            {
                case 512:
                    return 0.703125;
                case 256:
                    return 1.40625;
                case 18:
                    return 20d;
                case 6:
                    return 60;
                default:
                    return 0.703125;
            }
        }

        /// <summary>
        /// Draws the propeller view into a 512×512 image and, as a side effect, fills rawData and
        /// rawDataReversed. colorData must already hold the same picture sampled at 512×512. Rings
        /// start at radius 256 and shrink by step each time, down to about the hub radius, hubRadius.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap Transform(BitmapImage bitmapImage, System.Drawing.Rectangle drawRectangle, ProjectSettings projectSettings,System.Drawing.Bitmap bitmap, MyColor[,] colorData)
        {
            // The output is always 512×512, whatever drawRectangle says.
            WriteableBitmap wb = new WriteableBitmap(512, 512, 96, 96, PixelFormats.Pbgra32, null);
            float outerRadius = drawRectangle.Height / 2f;
            float hubRadius = outerRadius * (projectSettings.RotorPropeller / projectSettings.FullPropeller);
            Point center = new Point(drawRectangle.Left + drawRectangle.Width / 2, drawRectangle.Top + drawRectangle.Height / 2);
            // The image starts black, so gaps between quads and the area outside the outer ring
            // stay black.
            wb.FillRectangle(0, 0, 512, 511, System.Windows.Media.Colors.Black);

            // Angle in degrees that each quad spans.
            double uholPolygonu = getAngleFromPolygon(projectSettings.Columns);

            // Each ring is traced from its rightmost point: x = 256 + radius on the centre row y =
            // 256.
            double outerX = 512;
            double outerY = 256;

            double innerX = 512;
            double innerY = 256;

            // Colour per [ring, column], where ring 0 is the outermost.
            Color[,] rawDataFirst = new Color[projectSettings.Rows, projectSettings.Columns];

            int polygon = projectSettings.Columns;
            var ringRadius = 256;
            // Example: with hubRadius = 56 and 20 rows, step = round(200/20) = 10. Rounding can leave
            // the last ring slightly off the hub edge, and the hub fill drawn after the loop
            // covers that centre.
            int step = (int)Math.Round((256f - hubRadius) / projectSettings.Rows);
            for (int index = 0; index < projectSettings.Rows; index++)
            {
                // Example: ringRadius 256 and step 10 put the outer start at x 512 and the inner
                // start at x 502. ringRadius then becomes 246, which DrawOneCircle takes as the
                // inner radius, so the outer edge is 246 + 10 = 256.
                outerX = 256 + ringRadius;
                innerX = 256 + ringRadius - step;
                ringRadius -= step;
                DrawOneCircle(wb, outerX, outerY, innerX, innerY, uholPolygonu, polygon, ringRadius, step, projectSettings, index, rawDataFirst, false, null, colorData);
            }

            // The hub is covered in black; hubRadius is rounded to an int for both semi-axes.
            wb.FillEllipseCentered(Convert.ToInt32(center.X), Convert.ToInt32(center.Y), Convert.ToInt32(hubRadius), Convert.ToInt32(hubRadius), Colors.Black);

            // Turns the collected colours into the packed byte buffers.
            transformToCorrectRawData(rawDataFirst, projectSettings);

            return wb;
        }

        /// <summary>
        /// Same ring walk as Transform, but each quad takes its colour from convertedData[ring,
        /// column] instead of sampling, so it redraws ring data as an image. convertedData must be
        /// at least Rows × Columns. rawData is not touched, and no hub disc is drawn.
        /// </summary>
        public System.Windows.Media.Imaging.WriteableBitmap TransformBack(ProjectSettings projectSettings, Color[,] convertedData)
        {
            MyColor[,] colorData = new MyColor[512, 512];
            WriteableBitmap wb = new WriteableBitmap(512, 512, 96, 96, PixelFormats.Pbgra32, null);
            System.Drawing.Rectangle drawRectangle = new System.Drawing.Rectangle(0, 0, 512, 512);
            float outerRadius = 256;
            float hubRadius = outerRadius * (projectSettings.RotorPropeller / projectSettings.FullPropeller);
            Point center = new Point(drawRectangle.Left + drawRectangle.Width / 2, drawRectangle.Top + drawRectangle.Height / 2);
            wb.FillRectangle(0, 0, 512, 511, System.Windows.Media.Colors.Black);

            double uholPolygonu = getAngleFromPolygon(projectSettings.Columns);

            double outerX = 512;
            double outerY = 256;

            double innerX = 512;
            double innerY = 256;

            Color[,] rawDataFirst = new Color[projectSettings.Rows, projectSettings.Columns];

            int polygon = projectSettings.Columns;
            var ringRadius = 256;
            int step = (int)Math.Round((256f - hubRadius) / projectSettings.Rows);
            for (int index = 0; index < projectSettings.Rows; index++)
            {
                outerX = 256 + ringRadius;
                innerX = 256 + ringRadius - step;
                ringRadius -= step;
                DrawOneCircle(wb, outerX, outerY, innerX, innerY, uholPolygonu, polygon, ringRadius, step, projectSettings, index, rawDataFirst, true, convertedData, colorData);
            }

            return wb;
        }

        /// <summary>
        /// Turns the ring colours into per-column segments and packs them. It first transposes to
        /// [column, ring] with the ring order flipped, so index 0 is the innermost ring. It then
        /// reads columns backwards from a start column, wrapping past 0 to the last column.
        /// </summary>
        private void transformToCorrectRawData(Color[,] rawDataFirst, ProjectSettings projectSettings)
        {
            Color[,] transposed = new Color[projectSettings.Columns, projectSettings.Rows];
            Color[,] reordered = new Color[projectSettings.Columns, projectSettings.Rows];

            for (int i = 0; i < projectSettings.Rows; i++)
            {
                for (int j = 0; j < projectSettings.Columns; j++)
                {
                    transposed[j, projectSettings.Rows - i - 1] = rawDataFirst[i, j];
                }
            }

            // Example: with 18 columns, 18/360·270 = 13.5, which rounds up to 14. Output column 0
            // is source column 14, then 13 down to 0, then 17, 16 and 15.
            double startColumn = ((projectSettings.Columns) / (360f)) * 270f;
            int column = (int)(Math.Ceiling(startColumn));

            int outputColumn = 0;
            for (outputColumn = 0; outputColumn < projectSettings.Columns; outputColumn++)
            {
                for (int i = 0; i < projectSettings.Rows; i++)
                {
                    reordered[outputColumn, i] = transposed[column, i];
                }

                column--;
                if (column < 0)
                {
                    column = projectSettings.Columns - 1;
                }
            }

            transposed = null;

            // Concat rebuilds the array for each segment, so the cost grows with Columns squared.
            // The result length is Columns × BytesPerSegment.
            this.rawData = new byte[0];
            this.rawDataReversed = new byte[0];
            for (int startX = 0; startX < projectSettings.Columns; startX++)
            {
                // Forward pass: columns 0 to Columns − 1, packed with reverse = false.
                byte[] data = this.convertRawDataToBinary(projectSettings, getSegment(startX, reordered, projectSettings.Rows), false);
                this.rawData = this.rawData.Concat(data).ToArray();
            }

            for (int startX = projectSettings.Columns - 1; startX >= 0; startX--)
            {
                // The reverse pass walks columns from last to first and packs with reverse = true,
                // so rawDataReversed is not simply rawData read backwards.
                byte[] data = this.convertRawDataToBinary(projectSettings, getSegment(startX, reordered, projectSettings.Rows), true);
                this.rawDataReversed = this.rawDataReversed.Concat(data).ToArray();
            }
        }

        /// <summary>
        /// Copies one column's rows out of a [column, ring] array; rows must not exceed its second
        /// dimension.
        /// </summary>
        private Color[] getSegment(int segment, Color[,] rawData, int rows)
        {
            Color[] segmentData = new Color[rows];

            for (int i = 0; i < rows; i++)
            {
                segmentData[i] = rawData[segment, i];
            }

            return segmentData;
        }

        /// <summary>
        /// Spreads each pixel into three 0/1 values in R, G, B order, then packs eight values per
        /// byte into bitCount/8 bytes. The parameter bitCount is BytesPerSegment·8,
        /// and must be at least 3·rows and a multiple of 8. The forward pass puts the first values
        /// into the last byte. The reverse pass walks bits from the end but writes into bytes from
        /// the end as well. Both packings have bit i of a group at weight 2^i.
        /// </summary>
        private byte[] convertRawDataToBinary3Bpp(int rows, Color[] segmentData, int bitCount, bool reverse)
        {
            // First pass: one entry per colour bit, R, G, B for each pixel; tail entries beyond
            // 3·rows stay 0. Example: 4 rows fill 12 entries, and with bitCount 16 the last 4 stay
            // 0.
            var index = 0;
            byte[] data = new byte[bitCount];
            for (int i = 0; i < rows; i++)
            {
                data[index] = getValueFromColor(segmentData[i].R);
                data[index + 1] = getValueFromColor(segmentData[i].G);
                data[index + 2] = getValueFromColor(segmentData[i].B);
                index += 3;
            }

            // In both branches the output is written from the last byte downward.
            index = bitCount / 8;
            byte[] newData = new byte[bitCount / 8];

            if (reverse)
            {
                // Example with bitCount 16: i = 15 packs data[8..15] into newData[1], then i = 7
                // packs data[0..7] into newData[0], so groups keep their order.
                for (int i = bitCount - 1; i >= 0; i -= 8)
                {
                    byte value = 0;
                    if (data[i - 7] == 1)
                    {
                        value += 1;
                    }

                    if (data[i - 6] == 1)
                    {
                        value += 2;
                    }

                    if (data[i - 5] == 1)
                    {
                        value += 4;
                    }

                    if (data[i - 4] == 1)
                    {
                        value += 8;
                    }

                    if (data[i - 3] == 1)
                    {
                        value += 16;
                    }

                    if (data[i - 2] == 1)
                    {
                        value += 32;
                    }

                    if (data[i - 1] == 1)
                    {
                        value += 64;
                    }

                    if (data[i] == 1)
                    {
                        value += 128;
                    }

                    newData[index - 1] = value;
                    index--;
                }
            }
            else
            {
                // Example with bitCount 16: i = 0 packs data[0..7] into newData[1], then i = 8
                // packs data[8..15] into newData[0].
                for (int i = 0; i < bitCount; i += 8)
                {
                    byte value = 0;
                    if (data[i] == 1)
                    {
                        value += 1;
                    }

                    if (data[i + 1] == 1)
                    {
                        value += 2;
                    }

                    if (data[i + 2] == 1)
                    {
                        value += 4;
                    }

                    if (data[i + 3] == 1)
                    {
                        value += 8;
                    }

                    if (data[i + 4] == 1)
                    {
                        value += 16;
                    }

                    if (data[i + 5] == 1)
                    {
                        value += 32;
                    }

                    if (data[i + 6] == 1)
                    {
                        value += 64;
                    }

                    if (data[i + 7] == 1)
                    {
                        value += 128;
                    }

                    newData[index - 1] = value;
                    index--;
                }
            }

            return newData;
        }

        /// <summary>
        /// A channel above 127 counts as lit, as in get3BitColor, so the 16-bit colours, whose
        /// channels top out at 248, light too.
        /// </summary>
        private byte getValueFromColor(int color)
        {
            return (byte)(color > 127 ? 1 : 0);
        }

        /// <summary>
        /// Both listed formats and every other format use the same 3-bit packing, with bitCount =
        /// BytesPerSegment × 8. Example: BytesPerSegment 8 gives 64 bits, enough for 21 rows at 3
        /// bits each.
        /// </summary>
        private byte[] convertRawDataToBinary(ProjectSettings projectSettings, Color[] segmentData, bool reverse)
        {
            switch (projectSettings.ImageFormat)
            {
                case ImageDataFormat.ImageFormat3Bit2:
                    return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);
                case ImageDataFormat.ImageFormat3Bit:
                default:
                    return this.convertRawDataToBinary3Bpp(projectSettings.Rows, segmentData, projectSettings.Device.Platform.BytesPerSegment * 8, reverse);
            }
        }

        /// <summary>
        /// Paints one ring of Columns quads, walking round the circle by adding chord vectors. The
        /// ring's outer edge is at radius r + thickness and its inner edge at radius r, thickness
        /// being the ring thickness (step). Each quad's
        /// colour is stored at rawDataFirst[rawDataIndex, i - 1], so the array needs at least
        /// polygon columns.
        /// </summary>
        private void DrawOneCircle(WriteableBitmap writeableBitmap, double xFirst, double yFirst, double xSecond, double ySecond, double uholPolygonu, int polygon, int r, int thickness, ProjectSettings projectSettings, int rawDataIndex, Color[,] rawDataFirst, bool back, Color[,] convertedData, MyColor[,] colorData)
        {
            Point point1 = new Point(), point2 = new Point(), point3 = new Point(), point4 = new Point();
            double angle;
            for (int i = 1; i <= polygon; i++)
            {
                int[] polygonPoints = new int[10];
                // Chord direction for step i in degrees. Example: with 6 columns the first chord
                // is at 30°, so subtracting (a·sin, a·cos) moves mostly upward from the rightmost
                // point. The next is at 90° and moves straight left, so the walk goes
                // anticlockwise on screen.
                angle = ((i - 1) * uholPolygonu) + (uholPolygonu / 2);
                var rad = (Math.PI * angle) / 180;
                var tcos = Math.Cos(rad);
                var tsin = Math.Sin(rad);

                //2 point
                double outerDx = getAFromPolygon(polygon, r + thickness) * tsin;
                double outerDy = getAFromPolygon(polygon, r + thickness) * tcos;

                point1.X = xFirst;
                point1.Y = yFirst;
                xFirst = xFirst - outerDx;
                yFirst = yFirst - outerDy;
                point2.X = xFirst;
                point2.Y = yFirst;

                //4 point
                double innerDx = getAFromPolygon(polygon, r) * tsin;
                double innerDy = getAFromPolygon(polygon, r) * tcos;

                point3.X = xSecond;
                point3.Y = ySecond;
                xSecond = xSecond - innerDx;
                ySecond = ySecond - innerDy;
                point4.X = xSecond;
                point4.Y = ySecond;
            
                // In back mode the stored colour is used as it is. Otherwise the colour is sampled
                // and then reduced to the project's colour format.
                if (back)
                {
                    fillColor = convertedData[rawDataIndex, i - 1];
                }
                else
                {
                    fillColor = getColorForFill(colorData, point1, point2, point4, point3, lastColor);
                    fillColor = transformColor(fillColor, projectSettings);
                }

                rawDataFirst[rawDataIndex, i - 1] = fillColor;

                // The outline repeats the first point to close it, in the order outer start, outer
                // end, inner end, inner start.
                polygonPoints[0] = Convert.ToInt32(point1.X);
                polygonPoints[1] = Convert.ToInt32(point1.Y);

                polygonPoints[2] = Convert.ToInt32(point2.X);
                polygonPoints[3] = Convert.ToInt32(point2.Y);

                polygonPoints[4] = Convert.ToInt32(point4.X);               
                polygonPoints[5] = Convert.ToInt32(point4.Y);

                polygonPoints[6] = Convert.ToInt32(point3.X);                
                polygonPoints[7] = Convert.ToInt32(point3.Y);

                polygonPoints[8] = Convert.ToInt32(point1.X);
                polygonPoints[9] = Convert.ToInt32(point1.Y);

                writeableBitmap.FillPolygon(polygonPoints, fillColor);
                // Carried to the next quad and the next ring as the fallback for getColorForFill.
                lastColor = fillColor;
            }
        }

        /// <summary>
        /// Reduces a sampled colour to what the output format can show. ImageFormat2Bit and both
        /// 3-bit formats use the same per-channel threshold, ImageFormatGrey4bit uses
        /// get16BitColor, and unlisted formats pass through unchanged.
        /// </summary>
        private Color transformColor(Color fillColor, ProjectSettings projectSettings)
        {            
            switch (projectSettings.ImageFormat)
            {
                case ImageDataFormat.ImageFormat1Bit:
                    return get1BitColor(fillColor);
                case ImageDataFormat.ImageFormat3Bit2:
                    return get3BitColor(fillColor);
                case ImageDataFormat.ImageFormatGrey4bit:
                    return get16BitColor(fillColor);
                case ImageDataFormat.ImageFormat2Bit: // 2 bit
                    return get3BitColor(fillColor);
                case ImageDataFormat.ImageFormat3Bit: // 3 bit
                    return get3BitColor(fillColor);
                default:
                    return fillColor;
            }
        }

        /// <summary>
        /// Any non-zero channel gives white; only pure black stays black. Alpha is ignored and the
        /// result is opaque, so a fully transparent black sample becomes opaque black.
        /// </summary>
        private Color get1BitColor(Color fullColor)
        {
            byte red = 0, green = 0, blue = 0;
            if (fullColor.R != 0 || fullColor.G != 0 || fullColor.B != 0)
            {
                red = 255;
                green = 255;
                blue = 255;
            }

            return Color.FromRgb(red, green, blue);
        }

        /// <summary>
        /// Scales each channel to 5 bits and shifts it left by 3, giving 0–248 in steps of 8.
        /// Example: R = 200 gives 200·31/255 = 24 by integer division, and 24 &lt;&lt; 3 = 192. The
        /// result is opaque whatever the input alpha.
        /// </summary>
        private Color get16BitColor(Color fullColor)
        {
            byte[] values = new byte[4];
            values[0] = (byte)((fullColor.A * 31) / 255);
            values[1] = (byte)((fullColor.R * 31) / 255);
            values[2] = (byte)((fullColor.G * 31) / 255);
            values[3] = (byte)((fullColor.B * 31) / 255);

            values[1] = (byte)(values[1] << 3);
            values[2] = (byte)(values[2] << 3);
            values[3] = (byte)(values[3] << 3);
            return Color.FromArgb(255, values[1], values[2], values[3]);
        }

        /// <summary>
        /// Thresholds each channel: 128 and above becomes 255, anything lower becomes 0. This gives
        /// eight possible opaque colours, and alpha is dropped.
        /// </summary>
        private Color get3BitColor(Color fullColor)
        {
            var red = fullColor.R > 127 ? 255 : 0;
            var green = fullColor.G > 127 ? 255 : 0;
            var blue = fullColor.B > 127 ? 255 : 0;
            return Color.FromRgb((byte)red, (byte)green, (byte)blue);
        }

        /// <summary>
        /// Returns the most frequent sampled colour among pixels whose centres lie inside the quad.
        /// It falls back to lastColor when none do, which happens for thin inner rings. The caller
        /// passes the vertices in the drawing order 1, 2, 4, 3, so the pixels counted are those of
        /// the drawn quad.
        /// </summary>
        private Color getColorForFill(MyColor[,] colorData, Point point1, Point point2, Point point3, Point point4, Color lastColor)
        {
            // The histogram and vertex arrays are instance fields reused for every quad.
            colorList.Clear();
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

            // The bounding box is rounded inward to whole pixel coordinates. A quad thinner than a
            // pixel can end with xMin > xMax and yield no samples.
            int xMin = (int)Math.Ceiling(vertx.Min());
            int yMin = (int)Math.Ceiling(verty.Min());
            int xMax = (int)Math.Floor(vertx.Max());
            int yMax = (int)Math.Floor(verty.Max());

          
            // Locks on the colorData array itself, which serializes callers that share that array.
            lock (colorData)
            {
                for (int checkCoordinateX = xMin; checkCoordinateX <= xMax; checkCoordinateX++)
                {
                    for (int checkCoordinateY = yMin; checkCoordinateY <= yMax; checkCoordinateY++)
                    {
                        if (isInPoly(4, vertx, verty, checkCoordinateX, checkCoordinateY))
                        {
                            // Sampling is shifted up and left by one pixel and clamped at 0. No
                            // upper clamp exists, so xMax or yMax above 512 would index past
                            // colorData.
                            x = checkCoordinateX - 1;
                            y = checkCoordinateY - 1;
                            if (x < 0)
                            {
                                x = 0;
                            }
                            if (y < 0)
                            {
                                y = 0;
                            }
                            if (colorList.ContainsKey(colorData[x, y]))
                            {
                                var count = colorList[colorData[x, y]];
                                colorList[colorData[x, y]] = count + 1;
                            }
                            else
                            {
                                colorList.Add(colorData[x, y], 1);
                            }
                        }
                    }
                }
            }

            // Sorted by ascending count. Neither dictionary order nor List.Sort fixes the order of
            // ties, so any of several equally frequent colours may win.
            this.sortedList = colorList.ToList<System.Collections.Generic.KeyValuePair<MyColor, int>>();
            this.sortedList.Sort(delegate (System.Collections.Generic.KeyValuePair<MyColor, int> firstPair, System.Collections.Generic.KeyValuePair<MyColor, int> nextPair)
            {
                return firstPair.Value.CompareTo(nextPair.Value);
            });

            if (sortedList.Count == 0)
            {
                return lastColor;
            }
            // The last entry has the highest count; its alpha is carried over from the sample.
            var tempColor = sortedList.ElementAt(sortedList.Count() - 1).Key;
            return Color.FromArgb(tempColor.a, tempColor.r, tempColor.g, tempColor.b);
        }

        /// <summary>
        /// Even-odd ray test: counts the quad edges crossed by a horizontal ray running right from
        /// the point, and an odd count means inside. Only edges whose ends straddle testy are
        /// tested, which also keeps the division off horizontal edges. Example: for the square
        /// (0,0), (10,0), (10,10), (0,10) and point (5,5), only the edge at x 10 qualifies, so the
        /// result is true.
        /// </summary>
        private bool isInPoly(int nvert, double[] vertx, double[] verty, double testx, double testy)
        {

            int i = 0, j = 0;
            bool c = false;
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                if (((verty[i] > testy) != (verty[j] > testy)) &&
                (testx < (vertx[j] - vertx[i]) * (testy - verty[i]) / (verty[j] - verty[i]) + vertx[i]))
                    c = !c;
            }

            return c;
        }

        /// <summary>
        /// After disposal the vertex arrays are null too, so the instance cannot run a transform
        /// again.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Second and later calls do nothing because of the disposed flag. Writing image directly
        /// skips the Image change notification.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.image = null;
                    this.rawData = null;
                    this.rawDataReversed = null;
                    this.tempData = null;
                    this.vertx = null;
                    this.verty = null;
                }

                this.disposed = true;
            }
        }
    }
}
