namespace DrawToolsLib.ImageManagment
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using Ionic.Zip;
    using TELREVIO.Core;


    /// <summary>
    /// manager for all project images
    /// </summary>
    [XmlType("ImageManager")]
    public class ImageManager : ISerializable
    {
        /// <summary>
        /// Entry names in the archive always use '/' as separator; every image entry is this prefix
        /// plus ImageReference.Name.
        /// </summary>
        public const string DIRECTORY_ENTRY_IMAGES = "images/";

        /// <summary>
        /// The XML that LoadManager reads back holds the Images dictionary and ProjectFilePath; the
        /// [XmlIgnore] on Instance keeps the static from being written.
        /// </summary>
        public const string FILE_ENTRY_IMAGE_MANAGER = "images/imageManager.xml";



        /// <summary>
        /// Used two ways: IsAllowedSizeImage requires both sides strictly below it, while
        /// LoadImageFromStream only shrinks when a side exceeds it. An image with a side of exactly
        /// 1000 fails the check but is decoded unscaled.
        /// </summary>
        public const int MAX_IMAGE_PIXELS = 1000;



        /// <summary>
        /// Pixel-layer entries are stored as "bitLayers/{frameId}.png"; this value carries no
        /// trailing slash, unlike DIRECTORY_ENTRY_IMAGES.
        /// </summary>
        public const string DIRECTORY_PIXEL_IMAGES = "bitLayers";

        /// <summary>
        /// instance of ImageManager
        /// </summary>
        private static ImageManager instance;

        /// <summary>
        /// images
        /// </summary>
        private SerializableDictionary<string, ImageReference> images;

        /// <summary>
        /// the file path of related project file
        /// </summary>
        private string _projectFilePath;

        /// <summary>
        /// prevents a default instance of the <see cref="ImageManager"/> class from being created
        /// </summary>
        private ImageManager()
        {
        }

        /// <summary>
        /// prevents a default instance of the <see cref="ImageManager"/> class from being created
        /// </summary>
        /// <param name="projectFilePath">project file path</param>
        private ImageManager(string projectFilePath)
        {
            // The parameterless constructor leaves ProjectFilePath null, while the lazy Instance
            // getter passes an empty string, so callers may see either.
            this.ProjectFilePath = projectFilePath;
        }

        /// <summary>
        /// gets or sets instance of image manager
        /// </summary>
        [XmlIgnore]
        public static ImageManager Instance
        {
            get
            {
                // Lazy creation is not locked, so two threads reaching this together can each
                // build an instance, and only the last one is kept.
                if (instance == null)
                {
                    instance = new ImageManager(string.Empty);
                }

                return instance;
            }

            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// gets or sets images
        /// </summary>
        [XmlElement("Images")]
        public SerializableDictionary<string, ImageReference> Images
        {
            get
            {
                // Created on first read so that callers and XML deserialization never see a null
                // dictionary; the null checks in ResetReferenceState and RemoveReference therefore
                // never fire through this getter.
                if (this.images == null)
                {
                    this.images = new SerializableDictionary<string, ImageReference>();
                }

                return this.images;
            }

            set
            {
                this.images = value;
            }
        }

        /// <summary>
        /// gets or sets the file path of related project file
        /// </summary>
        [XmlElement("Project")]
        public string ProjectFilePath
        {
            get
            {
                return this._projectFilePath;
            }

            set
            {
                this._projectFilePath = value;
            }
        }

        /// <summary>
        /// changes the project file path
        /// </summary>
        /// <param name="fullPath">project file path</param>
        public void ChangeProjectFilePath(string fullPath)
        {
            this.ProjectFilePath = fullPath;
        }

        /// <summary>
        /// resets the reference state
        /// </summary>
        public void ResetReferenceState()
        {
            // Clearing IsSaved on every reference makes the next save write every image again
            // instead of taking the early return in Save.
            if (this.Images != null)
            {
                foreach (ImageReference imageReference in this.Images.Values)
                {
                    imageReference.IsSaved = false;
                }
            }
        }

        /// <summary>
        /// Erstellt eine neue ImageManager Instanz.
        /// </summary>
        /// <param name="projectFilePath">project file path</param>
        /// <returns>instance of image manager</returns>
        public static ImageManager NewIntance(string projectFilePath)
        {
            // Replaces the shared Instance; any references held by the previous manager are
            // dropped.
            ImageManager imageManagerParam = new ImageManager(projectFilePath);
            Instance = imageManagerParam;
            return imageManagerParam;
        }

        /// <summary>
        /// news the intance
        /// </summary>
        /// <returns>new image manager instance</returns>
        public static ImageManager NewIntance()
        {
            ImageManager imanManager = new ImageManager();
            Instance = imanManager;
            return imanManager;
        }

        /// <summary>
        /// Setzt alle Werte aus dem Stream in den ImageManager.
        /// </summary>
        /// <param name="stream">a stream containing data</param>
        public static void LoadManager(MemoryStream stream)
        {
            try
            {
                // Deserialization goes through the public setters, so Images and ProjectFilePath
                // are replaced as a whole. Instance is only replaced on success; on failure the
                // previous instance stays and the error is shown in a message box, not thrown.
                XmlSerializer xmlSerializerImanManager =
                    new XmlSerializer(typeof(ImageManager));
                Instance = (ImageManager)xmlSerializerImanManager.Deserialize(
                    stream);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    Strings.unknown + "\n" +
                    "------------------------------------------------------------------------\n" +
                    "LoadManager\n" +
                    ex.Message +
                    "\n------------------------------------------------------------------------\n", Strings.error);
            }
        }

        /// <summary>
        /// Adds the image reference from copies.
        /// </summary>
        /// <param name="iImageReference">interface for image reference</param>
        /// <param name="frameId">frame id of referenced image</param>
        public void AddReferenceFromCopies(IImageReference iImageReference, long frameId)
        {
            // A copied shape shares its image with the original by MD5 hash. When the hash is
            // already known, only the frame id is added, so the archive keeps a single entry per
            // distinct image content.
            if (iImageReference == null)
            {
                return;
            }

            ImageReference imageReference = iImageReference.GetImageReference();

            if (imageReference == null)
            {
                return;
            }

            if (this.Images.ContainsKey(imageReference.MD5HashValue))
            {
                //fügt frameId einer vorhandenen Referenz hinzu
                this.Images[imageReference.MD5HashValue].AddFrame(frameId);
            }
            else
            {
                //fügt neue Referenz dem ImageManager hinzu
                imageReference.AddFrame(frameId);
                this.Images.Add(imageReference.MD5HashValue, imageReference);
            }
        }

        /// <summary>
        /// gets the image frame
        /// </summary>
        /// <param name="path">path to load the image from</param>
        /// <returns>the image frame</returns>
        private BitmapFrame GetImageFrame(string path)
        {
            // BitmapCacheOption.None reads only the header and first frame; this is used to get
            // pixel sizes before the full decode.
            BitmapDecoder btmapDecoder = BitmapDecoder.Create(new Uri(path),
                            BitmapCreateOptions.None, BitmapCacheOption.None);
            return btmapDecoder.Frames[0];
        }

        /// <summary>
        /// determines whether the image has an allowed size
        /// </summary>
        /// <param name="path">path to load the image from</param>
        /// <returns>true if image has allowed size; otherwise false</returns>
        public bool IsAllowedSizeImage(string path)
        {
            BitmapFrame targetImageFrame = this.GetImageFrame(path);
            // Both sides must be strictly below MAX_IMAGE_PIXELS; for example 999x999 passes and
            // 1000x500 fails.
            return targetImageFrame.PixelHeight < MAX_IMAGE_PIXELS && targetImageFrame.PixelWidth < MAX_IMAGE_PIXELS;
        }

        /// <summary>
        /// Returns a user BitmapImage out of its path.
        /// </summary>
        /// <param name="imagePath">Path of Image</param>
        /// <param name="frameId">ID of new Frame</param>
        /// <param name="imageReference">a reference for that image</param>
        /// <returns>The User BitmapImage.</returns>
        public BitmapImage LoadImage(string imagePath, long frameId, IImageReference imageReference)
        {
            bool isLoaded = false;
            BitmapImage image = new BitmapImage();
            // A fresh reference is built from the file so that its MD5 can be compared against
            // those already known. When the hash matches, that one is reused and this one is
            // discarded.
            ImageReference imanRef = new ImageReference(imagePath, frameId);

            if (this.Images.ContainsKey(imanRef.MD5HashValue))
            {
                imanRef = this.Images[imanRef.MD5HashValue];
                imanRef.AddFrame(frameId);

                // An image already written to the project archive is read back from the archive at
                // ProjectFilePath instead of from the external path.
                if (imanRef.IsSaved)
                {
                    image = this.LoadLocalImage(imanRef.Name, this.ProjectFilePath);
                    isLoaded = true;
                }
                else
                {
                    // Not yet saved: the path is updated to the newly chosen file, so
                    // LoadExternalImage below reads from there.
                    imanRef.ImagePath = imagePath;
                }
            }
            else
            {
                this.Images.Add(imanRef.MD5HashValue, imanRef);
            }

            if (!isLoaded)
            {
                image = this.LoadExternalImage(imanRef);
            }

            // The frame's previous image loses this frame id, but only when its hash differs from
            // the new one. Reloading the same picture leaves the count unchanged.
            this.RemoveReference(imageReference.GetImageReference(), imanRef, frameId);

            // The caller's reference is swapped to the shared instance from Images, so all frames
            // showing the same content share one object.
            imageReference.SetImageReference(imanRef);

            return image;
        }

        public WriteableBitmapLite LoadWriteableImage(string imagePath, long frameId, IImageReference imageReference)
        {
            BitmapImage image = this.LoadImage(imagePath, frameId, imageReference);

            // The WriteableBitmapLite is built from the already size-limited BitmapImage, so the
            // same downscale applies.
            return new WriteableBitmapLite((BitmapSource)image);
        }

        /// <summary>
        /// Loads a image into imagereference which image path is beyond the loaded paroject file.
        /// </summary>
        /// <param name="frameId">frame id of new image</param>
        /// <param name="imageReference">image reference where retrieved image is loaded</param>
        /// <param name="zipFilePath">file path to the zip file</param>
        /// <returns>image</returns>
        public BitmapImage ImportImage(long frameId, IImageReference imageReference, string zipFilePath)
        {
            ImageReference frameImageRef = imageReference.GetImageReference();
            // Clearing IsSaved makes the next project save write this image into the project
            // archive, because it was read from another archive.
            frameImageRef.IsSaved = false;
            BitmapImage image = new BitmapImage();
            bool isLoaded = false;
            // The name is taken before the reference may be replaced by a known one with the same
            // hash, so the entry is looked up under the imported archive's name.
            string imageName = frameImageRef.Name;

            if (this.Images.ContainsKey(frameImageRef.MD5HashValue))
            {
                frameImageRef = this.Images[frameImageRef.MD5HashValue];
                frameImageRef.AddFrame(frameId);
                isLoaded = true;
            }

            if (!isLoaded)
            {
                //save new frameImageRef in the image manager
                this.Images.Add(frameImageRef.MD5HashValue, frameImageRef);
            }

            //muss immer geladen werden, da temporär eine Datenbasis eng evt werden muss,
            //die Datem können dan als Referenzquelle dienen
            image = this.LoadLocalImage(imageName, zipFilePath);

            imageReference.SetImageReference(frameImageRef);

            return image;
        }

        /// <summary>
        /// Loads a image into imagereference which image path is beyond the loaded paroject file.
        /// </summary>
        /// <param name="frameId">frame id of new image</param>
        /// <param name="imageReference">image reference where retrieved image is loaded</param>
        /// <param name="zipFilePath">file path to the zip file</param>
        /// <returns>image</returns>
        public WriteableBitmapLite ImportWriteableImage(long frameId, IImageReference imageReference, string zipFilePath)
        {
            ImageReference frameImageRef = imageReference.GetImageReference();
            // Same steps as ImportImage; only the result is wrapped as a WriteableBitmapLite.
            frameImageRef.IsSaved = false;
            BitmapImage image = new BitmapImage();
            bool isLoaded = false;
            // The name is captured before the possible swap to the existing reference with the
            // same hash.
            string imageName = frameImageRef.Name;

            if (this.Images.ContainsKey(frameImageRef.MD5HashValue))
            {
                frameImageRef = this.Images[frameImageRef.MD5HashValue];
                frameImageRef.AddFrame(frameId);
                isLoaded = true;
            }

            if (!isLoaded)
            {
                //save new frameImageRef in the image manager
                this.Images.Add(frameImageRef.MD5HashValue, frameImageRef);
            }

            //muss immer geladen werden, da temporär eine Datenbasis eng evt werden muss,
            //die Datem können dan als Referenzquelle dienen
            image = this.LoadLocalImage(imageName, zipFilePath);

            imageReference.SetImageReference(frameImageRef);

            return new WriteableBitmapLite((BitmapSource)image);
        }

        /// <summary>
        /// Loads a image out of the project file. The file need to be in a subfolder with the following structure
        /// + ProjectFile
        /// |- images
        /// |- |- imagemanager.xml
        /// |- |- {image1}.png
        /// |- |- ...
        /// </summary>
        /// <param name="imageName">a path relativ to project file path</param>
        /// <param name="zipFilePath">file path to the zip file</param>
        /// <returns>image</returns>
        public BitmapImage LoadLocalImage(string imageName, string zipFilePath)
        {
            BitmapImage bitmap = new BitmapImage();
            if (imageName != null)
            {
                // A null imageName returns an empty, uninitialized BitmapImage. A missing entry
                // gives a null ZipEntry, which then fails inside MemoryStreamForZipEntry.
                using (Stream inputStream = File.OpenRead(zipFilePath))
                {
                    using (ZipFile zip1 = ZipFile.Read(inputStream))
                    {
                        string finalFileName = DIRECTORY_ENTRY_IMAGES + imageName;
                        ZipEntry e = zip1[finalFileName];
                        // The entry is copied into memory and loaded with OnLoad, so the bitmap
                        // stays usable after the zip and the file stream are disposed.
                        Stream stream = this.MemoryStreamForZipEntry(e);
                        bitmap.BeginInit();
                        bitmap.StreamSource = stream;
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                    }
                }
            }

            return bitmap;
        }

        public WriteableBitmapLite LoadLocalWriteableImage(string imageName, string zipFilePath)
        {
            WriteableBitmapLite bitmap = null;

            // Returns null, not an empty bitmap, when either argument is null.
            if (imageName != null && zipFilePath != null)
            {
                using (Stream inputStream = File.OpenRead(zipFilePath))
                {
                    using (ZipFile zip1 = ZipFile.Read(inputStream))
                    {
                        string finalFileName = DIRECTORY_ENTRY_IMAGES + imageName;

                        ZipEntry e = zip1[finalFileName];
                        
                        // The entry is fully read into a byte array while the ZipFile is still
                        // open, because its reader depends on the open archive.
                        bitmap = new WriteableBitmapLite(ReadFullyStream(e.OpenReader()),false);
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Loads a image from ZipFile-Entry.
        /// </summary>
        /// <param name="entry">Entry, Where Image is saved</param>
        /// <returns>Image as Stream.</returns>
        private Stream MemoryStreamForZipEntry(ZipEntry entry)
        {
            var ms = entry.OpenReader();
            // UncompressedSize only sets the starting capacity; the cast to int limits this to
            // entries under 2 GB.
            MemoryStream memoryStream = new MemoryStream((int)entry.UncompressedSize);
            int count;
            byte[] buffer = new byte[1024];
            while ((count = ms.Read(buffer, 0, buffer.Length)) > 0)
            {
                memoryStream.Write(buffer, 0, count);
            }
            // The stream is rewound, otherwise BitmapImage would start reading at the end and find
            // no data.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return memoryStream;
        }

        /// <summary>
        /// Loads a image out of the source directory file or URL
        /// </summary>
        /// <param name="imageReference">the image reference with the image information</param>
        /// <returns>The new bitmap image</returns>
        public BitmapImage LoadExternalImage(ImageReference imageReference)
        {
            BitmapImage bitmap = new BitmapImage();
            if (imageReference != null)
            {
                // The header is read first so that LoadImageFromStream can tell whether the image
                // needs shrinking.
                BitmapFrame targetImageFrame = this.GetImageFrame(imageReference.ImagePath);

                using (FileStream stream = File.OpenRead(imageReference.ImagePath))
                {
                    this.LoadImageFromStream(bitmap, stream, targetImageFrame.PixelWidth, targetImageFrame.PixelHeight);
                }
            }

            return bitmap;
        }

        public WriteableBitmapLite LoadExternalWriteableImage(ImageReference imageReference)
        {
            WriteableBitmapLite bitmap = null;

            if (imageReference != null)
            {
                BitmapFrame targetImageFrame = this.GetImageFrame(imageReference.ImagePath);

                using (FileStream stream = File.OpenRead(imageReference.ImagePath))
                {
                    // Unlike LoadExternalImage, no downscaling is done here; the file's bytes are
                    // passed through unchanged.
                    bitmap = new WriteableBitmapLite(ReadFullyStream(stream),false);
                }
            }

            return bitmap;
        }

        public static byte[] ReadFullyStream(Stream input)
        {
            // The input is read to its end in 16 KB steps, and the stream's position is not reset
            // first.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();

            }


        }


       

        /// <summary>
        /// loads the image from stream
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="stream">the stream</param>
        /// <param name="maxPixelWidth">max pixel width</param>
        /// <param name="maxPixelHeight">max pixel height</param>
        private void LoadImageFromStream(BitmapImage image, Stream stream, int maxPixelWidth, int maxPixelHeight)
        {
            image.BeginInit();
            // Only one decode side is set, so WPF keeps the aspect ratio. Example: 4000x2000
            // decodes as 1000x500, and 1500x3000 decodes as 500x1000. Square images over the limit
            // take the height branch.
            if (MAX_IMAGE_PIXELS < maxPixelWidth || MAX_IMAGE_PIXELS < maxPixelHeight)
            {
                if (maxPixelWidth > maxPixelHeight)
                {
                    image.DecodePixelWidth = MAX_IMAGE_PIXELS;
                }
                else
                {
                    image.DecodePixelHeight = MAX_IMAGE_PIXELS;
                }
            }

            image.StreamSource = stream;
            // OnLoad decodes during EndInit, so the caller may dispose the stream right after this
            // returns.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
        }

        /// <summary>
        /// Stores a image into project
        /// </summary>
        /// <param name="zipFile">the zipped project file where image will be saved</param>
        /// <param name="imageReference">references the image which will be stored</param>
        /// <param name="bitmapImage">Image to store</param>
        public void SaveImageIntoProject(ZipFile zipFile, ImageReference imageReference, BitmapImage bitmapImage)
        {
            // Already-saved references are skipped, so ResetReferenceState must run before a full
            // rewrite of the archive.
            if (imageReference == null || imageReference.IsSaved)
            {
                return;
            }

            //Pfad aus der Zipdatei müssen immer '/' statt '\' haben
            string pathInZip = DIRECTORY_ENTRY_IMAGES + imageReference.Name;
            this.Save(zipFile, bitmapImage, imageReference, pathInZip);
        }


        /// <summary>
        /// Stores a image into project
        /// </summary>
        /// <param name="zipFile">the zipped project file where image will be saved</param>
        /// <param name="imageReference">references the image which will be stored</param>
        /// <param name="writeableBitmapLite">Image to store</param>
        public void SaveWriteableImageIntoProject(ZipFile zipFile, ImageReference imageReference, WriteableBitmapLite writeableBitmapLite)
        {
            if (imageReference == null || imageReference.IsSaved)
            {
                return;
            }
            string pathInZip = DIRECTORY_ENTRY_IMAGES + imageReference.Name;
            this.Save(zipFile, writeableBitmapLite, imageReference, pathInZip);
        }


        /// <summary>
        /// Stores a image into project
        /// </summary>
        /// <param name="zipFile">the zipped project file where image will be saved</param>
        /// <param name="imageReference">references the image which will be stored</param>
        /// <param name="bitmapImage">Image to store</param>
        public void SaveImageIntoZipFile(ZipFile zipFile, ImageReference imageReference, BitmapImage bitmapImage)
        {
            if (imageReference == null)
            {
                return;
            }

            //Pfad aus der Zipdatei müssen immer '/' statt '\' haben
            string relativePath = DIRECTORY_ENTRY_IMAGES + imageReference.Name;
            this.SaveOutOfProject(zipFile, bitmapImage, imageReference, relativePath);
        }


        /// <summary>
        /// Stores a image into project
        /// </summary>
        /// <param name="zipFile">the zipped project file where image will be saved</param>
        /// <param name="imageReference">references the image which will be stored</param>
        /// <param name="writeableBitmapLite">Image to store</param>
        public void SaveWriteableImageIntoZipFile(ZipFile zipFile, ImageReference imageReference, WriteableBitmapLite writeableBitmapLite)
        {
            if (imageReference == null)
            {
                return;
            }

            //Pfad aus der Zipdatei müssen immer '/' statt '\' haben
            string relativePath = DIRECTORY_ENTRY_IMAGES + imageReference.Name;
            this.SaveOutOfProject(zipFile, writeableBitmapLite, imageReference, relativePath);
        }


        /// <summary>
        /// Stores the current state of the pixel images.
        /// </summary>
        /// <param name="zipFile">Zip file for saving</param>
        /// <param name="frameId">ID of the layer</param>
        /// <param name="bitmapImage">Writeable Bitmap.</param>
        public void SaveBitLayerImageIntoZip(
            ZipFile zipFile, 
            long frameId, 
            WriteableBitmapLite bitmapImage)
        {

            // Any older entry for this layer is removed first, because ZipFile.AddEntry throws on
            // a duplicate name. A null bitmap therefore just deletes the layer.
            string relativePath = $"{DIRECTORY_PIXEL_IMAGES}/{frameId}.png";

            bool isExists = zipFile.Any(entry => entry.FileName.Equals(relativePath));

            if (isExists)
            {
                zipFile.RemoveEntry(relativePath);
                
            }

            if (bitmapImage != null)
            {
                byte[] data=bitmapImage.TempData;
                zipFile.AddEntry(
                    relativePath,
                    data);
            }
        }

        /// <summary>
        /// Removes the old state of the pixel layers.
        /// </summary>
        /// <param name="zipFile">Archiv</param>
        public void RemoveBitLayerImageFromZip(
            ZipFile zipFile
            )
        {

            // Every entry under the pixel-layer directory is removed. It goes backwards by index
            // over the selection, which is a separate collection from the archive.
            var bitmapEntries = zipFile.SelectEntries("*.*", DIRECTORY_PIXEL_IMAGES);
            for (int i = bitmapEntries.Count - 1; i >= 0; i--)
            {
                var entry = bitmapEntries.ElementAtOrDefault(i);
                if (entry != null)
                {
                    zipFile.RemoveEntry(entry.FileName);
                }
            }
        }

        /// <summary>
        /// Returns the pixel data.
        /// </summary>
        /// <param name="zipFile">Archiv</param>
        /// <param name="oldFrameId">ID of the layer</param>
        public WriteableBitmapLite GetBitLayerImageFromZip(
            ZipFile zipFile, long oldFrameId
            )
        {
            // Entries are matched by the file name "{id}.png" inside the layer directory; null
            // means this layer has no stored pixels.
            var entry=zipFile.SelectEntries($"{oldFrameId}.png", DIRECTORY_PIXEL_IMAGES).FirstOrDefault();
           
            if (entry!=null)
            {
                MemoryStream ms = new MemoryStream();
                entry.Extract(ms);
                WriteableBitmapLite bitmap = new WriteableBitmapLite(ms.ToArray(),false);
                ms.Close();
                return bitmap;
            }
            return null;
           
        }

        /// <summary>
        /// Saves an image for processing
        /// </summary>
        /// <param name="zipFile">Zip file for saving</param>
        /// <param name="bitmapImage">BitmapImage to be stored</param>
        /// <param name="imageReference">ImageReference to the file</param>
        /// <param name="relativePath">relative Path in container</param>
        public void SaveOutOfProject(ZipFile zipFile, BitmapImage bitmapImage, ImageReference imageReference, string relativePath)
        {
            if (bitmapImage != null)
            {
                byte[] bytes = this.ImageToBytes(imageReference, bitmapImage);

                // Existing entries are matched by name suffix across the whole archive, so an
                // entry in another directory that ends with the same name also stops the add. When
                // one is found, the image is not written again.
                bool addNewEntry = !zipFile.Any(entry => entry.FileName.EndsWith(imageReference.Name));

                if (addNewEntry)
                {
                    zipFile.AddEntry(relativePath, bytes);
                }
            }
        }

        /// <summary>
        /// Saves an image for processing
        /// </summary>
        /// <param name="zipFile">Zip file for saving</param>
        /// <param name="writeableBitmapLite">WriteableBitmapLite to be stored</param>
        /// <param name="imageReference">ImageReference to the file</param>
        /// <param name="relativePath">relative Path in container</param>
        public void SaveOutOfProject(ZipFile zipFile, WriteableBitmapLite writeableBitmapLite, ImageReference imageReference, string relativePath)
        {
            if (writeableBitmapLite != null)
            {
                byte[] bytes = writeableBitmapLite.TempData;

                bool addNewEntry = !zipFile.Any(entry => entry.FileName.EndsWith(imageReference.Name));

                if (addNewEntry)
                {
                    zipFile.AddEntry(relativePath, bytes);
                }
            }
        }

        /// <summary>
        /// Stores a image
        /// </summary>
        /// <param name="bitmapImage">the image which need to be stored</param>
        private void Save(ZipFile zipFile, BitmapImage bitmapImage, ImageReference imageReference, string relativePath)
        {
            // the image was saved to process, so use efficient save
            if (this.Images.ContainsKey(imageReference.MD5HashValue) && this.Images[imageReference.MD5HashValue].IsSaved)
            {
                imageReference.SetValues(this.Images[imageReference.MD5HashValue]);
                return;
            }

            if (bitmapImage != null)
            {
                byte[] bytes = this.ImageToBytes(imageReference, bitmapImage);
                // The flag is set before AddEntry; if AddEntry throws for a duplicate name, the
                // reference still counts as saved.
                imageReference.IsSaved = true;
                zipFile.AddEntry(relativePath, bytes);
                if (this.Images.ContainsKey(imageReference.MD5HashValue))
                {
                    // The passed reference replaces the stored one, so later lookups by hash
                    // return the saved instance.
                    this.Images[imageReference.MD5HashValue] = imageReference;
                }
            }
        }

        /// <summary>
        /// Stores a image
        /// </summary>
        /// <param name="writeableBitmapLite">the image which need to be stored</param>
        private void Save(ZipFile zipFile, WriteableBitmapLite writeableBitmapLite, ImageReference imageReference, string relativePath)
        {
            // the image was saved to process, so use efficient save
            if (this.Images.ContainsKey(imageReference.MD5HashValue) && this.Images[imageReference.MD5HashValue].IsSaved)
            {
                imageReference.SetValues(this.Images[imageReference.MD5HashValue]);
                return;
            }

            if (writeableBitmapLite != null)
            {
                byte[] bytes = writeableBitmapLite.TempData;
                imageReference.IsSaved = true;
                zipFile.AddEntry(relativePath, bytes);
                if (this.Images.ContainsKey(imageReference.MD5HashValue))
                {
                    this.Images[imageReference.MD5HashValue] = imageReference;
                }
            }
        }

        /// <summary>
        /// ImageToBytes
        /// </summary>
        /// <param name="imageReference">ImageReference</param>
        /// <param name="bitmapImage">BitmapImage</param>
        /// <returns>bytes</returns>
        private byte[] ImageToBytes(ImageReference imageReference, BitmapImage bitmapImage)
        {
            byte[] bytes = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // The encoder is chosen by the reference, so the stored bytes follow its format
                // rather than the source file's.
                BitmapEncoder encoder = imageReference.GetEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                ms.Seek(0, SeekOrigin.Begin);
                ms.ToArray();
                encoder.Save(ms);
                bytes = ms.ToArray();
            }

            return bytes;
        }

        /// <summary>
        /// Removes the onlye local reference of image.
        /// </summary>
        /// <param name="imageReference">image reference</param>
        public void RemoveReference(ImageReference imageReference, long frameId)
        {
            if (imageReference == null)
            {
                return;
            }

            if (this.Images == null)
            {
                return;
            }

            if (this.Images.ContainsKey(imageReference.MD5HashValue))
            {
                this.Images[imageReference.MD5HashValue].RemoveFrame(frameId);
            }
        }

        /// <summary>
        /// Removes the only reference of image
        /// </summary>
        /// <param name="zip">zip File</param>
        public void RemoveUnuseImages(ZipFile zip)
        {
            List<string> removingImages = new List<string>();
            foreach (ImageReference imageReference in this.Images.Values)
            {
                // Only images written to the archive and now used by no frame are removed. Unsaved
                // ones stay in Images even with no frames.
                if (imageReference.GetReferenceCount() < 1 && imageReference.IsSaved)
                {
                    this.DeleteImage(imageReference, zip);
                    imageReference.IsSaved = false;
                    removingImages.Add(imageReference.MD5HashValue);
                }
            }

            // Keys are removed after the loop, because removing from a dictionary while
            // enumerating it throws.
            foreach (string image in removingImages)
            {
                this.Images.Remove(image);
            }
        }

        /// <summary>
        /// Deletes one image from project out of Zip
        /// </summary>
        /// <param name="imageReference">the image reference</param>
        /// <param name="zipFile">zip File</param>
        private void DeleteImage(ImageReference imageReference, ZipFile zipFile)
        {
            if (zipFile != null)
            {
                string entryPath = DIRECTORY_ENTRY_IMAGES + imageReference.Name;
                zipFile.RemoveEntry(entryPath);
            }
        }

        /// <summary>
        /// decreases image reference by 1
        /// </summary>
        /// <param name="frameImageReference">image reference to decrease</param>
        /// <param name="newImageReference">possible new image reference</param>
        /// <param name="frameId">id of corresponding frame</param>
        private void RemoveReference(ImageReference frameImageReference, ImageReference newImageReference, long frameId)
        {
            // The hash test keeps a frame that reloads the same content from losing and regaining
            // its own reference.
            if (frameImageReference != null && newImageReference != null &&
                !frameImageReference.MD5HashValue.Equals(newImageReference.MD5HashValue))
            {
                // RemoveFrame runs on both the frame's own reference and the stored one, because
                // they may be different objects with the same hash.
                frameImageReference.RemoveFrame(frameId);


                if (this.Images.ContainsKey(frameImageReference.MD5HashValue))
                {
                    this.Images[frameImageReference.MD5HashValue].RemoveFrame(frameId);
                }
            }
        }

        /// <summary>
        /// GetObjectData
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Binary serialization writes only a helper type, so deserializing returns the current
            // Instance instead of a new manager.
            info.SetType(typeof(SingletonSerializationHelper));
        }

        /// <summary>
        /// Hilfsklasse für Singeltonserialisierung.
        /// </summary>
        [Serializable]
        private sealed class SingletonSerializationHelper : IObjectReference
        {
            /// <summary>
            /// Gibt das singelton Objekt zurück.
            /// </summary>
            /// <param name="context">streaming context</param>
            /// <returns>singelton object</returns>
            public object GetRealObject(StreamingContext context)
            {
                // Whatever the stream held, the shared instance is returned, creating an empty one
                // when none exists.
                return ImageManager.Instance;
            }
        }
    }
}
