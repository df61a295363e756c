namespace TELREVIO.Core
{
    /// <summary>
    /// The pixel formats an image can use, named by bits per pixel. The drawing library's names
    /// stand for the same values.
    /// </summary>
    public enum ImageDataFormat
    {
        Format1bpp,
        Format3bpp,
        Format15bpp,
        Format24bpp,
        Format32bpp,
        DISPLAY_8_BIT = Format1bpp,
        ImageFormat1Bit = Format1bpp,
        IMAGE_03_BIT = Format3bpp,
        ImageFormat3Bit = Format3bpp,
        IMAGE_16_BIT = Format15bpp,
        ImageFormatGrey4bit = Format15bpp,
        IMAGE_24_BIT = Format24bpp,
        ImageFormat3Bit2 = Format24bpp,
        IMAGE_01_BIT = Format32bpp,
        ImageFormat2Bit = Format32bpp
    }
}
