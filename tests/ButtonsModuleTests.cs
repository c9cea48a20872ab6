/*
 * Tests of the button bar, run against a CT210 bridge whose Memory array the tests read as the
 * chip's registers. The constructor runs before each test: it loads a Buttons node into the
 * current IC's document, registers a CT210 tool on that bridge as device 1, zeroes the ATI delay
 * and answers ByteModel.FindByte from a per-test dictionary. Each test clicks a button, either
 * through ButtonsClass's static entry points or through the shared ButtonsModel, then checks which
 * bits changed in bridge memory or which buttons are marked. Dispose clears device 1 so no tool
 * carries over into the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BackEnd;
using Bridge;
using ButtonsModule;
using CommonModule;
using Prism.Events;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The button bar's model against the CT210 bridge stand-in: the buttons of /IC/Modules/Buttons
    /// and the button events other modules publish. The view (a WrapPanel of buttons) and the
    /// failure message (a Brush) are checked by reading.
    /// </summary>
    public class ButtonsModuleTests : IDisposable
    {
        private readonly Ct210Bridge bridge = new Ct210Bridge();
        /// <summary>
        /// Register bytes keyed as the settings tree keys them, such as "0xD1_0"; a key that is
        /// absent gives null.
        /// </summary>
        private readonly Dictionary<string, ByteModel> treeBytes = new Dictionary<string, ByteModel>();

        public ButtonsModuleTests()
        {
            var document = new XmlDocument();
            document.LoadXml(
                "<IC><Modules><Buttons ReconfigureDeviceButtonID='reconfig' ATIAllButtonID='ATI' AckResetButtonID='Ack'>" +
                "<Reconfig Name='Reconfigure' Address='0xE0_1' BitIndex='5' Action='SetBit'/>" +
                "<ATI Name='ATI All' Address='0xD0' BitIndex='2' Action='SetBit'/>" +
                "<Ack Name='Ack Reset' Address='0xD0' BitIndex='0' Action='SetBit'/>" +
                "<LP Name='Leave LP' Address='0xD1' BitIndex='7' Action='ClearBit'/>" +
                "</Buttons></Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
            var tool = new DeviceWrapper { TypeOfTool = "CT210" };
            tool.InitializeModel(bridge);
            // Device 1 is the tool the button code writes through; Dispose sets it back to null.
            DeviceDictionary.SetDevDict(1, tool);
            // The ATI test waits at most 2000 ms for the read-back, so the shared model's delay is
            // set to zero here.
            ButtonsModel.buttonsModel.ATIDelay = 0;
            // The settings tree's register map, as ByteDictionary.GetByte answers it.
            ByteModel.FindByte = address => treeBytes.TryGetValue(address, out ByteModel b) ? b : null;
        }

        public void Dispose() => DeviceDictionary.SetDevDict(1, null);

        /// <summary>
        /// Single throws when no button, or more than one, has this ID, so a missing or duplicate
        /// ID fails the test.
        /// </summary>
        private static ButtonNodeModel Button(string id) => ButtonsModel.buttonsModel.Buttons.Single(b => b.ID == id);

        [Fact]
        public void GeneratingTheButtonsBuildsOneButtonPerChildOfTheButtonsNode()
        {
            ButtonsClass.GenerateButtons();
            Assert.Equal(new[] { "Reconfigure", "ATI All", "Ack Reset", "Leave LP" }, ButtonsModel.buttonsModel.Buttons.Select(b => b.ButtonDisplayName));
            // "0xD0" alone is byte 0 of register D0.
            Assert.Equal(("D0", 0), (Button("ATI").Register, Button("ATI").ByteIndex));
        }

        [Fact]
        public void TheReconfigureEventSetsTheNamedButtonsBitAndKeepsTheOtherBytes()
        {
            // Bit 5 of byte 1 (Address 0xE0_1) is set: 0x02 | 0x20 = 0x22, while byte 0 keeps
            // 0x11.
            bridge.Memory[0xE0] = 0x11;
            bridge.Memory[0xE1] = 0x02;
            // The ID is matched without regard to case.
            ButtonsClass.ClickReconfigureDeviceButton();
            Assert.Equal(new byte[] { 0x11, 0x22 }, bridge.Memory.Skip(0xE0).Take(2));
        }

        [Fact]
        public async Task AClearBitButtonClearsItsBit()
        {
            ButtonsClass.GenerateButtons();
            // Clearing bit 7 of 0xFF leaves 0x7F.
            bridge.Memory[0xD1] = 0xFF;
            Assert.True(await ButtonsModel.buttonsModel.ClickButton(Button("LP")));
            Assert.Equal(0x7F, bridge.Memory[0xD1]);
        }

        [Fact]
        public void TheATIAllEventReadsTheSettingsBackAfterWritingTheATIBit()
        {
            byte seen = 0;
            var read = new ManualResetEventSlim();
            // The subscriber records D0 when the read event fires, so seen shows whether the write
            // came before the read.
            EventAg.ReadButtonPressAggregator.GetEvent<PubSubEvent>().Subscribe(() => { seen = bridge.Memory[0xD0]; read.Set(); });
            bridge.Memory[0xD0] = 0;
            ButtonsClass.ClickATIAllButton();
            Assert.True(read.Wait(2000));
            // Bit 2 set on a zero byte gives 0x04.
            Assert.Equal(0x04, seen);
        }

        [Fact]
        public void AckResetStartsStreamingOnlyWhenTheResetIsWaitedForAndStreamingIsOff()
        {
            int starts = 0;
            EventAg.StartStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(() => starts++);
            ICModel.CurrentIC.AckResetSet = true;
            ICModel.CurrentIC.IsStreaming = false;

            // With the reset not waited for, the bit is still written, but streaming does not
            // start.
            ICModel.CurrentIC.WaitForAckReset = false;
            ButtonsClass.ClickAckResetButton();
            Assert.Equal(0, starts);
            Assert.Equal(0x01, bridge.Memory[0xD0] & 0x01);

            ICModel.CurrentIC.WaitForAckReset = true;
            ButtonsClass.ClickAckResetButton();
            Assert.Equal(1, starts);
            // The current IC is shared, so its flags are cleared here to keep them out of later
            // tests.
            ICModel.CurrentIC.AckResetSet = ICModel.CurrentIC.WaitForAckReset = false;
        }

        /// <summary>The chip takes reads but a write (commands 0x10, 0x12) times out.</summary>
        private class WriteTimeOutBridge : Ct210Bridge
        {
            protected override void Receive(byte[] r)
            {
                // Chosen per request from the command byte and set before the base handles it, so
                // reads are answered and writes time out.
                TimeOut = r[1] == 0x10 || r[1] == 0x12;
                base.Receive(r);
            }
        }

        [Fact]
        public void AFailedReadWritesNothingAndAFailedWriteMarksNothing()
        {
            ButtonsClass.GenerateButtons();
            bridge.Memory[0xE1] = 0x02;
            // The read before the write times out, so PressButton returns false and E1 keeps 0x02.
            bridge.TimeOut = true;
            Assert.False(ButtonsModel.buttonsModel.PressButton(Button("Reconfig")));
            bridge.TimeOut = false;
            Assert.Equal(0x02, bridge.Memory[0xE1]);

            // Replaces device 1: the read succeeds, the write times out, and the button stays
            // unmarked.
            var tool = new DeviceWrapper { TypeOfTool = "CT210" };
            tool.InitializeModel(new WriteTimeOutBridge());
            DeviceDictionary.SetDevDict(1, tool);
            Assert.False(ButtonsModel.buttonsModel.PressButton(Button("LP")));
            Assert.False(Button("LP").IsActive);
        }

        [Fact]
        public void AfterASettingsReadAButtonIsMarkedWhenItsBitHoldsWhatItWrites()
        {
            ButtonsClass.GenerateButtons();
            // 0x20 has bit 5 set, which is what Reconfig's SetBit writes; D1's 0x00 has bit 7
            // clear, which is what LP's ClearBit leaves.
            treeBytes["0xE0_1"] = new ByteModel { HexValue = 0x20 };
            // "0xD1" is byte 0 of D1, which the tree keys "0xD1_0".
            treeBytes["0xD1_0"] = new ByteModel { HexValue = 0x00 };
            ButtonsClass.CheckToggleButtonStatus();
            Assert.True(Button("Reconfig").IsActive);
            // A ClearBit button is marked while its bit is clear.
            Assert.True(Button("LP").IsActive);
        }
    }
}
