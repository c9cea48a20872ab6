/*
 * A user control for choosing a connected HID tool and starting the GUI for a PXS2TWS or PXS3TWS
 * IC. A background loop polls every second: when done is false it rebuilds the list shown in
 * DeviceList and records a PrevDevices snapshot. Otherwise it rescans and clears done when the set
 * of serial numbers differs, so the next pass rebuilds. Selecting an entry finds the matching HID
 * device, makes it BackEnd's ConnectedDevice and stores a DeviceWrapper for it under key 1 of
 * DeviceDictionary. Connect-and-read configures that wrapper for I2C, reads ID bytes and triggers
 * the matching start button, which loads that IC's _GUI.xml and builds the GUI.
 */
using BackEnd;
using CTManagerModule;
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JalviNia
{
    /// <summary>
    /// Interaction logic for PXSxTWSGUISelection.xaml
    /// </summary>
    /// 
    public partial class PXSxTWSGUISelection : UserControl
    {
        /// <summary>
        /// Display strings bound to DeviceList in the form "&lt;name part&gt;  :  &lt;serial&gt;";
        /// DeviceList_SelectionChanged parses the serial back out of the text after the colon.
        /// </summary>
        private List<string> deviceList = new List<string>();
        /// <summary>
        /// Devices seen at the last rebuild; later scans are compared against this by serial number
        /// to detect plugging or unplugging.
        /// </summary>
        public List<HidDevice> PrevDevices = new List<HidDevice>();
        /// <summary>
        /// True while the displayed list matches the last scan; the polling loop rebuilds the list
        /// only while this is false.
        /// </summary>
        private bool done = false;

        public PXSxTWSGUISelection()
        {
            InitializeComponent();
        }

        private async void StartPXS2TWSButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = false);


            // Awaiting lets the dispatcher render "Starting..." and the disabled state before the
            // XML load and GUI creation keep the UI thread busy.
            await Task.Delay(5);
            var xmlDoc = new System.Xml.XmlDocument();
            // DeviceName must be set before Load because the file path is built from it, giving
            // XMLDataPath + "PXS2TWS_GUI.xml"; ICDocument is then assigned before CreateGUI is
            // awaited.
            CommonModule.ICModel.CurrentIC.DeviceName = "PXS2TWS";
            xmlDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");

            CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
            await CommonModule.CreateGUIClass.CreateGUI();
            //Set Button Content, enable it and show main control
            StartPXS2TWSButton.Content = "START PXS2TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = true);
        }//end of StartPXS2TWSButton_Click
        /// <summary>
        /// Same sequence as the PXS2TWS handler but for "PXS3TWS"; ConnectAndReadButton_Click also
        /// raises this handler when the ID byte reads 0x55.
        /// </summary>
        private async void StartPXS3TWSButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = false);


            await Task.Delay(5);
            var xmlDoc = new System.Xml.XmlDocument();
            CommonModule.ICModel.CurrentIC.DeviceName = "PXS3TWS";
            xmlDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");

            CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
            await CommonModule.CreateGUIClass.CreateGUI();
            //Set Button Content, enable it and show main control
            StartPXS3TWSButton.Content = "START PXS3TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = true);
        }//end of StartPXS3TWSButton_Click

        private void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            // StartNew runs the loop on a thread-pool thread; because ListenForDeviceChange is
            // async void, the started task ends at its first await while the loop continues on
            // later continuations, updating controls only through the dispatcher.
            Task.Factory.StartNew(() => { ListenForDeviceChange(); });
        }

        public async void ListenForDeviceChange()
        {
            // The loop has no exit and lasts as long as the process.
            while (true)
            {
                await Task.Delay(1000);
                if (!done)
                {

                    // deviceList is bound as ItemsSource, so it is replaced by a new list rather
                    // than cleared and refilled in place.
                    deviceList = new List<string>();
                    // Get initial list of devices
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                    BackEnd.BackEnd.Instance.GetListofDevices();
                    PrevDevices.Clear();
                    // The snapshot copies the device references from this scan; it stays fixed
                    // until the next rebuild.
                    PrevDevices.AddRange(BackEnd.BackEnd.Instance.ListOfDevices);
                    try
                    {
                        foreach (var dev in BackEnd.BackEnd.Instance.ListOfDevices)
                        {
                            // The name part is the text after the first '-' with spaces removed;
                            // for example, product "X - CT210" with serial "S1" gives "CT210  :
                            // S1". A product name without '-' throws, and the catch then skips the
                            // remaining devices.
                            Application.Current.Dispatcher.Invoke(() => deviceList.Add(dev.ProductName.Split('-')[1].Replace(" ", string.Empty) + "  :  " + dev.SerialNumber));
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // With no devices, selection is cleared and connect is disabled; otherwise
                    // index 0 is selected on the new list, which raises
                    // DeviceList_SelectionChanged and connects to the first device.
                    if (deviceList.Count == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = -1);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = false);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = 0);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                    }
                    // Set even for an empty list, so the next rebuild happens only after a scan
                    // shows a different set of serials.
                    done = true;
                }
                else
                {
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                    BackEnd.BackEnd.Instance.GetListofDevices();
                    // result starts true, so a comparison that throws counts as no change and the
                    // list stays as it is.
                    var result = true;
                    try
                    {
                        result = CompareLists(BackEnd.BackEnd.Instance.ListOfDevices, PrevDevices);
                    }
                    catch { }
                    if (!result)
                    {
                        done = false;
                    }

                }
            }
        }
        /// <summary>
        /// Runs on every selection change, including those set by the polling loop. It clears
        /// StartButton, then enumerates HID devices until no device with vendor ID 0x2150 reports
        /// an empty product name or serial. On each pass it keeps any such device whose serial
        /// equals the selected entry's serial. If none matches, it returns without creating a
        /// wrapper.
        /// </summary>
        private async void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CTManagerModel.ctManModel.StartButton = false;
            var Found = false;
            HidDevice selected = null;
            if (DeviceList.SelectedItem == null) return;
            // Kept before the awaits below, during which a new scan may reset the list.
            string selectedEntry = DeviceList.SelectedItem.ToString();
            while (Found == false)
            {
                HidDeviceLoader loader = new HidDeviceLoader();
                var Devices = await Task.Run(() => loader.GetDevices().ToList());
                // Found is reset on every pass and cleared by any device still reporting blank
                // strings, so the whole enumeration is repeated, with no delay between passes.
                Found = true;
                foreach (HidDevice device in Devices)
                {
                    if (device.VendorID == 0x2150)
                    {
                        if (device.ProductName == "" || device.SerialNumber == "")
                        {
                            Found = false;
                            continue;
                        }
                        // For "CT210  :  S1", Split(':')[1] is "  S1" and removing spaces gives
                        // "S1", which must equal the device's SerialNumber.
                        if (device.SerialNumber != selectedEntry.Split(':')[1].Replace(" ", string.Empty)) continue;

                        BackEnd.BackEnd.Instance.ConnectedDevice = device;
                        selected = device;
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                    }                                
                }
            }
            if (selected == null) return;
            // Any running USB listen thread is aborted before the new device is wrapped.
            if (BackEnd.BackEnd.Instance.USBListenThread != null)
                BackEnd.BackEnd.Instance.USBListenThread.Abort();
            
            // The tool type comes from the product name, and CT210 is tested first. A name with
            // neither "CT210" nor "DS100" leaves the existing key-1 entry in DeviceDictionary
            // unchanged.
            if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("CT210"))
            {
                var d = new DeviceWrapper() { TypeOfTool = "CT210" };
                d.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                DeviceDictionary.SetDevDict(1, d);
            }
            else if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("DS100"))
            {
                var d = new DeviceWrapper() { TypeOfTool = "DS100" };
                d.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                DeviceDictionary.SetDevDict(1, d);
            }
            var device2 = DeviceDictionary.GetDevDict(1);
        }//end of DeviceList_SelectionChanged

        /// <summary>
        /// Returns true when both lists hold the same set of serial numbers; Except works on
        /// distinct values, so order and duplicates are ignored. For example, {A,B} against {B,A,A}
        /// is true, while {A,B} against {A} gives an added {B} and returns false.
        /// </summary>
        public bool CompareLists(List<HidDevice> list1, List<HidDevice> list2)
        {
            var listAdded = list1.Select(o => o.SerialNumber).ToList().Except(list2.Select(o => o.SerialNumber).ToList());
            var listRemoved = list2.Select(o => o.SerialNumber).ToList().Except(list1.Select(o => o.SerialNumber).ToList()).ToList();
            return !listAdded.Any() && !listRemoved.Any();
        }

        /// <summary>
        /// Works on the wrapper stored under key 1 by DeviceList_SelectionChanged. Streaming is
        /// stopped and the IC powered off while IC type, 400 kHz I2C, 3.3 V supply, level shifter
        /// and I2C settings are applied. Those settings are 7-bit address 0x44 on J2, 1.8k pull-ups
        /// and RDY on GP3. IO 7 is then driven high and power restored.
        /// </summary>
        private async void ConnectAndReadButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectAndReadButton.Content = "Reading...";
            ConnectAndReadButton.IsEnabled = false;
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            CT.StopStreaming();
            CT.PowerOff();
            await Task.Delay(500);
            CT.SetICType(CT210_constants.IC_TYPE.IC_IQS624);
            CT.SetupComms(CT210_constants.COMMS_TYPE.COMMS_I2C, CT210_constants.COMMS_SPEED.COMMS_400kHZ);
            CT.SetDUTVoltage(3.3);
            CT.SetLSVoltage();
            CT.ConfigI2C(CT210_constants.I2C_TYPE.I2C_RDY_V2,
                          CT210_constants.I2C_PULLUP.I2C_PULLUP_1K8,
                          0x44,
                          CT210_constants.I2C_RDYPIN.I2C_RDYPIN_GP3,
                          CT210_constants.I2C_STOP.I2C_STOP_SENT,
                          CT210_constants.I2C_POLL.I2C_POLL_400KHZ,
                          CT210_constants.I2C_FASTLEVELSHIFTERS.SHIFTER_OFF,
                          CT210_constants.I2C_PORTNUM.I2C_ON_J2,
                          CT210_constants.I2C_ADDRSIZE.I2C_ADDR_7BIT);

            CT.WriteIO(CT210_constants.IO_NR.IO_NR_7, CT210_constants.IO_STATE.IO_HIGH);
            CT.PowerOn();
            // Waits 1.5 s after power-on before the first read of the IC.
            await Task.Delay(1500);

            // Three bytes are requested from address "0x00", yet bytes 1 and 4 of the result are
            // checked, so the returned array carries more than the data bytes alone.
            byte[] returnBytes = CT.I2CRead("0x00", 3);
            // The button is restored before the result is checked, so it comes back on both the
            // error and the success paths.
            ConnectAndReadButton.Content = "Connect IC and Read ID";
            ConnectAndReadButton.IsEnabled = true;
            if (returnBytes[1] == 0x0E)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error reading from IC", "Error",
                MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Raising ButtonBase.ClickEvent runs the start button's Click handler as if it had
                // been pressed: 0x54 starts PXS2TWS, 0x55 starts PXS3TWS, and any other value
                // shows the out-of-range message.
                if (returnBytes[4] == 0x54)
                {
                    //PXS2TWS
                    StartPXS2TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                else if (returnBytes[4] == 0x55)
                {
                    //PXS3TWS
                    StartPXS3TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Connected IC does not seem to be in the PXSxTWS product range", "Error",
                   MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
    }
}
