/*
 * Turns the fixed 73-byte device information reply into typed fields and formats them for display.
 * It also packs device configuration into and out of a 256-byte block guarded by a CRC16.
 * DecodeInfo checks the length, the trailing carriage return and the checksum before it reads any
 * field, and it returns a new object instead of filling the one it is called on.
 * DeviceConfig.Decode falls back to built-in defaults when the CRC does not match. Encode fills
 * unused bytes with 0xFF and stamps the CRC last, so Decode accepts the result.
 */
using System;
using System.Text;


namespace TELREVIO.Manager.Structure
{
    public class DeviceInfo
    {
        public byte FWPlatformID;
        public string CPVersion;
        public string FirmwareVersion;
        public byte HWPlatformID;
        public Direction RotateDirection;
        public string LEDStripHWVersion;
        public string CBHWVersion;
        public string ManufactureDate;
        public string SerialNumber;
        public byte PictureMemorySizeMB;
        public byte NumOfBytesPerSegment;
        public byte PictureSizeKB;
        public decimal BatteryVoltage;
        public decimal DongleVoltage;
        public UInt32 SysPicsCRC32;
        public byte BAUDCTRLA;
        public byte BAUDCTRLB;
        public UInt32 Status;
        public bool StatusCharging;
        public byte CheckSum;

        public DeviceInfo DecodeInfo(byte[] info)
        {
            if (info.Length != 73) throw new Exception("Error decode info");
            if (info[info.Length - 1] != '\r') throw new Exception("Error decode info");

            // The checksum covers bytes 0 to 70 and is stored at 71, with the carriage return at
            // 72; any mismatch throws.
            if (Core.RS232Device.GetCheckSum(info, 0, 71) != info[71]) throw new Exception("Checksum error");

            // Text fields are fixed-width ASCII slices, e.g. the 21-byte firmware version at 9 to
            // 29. BitConverter reads multi-byte numbers in the machine's byte order. The battery
            // value is scaled linearly and the dongle value is left raw; StatusCharging is bit 0
            // of the low Status byte.
            return new DeviceInfo()
            {
                FWPlatformID = info[0],
                CPVersion = System.Text.Encoding.ASCII.GetString(info, 1, 8),
                FirmwareVersion = System.Text.Encoding.ASCII.GetString(info, 9, 21),
                HWPlatformID = info[30],
                RotateDirection = (info[31] == (byte)'R') ? Direction.Up : Direction.Down,
                LEDStripHWVersion = System.Text.Encoding.ASCII.GetString(info, 32, 2) + "." + System.Text.Encoding.ASCII.GetString(info, 34, 2),
                CBHWVersion = System.Text.Encoding.ASCII.GetString(info, 36, 2) + "." + System.Text.Encoding.ASCII.GetString(info, 38, 2),
                ManufactureDate = System.Text.Encoding.ASCII.GetString(info, 40, 8),
                SerialNumber = System.Text.Encoding.ASCII.GetString(info, 48, 8),
                PictureMemorySizeMB = info[56],
                NumOfBytesPerSegment = info[57],
                PictureSizeKB = info[58],
                BatteryVoltage = BitConverter.ToUInt16(info, 59) * 0.0000750223795573125m - 0.24583m,
                DongleVoltage = BitConverter.ToInt16(info, 61),
                SysPicsCRC32 = BitConverter.ToUInt32(info, 63),
                BAUDCTRLA = info[67],
                BAUDCTRLB = info[68],
                Status = BitConverter.ToUInt16(info, 69),
                StatusCharging = ((info[69] & 0x01) == 1) ? true : false,
                CheckSum = info[71]

            };
        }

        /// <summary>
        /// Expects 8 characters, one separator and then a 12-digit timestamp from index 9 (9 + 12 =
        /// 21). It returns the 8 characters, a 'b' and the re-printed timestamp; ParseExact throws
        /// FormatException on any other tail.
        /// </summary>
        public string GetFirmwareFile()
        {
            string dateStr = this.FirmwareVersion.Substring(9);
            DateTime date = DateTime.ParseExact(dateStr, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
            return string.Format("{0}b{1}", this.FirmwareVersion.Substring(0, 8) , date.ToString("yyyyMMddHHmm"));
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(Core.Strings.deviceSerialNumber, this.SerialNumber);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceManufactureDate, this.ManufactureDate);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceFirmwareVersion, this.FirmwareVersion);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceBladeDirection, this.RotateDirection == Direction.Up ? Core.Strings.deviceBladeDirectionUp : Core.Strings.deviceBladeDirectionDown);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceBatteryVoltage, this.BatteryVoltage.ToString("0.00"));
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.devicePictureSize, this.PictureSizeKB);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceCBVersion, this.CBHWVersion);
            sb.AppendLine();
            sb.AppendFormat(Core.Strings.deviceStripVesion, this.LEDStripHWVersion);
            sb.AppendLine();
            
            // E.g. 128 MB and 32 KB pictures give (131072 - 128) / 32 - 256 = 3836. A picture size
            // of 0 throws DivideByZeroException.
            sb.AppendFormat(Core.Strings.devicePictureMemorySize, (uint)((this.PictureMemorySizeMB * 1024 - 128) / this.PictureSizeKB) - (this.PictureSizeKB * 8u));

            sb.AppendLine();
            return sb.ToString();
        }
    }

    public class DeviceConfig
    {
        /// <summary>
        /// Three of these seed field initialisers, so they are also what a failed Decode returns.
        /// </summary>
        public const byte defConfStatusBits = 0x00;
        public const byte defLowBatteryVoltage = 0xB4;
        public const byte defValTXPower = 0x05;
        public const ushort defSyncSegmentOffset = 0x0000;
        public const ushort defMinRPMForStartDisplay = 0xFFFA;
        public const byte defIdleTimeOut = 0x00;
        public const byte defConfigVersion = 0x00;

        public ushort SyncSegmentOffset;
        public byte LowBatteryVoltage = defLowBatteryVoltage;
        public byte ValTXPower = defValTXPower;
        public ushort MinRPMForStartDisplay = defMinRPMForStartDisplay;
        public byte IdleTimeOut;
        public byte ConfigVersion;
        public ushort ConfigCRC16;

        public bool NonSyncDisableBattStatus;
        public bool NonSyncEnableSilentMode;
        public bool RestartPlaylistAtNewSync;

      
        public static DeviceConfig Decode(byte[] ConfigData)
        {
            DeviceConfig ans = new DeviceConfig();
            // Needs at least 256 bytes: the CRC16 of bytes 0 to 253 must equal the value at 254 to
            // 255, or the defaults come back with no error.
            if (Core.RS232Device.CRC16(ConfigData, 0, 254) != BitConverter.ToUInt16(ConfigData, 254))
            {
                return ans;
            }

            // Byte 0 holds three flag bits, 0x01, 0x02 and 0x04. The other fields sit at offsets
            // 1, 2, 3-4, 5-6, 7 and 253, the same ones Encode writes.
            ans.NonSyncDisableBattStatus = ((ConfigData[0] & 0x01) == 0x01) ? true : false;
            ans.NonSyncEnableSilentMode = ((ConfigData[0] & 0x02) == 0x02) ? true : false;
            ans.RestartPlaylistAtNewSync = ((ConfigData[0] & 0x04) == 0x04) ? true : false;

            ans.LowBatteryVoltage = ConfigData[1];
            ans.ValTXPower = ConfigData[2];
            ans.SyncSegmentOffset = BitConverter.ToUInt16(ConfigData, 3); 
            ans.MinRPMForStartDisplay = BitConverter.ToUInt16(ConfigData, 5);
            ans.IdleTimeOut = ConfigData[7];
            ans.ConfigVersion = ConfigData[253];
            return ans;
        }

        public static byte[] Encode(DeviceConfig configStruct)
        {
            // Bytes outside the written fields stay 0xFF. Byte 0 starts at 0, so only the chosen
            // flag bits end up set.
            byte[] ans = new byte[256];
            for (int i = 0; i < ans.Length; i++)
            {
                ans[i] = 0xFF;
            }
            ans[0] = 0x00;

            if (configStruct.NonSyncDisableBattStatus)
            {
                ans[0] = (byte)(ans[0] | 0x01);
            }

            if (configStruct.NonSyncEnableSilentMode)
            {
                ans[0] = (byte)(ans[0] | 0x02);
            }
            
            if (configStruct.RestartPlaylistAtNewSync)
            {
                ans[0] = (byte)(ans[0] | 0x04);
            }

            ans[1] = configStruct.LowBatteryVoltage;
            ans[2] = configStruct.ValTXPower;
            Array.Copy(BitConverter.GetBytes(configStruct.SyncSegmentOffset), 0, ans, 3, 2);
            Array.Copy(BitConverter.GetBytes(configStruct.MinRPMForStartDisplay), 0, ans, 5, 2);
            ans[7] = configStruct.IdleTimeOut;
            ans[253] = configStruct.ConfigVersion;
            // The CRC is computed last, over bytes 0 to 253 including the filler.
            Array.Copy(BitConverter.GetBytes(Core.RS232Device.CRC16(ans, 0, 254)), 0, ans, 254, 2);
            return ans;
        }
    }
}
