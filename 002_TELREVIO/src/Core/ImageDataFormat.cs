namespace TELREVIO.Core
{
    /// <summary>
    /// The pixel formats an image can use, named by bits per pixel.
    /// </summary>
    public enum ImageDataFormat
    {
        Format1bpp,
        Format3bpp,
        Format15bpp,
        Format24bpp,
        Format32bpp
    }
}
