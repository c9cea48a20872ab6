/*
 * Lets the user pick a connected USB HID tool, read an ID from the attached IC and open the
 * matching PXS2TWS or PXS3TWS GUI. Once the device list loads, ListenForDeviceChange polls every
 * second on a background task and rebuilds the dropdown whenever the set of serial numbers
 * changes. Choosing an entry matches its serial to a HID device, stores that device as BackEnd's
 * ConnectedDevice and registers a DeviceWrapper for it in slot 1 of DeviceDictionary.
 * ConnectAndReadButton_Click reconfigures that wrapper, reads the IC and raises the Click event of
 * the matching start button, which loads the device's GUI XML and builds the GUI.
 */
using CommonModule;
using CTManagerModule;
using HidSharp;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace JalviNia
{
    public partial class PXSxTWSGUISelection : UserControl
    {
        /// <summary>
        /// False tells the next poll to rebuild the dropdown. The rebuild sets it to true, and a
        /// serial-number change seen by a later poll sets it back to false.
        /// </summary>
        bool done = false;
        public PXSxTWSGUISelection()
        {
            InitializeComponent();
        }

        private async void StartPXS2TWSButton_Click(object sender, RoutedEventArgs e)
        {
            // Update UI
            Application.Current.Dispatcher.Invoke(() =>
                StartPXS2TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = false);


            // Give the UI a moment to repaint
            await Task.Delay(5);
            XmlDocument doc = new XmlDocument();
            ICModel.CurrentIC.DeviceName = "PXS2TWS";
            // XMLDataPath is joined by plain string concatenation, so with DeviceName "PXS2TWS"
            // the file read is XMLDataPath + "PXS2TWS_GUI.xml". A missing file throws from Load
            // before the button's text and enabled state are restored.
            doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = doc;
            CreateGUIClass.CreateGUI();
            StartPXS2TWSButton.Content = "START PXS2TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = true);
        }


        private async void StartPXS3TWSButton_Click(object sender, RoutedEventArgs e)
        {
            // Update UI
            Application.Current.Dispatcher.Invoke(() =>
                StartPXS3TWSButton.Content = "Starting...");
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = false);


            // Give the UI a moment to repaint
            await Task.Delay(5);
            // Same steps as the PXS2TWS handler, but with DeviceName "PXS3TWS".
            XmlDocument doc = new XmlDocument();
            ICModel.CurrentIC.DeviceName = "PXS3TWS";
            doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = doc;
            CreateGUIClass.CreateGUI();
            StartPXS3TWSButton.Content = "START PXS3TWS";
            Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = true);
        }


        /// <summary>
        /// Holds the dropdown's display strings; each rebuild creates a new list and assigns it to
        /// DeviceList.ItemsSource.
        /// </summary>
        private List<string> deviceList = new List<string>();
        /// <summary>
        /// Holds the devices seen at the last rebuild, which later polls compare against fresh
        /// scans by serial number.
        /// </summary>
        public List<HidDevice> PrevDevices = new List<HidDevice>();


        private void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the endless polling loop off the UI thread. For that reason every UI change
            // inside it goes through Dispatcher.Invoke.
            Task.Factory.StartNew(() => { ListenForDeviceChange(); });
        }

        public async void ListenForDeviceChange()
        {
            while (true)
            {
                await Task.Delay(1000);

                if (done == false)
                {
                    ///Clear the original devicelist 
                    deviceList = new List<string>();

                    ///Clear the ListofDevices
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();

                    ///Load all available devices into ListofDevices
                    BackEnd.BackEnd.Instance.GetListofDevices();

                    ///Clears all the previous devices
                    PrevDevices.Clear();

                    ///Fills the PreviousDevices list with all the devices in the ListofDevices
                    PrevDevices.AddRange(BackEnd.BackEnd.Instance.ListOfDevices);
                    // A single try covers the whole loop. A product name without '-' throws at
                    // Split('-')[1], and any devices after it are left out of the list.
                    try
                    {
                        foreach (HidDevice dev in BackEnd.BackEnd.Instance.ListOfDevices)
                        {
                            // Each entry is the text after the first '-' with its spaces removed,
                            // then the serial. For example, "Tool - AB 1" with serial 1234 gives
                            // "AB1  :  1234".
                            Application.Current.Dispatcher.Invoke(() => deviceList.Add(dev.ProductName.Split('-')[1].Replace(" ", string.Empty) + "  :  " + dev.SerialNumber));
                        }
                    }
                    catch { }

                    // An empty list clears the selection and disables the read button. Otherwise
                    // the first entry is selected and the button is enabled.
                    if (deviceList.Count == 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList); ;
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = -1);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = false);
                    



                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = 0);
                        Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                    }

                    done = true;
                }
                else
                {
                    ///Clear the ListofDevices
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                    
                    ///Load all available devices into ListofDevices
                    BackEnd.BackEnd.Instance.GetListofDevices();
                    // Starts as true, so an exception in CompareLists counts as no change and the
                    // current list is kept.
                    bool deviceChange = true;
                    try
                    {
                        deviceChange = CompareLists(BackEnd.BackEnd.Instance.ListOfDevices, PrevDevices);
                    }
                    catch { }
                    // CompareLists returns true when the serial sets match. False here means a
                    // device came or went, so the next poll rebuilds the list.
                    if (deviceChange == false) done = false;
                }
            }
        }

        private async void DeviceList_SelectionChanged(object sender, RoutedEventArgs e)
        {
            CTManagerModel.ctManModel.StartButton = false;
            bool dut_connected = false;
            HidDevice selected = null;


            if (DeviceList.SelectedItem != null)
            {
                // Kept before the awaits below, during which a new scan may reset the list.
                string selectedEntry = DeviceList.SelectedItem.ToString();
                // The whole enumeration repeats, off the UI thread, until every device with this
                // vendor ID reports a non-empty product name and serial.
                while (!dut_connected)
                {//Assign the Serial number and Product name to the selected device
                    IEnumerable<HidDevice> loaderList = await Task.Run(() => new HidDeviceLoader().GetDevices().ToList());
                    dut_connected = true;

                    ///loop through all the devices connected and match the selected device
                    foreach (HidDevice dev in loaderList)
                    {


                        if (dev.VendorID == BackEnd.BackEnd.HID_VENDOR_ID)
                        {
                            if (dev.ProductName == "" || dev.SerialNumber == "")
                            {
                                dut_connected = false;
                            }
                            else
                            {
                                ///matching the serial number to the matching name on the dropdown
                                if (dev.SerialNumber == selectedEntry.Split(':')[1].Replace(" ", string.Empty))
                                {
                                    BackEnd.BackEnd.Instance.ConnectedDevice = dev;
                                    selected = dev;
                                    Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                                }
                            }
                        }
                    }
                }
                // No serial matched, so the slot 1 wrapper and the listen thread are left as they
                // were.
                if (selected == null) return;
                // An existing USB listen thread is aborted before slot 1 gets a wrapper for the
                // newly selected device.
                if (BackEnd.BackEnd.Instance.USBListenThread != null)
                {
                    BackEnd.BackEnd.Instance.USBListenThread.Abort();
                }
                // A product name containing neither CT210 nor DS100 leaves slot 1 unchanged.
                if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.Contains("CT210"))
                {
                    BackEnd.DeviceWrapper CT = new BackEnd.DeviceWrapper() { TypeOfTool = "CT210" };
                    CT.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    BackEnd.DeviceDictionary.SetDevDict(1, CT);
                }
                else if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.Contains("DS100"))
                {
                    BackEnd.DeviceWrapper DS = new BackEnd.DeviceWrapper() { TypeOfTool = "DS100" };
                    DS.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    BackEnd.DeviceDictionary.SetDevDict(1, DS);
                }

            }
        }


        /// <summary>
        /// Compares only the sets of serial numbers and ignores order and duplicates. For example,
        /// [A, B] and [B, A] match, [A, A] and [A] match, but [A] and [A, C] do not.
        /// </summary>
        public bool CompareLists(List<HidDevice> list1, List<HidDevice> list2)
        {
            List<string> in1ButNot2 = list1.Select(o => o.SerialNumber).ToList().Except(list2.Select(o => o.SerialNumber).ToList()).ToList();
            List<string> in2ButNot1 = list2.Select(o => o.SerialNumber).ToList().Except(list1.Select(o => o.SerialNumber).ToList()).ToList();
            return (!in1ButNot2.Any() && !in2ButNot1.Any());
        }


        private async void ConnectAndReadButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectAndReadButton.Content = "Reading...";
            ConnectAndReadButton.IsEnabled = false;
            // Works on whichever wrapper DeviceList_SelectionChanged last stored in slot 1.
            BackEnd.DeviceWrapper CT = BackEnd.DeviceDictionary.GetDevDict(1);
            CT.StopStreaming();
            CT.PowerOff();
            // The IC stays powered off for 500 ms before it is reconfigured, and it gets 1.5 s
            // after power-on before the first read.
            await Task.Delay(500);
            CT.SetICType(BackEnd.CT210_constants.IC_TYPE.SPEC);                // Select IC Type (fx. IQS9150 Power Wheel)
            CT.SetupComms(BackEnd.CT210_constants.COMMS_TYPE.TWI, BackEnd.CT210_constants.COMMS_SPEED.COMMS_SPEED_100khz);// Select communication protocol (I2C in this case) and I2C speed
            CT.SetDUTVoltage(3.3);                                          // Set the required voltage level of the CT210 I/O pins
            CT.SetLSVoltage();                                              // Set the VLS voltage as either 1.8V or IOREF
            CT.ConfigI2C(BackEnd.CT210_constants.I2C_TYPE.TWI, BackEnd.CT210_constants.I2C_PULLUP.PULLUP_4k7, 0x44, BackEnd.CT210_constants.I2C_RDYPIN.PIN4, BackEnd.CT210_constants.I2C_STOP.BEFORE_CHANGE, BackEnd.CT210_constants.I2C_POLL.TX_PHASE, BackEnd.CT210_constants.I2C_FASTLEVELSHIFTERS.DISABLE, BackEnd.CT210_constants.I2C_PORTNUM.DEFAULT, BackEnd.CT210_constants.I2C_ADDRSIZE.AUTO);
            CT.WriteIO(BackEnd.CT210_constants.IO_NR.CS, BackEnd.CT210_constants.IO_STATE.CS_LOW);
            CT.PowerOn(); // Power cycle IC with new settings
            await Task.Delay(1500);
            

            // The reply is indexed beyond the 3 requested bytes. Byte 1 is checked against the
            // I2C_ERROR report status, and byte 4 selects the product.
            byte[] result = CT.I2CRead("00", 3);
            ConnectAndReadButton.Content = "Connect IC and Read ID";
            ConnectAndReadButton.IsEnabled = true;

            if (result[1] == (byte)BackEnd.CT210_constants.INPUT_REPORTSTATUS.I2C_ERROR)
            {
                MessageBox.Show($"Error reading from IC", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }


            // 0x54 selects PXS2TWS and 0x55 selects PXS3TWS. Raising ClickEvent runs that button's
            // Start handler as if it had been clicked, which loads the device's GUI XML.
            if (result[4] == 0x54)
            {
                StartPXS2TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            else if (result[4] == 0x55)
            {
                StartPXS3TWSButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            else
            {
                MessageBox.Show($"Connected IC does not seem to be in the PXSxTWS product range", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }


        }
    }
}
