/*
 * Checks the device layer against hand-built byte blocks. An info record is assembled field by
 * field, then decoded and printed, and a config has to come back unchanged from Encode followed by
 * Decode. A signature page is read back as text fields, and a playlist has to survive GetData
 * followed by SetData. The failure cases change a single byte or cut a block short, and expect an
 * exception or the config defaults.
 */
using System;
using System.Linq;
using System.Text;
using TELREVIO.Core;
using TELREVIO.Manager.Entities;
using TELREVIO.Manager.Structure;
using Xunit;

namespace TELREVIO.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Builds a 73-byte info record: 0x02 at offset 0, then 29 ASCII bytes at 1-29 (eight
        /// leading characters followed by the firmware text expected back), platform 0x07 at 30,
        /// direction 'L' at 31, 24 ASCII bytes of versions, date and serial at 32-55, three size
        /// bytes at 56-58, status 0x01 at 69, the checksum at 71 and a carriage return at 72.
        /// </summary>
        private static byte[] InfoBlock()
        {
            byte[] info = new byte[73];
            info[0] = 0x02;
            Encoding.ASCII.GetBytes("CP000007FIRMWARE-201901021314", 0, 29, info, 1);
            info[30] = 0x07;
            info[31] = (byte)'L';
            Encoding.ASCII.GetBytes("0203040519990102ABCD1234", 0, 24, info, 32);
            info[56] = 16;
            info[57] = 24;
            info[58] = 8;
            info[69] = 0x01;
            // The checksum is taken over offsets 0 to 70, so it is written only after all of those
            // bytes are set.
            info[71] = RS232Device.GetCheckSum(info, 0, 71);
            info[72] = (byte)'\r';
            return info;
        }

        [Fact]
        public void InfoBlockDecodesAndPrints()
        {
            // blade is declared outside the using block so that it can still be checked after the
            // device has been disposed.
            DeviceInfo blade;
            using (var device = new RS232Device(2000000u))
            {
                blade = device.GetInfo();
            }
            Assert.Same(Catalog.Instance.Devices.First(), Catalog.GetDevice(blade.HWPlatformID));
            Assert.Equal(Direction.RIGHT, blade.RotateDirection);
            Assert.Contains("Picture memory: 5354 pictures", blade.ToString());

            // The expected values below follow from the offsets in InfoBlock: 0x07 at 30 is the
            // platform, 'L' at 31 reads as LEFT, and "0203040519990102ABCD1234" splits into 02.03,
            // 04.05, 19990102 and ABCD1234.
            DeviceInfo info = new DeviceInfo().DecodeInfo(InfoBlock());
            Assert.Equal(0x07, info.HWPlatformID);
            Assert.Equal("FIRMWARE-201901021314", info.FirmwareVersion);
            // The expected file name differs from the firmware version in one character only: the
            // '-' becomes 'b'.
            Assert.Equal("FIRMWAREb201901021314", info.GetFirmwareFile());
            Assert.Equal(Direction.LEFT, info.RotateDirection);
            Assert.Equal("02.03", info.LEDStripHWVersion);
            Assert.Equal("04.05", info.CBHWVersion);
            // The only status bit set in the block is 0x01 at offset 69.
            Assert.True(info.StatusCharging);
            string text = info.ToString();
            Assert.Contains("Serial number: ABCD1234", text);
            Assert.Contains("Manufacture date: 19990102", text);
            // A LEFT rotation is printed as "Down".
            Assert.Contains("Blade direction: Down", text);
            Assert.Contains("Picture memory: 1968 pictures", text);
        }

        [Fact]
        public void BadInfoBlocksAreRefused()
        {
            byte[] info = InfoBlock();
            // Both corruptions have to raise exactly Exception, because Assert.Throws fails on a
            // derived type: one bumps the checksum byte, the other drops the final byte (72 of
            // 73).
            info[71]++;
            Assert.Throws<Exception>(() => new DeviceInfo().DecodeInfo(info));
            Assert.Throws<Exception>(() => new DeviceInfo().DecodeInfo(InfoBlock().Take(72).ToArray()));
        }

        [Fact]
        public void ConfigEncodesAndDecodes()
        {
            var config = new DeviceConfig { LowBatteryVoltage = 0xA9, ValTXPower = 9, SyncSegmentOffset = 300, MinRPMForStartDisplay = 0x1D4C, IdleTimeOut = 5, RestartPlaylistAtNewSync = true };
            byte[] data = DeviceConfig.Encode(config);
            DeviceConfig back = DeviceConfig.Decode(data);
            // Boxing the values in object arrays also checks their types, so a byte that comes
            // back as an int fails the test. The two non-sync flags were never set, so they have
            // to come back false.
            Assert.Equal(new object[] { (byte)0xA9, (byte)9, (ushort)300, (ushort)0x1D4C, (byte)5, false, false, true },
                new object[] { back.LowBatteryVoltage, back.ValTXPower, back.SyncSegmentOffset, back.MinRPMForStartDisplay, back.IdleTimeOut, back.NonSyncDisableBattStatus, back.NonSyncEnableSilentMode, back.RestartPlaylistAtNewSync });

            // A block whose CRC does not match gives the defaults.
            data[2]++;
            // Even RestartPlaylistAtNewSync, which was encoded as true, falls back to false.
            back = DeviceConfig.Decode(data);
            Assert.Equal(DeviceConfig.defValTXPower, back.ValTXPower);
            Assert.Equal(DeviceConfig.defMinRPMForStartDisplay, back.MinRPMForStartDisplay);
            Assert.False(back.RestartPlaylistAtNewSync);
        }

        [Fact]
        public void SignatureDecodes()
        {
            // A 128-byte signature page: platform 10 at offset 0, nine ASCII bytes at 1-9, LED
            // count at 29, a ushort at 30, a uint at 96 and a ushort CRC at 126. BitConverter
            // writes these in machine byte order.
            byte[] data = new byte[128];
            data[0] = 10;
            Encoding.ASCII.GetBytes("L v02 v08", 0, 9, data, 1);
            data[29] = 64;
            BitConverter.GetBytes((ushort)512).CopyTo(data, 30);
            BitConverter.GetBytes(131072u).CopyTo(data, 96);
            BitConverter.GetBytes((ushort)0x1A2B).CopyTo(data, 126);
            DeviceSignature signature = DeviceSignature.Decode(data);
            // 10 is expected back as two-digit uppercase hex ("0A") and the CRC as "1A2B". Counts
            // and the address come back in decimal. The CB version keeps its leading space ("
            // v08").
            Assert.Equal("0A", signature.PlatformID);
            Assert.Equal("L", signature.RotationDirection);
            Assert.Equal(" v08", signature.CBHWVersion);
            Assert.Equal("64", signature.NumOfLEDs);
            Assert.Equal("512", signature.NumOfSegments);
            Assert.Equal("131072", signature.SysPicturesStartAddress);
            Assert.Equal("1A2B", signature.SigCRC16);
        }

        [Fact]
        public void PlaylistDataRoundTrip()
        {
            var playlist = new Playlist();
            playlist.Clips.Add(new Clip { Loops = 3, Delay = 100000 });
            playlist.Clips.Add(new Clip { Loops = 1, Delay = 50000 });
            new[] { 0, 5, 7 }.ToList().ForEach(playlist.Clips[0].Pictures.Add);
            playlist.Clips[1].Pictures.Add(2);

            byte[] data = playlist.GetData();
            var read = new Playlist();
            read.SetData(data);
            Assert.Equal(new[] { 3, 1 }, read.Clips.Select(c => c.Loops));
            // Delays come back as doubles, so the expected values are written as double literals.
            Assert.Equal(new[] { 100000d, 50000d }, read.Clips.Select(c => c.Delay));
            Assert.Equal(new[] { 0, 5, 7 }, read.Clips[0].Pictures);
            Assert.Equal(new[] { 2 }, read.Clips[1].Pictures);

            // Flipping bit 0 of byte 17 has to make SetData refuse the data with
            // InvalidOperationException.
            data[10 + 7] ^= 0x01;
            Assert.Throws<InvalidOperationException>(() => read.SetData(data));
        }
    }
}
