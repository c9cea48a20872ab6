using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CommonModule;
using TreeSettingsModule;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// TreeSettingsModel holds a Window and brushes, which Mono cannot load: the read and the
    /// write of all settings through the bridge, DecodeHFile (the .h import) and the module checks
    /// after a read are followed by reading. Mono reaches the register map, the .h text the
    /// export and the "recent settings" file write, the Intel HEX records of the hex export and
    /// the Mastery table.
    /// </summary>
    public class TreeSettingsModuleTests
    {
        // Block 0x10: byte 0 with a check (bit 0) and a slider (bits 4-7), bytes 2-3 one 12-bit
        // setting. Block 0x20 has no byte nodes (AmountOfBytes 2). Block 0x30 stays out of .h files.
        private const string Tree = @"<Tree AmountOfBytesPerAddress='2'>
  <Sys Name='System' StartAddress='0x10' AmountOfBytes='4'>
    <SysCtrl Name='Control' Address='0x10_0'><Enable UIControl='Check'/><Level UIControl='Slider'/></SysCtrl>
    <Timeout Name='Timeout' Address='0x10_2'><Time UIControl='MultiByteProperty'/></Timeout>
  </Sys>
  <Gain Name='Gains' StartAddress='0x20' AmountOfBytes='2'/>
  <Info Name='Info' StartAddress='0x30' AmountOfBytes='1' ExcludeFromHFile='true'><Ver Name='Version' Address='0x30_0'/></Info>
</Tree>";

        private static PropertyModel check, level, timeLow;

        private static XmlNode LoadTree()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Tree);
            ByteDictionary.byteDict.Clear();
            ByteModel.FindByte = ByteDictionary.GetByte;
            check = new PropertyModel { Name = "Enable", TypeOfControl = "TreeCheck", Index = 0 };
            level = new PropertyModel { Name = "Level", TypeOfControl = "TreeSlider", StartIndex = 4, EndIndex = 7 };
            timeLow = new PropertyModel { Name = "Time", TypeOfControl = "MultiByteProperty_0", StartIndex = 0, EndIndex = 7, MultiByteStartIndex = 0, MultiByteEndIndex = 7, OtherAddress = "0x10_3" };
            var timeHigh = new PropertyModel { Name = "Time", TypeOfControl = "MultiByteProperty_1", StartIndex = 0, EndIndex = 3, MultiByteStartIndex = 8, MultiByteEndIndex = 11, OtherAddress = "0x10_2" };
            ByteDictionary.SetByte("0x10_0", new ByteModel { Name = "SysCtrl", Properties = { check, level } });
            ByteDictionary.SetByte("0x10_1", new ByteModel { Name = "Sys_1", HexValue = 0x5A });
            ByteDictionary.SetByte("0x10_2", new ByteModel { Name = "Timeout", Properties = { timeLow } });
            ByteDictionary.SetByte("0x10_3", new ByteModel { Name = "Timeout_1", Properties = { timeHigh } });
            ByteDictionary.SetByte("0x20_0", new ByteModel { HexValue = 0x07 });
            ByteDictionary.SetByte("0x20_1", new ByteModel { HexValue = 0x80 });
            ByteDictionary.SetByte("0x30_0", new ByteModel { HexValue = 0x01 });
            return doc.DocumentElement;
        }

        // ---- register map ----

        /// <summary>The job: after a read the map is copied; the change watch compares each byte with that copy.</summary>
        [Fact]
        public void SnapshotAfterReadKeepsTheReadValuesWhileTheTreeChanges()
        {
            LoadTree();
            Dictionary<string, ByteModel> read = ByteDictionary.CloneDictionaryCloningValues<string, ByteModel>(ByteDictionary.byteDict);

            check.TreeCheck = true;
            ByteModel current = ByteDictionary.GetByte("0x10_0");
            current.CalculateHexValueFromProperties();

            Assert.Equal(0x01, current.HexValue);
            Assert.Equal(0x00, read["0x10_0"].HexValue);
            Assert.Null(ByteDictionary.GetByte("0x99_0"));
        }

        // ---- .h files ----

        /// <summary>The job: the written .h defines every register byte of the tree (a 12-bit setting as its two bytes) with its value.</summary>
        [Fact]
        public void HFileDefinesEveryRegisterByteWithItsValue()
        {
            XmlNode tree = LoadTree();
            check.TreeCheck = true;
            level.TreeSlider = 0xC;
            timeLow.TreeSlider = 0x3E8;

            List<string> lines = HFile.Lines(tree, "IQS-123", "PFX_");

            Assert.Contains("#ifndef IQS_123_INIT_H", lines);
            Assert.Equal(new[]
            {
                "#define PFX_SYSCTRL 0xC1 // 0x10_0",
                "#define PFX_TIMEOUT_0 0xE8 // 0x10_2",
                "#define PFX_TIMEOUT_1 0x03 // 0x10_3",
                "#define PFX_GAIN_0 0x07 // 0x20_0",
                "#define PFX_GAIN_1 0x80 // 0x20_1",
            }, lines.Where(l => l.StartsWith("#define PFX_")));
        }

        // ---- hex export ----

        private static List<string> Hex() => new List<string>
        {
            ":020000040001F9",                        // upper address 0x0001xxxx
            ":040010001122334442",                    // 0x10010..0x10013
            ":00000001FF",
        };

        /// <summary>The job: the settings bytes go into the data records by absolute address, each record with a new checksum.</summary>
        [Fact]
        public void HexExportWritesBytesIntoTheirRecordWithANewChecksum()
        {
            List<string> hex = Hex();

            List<uint> missing = IntelHex.ReplaceBytes(hex, new Dictionary<uint, byte> { [0x10011] = 0xAB, [0x10013] = 0x01 });

            Assert.Empty(missing);
            Assert.StartsWith(":0400100011AB3301", hex[1]);
            int sum = Enumerable.Range(0, (hex[1].Length - 1) / 2).Sum(i => System.Convert.ToInt32(hex[1].Substring(1 + 2 * i, 2), 16));
            Assert.Equal(0, sum & 0xFF);
            Assert.Equal(new byte?[] { 0x11, 0xAB, 0x33, 0x01, null }, IntelHex.ReadBytes(hex, 0x10010, 5));
        }

        [Fact]
        public void BytesOutsideTheDataRecordsAreReportedAndNothingElseChanges()
        {
            List<string> hex = Hex();

            List<uint> missing = IntelHex.ReplaceBytes(hex, new Dictionary<uint, byte> { [0x0010] = 0xAB, [0x10014] = 0xCD });

            Assert.Equal(new uint[] { 0x0010, 0x10014 }, missing);
            Assert.Equal(Hex(), hex);
        }

        // ---- Mastery export ----

        /// <summary>
        /// The job: the table's transactions are read, the tree's registers are offered as new ones
        /// (two bytes per address, low byte first), and the table is written back.
        /// </summary>
        [Fact]
        public void MasteryTableIsReadAndWrittenBackWithTheTreeRegisters()
        {
            XmlNode tree = LoadTree();
            level.TreeSlider = 1;
            var hex = new List<string> { ":0800000034120100FFFFFFFFB5", ":00000001FF" };

            List<(string, string)> table = Mastery.ReadTable(hex, 0, 8);
            List<(string, string)> offered = Mastery.Transactions(tree, 2, block => int.Parse(block.Attributes["AmountOfBytes"].Value));

            Assert.Equal(new[] { ("1234", "0001"), ("FFFF", "FFFF") }, table);
            Assert.Equal(new[] { ("0010", "5A10"), ("0011", "0000"), ("0020", "8007") }, offered);

            table[1] = offered[2];
            IntelHex.ReplaceBytes(hex, Mastery.TableBytes(table, 0));
            Assert.Equal(new[] { ("1234", "0001"), ("0020", "8007") }, Mastery.ReadTable(hex, 0, 8));
        }
    }
}
