/*
 * A user control that lists connected HID tools and, after the user connects an IC, opens the
 * matching PXS2TWS or PXS3TWS GUI. A background loop polls every second and rebuilds the combo box
 * whenever the set of serial numbers changes. Choosing an entry rescans HID devices, matches the
 * entry's serial, stores the device as BackEnd's connected device and wraps it in slot 1 of the
 * device dictionary. The connect button then drives that slot-1 wrapper to power and configure the
 * IC, reads its ID, and raises a start button's Click. That click loads "<name>_GUI.xml" from
 * XMLDataPath and builds the GUI. A selection must fill slot 1 before connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using Xceed.Wpf.Toolkit;


namespace JalviNia
{
    /// <summary>
    /// Interaction logic for PXSxTWSGUISelection.xaml
    /// </summary>
    public partial class PXSxTWSGUISelection : UserControl
    {
        /// <summary>
        /// Replaced with a new list on every refresh and assigned as the combo box's ItemsSource,
        /// so the bound list is never changed in place.
        /// </summary>
        private List<string> deviceList = new List<string>();
        /// <summary>
        /// A snapshot of the devices from the last rebuild. Each poll's scan is compared against it
        /// to detect a change.
        /// </summary>
        public List<HidSharp.HidDevice> PrevDevices = new List<HidSharp.HidDevice>();
        public PXSxTWSGUISelection()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The short await lets the "Starting..." label and the disabled state render before the
        /// XML load and GUI build run on the UI thread. With XMLDataPath "C:\Data\", the file
        /// loaded is "C:\Data\PXS2TWS_GUI.xml".
        /// </summary>
        private async void StartPXS2TWSButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = false);
            await Task.Delay(5);
            XmlDocument icDoc = new XmlDocument();
            CommonModule.ICModel.CurrentIC.DeviceName = "PXS2TWS";
            icDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");
            CommonModule.ICModel.CurrentIC.ICDocument = icDoc;
            CommonModule.CreateGUIClass.CreateGUI();
            StartPXS2TWSButton.Content = "START PXS2TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = true);
        }
        /// <summary>
        /// Same sequence as the PXS2TWS button, but it sets the name "PXS3TWS" and loads
        /// "PXS3TWS_GUI.xml".
        /// </summary>
        private async void StartPXS3TWSButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = false);
            await Task.Delay(5);
            XmlDocument icDoc = new XmlDocument();
            CommonModule.ICModel.CurrentIC.DeviceName = "PXS3TWS";
            icDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");
            CommonModule.ICModel.CurrentIC.ICDocument = icDoc;
            CommonModule.CreateGUIClass.CreateGUI();
            StartPXS3TWSButton.Content = "START PXS3TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = true);
        }

        private void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            //assuming its loaded once, if that is not the case then this must be changed
            System.Threading.Tasks.Task.Factory.StartNew(() => ListenForDeviceChange());
        }

        /// <summary>
        /// False means the next tick rebuilds the list. It starts false so the first tick fills the
        /// box, and goes false again when the scanned set differs from PrevDevices.
        /// </summary>
        bool done = false;
        /// <summary>
        /// Loops for the life of the process with no exit path, on the pool thread started by
        /// DeviceList_Loaded. UI work is marshalled through the dispatcher.
        /// </summary>
        public async void ListenForDeviceChange() 
        {
            while (true) 
            {
                // Sets the poll interval to one second.
                await Task.Delay(1000);
                if (!done)
                {
                    deviceList = new List<string>();
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                    BackEnd.BackEnd.Instance.GetListofDevices();
                    PrevDevices.Clear();
                    PrevDevices.AddRange(BackEnd.BackEnd.Instance.ListOfDevices);
                    try
                    {
                        // Each entry is the product name after its first '-', spaces removed, then
                        // "  :  " and the serial. "Tool - CT210" with serial "123" gives "CT210  :
                        // 123". A name without '-' throws, and the catch ends the loop, leaving
                        // later devices off the list.
                        foreach (HidSharp.HidDevice dev in BackEnd.BackEnd.Instance.ListOfDevices)
                        {
                            Application.Current.Dispatcher.Invoke(() => {
                                deviceList.Add(dev.ProductName.Split('-')[1].Replace(" ", String.Empty) + "  :  " + dev.SerialNumber);
                            });
                        }
                    }
                    catch { } 
                    if (deviceList.Count == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = -1);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = false);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        // Selecting the first entry normally raises SelectionChanged, which
                        // connects that device without user action.
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = 0);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                    }
                    int count = deviceList.Count;
                    done = true;
                    // Skips the comparison in this tick, so the next check happens a second later.
                    continue;
                }

                BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                BackEnd.BackEnd.Instance.GetListofDevices();
                bool areequal = true;
                try
                {
                    // If comparing throws, areequal stays true and the tick counts as unchanged.
                    areequal = CompareLists(BackEnd.BackEnd.Instance.ListOfDevices, PrevDevices);
                }
                catch { }
                if(areequal)
                {
                    continue;
                }
                // Makes the next tick rebuild the list and refresh PrevDevices.
                done = false;
            }
        }
        private async void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs first, even when nothing is selected.
            CTManagerModule.CTManagerModel.ctManModel.StartButton = false;
            string[] captureDeviceLine = new string[2];

            bool notFoundYet = false;
            HidSharp.HidDevice selected = null;

            if (DeviceList.SelectedItem != null)
            {
                // Kept before the awaits below, during which a new scan may reset the list.
                string selectedEntry = DeviceList.SelectedItem.ToString();
                // Rescans, off the UI thread, for as long as any device with this vendor ID
                // reports an empty product name or serial.
                while (!notFoundYet)
                {
                    List<HidSharp.HidDevice> foundDevices = new List<HidSharp.HidDevice>();
                    notFoundYet = true;
                    // The HID scan runs on a pool thread so the UI stays responsive. Only devices
                    // with the vendor ID below are considered.
                    foreach (HidSharp.HidDevice dev in await Task.Run(() => new HidSharp.HidDeviceLoader().GetDevices().ToList()))
                    {
                        if (dev.VendorID == 0x2150)
                        {
                            if (dev.ProductName == "" || dev.SerialNumber == "")
                            {
                                notFoundYet = false;
                                continue;
                            }
                            //if the selected Combobox item is the device, select it
                            if (dev.SerialNumber == selectedEntry.Split(':')[1].Replace(" ", String.Empty))
                            {
                                // The entry's serial is its text after ':' with spaces removed, so
                                // "CT210  :  123" gives "123". A match becomes BackEnd's connected
                                // device.
                                BackEnd.BackEnd.Instance.ConnectedDevice = dev;
                                selected = dev;
                                Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                            }
                        }
                    }
                }
                // With no match, the listener thread and slot 1 are left as they were.
                if (selected == null) return;

                if (BackEnd.BackEnd.Instance.USBListenThread != null)
                {
                    // Stops the current USB listener before the new device is wrapped.
                    BackEnd.BackEnd.Instance.USBListenThread.Abort();
                }

                // A tool that is neither CT210 nor DS100 leaves slot 1 unchanged.
                if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("CT210"))
                {
                    // The TypeOfTool "CT210" is what App's crash handler matches,
                    // case-insensitively, to log the firmware version.
                    BackEnd.DeviceWrapper ctPlus = new BackEnd.DeviceWrapper { TypeOfTool = "CT210" };
                    ctPlus.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    BackEnd.DeviceDictionary.SetDevDict(1, ctPlus);
                }
                else if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("DS100"))
                {
                    BackEnd.DeviceWrapper ds100 = new BackEnd.DeviceWrapper { TypeOfTool = "DS100" };
                    ds100.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    BackEnd.DeviceDictionary.SetDevDict(1, ds100);
                }

                BackEnd.DeviceWrapper CT = BackEnd.DeviceDictionary.GetDevDict(1);
            }
        }

        /// <summary>
        /// Treats the lists as sets of serial numbers, so order and duplicates are ignored. For
        /// example, [A, B, B] equals [B, A], and two empty lists are equal. A different device with
        /// a known serial counts as unchanged.
        /// </summary>
        public bool CompareLists(List<HidSharp.HidDevice> list1, List<HidSharp.HidDevice> list2)
        {
            var firstNotSecond = list1.Select(o => o.SerialNumber).ToList().Except(list2.Select(o => o.SerialNumber).ToList()).ToList();
            var secondNotFirst = list2.Select(o => o.SerialNumber).ToList().Except(list1.Select(o => o.SerialNumber).ToList()).ToList();

            return !firstNotSecond.Any() && !secondNotFirst.Any();
        }

        private async void ConnectAndReadButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectAndReadButton.Content = "Reading...";
            ConnectAndReadButton.IsEnabled = false;
            // Slot 1 must already hold a wrapper from a device selection. Otherwise CT is null
            // here.
            BackEnd.DeviceWrapper CT = BackEnd.DeviceDictionary.GetDevDict(1);
            CT.StopStreaming();
            CT.PowerOff();
            // Streaming is stopped and power cut before reconfiguring. Setup happens only while
            // the IC is off.
            await Task.Delay(500);
            CT.SetICType(BackEnd.CT210_constants.IC_TYPE.I2C);
            CT.SetupComms(BackEnd.CT210_constants.COMMS_TYPE.GENERIC, BackEnd.CT210_constants.COMMS_SPEED.HZ_1000K);
            CT.SetDUTVoltage(3.3);
            CT.SetLSVoltage();
            // Sets I2C with a ready line on GPIO3 and device address 0x44, alongside the 1000 kHz
            // speed chosen above.
            CT.ConfigI2C(BackEnd.CT210_constants.I2C_TYPE.I2C_RDY, BackEnd.CT210_constants.I2C_PULLUP.K4_7_3V3, 0x44, BackEnd.CT210_constants.I2C_RDYPIN.GPIO3, BackEnd.CT210_constants.I2C_STOP.YES, BackEnd.CT210_constants.I2C_POLL.NO, BackEnd.CT210_constants.I2C_FASTLEVELSHIFTERS.SLOW, BackEnd.CT210_constants.I2C_PORTNUM.PORT_0, BackEnd.CT210_constants.I2C_ADDRSIZE.UI8);
            CT.WriteIO(BackEnd.CT210_constants.IO_NR.GPIO2, BackEnd.CT210_constants.IO_STATE.HIGH);
            CT.PowerOn();
            // Waits after power-on before the first read.
            await Task.Delay(1500);
            // The checks below index up to version[4], so the returned array must be longer than
            // the three bytes requested.
            byte[] version = CT.I2CRead("00", 3);
            ConnectAndReadButton.Content = "Connect IC and Read ID";
            ConnectAndReadButton.IsEnabled = true;
            // A value of 0x0E at index 1 is reported as a read error.
            if (version[1] == 0x0E)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error reading from IC", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Byte 4 picks the GUI: 0x54 starts PXS2TWS and 0x55 starts PXS3TWS. Raising Click
                // runs that button's handler as if it were clicked. Any other value shows an
                // error.
                if (version[4] == 0x54)
                {
                    StartPXS2TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
                else if (version[4] == 0x55)
                {
                    StartPXS3TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Connected IC does not seem to be in the PXSxTWS product range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }
    }
}
