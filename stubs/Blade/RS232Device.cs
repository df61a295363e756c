// Stand-in for the blade on its USB link (the real one is a device, not rebuilt here).
// It keeps one blade of the catalogue in memory for the life of the program: an erased (0xFF)
// data flash, the configuration memory (the 256-byte block erased, byte 0x100 at 0) and the
// 73-byte info block. Compiled into the TELREVIO library, whose own code calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using TELREVIO.Manager.Entities;
using TELREVIO.Manager.Structure;

namespace TELREVIO.Core
{
    public class RS232Device : IDisposable
    {
        private const int SECTOR = 4096;
        private const int BLOCK = 0x10000;
        private const byte MEMORY_SIZE_MB = 64;

        private static readonly object sync = new object();
        private static readonly Dictionary<uint, byte[]> flash = new Dictionary<uint, byte[]>();
        private static readonly byte[] config = CreateConfig();

        public RS232Device(uint baudRate)
        {
        }

        private static byte[] CreateConfig()
        {
            byte[] c = new byte[0x200];
            for (int i = 0; i < 0x100; i++) c[i] = 0xFF;
            return c;
        }

        /// <summary>
        /// Reads the info block of the blade: the first catalogue device, turning right.
        /// </summary>
        public DeviceInfo GetInfo()
        {
            Device device = Catalog.Instance.Devices.First();
            byte[] info = new byte[73];
            info[0] = device.Platform.PlatformId;
            Ascii("CP010000", info, 1);
            Ascii("BLADEFW0-202601010000", info, 9);
            info[30] = device.Platform.PlatformId;
            info[31] = (byte)'R';
            Ascii("0100", info, 32);
            Ascii("0100", info, 36);
            Ascii("20260101", info, 40);
            Ascii("00000001", info, 48);
            info[56] = MEMORY_SIZE_MB;
            info[57] = (byte)device.Platform.BytesPerSegment;
            info[58] = (byte)((device.Columns * device.Platform.BytesPerSegment + 1023) / 1024);
            Array.Copy(BitConverter.GetBytes((ushort)52000), 0, info, 59, 2);
            info[71] = GetCheckSum(info, 0, 71);
            info[72] = (byte)'\r';
            return new DeviceInfo().DecodeInfo(info);
        }

        private static void Ascii(string text, byte[] target, int offset)
        {
            System.Text.Encoding.ASCII.GetBytes(text, 0, text.Length, target, offset);
        }

        public byte[] DataFlashRead(uint address, uint length)
        {
            byte[] result = new byte[length];
            lock (sync)
            {
                for (uint i = 0; i < length; i++)
                {
                    byte[] sector;
                    uint a = address + i;
                    result[i] = flash.TryGetValue(a / SECTOR, out sector) ? sector[a % SECTOR] : (byte)0xFF;
                }
            }
            return result;
        }

        /// <summary>
        /// Programs the bytes as flash does: a bit can only go from 1 to 0, so the caller erases first.
        /// </summary>
        public void DataFlashWrite(uint address, byte[] data)
        {
            lock (sync)
            {
                for (uint i = 0; i < data.Length; i++)
                {
                    uint a = address + i;
                    byte[] sector;
                    if (!flash.TryGetValue(a / SECTOR, out sector))
                    {
                        sector = Enumerable.Repeat((byte)0xFF, SECTOR).ToArray();
                        flash.Add(a / SECTOR, sector);
                    }
                    sector[a % SECTOR] &= data[i];
                }
            }
        }

        public void DataFlashSectorErase(uint address)
        {
            lock (sync)
            {
                flash.Remove(address / SECTOR);
            }
        }

        public void DataFlashBlockErase(uint address)
        {
            lock (sync)
            {
                uint first = address / BLOCK * (BLOCK / SECTOR);
                for (uint s = first; s < first + BLOCK / SECTOR; s++)
                {
                    flash.Remove(s);
                }
            }
        }

        public byte ReadConfigurationByte(uint address)
        {
            lock (sync)
            {
                return config[address];
            }
        }

        public void WriteConfigurationByte(uint address, byte value)
        {
            lock (sync)
            {
                config[address] = value;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 8-bit sum of the bytes, modulo 256.
        /// </summary>
        public static byte GetCheckSum(byte[] data, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum += data[i];
            }
            return sum;
        }

        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, start 0xFFFF) over count bytes from offset.
        /// </summary>
        public static ushort CRC16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) over count bytes from offset.
        /// </summary>
        public static uint CRC32(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
