/*
 * Lets the user pick a USB HID tool, read an ID from the attached IC over I2C, and then build the
 * GUI for one of two parts from that part's XML description. Once the device list control loads, a
 * background loop polls the tool list every second. It fills the drop-down and keeps a snapshot in
 * PrevDevices, so the list is rebuilt only when the set of serial numbers changes. Choosing an
 * entry enumerates HID devices again to find the matching serial, then stores a wrapper for it in
 * slot 1 of DeviceDictionary. The read button sets up that tool for I2C, reads from the IC and,
 * depending on one result byte, raises the click of the matching start button, which loads
 * DeviceName + "_GUI.xml" and calls CreateGUIClass.CreateGUI.
 */
using BackEnd;
using CommonModule;
using HidSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace JalviNia
{
    public partial class PXSxTWSGUISelection : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// False means the next poll rebuilds the drop-down from scratch; true means later polls
        /// only compare a fresh scan with PrevDevices. It is set back to false when that comparison
        /// finds a difference.
        /// </summary>
        private bool done = false;

        /// <summary>
        /// Display strings in the form "name  :  serial", bound as the drop-down's ItemsSource. A
        /// new list is made on each rebuild instead of clearing this one, so the control is handed
        /// a new reference.
        /// </summary>
        private List<String> deviceList = new List<string>();

        /// <summary>
        /// Snapshot of BackEnd's device list taken at the last rebuild; CompareLists checks later
        /// scans against it by serial number only.
        /// </summary>
        public List<HidDevice> PrevDevices = new List<HidDevice>();

        public PXSxTWSGUISelection()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Sets the device name to PXS2TWS, loads XMLDataPath + "PXS2TWS_GUI.xml" as the current IC
        /// document and builds the GUI from it. ConnectAndReadButton_Click also runs this handler
        /// by raising the button's click.
        /// </summary>
        private async void StartPXS2TWSButton_Click(Object sender, RoutedEventArgs e)
        {
            // Update UI on the dispatcher for the button content
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.Content = "Starting...");
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = false);

            // The short await lets the "Starting..." text and the disabled state render before the
            // synchronous XML load and GUI build hold up the UI thread.
            await Task.Delay(5);
            XmlDocument iCDocument1 = new XmlDocument();
            // DeviceName must be set before Load, because the file path is built from it.
            ICModel.CurrentIC.DeviceName = "PXS2TWS";
            // Load selected device XML file

            iCDocument1.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = iCDocument1;
            // CreateGUI runs only after ICDocument holds the newly loaded document.
            CreateGUIClass.CreateGUI();

            // Update UI on the dispatcher for the button content
            StartPXS2TWSButton.Content = "START PXS2TWS";
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS2TWSButton.IsEnabled = true);
        }

        /// <summary>
        /// Follows the same steps as the PXS2TWS handler, using "PXS3TWS" as both the device name
        /// and the file prefix.
        /// </summary>
        private async void StartPXS3TWSButton_Click(Object sender, RoutedEventArgs e)
        {
            // Update UI on the dispatcher for the button content
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.Content = "Starting...");
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = false);

            await Task.Delay(5);

            // Get IC Info
            XmlDocument iCDocument2 = new XmlDocument();

            // Load selected device XML file
            ICModel.CurrentIC.DeviceName = "PXS3TWS";
            iCDocument2.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = iCDocument2;

            CreateGUIClass.CreateGUI();

            // Update UI on the dispatcher for the button content
            StartPXS3TWSButton.Content = "START PXS3TWS";
            System.Windows.Application.Current.Dispatcher.Invoke(() => StartPXS3TWSButton.IsEnabled = true);
        }

        private void DeviceList_Loaded(Object sender, RoutedEventArgs e)
        {
            // ListenForDeviceChange is async void, so StartNew finishes at its first await; the
            // loop then carries on in continuations off the UI thread.
            Task.Factory.StartNew(() =>
            {
                ListenForDeviceChange();
            });

        }

        /// <summary>
        /// Never returns. Every second it either rebuilds the list (done is false) or rescans and
        /// compares with PrevDevices, setting done back to false on any serial-number difference so
        /// that the next pass rebuilds.
        /// </summary>
        public async void ListenForDeviceChange()
        {
            while (true)
            {
                await Task.Delay(1000);

                if (!done)
                {
                    // Clear device lists
                    deviceList = new List<string>();
                    // Clearing first means ListOfDevices holds only what the scan that follows
                    // adds.
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();

                    // Refresh list of USB devices
                    BackEnd.BackEnd.Instance.GetListofDevices();

                    // Clear and copy the current device list into PrevDevices
                    PrevDevices.Clear();
                    // PrevDevices keeps its own copies of the references, so clearing
                    // ListOfDevices on a later pass does not empty the snapshot.
                    PrevDevices.AddRange(BackEnd.BackEnd.Instance.ListOfDevices);

                    // If a product name has no '-', Split('-')[1] throws inside Invoke, and Invoke
                    // passes the exception back here. The empty catch then ends the loop early,
                    // and the entries added before that are still shown.
                    try
                    {
                        foreach (var dev in BackEnd.BackEnd.Instance.ListOfDevices)
                        {
                            // Example: ProductName "Tool - CT210" with serial "1234" splits into
                            // "Tool " and " CT210"; with spaces removed this gives "CT210  :
                            // 1234". DeviceList_SelectionChanged relies on this format to recover
                            // the serial.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                deviceList.Add(dev.ProductName.Split('-')[1].Replace(" ", string.Empty) + "  :  " + dev.SerialNumber);
                            });
                        }
                    }
                    catch
                    {
                    }

                    // Update ComboBox on the dispatcher
                    if (deviceList.Count == 0)
                    {
                        // With no devices the selection is cleared and the read button is
                        // disabled.
                        System.Windows.Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = -1);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = false);
                    }
                    else
                    {
                        // Selecting index 0 raises SelectionChanged, which connects to the first
                        // listed device without any user action.
                        System.Windows.Application.Current.Dispatcher.Invoke(() => DeviceList.ItemsSource = deviceList);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => DeviceList.SelectedIndex = 0);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                    }

                    done = true;
                }
                else
                {
                    // After the initial list, update PrevDevices only if the list changes
                    BackEnd.BackEnd.Instance.ListOfDevices.Clear();
                    BackEnd.BackEnd.Instance.GetListofDevices();
                    // Starting as true means a comparison that throws counts as "unchanged" and
                    // does not cause a rebuild.
                    bool stat = true;

                    try
                    {
                        stat = CompareLists(BackEnd.BackEnd.Instance.ListOfDevices, PrevDevices);
                    }
                    catch
                    {
                    }

                    // Only refresh if the list has changed
                    if (!stat)
                        done = false;
                }
            }
        }


        /// <summary>
        /// Turns the selected entry's serial into a live HidDevice, stops any running USB listen
        /// thread, and stores a new wrapper in slot 1 when the product name contains CT210 or
        /// DS100.
        /// </summary>
        private async void DeviceList_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // StartButton is turned off on every selection change, even when nothing ends up
            // selected.
            CTManagerModule.CTManagerModel.ctManModel.StartButton = false;
            bool flag = false;
            HidDevice selected = null;

            if (DeviceList.SelectedItem != null)
            {

                // Kept before the awaits below, during which a new scan may reset the list.
                string selectedEntry = DeviceList.SelectedItem.ToString();
                // Enumeration repeats, off the UI thread, until no device with this vendor ID
                // reports an empty product name or serial.
                while (!flag)
                {
                    IEnumerable<HidDevice> devices;
                    // Task.Run keeps enumeration off the UI thread, and ToList fixes a single
                    // snapshot for the foreach below. A pass that hits an empty name or serial
                    // starts again right away.
                    devices = await Task.Run(() => new HidDeviceLoader().GetDevices().ToList());
                    flag = true;
                    foreach (var dev in devices)
                    {
                        if (dev.VendorID == (int)0x2150)
                        {
                            if (dev.ProductName == "" || dev.SerialNumber == "")
                            {
                                flag = false;
                                continue;
                            }

                            // Example: the entry "CT210  :  1234" splits at ':' to give "  1234",
                            // and with spaces removed "1234" is compared with the device serial.
                            // If several devices match, the last one wins.
                            if (dev.SerialNumber == selectedEntry.Split(':')[1].Replace(" ", string.Empty))
                            {
                                BackEnd.BackEnd.Instance.ConnectedDevice = dev;
                                selected = dev;
                                System.Windows.Application.Current.Dispatcher.Invoke(() => ConnectAndReadButton.IsEnabled = true);
                            }
                        }
                    }
                }
                // Reached when no device with the vendor ID carried the selected serial; apart
                // from StartButton, nothing has changed at this point.
                if (selected == null) return;


                if (BackEnd.BackEnd.Instance.USBListenThread != null)
                {
                    // Releases device
                    BackEnd.BackEnd.Instance.USBListenThread.Abort();
                }
                // If the name contains neither tool string, slot 1 keeps whatever wrapper it held
                // before.
                if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("CT210"))
                {
                    var device = new DeviceWrapper
                    { TypeOfTool = "CT210" };
                    device.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    DeviceDictionary.SetDevDict(1, device);
                }
                else if (BackEnd.BackEnd.Instance.ConnectedDevice.ProductName.ToString().Contains("DS100"))
                {
                    var device = new DeviceWrapper
                    { TypeOfTool = "DS100" };
                    device.InitializeModel(BackEnd.BackEnd.Instance.ConnectedDevice);
                    DeviceDictionary.SetDevDict(1, device);
                }

                BackEnd.DeviceWrapper pluginDevice = DeviceDictionary.GetDevDict(1);
            }

        }

        /// <summary>
        /// Compares by serial number only, as two set differences; true means no serial appears in
        /// one list but not the other. Example: {A,B} against {B,A} gives true, and {A,B} against
        /// {A} gives false. Order and duplicates are ignored, so {A,A} against {A} gives true.
        /// </summary>
        public bool CompareLists(List<HidDevice> list1, List<HidDevice> list2)
        {
            var guidsReturned = list1.Select(o => o.SerialNumber).ToList().Except(list2.Select(o => o.SerialNumber).ToList()).ToList();
            var guidsSupplied = list2.Select(o => o.SerialNumber).ToList().Except(list1.Select(o => o.SerialNumber).ToList()).ToList();

            return (!guidsReturned.Any() && !guidsSupplied.Any());
        }
        /// <summary>
        /// Runs slot 1's tool through a fixed sequence: stop streaming, power off, wait, select USB
        /// I2C and comms, set voltages, configure I2C at address 0x44 with 7-bit addressing, drive
        /// IO2 high, power on, wait, then read. The outcome is decided by bytes of the read result.
        /// </summary>
        private async void ConnectAndReadButton_Click(Object sender, RoutedEventArgs e)
        {

            ConnectAndReadButton.Content = "Reading...";
            ConnectAndReadButton.IsEnabled = false;

            // Slot 1 is filled by DeviceList_SelectionChanged when a CT210 or DS100 tool matched
            // the selection.
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            // Uses generic I2C
            CT.StopStreaming();
            CT.PowerOff();
            // The 500 ms and 1500 ms waits are awaited rather than blocking, so the UI thread
            // stays free while they run.
            await Task.Delay(500);
            CT.SetICType(CT210_constants.IC_TYPE.USB_I2C);
            CT.SetupComms(CT210_constants.COMMS_TYPE.USB, CT210_constants.COMMS_SPEED.Fifty_hundred);
            CT.SetDUTVoltage(3.3);
            CT.SetLSVoltage();
            CT.ConfigI2C(CT210_constants.I2C_TYPE.USB_I2C, CT210_constants.I2C_PULLUP.kOhms_2_2, 0x44, CT210_constants.I2C_RDYPIN.GPIO3, CT210_constants.I2C_STOP.Stop, CT210_constants.I2C_POLL.Poll, CT210_constants.I2C_FASTLEVELSHIFTERS.ON, CT210_constants.I2C_PORTNUM.Port0, CT210_constants.I2C_ADDRSIZE.Address7Bit);

            CT.WriteIO(CT210_constants.IO_NR.IO2, CT210_constants.IO_STATE.HIGH);
            CT.PowerOn();
            await Task.Delay(1500);
            /// Start single read of ProductID registers
            var Result = CT.I2CRead("00", 3);

            // The button text and enabled state are restored before the result is checked, so
            // every branch below leaves the button usable.
            ConnectAndReadButton.Content = "Connect IC and Read ID";
            ConnectAndReadButton.IsEnabled = true;

            // Result[1] equal to 0xE is treated as a read error. Otherwise Result[4] chooses the
            // part: 0x54 starts PXS2TWS, 0x55 starts PXS3TWS, and any other value reports that the
            // IC is out of range.
            if (Result[1] == 0xE)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error reading from IC", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (Result[4] == 0x54)
            {
                // Raising Click runs the start handler exactly as a user press would, including
                // its own button text and enabled-state changes.
                StartPXS2TWSButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            else if (Result[4] == 0x55)
            {
                StartPXS3TWSButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Connected IC does not seem to be in the PXSxTWS product range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
