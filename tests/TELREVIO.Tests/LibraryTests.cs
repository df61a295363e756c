/*
 * Covers support code: drop-down option lists tied to the config defaults, command-line parsing,
 * resource texts, ProjectSettings derived from a part number together with its XML form, and the
 * update checker reading local files. UpdateChecker is driven through static members
 * (UpdateAddress, CurrentVersion, Checked, Result). Each Check call therefore overwrites the
 * previous address and result, and the assertions after it read the state that call left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TELREVIO.Core;
using TELREVIO.Core.Utils;
using TELREVIO.Entities;
using TELREVIO.Manager.Structure;
using TELREVIO.Manager.Utils;
using TELREVIO.Utils;
using Xunit;

namespace TELREVIO.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void DropDownListsOfferTheConfigValues()
        {
            Assert.Contains(DropDownItem.GetMinRPMForStartDisplay(), i => i.Value == DeviceConfig.defMinRPMForStartDisplay);
            Assert.Contains(DropDownItem.GetLowBatteryVoltage(), i => i.Text == "3.2 V" && i.Value == DeviceConfig.defLowBatteryVoltage);
            // The TX power list has to be exactly 0 through 15, as uint values and in ascending
            // order.
            Assert.Equal(Enumerable.Range(0, 16).Select(i => (uint)i), DropDownItem.GetValTXPower().Select(i => i.Value));
            Assert.Equal("Reflective tape on the tail boom", DropDownItem.GetSynchronizationType().Single().Text);
            // Each idle timeout has to fit in a byte, which is how DeviceConfig holds IdleTimeOut.
            Assert.All(DropDownItem.GetIdleTimeOut(), i => Assert.True(i.Value <= byte.MaxValue));
        }

        [Fact]
        public void ArgumentsAreParsed()
        {
            // Covers the -, --, / and bare prefixes, and both = and : as separators. A repeated
            // name keeps its first value ("first"), a bare flag reads "true", single quotes are
            // stripped, and an unknown key gives null.
            var args = new Arguments(new[] { "-name", "first", "--name", "second", "/flag", "--path=C:\\x", "-quoted:'a b'", "size=9" });
            Assert.Equal("first", args["name"]);
            Assert.Equal("true", args["flag"]);
            Assert.Equal("C:\\x", args["path"]);
            Assert.Equal("a b", args["quoted"]);
            Assert.Equal("9", args["size"]);
            Assert.Null(args["missing"]);
        }

        [Fact]
        public void ResourcesGiveTheTexts()
        {
            Assert.Equal("Line width", new LocalizedDisplayNameAttribute("propertyLineWidth").DisplayName);
            Assert.Equal("Save changes to x.nmd?", string.Format(Strings.msgConfirmSaveOnClose, "x.nmd"));
            Assert.DoesNotContain("|", Strings.nmdFrames);
            // The filter has to hold exactly one '|' and so split into two parts.
            Assert.Equal(2, Strings.msgSystemImageFilter.Split('|').Length);
            Assert.Equal(Path.GetFileName(Strings.manualFileName), Strings.manualFileName);
        }

        [Fact]
        public void ProjectSettingsComeFromThePartNumber()
        {
            // The part number "TLB-512-64" is expected to yield 512 columns and 64 rows.
            var settings = new ProjectSettings { PartNumber = "TLB-512-64", Rotation = 90 };
            Assert.Equal(new object[] { 64, 512, 24, ImageDataFormat.ImageFormat3Bit2 },
                new object[] { settings.Rows, settings.Columns, settings.Device.Platform.BytesPerSegment, settings.ImageFormat });

            var serializer = new XmlSerializer(typeof(ProjectSettings));
            var text = new StringWriter();
            serializer.Serialize(text, settings);
            // Only PartNumber and Rotation are serialized. Columns are still 512 after reading
            // back, so they are derived from the part number rather than stored.
            Assert.Equal(new[] { "PartNumber", "Rotation" },
                System.Xml.Linq.XElement.Parse(text.ToString()).Elements().Select(e => e.Name.LocalName));
            var read = (ProjectSettings)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(90f, read.Rotation);
            Assert.Equal(512, read.Columns);
        }

        /// <summary>
        /// Sets the address, starts the check, then spins without sleeping until Checked turns
        /// true, failing once 10 seconds have passed.
        /// </summary>
        private static void Check(string address)
        {
            UpdateChecker.UpdateAddress = address;
            var watch = Stopwatch.StartNew();
            UpdateChecker.CheckForUpdateAsync();
            while (!UpdateChecker.Checked)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            }
        }

        [Fact]
        public void UpdateCheckerReadsTheUpdateFile()
        {
            // CodeBase is a URI, so LocalPath turns it into a file path before the "update" folder
            // beside the test assembly is located.
            string folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(LibraryTests).Assembly.CodeBase).LocalPath), "update");
            UpdateChecker.CurrentVersion = new Version(1, 0, 0, 0);

            Check(Path.Combine(folder, "newer.xml"));
            Assert.Equal(new Version(1, 1), UpdateChecker.Result.Version);
            Assert.Equal("Example change two.", UpdateChecker.Result.Changes[1].ToString());
            Assert.StartsWith("https://", UpdateChecker.Result.URL);

            Check(new Uri(Path.Combine(folder, "current.xml")).AbsoluteUri);
            Assert.Null(UpdateChecker.Result);

            // A missing file or an empty address gives a null Result rather than an exception.
            Check(Path.Combine(folder, "missing.xml"));
            Assert.Null(UpdateChecker.Result);
            Check("");
            Assert.Null(UpdateChecker.Result);
        }
    }
}
