// Stand-in for the blade's bootloader on a COM port (the real one is a device, not rebuilt here).
// It keeps the bootloader's memory for the life of the program: the firmware (system) region, the
// logo region right after it, and a backup region of the same layout. No port is opened; any port
// name connects. Compiled into the TELREVIO library; the firmware update dialog calls it.
using System;
using System.IO;
using System.Linq;
using TELREVIO.Core;
using TELREVIO.Entities;

namespace TELREVIO.Manager.Entities
{
    public class Serial
    {
        public const int FIRMWARE_SIZE = 0x40000;
        public const int LOGO_SIZE = 0x20000;
        private const int PAGE = 0x1000;

        private static readonly Serial instance = new Serial();

        private readonly object sync = new object();
        // Firmware at 0, logo at FIRMWARE_SIZE; the backup holds a copy of each at the same place.
        internal readonly byte[] Flash = Erased(FIRMWARE_SIZE + LOGO_SIZE);
        internal readonly byte[] BackupFlash = Erased(FIRMWARE_SIZE + LOGO_SIZE);
        private string port;

        private Serial()
        {
        }

        public static Serial Instance
        {
            get { return instance; }
        }

        private static byte[] Erased(int size)
        {
            return Enumerable.Repeat((byte)0xFF, size).ToArray();
        }

        /// <summary>
        /// The platform id the bootloader reports: that of the blade of the catalogue. The
        /// stand-in answers at the first of the attempts.
        /// </summary>
        public byte ReadPlatformID(int attempts)
        {
            return Catalog.Instance.Devices.First().Platform.PlatformId;
        }

        /// <summary>
        /// Connects to the bootloader on the port; false when no port is named.
        /// </summary>
        public bool ConnectBootloader(string portName)
        {
            if (string.IsNullOrEmpty(portName))
            {
                return false;
            }
            lock (sync)
            {
                port = portName;
            }
            return true;
        }

        /// <summary>
        /// Erases the regions the flags name: 0x01 the firmware, 0x02 the logo.
        /// </summary>
        public void Erase(byte flags)
        {
            lock (sync)
            {
                CheckConnected();
                if ((flags & 0x01) != 0)
                {
                    Fill(Flash, 0, FIRMWARE_SIZE);
                }
                if ((flags & 0x02) != 0)
                {
                    Fill(Flash, FIRMWARE_SIZE, LOGO_SIZE);
                }
            }
        }

        /// <summary>
        /// Sends the image file page by page into the firmware region (System), the logo region
        /// (Logo) or across both (Backup), reporting the share sent in percent as (partial, 100).
        /// Returns the bytes written.
        /// </summary>
        public int UpdateSystem(string fileName, Action<long, long> progress, UpdateType type)
        {
            byte[] image = File.ReadAllBytes(fileName);
            int start = type == UpdateType.Logo ? FIRMWARE_SIZE : 0;
            int size = type == UpdateType.System ? FIRMWARE_SIZE : type == UpdateType.Logo ? LOGO_SIZE : FIRMWARE_SIZE + LOGO_SIZE;
            if (image.Length > size)
            {
                throw new FirmwareException(Strings.errFirmwareInvalid);
            }
            int done = 0;
            while (done < image.Length)
            {
                int count = Math.Min(PAGE, image.Length - done);
                lock (sync)
                {
                    CheckConnected();
                    Array.Copy(image, done, Flash, start + done, count);
                }
                done += count;
                if (progress != null)
                {
                    progress(done * 100L / image.Length, 100);
                }
            }
            return done;
        }

        /// <summary>
        /// Copies the regions the flags name (0x01 firmware, 0x02 logo), from start on, into the
        /// backup region. timeout is the time in ms a bootloader gets for it; the copy in memory
        /// needs none.
        /// </summary>
        public void CopySystemAndLogoToBackup(int start, int timeout, byte flags)
        {
            lock (sync)
            {
                CheckConnected();
                if ((flags & 0x01) != 0)
                {
                    Array.Copy(Flash, start, BackupFlash, start, FIRMWARE_SIZE - start);
                }
                if ((flags & 0x02) != 0)
                {
                    Array.Copy(Flash, FIRMWARE_SIZE + start, BackupFlash, FIRMWARE_SIZE + start, LOGO_SIZE - start);
                }
            }
        }

        public void Close()
        {
            lock (sync)
            {
                port = null;
            }
        }

        private void CheckConnected()
        {
            if (port == null)
            {
                throw new FirmwareException(Strings.errCommunication);
            }
        }

        private static void Fill(byte[] target, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                target[i] = 0xFF;
            }
        }
    }
}
