using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackEnd;
using Bridge;
using CommonModule;
using Prism.Events;
using Xunit;
using static BackEnd.CT210_constants;
using static BackEnd.DS200_constants;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The back end's device layer driving the bridge stand-ins (stubs/Bridge) in the place of the CT210, DS200 and Pico W.
    /// </summary>
    public class BackEndTests
    {
        private static DeviceWrapper Ct210(Ct210Bridge bridge)
        {
            DeviceWrapper tool = new DeviceWrapper { TypeOfTool = "CT210" };
            tool.InitializeModel(bridge);
            return tool;
        }

        private static DeviceWrapper Ds200(Ds200Bridge bridge) => new DeviceWrapper { TypeOfTool = "DS200", ds200 = new DS200(bridge) };

        private static List<byte[]> Take(BlockingCollection<byte[]> queue, int count) =>
            Enumerable.Range(0, count).Select(_ => { Assert.True(queue.TryTake(out byte[] item, 2000)); return item; }).ToList();

        /// <summary>register's bytes in the stand-in's memory.</summary>
        private static IEnumerable<byte> At(BridgeStream bridge, int register, int count) => bridge.Memory.Skip(register * bridge.RegisterWidth).Take(count);

        /// <summary>The Update button shows when the bridge that was connected runs older firmware than the program carries.</summary>
        [Fact]
        public void TheFirmwareUpgradeIsOfferedForOlderFirmware()
        {
            Ct210(new Ct210Bridge { Version = new byte[] { 1, 0, 7 } });
            Assert.True(RalveVik.STFirmwareUpgrader.IsOutOfDate());
            Ct210(new Ct210Bridge { Version = new byte[] { 1, 1, 0 } });
            Assert.False(RalveVik.STFirmwareUpgrader.IsOutOfDate());

            Assert.True(RalveVik.STFirmwareUpgrader.IsOutOfDate_DS200(Ds200(new Ds200Bridge { GitTag = "v1.0.3" }).ds200.buildInfo.Gittag));
            Assert.False(RalveVik.STFirmwareUpgrader.IsOutOfDate_DS200(Ds200(new Ds200Bridge { GitTag = "v1.0.4-3-g1a2b3c4" }).ds200.buildInfo.Gittag));
            Assert.True(RalveVik.STFirmwareUpgrader.IsOutOfDate_DS200(Ds200(new Ds200Bridge { Silent = true }).ds200.buildInfo.Gittag));
        }

        /// <summary>
        /// The register address is as wide as the chip's (the tool's address size), whatever the text's digits; a leading
        /// "0x" is read as the memory map gives it.
        /// </summary>
        [Fact]
        public void RegistersWrittenThroughTheCT210ReadBackAtTheChipsAddressWidth()
        {
            Ct210Bridge bridge = new Ct210Bridge();
            DeviceWrapper tool = Ct210(bridge);
            tool.AddressSize = I2C_ADDRSIZE.ADDR_1BYTE;
            byte[] data = Enumerable.Range(1, 40).Select(i => (byte)i).ToArray();
            Assert.Equal(CTDevice.STATUS_OK, tool.CommsWrite("20", data)[1]);
            Assert.Equal(data, tool.I2CRead("20", 40).Skip(4));
            Assert.Equal(data, At(bridge, 0x20, 40));
            tool.CommsWrite("0050", new byte[] { 0xAB });
            Assert.Equal(0xAB, tool.I2CRead("0x50", 1)[4]);
            Assert.Equal(0xAB, bridge.Memory[0x50]);

            bridge = new Ct210Bridge { AddressBytes = 2 };
            tool = Ct210(bridge);
            tool.AddressSize = I2C_ADDRSIZE.ADDR_2BYTE;
            tool.CommsWrite("50", new byte[] { 0xCD });
            Assert.Equal(0xCD, tool.I2CRead("0x0050", 1)[4]);
            Assert.Equal(0xCD, bridge.Memory[0x50]);
        }

        /// <summary>Failed transfers, and a bridge that does not answer, give the bridge's error reply: [1] 0x0E, [5] the code.</summary>
        [Fact]
        public void AFailedTransferReturnsTheErrorStatusAndCode()
        {
            Ct210Bridge bridge = new Ct210Bridge { TimeOut = true };
            DeviceWrapper tool = Ct210(bridge);
            byte[] reply = tool.I2CRead("00", 2);
            Assert.Equal((byte)REPLY_STATUS.I2C_ERROR, reply[1]);
            Assert.Equal(CTDevice.ERR_TIMEOUT, reply[5]);

            bridge.TimeOut = false;
            tool.ConfigI2C(I2C_TYPE.NO_RDY, I2C_PULLUP.PULLUP_ON, 0x45, I2C_RDYPIN.RDY_PIN10, I2C_STOP.I2C_STOP_END, I2C_POLL.TX_PHASE,
                           I2C_FASTLEVELSHIFTERS.OFF, I2C_PORTNUM.PORT0, I2C_ADDRSIZE.ADDR_1BYTE);
            reply = tool.I2CRead("00", 2);
            Assert.Equal((byte)REPLY_STATUS.I2C_ERROR, reply[1]);
            Assert.Equal(CTDevice.ERR_NACK, reply[5]);

            bridge.Silent = true;
            ((CTDevice)tool).ReplyTimeoutMs = 50;
            Assert.Equal(new[] { (byte)REPLY_STATUS.I2C_ERROR, CTDevice.ERR_TIMEOUT }, tool.I2CRead("00", 2).Where((_, i) => i == 1 || i == 5));
            Assert.False(tool.StopStreaming());
            Assert.Equal(CTDevice.ERR_TIMEOUT, new DeviceWrapper().I2CRead("00", 1)[5]);
        }

        /// <summary>The CT210 streams the blocks its stream set-up named, in sequenced packets, in either event mode, until stopped.</summary>
        [Fact]
        public void TheCT210StreamsTheRegistersOfItsStreamSetUp()
        {
            Ct210Bridge bridge = new Ct210Bridge();
            new Random(1).NextBytes(bridge.Memory);
            DeviceWrapper tool = Ct210(bridge);
            BlockingCollection<byte[]> queue = ((CTDevice)tool).read_queue;
            byte[] sample = At(bridge, 0x10, 8).Concat(At(bridge, 0x40, 40)).ToArray();

            tool.LongStreamSetupByAddr_8bitaddr(new byte[] { 0x10, 0x40 }, new[] { 8, 40 });
            tool.EventMode(1, 5, 3000, 10, 0);
            List<byte[]> packets = Take(queue, 2);
            Assert.All(packets, p => Assert.Equal(CTDevice.STATUS_STREAM, p[1]));
            Assert.Equal(new byte[] { 0, 1 }, packets.Select(p => p[3]));
            Assert.Equal(sample, packets.SelectMany(p => p.Skip(4)).Take(48));

            Assert.True(tool.StopStreaming());
            System.Threading.Thread.Sleep(50);
            tool.ClearQueue();
            Assert.False(queue.TryTake(out _, 100));

            tool.EventMode700_ForceComms(5, 3000, 10, 1, 0, 0, 0);
            Assert.Equal(sample.Take(32), Take(queue, 1)[0].Skip(4));
            tool.StopStreaming();
        }

        private static FrameResult Receive(byte[] frame)
        {
            Frame receiver = new Frame();
            FrameResult result = FrameResult.NONE;
            foreach (byte b in frame) result = receiver.Add(b);
            return result;
        }

        [Fact]
        public void DS200FramesCarryTheirFieldsAndACcittChecksum()
        {
            Assert.Equal(0x29B1, Frame.Crc(Encoding.ASCII.GetBytes("123456789")));
            byte[] payload = { 2, 0, 7, 1, 0x44, 1, 2, 3, 4, 0x3C, 0xF2, 0, 0, 0xAA, 0xBB };
            byte[] frame = Frame.Encode(9, (byte)MsgCat.DUT_INTERFACE, 1, (byte)MsgDir.GET, payload);
            Assert.Equal(new byte[] { 0x20, 0x3C, (byte)'a', 9, 2, 1, 1, 15, 0 }, frame.Take(9));

            DS200_parse parsed = new DS200_parse(frame);
            Assert.Equal(15, parsed.MSG_LENGTH);
            Assert.Equal(7, parsed.MSG._identifier);
            Assert.Equal(0xF23C, parsed.MSG._register_value);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, parsed.MSG._data_buffer);

            Assert.Equal(FrameResult.DONE, Receive(frame));
            frame[12] ^= 0x01;
            Assert.Equal(FrameResult.BYTE_ERROR, Receive(frame));
            Assert.ThrowsAny<ArgumentException>(() => new DS200_parse(frame.Take(12).ToArray()));
        }

        [Fact]
        public void ReceivingDropsBytesBeforeAFrameAndRefusesOtherFormats()
        {
            Frame receiver = new Frame();
            Assert.Equal(FrameResult.DISCARD_BYTE, receiver.Add(0x55));
            Assert.Equal(FrameResult.BUSY, receiver.Add(FRAME.ASCII_SOF0));
            Assert.Equal(FrameResult.BUSY, receiver.Add(FRAME.ASCII_SOF1));
            Assert.Equal(FrameResult.BYTE_ERROR, receiver.Add((byte)FrameFormat.EXTENDED));
        }

        /// <summary>On a chip of two bytes per register address, a transfer over 64 bytes goes on a register per two bytes.</summary>
        [Fact]
        public void ConnectingToADS200ReadsItsBuildAndRegistersReadBackAcrossMessages()
        {
            Ds200Bridge bridge = new Ds200Bridge { GitTag = "v2.3.1", RegisterWidth = 2, AddressBytes = 2 };
            DeviceWrapper tool = Ds200(bridge);
            tool.AddressSize = I2C_ADDRSIZE.ADDR_2BYTE;
            tool.BytesPerAddress = 2;
            Assert.Equal("v2.3.1", tool.ds200.buildInfo.Gittag);

            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)(i * 3)).ToArray();
            Assert.Equal(CTDevice.STATUS_OK, tool.CommsWrite("1000", data)[1]);
            Assert.Equal(data, At(bridge, 0x1000, 100));
            Assert.Equal(data, tool.I2CRead("1000", 100).Skip(4));
            tool.WriteIO(IO_NR.IO4, IO_STATE.HIGH);
            Assert.Equal((byte)IO_STATE.HIGH, tool.ReadIO(IO_NR.IO4)[4]);

            bridge.TimeOut = true;
            byte[] reply = tool.I2CRead("30", 1);
            Assert.Equal(CTDevice.STATUS_ERROR, reply[1]);
            Assert.Equal(CTDevice.ERR_TIMEOUT, reply[5]);
        }

        [Fact]
        public void AnEepromPageWrittenThroughTheDS200ReadsBack()
        {
            Ds200Bridge bridge = new Ds200Bridge();
            DS200 ds200 = Ds200(bridge).ds200;
            byte[] page = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
            ds200.CommsWrite_EEPROM(0, new byte[] { 0x00, 0x40 }.Concat(page).ToArray(), false, "16bit", bridge.EepromAddress);

            byte[] all = ds200.I2CRead_EEPROM(0, 1024, false, true, "16bit", bridge.EepromAddress);
            Assert.Equal(1028, all.Length);
            Assert.Equal(page, all.Skip(4 + 0x40).Take(64));
            Assert.All(all.Skip(4).Take(0x40), b => Assert.Equal(0xFF, b));
        }

        /// <summary>
        /// The DS200 streams each queued read under the identifier the back end kept for it, with the registers it named
        /// (left as they were), once per polling interval, until the queue is held. A block over 64 bytes on two-byte
        /// registers is queued as reads a register per two bytes on.
        /// </summary>
        [Fact]
        public void TheDS200StreamsTheQueuedReadsOfItsStreamSetUp()
        {
            Ds200Bridge bridge = new Ds200Bridge { RegisterWidth = 2 };
            new Random(2).NextBytes(bridge.Memory);
            byte[] before = bridge.Memory.Take(0x100).ToArray();
            DeviceWrapper tool = Ds200(bridge);
            tool.BytesPerAddress = 2;
            tool.LongStreamSetupByAddr_8bitaddr(new byte[] { 0x10, 0x30 }, new[] { 8, 100 });
            Assert.Equal(before, bridge.Memory.Take(0x100));
            List<byte> ids = tool.ds200.StreamingIdentifiers;
            Assert.Equal(3, ids.Count);

            tool.SetupDevice(DEVICE_POLLING_STATE.POLLING_ON, 5, 1, 1, 10, 0x44, FORCE_COMMS.DISABLE, 0, 0, 0, 0, 0, 0, false).Wait();
            List<byte[]> items = Take(tool.ds200.streaming_queue, 6);
            // {frame ID, identifier, timestamp (4 bytes, ms), data}
            Assert.Equal(ids.Concat(ids), items.Select(i => i[1]));
            Assert.Equal(At(bridge, 0x10, 8), items[0].Skip(6));
            Assert.Equal(At(bridge, 0x30, 100), items[1].Skip(6).Concat(items[2].Skip(6)));
            Assert.Equal(5u, BitConverter.ToUInt32(items[3], 2) - BitConverter.ToUInt32(items[0], 2));

            tool.HoldQueue();
            System.Threading.Thread.Sleep(50);
            tool.ClearQueue();
            Assert.False(tool.ds200.streaming_queue.TryTake(out _, 100));
        }

        /// <summary>
        /// The Pico W is set up for the chip the loaded chip XML names (its command codes) with 16-bit little-endian
        /// addresses, reads and writes registers, and streams the blocks of its stream set-up at the report interval; reads,
        /// writes and samples longer than a frame holds go in frames a register per two bytes on (two-byte registers).
        /// </summary>
        [Fact]
        public void ThePicoWTalksToTheChipTheChipXmlNamesAndStreamsItsBlocks()
        {
            PicoWBridge bridge = new PicoWBridge { Chip = 1, AddressBytes = 2, RegisterWidth = 2 };
            new Random(3).NextBytes(bridge.Memory);
            DeviceWrapper tool = new DeviceWrapper { TypeOfTool = "Raspberry Pi Pico W", raspberryPiPicoW = new RaspberryPiPicoW(bridge) };
            ICModel.CurrentIC.DeviceName = "IQS7320A";
            tool.Addressing_16bit = true;
            tool.IsLittleEndian_Address = true;
            tool.BytesPerAddress = 2;
            tool.SetupRaspberryPiPicoW();

            byte[] data = Enumerable.Range(0, 150).Select(i => (byte)(i * 7)).ToArray();
            Assert.Equal(CTDevice.STATUS_OK, tool.CommsWrite("0x1234", data)[1]);
            Assert.Equal(data, At(bridge, 0x1234, 150));
            Assert.Equal(data, tool.I2CRead("1234", 150).Skip(4));

            tool.LongStreamSetupByAddr_16bitaddr(new ushort[] { 0x0010, 0x0200 }, new[] { 4, 150 });
            tool.EventMode(1, 5, 0, 0, 0);
            List<byte[]> samples = Take(tool.raspberryPiPicoW.streaming_queue, 2);
            Assert.All(samples, s => Assert.Equal(At(bridge, 0x10, 4).Concat(At(bridge, 0x200, 150)), s));
            Assert.True(tool.StopStreaming());
        }

        /// <summary>A bridge unplugged while in use stops the GUI, through each transport's reader; one the program released does not.</summary>
        [Fact]
        public void AnUnpluggedBridgeStopsTheGUI()
        {
            int stops = 0;
            EventAg.StopGUIAggregator.GetEvent<PubSubEvent>().Subscribe(() => System.Threading.Interlocked.Increment(ref stops));
            Ct210Bridge ct210 = new Ct210Bridge();
            Ct210(ct210);
            Ds200Bridge ds200 = new Ds200Bridge();
            Ds200(ds200);
            ct210.Unplug();
            ds200.Unplug();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => stops == 2, 2000));

            Ds200Bridge released = new Ds200Bridge();
            Ds200(released);
            BackEnd.BackEnd.Instance.AddSessionStream(released);
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            System.Threading.Thread.Sleep(200);
            Assert.Equal(2, stops);
        }
    }
}
