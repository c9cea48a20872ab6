using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using BarModule;
using CommonModule;
using FluentFTP;
using Newtonsoft.Json;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The application's own logic where Mono reaches it: the update check against an FTP server
    /// that tests/run serves on 127.0.0.1:21 (tests/ftp-root), the EEPROM image and headers and the
    /// shipped chip XML. App, Shell and the Engineering Settings window are WPF types
    /// (PrismApplication_Startup's file-name rules, docking, menus, the session file, the crash handler,
    /// image building and the 1024-byte read), and FTPChecker.GetLatestVersion names a message box:
    /// those are checked by reading.
    /// </summary>
    public class GenericGUIShellTests
    {
        private static readonly string ShippedChipXml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IQS9150_IQS9151_GUI.xml");

        private static Version ScanUpdateFolder(FtpClient client, string folder)
        {
            string basePath = (string)typeof(FTPChecker).GetField("BasePath", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            MethodInfo scan = typeof(FTPChecker).GetMethod("GetLatestExeVersion", BindingFlags.NonPublic | BindingFlags.Static);
            return (Version)scan.Invoke(null, new object[] { client, basePath + folder });
        }

        [Fact]
        public void TheUpdateCheckFindsTheNewestInstallerOnTheServerThatTheSettingNames()
        {
            // The host is a setting of the program; here it is the test server on this machine.
            FTPChecker.FTPHost = "ftp://127.0.0.1";
            Assert.True(FTPChecker.IsFTPAccessible_NoVisibleError());

            // As GetLatestVersion: prelim, then release, with one connection.
            using (var client = new FtpClient(FTPChecker.FTPHost))
            {
                client.Connect();
                Assert.Equal(new Version(1, 39, 0), ScanUpdateFolder(client, "prelim"));
                // A lower release keeps the prelim; "_x64" and "-beta" suffixes, non-installers
                // and names without a version are passed over.
                Assert.Equal(new Version(1, 39, 0), ScanUpdateFolder(client, "release"));
            }
            Assert.Equal("Obvevo Generic GUI 1.39.0-beta.exe", FTPChecker.LatestFileName);
            Assert.Equal("/gui-development/obvevo-generic-gui/prelim/Obvevo Generic GUI 1.39.0-beta.exe", FTPChecker.LatestUpdateURL);
        }

        [Fact]
        public void AnUnreachableUpdateServerIsReportedAsNoUpdateWithoutADialog()
        {
            FTPChecker.FTPHost = "ftp://127.0.0.2";
            Assert.False(FTPChecker.IsFTPAccessible_NoVisibleError());
        }

        /// <summary>
        /// The image's constructor builds a WPF collection view; the methods tested use none.
        /// </summary>
        private static EepromImage NewImage(params string[] liveValues)
        {
            var image = (EepromImage)FormatterServices.GetUninitializedObject(typeof(EepromImage));
            image.Header = new EepromHeader();
            image.Entries = new ObservableCollection<EepromEntry>(liveValues.Select(value => new EepromEntry { StoredValue = 7, LiveValueString = value }));
            return image;
        }

        [Fact]
        public void TheEepromCrcIsCrc16CcittOverTheImageBytes()
        {
            EepromImage image = NewImage();
            // The standard check value of CRC-16/CCITT-FALSE, and its initial value for no data.
            Assert.Equal(0x29B1, image.ComputeCrc(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0xFFFF, image.ComputeCrc(new byte[0]));
        }

        [Fact]
        public void LiveValuesBecomeTheStoredValuesBeforeAnEepromWrite()
        {
            EepromImage image = NewImage("0x1234", null, "0x12345", "FF");
            image.UpdateFromLiveValues();

            // An entry without a live value keeps the stored one; a value above 0xFFFF is stored as 0.
            Assert.Equal(new ushort[] { 0x1234, 7, 0, 0xFF }, image.Entries.Select(entry => entry.StoredValue));
            Assert.Equal(4, image.Header.EntryCount);
        }

        [Fact]
        public void AnEntryReportsItsDifferenceAgainWhenTheLiveValueOrTheStoredImportFlagChanges()
        {
            var entry = new EepromEntry();
            var changed = new List<string>();
            entry.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            entry.LiveValue = 5;
            Assert.Equal(new[] { nameof(EepromEntry.LiveValue), nameof(EepromEntry.IsDifferent) }, changed);
            changed.Clear();
            entry.IsImportable_Stored = true;
            Assert.Equal(new[] { nameof(EepromEntry.IsImportable_Stored), nameof(EepromEntry.IsDifferent) }, changed);
        }

        [Fact]
        public void TheCustomBytesOfAnEepromHeaderAreReadFromTheirHexText()
        {
            var read = new EepromHeader { CustomBytesString = "0A, ff,1" };
            var chip = new CurrentICHeader { CustomBytesString = "0A, ff,1" };
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x01 }, read.CustomData);
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x01 }, chip.CustomData);

            // A trailing comma, a value above FF or non-hex text gives no bytes, never a part.
            foreach (string text in new[] { "0A,", "0A,100", "0A,zz", " " })
            {
                read.CustomBytesString = text;
                chip.CustomBytesString = text;
                Assert.Empty(read.CustomData);
                Assert.Empty(chip.CustomData);
            }
        }

        [Fact]
        public void TheShippedChipXmlDocksTheModulesItStreamsTo()
        {
            var document = new XmlDocument();
            document.Load(ShippedChipXml);
            ICModel.CurrentIC.ICDocument = document;

            // Every pane names a region that a module registers (GraphRegion holds Bar and Scope).
            string[] regions = document.SelectNodes("/IC/DockingManager/*/*").Cast<XmlNode>().Select(pane => pane.Attributes["Content"].Value).ToArray();
            Assert.Equal(new[] { "TreeRegion", "CTManagerRegion", "GraphRegion" }, regions);

            // Each streamed module block lies inside the streamed frame and has its module.
            XmlNode streaming = document.SelectSingleNode("/IC/Streaming");
            int frameLength = streaming.Attributes["Lengths"].Value.Split(',').Sum(int.Parse);
            foreach (XmlNode block in streaming.ChildNodes)
            {
                Assert.NotNull(document.SelectSingleNode("/IC/Modules/" + block.Name));
                Assert.True(int.Parse(block.Attributes["Index"].Value) + block.Attributes["AmountOfBytes"].Value.Split(',').Sum(int.Parse) <= frameLength);
            }

            // The bars show the two streamed channel counts.
            var bars = new BarModel();
            bars.ReadBarNode(document.SelectSingleNode("/IC/Modules/Bar"), null);
            bars.BarCollection.Enqueue(new List<byte> { 0x34, 0x12, 0x78, 0x00 });
            bars.UpdateBarValues();
            Assert.Equal(new double[] { 0x1234, 0x78 }, bars.BarSeries.SelectMany(series => series.Items.Select(item => item.Value)));
        }
    }
}
