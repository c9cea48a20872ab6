using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackEnd;
using Bridge;
using Xunit;
using static BackEnd.CT210_constants;
using static BackEnd.DS200_constants;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The back end's device layer driving the bridge stand-ins (stubs/Bridge) in the place of the CT210 and DS200.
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

        [Fact]
        public void ConnectingToACT210ReadsItsFirmwareVersion()
        {
            DeviceWrapper tool = Ct210(new Ct210Bridge { Version = new byte[] { 1, 0, 8 } });
            Assert.Equal(new byte[] { 1, 0, 8 }, tool.FirmwareVersion.Skip(6).Take(3));
        }

        [Fact]
        public void RegistersWrittenThroughTheCT210ReadBack()
        {
            Ct210Bridge bridge = new Ct210Bridge();
            DeviceWrapper tool = Ct210(bridge);
            byte[] data = Enumerable.Range(1, 40).Select(i => (byte)i).ToArray();
            Assert.Equal(CTDevice.STATUS_OK, tool.CommsWrite("20", data)[1]);
            byte[] reply = tool.I2CRead("20", 40);
            Assert.Equal(data, reply.Skip(4));
            Assert.Equal(data, bridge.Memory.Skip(0x20).Take(40));
            // Four hex digits are a 16-bit register address.
            tool.CommsWrite("F23C", new byte[] { 0xAB });
            Assert.Equal(0xAB, tool.I2CRead_16bitAddr("F23C", 1)[4]);
        }

        [Fact]
        public void AReadThatTimesOutOrIsNotAcknowledgedReturnsTheErrorStatus()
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
        }

        [Fact]
        public void ABridgeThatDoesNotAnswerGivesAReplyWithoutData()
        {
            DeviceWrapper tool = Ct210(new Ct210Bridge { Silent = true });
            ((CTDevice)tool).ReplyTimeoutMs = 50;
            Assert.Equal(4, tool.I2CRead("00", 2).Length);
            Assert.False(tool.StopStreaming());
        }

        [Fact]
        public void TheCT210StreamsSamplesInSequencedPacketsUntilStopped()
        {
            Ct210Bridge bridge = new Ct210Bridge { StreamAddress = 0x40, StreamLength = 70 };
            DeviceWrapper tool = Ct210(bridge);
            tool.EventMode(1, 5, 3000, 10, 0);
            BlockingCollection<byte[]> queue = ((CTDevice)tool).read_queue;
            List<byte[]> packets = Take(queue, 6);
            Assert.All(packets, p => Assert.Equal(CTDevice.STATUS_STREAM, p[1]));
            Assert.Equal(new byte[] { 0, 1, 2, 0, 1, 2 }, packets.Select(p => p[3]));
            byte first = packets[0][4];
            Assert.Equal((byte)(first + 1), packets[3][4]);

            Assert.True(tool.StopStreaming());
            System.Threading.Thread.Sleep(50);
            tool.ClearQueue();
            Assert.False(queue.TryTake(out _, 100));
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

        [Fact]
        public void ConnectingToADS200ReadsItsBuildAndRegistersReadBack()
        {
            Ds200Bridge bridge = new Ds200Bridge { GitTag = "v2.3.1" };
            DeviceWrapper tool = Ds200(bridge);
            Assert.Equal("v2.3.1", tool.ds200.buildInfo.Gittag);

            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)(i * 3)).ToArray();
            Assert.Equal(CTDevice.STATUS_OK, tool.CommsWrite("30", data)[1]);
            Assert.Equal(data, tool.I2CRead("30", 100).Skip(4));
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

        [Fact]
        public void TheDS200StreamsItsFramesInOrderUntilHeld()
        {
            Ds200Bridge bridge = new Ds200Bridge { StreamIds = new byte[] { 1, 2 }, StreamAddress = 0x40 };
            DeviceWrapper tool = Ds200(bridge);
            tool.SetupDevice(DEVICE_POLLING_STATE.POLLING_ON, 5, 1, 1, 10, 0x44, FORCE_COMMS.DISABLE, 0, 0, 0, 0, 0, 0, false).Wait();
            List<byte[]> items = Take(tool.ds200.streaming_queue, 4);
            // {frame ID, identifier, timestamp (4 bytes, ms), 8 data bytes}
            Assert.Equal(new byte[] { 1, 2, 1, 2 }, items.Select(i => i[1]));
            Assert.All(items, i => Assert.Equal(14, i.Length));
            Assert.Equal(5u, BitConverter.ToUInt32(items[2], 2) - BitConverter.ToUInt32(items[0], 2));
            Assert.Equal((byte)(items[0][6] + 1), items[2][6]);

            tool.HoldQueue();
            System.Threading.Thread.Sleep(50);
            tool.ClearQueue();
            Assert.False(tool.ds200.streaming_queue.TryTake(out _, 100));
        }
    }
}
