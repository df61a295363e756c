using System;
using System.Linq;
using System.Xml.Serialization;
using TELREVIO.Core;
using TELREVIO.Manager.Entities;

namespace TELREVIO.Entities
{
    /// <summary>
    /// The settings of a project. Only the part number and the rotation are stored; the device
    /// and its geometry come from the catalogue by the part number.
    /// </summary>
    public class ProjectSettings : BaseObject, IDisposable
    {
        private string partNumber;
        private float rotation;
        private Device device;

        public ProjectSettings()
        {
        }

        /// <summary>
        /// Settings for drawing an ImageData: one column per sector of the image and one row
        /// per LED (an ImageData holds 64 LEDs a sector), with the geometry of the first catalogue device otherwise.
        /// </summary>
        public ProjectSettings(ImageData image)
        {
            Device first = Catalog.Instance.Devices.First();
            device = new Device(first.PartNumber, Math.Min(image.Size.Height, 64), image.Size.Width, first.RotorPropeller,
                first.FullPropeller, ImageDataFormat.Format1bpp, first.Platform);
            partNumber = first.PartNumber;
        }

        public string PartNumber
        {
            get { return partNumber; }
            set
            {
                if (partNumber != value)
                {
                    partNumber = value;
                    device = null;
                    OnPropertyChanged("PartNumber");
                }
            }
        }

        public float Rotation
        {
            get { return rotation; }
            set
            {
                if (rotation != value)
                {
                    rotation = value;
                    OnPropertyChanged("Rotation");
                }
            }
        }

        [XmlIgnore]
        public Device Device
        {
            get { return device ?? (device = Catalog.GetDevice(partNumber) ?? Catalog.Instance.Devices.First()); }
        }

        [XmlIgnore]
        public int Rows
        {
            get { return Device.Rows; }
        }

        [XmlIgnore]
        public int Columns
        {
            get { return Device.Columns; }
        }

        [XmlIgnore]
        public float RotorPropeller
        {
            get { return Device.RotorPropeller; }
        }

        [XmlIgnore]
        public float FullPropeller
        {
            get { return Device.FullPropeller; }
        }

        [XmlIgnore]
        public ImageDataFormat ImageFormat
        {
            get { return Device.ImageFormat; }
        }

        public void Dispose()
        {
            device = null;
        }
    }
}
