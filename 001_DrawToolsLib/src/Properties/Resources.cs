using System.IO;
using System.Reflection;

namespace DrawToolsLib.Properties
{
    /// <summary>
    /// The images the library carries, embedded next to this file: the tool cursors (.cur files,
    /// a plain cross as placeholder for each) and the placeholder picture of a new thumbnail.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Pencil
        {
            get { return GetBytes("Pencil.cur"); }
        }

        internal static byte[] Rectangle
        {
            get { return GetBytes("Rectangle.cur"); }
        }

        internal static byte[] Picture
        {
            get { return GetBytes("Picture.cur"); }
        }

        internal static byte[] PolyHandle
        {
            get { return GetBytes("PolyHandle.cur"); }
        }

        /// <summary>
        /// A new bitmap on each call; it keeps its own copy of the data.
        /// </summary>
        internal static System.Drawing.Bitmap Frame
        {
            get { return new System.Drawing.Bitmap(new MemoryStream(GetBytes("Frame.png"))); }
        }

        private static byte[] GetBytes(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DrawToolsLib.Properties." + name))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
