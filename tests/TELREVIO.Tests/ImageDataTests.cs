/*
 * Exercises ImageData on 1bpp images: pixel writes with and without BeginUpdate/EndUpdate, a
 * 90-degree rotation, Negative, thumbnails, and Save/Load through a MemoryStream. Each pixel is
 * expected to read back as pure black or white. Mismatched sizes have to be refused both by the
 * constructor and by Load.
 */
using System;
using System.Drawing;
using System.IO;
using TELREVIO.Core;
using Xunit;

namespace TELREVIO.Tests
{
    public class ImageDataTests
    {
        /// <summary>
        /// Colors are compared as ARGB ints because Color equality also compares name state, so
        /// Color.Black would not equal a color built from the same ARGB value.
        /// </summary>
        private static readonly int Black = Color.Black.ToArgb();
        private static readonly int White = Color.White.ToArgb();

        [Fact]
        public void PixelsRotateThumbnailAndSaveLoad()
        {
            var image = new ImageData(512, 64, ImageDataFormat.Format1bpp);
            Assert.True(image.IsEmpty);
            image.BeginUpdate();
            image[3, 5] = Color.Red;
            image[3, 6] = Color.White;
            image.EndUpdate();
            Assert.False(image.IsEmpty);
            // The red pixel written on a 1bpp image is expected to read back as black.
            Assert.Equal(Black, image[3, 5].ToArgb());
            Assert.Equal(White, image[3, 6].ToArgb());

            // On 512 columns a 90-degree rotation moves (3,5) to (131,5), a shift of 128, which is
            // a quarter of the width. The narrow test shifts a 256-wide image by 64.
            image.Rotate(90);
            Assert.Equal(Black, image[3 + 128, 5].ToArgb());
            Assert.Equal(White, image[3, 5].ToArgb());

            // An all-black ring hides the light blue of an empty thumbnail.
            image.Negative();
            Assert.Equal(new Size(ImageData.THUMBNAIL_SIZE, ImageData.THUMBNAIL_SIZE), image.Thumbnail.Size);
            Assert.Equal(Black, ((Bitmap)image.Thumbnail).GetPixel(24, 4).ToArgb());
            Assert.Equal(Color.LightSkyBlue.ToArgb(), ((Bitmap)ImageData.EmptyThumbnail).GetPixel(24, 4).ToArgb());

            // The stream is rewound before Load because Save leaves the position at the end.
            var stream = new MemoryStream();
            image.Save(stream);
            stream.Position = 0;
            // The copy has to match the saved size; WrongSizesAreRefused shows that a 256-wide
            // image rejects a 512-wide stream.
            var copy = new ImageData(512, 64, ImageDataFormat.Format1bpp);
            copy.Load(stream);
            Assert.False(copy.IsEmpty);
            Assert.Equal(White, copy[3 + 128, 5].ToArgb());
            Assert.Equal(Black, copy[3, 5].ToArgb());
            Assert.Equal(Black, ((Bitmap)copy.Thumbnail).GetPixel(24, 4).ToArgb());
        }

        [Fact]
        public void NarrowNegativeAndUnbufferedImagesRotateAndSurviveSaveLoad()
        {
            var image = new ImageData(256, 64, ImageDataFormat.Format1bpp);
            // Negative alone is enough to make a fresh image count as non-empty.
            image.Negative();
            Assert.False(image.IsEmpty);
            image.BeginUpdate();
            image[0, 0] = Color.White;
            image.EndUpdate();
            image.Rotate(90);
            Assert.Equal(White, image[64, 0].ToArgb());
            Assert.Equal(Black, image[0, 0].ToArgb());

            var plain = new ImageData(512, 64, ImageDataFormat.Format1bpp);
            // plain is written without BeginUpdate, so the Save/Load loop covers both the buffered
            // and the unbuffered path.
            plain[1, 1] = Color.Black;
            foreach (var original in new[] { image, plain })
            {
                var stream = new MemoryStream();
                original.Save(stream);
                stream.Position = 0;
                var copy = new ImageData(original.Size.Width, 64, ImageDataFormat.Format1bpp);
                copy.Load(stream);
                // Export data is compared rather than single pixels, so every pixel of each image
                // is checked after the round trip.
                Assert.Equal(original.GetExportData(0, false), copy.GetExportData(0, false));
            }
        }

        [Fact]
        public void WrongSizesAreRefused()
        {
            // A width of 100 is rejected with ArgumentException, while 256 and 512 are accepted.
            Assert.Throws<ArgumentException>(() => new ImageData(100, 64, ImageDataFormat.Format1bpp));

            var stream = new MemoryStream();
            new ImageData(512, 64, ImageDataFormat.Format1bpp).Save(stream);
            stream.Position = 0;
            Assert.Throws<InvalidDataException>(() => new ImageData(256, 64, ImageDataFormat.Format1bpp).Load(stream));
        }
    }
}
