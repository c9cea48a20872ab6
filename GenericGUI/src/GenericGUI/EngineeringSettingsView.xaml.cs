/*
 * Code-behind for an engineering settings panel that ties WPF controls to shared model singletons
 * and sends configuration and test commands to the tool in device slot 1. The constructor binds
 * most controls to properties of CTManagerModel.ctManModel or of the current IC, and subscribes
 * UpdateStatus to EEPROM status events; many click handlers then read those model values back and
 * pass them to BackEnd.DeviceWrapper calls. Most handlers that talk to the device look the tool up
 * first and show an error when it is missing. The indirect read and write handlers pause streaming
 * around their traffic and restart it when the IC asks for that. The four PinNconfigured flags and
 * periodRun carry state between the GPIO read, toggle and periodic toggle handlers, and the EEPROM
 * handlers disable their buttons while they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using DoubleUpDown = Xceed.Wpf.Toolkit.DoubleUpDown;
using IntegerUpDown = Xceed.Wpf.Toolkit.IntegerUpDown;


namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {
        /// <summary>
        /// Set once the toggle handler has configured IO2 as an output, so later toggles skip that
        /// setup; ReadIOsButton_Click and a change in ConfigureIO2Combo clear it so the next toggle
        /// configures the pin again.
        /// </summary>
        private bool Pin2configured;
        /// <summary>
        /// Same role as Pin2configured, for IO4 and ConfigureIO4Combo.
        /// </summary>
        private bool Pin4configured;
        /// <summary>
        /// Same role as Pin2configured, for IO6 and ConfigureIO6Combo.
        /// </summary>
        private bool Pin6configured;
        /// <summary>
        /// Same role as Pin2configured, for IO8 and ConfigureIO8Combo.
        /// </summary>
        private bool Pin8configured;

        /// <summary>
        /// Hooks each settings control to a property of a shared model through
        /// CommonFunctions.BindData, so several handlers below can read the user's choices from the
        /// model. Most bindings go to CTManagerModel.ctManModel; the refresh rates, report interval
        /// and stop-streaming option go to CommonModule.ICModel.CurrentIC instead.
        /// </summary>
        public EngineeringSettingsView()
        {
            // InitializeComponent must run first, because it creates the named controls that every
            // binding below refers to; before it they are null.
            InitializeComponent();

            // VariableVoltage holds the supply voltage entered here, but SetVoltageButton_Click
            // reads VoltageUpDown.Value directly when it rounds and sends it.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, VoltageUpDown, "VariableVoltage", DoubleUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, PollingWindowUpDown, "PollingWindow", IntegerUpDown.ValueProperty);

            // Each comms speed option binds its own boolean on the model rather than one shared
            // enum; SetCommsSpeedButton_Click reads the options' IsSelected again when the speed
            // is applied.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", ListBoxItem.IsSelectedProperty);

            // The RDY polarity options, RDY pin options, pull-up options and I2C address are the
            // inputs ReconfigureI2CButton_Click reads before it calls ConfigI2C.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, NoReadyOption, "NoRDY", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, RDYPin6, "RDYPin6", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, RDYPin8, "RDYPin8", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, RDYPin10, "RDYPin10", ListBoxItem.IsSelectedProperty);
            // The I2C polling checkbox drives the model's I2CPollingEnabled, which
            // ReconfigureI2CButton_Click turns into TX_PHASE or NONE polling.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, I2CPollingCheck, "I2CPollingEnabled", ToggleButton.IsCheckedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, I2CAddressText, "I2CAddressText", TextBox.TextProperty);

            // The DS200 panel binds one boolean per option; SetupDS200Button_Click converts
            // whichever option is selected into the enumerated value it sends to the tool.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200I2CAddress, "DS200_I2CAddress_Text", TextBox.TextProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200_Voltage_1_8V, "DS200_Voltage_1_8V_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200_Voltage_3_3V, "DS200_Voltage_3_3V_Selected", ListBoxItem.IsSelectedProperty);
            // DS200_ReadyIO is passed to both SetInterrupt and SetupDevice, so one up-down sets
            // the ready IO for both calls.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ReadyIO, "DS200_ReadyIO", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_Off, "DS200GPIO8FreqOff", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_16MHz, "DS200GPIO8Freq16MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_8MHz, "DS200GPIO8Freq8MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_4MHz, "DS200GPIO8Freq4MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_2MHz, "DS200GPIO8Freq2MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_1MHz, "DS200GPIO8Freq1MHz", ListBoxItem.IsSelectedProperty);
            // Bus speed, ready polarity and force-comms each have one flag per option; with none
            // selected the model's previous enum value is kept by the setup handler.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200BusSpeed_Standard, "DS200_BusSpeed_Standard_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200BusSpeed_Fast, "DS200_BusSpeed_Fast_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200BusSpeed_FastPlus, "DS200_BusSpeed_FastPlus_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200BusSpeed_FastPlusPlus, "DS200_BusSpeed_FastPlusPlus_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ReadyActive_Low, "DS200_ReadyActive_Low_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ReadyActive_High, "DS200_ReadyActive_High_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200PollingModeCheckBox, "DS200_Polling_Enabled", ToggleButton.IsCheckedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200PollingInterval, "DS200_PollingInterval", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ForceComms_Disable, "DS200_ForceComms_Disable_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ForceComms_Start, "DS200_ForceComms_Start_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ForceComms_End, "DS200_ForceComms_End_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ForceComms_StartEnd, "DS200_ForceComms_StartEnd_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200ForceComms_Stretch, "DS200_ForceComms_Stretch_Selected", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_Off, "DS200GPIO8FreqOff", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_16MHz, "DS200GPIO8Freq16MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_8MHz, "DS200GPIO8Freq8MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_4MHz, "DS200GPIO8Freq4MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_2MHz, "DS200GPIO8Freq2MHz", ListBoxItem.IsSelectedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200FI08Freq_1MHz, "DS200GPIO8Freq1MHz", ListBoxItem.IsSelectedProperty);

            // Here the refresh rates are only stored on the current IC. The timers pick them up
            // when "Apply Refresh Rates" runs ApplyRefreshRatesButton_Click.
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, BarRefreshRate, "BarRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, ScopeRefreshRate, "ScopeRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, EventsRefreshRate, "EventsRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, TextModuleRefreshRate, "TextModuleRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, TrackpadRefreshRate, "TrackpadRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, XYRefreshRate, "XYRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, SliderRefreshRate, "SliderRefreshRate", IntegerUpDown.ValueProperty);
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, KeyScanRefreshRate, "KeyScanRefreshRate", IntegerUpDown.ValueProperty);

            // The report interval lives on the current IC; SetIntervalButton_Click restarts
            // streaming when the IC is streaming.
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, ReportIntervalUpDown, "ReportInterval_ms", IntegerUpDown.ValueProperty);
            // This checkbox writes CurrentIC.DoStopStreamingDuringComms;
            // StopStreamingCommsCheck_Click then copies that value to the tree settings model.
            CommonModule.CommonFunctions.BindData(CommonModule.ICModel.CurrentIC, StopStreamingCommsCheck, "DoStopStreamingDuringComms", ToggleButton.IsCheckedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DS200VoltageSwitchCheck, "CheckDS200VoltageSwitch", ToggleButton.IsCheckedProperty);

            // EEPROM detection option and address text are bound here; the clear handler writes
            // with the model's EEPROMI2CAddress_Byte.
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, DoCheckForEEPROMCheck, "DoCheckForEEPROM", ToggleButton.IsCheckedProperty);
            CommonModule.CommonFunctions.BindData(CTManagerModule.CTManagerModel.ctManModel, EEPROMI2CAddressText, "EEPROMI2CAddress", TextBox.TextProperty);

            // UpdateStatus receives each EEPROMStatus published on the EEPROM aggregator and
            // copies its text and colour into the view model for display.
            CommonModule.EventAg.EEPROMAggregator.GetEvent<Prism.Events.PubSubEvent<CommonModule.EEPROMStatus>>().Subscribe(UpdateStatus);

        }
        /// <summary>
        /// Delegates the whole read to the engineering settings model; ValueSizeRadioButton_Click
        /// also raises this click to reread after the value size changes.
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.ReadButtonClick();
        }

        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.WriteButtonClick();
        }

        /// <summary>
        /// Reads one byte through an indirect register pair described in the IC's XML: the user's
        /// address goes to an address register, then one byte is read back and shown as two hex
        /// digits in IndirectValue. Streaming is paused first and restarted afterwards when
        /// DoStopStreamingDuringComms is set and the IC is streaming.
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            int indAddress, data;
            XmlNode indirectreadwritenode;

            try
            {
                // The IndirectReadWrite node must carry IndirectAddress and IndirectData
                // attributes written as hex with an 'x' prefix; a missing node, attribute or 'x'
                // throws inside this try and ends the click with the XML error.
                indirectreadwritenode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
                // Split('x')[1] keeps only the digits after the 'x', so an attribute of "0x3C"
                // gives "3C", parsed in base 16 to 60.
                indAddress = Convert.ToInt32((indirectreadwritenode.Attributes["IndirectAddress"].Value).Split('x')[1],16);
                data = Convert.ToInt32((indirectreadwritenode.Attributes["IndirectData"].Value).Split('x')[1],16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte convertedIndirectAddress;

            try
            {
                // The user's address is hex text, so "1A" gives 26. Values above FF pass Convert,
                // and the byte cast keeps only the low byte, so "1FF" becomes 0xFF.
                convertedIndirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // ConnectedTool has already told the user when slot 1 is empty, so this only returns.
            BackEnd.DeviceWrapper devWrap = ConnectedTool();
            if (devWrap == null)
            {
                return;
            }
            // Streaming is paused only when both the IC option and the streaming state are set;
            // the same test guards the restarts further down.
            if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                devWrap.StopStreaming();
            }

            // The stop bit stays off for the setup writes and is switched on right before the
            // final read in both branches below.
            devWrap.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOPBIT_OFF);

            // Sends the IndirectData register value from the XML as an 8-bit write with an empty
            // payload, before any address is set.
            devWrap.CommsWrite_8bit((byte)data, new byte[] { });
            List<byte> returnedData = new List<byte>();

            // Without the RAM window, the address goes into the XML's IndirectAddress register and
            // one byte is read from register "F1"; with the window shown, a 16-bit address read is
            // used instead.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                // The register is passed as the hex text after the 'x', not as the parsed number.
                devWrap.CommsWrite(indirectreadwritenode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { (convertedIndirectAddress) });
                devWrap.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOPBIT_ON);
                returnedData = devWrap.I2CRead("F1", 1).ToList();
            }
            else
            {
                // The window register is 0xF0 plus the window number, formatted as two hex digits:
                // window 2 gives 242, written as "F2".
                string RAMWindowHighAddress = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                devWrap.CommsWrite(RAMWindowHighAddress, new byte[] { (convertedIndirectAddress) });
                devWrap.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOPBIT_ON);
                // The 16-bit address joins the window register and the user's byte: window "F2"
                // and address 0x1A give "F21A".
                returnedData = devWrap.I2CRead_16bitAddr(RAMWindowHighAddress + convertedIndirectAddress.ToString("X2"), 1).ToList();

                // Index 1 of the reply carries the reply status and index 5 the error code; only
                // an I2C error with the timeout code stops here, after restarting streaming if it
                // was paused.
                if(returnedData[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR && returnedData[5] == BackEnd.CTDevice.ERR_TIMEOUT)
                {
                    MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
                    {
                        CommonModule.ReStartStreamingClass.ReStartStreaming();
                    }
                    return;
                }
            }
            
            // Both branches take the data byte from index 4 of the reply and show it as two
            // upper-case hex digits, so 0x07 appears as "07".
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = returnedData[4].ToString("X2");

            if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Writes one byte through the same indirect register pair: the user's address goes to the
        /// RAM window register or the XML's address register, then the user's value goes to the
        /// IndirectData register. The XML, the address and the value are checked in that order, and
        /// the first failure shows a message and returns before any device traffic.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            int indAddress, data;
            XmlNode indirectreadwritenode;
            try
            {
                indirectreadwritenode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
                indAddress = Convert.ToInt32((indirectreadwritenode.Attributes["IndirectAddress"].Value).Split('x')[1],16);
                data = Convert.ToInt32((indirectreadwritenode.Attributes["IndirectData"].Value).Split('x')[1],16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte convertedIndirectAddress;
            byte convertedData;

            try
            {
                convertedIndirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // IndirectValue is parsed as hex like the address, so "FF" gives 255 and longer
                // text keeps only the low byte.
                convertedData = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            BackEnd.DeviceWrapper devWrap = ConnectedTool();
            if (devWrap == null)
            {
                return;
            }
            if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                devWrap.StopStreaming();
            }

            // As in the read, the stop bit is off while the address is written and on for the data
            // write.
            devWrap.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOPBIT_OFF);

            // With the RAM window shown, the user's address goes to the window register
            // (0xF0 + window), as in the read. Otherwise it goes to the IndirectAddress register
            // named in the XML.
            if(EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                string RAMWindowHighAddress = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                devWrap.CommsWrite(RAMWindowHighAddress, new byte[] { (convertedIndirectAddress) });
            }
            else
            {
                devWrap.CommsWrite(indirectreadwritenode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { (convertedIndirectAddress) });
            }
            // Unlike the read, there is no 8-bit preamble write, the data goes out as a normal
            // write to IndirectData, and no reply is checked.
            devWrap.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOPBIT_ON);
            devWrap.CommsWrite(indirectreadwritenode.Attributes["IndirectData"].Value.Split('x')[1], new byte[] { (convertedData) });

            if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Shows the endian choice only for 16-bit reads, then rereads by raising ReadButton's
        /// click so the displayed values follow the new size. When neither size flag is set, the
        /// endian panel keeps its current visibility but the reread still runs.
        /// </summary>
        private void ValueSizeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.Read16Bit)
            {
                EndianStack.Visibility = Visibility.Visible;
            }
            else if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
            {
                EndianStack.Visibility = Visibility.Collapsed;
            }
            ReadButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void DisplayStyleRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.DisplayStyleChange();
        }

        private void EndianRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.EndianChange();
        }

        /// <summary>
        /// Mirrors the view model's DoReadSettingsAtStartUp into the CT manager model; the two
        /// branches amount to copying the boolean on each click.
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp)
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
            }
        }

        /// <summary>
        /// Copies the bound CurrentIC.DoStopStreamingDuringComms into the tree settings model, so
        /// both hold the same value after each click.
        /// </summary>
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            if (CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }

        /// <summary>
        /// Keeps WaitForAckReset equal in three places, the CT manager, the buttons model and the
        /// current IC, all taking the view model's value on each click.
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.WaitForAckReset)
            {
                CTManagerModule.CTManagerModel.ctManModel.WaitForAckReset = true;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = true;
                CommonModule.ICModel.CurrentIC.WaitForAckReset = true;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.WaitForAckReset = false;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = false;
                CommonModule.ICModel.CurrentIC.WaitForAckReset = false;
            }
        }



        /// <summary>
        /// Copies the view model's DoWriteHFile into the tree settings model on each click.
        /// </summary>
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoWriteHFile)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoWriteHFile = false;
            }
        }

        /// <summary>
        /// Powers the tool in slot 1; these power, IC type, voltage, speed and I2C buttons look the
        /// tool up directly and report a missing tool with the same message ConnectedTool uses.
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                devWrap.PowerOn();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                devWrap.PowerOff();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The model stores the IC type as an int and it is cast to IC_TYPE; an enum cast does not
        /// check the range, so the stored number is sent as it is.
        /// </summary>
        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                devWrap.SetICType((BackEnd.CT210_constants.IC_TYPE)CTManagerModule.CTManagerModel.ctManModel.ICType);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
           
        }

        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                // The value is rounded to one decimal with Math.Round's default round-half-to-even
                // rule: 3.26 gives 3.3 and 3.25 gives 3.2.
                double thevoltage = Math.Round((double)VoltageUpDown.Value, 1);
                devWrap.SetDUTVoltage(thevoltage);
                // The rounded value is sent first and then recorded on the wrapper, so
                // devWrap.Voltage holds the value last sent.
                devWrap.Voltage = thevoltage;
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        /// <summary>
        /// Each selected speed option is sent with the model's comms type and recorded on both the
        /// model and the wrapper. The three checks are independent, so if more than one reported
        /// selected, Fast, checked last, would be what devWrap.CommsSpeed ends with.
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                if (SlowCommsSpeedOption.IsSelected)
                {
                    devWrap.SetupComms((BackEnd.CT210_constants.COMMS_TYPE)CTManagerModule.CTManagerModel.ctManModel.CommsType, BackEnd.CT210_constants.COMMS_SPEED.SLOW);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Slow = true;
                    devWrap.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.SLOW;
                }

                if (MediumCommsSpeedOption.IsSelected)
                {
                    devWrap.SetupComms((BackEnd.CT210_constants.COMMS_TYPE)CTManagerModule.CTManagerModel.ctManModel.CommsType, BackEnd.CT210_constants.COMMS_SPEED.MEDIUM);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Medium = true;
                    devWrap.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.MEDIUM;
                }

                if (FastCommsSpeedOption.IsSelected)
                {
                    devWrap.SetupComms((BackEnd.CT210_constants.COMMS_TYPE)CTManagerModule.CTManagerModel.ctManModel.CommsType, BackEnd.CT210_constants.COMMS_SPEED.FAST);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Fast = true;
                    devWrap.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.FAST;
                }
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        /// <summary>
        /// Pushes the I2C options to the tool: the selected pull-up, RDY mode and RDY pin are
        /// copied to the model and the wrapper, the address is parsed, ConfigI2C sends all of it,
        /// then event mode is set up again with streaming stopped and restarted if the IC was
        /// streaming. A group with nothing selected leaves the wrapper's earlier value in place.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                // Within each group the checks run in order, so a later selected option would
                // overwrite an earlier one on the wrapper.
                if (PullUpsEnabledOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.PullUp_Enabled = true;
                    devWrap.PullUp = BackEnd.CT210_constants.I2C_PULLUP.PULLUP_ON;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.PullUp_Disabled = true;
                    devWrap.PullUp = BackEnd.CT210_constants.I2C_PULLUP.NO_PULLUP;
                }
                if (ReadyActiveHighOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYActiveHigh = true;
                    devWrap.RDYUsage = BackEnd.CT210_constants.I2C_TYPE.RDY_ACTIVE_HIGH;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYActiveLow = true;
                    devWrap.RDYUsage = BackEnd.CT210_constants.I2C_TYPE.RDY_ACTIVE_LOW;
                }
                if (NoReadyOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.NoRDY = true;
                    devWrap.RDYUsage = BackEnd.CT210_constants.I2C_TYPE.NO_RDY;
                }
                if (RDYPin6.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYPin6 = true;
                    devWrap.RDYPin = BackEnd.CT210_constants.I2C_RDYPIN.RDY_PIN6;
                }
                if (RDYPin8.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYPin8 = true;
                    devWrap.RDYPin = BackEnd.CT210_constants.I2C_RDYPIN.RDY_PIN8;
                }
                if (RDYPin10.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYPin10 = true;
                    devWrap.RDYPin = BackEnd.CT210_constants.I2C_RDYPIN.RDY_PIN10;
                }


                // The address text is hex: "44" gives 0x44, and "1A4" keeps only the low byte,
                // 0xA4; the parsed byte is then stored on the model as well.
                devWrap.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                CTManagerModule.CTManagerModel.ctManModel.I2CAddress = devWrap.I2C_ADDRESS;
                // The stop timing, level shifter, port and 7-bit address size are fixed here. The
                // polling follows the I2C polling checkbox (bound to the model's I2CPollingEnabled).
                devWrap.I2CPolling = CTManagerModule.CTManagerModel.ctManModel.I2CPollingEnabled ? BackEnd.CT210_constants.I2C_POLL.TX_PHASE : BackEnd.CT210_constants.I2C_POLL.NONE;
                // ConfigI2C takes the wrapper's own fields as arguments, so they must all be set
                // above before this call.
                devWrap.ConfigI2C(devWrap.RDYUsage, devWrap.PullUp, devWrap.I2C_ADDRESS, devWrap.RDYPin, BackEnd.CT210_constants.I2C_STOP.CT210_43SEC, devWrap.I2CPolling, BackEnd.CT210_constants.I2C_FASTLEVELSHIFTERS.FAST_LEVELSHIFTER_OFF , BackEnd.CT210_constants.I2C_PORTNUM.I2C_TOP, BackEnd.CT210_constants.I2C_ADDRSIZE.I2C_ADDR_7bit);

                // The CTSettings node can carry custom event mode commands that replace the
                // built-in setup; UserControl_Loaded hides the CT tabs when this node is missing.
                XmlNode ctsettingsnode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
                // Streaming is stopped without any condition before event mode is changed; it is
                // restarted at the end only when the current IC reports streaming.
                devWrap.StopStreaming();

                // Without a RDY line the tool gets the NoRDY custom command when present,
                // otherwise EventMode with the arguments 2 and 1; with RDY it gets the other
                // custom command, the force-comms setup for an IQS700 on DS200 comms, or EventMode
                // with 1 and 0.
                if(devWrap.RDYUsage == BackEnd.CT210_constants.I2C_TYPE.NO_RDY)
                {
                    if (ctsettingsnode.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> customctcommand = new List<byte>();

                        // The attribute holds comma-separated hex bytes: "A0,01,FF" becomes 0xA0,
                        // 0x01, 0xFF, sent together as one custom command.
                        foreach (string val in ((ctsettingsnode.Attributes["CustomEventModeSetupNoRDY"].Value).Split(',')).ToList())
                        {
                            customctcommand.Add((byte)Convert.ToInt32(val, 16));
                        }

                        devWrap.CustomCTCommand(customctcommand);
                    }
                    else
                    {
                        devWrap.EventMode(2, CTManagerModule.CTManagerModel.ctManModel.PollingSpeed, CTManagerModule.CTManagerModel.ctManModel.PollingDuration, CTManagerModule.CTManagerModel.ctManModel.PollingWindow , 1);
                    }
                }
                else
                {
                    if (ctsettingsnode.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> customctcommand = new List<byte>();

                        foreach (string val in ((ctsettingsnode.Attributes["CustomEventModeSetup"].Value).Split(',')).ToList())
                        {
                            customctcommand.Add((byte)Convert.ToInt32(val, 16));
                        }

                        devWrap.CustomCTCommand(customctcommand);
                    }
                    else if(CTManagerModule.CTManagerModel.ctManModel.ICType == (int)BackEnd.CT210_constants.IC.IQS700 && CTManagerModule.CTManagerModel.ctManModel.CommsType == (int)BackEnd.CT210_constants.COMMS_TYPE.COMMS_DS200)
                    {
                        devWrap.EventMode700_ForceComms(CTManagerModule.CTManagerModel.ctManModel.PollingSpeed, CTManagerModule.CTManagerModel.ctManModel.PollingDuration, CTManagerModule.CTManagerModel.ctManModel.PollingWindow, CTManagerModule.CTManagerModel.ctManModel.StreamingEnable, CTManagerModule.CTManagerModel.ctManModel.Mode, CTManagerModule.CTManagerModel.ctManModel.UseReady, CTManagerModule.CTManagerModel.ctManModel.ForceCommsWindowAddress);
                    }
                    else
                    {
                        devWrap.EventMode(1, CTManagerModule.CTManagerModel.ctManModel.PollingSpeed, CTManagerModule.CTManagerModel.ctManModel.PollingDuration, CTManagerModule.CTManagerModel.ctManModel.PollingWindow, 0);
                    }
                }

                if (CommonModule.ICModel.CurrentIC.IsStreaming)
                {
                    CommonModule.ReStartStreamingClass.ReStartStreaming();
                }

            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the shared Color_1 to Color_4 resources with other named colours; both checks
        /// run, so Style2 wins if both report checked. Controls that use these keys through
        /// DynamicResource pick up the change, while StaticResource lookups keep the old values.
        /// </summary>
        private void ApplyStyleButton_Click(object sender, RoutedEventArgs e)
        {
            if (Style1.IsChecked == true)
            {
                Application.Current.Resources["Color_1"] = Application.Current.Resources["Color_ObvevoBlue"];
                Application.Current.Resources["Color_2"] = Application.Current.Resources["Color_ObvevoLightBlue"];
                Application.Current.Resources["Color_3"] = Application.Current.Resources["Color_ObvevoBlue"];
                Application.Current.Resources["Color_4"] = Application.Current.Resources["Color_ObvevoBlue"];
            }

            if (Style2.IsChecked == true)
            {
                Application.Current.Resources["Color_1"] = Application.Current.Resources["Color_DarkGrey"];
                Application.Current.Resources["Color_2"] = Application.Current.Resources["Color_LightGrey"];
                Application.Current.Resources["Color_3"] = Application.Current.Resources["Color_DarkGrey"];
                Application.Current.Resources["Color_4"] = Application.Current.Resources["Color_LightBlue"];
            }
            CommonModule.CreateEventsClass.GenerateEvents();
        }

        /// <summary>
        /// An empty prefix clears the tree model's prefix and shows "-None-", but leaves the
        /// session's stored prefix as it was; only the Clear button sets the session value to null.
        /// </summary>
        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text; 
            if(HFilePrefixText.Text != "")
            {
                CurrentHFilePrefixText.Text = HFilePrefixText.Text;
                CommonModule.Session.thisSession.EngineeringSettings.HFilePrefix = HFilePrefixText.Text;
            }
            else
            {
                CurrentHFilePrefixText.Text = "-None-";
            }

        }

        /// <summary>
        /// Clears the prefix in every place this view keeps it: the tree model, both text boxes and
        /// the session.
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";

            CommonModule.Session.thisSession.EngineeringSettings.HFilePrefix = null;
        }

        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine + "Software where the same prefix is not defined will not be able to import the H-file." + Environment.NewLine +
                "Take note: Changes made to prefix will persist when GUI is closed and re-opened", "H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// int.Parse accepts only a whole decimal number such as "250"; text like "2.5" or "" shows
        /// the error and the logging model keeps its previous interval.
        /// </summary>
        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CTManagerModule.LoggingModel.logModel.LoggingInterval = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // The up-down value reaches the buttons model only on this click; changing the box
            // alone leaves the stored delay as it was.
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = (int)ATIDelayUpDown.Value;
        }

        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // As with the ATI delay, the power-on delay is copied to the CT manager model only
            // when this button is clicked.
            CTManagerModule.CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = (int)PowerOnDelayUpDown.Value;
        }


        /// <summary>
        /// Reads the level of IO2, IO4, IO6 and IO8 into the P2 to P8 text boxes. On a DS200 tool
        /// each pin is first configured as an input with the type chosen in its combo box. Index 1
        /// of each reply is checked for an I2C error and index 4 for LOW or HIGH; any other value
        /// leaves that text unchanged.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                // The tool type is matched case-insensitively, so any name containing "ds200" gets
                // the input setup; other tools are read without configuring.
                if (devWrap.TypeOfTool.ToLower().Contains("ds200"))
                {
                    // SelectedIndex is cast straight to IO_CONFIG_TYPE, so each combo's item order
                    // must follow that enum's order; the results are discarded.
                    _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO2, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO4, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO6, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO8, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                }
                byte[] IO2returned = devWrap.ReadIO(BackEnd.CT210_constants.IO_NR.IO2);
                if (IO2returned[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR)
                {
                    P2Level.Text = "ERROR";
                }
                else if (IO2returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.LOW)
                {
                    P2Level.Text = "LOW";
                }
                else if (IO2returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.HIGH)
                {
                    P2Level.Text = "HIGH";
                }
                byte[] IO4returned = devWrap.ReadIO(BackEnd.CT210_constants.IO_NR.IO4);
                if (IO4returned[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR)
                {
                    P4Level.Text = "ERROR";
                }
                else if (IO4returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.LOW)
                {
                    P4Level.Text = "LOW";
                }
                else if (IO4returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.HIGH)
                {
                    P4Level.Text = "HIGH";
                }
                byte[] IO6returned = devWrap.ReadIO(BackEnd.CT210_constants.IO_NR.IO6);
                if (IO6returned[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR)
                {
                    P6Level.Text = "ERROR";
                }
                else if (IO6returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.LOW)
                {
                    P6Level.Text = "LOW";
                }
                else if (IO6returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.HIGH)
                {
                    P6Level.Text = "HIGH";
                }
                byte[] IO8returned = devWrap.ReadIO(BackEnd.CT210_constants.IO_NR.IO8);
                if (IO8returned[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR)
                {
                    P8Level.Text = "ERROR";
                }
                else if (IO8returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.LOW)
                {
                    P8Level.Text = "LOW";
                }
                else if (IO8returned[4] == (byte)BackEnd.CT210_constants.IO_STATE.HIGH)
                {
                    P8Level.Text = "HIGH";
                }
            }

            // Clearing the flags, even when no tool was found, makes the next toggle configure its
            // pin as an output again, since on a DS200 the read above has just set the pins as
            // inputs.
            Pin2configured = false;
            Pin4configured = false;
            Pin6configured = false;
            Pin8configured = false;
        }


        /// <summary>
        /// Flips one IO pin from the level shown in its text box, not from a fresh read, and writes
        /// the opposite level. The pin number comes from the button's name after the underscore,
        /// and Pin_Period_Check_Click raises these clicks for periodic toggling.
        /// </summary>
        private void Toggle_IO_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap != null)
            {
                // Split('_')[1] needs an underscore in the button name; "TogglePinButton_6" yields
                // "6", and any suffix other than 2, 4, 6 or 8 leaves through the default case.
                string thepin = (sender as Button).Name.Split('_')[1];

                switch (thepin)
                {
                    case ("2"):
                        {
                            // The pin is configured as an output, with the type chosen in its
                            // combo, only on the first toggle after its flag was cleared.
                            if (!Pin2configured)
                            {
                                _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO2, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                                Pin2configured = true;
                            }
                            // The displayed level is the state: LOW writes HIGH and updates the
                            // text, HIGH writes LOW. Empty or ERROR text means no valid read yet;
                            // any other text does nothing.
                            if (P2Level.Text == "LOW")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO2, BackEnd.CT210_constants.IO_STATE.HIGH);
                                P2Level.Text = "HIGH";
                            }
                            else if (P2Level.Text == "HIGH")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO2, BackEnd.CT210_constants.IO_STATE.LOW);
                                P2Level.Text = "LOW";
                            }
                            else if(P2Level.Text == "" || P2Level.Text == "ERROR")
                            {
                                MessageBox.Show("No initial level read yet, click Read IO's");
                            }

                            break;
                        }
                        case("4"):
                        {
                            // IO4 follows the same rules as IO2: output setup once per flag, then
                            // the opposite of the shown level.
                            if(!Pin4configured)
                            {
                                _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO4, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                                Pin4configured = true;
                            }
                            if(P4Level.Text == "LOW")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO4, BackEnd.CT210_constants.IO_STATE.HIGH);
                                P4Level.Text = "HIGH";
                            }
                            else if(P4Level.Text == "HIGH")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO4, BackEnd.CT210_constants.IO_STATE.LOW);
                                P4Level.Text = "LOW";
                            }
                            else if (P4Level.Text == "" || P4Level.Text == "ERROR")
                            {
                                MessageBox.Show("No initial level read yet, click Read IO's");
                            }

                            break;
                        }
                        case("6"):
                        {
                            // IO6 follows the same rules as IO2.
                            if(!Pin6configured)
                            {
                                _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO6, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                                Pin6configured = true;
                            }
                            if(P6Level.Text == "LOW")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO6, BackEnd.CT210_constants.IO_STATE.HIGH);
                                P6Level.Text = "HIGH";
                            }
                            else if (P6Level.Text == "HIGH")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO6, BackEnd.CT210_constants.IO_STATE.LOW);
                                P6Level.Text = "LOW";
                            }
                            else if (P6Level.Text == "" || P6Level.Text == "ERROR")
                            {
                                MessageBox.Show("No initial level read yet, click Read IO's");
                            }
                            break;
                        }
                        case("8"):
                        {
                            // IO8 follows the same rules as IO2.
                            if(!Pin8configured)
                            {
                                _ = devWrap.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO8, (BackEnd.DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                                Pin8configured = true;
                            }
                            if(P8Level.Text == "LOW")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO8, BackEnd.CT210_constants.IO_STATE.HIGH);
                                P8Level.Text = "HIGH";
                            }
                            else if(P8Level.Text == "HIGH")
                            {
                                _ = devWrap.WriteIO(BackEnd.CT210_constants.IO_NR.IO8, BackEnd.CT210_constants.IO_STATE.LOW);
                                P8Level.Text = "LOW";
                            }
                            else if (P8Level.Text == "" || P8Level.Text == "ERROR")
                            {
                                MessageBox.Show("No initial level read yet, click Read IO's");
                            }
                            break;
                        }

                    // Any other pin suffix ends the handler without touching the device.
                    default:
                        return;
                }


            }

        }

        /// <summary>
        /// Shows the NoRDY panel only while the no-ready option is selected; it ignores which
        /// control raised the event and looks only at NoReadyOption.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NoReadyOption.IsSelected)
            {
                NoRDYStack.Visibility = Visibility.Visible;
            }
            else
            {
                NoRDYStack.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The adapter in device slot 1, or null once the user has been told that no CT tool is
        /// connected.
        /// </summary>
        private static BackEnd.DeviceWrapper ConnectedTool()
        {
            BackEnd.DeviceWrapper devWrap = BackEnd.DeviceDictionary.GetDevDict(1);
            if (devWrap == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return devWrap;
        }

        /// <summary>
        /// Sends raw bytes typed as comma-separated hex, so "A0,01" becomes 0xA0 then 0x01. The
        /// whole text is parsed before anything is sent, so one bad value sends nothing.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper devWrap = ConnectedTool();
            if (devWrap == null)
            {
                return;
            }


            List<byte> customctcommand = new List<byte>();

            try
            {
                foreach (string val in ((CustomCTText.Text).Split(',')).ToList())
                {
                    // As with the other hex parses, a value above FF keeps only its low byte:
                    // "1FF" adds 0xFF.
                    customctcommand.Add((byte)Convert.ToInt32(val, 16));
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Custom command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            devWrap.CustomCTCommand(customctcommand);
        }


        /// <summary>
        /// Applies the DS200 panel in this order: supply voltage, peripheral bus, ready interrupt,
        /// the awaited device setup, and finally the GPIO8 frequency. Each radio group is turned
        /// into a model value by separate checks, so a group with nothing selected keeps the
        /// model's earlier value and a later selected option would overwrite an earlier one.
        /// </summary>
        private async void SetupDS200Button_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }

            // Only 1.8 V and 3.3 V are offered; the chosen value is stored on the model and then
            // sent.
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_Voltage_1_8V_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_Voltage = 1.8;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_Voltage_3_3V_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_Voltage = 3.3;
            }

            DS.SetDUTVoltage(CTManagerModule.CTManagerModel.ctManModel.DS200_Voltage);

            if (CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed_Standard_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed = BackEnd.DS200_constants.BUS_SPEED.STANDARD;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed_Fast_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed = BackEnd.DS200_constants.BUS_SPEED.FAST;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed_FastPlus_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed = BackEnd.DS200_constants.BUS_SPEED.FAST_PLUS;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed_FastPlusPlus_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed = BackEnd.DS200_constants.BUS_SPEED.FAST_PLUS_PLUS;
            }

            // The SPI settings come straight from the model; no control bound in this view's
            // constructor sets them.
            DS.SetupPeripheral(CTManagerModule.CTManagerModel.ctManModel.DS200_BusSpeed, CTManagerModule.CTManagerModel.ctManModel.DS200SPIMode, CTManagerModule.CTManagerModel.ctManModel.DS200SPIBitOrder, CTManagerModule.CTManagerModel.ctManModel.DS200SPIFreq, CTManagerModule.CTManagerModel.ctManModel.IsSPI);

            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ReadyActive_Low_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_InterruptState = BackEnd.DS200_constants.INTERRUPT_STATE_SELECT.ACTIVE_LOW;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ReadyActive_High_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_InterruptState = BackEnd.DS200_constants.INTERRUPT_STATE_SELECT.ACTIVE_HIGH;
            }

            // The ready interrupt uses the ready IO from the bound up-down, the same IO later
            // passed to SetupDevice.
            DS.SetInterrupt(BackEnd.DS200_constants.INTERRUPT_TYPES.DEVICE_READY_INTERRUPT, CTManagerModule.CTManagerModel.ctManModel.DS200_InterruptState, CTManagerModule.CTManagerModel.ctManModel.DS200_ReadyIO);

            // The polling checkbox decides between POLLING_ON and POLLING_OFF on every click, so
            // unlike the radio groups this value is always rewritten.
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_Polling_Enabled)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_PollingState = BackEnd.DS200_constants.DEVICE_POLLING_STATE.POLLING_ON;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_PollingState = BackEnd.DS200_constants.DEVICE_POLLING_STATE.POLLING_OFF;
            }

            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms_Disable_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms = BackEnd.DS200_constants.FORCE_COMMS.DISABLE;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms_Start_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms = BackEnd.DS200_constants.FORCE_COMMS.START;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms_End_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms = BackEnd.DS200_constants.FORCE_COMMS.END;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms_StartEnd_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms = BackEnd.DS200_constants.FORCE_COMMS.START_END;
            }
            if (CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms_Stretch_Selected)
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms = BackEnd.DS200_constants.FORCE_COMMS.STRETCH;
            }

            // SetGPIO8Freq below runs only after this awaited setup has completed.
            await DS.SetupDevice(CTManagerModule.CTManagerModel.ctManModel.DS200_PollingState, CTManagerModule.CTManagerModel.ctManModel.DS200_PollingInterval,
                                CTManagerModule.CTManagerModel.ctManModel.DS200PeriphType, CTManagerModule.CTManagerModel.ctManModel.DS200PeriphSelect,
                                CTManagerModule.CTManagerModel.ctManModel.DS200_ReadyIO, CTManagerModule.CTManagerModel.ctManModel.DS200_I2CAddress,
                                CTManagerModule.CTManagerModel.ctManModel.DS200_ForceComms, 0, CTManagerModule.CTManagerModel.ctManModel.DS200SPIChipSelectIO,
                                CTManagerModule.CTManagerModel.ctManModel.DS200SPIChipSelectActive, CTManagerModule.CTManagerModel.ctManModel.DS200SPIPollingMode,
                                CTManagerModule.CTManagerModel.ctManModel.DS200SPIAugmentFunc, CTManagerModule.CTManagerModel.ctManModel.DS200SPIAugmentParms,
                                CTManagerModule.CTManagerModel.ctManModel.IsAugmentSPI);

            CTManagerModule.CTManagerModel.ctManModel.SetGPIO8Freq(DS);

        }

        /// <summary>
        /// Resends the ready interrupt with the stored DS200_InterruptState, which in this view
        /// only SetupDS200Button_Click updates from the radio options; a change of option reaches
        /// this button only after that setup has been run.
        /// </summary>
        private void InterruptButton_Click(object sender, RoutedEventArgs e)
        {

            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }

            DS.SetInterrupt(BackEnd.DS200_constants.INTERRUPT_TYPES.DEVICE_READY_INTERRUPT, CTManagerModule.CTManagerModel.ctManModel.DS200_InterruptState, CTManagerModule.CTManagerModel.ctManModel.DS200_ReadyIO);
        }

        private void DS200PowerOn_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }
            DS.PowerOn();
        }

        private void DS200PowerOff_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }
            DS.PowerOff();
        }

        /// <summary>
        /// Applies the stored refresh rates to the trackpad and slider timers and to the timers of
        /// every bar, scope, XY, text and events model present at the time of the click. Rates are
        /// milliseconds, so 50 gives a 50 ms interval; models created later are not touched here.
        /// </summary>
        private void ApplyRefreshRatesButton_Click(object sender, RoutedEventArgs e)
        {
            TrackpadModule.TrackpadModel.trackpadModel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.TrackpadRefreshRate);
            SliderModule.SliderModel.sliderModel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.SliderRefreshRate);
            
            foreach (BarModule.BarModel barmodel in BarModule.BarModule1.barModels)
            {
                barmodel.dt_BarValues.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.BarRefreshRate);
                // The events refresh rate drives both bar event timers as well as the events
                // module timers below.
                barmodel.dt3_BarEventsSingle.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
                barmodel.dt2_BarEventsMultiple.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
            }
            
            foreach (ScopeModule.ScopeModel scopemodel in ScopeModule.ScopeModule1.scopeModels)
            {
                scopemodel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.ScopeRefreshRate);
            }
            foreach(XYModule.XYModel xymodel in XYModule.XYModule.XYModels)
            {
                xymodel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.XYRefreshRate);
            }
            foreach(TextModule.TextModel textmodel in TextModule.TextModule1.TextModels)
            {
                textmodel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.TextModuleRefreshRate);
            }
            foreach(EventsModule.EventsModel eventmodel in EventsModule.EventsModule1.EventsModels)
            {
                eventmodel.dt_Events.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
            }
        }

        /// <summary>
        /// Stops and restarts streaming only while the current IC is streaming; otherwise the click
        /// has no effect. It takes slot 1 directly rather than through ConnectedTool.
        /// </summary>
        private void SetIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            if (CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                BackEnd.DeviceWrapper DS = BackEnd.DeviceDictionary.GetDevDict(1);
                DS.StopStreaming();
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The button's caption doubles as the state: "Log" turns the wrapper's RPiLogging on and
        /// changes the caption, "Stop Logging" turns it off. Any other caption leaves both
        /// unchanged.
        /// </summary>
        private void LogRPiButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }
            if(LogRPiButton.Content.ToString() == "Log")
            {
                DS.raspberryPiPicoW.RPiLogging = true;
                LogRPiButton.Content = "Stop Logging";
            }
            else if(LogRPiButton.Content.ToString() == "Stop Logging")
            {
                DS.raspberryPiPicoW.RPiLogging = false;
                LogRPiButton.Content = "Log";
            }
        }

        private void OpenErrorLogButton_Click(object sender, RoutedEventArgs e)
        {
            // The path is plain concatenation, so AppDataPath needs a trailing separator for the
            // file to sit inside that folder; a device named "A" gives AppDataPath +
            // "A_errorlog.txt".
            string errorLogPath = CommonModule.ICModel.CurrentIC.AppDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            if (File.Exists(errorLogPath))
            {
                try
                {
                    // Notepad is started on the file; a start failure shows its message instead of
                    // leaving the handler with an exception.
                    System.Diagnostics.Process.Start("notepad.exe", errorLogPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Errorlog not found");
            }
        }
        /// <summary>
        /// Same caption-as-state toggle as the logging button above, applied to the wrapper's
        /// DS200Logging flag.
        /// </summary>
        private void DS200LogButton_Click(object sender, RoutedEventArgs e)
        {
            BackEnd.DeviceWrapper DS = ConnectedTool();
            if (DS == null)
            {
                return;
            }
            if (DS200LogButton.Content.ToString() == "Log")
            {
                DS.ds200.DS200Logging = true;
                DS200LogButton.Content = "Stop Logging";
            }
            else if (DS200LogButton.Content.ToString() == "Stop Logging")
            {
                DS.ds200.DS200Logging = false;
                DS200LogButton.Content = "Log";
            }
        }

       

        /// <summary>
        /// This runs on every keystroke. Text that fails to parse is ignored and the model keeps
        /// the last valid address; for example, typing "4" then "44" stores 0x04 and then 0x44. For
        /// values above FF, only the low byte is kept. It goes through the text property, which
        /// does not write the box back, so the text being typed stays as typed.
        /// </summary>
        private void DS200I2CAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                CTManagerModule.CTManagerModel.ctManModel.DS200_I2CAddress_Text = DS200I2CAddress.Text;
            }
            catch
            {
            }
        }

        private void DS200ResetDefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            CTManagerModule.CTManagerModel.ctManModel.SetupDS200Manager();
        }

        /// <summary>Counts the periodic toggle loops started, so that only the newest one toggles.</summary>
        private int periodRun;

        /// <summary>
        /// Toggles one pin repeatedly while its checkbox stays checked, waiting the pin's period
        /// between toggles, and disables the other three period checkboxes while it runs.
        /// Unchecking enables all four again, and the loop ends when it next finds the box
        /// unchecked.
        /// </summary>
        private async void Pin_Period_Check_Click(object sender, RoutedEventArgs e)
        {
            // Trim removes any of the listed characters from both ends, not the substring; the
            // result is only tested for the digits 2, 4, 6 and 8, in that order.
            string pin = (sender as CheckBox).Name.Trim("_Check_Click".ToCharArray());
            int period = 0 ;

            

            bool ischecked = (sender as CheckBox).IsChecked.Value;

            if(ischecked == false)
            {
                PeriodToggle_2.IsEnabled = true;
                PeriodToggle_4.IsEnabled = true;
                PeriodToggle_6.IsEnabled = true;
                PeriodToggle_8.IsEnabled = true;
            }
            else
            {
                if (pin.Contains("2"))
                {
                    // The period is read once when the box is checked and used as milliseconds for
                    // Task.Delay; changing the up-down later does not alter a running loop.
                    period = (int)Pin2_Period.Value;
                    if (ischecked)
                    {
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("4"))
                {
                    period = (int)Pin4_Period.Value;
                    if (ischecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("6"))
                {
                    period = (int)Pin6_Period.Value;
                    if (ischecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("8"))
                {
                    period = (int)Pin8_Period.Value;
                    if (ischecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                    }
                }

                // Numbering each loop matters when the box is unchecked and checked again within
                // one period: the older loop would still find the box checked and would keep
                // toggling alongside the new one.
                int run = ++periodRun;
                while ((sender as CheckBox).IsChecked.Value)
                {
                    await System.Threading.Tasks.Task.Delay(period);
                    // A newer loop, started by checking the box again, takes over; this one stops untoggled.
                    if (run != periodRun) break;

                    // Each pass raises the pin's toggle click, so the toggle rules apply,
                    // including the one-time output setup and the check of the shown level.
                    if (pin.Contains("2"))
                    {
                        TogglePinButton_2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else if (pin.Contains("4"))
                    {
                        TogglePinButton_4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else if (pin.Contains("6"))
                    {
                        TogglePinButton_6.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                    else if (pin.Contains("8"))
                    {
                        TogglePinButton_8.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                }
            }    
        }

        private void OpenAppDataFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string folderPath = CommonModule.ICModel.CurrentIC.AppDataPath ;

            System.Diagnostics.Process.Start("explorer.exe", folderPath);
        }

        /// <summary>
        /// A new IO type invalidates the output setup, so the next toggle of IO2 configures the pin
        /// again; the three handlers below do the same for IO4, IO6 and IO8.
        /// </summary>
        private void ConfigureIO2Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Pin2configured = false;
        }

        private void ConfigureIO4Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Pin4configured = false;
        }

        private void ConfigureIO6Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Pin6configured = false;
        }

        private void ConfigureIO8Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Pin8configured = false;
        }

        /// <summary>
        /// Hides the CT settings and custom command tabs when the IC has no document or no
        /// /IC/CTSettings node; through ?. a missing document counts as a missing node.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(CommonModule.ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/CTSettings") == null)
            {
                CTSettingsTab.Visibility = Visibility.Collapsed;
                CustomCTCommandTab.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Each EEPROM handler disables all five EEPROM buttons, awaits 100 ms so the dispatcher
        /// can draw the disabled state before the work runs on the UI thread, then enables them
        /// again, including on its early returns.
        /// </summary>
        private async void RefreshLiveICButton_Click(object sender, RoutedEventArgs e)
        {
            DisableAllEEPROMButtons();
            await System.Threading.Tasks.Task.Delay(100);

            // CurrentDeviceVersion stays null until comms with the live IC have taken place;
            // without it there is nothing to refresh from.
            if(CommonModule.ICModel.CurrentIC.CurrentDeviceVersion == null)
            {
                System.Windows.MessageBox.Show("Have not done comms with live IC, 'Start Streaming' first.", "Error", MessageBoxButton.OK);
                EnableAllEEPROMButtons();
                return;
            }

            EngineeringSettingsModel.engineeringSettingsModel.RefreshDisplayFromLiveData();
            
            EnableAllEEPROMButtons();
        }

        private async void LoadFromEEPROMButton_Click(object sender, RoutedEventArgs e)
        {
            DisableAllEEPROMButtons();
            await System.Threading.Tasks.Task.Delay(100);

            // Presence is cached in IsEEPROMPresentBool: the EEPROM is probed only while the flag
            // is false, and once a probe succeeds later clicks skip the probe.
            if(!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
            {
                CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool = CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresent();
                if(!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
                {
                    System.Windows.MessageBox.Show("Could not do comms with EEPROM.", "Error", MessageBoxButton.OK);
                    EnableAllEEPROMButtons();
                    return;
                }
            }

            EngineeringSettingsModel.engineeringSettingsModel.LoadFromEEPROM();
            
            EnableAllEEPROMButtons();
        }

        private async void ExportICToEEPROMButton_Click(object sender, RoutedEventArgs e)
        {
            DisableAllEEPROMButtons();
            await System.Threading.Tasks.Task.Delay(100);

            // Same cached presence check as the load handler.
            if (!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
            {
                CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool = CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresent();
                if (!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
                {
                    System.Windows.MessageBox.Show("Could not do comms with EEPROM.", "Error", MessageBoxButton.OK);
                    EnableAllEEPROMButtons();
                    return;
                }
            }

            EngineeringSettingsModel.engineeringSettingsModel.ExportICToEEPROM();

            //Update Loaded:
            EngineeringSettingsModel.engineeringSettingsModel.LoadFromEEPROM();

            EnableAllEEPROMButtons();
        }

        /// <summary>
        /// The custom bytes are handed to the model as the edit box's text; unlike the load, export
        /// and clear handlers, this one does not check for the EEPROM first.
        /// </summary>
        private async void UpdateCustomBytesButton_Click(object sender, RoutedEventArgs e)
        {
            DisableAllEEPROMButtons();
            await System.Threading.Tasks.Task.Delay(100);

            EngineeringSettingsModel.engineeringSettingsModel.UpdateCustomBytes(CustomBytesEditString.Text);

            EnableAllEEPROMButtons();
        }

        /// <summary>
        /// Fills the EEPROM with 0xFF in page-aligned writes, then probes again and refreshes the
        /// EEPROM state.
        /// </summary>
        private async void ClearEEPROMButton_Click(object sender, RoutedEventArgs e)
        {
            DisableAllEEPROMButtons();
            await System.Threading.Tasks.Task.Delay(100);

            if (!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
            {
                CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool = CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresent();
                if (!CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresentBool)
                {
                    System.Windows.MessageBox.Show("Could not do comms with EEPROM.", "Error", MessageBoxButton.OK);
                    EnableAllEEPROMButtons();
                    return;
                }
            }

            // 1024 bytes of 0xFF, written by the loop below from address 0.
            byte[] dataToWriteToEEPROM = Enumerable.Repeat((byte)0xFF, 1024).ToArray();

            BackEnd.DeviceWrapper DS = BackEnd.DeviceDictionary.GetDevDict(1);
            // IO4 is set as a GPIO output and driven low on the DS200, and 10 ms pass before the
            // first write.
            DS.ds200.ConfigureIO(BackEnd.CT210_constants.IO_NR.IO4, BackEnd.DS200_constants.IO_CONFIG_TYPE.GPIO, BackEnd.DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
            DS.ds200.WriteIO(BackEnd.CT210_constants.IO_NR.IO4, BackEnd.CT210_constants.IO_STATE.LOW);
            await System.Threading.Tasks.Task.Delay(10);
            int address = 0; // EEPROM start address
            int pageSize = 64;
            int totalBytes = dataToWriteToEEPROM.Length;
            int offset = 0;

            while (offset < totalBytes)
            {
                // A write never crosses a 64-byte page: starting at address 0, each pass writes 64
                // bytes, so 1024 bytes take 16 writes. A start of 70 would give pageOffset 6 and a
                // 58-byte first write.
                int pageOffset = address % pageSize;
                int writeLength = Math.Min(pageSize - pageOffset, totalBytes - offset);

                // The address goes first, high byte then low: address 64 gives 0x00, 0x40, and the
                // 66-byte buffer holds those two bytes followed by the page data.
                byte[] addressBytes = new byte[] { (byte)((address >> 8) & 0xFF), (byte)(address & 0xFF) };
                byte[] pageData = new byte[writeLength];
                Array.Copy(dataToWriteToEEPROM, offset, pageData, 0, writeLength);

                byte[] writeBuffer = new byte[addressBytes.Length + pageData.Length];
                Array.Copy(addressBytes, 0, writeBuffer, 0, 2);
                Array.Copy(pageData, 0, writeBuffer, 2, pageData.Length);

                // Each page goes out with 16-bit addressing to the EEPROM I2C address from the
                // model; the result is discarded.
                _ = DS.ds200.CommsWrite_EEPROM(0, writeBuffer, false, "16bit", CTManagerModule.CTManagerModel.ctManModel.EEPROMI2CAddress_Byte);

                address += writeLength;
                offset += writeLength;

                // 10 ms pass after each page before the next one is sent.
                await System.Threading.Tasks.Task.Delay(10); // Optional: small delay
            }

            // After clearing, the EEPROM is probed again, and IsEEPROMInitiated runs only when it
            // still answers.
            if (CTManagerModule.CTManagerModel.ctManModel.IsEEPROMPresent())
            {
                CTManagerModule.CTManagerModel.ctManModel.IsEEPROMInitiated();
            }
            EnableAllEEPROMButtons();
        }

        /// <summary>
        /// Runs for each EEPROMStatus published, so it can be called outside any click; it only
        /// sets the view model's status text and colour.
        /// </summary>
        public void UpdateStatus(CommonModule.EEPROMStatus status)
        {
            EngineeringSettingsModel.engineeringSettingsModel.EEPROMStatus = status.StatusText;
            EngineeringSettingsModel.engineeringSettingsModel.EEPROMStatusColor = status.StatusColor;
        }

        /// <summary>
        /// Disabling all five buttons keeps a second EEPROM operation from being started while one
        /// is running; EnableAllEEPROMButtons undoes it.
        /// </summary>
        public void DisableAllEEPROMButtons()
        {
            RefreshLiveICButton.IsEnabled = false;
            LoadFromEEPROMButton.IsEnabled = false;
            ExportICToEEPROMButton.IsEnabled = false;
            UpdateCustomBytesButton.IsEnabled = false;
            ClearEEPROMButton.IsEnabled = false;
        }

        public void EnableAllEEPROMButtons()
        {
            RefreshLiveICButton.IsEnabled = true;
            LoadFromEEPROMButton.IsEnabled = true;
            ExportICToEEPROMButton.IsEnabled = true;
            UpdateCustomBytesButton.IsEnabled = true;
            ClearEEPROMButton.IsEnabled = true;
        }
    }
}
