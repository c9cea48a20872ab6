/*
 * Code-behind for the tool-manager panel. It finds the hardware tool the user picks (HID, serial
 * port or keyboard), starts, pauses, restarts and stops streaming through the device in slot 1 of
 * DeviceDictionary, and reads streaming data on demand. It also starts firmware upgrades for CT210
 * and DS200 tools, switches between IQS devices on the I2C bus, and opens the logging, version and
 * add-device windows. All of this runs through the shared ctManModel, treeModel and logModel and
 * the BackEnd singleton, so the order of calls matters: device selection fills BackEnd's connected
 * device, Start builds the modules, and reads and stops then act on that device.
 */
using BackEnd;
using CommonModule;
using HidSharp;
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using static CTManagerModule.CTManagerModel;
using static TreeSettingsModule.TreeSettingsModel;
using static CTManagerModule.LoggingModel;
using Xceed.Wpf.Toolkit;
using ScopeModule;
using System.Runtime.InteropServices;
using static CommonModule.ImportFromEEPROMClass;
using TreeSettingsModule;
using System.Data;

namespace CTManagerModule
{
    /// <summary>
    /// Interaction logic for CTManagerView.xaml
    /// </summary>
    public partial class CTManagerView : UserControl
    {
        // Module variables
        public static LoggingView LoggingUC = new LoggingView { DataContext = logModel };
        /// <summary>
        /// These windows are static, so every instance of this view shares one of each for the
        /// whole process; their Closing handlers cancel the close and hide the window so it can be
        /// shown again.
        /// </summary>
        public static Window LoggingWindow = new Window { Title = "Logging", Content = LoggingUC, Width = 750, Height = 450, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        public static VersionInfo700 VersionInfo700UC = new VersionInfo700 { DataContext = ctManModel };
        public static Window Version700Window = new Window { Title = "Version Info", Content = VersionInfo700UC, Width = 500, Height = 200, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        public static AddIQSDeviceForm AddIQSDeviceUC = new AddIQSDeviceForm { DataContext = ctManModel };
        public static Window AddIQSDevWindow = new Window { Title = "Add IQS Device", Content = AddIQSDeviceUC, Width = 310, Height = 200, MaxWidth = 310, MaxHeight = 200, MinWidth = 310, MinHeight = 200, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        /// <summary>
        /// True until the first IQS device selection, which Start makes by setting SelectedIndex to
        /// 0; that first selection only configures I2C, and later ones also re-run device setup.
        /// </summary>
        bool firstupdate = true;
        // Constructor
        public CTManagerView()
        {
            // Must run before any named XAML element such as PlugInText is used below.
            InitializeComponent();
            // Initialize data context and settings nodes
            DataContext = ctManModel;
            // Whether the chip XML has a CTSettings node decides if a CT210A is offered at all,
            // both in the prompt text and in the back end flag.
            ctManModel.CTSettingsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
            // Set up view details based on CTSettings node presence
            if (ctManModel.CTSettingsNode != null)
            {
                BackEnd.BackEnd.Instance.IsCTNodeIncluded = true;
                PlugInText.Text = "Plug in CT210A or DS200";
            }
            else
            {
                BackEnd.BackEnd.Instance.IsCTNodeIncluded = false;
                PlugInText.Text = "Plug in DS200";
            }
            // Initialize node references
            ctManModel.DSSettingsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/DS200Settings");
            // These node references are stored on the shared model, which later reads them, for
            // example the Versioning700Enabled attribute in UserControl_Loaded.
            ctManModel.ICNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC");
            // Subscribe to events
            EventAg.MessagesAggregator.GetEvent<PubSubEvent<CommonModule.Message>>().Subscribe(AddMessage);
            // Streaming reads can also be triggered from elsewhere through this event, and they
            // run the same ReadStreamingData as the update button.
            EventAg.ReadStreamingDataEventAggregator.GetEvent<PubSubEvent>().Subscribe(ReadStreamingData);
            // Configure UI visibility based on module inclusion
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") == null)
            {
                // The same check runs again in HandleTreeModule at each Start.
                ctManModel.isTreeIncluded = false;
                ImportHFileButton.Visibility = Visibility.Collapsed;
                ExportHFileButton.Visibility = Visibility.Collapsed;
            }

        }

        // DATA FUNCTIONS
        private bool UserControlLoaded = false;
        /// <summary>
        /// Loaded can fire more than once, for example when the control is removed from and
        /// returned to the visual tree; the UserControlLoaded flag makes the setup run only the
        /// first time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UserControlLoaded)
            {
                // Check if IQS device multi-handling is required
                string AddIQSDevicesEnabled = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC").Attributes["AddIQSDevicesEnabled"]?.Value ?? "false";
                // A missing attribute falls back to "false"; only the exact lowercase text "true"
                // turns the IQS device list on.
                if (AddIQSDevicesEnabled != "true")
                {
                    IQSDeviceList.Visibility = Visibility.Collapsed;
                    AddIQSDeviceButton.Visibility = Visibility.Collapsed;
                    AddIQSDeviceRow.Height = new GridLength(0);
                    // IQSDeviceListAvailable is read again by StartButton_Click to decide whether
                    // to enable and select the device list.
                    ctManModel.IQSDeviceListAvailable = false;
                }
                else
                {
                    ctManModel.IQSDeviceListAvailable = true;
                }

                // Set up CT and DS200 Models
                ctManModel.SetupCTManager();
                ctManModel.SetupDS200Manager();

                // Get and verify if 700 or 750
                if (ICModel.CurrentIC.DeviceName.Contains("IQS7") || (ctManModel.ICNode.Attributes["Versioning700Enabled"]?.Value == "true"))
                {
                    // The flag is only ever set here, never cleared, so it stays on for the IC
                    // once either condition matched.
                    ICModel.CurrentIC.Is700VersioningEnabled = true;
                }
                UserControlLoaded = true;
            }

        }

        private async void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs for as long as the model listens; the selection handler later stops the USB
            // listening thread.
            await ctManModel.ListenForDeviceChange();
        }

        // Main logic is managed here
        private async void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Start and the DS200 build info icon stay hidden until the chosen device has been
            // handled.
            ctManModel.StartButton = false;
            ctManModel.DS200BuildInfoButtonVisibility = Visibility.Collapsed;
            if (DeviceList.SelectedItem == null)
            {
                // Reset update box when no device is selected
                RalveVik.ViewModel.Instance.ResetUpdateWindow();
                return;
            }

            string selectedDevice = DeviceList.SelectedItem.ToString();
            // The type is found by substring, and CT is tested first, so a name containing both
            // "CT" and "DS200" takes the CT branch.
            bool isCTDevice = selectedDevice.Contains("CT");
            bool isDS200 = selectedDevice.Contains("DS200");
            bool isKeyboard = selectedDevice.ToLower().Contains("keyboard");            

            // Refresh the device list and retrieve selected device
            await ctManModel.RefreshDeviceListAsync();
            // The text after the colon of the selected entry is matched against HID serial numbers
            // here and against serial port names below; if neither matches, the connected device
            // is left unchanged.
            HidDevice selectedHIDDevice = BackEnd.BackEnd.Instance.ListOfDevices.FirstOrDefault(dev => dev.SerialNumber == ctManModel.GetSerialNumber(selectedDevice));
            if (selectedHIDDevice != null)
            {
                BackEnd.BackEnd.Instance.ConnectedDevice = selectedHIDDevice;
                ctManModel.PrevSelectedDevice = selectedDevice;
            }
            // The serial port is matched by its whole name, the text after the colon ("DS200  :  COM10" is COM10, not COM1).
            ComPort selectedSerial = BackEnd.SerialComms.comList.FirstOrDefault(dev => dev.name == ctManModel.GetSerialNumber(selectedDevice));
            if (selectedSerial != null)
            {
                BackEnd.BackEnd.Instance.ConnectedSerialDevice = selectedSerial;
                BackEnd.BackEnd.Instance.CTConnected = true;
                ctManModel.PrevSelectedDevice = selectedDevice;
            }

            // Listening stops before the device is handled, so the device list is not rebuilt
            // while the connection is being made.
            ctManModel.StopUSBListeningThread();

            // Handle different device types
            if (isCTDevice)
            {
                await ctManModel.HandleCTDeviceAsync(selectedHIDDevice);
            }
            else if (isDS200)
            {
                await ctManModel.HandleDS200DeviceAsync();
            }
            else if (isKeyboard)
            {
                // Keyboard handling is synchronous, unlike the CT and DS200 paths.
                ctManModel.HandleKeyboardDevice();
            }
        }

        /// <summary>
        /// The same button serves as START, PAUSE and RESTART, and the handler chooses by its
        /// current text.
        /// </summary>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // Slot 1 of the device dictionary holds the active tool for every command in this
            // view.
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            // PAUSE
            if (ctManModel.StartButtonText == "PAUSE")
            {
                ctManModel.HandlePauseStreaming(CT);
                return;
            }

            // RESTART
            if (ctManModel.StartButtonText == "RESTART" && ctManModel.isStreamingPaused)
            {
                ctManModel.HandleRestartStreaming(CT);
                return;
            }

            // START
            ctManModel.StartLoader();

            // Initialize device
            bool didInitialize = await ctManModel.InitializeDevice(CT);
            // On success the modules are configured first, then the IQS device is chosen and
            // streaming settings are read; the EEPROM check comes last because it needs live
            // values.
            if (didInitialize)
            {
                ConfigureSettingsAndModules();
                
                // Handle IQS Devices
                if (ctManModel.IQSDeviceListAvailable)
                {
                    IQSDeviceStackPanel.IsEnabled = true;
                    if (ctManModel.IQSDeviceList.Count > 0)
                    {
                        // Selecting index 0 raises IQSDeviceList_SelectionChanged, which sets the
                        // I2C address of that first device.
                        IQSDeviceList.SelectedIndex = 0;
                    }
                }
                ctManModel.StartStreamingReadSettings();

                // EEPROM check
                if (ctManModel.DoCheckForEEPROM && ctManModel.IsEEPROMPresent())
                {
                    // Live values are refreshed before IsEEPROMInitiated is asked, since that
                    // check reads them.
                    RefreshFromLiveDataClass.RefreshLiveValuesForEEPROM();
                    if (ctManModel.IsEEPROMInitiated())
                    {
                        ctManModel.ImportEEPROMButtonVisibility = Visibility.Visible;
                        ctManModel.ImportEEPROMButtonEnabled = true;
                    }
                }
            }
            else
            {
                // The tool stays open, so Start can be tried again, or the tool chosen again.
                ctManModel.FailConnecting();
                // Re-enabling Start lets the user retry without picking the device again.
                ctManModel.StartButton = true;
            }
        }

        /// <summary>
        /// The stop sequence is: stop streaming, power off only in auto-stream mode, then return
        /// the whole panel to its idle state.
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            StopStreaming(CT);

            if (ctManModel.AutoStream)
            {
                PowerOffDevice(CT);
            }

            // Clearing this flag lets the device list be built again for the next connection.
            ctManModel.isDeviceListDone = false;
            ResetButtonStates();
        }

        /// <summary>
        /// The model flags are cleared before the device is told to stop, so an interval read that
        /// checks them does not start again while the device stops.
        /// </summary>
        private void StopStreaming(DeviceWrapper dev)
        {
            ctManModel.StartButton = false;
            ctManModel.ReadingAtInterval = false;
            ctManModel.isStreaming = false;

            dev.StopStreaming();
            ctManModel.CTStreaming = false;
            ICModel.CurrentIC.IsStreaming = false;
            MessageClass.PublishMessage($"Stopped streaming", Brushes.Green);
        }

        private void PowerOffDevice(DeviceWrapper dev)
        {
            dev.PowerOff();
            MessageClass.PublishMessage($"Power Off", Brushes.Green);
        }

        /// <summary>
        /// Puts the START button, its icon and the device list back to their idle state; clearing
        /// SelectedDevice takes the device list back to no selection.
        /// </summary>
        private void ResetButtonStates()
        {
            ctManModel.SelectedDevice = null;
            ctManModel.StopEntireGUI();
            ctManModel.isStreamingPaused = false;
            ctManModel.StartButtonText = "START";
            ctManModel.StartButtonImagePath = "/Images/play_icon2.png";
            ctManModel.StopButton = false;
            ctManModel.DeviceListActive = true;
            ctManModel.AutoStreamCheckbox = true;
            ctManModel.isConnectionMade = false;
        }
        private void ItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer.ScrollToBottom();
        }

        /// <summary>
        /// The 100 ms delay yields to the dispatcher, so the disabled button and the message are
        /// drawn before the import runs.
        /// </summary>
        private async void ImportHFileButton_Click(object sender, RoutedEventArgs e)
        {
            ctManModel.HFileButtonEnabled = false;
            MessageClass.PublishMessage($"Importing H file...", System.Windows.Media.Brushes.Green);
            await Task.Delay(100);
            await treeModel.ImportHFile(true);
            ctManModel.HFileButtonEnabled = true;
        }

        private async void ExportHFileButton_Click(object sender, RoutedEventArgs e)
        {
            ctManModel.HFileButtonEnabled = false;
            await Task.Delay(100);
            // The button stays disabled until the H file has been written.
            await treeModel.CreateNewHFile();
            ctManModel.HFileButtonEnabled = true;
        }

              
        /// <summary>
        /// Messages can be published from background threads, so Invoke runs the add on the UI
        /// thread and blocks the caller until the message is in the collection.
        /// </summary>
        public void AddMessage(CommonModule.Message message)
        {
            // Marshal the message addition to the main thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                ctManModel.Messages.Add(new CTManagerModel.Message { MessageText = message.MessageText, MessageColor = message.MessageColor });
                // Auto-scroll to the bottom
                ScrollViewer.ScrollToBottom();
            });

        }
        /// <summary>
        /// Cancelling the close keeps the static window alive so the next Logging click can show it
        /// again.
        /// </summary>
        void LoggingWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            LoggingWindow.Hide();
        }
        private void LoggingButton_Click(object sender, RoutedEventArgs e)
        {
            // A handler is attached at each click, before the window is shown.
            LoggingWindow.Closing += LoggingWindow_Closing;
            LoggingWindow.Show();
            LoggingWindow.Activate();
            LoggingWindow.BringIntoView();
            if (LoggingWindow.WindowState == WindowState.Minimized)
            {
                LoggingWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Only the first dropped file is decoded; any others are ignored.
        /// </summary>
        private async void CTManagerWindow_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {

                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
                await treeModel.DecodeHFile(paths[0], true, true);
            }
        }
        void Version700Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Version700Window.Hide();
        }
        /// <summary>
        /// For a CT210 the DfuSe library is probed first, and any exception from the native call is
        /// taken as a missing runtime. For a DS200 the programmer executable and its installed
        /// version are checked first. Both paths end by showing the shared upgrade window.
        /// </summary>
        private void UpdateCTButton_Click(object sender, RoutedEventArgs e)
        {

            int thestate = 0;
            if(DeviceDictionary.GetDevDict(1)?.TypeOfTool.ToLower() == "ct210")
            {
                // The bundled CT210A image is an empty placeholder, so there is nothing to flash: the upgrade stops here,
                // before any DfuSe call.
                if (RalveVik.STFirmwareUpgrader.CT210AImage.Length == 0)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("The CT210A firmware image shipped with this software (v1.00.08) is an empty placeholder, " +
                        "so the CT210A cannot be upgraded with it. Nothing was written to the CT210A.", "CT210A upgrade", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                
                // The buffer is sized to one int, for the status that the probe call writes.
                IntPtr RState = Marshal.AllocHGlobal(Marshal.SizeOf(thestate));
                try
                {
                    // This call only tests that the native library loads and answers; its result
                    // is not read.
                    RalveVik.ST_DFU.STDFUPRT_GetOperationStatus(1, RState);
                }
                catch(Exception)
                {
                    // There was an error with DLL - open a message box and give a hyperlink to download the dependency package
                    if(Xceed.Wpf.Toolkit.MessageBox.Show("CT210A could not be upgraded - this may be due to missing Windows packages. " +
                        "Please go to https://docs.microsoft.com/en-US/cpp/windows/latest-supported-vc-redist and download Microsoft Visual C++ Redistributable package for Visual Studio 2013 (x86) and restart the software to try again. Click 'OK' to be directed there now."
                        , "Error", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                    {
                        System.Diagnostics.Process.Start("https://docs.microsoft.com/en-US/cpp/windows/latest-supported-vc-redist");
                    }
                    return;

                }
                
            }
            else if (DeviceDictionary.GetDevDict(1)?.TypeOfTool.ToLower() == "ds200")
            {
                // The programmer is looked for at a fixed path under Program Files; if it is
                // missing, the upgrade stops here.
                string STM32CLIPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Obvevo\\Obvevo DS200 Firmware Upgrader Tools\\lib\\stm32cli\\bin\\STM32_Programmer_CLI.exe";
                // If the tool is not found, notify user to download
                if (!System.IO.File.Exists(STM32CLIPath))
                {
                    if (Xceed.Wpf.Toolkit.MessageBox.Show("DS200 Firmware Upgrade Tools could not be found. Click 'OK' to be redirected to download the installer for the required tools.", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                    {
                        System.Diagnostics.Process.Start("https://www.obvevo.com/images/stories/software/Obvevo_DS200_Firmware_Upgrader_Tools_V1.0.4_Setup.exe");
                    }
                    return;
                }

                // The tool was found, check the version of the tools against the expected version
                string registryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                string expectedVersion = "1.0.4";
                string installedVersion = null;

                // The installed version is read from the Uninstall registry entries, using the
                // first entry whose DisplayName contains the tool name.
                using (RegistryKey uninstallKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath))
                {
                    foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = uninstallKey.OpenSubKey(subKeyName))
                        {
                            if (subKey.GetValue("DisplayName") != null &&
                                subKey.GetValue("DisplayName").ToString().Contains("DS200 Firmware Upgrader Tools"))
                            {
                                installedVersion = subKey.GetValue("DisplayVersion").ToString();
                                break;
                            }
                        }
                    }
                }

                if (installedVersion != null)
                {
                    var expected = new Version(expectedVersion);
                    var installed = new Version(installedVersion);
                    
                    // Version comparison is numeric by component, so an installed 1.0.10 counts as
                    // newer than an expected 1.0.4, which plain string comparison would not give.
                    if (expected.CompareTo(installed) > 0)
                    {
                        if (Xceed.Wpf.Toolkit.MessageBox.Show("An update is required for DS200 Firmware Upgrader Tools. Please download and install V"+expectedVersion, "Error", MessageBoxButton.OKCancel, MessageBoxImage.Hand) == MessageBoxResult.OK)
                        {
                            System.Diagnostics.Process.Start("https://www.obvevo.com/images/stories/software/Obvevo_DS200_Firmware_Upgrader_Tools_V1.0.4_Setup.exe");
                        }
                        return;

                    }
                }
                else // We could not verify what version is being used for the DS200 Upgrader Tools, just notify user on behalf of where to check
                {
                    // When no version can be found the user is only warned, and the upgrade still
                    // goes on to JoinDS200Upgrade.
                    if (Xceed.Wpf.Toolkit.MessageBox.Show("Could not determine what version of the DS200 Firmware Upgrader Tools are installed on this PC. Please check manually to see if you have the latest version, V"+expectedVersion+". Click 'OK' to download the latest installer.", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        System.Diagnostics.Process.Start("https://www.obvevo.com/images/stories/software/Obvevo_DS200_Firmware_Upgrader_Tools_V1.0.4_Setup.exe");
                    }
                }
                JoinDS200Upgrade(STM32CLIPath);
            }

            // The CT was found
            RalveVik.STFirmwareUpgrader.UpdateWindow.Show();            
            RalveVik.STFirmwareUpgrader.UpdateWindow.Activate();
            RalveVik.STFirmwareUpgrader.UpdateWindow.BringIntoView();
            if (RalveVik.STFirmwareUpgrader.UpdateWindow.WindowState == WindowState.Minimized)
            {
                RalveVik.STFirmwareUpgrader.UpdateWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Joins the upgrade window to Stm32cli for the connected DS200: the programmer that UpdateCTButton_Click found,
        /// its lines and its result in the window, the boot loader command through the back end. The upgrade starts when
        /// the user chooses the firmware image (.hex) with "Custom DFU".
        /// </summary>
        private void JoinDS200Upgrade(string cliPath)
        {
            // The upgrade window and the programmer are shared instances, so this setup replaces
            // the callbacks from any earlier DS200 upgrade.
            RalveVik.ViewModel window = RalveVik.ViewModel.Instance;
            Stm32cli cli = Stm32cli.stm32Cli;
            // Programmer output is colored by prefix: lines starting with WARNING are orange,
            // lines starting with ERROR or CATCH are red, and the rest are black.
            cli.SetWriteLine(line => window.AddMessage(line, line.StartsWith("WARNING") ? Brushes.DarkOrange
                : line.StartsWith("ERROR") || line.StartsWith("CATCH") ? Brushes.Red : Brushes.Black));
            cli.SetExePath(cliPath);
            cli.SetDs200BootloadCommand(() =>
            {
                DS200 ds200 = DeviceDictionary.GetDevDict(1)?.ds200;
                ds200?.Bootload();
                // Returning false tells the programmer that no DS200 was present to put into its
                // boot loader.
                return ds200 != null;
            });
            cli.SetDs200BootloadRes(result =>
            {
                // DISCONNECT is the expected result, because the DS200 drops off USB when it
                // restarts into its boot loader; ERROR ends the busy state.
                if (result == Stm32cli.ThreadResult.DISCONNECT)
                {
                    window.AddMessage("The DS200 restarts in its boot loader", Brushes.Green);
                }
                else if (result == Stm32cli.ThreadResult.ERROR)
                {
                    window.BusyVisibility = Visibility.Collapsed;
                    window.AddMessage("Upgrade failed", Brushes.Red);
                }
            });
            window.UpgradeWithImage = path =>
            {
                // A pick acts only for a connected DS200 whose upgrade is not already running.
                if (window.BusyVisibility == Visibility.Visible || DeviceDictionary.GetDevDict(1)?.TypeOfTool.ToLower() != "ds200") return;
                // The status is hidden and the busy indicator shown before programming starts, and
                // the busy state is what the guard above checks.
                window.StatusVisibility = Visibility.Collapsed;
                window.BusyVisibility = Visibility.Visible;
                cli.SetHexPath(path);
                cli.DoDfuProgram();
            };
            // Showing Custom DFU is what lets the user start the upgrade; nothing is flashed until
            // an image is chosen.
            window.CustomDFUButtonVisibility = Visibility.Visible;
            window.AddMessage("Choose the DS200 firmware image (.hex) with 'Custom DFU' to start the upgrade.", Brushes.Black);
        }

        /// <summary>
        /// Opens the shared version-info window, reusing it on every click because its Closing
        /// handler only hides it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Version700Window.Closing += Version700Window_Closing;
            Version700Window.Show();
            Version700Window.Activate();
            Version700Window.BringIntoView();
            if (Version700Window.WindowState == WindowState.Minimized)
            {
                Version700Window.WindowState = WindowState.Normal;
            }
        }

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            // The version shown is the build info Gittag of the DS200 in slot 1.
            Xceed.Wpf.Toolkit.MessageBox.Show("Version: " + CT.ds200.buildInfo.Gittag, "DS200 BUILD INFO", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Opens the shared add-IQS-device form, reusing it on every click in the same way as the
        /// logging window.
        /// </summary>
        private void AddIQSDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            AddIQSDevWindow.Closing += AddIQSDevWindow_Closing;
            AddIQSDevWindow.Show();
            AddIQSDevWindow.Activate();
            AddIQSDevWindow.BringIntoView();
            if (AddIQSDevWindow.WindowState == WindowState.Minimized)
            {
                AddIQSDevWindow.WindowState = WindowState.Normal;
            }

        }

        private void AddIQSDevWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            AddIQSDevWindow.Hide();
        }

        private async void IQSDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (IQSDeviceList.SelectedValue != null)
            {
                string selecteddevice = IQSDeviceList.SelectedValue.ToString();
                // The text after the first colon is parsed as hex, so an entry ending in ": 44"
                // gives address 0x44 (68).
                byte selectedI2C = (byte)Convert.ToInt32(selecteddevice.Split(':')[1].Trim(), 16);
                BackEnd.DeviceWrapper CT = BackEnd.DeviceDictionary.GetDevDict(1);
                CT.I2C_ADDRESS = selectedI2C;
                // The I2C bus is reconfigured with the new address on port 0, with stop at end and
                // fast level shifters off; ready, pull-up, polling and address size are kept as
                // they were.
                CT.ConfigI2C(CT.RDYUsage, CT.PullUp, CT.I2C_ADDRESS, CT.RDYPin, BackEnd.CT210_constants.I2C_STOP.I2C_STOP_END, CT.I2CPolling, BackEnd.CT210_constants.I2C_FASTLEVELSHIFTERS.OFF, BackEnd.CT210_constants.I2C_PORTNUM.PORT0, CT.AddressSize);

                if (ctManModel.DS200_Polling_Enabled)
                {
                    ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.HDK_DEVICE_POLLING_MODE_EN;
                }
                else
                {
                    ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.HDK_DEVICE_POLLING_MODE_DIS;
                }
                // These checks run in order, so if several force-comms options are set, the last
                // one that is true wins; if none is set, the earlier DS200_ForceComms value stays.
                if (ctManModel.DS200_ForceComms_Disable_Selected)
                {
                    ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.DISABLE;
                }
                if (ctManModel.DS200_ForceComms_Start_Selected)
                {
                    ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.START;
                }
                if (ctManModel.DS200_ForceComms_End_Selected)
                {
                    ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.END;
                }
                if (ctManModel.DS200_ForceComms_StartEnd_Selected)
                {
                    ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.START_END;
                }
                if (ctManModel.DS200_ForceComms_Stretch_Selected)
                {
                    ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.STRETCH;
                }

                if (!firstupdate)
                {
                    // A later device switch runs full device setup with the new address; only a
                    // DS200 then has its streaming restarted.
                    await CT.SetupDevice(ctManModel.DS200_PollingState, ctManModel.DS200_PollingInterval, ctManModel.DS200PeriphType, ctManModel.DS200PeriphSelect, ctManModel.DS200_ReadyIO, CT.I2C_ADDRESS, ctManModel.DS200_ForceComms, 0, ctManModel.DS200SPIChipSelectIO, ctManModel.DS200SPIChipSelectActive, ctManModel.DS200SPIPollingMode, ctManModel.DS200SPIAugmentFunc, ctManModel.DS200SPIAugmentParms, ctManModel.IsAugmentSPI);
                    if (CT.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        ctManModel.RestartStreaming();
                    }
                }
                else
                {
                    // The first selection, made by Start, skips setup because Start has just
                    // initialized the device.
                    firstupdate = false;
                }

                MessageClass.PublishMessage("Connected to " + selecteddevice, Brushes.Green);
            }
        }

        private async void UpdateStreamingDataButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateStreamingDataButton.IsEnabled = false;
            // The read runs on a thread pool thread so the UI stays responsive; the button is
            // enabled again 100 ms after the read ends.
            await Task.Factory.StartNew(() => ReadStreamingData());
            await Task.Delay(100);
            UpdateStreamingDataButton.IsEnabled = true;
        }
        /// <summary>
        /// Reads every configured register block, in list order, into one byte list that lines up
        /// with the streaming layout, then sends it to the modules as one streaming sample.
        /// Addresses_16bit or Addresses_8bit is paired with Lengths by position, so both lists must
        /// have the same count.
        /// </summary>
        public void ReadStreamingData()
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            List<byte> bytesList = new List<byte> { };
            // The address width decides both which address list is used and how many hex digits
            // each address is written with.
            if (ctManModel.Addressing_16bit)
            {
                int Id = 0;
                foreach (ushort addressItem in ctManModel.Addresses_16bit)
                {
                    if (ctManModel.Lengths[Id] <= 32)
                    {
                        // I2CRead's reply begins with 4 bytes that are not register data, so
                        // GetRange(4, n) keeps only the n data bytes.
                        bytesList.AddRange(dev.I2CRead(addressItem.ToString("x4"), ctManModel.Lengths[Id]).ToList().GetRange(4, ctManModel.Lengths[Id]));
                        Id++;
                    }
                    else
                    {
                        // Blocks longer than 32 bytes are read in chunks of 32. For example, 70
                        // bytes at 0x0100 with 2 bytes per address are read as 32 at 0x0100, 32 at
                        // 0x0110 and 6 at 0x0120.
                        int ToRead = ctManModel.Lengths[Id];
                        ushort itemtoread = addressItem;
                        while (ToRead > 0)
                        {
                            if (ToRead > 32)
                            {
                                bytesList.AddRange(dev.I2CRead(itemtoread.ToString("x4"), 32).ToList().GetRange(4, 32));
                                ToRead -= 32;

                                if (treeModel.amountofbytesperaddress == 2)
                                {
                                    // With 2 bytes per address, 32 bytes span 16 addresses, so the
                                    // next chunk starts 16 further on.
                                    itemtoread += 16;
                                }
                                else if (treeModel.amountofbytesperaddress == 1)
                                {
                                    itemtoread += 32;
                                }

                            }
                            else
                            {
                                bytesList.AddRange(dev.I2CRead(itemtoread.ToString("x4"), ToRead).ToList().GetRange(4, ToRead));
                                ToRead = 0;
                            }
                        }
                        Id++;
                    }
                }
            }
            else
            {
                int Id = 0;
                foreach (byte addressItem in ctManModel.Addresses_8bit)
                {

                    if (ctManModel.Lengths[Id] <= 32)
                    {
                        bytesList.AddRange(dev.I2CRead(addressItem.ToString("x2"), ctManModel.Lengths[Id]).ToList().GetRange(4, ctManModel.Lengths[Id]));
                        Id++;
                    }
                    else
                    {
                        int ToRead = ctManModel.Lengths[Id];
                        // The chunked reads in this branch follow the same rules as in the 16-bit
                        // branch above, with an address of one byte.
                        byte itemtoread = addressItem;
                        while (ToRead > 0)
                        {
                            if (ToRead > 32)
                            {
                                // In this 8-bit branch the chunked reads format the address with
                                // two hex digits, as the single read above does.
                                bytesList.AddRange(dev.I2CRead(itemtoread.ToString("x2"), 32).ToList().GetRange(4, 32));
                                ToRead -= 32;

                                if (treeModel.amountofbytesperaddress == 2)
                                {
                                    itemtoread += 16;
                                }
                                else if (treeModel.amountofbytesperaddress == 1)
                                {
                                    itemtoread += 32;
                                }
                            }
                            else
                            {
                                bytesList.AddRange(dev.I2CRead(itemtoread.ToString("x2"), ToRead).ToList().GetRange(4, ToRead));
                                ToRead = 0;
                            }

                        }
                        Id++;
                    }

                }
            }
            XmlNode streaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            // The time for this sample is stored against the current stamp_counter, so the
            // timeline can place this out-of-band read.
            DateTime stamp = DateTime.Now.AddMilliseconds(3);
            // seriesTimeMaps is keyed by stamp_counter, which the streaming thread advances too; a
            // key the stream took at the same moment gets this read's time.
            lock (TimestampConverter.seriesTimeMaps)
            {
                TimestampConverter.seriesTimeMaps[ctManModel.stamp_counter] = stamp;
            }
            // The counter advances only after the data has been sent, so the modules see the same
            // counter value that was stored with the time above.
            ctManModel.SendDataToModules(bytesList, streaming);
            ctManModel.stamp_counter += 1;
        }
        /// <summary>
        /// Called on each successful Start, in this order: tree and events first, then the logging
        /// view, whose settings HandleLoggingModule reads, and last the recent-settings check.
        /// </summary>
        public void ConfigureSettingsAndModules()
        {
            HandleTreeModule();
            HandleEventsModule();
            // The logging view is built by Start, not only at the first Logging click: it sets the
            // chip XML's LogWithStreaming/LogWithEvent and log columns that the logging here uses.
            LoggingUC.CreateLoggingView();
            // A chip with a Trackpad has its logging columns from its first Start; a start-up read or a streaming option rebuilds them.
            if (logModel.TPNode?.OwnerDocument != ICModel.CurrentIC.ICDocument) LoggingUC.CreateTrackpadLoggingView();
            HandleLoggingModule();
            CheckLastSettings();
        }

        // In streaming if logging has been defined, then start
        public void HandleLoggingModule()
        {
            // A log file name is set whenever either kind of logging is on, but DoLogging is
            // turned on here only for logging with streaming.
            if (logModel.LogWithStreaming || logModel.LogWithEvent)
            {
                DateTime date1;
                date1 = DateTime.Now;
                string when = date1.ToString("yyyyMMdd_HHmmss");
                string docpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                docpath += "\\Obvevo\\Resources\\";
                // The file goes in a Resources folder under the user's Documents folder, named
                // after the device with a yyyyMMdd_HHmmss time, so each Start makes a new file.
                logModel.FileName = docpath + ICModel.CurrentIC.DeviceName + "_" + when + "_log.csv";

                if (logModel.LogWithStreaming)
                {
                    logModel.DoLogging = true;
                }
            }
        }
        public void HandleEventsModule()
        {
            // Events are built without their view only when the Events module is listed, its
            // region is not docked, and no events model exists yet, so repeated Starts do not add
            // a second model.
            if (!ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/DockingManager").InnerXml.Contains("EventsRegion") && ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events") != null && EventsModule.EventsModule1.EventsModels.Count == 0)
            {
                EventsModule.EventsModule1.EventsModels.Add(new EventsModule.EventsModel());
                EventsModule.EventsModule1.EventsModels[0].CreateEventsIfViewNotIncluded();
                // LoggingView set LogWithEvent only on the models that existed when it was built.
                EventsModule.EventsModule1.EventsModels[0].LogWithEvent = logModel.LogWithEvent;
            }
        }
        public void HandleTreeModule()
        {
            // Checked again at each Start, as in the constructor, so the H file buttons stay
            // hidden when the chip has no Tree module.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") == null)
            {
                ctManModel.isTreeIncluded = false;
                ImportHFileButton.Visibility = Visibility.Collapsed;
                ExportHFileButton.Visibility = Visibility.Collapsed;
                return;
            }


            // When the tree region is not docked, the tree model is still set up, so the tree data
            // exists without its view.
            if (!ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/DockingManager").InnerXml.Contains("TreeRegion"))
            {
                treeModel.SetupTreeIfNotVisible();
            }

        }

        public void CheckLastSettings()
        {
            // AppDataPath is joined to the file name with no separator added, so it must end in
            // one for this check to find the file.
            if (File.Exists(ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_RecentSettings.h"))
            {
                // This only shows the option to load the last settings; nothing is loaded here.
                treeModel.LoadLastSettingsVisibility = Visibility.Visible;
            }
        }

        private async void ImportEEPROMButton_Click(object sender, RoutedEventArgs e)
        {
            ctManModel.ImportEEPROMButtonEnabled = false;
            MessageClass.PublishMessage($"Importing from EEPROM...", System.Windows.Media.Brushes.Green);
            // The delay lets the message and the disabled button be drawn before the import, which
            // runs on the UI thread.
            await Task.Delay(100);
            ImportFromEEPROM();
            ctManModel.ImportEEPROMButtonEnabled = true;
        }
    }
}
