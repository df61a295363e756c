using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELREVIO.Core;

namespace TELREVIO.Manager.Entities
{
    /// <summary>
    /// The hardware platform of a blade: its id as the blade reports it, the bytes of one
    /// segment (column) of a picture, and the firmware image that belongs to it, shipped next to
    /// the program.
    /// </summary>
    public class Platform
    {
        public byte PlatformId { get; private set; }
        public int BytesPerSegment { get; private set; }
        public string FirmwarePath { get; private set; }

        public Platform(byte platformId, int bytesPerSegment, string firmwarePath)
        {
            PlatformId = platformId;
            BytesPerSegment = bytesPerSegment;
            FirmwarePath = firmwarePath;
        }
    }

    /// <summary>
    /// A blade of the catalogue, with the geometry its pictures are drawn for.
    /// </summary>
    public class Device
    {
        public string PartNumber { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public float RotorPropeller { get; private set; }
        public float FullPropeller { get; private set; }
        public ImageDataFormat ImageFormat { get; private set; }
        public Platform Platform { get; private set; }

        public Device(string partNumber, int rows, int columns, float rotorPropeller, float fullPropeller, ImageDataFormat imageFormat, Platform platform)
        {
            PartNumber = partNumber;
            Rows = rows;
            Columns = columns;
            RotorPropeller = rotorPropeller;
            FullPropeller = fullPropeller;
            ImageFormat = imageFormat;
            Platform = platform;
        }

        public override string ToString()
        {
            return PartNumber;
        }
    }

    /// <summary>
    /// The blades the designer knows. Each has 64 LEDs of 3-bit colour on 512 sectors, 24 bytes
    /// (64 × 3 bits) per segment; the hub takes the inner eighth of the radius.
    /// </summary>
    public class Catalog
    {
        public static readonly Platform[] Platforms =
        {
            new Platform(0x01, 24, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware", "platform01.bin")),
        };

        private static readonly Catalog instance = new Catalog();

        private readonly List<Device> devices;

        private Catalog()
        {
            devices = new List<Device>
            {
                new Device("TLB-512-64", 64, 512, 1f, 8f, ImageDataFormat.ImageFormat3Bit2, Platforms[0]),
            };
        }

        public static Catalog Instance
        {
            get { return instance; }
        }

        public IEnumerable<Device> Devices
        {
            get { return devices; }
        }

        /// <summary>
        /// The device with this part number, or null when the catalogue has none.
        /// </summary>
        public static Device GetDevice(string partNumber)
        {
            return instance.devices.FirstOrDefault(d => d.PartNumber == partNumber);
        }

        /// <summary>
        /// The device whose platform has the id a blade reports, or null.
        /// </summary>
        public static Device GetDevice(byte hwPlatformId)
        {
            return instance.devices.FirstOrDefault(d => d.Platform.PlatformId == hwPlatformId);
        }
    }
}
