/*
 * Drives the single device stored under key 1 of DeviceDictionary from one control panel. Choosing
 * a device list entry finds the matching HID device, wraps it in a CT210, blinks its LED and
 * starts a disconnect watcher; LoadCT then configures the device and powers it on. Starting a
 * stream launches a thread running HandleQueue, which decodes packets from the device's read queue
 * and feeds the bar, scope, XY, events, settings and logging queues. Stopping aborts those threads
 * and clears the views. Button states live in the shared CTManagerModel.ctManModel, and a device
 * must be selected before Start, Power or Voltage is used.
 */
using ButtonsModule;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TempBackEnd;
using TempBackEnd.Messaging;
namespace CTManagerModule.Views
{
    /// <summary>
    /// Interaction logic for CTManagerView.xaml
    /// </summary>
    public partial class CTManagerView : UserControl
    {
        BlockingCollection<int[]> scope_queue = new BlockingCollection<int[]>();
        Thread CT_thread;
        Thread CheckforDC_thread;

        /// <summary>
        /// Shared logging panel bound to Logging.log; its StopLoggingButton is enabled when logging
        /// starts together with a stream.
        /// </summary>
        public static LoggingView LoggingUC = new LoggingView()
        {
            DataContext = Logging.log
        };
        /// <summary>
        /// One static window hosts the logging panel and is hidden rather than closed, so
        /// LogButton_Click can show it again.
        /// </summary>
        public static Window window = new Window()
        {
            Title = "Logging",
            Content = LoggingUC,
            Width = 300,
            Height = 300
        };

        public CTManagerView()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against the shared model, which the handlers below
            // update to enable or disable buttons.
            DataContext = CTManagerModel.ctManModel;
            
        }





        /// <summary>
        /// When Start Button is clicked, begins thread that will handle the input and output queues by writing/reading from the device 
        /// and sending the readings to the correct view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // With auto-stream on, the device is configured first unless LoadCT has already set
            // CTSetup; RescanButton_Click clears that flag again.
            if ((CTManagerModel.ctManModel.AutoStream == true) && (CTManagerModel.ctManModel.CTSetup == false))
            {
                await LoadCT();
            }
            StartStreaming();
        }

        public void StartStreaming()
        {
            // Key 1 holds the device created in DeviceList_SelectionChanged.
            CT210 CT = DeviceDictionary.GetDevDict(1);
            byte[] command = new byte[3] { 0x05, 0x01, 0x03 };
            int[] payload = new int[3] { 29, 3, 0x0004 };
            // The stream setup is sent before the reader thread starts consuming read_queue.
            CT.LongStreamSetupByAddr_8bitaddr(command,payload);
            CT_thread = new Thread(() =>
            {
                // Background, so this reader does not keep the process alive after the window
                // closes.
                Thread.CurrentThread.IsBackground = true;
                HandleQueue(CT.read_queue);
            });
            CT_thread.Start();
            CT.isstreaming = true;
            // Settings edits are allowed while streaming; the Start calls below ready the modules
            // that HandleQueue feeds.
            TreeSettingsModule.Views.TreeSettingsView.settings.write_enabled = true;
            TreeSettingsModule.Views.TreeSettingsView.settings.update_enabled = true;
            ScopeModule.Views.ScopeView.scopeModel.StartScope();
            BarModule.BarModel.barModel.StartBarGraph();
            XYModule.Views.XYView.xyModel.StartXY();
            EventsModule.EventsModule.eventsViewModel.StartListeningEvents();
            // Logging can start together with the stream; the reader then queues rows, because
            // HandleQueue also checks startloggingwithstreaming.
            if (Logging.log.startloggingwithstreaming == true)
            {
                Logging.log.StartLogging();
                LoggingUC.StopLoggingButton.IsEnabled = true;
            }
            CTManagerModel.ctManModel.StartButton = false;
            CTManagerModel.ctManModel.StopButton = true;
            CTManagerModel.ctManModel.DeviceListActive = false;
            CTManagerModel.ctManModel.RescanButton = false;
            CTManagerModel.ctManModel.CTStreaming = true;
            // The auto-stream checkbox is locked while an auto-started stream runs;
            // StopButton_Click unlocks it.
            if (CTManagerModel.ctManModel.AutoStream == true)
            {
                CTManagerModel.ctManModel.AutoStreamCheckbox = false;
            }
        }

        public void ResetButtons()
        {
            CTManagerModel.ctManModel.StartButton = false;
            CTManagerModel.ctManModel.StopButton = false;
            CTManagerModel.ctManModel.PowerOnButton = false;
            CTManagerModel.ctManModel.DeviceListActive = true;
            CTManagerModel.ctManModel.RescanButton = true;
        }
        /// <summary>
        /// Thread that writes and reads from the input and output queues and sends the readings to the correct view model.
        /// </summary>
        /// <param name="read_queue"></param>
        public void HandleQueue(BlockingCollection<byte[]> read_queue)
        {
            // Runs on CT_thread until read_queue completes or the thread is aborted. A CSV row and
            // the view updates are produced only when a packet arrives with msg[1] equal to 15 and
            // msg[3] equal to 1.
            CT210 CT = DeviceDictionary.GetDevDict(1);
            // Loop forever reading from the input queue.
            
            int ch0 = 0;
            // Declared outside the loop so that values persist between packets. A row combines the
            // latest msg[3] 0 packet with the current msg[3] 1 packet, and each field stays 0
            // until its packet first arrives.
            int ch1 = 0;
            int ch2 = 0;
            int ch3 = 0;
            int ch4 = 0;
            int ch5 = 0;
            int ch6 = 0;
            int ch0_temp = 0;
            int ch1_temp = 0;
            int ch2_temp = 0;
            int ch3_temp = 0;
            int ch4_temp = 0;
            int ch5_temp = 0;
            int ch6_temp = 0;
            int x_value = 0;
            int y_value = 0;
            byte trackpad_flags = 0x00; 
            byte touch_channels = 0x00;
            byte proxchannel0 = 0x00;
            byte near = 0x00;
            byte far = 0x00;
            DateTime datetime = DateTime.Now;
            foreach (byte[] msg in read_queue.GetConsumingEnumerable())
            {
               
                // Channel packet: seven counts, then seven second values (logged under the _LTA
                // columns), each two bytes with the low byte first; e.g. msg[4]=0x34 and
                // msg[5]=0x12 give 0x1234 = 4660. The packet must be at least 36 bytes long, and
                // msg[32] is skipped.
                if ((msg[1] == 15) & (msg[3] == 0))
                {
                    // The row timestamp is taken here, not when the row is queued, with the same
                    // 100 ms offset that Logging.AddXMLTree uses.
                    datetime = DateTime.Now.AddMilliseconds(100);
                    ch0 = msg[4] + (msg[5] << 8);
                    ch1 = msg[6] + (msg[7] << 8);
                    ch2 = msg[8] + (msg[9] << 8);
                    ch3 = msg[10] + (msg[11] << 8);
                    ch4 = msg[12] + (msg[13] << 8);
                    ch5 = msg[14] + (msg[15] << 8);
                    ch6 = msg[16] + (msg[17] << 8);
                    ch0_temp = msg[18] + (msg[19] << 8);
                    ch1_temp = msg[20] + (msg[21] << 8);
                    ch2_temp = msg[22] + (msg[23] << 8);
                    ch3_temp = msg[24] + (msg[25] << 8);
                    ch4_temp = msg[26] + (msg[27] << 8);
                    ch5_temp = msg[28] + (msg[29] << 8);
                    ch6_temp = msg[30] + (msg[31] << 8);
                    near = msg[33];
                    far = msg[34];
                    trackpad_flags = msg[35];

                }
                // Position packet: single bytes for x, y, the touch channels and prox channel 0.
                if ((msg[1] == 15) & (msg[3] == 1))
                {
                    x_value = msg[4];
                    y_value = msg[5];
                    touch_channels = msg[6];
                    proxchannel0 = msg[7];
                
                }
                // These dispatches check only msg[3], so they act on packets with any msg[1]
                // value.
                if (msg[3] == 26)
                {

                    TreeSettingsModule.Views.TreeSettingsView.settings.UpdateTreeView(msg);
                }
                if (msg[3] == 14)
                {
                    TreeSettingsModule.Views.TreeSettingsView.settings.UpdateMultandCompView(msg);
                }
               
                if (msg[3] == 2)
                {

                    BarModule.BarModel.barModel.active_channels = msg;
                }

                // Send messages to proper view 
                if ((msg[1] == 15) & (msg[3] == 1))
                {
                    //Stores information about prox and touch channels to know whether certain bars should be red in bar graph
                    BarModule.BarModel.barModel.prox_touch_channels.Add(new byte[] { touch_channels, proxchannel0 });


                    // Bar and scope each get their own array holding the same 14 values, so the
                    // two consumers never share an array.
                    BarModule.BarModel.barModel.channels.Add(new int[] { ch0, ch1, ch2, ch3, ch4, ch5, ch6, ch0_temp, ch1_temp, ch2_temp, ch3_temp, ch4_temp, ch5_temp, ch6_temp });
                    ScopeModule.Views.ScopeView.scopeModel.channels.Add(new int[] { ch0, ch1, ch2, ch3, ch4, ch5, ch6, ch0_temp, ch1_temp, ch2_temp, ch3_temp, ch4_temp, ch5_temp, ch6_temp });
                    // Rows are queued when either logging flag is set; Logging.HandleLogQueue
                    // writes them to the text file.
                    if ((Logging.log.islogging == true) || (Logging.log.startloggingwithstreaming == true))
                    {
                        // 22 strings; the comma inside the timestamp splits it into Date and Time,
                        // and the flag bytes are written as hex, e.g. 0x1A becomes "1A".
                        Logging.log.log_msgs.Add(new string[] { datetime.ToString("yyyy.MM.dd,HH:mm:ss.fff"), ch0.ToString(), ch1.ToString(), ch2.ToString(), ch3.ToString(), ch4.ToString(), ch5.ToString(), ch6.ToString(), ch0_temp.ToString(), ch1_temp.ToString(), ch2_temp.ToString(), ch3_temp.ToString(), ch4_temp.ToString(), ch5_temp.ToString(), ch6_temp.ToString(), x_value.ToString(), y_value.ToString(), near.ToString("X"), far.ToString("X"), trackpad_flags.ToString("X"), touch_channels.ToString("X"), proxchannel0.ToString("X") });
                    }
                    XYModule.Views.XYView.xyModel.XYValues.Add(new int[] { x_value, y_value });
                    // The events module receives near, far and the trackpad flags together in one
                    // array.
                    EventsModule.EventsModule.eventsViewModel.events_queue.Add(new byte[] { near, far, trackpad_flags });


                }
                //Stop reading if the device was unplugged
                if (CT.life_indicator == false)
                {
                    // When StartStreaming started this loop, CT_thread is the thread running it,
                    // so this ends the loop once the device stops reporting life.
                    CT_thread.Abort();
                }


            }
        }



        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            
            // The device stream is stopped before the threads that consume its readings are
            // aborted.
            DeviceDictionary.GetDevDict(1).StopStreaming();
            CTManagerModel.ctManModel.CTStreaming = false;
            CT_thread.Abort();
            BarModule.BarModel.barModel.bar_thread.Abort();
            ScopeModule.Views.ScopeView.scopeModel.scope_thread.Abort();
            XYModule.Views.XYView.xyModel.xy_thread.Abort();
            BarModule.BarModel.barModel.bar_thread_touch_prox.Abort();
            EventsModule.EventsModule.eventsViewModel.Events_thread.Abort();
            if (Logging.log.log_thread != null)
            {
                Logging.log.log_thread.Abort();
            }
                
            BarModule.BarModel.barModel.ClearGraph();
            XYModule.Views.XYView.xyModel.ClearXY();
            EventsModule.EventsModule.eventsViewModel.ClearEventsModel();
            ScopeModule.Views.ScopeView.scopeModel.removeAllPoints();
            // The scope returns to its starting window of 0 to 500 with its counter reset, so the
            // next stream plots from the left edge.
            ScopeModule.Views.ScopeView.scopeModel.counter = 0;
            ScopeModule.Views.ScopeView.scopeModel.xaxis.Minimum = 0;
            ScopeModule.Views.ScopeView.scopeModel.xaxis.Maximum = 500;
            ScopeModule.Views.ScopeView.scopeModel.ScopePlotModel.InvalidatePlot(true);

            // Restores the idle button layout, the reverse of what StartStreaming set.
            CTManagerModel.ctManModel.StartButton = true;
            CTManagerModel.ctManModel.StopButton = false;
            CTManagerModel.ctManModel.DeviceListActive = true;
            CTManagerModel.ctManModel.RescanButton = true;
            CTManagerModel.ctManModel.AutoStreamCheckbox = true;
        }


        public void StopEntireGUI()
        {
           
            // Same teardown as StopButton_Click but with null checks, so it also works when no
            // stream was started; button states are left to the caller.
            CT_thread?.Abort();
            BarModule.BarModel.barModel.bar_thread?.Abort();
            ScopeModule.Views.ScopeView.scopeModel.scope_thread?.Abort();
            XYModule.Views.XYView.xyModel.xy_thread?.Abort();
            BarModule.BarModel.barModel.bar_thread_touch_prox?.Abort();
            EventsModule.EventsModule.eventsViewModel.Events_thread?.Abort();
            if (Logging.log.log_thread != null)
            {
                Logging.log.log_thread.Abort();
            }
                
            BarModule.BarModel.barModel.ClearGraph();
            XYModule.Views.XYView.xyModel.ClearXY();
            EventsModule.EventsModule.eventsViewModel.ClearEventsModel();
            ScopeModule.Views.ScopeView.scopeModel.removeAllPoints();
            ScopeModule.Views.ScopeView.scopeModel.counter = 0;
            ScopeModule.Views.ScopeView.scopeModel.xaxis.Minimum = 0;
            ScopeModule.Views.ScopeView.scopeModel.xaxis.Maximum = 500;
            ScopeModule.Views.ScopeView.scopeModel.ScopePlotModel.InvalidatePlot(true);
        }
        private async void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Start stays disabled until the device is connected and the disconnect watcher is
            // running.
            CTManagerModel.ctManModel.StartButton = false;
            bool success = false;
            if (DeviceList.SelectedItem != null)
            {
                // HID enumeration can report a device with this vendor ID but an empty product
                // name or serial. The whole scan is then repeated every 100 ms until every such
                // device reports both, and abandoned if the selection is cleared in the meantime.
                while (success == false)
                {
                    var  temp = new HidSharp.HidDeviceLoader();
                    var foundDevices =temp.GetDevices();
                    success = true;
                    foreach (HidSharp.HidDevice deviceDescriptor in foundDevices)
                    {

                        if (deviceDescriptor.VendorID == 8528)
                        {
                            if ((deviceDescriptor.ProductName == "") || (deviceDescriptor.SerialNumber == ""))
                            {
                                success = false;
                                continue;
                            }
                            // List entries read "ProductName :SerialNumber", so the part after ':'
                            // is the serial; e.g. "Board :A12" yields "A12" with no leading space.
                            if (deviceDescriptor.SerialNumber == DeviceList.SelectedItem.ToString().Split(':')[1])
                            {
                                TempBackEnd.TempBackEnd.Instance.ConnectedDevice = deviceDescriptor;
                            }

                        }
                    }
                    if (success == false)
                    {
                        await Task.Delay(100);
                        if (DeviceList.SelectedItem == null)
                        {
                            return;
                        }
                    }

                }
                // The backend's USB listener is stopped before a CT210 is built on the chosen
                // device.
                if (TempBackEnd.TempBackEnd.Instance.USBListenThread != null)
                {
                    TempBackEnd.TempBackEnd.Instance.USBListenThread.Abort();
                }
                
                DeviceDictionary.SetDevDict(1, new CT210(TempBackEnd.TempBackEnd.Instance.ConnectedDevice));

                CT210 CT = DeviceDictionary.GetDevDict(1);

                // Not awaited: the LED blinks for about a second while this handler carries on.
                ToggleLed(CT);

                TempBackEnd.TempBackEnd.Instance.CTConnected = true;
                if (CheckforDC_thread != null)
                {
                    CheckforDC_thread.Abort();
                }
                CheckforDC_thread = new Thread(() =>
                {
                    // Background, so the watcher does not keep the process alive.
                    Thread.CurrentThread.IsBackground = true;
                    ListenForDeviceDC();
                });
                CheckforDC_thread.Start();

                CTManagerModel.ctManModel.StartButton = true;
            }
        }

        public async void ListenForDeviceDC()
        {
            // Checks CTConnected every 2 s. Once it becomes false, every view is stopped and the
            // buttons return to the disconnected layout, with Start and Stop disabled.
            do
            {
                await Task.Delay(2000);
            }
            while (TempBackEnd.TempBackEnd.Instance.CTConnected == true);

            StopEntireGUI();
            ResetButtons();

        }



        public async Task LoadCT()
        {

            // Shown here and hidden again in UpdateTreeInitial, so it covers the whole setup.
            LoaderIcon.Visibility = Visibility.Visible;
            CT210 CT = DeviceDictionary.GetDevDict(1);
            // Streaming is stopped and power removed before the device is reconfigured, with short
            // pauses between commands. The delays here and in UpdateTreeInitial add up to about 3
            // s (1900 ms plus 1100 ms).
            CT.StopStreaming();
            await Task.Delay(100);

            CT.PowerOff();

            await Task.Delay(100);
            CT.SetICType(CT210_constants.IC_TYPE.IC_TYPE_DEMO_SETUP);

            CT.SetupComms(CT210_constants.COMMS_TYPE.LIVE_STREAM_USB, CT210_constants.COMMS_SPEED.COMM_SPEED_HZ_1M);
            CT.SetDUTVoltage(3.3);
           
            CT.SetLSVoltage();

            CT.ConfigI2C(CT210_constants.I2C_TYPE.CONFIGURABLE, CT210_constants.I2C_PULLUP.PULLUPS_CONNECTED, CT210_constants.I2C_ADDRESS.ADDR_1000100, CT210_constants.I2C_RDYPIN.RDY_CAPSENSE_BLACKBOX, CT210_constants.I2C_STOP.NOSTOP_RESTART, CT210_constants.I2C_POLL.POLL_8BIT, CT210_constants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHIFTERS_DIS, CT210_constants.I2C_PORTNUM.SLAVE_1, CT210_constants.I2C_ADDRSIZE.BITS_8);
            await Task.Delay(100);
            CT.EventMode(2, 240, 2000, 60);

            await Task.Delay(500);
            CT.WriteIO(CT210_constants.IO_NR.IO2, CT210_constants.IO_STATE.IO2_HIGH);
            await Task.Delay(100);
            // Power is applied only after comms, voltages, I2C, event mode and IO2 have been set.
            CT.PowerOn();

            CTManagerModel.ctManModel.VoltageRadioEn = true;
            
            await Task.Delay(1000);
            // Settings are written and read back with streaming off; only then are writes and
            // updates enabled.
            await UpdateTreeInitial();
            TreeSettingsModule.Views.TreeSettingsView.settings.write_enabled = true;
            TreeSettingsModule.Views.TreeSettingsView.settings.update_enabled = true;

            //Enables the ack reset, redo ATI, soft reset and reseed buttons
            ButtonsModule.ButtonsModel.buttons.AckResetEnabled = true;
            ButtonsModule.ButtonsModel.buttons.RedoATIEnabled = true;
            ButtonsModule.ButtonsModel.buttons.SoftResetEnabled = true;
            ButtonsModule.ButtonsModel.buttons.DoReseedEnabled = true;

            // Marks the device as configured, so StartButton_Click skips LoadCT on the next
            // auto-start.
            CTManagerModel.ctManModel.CTSetup = true;

        }

        public async Task UpdateTreeInitial()
        {
            
            await Task.Delay(1000);
            TreeSettingsModule.Views.TreeSettingsView.settings.WriteTreeStreamingOff();
            await Task.Delay(100);
            TreeSettingsModule.Views.TreeSettingsView.settings.UpdateMultandCompViewStreamingOff();
            // Ends the setup begun in LoadCT: Start becomes available and the loader icon is
            // hidden.
            CTManagerModel.ctManModel.StartButton = true;
            LoaderIcon.Visibility = Visibility.Hidden;
        }
        public async Task ToggleLed(CT210 CT)
        {
            // Three red blinks, each 200 ms on and 200 ms off, about 1 s in all, ending with the
            // LED off.
            CT.setLed(CT210_constants.LED_COLOURS.LED_ON_RED);
            await Task.Delay(200);
            CT.setLed(CT210_constants.LED_COLOURS.LED_OFF);
            await Task.Delay(200);
            CT.setLed(CT210_constants.LED_COLOURS.LED_ON_RED);
            await Task.Delay(200);
            CT.setLed(CT210_constants.LED_COLOURS.LED_OFF);
            await Task.Delay(200);
            CT.setLed(CT210_constants.LED_COLOURS.LED_ON_RED);
            await Task.Delay(200);
            CT.setLed(CT210_constants.LED_COLOURS.LED_OFF);
        }
        private void DeviceList_Loaded(object sender, RoutedEventArgs e)
        {

            TempBackEnd.TempBackEnd.Instance.GetListofDevices();
            foreach (HidSharp.HidDevice device in TempBackEnd.TempBackEnd.Instance.ListOfDevices)
            {
     
                // DeviceList_SelectionChanged splits this "ProductName :SerialNumber" text on ':'
                // to recover the serial.
                DeviceList.Items.Add(device.ProductName + " :" + device.SerialNumber);
            }

            if (DeviceList.Items.Count != 0)
            {
                // Selecting the first entry raises SelectionChanged, which connects to that
                // device; with an empty list nothing is selected, but Start is still enabled.
                DeviceList.SelectedItem = DeviceList.Items[0];
            }
            CTManagerModel.ctManModel.StartButton = true;
        }

        private void LogButton_Click(object sender, RoutedEventArgs e)
        {
            window.Closing += Window_Closing;
            window.Deactivated += Window_Deactivated;
            // ShowDialog blocks until the window is hidden, which Window_Deactivated or
            // Window_Closing does.
            window.ShowDialog();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Clicking outside the logging window hides it.
            window.Visibility = Visibility.Hidden;
            
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Cancelling the close keeps the static window usable, because a closed WPF window
            // cannot be shown again.
            e.Cancel = true;
            window.Hide();
        }

        private void RescanButton_Click(object sender, RoutedEventArgs e)
        {
            CTManagerModel.ctManModel.DeviceListActive = true;
            DeviceList.Items.Clear();
            TempBackEnd.TempBackEnd.Instance.ListOfDevices.Clear();
            TempBackEnd.TempBackEnd.Instance.GetListofDevices();
            foreach (HidSharp.HidDevice device in TempBackEnd.TempBackEnd.Instance.ListOfDevices)
            {

                DeviceList.Items.Add(device.ProductName + " :" + device.SerialNumber);
            }

            if (DeviceList.Items.Count != 0)
            {
                DeviceList.SelectedItem = DeviceList.Items[0];
            }
            // Forces LoadCT to run again on the next auto-start, since the selected device may
            // have changed.
            CTManagerModel.ctManModel.CTSetup = false;
        }
        private async void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            // Configures the device, then stops streaming and powers it off again, leaving only
            // Power On, Rescan and the device list enabled.
            await LoadCT();
            CT210 CT = DeviceDictionary.GetDevDict(1);
            CT.StopStreaming();
            await Task.Delay(100);
            CT.PowerOff();
            await Task.Delay(100);
           
            CTManagerModel.ctManModel.StartButton = false;
            CTManagerModel.ctManModel.StopButton = false;
            StopEntireGUI();
            PowerOnButton.Content = "Power On";
            CTManagerModel.ctManModel.PowerOnButton = true;
            CTManagerModel.ctManModel.RescanButton = true;
            CTManagerModel.ctManModel.DeviceListActive = true;



        }

        private void StreamingCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Manual mode enables the power button that matches the stream state; auto-stream mode
            // enables Start or Stop instead and disables both power buttons.
            if (CTManagerModel.ctManModel.AutoStream == false)
            {
                if (CTManagerModel.ctManModel.CTStreaming == true)
                {
                    CTManagerModel.ctManModel.PowerOffButton = true;
                }
                else
                    CTManagerModel.ctManModel.PowerOnButton = true;
            }
            else
            {
                if (CTManagerModel.ctManModel.CTStreaming == true)
                {
                    CTManagerModel.ctManModel.StopButton = true;
                }
                else
                    CTManagerModel.ctManModel.StartButton = true;
                CTManagerModel.ctManModel.PowerOffButton = false;
                CTManagerModel.ctManModel.PowerOnButton = false;
            }
        }

        private async void PowerOnButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Swaps which power button is enabled once LoadCT has finished configuring the device.
            await LoadCT();
            CTManagerModel.ctManModel.PowerOnButton = false;
            CTManagerModel.ctManModel.PowerOffButton = true;
            if (CTManagerModel.ctManModel.AutoStream == true)
            {
                CTManagerModel.ctManModel.StartButton = true;
            }
        }

        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            CT210 CT = DeviceDictionary.GetDevDict(1);
            CT.StopStreaming();
            CTManagerModel.ctManModel.CTStreaming = false;
            // The stream is stopped before power is removed; then the views are torn down and
            // Power On is re-enabled.
            CT.PowerOff();
            CTManagerModel.ctManModel.VoltageRadioEn = false;
            StopEntireGUI();
            CTManagerModel.ctManModel.PowerOnButton = true;
            CTManagerModel.ctManModel.PowerOffButton = false;
            if (CTManagerModel.ctManModel.AutoStream == true)
            {
                CTManagerModel.ctManModel.StartButton = true;
            }

        }



        private void btnRightMenuHide_Click(object sender, RoutedEventArgs e)
        {
            ShowHideMenu("sbHideRightMenu", btnRightMenuHide, btnRightMenuShow, pnlRightMenu);
        }

        private void btnRightMenuShow_Click(object sender, RoutedEventArgs e)
        {
            ShowHideMenu("sbShowRightMenu", btnRightMenuHide, btnRightMenuShow, pnlRightMenu);
        }

        private void ShowHideMenu(string Storyboard, Button btnHide, Button btnShow, StackPanel pnl)
        {
            // The storyboard is looked up by its resource key, and the key text decides the
            // buttons: a key containing "Show" reveals the hide button, and one containing "Hide"
            // reveals the show button.
            Storyboard sb = this.Resources[Storyboard] as Storyboard;
            sb.Begin(pnl);

            if (Storyboard.Contains("Show"))
            {
                btnHide.Visibility = Visibility.Visible;
                btnShow.Visibility = Visibility.Hidden;
            }
            else if (Storyboard.Contains("Hide"))
            {
                btnHide.Visibility = Visibility.Hidden;
                btnShow.Visibility = Visibility.Visible;
            }
        }

        private void Voltage_Click(object sender, RoutedEventArgs e)
        {
            TempBackEnd.CT210 CT = TempBackEnd.DeviceDictionary.GetDevDict(1);
            // Applies whichever voltage radio is set; if neither flag is true, the device voltage
            // is left unchanged.
            if (CTManagerModel.ctManModel.Voltage_1point8)
            {
                CT.SetDUTVoltage(1.8);
            }
            else if (CTManagerModel.ctManModel.Voltage_3point3)
            {
                CT.SetDUTVoltage(3.3);
            }
        }
    }
}
