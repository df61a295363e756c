using TELREVIO.Core;
using Xunit;
namespace TELREVIO.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Crc() { Assert.Equal(0x29B1, RS232Device.CRC16(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9)); Assert.Equal(0xCBF43926u, RS232Device.CRC32(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9)); }
        [Fact]
        public void Drawing() { var img = new ImageData(512, 64, ImageDataFormat.Format1bpp); img[3,5] = System.Drawing.Color.Black; Assert.Equal(System.Drawing.Color.Black.ToArgb(), img[3,5].ToArgb()); img.Rotate(90); Assert.NotNull(ImageData.EmptyThumbnail); }
    }
}
