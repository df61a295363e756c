/*
 * Holds a round LED picture as a bit buffer, eight bytes of LED bits per sector, and keeps a 48 by
 * 48 preview bitmap of it in step. Pixels are read and written through the sector/LED indexer.
 * Wrapping edits in BeginUpdate/EndUpdate makes EndUpdate redraw the preview and raise a "Data"
 * property change. Save and Load stream a 32-byte header; for non-empty images the raw bits and
 * the preview as PNG follow, in that order. Rotate, Clear, Negative and SetImportData change the
 * buffer and redraw the preview directly, and the static Draw paints any image as concentric rings
 * of pie slices.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using TELREVIO.Entities;
using TELREVIO.Core;
using TELREVIO.Manager.Entities;
using TELREVIO.Manager.Utils;

namespace TELREVIO.Core
{
    public class ImageData : BaseObject
    {
        /// <summary>
        /// LEDs per sector that the buffer is sized for; 64 bits make the 8 bytes per sector held
        /// in heightBytes.
        /// </summary>
        private const int HEIGHT = 64;

        public const int THUMBNAIL_SIZE = 48;


        /// <summary>
        /// Written as the first four header bytes by Save; Load reads the same count back and skips
        /// it.
        /// </summary>
        private readonly static char[] HEADER_START = new char[] { 'I', 'M', 'G', '%' };

        /// <summary>
        /// Sector-major bit buffer: sector s owns bytes s*8 to s*8+7, so a 512-wide image takes
        /// 512*64/8 = 4096 bytes. A set bit is a black LED.
        /// </summary>
        private byte[] data;
        private Image thumbnail;

        private ImageDataFormat format;
        private Size size;
        private int heightBytes;
        private static Image emptyThumbnail;
        /// <summary>
        /// Stays true until a pixel is set or data is loaded or imported. An empty image saves only
        /// its header and draws without slices.
        /// </summary>
        private bool isEmpty = true;

        public Image Thumbnail
        {
            get
            {
                // Each instance clones the shared blank preview on first use, so UpdateThumbnail
                // draws into its own copy and leaves the shared one untouched.
                return thumbnail ?? (thumbnail = (Image)EmptyThumbnail.Clone());
            }
        }

        public Size Size
        {
            get
            {
                return size;
            }
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
        }

        public ImageData(int width, int height, ImageDataFormat format)
        {
            // Both sides must be multiples of 8, e.g. 512 x 64; anything else throws before any
            // field is set.
            if (width % 8 != 0)
            {
                throw new ArgumentException("width must be multiplier of 8");
            }
            if (height % 8 != 0)
            {
                throw new ArgumentException("height must be multiplier of 8");
            }
            this.size = new Size(width, height);
            this.format = format;
            // Only the 1-bit format has a buffer layout; any other value throws here, so the later
            // switches on format only meet Format1bpp.
            switch (this.format)
            {
                case ImageDataFormat.Format1bpp:
                    this.data = new byte[width * HEIGHT / 8];
                    this.heightBytes = 8;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public Color this[int sector, int led]
        {
            get
            {
                Color result = Color.Empty;
                switch (format)
                {
                    case ImageDataFormat.Format1bpp:
                        {
                            // LED 0 sits in the last byte of its sector at bit 0. For sector 2,
                            // LED 10, the byte is 2*8 + (7 - 1) = 22 and the mask is 1 << 2 = 4.
                            int ledShift = led % 8; // reverse order
                            int byteIndex = sector * heightBytes + (7 - (led / 8));
                            byte dataByte = this.data[byteIndex];
                            byte mask = (byte)(1 << ledShift);
                            result = (dataByte & mask) == 0 ? Color.White : Color.Black;
                        }
                        break;
                    default:
                        break;
                }
                return result;
            }
            set
            {
                switch (format)
                {
                    case ImageDataFormat.Format1bpp:
                        {
                            int ledShift = led % 8; // reverse order
                            int byteIndex = sector * heightBytes + (7 - (led / 8));
                            byte mask = (byte)(1 << ledShift);
                            // Only exact White, compared by ARGB, clears the bit. Every other
                            // colour, Color.Empty included, sets it and so reads back as Black.
                            if (value.ToArgb() == Color.White.ToArgb())
                            {
                                this.data[byteIndex] = (byte)(this.data[byteIndex] & (mask ^ 0xFF));
                            }
                            else
                            {
                                this.data[byteIndex] = (byte)(this.data[byteIndex] | mask);
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Every write marks the image non-empty, even a write of White. The change is only
                // recorded for EndUpdate while a BeginUpdate batch is open.
                isEmpty = false;
                if (updating)
                {
                    updated = true;
                }
            }
        }

        internal void Save(Stream s)
        {
            // The preview is encoded into a fixed 8 KB array. A MemoryStream over an array cannot
            // grow, so the PNG must fit 0x2000 bytes, and its length must also fit a short.
            byte[] tempBuffer = new byte[0x2000];
            MemoryStream ms = new MemoryStream(tempBuffer);
            this.Thumbnail.Save(ms, ImageFormat.Png);
            short imageLength = (short)ms.Position;
            // Header layout: 4 marker bytes, width and height as Int32, a format byte, the empty
            // flag and the PNG length as Int16. That is 16 bytes, and the rest of the 32 stay
            // zero.
            byte[] header = new byte[32];
            MemoryStream headerStream = new MemoryStream(header);
            BinaryWriter bw = new BinaryWriter(headerStream);
            bw.Write(HEADER_START);
            bw.Write(size.Width);
            bw.Write(size.Height);
            bw.Write((byte)format);
            bw.Write(isEmpty ? (byte)1 : (byte)0);
            bw.Write(imageLength);
            s.Write(header, 0, header.Length);
            if (!isEmpty)
            {
                s.Write(data, 0, data.Length);
                s.Write(tempBuffer, 0, imageLength);
            }
        }

        internal void Load(Stream s)
        {
            byte[] header = new byte[32];
            // Reads back what Save wrote, in the same order: the header, then the bits through
            // LoadData, then imageLength PNG bytes.
            s.Read(header, 0, header.Length);
            MemoryStream headerStream = new MemoryStream(header);
            BinaryReader br = new BinaryReader(headerStream);
            br.ReadChars(HEADER_START.Length);
            int width = br.ReadInt32();
            int height = br.ReadInt32();
            ImageDataFormat format = (ImageDataFormat)br.ReadByte();
            // Data is accepted only into an instance already built with the same width, height and
            // format; otherwise it throws before any field changes.
            if (width != size.Width || height != size.Height || format != this.format)
            {
                throw new InvalidDataException();
            }
            this.isEmpty = br.ReadByte() > 0;
            short imageLength = br.ReadInt16();
            // When the stored flag says empty, neither the buffer nor the preview is touched, so
            // they keep what this instance already held.
            if (!isEmpty)
            {
                this.LoadData(s);
                byte[] imageBuffer = new byte[imageLength];
                s.Read(imageBuffer, 0, imageBuffer.Length);
                MemoryStream ms = new MemoryStream(imageBuffer);
                this.thumbnail = Image.FromStream(ms);
            }
        }

        internal void LoadData(Stream s)
        {
            // The stream must supply data.Length bytes in the sector layout; WriteData writes
            // exactly these bytes, with no header.
            s.Read(data, 0, data.Length);
            isEmpty = false;
        }

        internal void WriteData(Stream s)
        {
            s.Write(this.data, 0, this.data.Length);
        }

        public void Draw(Graphics g, Rectangle bounds, ProjectSettings projectSettings)
        {
            ImageData.Draw(g, this, bounds, projectSettings);
        }

        public void DrawThumbnail(Graphics g, Rectangle bounds, ProjectSettings projectSettings)
        {
            ImageData.Draw(g, this, bounds, projectSettings, true);
        }

        public static void Draw(Graphics g, ImageData image,  Rectangle bounds, ProjectSettings projectSettings)
        {
            ImageData.Draw(g, image, bounds, projectSettings, false);
        }

        /// <summary>
        /// Rows rings fill drawRectangle, and the outermost ring shows the highest LED index. Each
        /// ring is split into Columns slices of 360 / Columns degrees.
        /// </summary>
        public static void Draw(Graphics g, ImageData image, Rectangle drawRectangle, ProjectSettings projectSettings, bool thumbnail)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            float fullRad = drawRectangle.Height / 2.0f;
            float hubRad = fullRad * (projectSettings.RotorPropeller / projectSettings.FullPropeller);
            
            PointF cp = new PointF(drawRectangle.Left + drawRectangle.Width / 2, drawRectangle.Top + drawRectangle.Height / 2);
            // Rings share the band between the hub and the outer edge equally; e.g. width 100, a
            // hub radius of 10 and 8 rows give rings (50 - 10) / 8 = 5 pixels wide.
            float ringWidth = ((drawRectangle.Width / 2.0f - hubRad) / projectSettings.Rows);
            RectangleF r = new RectangleF(drawRectangle.X, drawRectangle.Y, drawRectangle.Width, drawRectangle.Height);

            g.FillEllipse(thumbnail ? Brushes.LightSkyBlue : Brushes.White, r);
            float columnAngle = 360.0f / projectSettings.Columns;
            if (!image.IsEmpty)
            {
                GraphicsContainer cont = g.BeginContainer();
                for (int i = projectSettings.Rows - 1; i >= 0; i--)
                {
                    Matrix rawRotate = new Matrix();

                    // The whole drawing is turned 90 degrees about the centre before slices are
                    // placed; the same transform is set again on every ring.
                    rawRotate.RotateAt(90, cp);

                    g.Transform = rawRotate;
                    rawRotate.Dispose();

                    Rectangle round = Extensions.Round(r);

                    // Reduction equals color method:
                    Color previous = image[0, i];
                    // Adjacent sectors of equal colour are merged into one slice. With 4 columns
                    // coloured W W B B, the loop draws a white slice from 0 degrees with a
                    // 180-degree sweep at j = 2. The tail step below then draws the black half
                    // from 180.
                    int runLength = 0;
                    for (int j = 0; j < projectSettings.Columns; j++)
                    {
                        Color current = image[j, i];
                        if (current != previous)
                        {
                            g.FillPie(previous.GetSolidBrush(),
                                round, (j-runLength) * columnAngle, runLength * columnAngle);
                            previous = current;                            
                            runLength = 1;
                        }
                        else
                        {
                            runLength++;
                        }
                    }
                    
                    // The last run is never closed inside the loop, so it is drawn here.
                    if (runLength > 0)
                    {
                        g.FillPie(previous.GetSolidBrush(),
                               round, (projectSettings.Columns-runLength) * columnAngle, runLength * columnAngle);
                    }
                    
                    // Each ring is drawn as full pies, and the next, smaller ring paints over its
                    // centre, which leaves a visible band of ringWidth.
                    r.Inflate(-ringWidth, -ringWidth);
                }
                g.EndContainer(cont);
            }
            else
            {
                // Empty images skip the slices but shrink to the same hub size, so the white hub
                // matches a filled image and the background stays visible around it.
                r.Inflate(-projectSettings.Rows * ringWidth, -projectSettings.Rows * ringWidth);
            }
            g.FillEllipse(Brushes.White, r);
        }

        public static Image EmptyThumbnail
        {
            get
            {
                // Built once and cached. The blank image gets its bitmap before UpdateThumbnail;
                // otherwise its Thumbnail getter would call back into this property while
                // emptyThumbnail is still null and recurse.
                if (emptyThumbnail == null)
                {
                    ImageData image = new ImageData(512, HEIGHT, ImageDataFormat.Format1bpp);
                    image.thumbnail = new Bitmap(THUMBNAIL_SIZE, THUMBNAIL_SIZE);
                    image.UpdateThumbnail();
                    emptyThumbnail = image.Thumbnail;
                }
                return emptyThumbnail;
            }
        }

        /// <summary>
        /// Set by the indexer only while updating is true; EndUpdate reads it and resets it.
        /// </summary>
        private bool updated;
        private bool updating;

        public void BeginUpdate()
        {
            updating = true;
        }

        internal event ImageUpdatedHandler ImageUpdated;

        /// <summary>
        /// The preview is redrawn and "Data" raised only if a pixel was written since BeginUpdate.
        /// Pixels written outside a batch do not reach the preview until something redraws it.
        /// </summary>
        public void EndUpdate()
        {
            updating = false;
            if (updated)
            {
                UpdateThumbnail();
                OnPropertyChanged("Data");
            }
            updated = false;
        }

        internal void UpdateThumbnail()
        {
            using (Graphics g = Graphics.FromImage(this.Thumbnail))
            {
                ProjectSettings tSetting = new ProjectSettings(this);
                DrawThumbnail(g, new Rectangle(0, 0, THUMBNAIL_SIZE, THUMBNAIL_SIZE), tSetting);
            }
        }

        public void Rotate(float angle)
        {
            // Turns the angle into whole sectors; e.g. 90° on width 512 gives 128. The count must
            // stay inside (-width, width) or RotateBytes throws.
            int lineCount = (int)Math.Floor(angle / 360.0f * this.Size.Width);
            this.data = RotateBytes(this.data, this.heightBytes, lineCount);
            this.UpdateThumbnail();
        }

        /// <summary>
        /// Reverses the order of whole lines but keeps the bytes inside each line: lines A, B, C of
        /// 8 bytes come out as C, B, A.
        /// </summary>
        public static byte[] ReverseBytes(byte[] input, int lineWidth)
        {
            if (input.Length % lineWidth != 0)
            {
                throw new ArgumentException("invalid line width");
            }
            int lineCount = input.Length / lineWidth;
            byte[] output = new byte[input.Length];
            for (int i = 0; i < lineCount; i++)
            {
                Array.Copy(input, i * lineWidth, output, output.Length - (i + 1) * lineWidth, lineWidth);
            }
            return output;
        }

        /// <summary>
        /// Shifts lines cyclically by lineCount; a positive count moves data towards higher
        /// offsets; e.g. 512 lines of 8 bytes for an image 512 sectors wide.
        /// </summary>
        public static byte[] RotateBytes(byte[] input, int lineWidth, int lineCount)
        {
            byte[] output = new byte[input.Length];
            if (input.Length % lineWidth != 0)
            {
                throw new ArgumentException("invalid line width");
            }
            int lineNumber = input.Length / lineWidth;
            // The shift must lie strictly between -lineNumber and lineNumber; a full turn either
            // way is rejected rather than wrapped.
            if (lineCount <= -lineNumber || lineCount >= lineNumber)
            {
                throw new ArgumentException("invalid line count");
            }
            if (lineCount >= 0)
            {
                Array.Copy(input, 0, output, lineCount * lineWidth, (lineNumber - lineCount) * lineWidth);
                Array.Copy(input, (lineNumber - lineCount) * lineWidth, output, 0, lineCount * lineWidth);
            }
            else
            {
                Array.Copy(input, 0, output, (lineNumber + lineCount) * lineWidth, (-lineCount) * lineWidth);
                Array.Copy(input, (-lineCount) * lineWidth, output, 0, (lineNumber + lineCount) * lineWidth);
            }
            return output;
        }

        public byte[] GetExportData(int shiftAngle, bool reverseOrder)
        {
            // shiftAngle is used directly as a sector count. Export rotates then reverses, and
            // SetImportData reverses then rotates the other way, so an import with the same
            // arguments restores the exported buffer.
            byte[] exportData = ImageData.RotateBytes(this.data, this.heightBytes, reverseOrder ? shiftAngle : -shiftAngle);
            if (reverseOrder)
            {
                exportData = ReverseBytes(exportData, this.heightBytes);
            }
            return exportData;
        }

        public void SetImportData(byte[] input, int shiftAngle, bool reverseOrder)
        {
            this.data = reverseOrder ? ReverseBytes(input, this.heightBytes) : input;
            this.data = RotateBytes(this.data, this.heightBytes, reverseOrder ? -shiftAngle : shiftAngle);
            // The image is marked non-empty and redrawn, even when every imported bit is clear.
            this.isEmpty = false;
            this.UpdateThumbnail();
        }

        public void Clear()
        {
            switch (this.format)
            {
                case ImageDataFormat.Format1bpp:
                    for (int i = 0; i < this.data.Length; i++)
                    {
                        this.data[i] = 0;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // With every bit clear, every LED is white, so the image is flagged empty again: Save
            // writes only its header and Draw skips the slices.
            this.isEmpty = true;
            this.UpdateThumbnail();
        }

        public void Negative()
        {
            switch (this.format)
            {
                case ImageDataFormat.Format1bpp:
                    for (int i = 0; i < this.data.Length; i++)
                    {
                        // Inverting every bit swaps black and white; an empty image turns black,
                        // so it is no longer empty.
                        this.data[i] = (byte)~(this.data[i]);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            this.isEmpty = false;
            this.UpdateThumbnail();
        }
    }
}
