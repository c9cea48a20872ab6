using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using BackEnd;
using ButtonsModule;
using CalibrationIQS624_5Module;
using CommonModule;
using CTManagerModule.StartUpPopUps;
using GridModule;
using HidSharp;
using KeyboardModule;
using RalveVik;
using ScopeModule;
using SliderModule;
using TreeSettingsModule;
using static BackEnd.CT210_constants;
using static BackEnd.DS200_constants;

namespace CTManagerModule
{
    /// <summary>
    /// The device handling of the manager: finding the bridges, connecting the chosen one, setting it up from the chip
    /// XML (CTSettings for the CT210, DS200Settings for the DS200), starting, pausing, restarting and stopping the
    /// stream, and the EEPROM on the DS200. The tool in use is always slot 1 of DeviceDictionary.
    /// </summary>
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        #region device list

        /// <summary>
        /// Polls the bridges once a second and refills the device list whenever they change, until the program ends.
        /// StopUSBListeningThread pauses it while a tool is being connected; StopEntireGUI resumes it.
        /// </summary>
        public async Task ListenForDeviceChange()
        {
            // The device list raises Loaded each time it is shown; one loop is enough.
            if (isListeningForDevices)
            {
                return;
            }
            isListeningForDevices = true;
            DoListenForDevice = true;
            while (true)
            {
                if (DoListenForDevice)
                {
                    bool changed = !isDeviceListDone;
                    if (!changed)
                    {
                        List<HidDevice> hidBefore = PrevDevices.ToList();
                        List<ComPort> serialBefore = PrevSerialDevices.ToList();
                        await Task.Run(() => FindDevices());
                        changed = !CompareLists(hidBefore, BackEnd.BackEnd.Instance.ListOfDevices) || !CompareSerialLists(serialBefore, SerialComms.comList);
                    }
                    if (changed)
                    {
                        await RefreshDeviceListAsync();
                    }
                }
                await Task.Delay(1000);
            }
        }

        /// <summary>Refills ListOfDevices (HID bridges) and SerialComms.comList (serial bridges).</summary>
        private void FindDevices()
        {
            BackEnd.BackEnd.Instance.ListOfDevices.Clear();
            BackEnd.BackEnd.Instance.GetListofDevices();
        }

        /// <summary>
        /// Finds the bridges and shows them in DeviceList: a CT210 as "CT210A  :  serial" (only when the chip XML has a
        /// CTSettings node), a serial bridge as "DS200  :  COMn", or "Keyboard  :  COMn" when the chip XML has a Keyboard
        /// module (its bridge is the Pico W). Entries that are still there keep their place, so a selection survives.
        /// </summary>
        public async Task RefreshDeviceListAsync()
        {
            await Task.Run(() => FindDevices());
            PrevDevices = BackEnd.BackEnd.Instance.ListOfDevices.ToList();
            PrevSerialDevices = SerialComms.comList.ToList();

            List<string> found = new List<string>();
            if (BackEnd.BackEnd.Instance.IsCTNodeIncluded)
            {
                foreach (HidDevice dev in PrevDevices)
                {
                    string product;
                    try
                    {
                        product = dev.GetProductName() ?? "";
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (!product.Contains("CT210"))
                    {
                        continue;
                    }
                    // "Obvevo - CT210A" is listed as "CT210A"; a name without '-' is listed whole.
                    string name = (product.Contains('-') ? product.Split('-')[1] : product).Replace(" ", string.Empty);
                    found.Add(name + "  :  " + dev.GetSerialNumber());
                }
            }
            bool isKeyboard = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard") != null;
            foreach (ComPort port in PrevSerialDevices)
            {
                found.Add((isKeyboard ? "Keyboard" : "DS200") + "  :  " + port.name);
            }

            RunOnUI(() =>
            {
                foreach (string gone in DeviceList.Where(d => !found.Contains(d)).ToList())
                {
                    DeviceList.Remove(gone);
                }
                foreach (string added in found.Where(d => !DeviceList.Contains(d)))
                {
                    DeviceList.Add(added);
                }
            });
            currentlyConnectedDevs = found;
            isDeviceListDone = true;
        }

        /// <summary>The serial number in a device list entry ("CT210A  :  0012AB" gives "0012AB"); "" without one.</summary>
        public string GetSerialNumber(string selectedDevice)
        {
            if (selectedDevice == null || !selectedDevice.Contains(':'))
            {
                return "";
            }
            return selectedDevice.Substring(selectedDevice.IndexOf(':') + 1).Replace(" ", string.Empty);
        }

        /// <summary>Stops refreshing the device list while the selected tool is connected.</summary>
        public void StopUSBListeningThread()
        {
            DoListenForDevice = false;
        }

        #endregion

        #region connecting

        /// <summary>Opens the selected CT210 and puts it in slot 1; Start then sets it up (LoadCT).</summary>
        public async Task HandleCTDeviceAsync(HidDevice device)
        {
            // The streams and ports this session opened (the tool in slot 1, or one that did not answer) are closed first:
            // that ends their reader threads and frees the port to be opened again.
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            if (device == null)
            {
                MessageClass.PublishMessage("CT210 not found, plug it in again and select it", Brushes.Red);
                FailConnecting();
                return;
            }
            DeviceWrapper CT = new DeviceWrapper { TypeOfTool = "CT210" };
            try
            {
                await Task.Run(() => CT.InitializeModel(device));
            }
            catch (Exception ex)
            {
                MessageClass.PublishMessage("Could not open the CT210: " + ex.Message, Brushes.Red);
                FailConnecting();
                return;
            }
            DeviceDictionary.SetDevDict((int)devType.DevI2C, CT);
            BackEnd.BackEnd.Instance.CTConnected = true;
            MessageClass.PublishMessage("Connected to " + PrevSelectedDevice, Brushes.Green);
            if (STFirmwareUpgrader.IsOutOfDate())
            {
                CTUpgradeButtonVisibility = Visibility.Visible;
                ToolUpdateAvailableColor = Brushes.Red;
            }
            StartButton = true;
        }

        /// <summary>
        /// The selected tool could not be opened or started: back to device selection, which listens for devices again and
        /// in which the same tool can be chosen (and started) again.
        /// </summary>
        public void FailConnecting()
        {
            HandleFailedConnection();
            SelectedDevice = null;
            isConnectionMade = false;
            DoListenForDevice = true;
        }

        /// <summary>Opens the selected DS200 (BackEnd.ConnectedSerialDevice) and puts it in slot 1; Start then sets it up (LoadDS200).</summary>
        public async Task HandleDS200DeviceAsync()
        {
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            ComPort port = BackEnd.BackEnd.Instance.ConnectedSerialDevice;
            if (port == null)
            {
                MessageClass.PublishMessage("DS200 not found, plug it in again and select it", Brushes.Red);
                FailConnecting();
                return;
            }
            DS200 ds200;
            try
            {
                ds200 = await Task.Run(() => new DS200(port));
            }
            catch (Exception ex)
            {
                MessageClass.PublishMessage("Could not open the DS200 on " + port.name + ": " + ex.Message, Brushes.Red);
                FailConnecting();
                return;
            }
            // The DS200 answers its build info as soon as it is opened; no answer means it is not a working DS200.
            if (string.IsNullOrEmpty(ds200.buildInfo?.Gittag))
            {
                MessageClass.PublishMessage("The DS200 on " + port.name + " does not answer", Brushes.Red);
                FailConnecting();
                return;
            }
            DeviceWrapper DS = new DeviceWrapper { TypeOfTool = "DS200", ds200 = ds200 };
            DeviceDictionary.SetDevDict((int)devType.DevI2C, DS);
            BackEnd.BackEnd.Instance.CTConnected = true;
            MessageClass.PublishMessage("Connected to DS200 on " + port.name + " (" + ds200.buildInfo.Gittag + ")", Brushes.Green);
            DS200BuildInfoButtonVisibility = Visibility.Visible;
            if (STFirmwareUpgrader.IsOutOfDate_DS200(ds200.buildInfo.Gittag))
            {
                CTUpgradeButtonVisibility = Visibility.Visible;
                ToolUpdateAvailableColor = Brushes.Red;
            }
            StartButton = true;
        }

        /// <summary>Opens the keyboard's Raspberry Pi Pico W and puts it in slot 1 and in the keyboard model.</summary>
        public void HandleKeyboardDevice()
        {
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            ComPort port = BackEnd.BackEnd.Instance.ConnectedSerialDevice;
            if (port == null)
            {
                FailConnecting();
                return;
            }
            RaspberryPiPicoW pico;
            try
            {
                pico = new RaspberryPiPicoW(port);
            }
            catch (Exception ex)
            {
                MessageClass.PublishMessage("Could not open the keyboard on " + port.name + ": " + ex.Message, Brushes.Red);
                FailConnecting();
                return;
            }
            DeviceWrapper RPi = new DeviceWrapper { TypeOfTool = "Raspberry Pi Pico W", raspberryPiPicoW = pico };
            DeviceDictionary.SetDevDict((int)devType.DevI2C, RPi);
            BackEnd.BackEnd.Instance.CTConnected = true;
            KeyboardModel.keyboardModel.RPi = RPi;
            MessageClass.PublishMessage("Connected to keyboard on " + port.name, Brushes.Green);
            StartButton = true;
        }

        /// <summary>
        /// Sets the CT210 up from CTSettings (IC type, comms, voltage, I2C), powers the chip and finds it. False when no
        /// tool is connected, the chip does not answer at any of its addresses, or its version is refused.
        /// </summary>
        public async Task<bool> LoadCT()
        {
            DeviceWrapper CT = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (CT == null)
            {
                MessageClass.PublishMessage("No CT210 connected", Brushes.Red);
                return false;
            }
            CT.StopStreaming();
            CT.PowerOff();
            await Task.Delay(100);

            CT.SetICType((IC_TYPE)ICType);
            CT.CommsSpeed = CommsSpeed_Slow ? COMMS_SPEED.SLOW : CommsSpeed_Fast ? COMMS_SPEED.FAST : COMMS_SPEED.MEDIUM;
            CT.SetupComms((COMMS_TYPE)CommsType, CT.CommsSpeed);
            CT.Voltage = VariableVoltage;
            CT.SetDUTVoltage(VariableVoltage);
            CT.SetLSVoltage();
            ApplyI2CSettings(CT);
            CT.ConfigI2C(CT.RDYUsage, CT.PullUp, CT.I2C_ADDRESS, CT.RDYPin, I2C_STOP.CT210_43SEC, CT.I2CPolling,
                         I2C_FASTLEVELSHIFTERS.FAST_LEVELSHIFTER_OFF, I2C_PORTNUM.I2C_TOP, CT.AddressSize);
            CT.PowerOn();
            // A chip with a power-on-reset comms window answers only right after power-on.
            if (!IsPORActive)
            {
                await Task.Delay(DelayBetweenPowerOnandRead_ms);
            }

            if (!FindIC(CT) || !CheckDeviceVersion())
            {
                CT.PowerOff();
                return false;
            }
            I2CAddress = CT.I2C_ADDRESS;
            CTSetup = true;
            isConnectionMade = true;
            return true;
        }

        /// <summary>
        /// Sets the DS200 up from the DS200 settings (voltage, bus, ready interrupt, GPIO8 clock), powers the chip and
        /// finds it. False when no tool is connected or the chip does not answer.
        /// </summary>
        public async Task<bool> LoadDS200()
        {
            DeviceWrapper DS = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (DS?.ds200 == null)
            {
                MessageClass.PublishMessage("No DS200 connected", Brushes.Red);
                return false;
            }
            DS.StopStreaming();
            DS.PowerOff();
            await Task.Delay(100);

            DS.Voltage = DS200_Voltage;
            DS.SetDUTVoltage(DS200_Voltage);
            DS.SetupPeripheral(DS200_BusSpeed, DS200SPIMode, DS200SPIBitOrder, DS200SPIFreq, IsSPI);
            DS.SetInterrupt(INTERRUPT_TYPES.DEVICE_READY_INTERRUPT, DS200_InterruptState, DS200_ReadyIO);
            ApplyI2CSettings(DS);
            DS.I2C_ADDRESS = DS200_I2CAddress;
            SetGPIO8Freq(DS);
            DS.PowerOn();
            if (!IsPORActive)
            {
                await Task.Delay(DelayBetweenPowerOnandRead_ms);
            }

            if (!FindIC(DS) || !CheckDeviceVersion())
            {
                DS.PowerOff();
                return false;
            }
            DS200_I2CAddress = DS.I2C_ADDRESS;
            CTSetup = true;
            isConnectionMade = true;
            return true;
        }

        /// <summary>The I2C choices of the manager (CTSettings) copied onto the tool.</summary>
        private void ApplyI2CSettings(DeviceWrapper dev)
        {
            dev.PullUp = PullUp_Enabled ? I2C_PULLUP.PULLUP_ON : I2C_PULLUP.NO_PULLUP;
            dev.RDYUsage = NoRDY ? I2C_TYPE.NO_RDY : RDYActiveHigh ? I2C_TYPE.RDY_ACTIVE_HIGH : I2C_TYPE.RDY_ACTIVE_LOW;
            dev.RDYPin = RDYPin6 ? I2C_RDYPIN.RDY_PIN6 : RDYPin8 ? I2C_RDYPIN.RDY_PIN8 : I2C_RDYPIN.RDY_PIN10;
            dev.I2CPolling = I2CPollingEnabled ? I2C_POLL.TX_PHASE : I2C_POLL.NONE;
            dev.I2C_ADDRESS = I2CAddress;
            dev.Addressing_16bit = Addressing_16bit;
            dev.AddressSize = Addressing_16bit ? I2C_ADDRSIZE.ADDR_2BYTE : I2C_ADDRSIZE.ADDR_1BYTE;
            dev.IsLittleEndian_Address = IsLittleEndian_Address;
            dev.DoOpenCommsWindow = DoOpenCommsWindow;
        }

        /// <summary>
        /// Reads the chip's first register at the tool's I2C address (I2CAddress on a CT210, DS200_I2CAddress on a DS200),
        /// then at each of the PossibleAddresses; the first address that answers stays the tool's. False, with a message,
        /// when none answers.
        /// </summary>
        private bool FindIC(DeviceWrapper dev)
        {
            List<byte> addresses = new List<byte> { dev.I2C_ADDRESS };
            addresses.AddRange(PossibleI2CAddresses.Where(a => a != dev.I2C_ADDRESS));
            foreach (byte address in addresses)
            {
                if (address != dev.I2C_ADDRESS)
                {
                    dev.ConfigI2C(dev.RDYUsage, dev.PullUp, address, dev.RDYPin, I2C_STOP.CT210_43SEC, dev.I2CPolling,
                                  I2C_FASTLEVELSHIFTERS.FAST_LEVELSHIFTER_OFF, I2C_PORTNUM.I2C_TOP, dev.AddressSize);
                }
                if (dev.DoOpenCommsWindow)
                {
                    dev.OpenCommsWindow();
                }
                byte[] reply = dev.I2CRead(Addressing_16bit ? "0000" : "00", 1, true);
                if (reply.Length > 4 && reply[1] != (byte)REPLY_STATUS.I2C_ERROR)
                {
                    MessageClass.PublishMessage($"{ICModel.CurrentIC.DeviceName} found at I2C address 0x{address:X2}", Brushes.Green);
                    return true;
                }
            }
            // A time-out (error code 3) means the chip held the bus; anything else is no acknowledge.
            MessageClass.PublishMessage($"{ICModel.CurrentIC.DeviceName} not found at I2C address " +
                                        string.Join(", ", addresses.Select(a => $"0x{a:X2}")) + ": check the connection and power", Brushes.Red);
            return false;
        }

        /// <summary>
        /// Reads the device version. For 700-series versioning it is checked against IC@DeviceVersion: a device newer than
        /// the software is refused when IC@HideOnOutdatedGUI is "true" (HandleOutdatedGUISingleVersion). Other chips are
        /// refused for a failed read only when the EEPROM check, which needs their version, runs at start (on a DS200).
        /// </summary>
        private bool CheckDeviceVersion()
        {
            if (!ICModel.CurrentIC.Is700VersioningEnabled)
            {
                return ReadDeviceVersion() || !DoCheckForEEPROM || DeviceDictionary.GetDevDict((int)devType.DevI2C).ds200 == null;
            }
            if (!Read700VersionInfo())
            {
                MessageClass.PublishMessage("Could not read the device version", Brushes.Red);
                return false;
            }
            string designed = ICNode?.Attributes["DeviceVersion"]?.Value;
            if (designed == null)
            {
                return true;
            }
            List<int> required = designed.Split(':').Select(v => int.TryParse(v.Trim(), out int n) ? n : 0).ToList();
            for (int i = 0; i < required.Count && i < CurrentDeviceVersion_700.Count; i++)
            {
                if (CurrentDeviceVersion_700[i] != required[i])
                {
                    if (CurrentDeviceVersion_700[i] > required[i])
                    {
                        return HandleOutdatedGUISingleVersion(ICNode.Attributes["HideOnOutdatedGUI"]?.Value ?? "false", ICNode, required, CurrentDeviceVersion_700);
                    }
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// The version of a chip without 700-series versioning: one number a byte, read from IC@VersionStartAddress (the
        /// chip's first register without it), as IC@DeviceVersion and the tree's Version attributes give it ("product:version").
        /// The EEPROM image's header holds its first four bytes.
        /// </summary>
        private bool ReadDeviceVersion()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            string start = ICNode?.Attributes["VersionStartAddress"]?.Value.Split('x')[1] ?? (Addressing_16bit ? "0000" : "00");
            byte[] reply = dev.I2CRead(start, DEVICE_VERSION_LENGTH, true);
            if (reply.Length < 4 + DEVICE_VERSION_LENGTH || reply[1] == (byte)REPLY_STATUS.I2C_ERROR)
            {
                MessageClass.PublishMessage("Could not read the device version", Brushes.Red);
                return false;
            }
            CurrentDeviceVersion = reply.Skip(4).Take(DEVICE_VERSION_LENGTH).ToList();
            ICModel.CurrentIC.DeviceVersionBytes = CurrentDeviceVersion.Take(4).ToArray();
            ICModel.CurrentIC.CurrentDeviceVersion = CurrentDeviceVersion.Select(b => (int)b).ToList();
            MessageClass.PublishMessage("Device Version: " + string.Join(":", CurrentDeviceVersion.Take(2)), Brushes.Green);
            return true;
        }

        // As many version numbers as IC@DeviceVersion may hold (XMLValidator allows 20).
        private const int DEVICE_VERSION_LENGTH = 20;

        #endregion

        #region streaming

        /// <summary>
        /// Start (and StartStreamingClass): shows the start-up pop-ups, sets up and starts the tool's stream, starts the
        /// modules, reads the chip's settings (HandleSettingsAtStartup) and then starts LogWithStreaming's log. With "Wait
        /// for ACK reset" the stream waits (ICModel.AckResetSet) until the chip's reset is acknowledged: the Ack Reset
        /// button (ButtonsModel) or the IQS269A demo then call this again through StartStreamingClass, which starts the
        /// stream alone.
        /// </summary>
        public async void StartStreamingReadSettings()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (dev == null)
            {
                FailConnecting();
                return;
            }
            // The tree knows its bytes per address by now, also a tree that is not docked (HandleTreeModule).
            dev.BytesPerAddress = Math.Max(1, TreeSettingsModel.treeModel?.amountofbytesperaddress ?? 1);
            if (ICModel.CurrentIC.AckResetSet)
            {
                ICModel.CurrentIC.AckResetSet = false;
                StartStreaming(dev);
                GridModel.gridModel.IsStreamingOptionsEnabled = true;
                StartButton = true;
                return;
            }
            ShowStartUpPopUps();
            ICModel.CurrentIC.AckResetSet = ICModel.CurrentIC.WaitForAckReset;
            if (!ICModel.CurrentIC.AckResetSet)
            {
                StartStreaming(dev);
            }
            StartListeningForDataInModules();
            // A Grid option restarts the stream and waits for it: while the reset waits, there is no stream to restart.
            if (ICModel.CurrentIC.AckResetSet) GridModel.gridModel.IsStreamingOptionsEnabled = false;
            LoaderIconVisibility = Visibility.Collapsed;
            StartIconVisibility = Visibility.Visible;
            StartButton = !ICModel.CurrentIC.AckResetSet;
            AutoStreamCheckbox = false;
            try
            {
                await HandleSettingsAtStartup();
            }
            catch (Exception ex)
            {
                MessageClass.PublishMessage("Reading the settings at start failed: " + ex.Message, Brushes.Red);
            }
            // The read may rebuild the trackpad's logging columns (DoVariableStreamingUpdate): the log starts with them, and
            // its Sample column at the first sample it logs, not at one streamed during the read.
            if (LoggingModel.logModel.DoLogging) { LoggingModel.logModel.StartLogging(); IsLoggingStart = false; }
        }

        private void StartStreaming(DeviceWrapper dev)
        {
            SetupStreamLayout();
            isStreaming = true;
            isStreamingPaused = false;
            IsLoggingStart = false;
            StartToolStream(dev);
            CTStreaming = true;
            ICModel.CurrentIC.IsStreaming = true;
            UpdateButtonForRestart();
            EnableScopeSaving(false);
            if (!ICModel.CurrentIC.IsICInEventMode) UpdateStreamingDataButtonVisibilityMethod(Visibility.Collapsed);
            MessageClass.PublishMessage("STREAMING STARTED", Brushes.Green);
        }

        /// <summary>
        /// The tool's part of a start, also that of a restart (RestartStreaming): the stream layout goes to the tool, its
        /// stream starts and one reader takes its queue.
        /// </summary>
        private void StartToolStream(DeviceWrapper dev)
        {
            if (dev.TypeOfTool.Contains("CT210"))
            {
                SendStreamLayout(dev);
                SetupEventMode(dev);
                StartQueueReader(dev, () => HandleQueue(((CTDevice)dev).read_queue));
            }
            else if (dev.TypeOfTool.Contains("DS200"))
            {
                // The reader starts a sample afresh with the new reads' identifiers (it may have stopped inside an old one);
                // it takes a frame under the same lock, so it never sees the identifiers or its sample half reset.
                lock (StreamedBytes_DS200)
                {
                    SendStreamLayout(dev);
                    streamingidentifierscounter_ds200 = 0;
                    StreamedBytes_DS200.Clear();
                }
                DS200_PollingState = DS200_Polling_Enabled ? DEVICE_POLLING_STATE.POLLING_ON : DEVICE_POLLING_STATE.POLLING_OFF;
                dev.SetupDevice(DS200_PollingState, DS200_PollingInterval, DS200PeriphType, DS200PeriphSelect, DS200_ReadyIO, dev.I2C_ADDRESS,
                                DS200_ForceComms, 0, DS200SPIChipSelectIO, DS200SPIChipSelectActive, DS200SPIPollingMode, DS200SPIAugmentFunc,
                                DS200SPIAugmentParms, IsAugmentSPI).Wait();
                dev.ReleaseQueue();
                if (streamingQueueOwner != dev)
                {
                    streamingQueueOwner = dev;
                    ds200Worker = new BackgroundWorker();
                    ds200Worker.DoWork += HandleQueue_DS200;
                    ds200Worker.RunWorkerAsync();
                }
            }
            else if (dev.TypeOfTool.Contains("Raspberry"))
            {
                // The Pico W streams the blocks at the report interval that the engineering window sets.
                SendStreamLayout(dev);
                dev.EventMode(1, ICModel.CurrentIC.ReportInterval_ms, PollingDuration, PollingWindow, 0);
                StartQueueReader(dev, HandleQueue_RPI);
            }
        }

        /// <summary>One reader thread per connected tool: the queue outlives a pause or a restart of the stream.</summary>
        private void StartQueueReader(DeviceWrapper dev, Action reader)
        {
            if (streamingQueueOwner == dev)
            {
                return;
            }
            streamingQueueOwner = dev;
            streamingThread = new Thread(() => reader()) { IsBackground = true, Name = "Streaming" };
            streamingThread.Start();
        }

        /// <summary>
        /// The streamed blocks from /IC/Streaming, or, when a Trackpad or Grid module chooses what is streamed, the
        /// blocks AddVariableLengthStreaming builds.
        /// </summary>
        private void SetupStreamLayout()
        {
            XmlElement root = ICModel.CurrentIC.ICDocument.DocumentElement;
            if (root.SelectSingleNode("/IC/Modules/Trackpad") != null || root.SelectSingleNode("/IC/Modules/Grid") != null)
            {
                AddVariableLengthStreaming();
                // The new blocks are set: the trackpad draws again (AddVariableLengthStreaming held it).
                TrackpadModule.TrackpadModel.trackpadModel.VariableStreamingDone = true;
            }
            else if (!isStreamingDataSetup && root.SelectSingleNode("/IC/Streaming") != null)
            {
                SetupStreamingData();
            }
            adress_array = Addresses_8bit.ToArray();
            adress_array_16bit = Addresses_16bit.ToArray();
            length_array = Lengths.ToArray();
            AmountOfBytes = Lengths.Sum();
            AmountOfPackets = (int)Math.Ceiling(AmountOfBytes / 32.0);
        }

        private void SendStreamLayout(DeviceWrapper dev)
        {
            if (length_array.Length == 0)
            {
                return;
            }
            if (Addressing_16bit)
            {
                dev.LongStreamSetupByAddr_16bitaddr(adress_array_16bit, length_array);
            }
            else
            {
                dev.LongStreamSetupByAddr_8bitaddr(adress_array, length_array);
            }
        }

        /// <summary>
        /// The CT210's event mode, which starts its stream: the XML's CustomEventModeSetup(NoRDY) command when given,
        /// the force-comms mode of an IQS700 behind a DS200 link, else mode 2 without RDY and mode 1 with it.
        /// </summary>
        private void SetupEventMode(DeviceWrapper dev)
        {
            string custom = dev.RDYUsage == I2C_TYPE.NO_RDY
                ? CTSettingsNode?.Attributes["CustomEventModeSetupNoRDY"]?.Value
                : CTSettingsNode?.Attributes["CustomEventModeSetup"]?.Value;
            if (custom != null)
            {
                dev.CustomCTCommand(custom.Split(',').Select(v => (byte)Convert.ToInt32(v.Trim(), 16)).ToList());
            }
            else if (dev.RDYUsage == I2C_TYPE.NO_RDY)
            {
                dev.EventMode(2, PollingSpeed, PollingDuration, PollingWindow, 1);
            }
            else if (ICType == (int)IC.IQS700 && CommsType == (int)COMMS_TYPE.COMMS_DS200)
            {
                dev.EventMode700_ForceComms(PollingSpeed, PollingDuration, PollingWindow, StreamingEnable, Mode, UseReady, ForceCommsWindowAddress);
            }
            else
            {
                dev.EventMode(1, PollingSpeed, PollingDuration, PollingWindow, 0);
            }
        }

        /// <summary>
        /// Restarts the stream after the chip was talked to or the streamed blocks changed (ReStartStreamingClass), and
        /// after PAUSE (HandleRestartStreaming): every tool gets the stream layout as Start or AddVariableStreaming last built
        /// it, not rebuilt here while the reader cuts frames with it, and starts as at Start (StartToolStream); while paused
        /// the tool stays stopped until RESTART. Nothing happens before Start or after Stop.
        /// </summary>
        public void RestartStreaming()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (dev == null || !CTStreaming)
            {
                return;
            }
            dev.StopStreaming();
            if (!isStreamingPaused)
            {
                StartToolStream(dev);
            }
            ICModel.CurrentIC.IsStreaming = true;
        }

        /// <summary>PAUSE: the stream stops (CT210, Pico W) or is held (DS200) and the button offers RESTART.</summary>
        public void HandlePauseStreaming(DeviceWrapper dev)
        {
            if (dev == null)
            {
                return;
            }
            if (dev.TypeOfTool != "DS200")
            {
                dev.StopStreaming();
            }
            else if (dev.TypeOfTool == "DS200")
            {
                dev.HoldStreamingQueue();
            }
            isStreamingPaused = true;
            MessageClass.PublishMessage("STREAMING PAUSED", Brushes.Green);
            UpdateButtonForPause();
            // While paused the scopes can be saved and the streamed registers read once.
            EnableScopeSaving(true);
            UpdateStreamingDataButtonVisibilityMethod(Visibility.Visible);
        }

        /// <summary>
        /// Stops everything the manager started (StopGUIClass, and Stop): the stream, the logging, the modules' timers,
        /// and the buttons go back to device selection, which listens for devices again.
        /// </summary>
        public void StopEntireGUI()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (dev != null && ICModel.CurrentIC.IsStreaming)
            {
                dev.StopStreaming();
            }
            isStreaming = false;
            isStreamingPaused = false;
            CTStreaming = false;
            ReadingAtInterval = false;
            IsLoggingStart = false;
            ICModel.CurrentIC.IsStreaming = false;
            // A wait for the chip's reset ends with the run: an Ack Reset after Stop starts nothing.
            ICModel.CurrentIC.AckResetSet = false;
            if (LoggingModel.logModel.DoLogging)
            {
                _ = LoggingModel.logModel.StopLogging();
            }

            RunOnUI(() =>
            {
                XmlElement root = ICModel.CurrentIC.ICDocument.DocumentElement;
                if (root.SelectSingleNode("/IC/Modules/Slider") != null) SliderModel.sliderModel?.StopSlider();
                if (root.SelectSingleNode("/IC/Modules/Grid") != null) GridModel.gridModel?.StopGrid();
                if (root.SelectSingleNode("/IC/Modules/Keyboard") != null) KeyboardModel.keyboardModel?.StopKeyboard();
                if (root.SelectSingleNode("/IC/Modules/Trackpad") != null) TrackpadModule.TrackpadModel.StopTrackpad();
                if (root.SelectSingleNode("/IC/Modules/Temperature") != null) TemperatureModule.TemperatureModel.temperatureModel?.ClearBar();
                if (root.SelectSingleNode("/IC/Modules/HallFlags") != null) HallFlagsModule.HallFlagsModel.hallFlagsModel?.ClearBar();
                if (root.SelectSingleNode("/IC/Modules/Buttons") != null) ButtonsModel.buttonsModel.ButtonsEnabled = false;
                if (root.SelectSingleNode("/IC/Modules/CalibrationIQS624_5") != null) CalibrationModel.calibModel.CalibrationButtonEnabled = false;
                if (isTreeIncluded)
                {
                    TreeSettingsModel.treeModel.StopListeningForTreeChange();
                    TreeSettingsModel.treeModel.TreeButtonEnabled = false;
                }
                EnableScopeSaving(true);
                UpdateStreamingDataButtonVisibilityMethod(Visibility.Collapsed);
                LoaderIconVisibility = Visibility.Collapsed;
                StartIconVisibility = Visibility.Visible;
                StartButtonText = "START";
                StartButtonImagePath = "/Images/play_icon2.png";
                StartButton = false;
                StopButton = false;
                HFileButtonEnabled = false;
                DeviceListActive = true;
                // The same tool can be chosen again, also after it was unplugged (BackEnd.ReaderEnded) and set up anew.
                SelectedDevice = null;
            });
            CTSetup = false;
            isConnectionMade = false;
            isDeviceListDone = false;
            DoListenForDevice = true;
        }

        /// <summary>Enters the chip's event mode: the streamed registers can then be read with the Read button.</summary>
        public void EnterEventMode()
        {
            ICModel.CurrentIC.IsICInEventMode = true;
            UpdateStreamingDataButtonVisibilityMethod(Visibility.Visible);
        }

        public void ExitEventMode()
        {
            ICModel.CurrentIC.IsICInEventMode = false;
            if (ICModel.CurrentIC.IsStreaming && !isStreamingPaused)
            {
                UpdateStreamingDataButtonVisibilityMethod(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// After the chip's settings were written or read (CheckCommsForceBitClass): the tool's force-comms set-up is
        /// applied again, the IQS700's force-comms event mode on a CT210, the chosen ForceComms on a DS200, whose queue a
        /// write held (TreeSettingsModel.Write) and which then streams again unless the user paused it.
        /// </summary>
        public void CheckCommsForceBit()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict((int)devType.DevI2C);
            if (dev == null || !isConnectionMade || !ICModel.CurrentIC.IsStreaming)
            {
                return;
            }
            if (dev.TypeOfTool.Contains("CT210") && ICType == (int)IC.IQS700 && CommsType == (int)COMMS_TYPE.COMMS_DS200)
            {
                dev.EventMode700_ForceComms(PollingSpeed, PollingDuration, PollingWindow, StreamingEnable, Mode, UseReady, ForceCommsWindowAddress);
            }
            else if (dev.TypeOfTool.Contains("DS200"))
            {
                dev.SetupDevice(DS200_PollingState, DS200_PollingInterval, DS200PeriphType, DS200PeriphSelect, DS200_ReadyIO, dev.I2C_ADDRESS,
                                DS200_ForceComms, 0, DS200SPIChipSelectIO, DS200SPIChipSelectActive, DS200SPIPollingMode, DS200SPIAugmentFunc,
                                DS200SPIAugmentParms, IsAugmentSPI).Wait();
                if (!isStreamingPaused)
                {
                    dev.ReleaseQueue();
                }
            }
        }

        /// <summary>
        /// The acknowledge-reset notice (when the chip waits for it and the user has not turned it off) and the start-up
        /// panel of the IQS625 and IQS626.
        /// </summary>
        private void ShowStartUpPopUps()
        {
            if (WaitForAckReset && !DoNotShowAckResetPopUpAtStartUp)
            {
                AckResetPopUp ackResetPopUp = new AckResetPopUp { Owner = Application.Current.MainWindow };
                ackResetPopUp.ShowDialog();
                DoNotShowAckResetPopUpAtStartUp = ackResetPopUp.DoNotShowAgainCheck.IsChecked == true;
                // The next start reads the choice from the session (EngineeringSettingsModel), which is saved at closing.
                Session.thisSession.DeviceManager ??= new DeviceManager();
                Session.thisSession.DeviceManager.DoNotShowPopUp = DoNotShowAckResetPopUpAtStartUp ? "true" : "false";
            }
            string device = ICModel.CurrentIC.DeviceName ?? "";
            // The hall-wheel calibration table works from the chip's trim value.
            if (device.Contains("IQS625"))
                CalibrationIQS624_5Module.HallWheelCalibModel.hallWheelCalibModel.ReadTrimValue();
            System.Windows.Controls.UserControl panel = device.Contains("IQS625") ? PopUpModel.Iqs625PopUp
                                                      : device.Contains("IQS626") ? (System.Windows.Controls.UserControl)PopUpModel.IQS626EngineeringStartUpPopUp
                                                      : null;
            if (panel != null)
            {
                PopUpModel.StartUpPopUpWindow.Content = panel;
                PopUpModel.StartUpPopUpWindow.Closing -= PopUpModel.popupModel.StartUpPopUpWindow_Closing;
                PopUpModel.StartUpPopUpWindow.Closing += PopUpModel.popupModel.StartUpPopUpWindow_Closing;
                PopUpModel.StartUpPopUpWindow.ShowDialog();
            }
        }

        #endregion

        #region DS200

        /// <summary>
        /// The DS200 settings back to their defaults: the built-in ones, replaced by the chip XML's DS200Settings
        /// attributes DefaultVoltage (1.8 or 3.3), BusSpeed (standard, fast, fastplus, fastplusplus), ReadyActive (low,
        /// high), ReadyIO, PollingInterval, ForceComms (disable, start, end, startend, stretch, polling) and I2CAddress.
        /// </summary>
        public void SetupDS200Manager()
        {
            XmlNode node = DSSettingsNode;
            DS200_Voltage = (node?.Attributes["DefaultVoltage"]?.Value ?? "3.3").Trim() == "1.8" ? 1.8 : 3.3;
            DS200_Voltage_1_8V_Selected = DS200_Voltage == 1.8;
            DS200_Voltage_3_3V_Selected = DS200_Voltage == 3.3;

            string bus = (node?.Attributes["BusSpeed"]?.Value ?? "fastplus").ToLower();
            DS200_BusSpeed = bus == "standard" ? BUS_SPEED.STANDARD : bus == "fast" ? BUS_SPEED.FAST : bus == "fastplusplus" ? BUS_SPEED.FAST_PLUS_PLUS : BUS_SPEED.FAST_PLUS;
            DS200_BusSpeed_Standard_Selected = DS200_BusSpeed == BUS_SPEED.STANDARD;
            DS200_BusSpeed_Fast_Selected = DS200_BusSpeed == BUS_SPEED.FAST;
            DS200_BusSpeed_FastPlus_Selected = DS200_BusSpeed == BUS_SPEED.FAST_PLUS;
            DS200_BusSpeed_FastPlusPlus_Selected = DS200_BusSpeed == BUS_SPEED.FAST_PLUS_PLUS;

            bool high = (node?.Attributes["ReadyActive"]?.Value ?? "low").ToLower() == "high";
            DS200_InterruptState = high ? INTERRUPT_STATE_SELECT.ACTIVE_HIGH : INTERRUPT_STATE_SELECT.ACTIVE_LOW;
            DS200_ReadyActive_High_Selected = high;
            DS200_ReadyActive_Low_Selected = !high;

            DS200_ReadyIO = int.TryParse(node?.Attributes["ReadyIO"]?.Value, out int readyIO) ? readyIO : 10;
            DS200_PollingInterval = int.TryParse(node?.Attributes["PollingInterval"]?.Value, out int interval) ? interval : 10;
            DS200_Polling_Enabled = true;
            DS200_PollingState = DEVICE_POLLING_STATE.ACTIVE;

            string force = (node?.Attributes["ForceComms"]?.Value ?? "polling").ToLower();
            DS200_ForceComms = force == "disable" ? FORCE_COMMS.DISABLE : force == "start" ? FORCE_COMMS.START : force == "end" ? FORCE_COMMS.END
                             : force == "startend" ? FORCE_COMMS.START_END : force == "stretch" ? FORCE_COMMS.STRETCH : FORCE_COMMS.POLLING;
            DS200_ForceComms_Disable_Selected = DS200_ForceComms == FORCE_COMMS.DISABLE;
            DS200_ForceComms_Start_Selected = DS200_ForceComms == FORCE_COMMS.START;
            DS200_ForceComms_End_Selected = DS200_ForceComms == FORCE_COMMS.END;
            DS200_ForceComms_StartEnd_Selected = DS200_ForceComms == FORCE_COMMS.START_END;
            DS200_ForceComms_Stretch_Selected = DS200_ForceComms == FORCE_COMMS.STRETCH;

            string address = node?.Attributes["I2CAddress"]?.Value;
            DS200_I2CAddress = address != null ? (byte)Convert.ToInt32(address, 16) : I2CAddress;
            DS200PeriphType = 1;
            DS200PeriphSelect = 1;
            DS200GPIO8FreqOff = true;
            DS200GPIO8Freq16MHz = DS200GPIO8Freq8MHz = DS200GPIO8Freq4MHz = DS200GPIO8Freq2MHz = DS200GPIO8Freq1MHz = false;
        }

        /// <summary>The clock that the DS200 puts out on GPIO8, as chosen (Off, 16, 8, 4, 2 or 1 MHz).</summary>
        public void SetGPIO8Freq(DeviceWrapper DS)
        {
            int mhz = DS200GPIO8Freq16MHz ? 16 : DS200GPIO8Freq8MHz ? 8 : DS200GPIO8Freq4MHz ? 4 : DS200GPIO8Freq2MHz ? 2 : DS200GPIO8Freq1MHz ? 1 : 0;
            DS?.SetGPIO8Freq(mhz);
        }

        /// <summary>Whether the DS200's EEPROM (at EEPROMI2CAddress) answers; its status is shown on the EEPROM tab.</summary>
        public bool IsEEPROMPresent()
        {
            DS200 ds200 = DeviceDictionary.GetDevDict((int)devType.DevI2C)?.ds200;
            byte[] reply = ds200?.I2CRead_EEPROM(0, 1, false, true, "16bit", EEPROMI2CAddress_Byte);
            bool present = reply != null && reply.Length > 4 && reply[1] != (byte)REPLY_STATUS.I2C_ERROR;
            EEPROMStatusClass.PublishStatus(present ? "Detected" : "Not Detected", present ? Brushes.Green : Brushes.Red);
            IsEEPROMPresentBool = present;
            return present;
        }

        /// <summary>Whether the EEPROM holds a structure: its header is not blank (all 0xFF).</summary>
        public bool IsEEPROMInitiated()
        {
            DS200 ds200 = DeviceDictionary.GetDevDict((int)devType.DevI2C)?.ds200;
            byte[] reply = ds200?.I2CRead_EEPROM(0, 8, false, true, "16bit", EEPROMI2CAddress_Byte);
            if (reply == null || reply.Length <= 4 || reply[1] == (byte)REPLY_STATUS.I2C_ERROR)
            {
                return false;
            }
            bool initiated = reply.Skip(4).Any(b => b != 0xFF);
            EEPROMStatusClass.PublishStatus(initiated ? "Detected and Structure Found" : "Detected and Empty", initiated ? Brushes.Green : Brushes.DarkOrange);
            return initiated;
        }

        #endregion

        /// <summary>Runs on the UI thread (the device list and the modules' timers belong to it).</summary>
        private static void RunOnUI(Action action)
        {
            Application application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                application.Dispatcher.Invoke(action);
            }
        }
    }
}
