using System;
using System.Text;

namespace TELREVIO.Manager.Structure
{
    /// <summary>
    /// Holds the device signature as display strings. The field initializers are only defaults, and
    /// Decode overwrites every one of them.
    /// </summary>
    public class DeviceSignature
    {

        /// <summary>
        /// Platform ID
        /// </summary>
        public String PlatformID = "0";
        /// <summary>
        /// Current Rotation Direction (R)ight, (L)eft 
        /// </summary>
        public String RotationDirection = "R";
        /// <summary>
        /// PIC Address width. 
        /// </summary>
        public String PicMemorySize = "0";
        /// <summary>
        /// In bytes
        /// </summary>
        public String NumOfBytesPerSegment = "0";
        /// <summary>
        /// Picture Width. In Dot
        /// </summary>
        public String PictureSize = "0";
        /// <summary>
        /// LED Hardware Version
        /// </summary>
        public String LEDStripHWVersion = " v02";
        /// <summary>
        /// Control Board Hardware Version. 
        /// </summary>
        public String CBHWVersion = " v08";
        /// <summary>
        /// 8 digit code of Date of Manufacture, YYYYMMDD.
        /// </summary>
        public String ManufactureDate = "YYYYMMDD";
        /// <summary>
        /// Serial Number
        /// </summary>
        public String SerialNumber = "NNNNNNNN";
        /// <summary>
        /// Total LEDs in the strip
        /// </summary>
        public String NumOfLEDs = "0";
        /// <summary>
        /// Total useful rotational steps that create a perfect circle.
        /// </summary>
        public String NumOfSegments = "512";
        /// <summary>
        /// Battery percentage slope 
        /// </summary>
        public String BattStatK = "0";
        /// <summary>
        /// Battery percentage fix number 
        /// </summary>
        public String BattStatQ = "0";
        /// <summary>
        /// Critcal Battery Level, the device will not start up if battery voltage lower than critical limit. 
        /// Support 1 decimal place.  For example 160 means 16 volt. 
        /// </summary>
        public String CritalBatteryVoltage = "160";
        /// <summary>
        /// Time of display "Critical Battery Level" message each time, unit in 5seconds
        /// </summary>
        public String DisplayCriticBattTime = "200";
        /// <summary>
        /// Time of display "Low Battery Level" message each time, unit in 5seconds
        /// </summary>
        public String DisplayLowBattTime = "1200";
        /// <summary>
        /// Flash memory starting address of system pictures
        /// </summary>
        public String SysPicturesStartAddress = "131072";
        /// <summary>
        /// Flash memory starting address of playlist data
        /// </summary>
        public String PlaylistStartAddress = "0";
        /// <summary>
        /// Flash reserved starting address for PAT table
        /// </summary>
        public String PATStartAddress = "65536";
        public String MaxAllowedRPM = "2000";
        public String ManufactureName = "TELREVIO";
        public String SigCRC16 = "0";

        /// <summary>
        /// Decode device signature
        /// </summary>
        /// <param name="SignatureData"></param>
        public static DeviceSignature Decode(Byte[] SignatureData)
        {
            // Decode needs at least 128 bytes, because the last read is two bytes at offset 126. A
            // shorter array throws an ArgumentException or IndexOutOfRangeException, and null
            // throws.
            DeviceSignature ds = new DeviceSignature();

            // Shown as two uppercase hex digits, so the value 10 becomes "0A".
            ds.PlatformID = SignatureData[0].ToString("X2");
            // A single byte read as ASCII, such as "R" or "L".
            ds.RotationDirection = Encoding.ASCII.GetString(new Byte[] { SignatureData[1] });
            // Bytes 2 to 37 are packed with no gaps. The text fields are fixed width, so any
            // padding bytes stay in the string.
            ds.LEDStripHWVersion = Encoding.ASCII.GetString(SignatureData, 2, 4);
            ds.CBHWVersion = Encoding.ASCII.GetString(SignatureData, 6, 4);
            ds.ManufactureDate = Encoding.ASCII.GetString(SignatureData, 10, 8);
            ds.SerialNumber = Encoding.ASCII.GetString(SignatureData, 18, 8);
            ds.PicMemorySize = SignatureData[26].ToString();
            ds.NumOfBytesPerSegment = SignatureData[27].ToString();
            ds.PictureSize = SignatureData[28].ToString();
            ds.NumOfLEDs = SignatureData[29].ToString();
            // BitConverter uses machine byte order, which on little-endian hosts reads bytes
            // 30=0x00 and 31=0x02 as 512.
            ds.NumOfSegments = BitConverter.ToUInt16(SignatureData, 30).ToString();
            ds.BattStatK = SignatureData[32].ToString();
            ds.BattStatQ = SignatureData[33].ToString();
            // Read from a single byte, so the value can only be 0 to 255, which is 0.0 to 25.5
            // volts at one decimal place.
            ds.CritalBatteryVoltage = SignatureData[34].ToString();
            // This reads a two-byte field starting at the odd offset 35, so it uses bytes 35 and
            // 36.
            ds.DisplayCriticBattTime = BitConverter.ToUInt16(SignatureData, 35).ToString();
            ds.DisplayLowBattTime = BitConverter.ToUInt16(SignatureData, 37).ToString();
            // Bytes 39 to 95 are never read. The fields from here on use fixed offsets 96 to 127.
            ds.SysPicturesStartAddress = BitConverter.ToUInt32(SignatureData, 96).ToString();
            ds.PlaylistStartAddress = BitConverter.ToUInt32(SignatureData, 100).ToString();
            ds.PATStartAddress = BitConverter.ToUInt32(SignatureData, 104).ToString();
            ds.MaxAllowedRPM = BitConverter.ToUInt16(SignatureData, 108).ToString();
            // This keeps all 16 bytes, including any trailing NUL or space padding.
            ds.ManufactureName = Encoding.ASCII.GetString(SignatureData, 110, 16);
            // Stored as four hex digits, such as "1A2B".
            ds.SigCRC16 = BitConverter.ToUInt16(SignatureData, 126).ToString("X4");

            return ds;
        }
    }
}
