/*
 * Supplies fixed choices for device settings, one static method per setting. Each choice pairs the
 * display text with the raw value stored in the configuration. Each call builds a new list, so a
 * caller can change its copy without affecting other callers.
 */
using System.Collections.Generic;
using TELREVIO.Core;

namespace TELREVIO.Manager.Utils
{
    public class DropDownItem
    {
        public string Text { get; set; }

        public uint Value { get; set; }

        /// <summary>
        /// Raw values fall as the RPM rises. The first, 0xFFFA, equals
        /// DeviceConfig.defMinRPMForStartDisplay, so a default configuration shows as 100 RPM.
        /// </summary>
        public static List<DropDownItem> GetMinRPMForStartDisplay()
        {
            return new List<DropDownItem>()
            {
                new DropDownItem() { Text = "100 RPM", Value = 0xFFFA },
                new DropDownItem() { Text = "200 RPM", Value = 0x927C },
                new DropDownItem() { Text = "400 RPM", Value = 0x493E },
                new DropDownItem() { Text = "600 RPM", Value = 0x30D4 },
                new DropDownItem() { Text = "800 RPM", Value = 0x249F },
                new DropDownItem() { Text = "1000 RPM", Value = 0x1D4C },
                new DropDownItem() { Text = "1200 RPM", Value = 0x186A },
                new DropDownItem() { Text = "1500 RPM", Value = 0x1388 },
                new DropDownItem() { Text = "1800 RPM", Value = 0x1046 },
                new DropDownItem() { Text = "1900 RPM", Value = 0x0F6B },
                new DropDownItem() { Text = "2000 RPM", Value = 0x0EA6 },
                new DropDownItem() { Text = "2100 RPM", Value = 0x0DF3 },
                new DropDownItem() { Text = "2250 RPM", Value = 0x0D05 },
                new DropDownItem() { Text = "2500 RPM", Value = 0x0BB8 },
            };
        }

        /// <summary>
        /// Values are raw threshold bytes, not volts. 0xB4, labelled 3.2 V, equals
        /// DeviceConfig.defLowBatteryVoltage, so a default configuration selects that entry.
        /// </summary>
        public static List<DropDownItem> GetLowBatteryVoltage()
        {
                return new List<DropDownItem>()
                {
                    new DropDownItem() { Text = "2.7 V", Value = 0x99 },
                    new DropDownItem() { Text = "2.8 V", Value = 0x9E },
                    new DropDownItem() { Text = "2.9 V", Value = 0xA3 },
                    new DropDownItem() { Text = "3.0 V", Value = 0xA9 },
                    new DropDownItem() { Text = "3.1 V", Value = 0xAE },
                    new DropDownItem() { Text = "3.2 V", Value = 0xB4 },
                    new DropDownItem() { Text = "3.3 V", Value = 0xB8 },
                    new DropDownItem() { Text = "3.4 V", Value = 0xBD },
                    new DropDownItem() { Text = "3.5 V", Value = 0xC3 },
                    new DropDownItem() { Text = "3.6 V", Value = 0xC8 },
                    new DropDownItem() { Text = "3.7 V", Value = 0xCD },
                    new DropDownItem() { Text = "3.8 V", Value = 0xD2 },
                    new DropDownItem() { Text = "3.9 V", Value = 0xD7 },
                    new DropDownItem() { Text = "4.0 V", Value = 0xDD },
                };
        }

        /// <summary>
        /// Sixteen levels from 0 to 15, each labelled with its own number; the default ValTXPower
        /// of 5 is among them.
        /// </summary>
        public static List<DropDownItem> GetValTXPower()
        {
            List<DropDownItem> items = new List<DropDownItem>();
            for (uint i = 0; i < 16; i++)
            {
                items.Add(new DropDownItem() { Text = i.ToString(), Value = i });
            }
            return items;
        }

        /// <summary>
        /// A single choice with localized text and value 0.
        /// </summary>
        public static List<DropDownItem>  GetSynchronizationType() 
        {
            return new List<DropDownItem>() { 
                new DropDownItem() {Text = Strings.lblReflectiveTapeTailBoom , Value = 0 }};
        }

        /// <summary>
        /// Each value is the minute count shown in its text; 0 matches the IdleTimeOut of a fresh
        /// DeviceConfig.
        /// </summary>
        public static List<DropDownItem> GetIdleTimeOut()
        {
            return new List<DropDownItem>()
            {
                new DropDownItem() { Text = "0 min", Value = 0 },
                new DropDownItem() { Text = "1 min", Value = 1 },
                new DropDownItem() { Text = "5 min", Value = 5 },
                new DropDownItem() { Text = "10 min", Value = 10 },
                new DropDownItem() { Text = "30 min", Value = 30 },
            };
        }
    }
}
