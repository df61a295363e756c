/*
 * Holds a bitmap together with a PNG byte copy of it, so the image can be saved and copied. The
 * bitmap field is excluded from binary serialization, and only the byte field is carried.
 * DeserializeImage must be called afterwards to rebuild the bitmap. Reading LargeImageSerialized
 * encodes the current bitmap to PNG, and setting it decodes bytes back into a new bitmap. Each
 * public path that converts bytes catches exceptions, shows them in a message box and carries on.
 */
using TELREVIO.Core;
using TELREVIO.Manager.Entities;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DrawToolsLib.ImageManagment
{
    [Serializable]
    public class DuplicableImage : BaseObject
    {
        [field: NonSerialized]
        private BitmapImage bitmapImage;
        /// <summary>
        /// This field changes only through the LargeImageSerialized getter and setter. Setting
        /// BitmapImage or calling LoadImage leaves it holding older bytes until the getter is read
        /// again.
        /// </summary>
        private byte[] largeImageSerialized;

        [System.Xml.Serialization.XmlIgnore]
        public BitmapImage BitmapImage
        {
            get { return bitmapImage; }
            set
            {
                bitmapImage = value;
                OnPropertyChanged(nameof(BitmapImage));
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public byte[] LargeImageSerialized
        {
            // Re-encodes on every read, so each access costs a full PNG encode. With no bitmap it
            // returns null and leaves the stored bytes unchanged. After an error it returns null.
            get
            {
                try
                {
                    if (BitmapImage == null)
                        return null;

                    largeImageSerialized = Serialize();
                    return largeImageSerialized;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Strings.unknown + "\n------------------------------------------------------------------------\nLargeImageSerializedGet\n" + ex.Message
                        + "\n------------------------------------------------------------------------\n", Strings.error);
                    return null;
                }
            }
            // Null clears both the bytes and the bitmap. Otherwise the same array reference is
            // stored before decoding, so a decode error leaves the new bytes beside the previous
            // bitmap.
            set
            {
                try
                {
                    if (value == null)
                    {
                        largeImageSerialized = null;
                        BitmapImage = null;
                    }
                    else
                    {
                        largeImageSerialized = value;
                        BitmapImage = Deserialize(value);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Strings.unknown + "\n------------------------------------------------------------------------\nLargeImageSerializedSet\n" + ex.Message
                        + "\n------------------------------------------------------------------------\n", Strings.error);
                }
            }
        }

        public DuplicableImage() { }

        /// <summary>
        /// The copy goes through PNG bytes, so it gets its own bitmap object. A source without a
        /// bitmap yields null bytes, which the setter turns into an empty copy. A null source
        /// raises an exception that is caught and shown.
        /// </summary>
        public DuplicableImage(DuplicableImage imageShape)
        {
            try
            {
                LargeImageSerialized = imageShape.Serialize();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.unknown + "\n------------------------------------------------------------------------\nDuplicableImage\n" + ex.Message
                    + "\n------------------------------------------------------------------------\n", Strings.error);
            }
        }

        /// <summary>
        /// Wykorzystywane przy zapisywaniu elementu do xml by wyeliminować trzykrotne wywoałnie OnPropertyChanged
        /// </summary>
        /// <param name="bitmapImage"></param>
        public void SetBitmapImageWitoutCallOnChanged(BitmapImage bitmapImage)
        {
            // Assigns the field directly, so no PropertyChanged notification is raised and the
            // stored bytes stay as they were.
            this.bitmapImage = bitmapImage;
        }

        public void LoadImage(string imagePath)
        {
            if (imagePath != null)
            {
                BitmapImage img = new BitmapImage();
                // With OnLoad caching the whole file is read at EndInit, so the using block can
                // close the file afterwards. A null path leaves the current bitmap. File errors
                // are not caught here.
                using (FileStream fs = File.OpenRead(imagePath))
                {
                    img.BeginInit();
                    img.StreamSource = fs;
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.EndInit();
                }
                BitmapImage = img;
            }

        }

        public byte[] Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] data = null;

                if (BitmapImage != null)
                {
                    // Encodes a single frame as PNG. The result is null when there is no bitmap.
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(BitmapImage));
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.ToArray();
                    encoder.Save(ms);
                    data = ms.ToArray();
                    ms.Flush();
                }

                return data;
            }
        }

        public static BitmapImage Deserialize(byte[] value)
        {
            // With null input the BitmapImage is returned without BeginInit or EndInit, so it
            // holds no pixels. The memory stream stays referenced through StreamSource and is not
            // disposed here.
            BitmapImage image = new BitmapImage();

            if (value != null)
            {
                MemoryStream memoryStream = new MemoryStream(value) { Position = 0 };
                image.BeginInit();
                image.StreamSource = memoryStream;
                image.EndInit();
            }

            return image;
        }

        /// <summary>
        /// Rebuilds the bitmap from the stored bytes, for example after binary deserialization. If
        /// no bytes are stored there is no bitmap, as when LargeImageSerialized is set to null.
        /// </summary>
        internal void DeserializeImage()
        {
            try
            {
                // Assigns through the property, so listeners get PropertyChanged.
                BitmapImage = largeImageSerialized == null ? null : Deserialize(largeImageSerialized);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.unknown + "\n------------------------------------------------------------------------\nDeserializeImage\n" + ex.Message
                    + "\n------------------------------------------------------------------------\n", Strings.error);
            }

        }
    }
}
