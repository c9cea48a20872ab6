using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HidSharp;
using static BackEnd.CT210_constants;
using static BackEnd.DS200_constants;

namespace BackEnd
{
    /// <summary>
    /// The tool that the modules drive, whatever bridge it is: the CT210/DS100 HID bridge, the DS200 or the
    /// Raspberry Pi Pico W. Register and IO calls return replies laid out as the CT210's: [1] status
    /// (0x0E error, [5] its code), [4..] data.
    /// </summary>
    public class DeviceWrapper : DeviceBase
    {
        private CTDevice ct210;
        private bool stopAtEnd = true;

        public string TypeOfTool { get; set; }
        public DS200 ds200 { get; set; }
        public RaspberryPiPicoW raspberryPiPicoW { get; set; }

        public COMMS_SPEED CommsSpeed { get; set; }
        public I2C_PULLUP PullUp { get; set; }
        public I2C_RDYPIN RDYPin { get; set; }
        public I2C_TYPE RDYUsage { get; set; }
        public byte I2C_ADDRESS { get; set; } = 0x44;
        public I2C_POLL I2CPolling { get; set; }
        public I2C_ADDRSIZE AddressSize { get; set; }
        public bool Addressing_16bit { get; set; }
        /// <summary>Bytes of register memory at one register address (the chip XML's Tree@AmountOfBytesPerAddress).</summary>
        public int BytesPerAddress { get; set; } = 1;
        public bool IsLittleEndian_Address { get; set; }
        public bool DoOpenCommsWindow { get; set; }
        public double Voltage { get; set; }
        public int CurrentSelectedDevice { get; set; }

        /// <summary>The CT210 transport, under its older name.</summary>
        public static implicit operator CTDevice(DeviceWrapper tool) => tool?.ct210;

        /// <summary>Opens the HID bridge and reads its firmware version.</summary>
        public void InitializeModel(HidDevice device)
        {
            HidStream stream = device.Open();
            stream.ReadTimeout = Timeout.Infinite;
            BackEnd.Instance.AddSessionStream(stream);
            InitializeModel(stream);
        }

        /// <summary>The CT210's reply to CMD_VERSION: [6].[7].[8] is its firmware version.</summary>
        internal byte[] FirmwareVersion { get; private set; }

        internal void InitializeModel(Stream stream)
        {
            ct210 = new CTDevice(stream);
            byte[] version = ct210.Command(CTDevice.CMD_VERSION);
            FirmwareVersion = CTDevice.IsOk(version) ? version : null;
            RalveVik.STFirmwareUpgrader.Version_CurrentDev = FirmwareVersion;
        }

        private static readonly byte[] NoReply = CTDevice.ErrorReply(0, CTDevice.ERR_TIMEOUT);

        private byte[] CT(byte command, params byte[] payload) =>
            ct210 == null ? NoReply : CTDevice.Trim(ct210.Command(command, payload));

        /// <summary>
        /// Register address from hex text, with or without "0x", high byte first: as many bytes as the tool's address
        /// size; when that is automatic, up to 2 digits is one byte, more is two.
        /// </summary>
        internal byte[] Address(string hex)
        {
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) hex = hex.Substring(2);
            int a = int.Parse(hex, NumberStyles.HexNumber);
            bool twoBytes = Addressing_16bit || AddressSize == I2C_ADDRSIZE.ADDR_2BYTE || (AddressSize == I2C_ADDRSIZE.AUTO && hex.Length > 2);
            return twoBytes ? new[] { (byte)(a >> 8), (byte)a } : new[] { (byte)a };
        }

        // ---- power and comms set-up ----
        public void PowerOn() => Power(true);
        public void PowerOff() => Power(false);

        private void Power(bool on)
        {
            if (ds200 != null) ds200.Power(on);
            else CT(CTDevice.CMD_POWER, (byte)(on ? 1 : 0));
        }

        public void SetDUTVoltage(double volts)
        {
            if (ds200 != null) ds200.SetVoltage(volts);
            else CT(CTDevice.CMD_DUT_VOLTAGE, (byte)Math.Round(volts * 10));
        }

        public void SetLSVoltage() => CT(CTDevice.CMD_LS_VOLTAGE);
        public void SetICType(IC_TYPE type) => CT(CTDevice.CMD_IC_TYPE, (byte)type);
        public void SetupComms(COMMS_TYPE type, COMMS_SPEED speed) => CT(CTDevice.CMD_COMMS, (byte)type, (byte)speed);

        public void ConfigI2C(I2C_TYPE rdyUsage, I2C_PULLUP pullUp, int address, I2C_RDYPIN rdyPin, I2C_STOP stop, I2C_POLL poll,
                              I2C_FASTLEVELSHIFTERS shifters, I2C_PORTNUM port, I2C_ADDRSIZE addressSize)
        {
            I2C_ADDRESS = (byte)address;
            CT(CTDevice.CMD_CONFIG_I2C, (byte)rdyUsage, (byte)pullUp, (byte)address, (byte)rdyPin, (byte)stop, (byte)poll,
               (byte)shifters, (byte)port, (byte)addressSize);
        }

        /// <summary>Whether transfers end with a STOP (STOPBIT_ON) or leave the transaction open for a repeated start.</summary>
        public void StopBitControl(STOPBIT_CONTROL mode) => stopAtEnd = mode == STOPBIT_CONTROL.STOPBIT_ON;

        public bool OpenCommsWindow() => ds200 != null || CTDevice.IsOk(CT(CTDevice.CMD_OPEN_COMMS_WINDOW));

        // ---- registers: lastTransfer ends the transfer with a STOP whatever StopBitControl said ----
        public byte[] I2CRead(string hexRegisterAddress, int count, bool lastTransfer = false) =>
            Read(Address(hexRegisterAddress), count, lastTransfer);

        public byte[] I2CRead_16bitAddr(string hexAddress, int count) =>
            Read(BitConverter.GetBytes((ushort)int.Parse(hexAddress, NumberStyles.HexNumber)).Reverse().ToArray(), count, false);

        public byte[] CommsWrite(string hexRegisterAddress, byte[] data, bool lastTransfer = false) =>
            Write(Address(hexRegisterAddress), data, lastTransfer);

        public void CommsWrite_8bit(byte address, byte[] data) => Write(new[] { address }, data, false);

        private byte[] Read(byte[] address, int count, bool lastTransfer)
        {
            if (ds200 != null) return ds200.Read(I2C_ADDRESS, address, count, BytesPerAddress);
            if (raspberryPiPicoW != null) return raspberryPiPicoW.Read(address, count, BytesPerAddress);
            return ct210 == null ? NoReply : ct210.Read(address, count, stopAtEnd || lastTransfer);
        }

        private byte[] Write(byte[] address, byte[] data, bool lastTransfer)
        {
            if (ds200 != null) return ds200.Write(I2C_ADDRESS, address, data, BytesPerAddress);
            if (raspberryPiPicoW != null) return raspberryPiPicoW.Write(address, data, BytesPerAddress);
            return ct210 == null ? NoReply : ct210.Write(address, data, stopAtEnd || lastTransfer);
        }

        // ---- tool pins: ReadIO's reply [4] is 1 for LOW, 2 for HIGH ----
        public byte[] ReadIO(IO_NR pin) => ds200 != null ? ds200.ReadIO(pin) : CT(CTDevice.CMD_IO_READ, (byte)pin);

        public byte[] WriteIO(IO_NR pin, IO_STATE state) =>
            ds200 != null ? ds200.WriteIO(pin, state) : CT(CTDevice.CMD_IO_WRITE, (byte)pin, (byte)state);

        public byte[] ConfigureIO(IO_NR pin, IO_CONFIG_TYPE type, IO_CONFIG_INPUT_OUTPUT direction) =>
            ds200 != null ? ds200.ConfigureIO(pin, type, direction) : CT(CTDevice.CMD_IO_CONFIG, (byte)pin, (byte)type, (byte)direction);

        // ---- event mode and streaming ----
        /// <summary>Puts the CT210 in event mode, in which it streams the chip's data; the Pico W streams, pollingSpeed ms apart.</summary>
        public void EventMode(int mode, int pollingSpeed, int pollingDuration, int pollingWindow, int useRdy)
        {
            if (raspberryPiPicoW != null) raspberryPiPicoW.StartStreaming(pollingSpeed);
            else CT(CTDevice.CMD_EVENT_MODE, (byte)mode, (byte)pollingSpeed, (byte)(pollingSpeed >> 8), (byte)pollingDuration,
               (byte)(pollingDuration >> 8), (byte)pollingWindow, (byte)useRdy);
        }

        public void EventMode700_ForceComms(int pollingSpeed, int pollingDuration, int pollingWindow, int streamingEnable, int mode,
                                            int useReady, int forceCommsWindowAddress) =>
            CT(CTDevice.CMD_EVENT_MODE_700, (byte)pollingSpeed, (byte)(pollingSpeed >> 8), (byte)pollingDuration, (byte)(pollingDuration >> 8),
               (byte)pollingWindow, (byte)streamingEnable, (byte)mode, (byte)useReady, (byte)forceCommsWindowAddress);

        /// <summary>A command written in the chip XML: its first byte is the command, the rest its payload.</summary>
        public void CustomCTCommand(List<byte> command)
        {
            if (command.Count > 0) CT(command[0], command.Skip(1).ToArray());
        }

        /// <summary>
        /// The registers that make up one streamed sample, in order: block i is lengths[i] bytes from addresses[i]. The
        /// CT210 takes them one block per command; the DS200 queues one read per block, which polling then streams; the
        /// Pico W takes them all with its stream command (EventMode).
        /// </summary>
        public void LongStreamSetupByAddr_8bitaddr(byte[] addresses, int[] lengths) =>
            StreamSetup(addresses.Select(a => new[] { a }).ToArray(), lengths);

        public void LongStreamSetupByAddr_16bitaddr(ushort[] addresses, int[] lengths) =>
            StreamSetup(addresses.Select(a => new[] { (byte)(a >> 8), (byte)a }).ToArray(), lengths);

        private void StreamSetup(byte[][] addresses, int[] lengths)
        {
            if (ds200 != null)
            {
                ds200.QueueStreamingReads(I2C_ADDRESS, addresses, lengths, BytesPerAddress);
                return;
            }
            if (raspberryPiPicoW != null)
            {
                raspberryPiPicoW.StreamSetup(addresses, lengths, BytesPerAddress);
                return;
            }
            for (int i = 0; i < addresses.Length; i++)
            {
                CT(CTDevice.CMD_STREAM_SETUP, new[] { (byte)i, (byte)addresses.Length, (byte)addresses[i].Length }
                   .Concat(addresses[i]).Concat(new[] { (byte)lengths[i], (byte)(lengths[i] >> 8) }).ToArray());
            }
        }

        public override bool StopStreaming()
        {
            if (ds200 != null) return ds200.StopStreaming();
            if (raspberryPiPicoW != null) return raspberryPiPicoW.StopStreaming();
            return CTDevice.IsOk(CT(CTDevice.CMD_STOP_STREAMING));
        }

        /// <summary>Stops the tool's queue of chip transactions (and its stream) until ReleaseQueue.</summary>
        public void HoldQueue() => Hold(true, true);
        public void ReleaseQueue() => Hold(false, true);
        /// <summary>Drops streamed data instead of queueing it until ReleaseStreamingQueue (or ReleaseQueue).</summary>
        public void HoldStreamingQueue() => Hold(true, false);
        public void ReleaseStreamingQueue() => Hold(false, false);

        private void Hold(bool hold, bool toolQueue)
        {
            ct210?.HoldStreaming(hold);
            ds200?.Hold(hold, toolQueue);
            raspberryPiPicoW?.HoldStreaming(hold);
        }

        public void ClearQueue()
        {
            ct210?.ClearQueue();
            ds200?.ClearQueue();
            raspberryPiPicoW?.ClearQueue();
        }

        // ---- DS200 and Pico W set-up ----
        public Task SetupDevice(DEVICE_POLLING_STATE pollingState, int pollingInterval, int periphType, int periphSelect, int readyIO,
                                int i2cAddress, FORCE_COMMS forceComms, int reserved, int spiChipSelectIO, int spiChipSelectActive,
                                int spiPollingMode, int spiAugmentFunc, int spiAugmentParms, bool isAugmentSPI) =>
            Task.Run(() => ds200?.SetupDevice(new[] { (byte)pollingState, (byte)pollingInterval, (byte)(pollingInterval >> 8),
                (byte)periphType, (byte)periphSelect, (byte)readyIO, (byte)i2cAddress, (byte)forceComms, (byte)reserved,
                (byte)spiChipSelectIO, (byte)spiChipSelectActive, (byte)spiPollingMode, (byte)spiAugmentFunc, (byte)spiAugmentParms,
                (byte)(isAugmentSPI ? 1 : 0) }));

        public void SetupPeripheral(BUS_SPEED busSpeed, int spiMode, int spiBitOrder, int spiFreq, bool isSPI) =>
            ds200?.SetupPeripheral(new[] { (byte)(isSPI ? 2 : 1), (byte)busSpeed, (byte)spiMode, (byte)spiBitOrder, (byte)spiFreq });

        public void SetInterrupt(INTERRUPT_TYPES type, INTERRUPT_STATE_SELECT state, int readyIO) =>
            ds200?.SetInterrupt(new[] { (byte)type, (byte)state, (byte)readyIO });

        /// <summary>The clock the DS200 puts out on IO8, in MHz; 0 turns it off.</summary>
        public void SetGPIO8Freq(int mhz) => ds200?.SetClockOutput(IO_NR.IO8, mhz);

        /// <summary>Sets the Pico W up for the chip that the loaded chip XML names, and its register address size.</summary>
        public void SetupRaspberryPiPicoW()
        {
            if (raspberryPiPicoW == null) return;
            raspberryPiPicoW.Device = RaspberryPiPicoW.DeviceFor(CommonModule.ICModel.CurrentIC.DeviceName ?? "");
            raspberryPiPicoW.Setup(Addressing_16bit || AddressSize == I2C_ADDRSIZE.ADDR_2BYTE, IsLittleEndian_Address);
        }
    }
}
