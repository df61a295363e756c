namespace DrawToolsLib.ImageManagment
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;

    /// <summary>
    /// Describes one project image: its content hash (the key of ImageManager.Images, so equal
    /// content is stored once), its entry name under "images/" in the project file, the file it
    /// came from, whether it is already written into the project file, and the frames using it.
    /// </summary>
    public class ImageReference
    {
        /// <summary>
        /// Ids of the frames that use the image, each once.
        /// </summary>
        private List<long> frames;

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public ImageReference()
        {
            frames = new List<long>();
        }

        /// <summary>
        /// A reference to the image file at imagePath, used by the frame frameId and not yet
        /// saved in the project. The name is the hash with the file's extension.
        /// </summary>
        public ImageReference(string imagePath, long frameId)
            : this()
        {
            using (FileStream stream = File.OpenRead(imagePath))
            using (MD5 md5 = MD5.Create())
            {
                MD5HashValue = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
            Name = MD5HashValue + Path.GetExtension(imagePath).ToLowerInvariant();
            ImagePath = imagePath;
            IsSaved = false;
            AddFrame(frameId);
        }

        /// <summary>
        /// MD5 hash of the image file content, in hexadecimal.
        /// </summary>
        public string MD5HashValue { get; set; }

        /// <summary>
        /// Entry name of the image under "images/" in the project file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The file the image was loaded from.
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// True when the image is written into the project file.
        /// </summary>
        public bool IsSaved { get; set; }

        [XmlArray("Frames")]
        [XmlArrayItem("Frame")]
        public List<long> Frames
        {
            get { return frames; }
            set { frames = value; }
        }

        public void AddFrame(long frameId)
        {
            if (!frames.Contains(frameId))
            {
                frames.Add(frameId);
            }
        }

        public void RemoveFrame(long frameId)
        {
            frames.Remove(frameId);
        }

        /// <summary>
        /// Number of frames using the image.
        /// </summary>
        public int GetReferenceCount()
        {
            return frames.Count;
        }

        /// <summary>
        /// Takes over the state of another reference to the same image.
        /// </summary>
        public void SetValues(ImageReference imageReference)
        {
            MD5HashValue = imageReference.MD5HashValue;
            Name = imageReference.Name;
            ImagePath = imageReference.ImagePath;
            IsSaved = imageReference.IsSaved;
            frames = new List<long>(imageReference.frames);
        }

        /// <summary>
        /// The encoder of the image's format, after the extension of its name; PNG when the
        /// extension names no other format.
        /// </summary>
        public BitmapEncoder GetEncoder()
        {
            switch (Path.GetExtension(Name).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return new JpegBitmapEncoder();
                case ".gif":
                    return new GifBitmapEncoder();
                case ".bmp":
                    return new BmpBitmapEncoder();
                case ".tif":
                case ".tiff":
                    return new TiffBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
