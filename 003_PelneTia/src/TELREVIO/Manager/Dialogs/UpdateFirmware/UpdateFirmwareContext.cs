/*
 * Holds the firmware dialog's choices and resolves which image file to send to the device.
 */
namespace TELREVIO.Manager.Dialogs.UpdateFirmware
{
    using TELREVIO.Manager.Entities;
    using System;

    public class UpdateFirmwareContext
    {
        public UpdateType UpdateType { get; set; }
        public FirmwareType FirmwareType { get; set; }
        public string CustomFirmwarePath { get; set; }
        public string DefaultFirmwarePath
        {
            get
            {
                if (this.Platform != null)
                {
                    return this.Platform.FirmwarePath;
                }
                return null;
            }
        }
        public string FirmwarePath
        {
            get
            {
                // Default takes the platform's path, which is null without a platform; any other
                // type takes CustomFirmwarePath.
                return this.FirmwareType == FirmwareType.Default ? DefaultFirmwarePath : CustomFirmwarePath;
            }
        }
        public byte PlatformID { get; set; }
        public Platform Platform { get; set; }
    }
}
