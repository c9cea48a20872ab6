/*
 * Backs an engineering settings panel that drives the tool registered as device 1 in
 * DeviceDictionary and edits settings kept on shared static models such as
 * CTManagerModel.ctManModel, ICModel.CurrentIC, EngineeringSettingsModel.engineeringSettingsModel
 * and TreeSettingsModel.treeModel. The constructor binds most inputs straight onto those models,
 * so the handlers mostly read model values rather than controls. A typical device handler copies
 * the selected options into both the model and the device wrapper, then sends one configuration
 * call. The indirect read and write handlers pause streaming first when the IC asks for it and
 * restart it at the end through ReStartStreamingClass. IO pin reads, single toggles and the
 * periodic toggle loop share the per-pin configured flags and the level labels, so Read IOs must
 * run before a pin can be toggled.
 */
using BackEnd;
using CommonModule;
using CTManagerModule;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TrackpadModule;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {
        /// <summary>
        /// Each flag is set once Toggle_IO_Click has configured that pin as an output, so later
        /// toggles skip the ConfigureIO call. ReadIOsButton_Click and the pin's ConfigureIO combo
        /// clear it, which forces the next toggle to configure the pin again.
        /// </summary>
        bool Pin2configured = false;
        bool Pin4configured = false;
        bool Pin6configured = false;
        bool Pin8configured = false;

        public EngineeringSettingsView()
        {
            // InitializeComponent creates the named controls, so it must run before any of the
            // BindData calls below use them.
            InitializeComponent();

            // Bind all controls to properties (bind to view model)
            CommonFunctions.BindData(CTManagerModel.ctManModel, VoltageUpDown, "VariableVoltage", DoubleUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PollingWindowUpDown, "PollingWindow", IntegerUpDown.ValueProperty);
            // Each speed, RDY and pull-up choice is bound to its own boolean, so the model holds
            // one flag per option. The set and reconfigure handlers below test these flags, or the
            // matching IsSelected states, to decide which value to send.
            CommonFunctions.BindData(CTManagerModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, NoReadyOption, "NoRDY", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin6, "RDYPin6", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin8, "RDYPin8", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin10, "RDYPin10", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CPollingCheck, "I2CPollingEnabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CAddressText, "I2CAddressText", TextBox.TextProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200I2CAddress, "DS200_I2CAddress_Text", TextBox.TextProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200_Voltage_1_8V, "DS200_Voltage_1_8V_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200_Voltage_3_3V, "DS200_Voltage_3_3V_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ReadyIO, "DS200_ReadyIO", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_Standard, "DS200_BusSpeed_Standard_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_Fast, "DS200_BusSpeed_Fast_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_FastPlus, "DS200_BusSpeed_FastPlus_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_FastPlusPlus, "DS200_BusSpeed_FastPlusPlus_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ReadyActive_Low, "DS200_ReadyActive_Low_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel,DS200ReadyActive_High, "DS200_ReadyActive_High_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200PollingModeCheckBox, "DS200_Polling_Enabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200PollingInterval, "DS200_PollingInterval", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Disable, "DS200_ForceComms_Disable_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Start, "DS200_ForceComms_Start_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_End, "DS200_ForceComms_End_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_StartEnd, "DS200_ForceComms_StartEnd_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Stretch, "DS200_ForceComms_Stretch_Selected", ComboBoxItem.IsSelectedProperty);
            // From here on the binding source is ICModel.CurrentIC rather than the tool manager
            // model. The refresh rates are applied by Button_Click_1, the report interval comes
            // into play in SetIntervalButton_Click, and the stop-streaming flag is read by the
            // indirect handlers.
            CommonFunctions.BindData(ICModel.CurrentIC, BarRefreshRate, "BarRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, ScopeRefreshRate, "ScopeRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, EventsRefreshRate, "EventsRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TextModuleRefreshRate, "TextModuleRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TrackpadRefreshRate, "TrackpadRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, XYRefreshRate, "XYRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, SliderRefreshRate, "SliderRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, KeyScanRefreshRate, "KeyScanRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, ReportIntervalUpDown, "ReportInterval_ms", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, StopStreamingCommsCheck, "DoStopStreamingDuringComms", CheckBox.IsCheckedProperty);
        }


        /// <summary>
        /// Reading and writing the settings is left to the engineering settings model.
        /// ValueSizeRadioButton_Click also reaches this handler by raising ReadButton's Click
        /// event.
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.ReadButtonClick();
        }
        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.WriteButtonClick();
        }

        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            // The IC description XML supplies the indirect access registers as attributes written
            // with an 'x' prefix, for example "0x3A"; the text after the 'x' is used as the hex
            // register address.
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            byte valueAddress;
            // A missing node or attribute, a value with no 'x' in it, or a remainder that isn't
            // hex all throw inside this try. Each of them ends in the same "Error in XML" message
            // before anything is sent.
            try
            {
                // This parse only checks that IndirectAddress holds valid hex. Its result is
                // discarded, and the attribute text itself is reused for the write in the
                // RAM-window-hidden branch.
                Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                // For example, IndirectData "0x3A" splits to "3A" and parses to 58. The cast to
                // byte keeps only the low eight bits.
                valueAddress = (byte)Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte value;
            try
            {
                // The user's indirect address is held as hex text on the model, so "1F" gives 31.
                // Text that isn't hex stops the read with a message before the tool is touched.
                value = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Device 1 is looked up on every click rather than kept in a field, so a tool
            // connected after the view was built is still found.
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Streaming is paused only when the IC asks for it and a stream is active. The same
            // two checks guard each restart below, so a restart happens only where a pause did.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                device.StopStreaming();
            }
            // Any pending transaction is terminated first. Then the IndirectData register address
            // is written with an empty payload, before the address and read steps.
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.TERMINATE_COMMS);
            device.CommsWrite_8bit(valueAddress, new byte[] { });
            List<byte> readData = new List<byte> { };
            // When the RAM window is collapsed, the user address goes to the XML IndirectAddress
            // register. A repeated start then reads one byte from register "F1" using the 8-bit
            // address call.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                device.CommsWrite(node.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { value });

                device.StopBitControl(CT210_constants.STOPBIT_CONTROL.Repeated_START_BIT);
                readData = device.I2CRead("F1", 1).ToList();
            }
            else
            {
                // The window register is 240 plus the window number, formatted as at least two hex
                // digits. Window 1 gives 241, which is "F1", and window 15 gives "FF".
                string IndirectRead = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                device.CommsWrite(IndirectRead, new byte[] { value });
                device.StopBitControl(CT210_constants.STOPBIT_CONTROL.Repeated_START_BIT);
                // The 16-bit register address is the window register text followed by the user
                // address in two hex digits. For example, "F1" and 0x1F give "F11F".
                readData = device.I2CRead_16bitAddr(IndirectRead + value.ToString("X2"), 1).ToList();
                // This pair of response bytes is treated as a read timeout. The method reports it,
                // restarts streaming if it paused it, and returns without changing IndirectValue.
                if (readData[1] == 14 && readData[5] == 3)
                {
                    System.Windows.MessageBox.Show("I2C Read Time Out", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                    if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
                    {
                        ReStartStreamingClass.ReStartStreaming();
                    }
                    return;
                }
            }
            // Byte 4 of the response carries the value read. It is stored as two hex digits, so 10
            // becomes "0A", and the same text is what IndirectWriteButton_Click later parses.
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = readData[4].ToString("X2");
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Writes a value to an indirect register in two steps. The address byte goes to an address
        /// register, and after a repeated start the data byte goes to the XML IndirectData
        /// register.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same XML source and validation as the indirect read. Here both parse
            // results are discarded, and the attribute texts are passed to CommsWrite as register
            // addresses.
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");

            try
            {
                Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte IndirectAddress;
            try
            {
                // The address text is parsed the same way as in the read, so "1F" gives 31. A
                // failure shows its own message and nothing is sent.
                IndirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte Indirectdata;
            try
            {
                // The value comes from the same IndirectValue text that a read fills in. A read
                // followed by a write therefore sends back the value just read, unless the user
                // has edited it.
                Indirectdata = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // This uses the same pause condition as the read, and the matching restart is at the
            // end of the method.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                device.StopStreaming();
            }
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.TERMINATE_COMMS);
            // In RAM window mode the address byte goes to the window register, derived as 240 plus
            // the window number just as in the read. Otherwise it goes to the XML IndirectAddress
            // register.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                string IndirectRead = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                // In RAM window mode the user's indirect address is sent to the window register.
                device.CommsWrite(IndirectRead, new byte[] { IndirectAddress });
            }
            else
            {
                device.CommsWrite(node.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { IndirectAddress });
            }
            // The repeated start keeps the bus for the second write, which puts the data byte into
            // the IndirectData register named in the XML.
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.Repeated_START_BIT);
            device.CommsWrite(node.Attributes["IndirectData"].Value.Split('x')[1], new byte[] { Indirectdata });
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The model's Read16Bit and Read8Bit flags follow the radio buttons. The endian choice
        /// matters only for 16-bit values, so its panel is shown only then; if neither flag is set,
        /// the panel's visibility stays as it was.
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
            // Raising Click on ReadButton runs ReadButton_Click, so the values are read again with
            // the newly chosen size.
            ReadButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The display style and endian changes are applied by the engineering settings model
        /// itself; this view only forwards the click.
        /// </summary>
        private void DisplayStyleRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.DisplayStyleChange();
        }

        private void EndianRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.EndianChange();
        }

        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors the engineering model's flag onto the tool manager model. Each model
            // keeps its own copy, so both must be updated.
            if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp)
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
            }
        }
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            // This copies the current IC's stop-streaming flag into the tree settings model, so
            // that model follows the same choice.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            // The same flag is copied into three separate models, so each of them sees the new
            // wait-for-ack choice.
            if (EngineeringSettingsModel.engineeringSettingsModel.WaitForAckReset)
            {
                CTManagerModel.ctManModel.WaitForAckReset = true;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;
            }
            else
            {
                CTManagerModel.ctManModel.WaitForAckReset = false;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
            }
        }
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            // This copies the H-file writing choice into the tree settings model's own flag.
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
        /// Power on and power off act on device 1 directly, without pausing streaming and without
        /// touching any model.
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                CTdevice.PowerOn();
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                CTdevice.PowerOff();
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                // The cast does not check the number. Whatever ICType holds is sent to the tool as
                // an IC_TYPE value.
                CTdevice.SetICType((CT210_constants.IC_TYPE)CTManagerModel.ctManModel.ICType);
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                // The voltage is rounded to one decimal before sending, so 3.34 gives 3.3, and the
                // rounded value is also stored on the device wrapper. An empty box has no value,
                // and the cast to double throws.
                double Voltage = Math.Round((double)VoltageUpDown.Value, 1);
                CTdevice.SetDUTVoltage(Voltage);
                CTdevice.Voltage = Voltage;
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                // Each option is tested in turn. In a combo box only one is selected, so one
                // SetupComms call is made, and the model flag and device speed are updated only
                // after that tool call.
                if (SlowCommsSpeedOption.IsSelected)
                {
                    CTdevice.SetupComms(
                        (CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType,
                        CT210_constants.COMMS_SPEED.Slow);
                    CTManagerModel.ctManModel.CommsSpeed_Slow = true;
                    CTdevice.CommsSpeed = CT210_constants.COMMS_SPEED.Slow;
                }
                if (MediumCommsSpeedOption.IsSelected)
                {
                    CTdevice.SetupComms(
                        (CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType,
                        CT210_constants.COMMS_SPEED.Medium);
                    CTManagerModel.ctManModel.CommsSpeed_Medium = true;
                    CTdevice.CommsSpeed = CT210_constants.COMMS_SPEED.Medium;
                }
                if (FastCommsSpeedOption.IsSelected)
                {
                    CTdevice.SetupComms(
                        (CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType,
                        CT210_constants.COMMS_SPEED.Fast);
                    CTManagerModel.ctManModel.CommsSpeed_Fast = true;
                    CTdevice.CommsSpeed = CT210_constants.COMMS_SPEED.Fast;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This reconfigures I2C and event mode in order: collect the options, send ConfigI2C, stop
        /// streaming, send the event mode setup, then restart streaming if the IC is streaming.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice != null)
            {
                // The selected pull-up, RDY usage and RDY pin are copied to both the model flags
                // and the device wrapper. A group with nothing selected leaves the wrapper's
                // earlier value in place, and ConfigI2C then sends that value.
                if (PullUpsEnabledOption.IsSelected)
                {
                    CTManagerModel.ctManModel.PullUp_Enabled = true;
                    CTdevice.PullUp = CT210_constants.I2C_PULLUP.Enabled;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    CTManagerModel.ctManModel.PullUp_Disabled = true;
                    CTdevice.PullUp = CT210_constants.I2C_PULLUP.Disabled;
                }
                if (ReadyActiveHighOption.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYActiveHigh = true;
                    CTdevice.RDYUsage = CT210_constants.I2C_TYPE.Use_active_highRDY_communicate;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYActiveLow = true;
                    CTdevice.RDYUsage = CT210_constants.I2C_TYPE.Use_active_lowRDY_communicate;
                }
                if (NoReadyOption.IsSelected)
                {
                    CTManagerModel.ctManModel.NoRDY = true;
                    CTdevice.RDYUsage = CT210_constants.I2C_TYPE.No_RDY;
                }
                if (RDYPin6.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin6 = true;
                    CTdevice.RDYPin = CT210_constants.I2C_RDYPIN.Six;
                }
                if (RDYPin8.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin8 = true;
                    CTdevice.RDYPin = CT210_constants.I2C_RDYPIN.Eight;
                }
                if (RDYPin10.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin10 = true;
                    CTdevice.RDYPin = CT210_constants.I2C_RDYPIN.Ten;
                }
                // The address text is hex, so "44" gives 0x44, which is 68. The byte cast keeps
                // only the low eight bits, and the resulting device value is copied back to the
                // model.
                CTdevice.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                CTManagerModel.ctManModel.I2CAddress = CTdevice.I2C_ADDRESS;
                // The whole I2C configuration is sent in one call, using the wrapper's current RDY
                // usage, pull-up, address, RDY pin and polling setting. Stop bit, fast level
                // shifters, port number and address size are fixed here.
                CTdevice.ConfigI2C(CTdevice.RDYUsage,
                                   CTdevice.PullUp,
                                   CTdevice.I2C_ADDRESS,
                                   CTdevice.RDYPin,
                                   CT210_constants.I2C_STOP.NOT_INCLUDED,
                                   CTdevice.I2CPolling,
                                   CT210_constants.I2C_FASTLEVELSHIFTERS.NOT_INCLUDED,
                                   CT210_constants.I2C_PORTNUM.Zero,
                                   CT210_constants.I2C_ADDRSIZE.Eight_Bits);
                // The CTSettings node may carry event mode setup commands written out in full.
                // These replace the default event mode call, with one attribute for the no-RDY
                // case and one for the others.
                XmlNode settingsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
                // Streaming is stopped unconditionally before the event mode setup. It is
                // restarted afterwards only if the IC reports that it is streaming.
                CTdevice.StopStreaming();
                if (CTdevice.RDYUsage == CT210_constants.I2C_TYPE.No_RDY)
                {
                    // The ?. operator makes a missing attribute count as absent, so the default
                    // EventMode call is used instead.
                    if (settingsNode.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> CTCommand = new List<byte> { };
                        // The attribute text is a comma-separated list of hex bytes, so "0A,1F"
                        // gives 10 and 31. The bytes are sent together as one custom command.
                        foreach (var item in settingsNode.Attributes["CustomEventModeSetupNoRDY"].Value.Split(',').ToList())
                        {
                            CTCommand.Add((byte)Convert.ToInt32(item, 16));
                        }
                        CTdevice.CustomCTCommand(CTCommand);
                    }
                    else
                    {
                        // Without RDY, event mode is set up with 2 as the first argument and 1 as
                        // the last, plus the model's polling speed, duration and window.
                        CTdevice.EventMode(2, CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, 1);
                    }
                }
                else
                {
                    if (settingsNode.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> CTCommand = new List<byte> { };
                        foreach (var item in settingsNode.Attributes["CustomEventModeSetup"].Value.Split(',').ToList())
                        {
                            CTCommand.Add((byte)Convert.ToInt32(item, 16));
                        }
                        CTdevice.CustomCTCommand(CTCommand);
                    }
                    else
                    {
                        // Only this exact ICType and CommsType pair uses the force-comms event
                        // mode call. That call also passes the streaming enable, mode, ready use
                        // and force-comms window address.
                        if (CTManagerModel.ctManModel.ICType == 0x06 && CTManagerModel.ctManModel.CommsType == 0x09)
                        {
                            CTdevice.EventMode700_ForceComms(CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, CTManagerModel.ctManModel.StreamingEnable, CTManagerModel.ctManModel.Mode, CTManagerModel.ctManModel.UseReady, CTManagerModel.ctManModel.ForceCommsWindowAddress);
                        }
                        else
                        {
                            // Every other IC and comms pair with RDY in use gets the default event
                            // mode, with 1 as the first argument and 0 as the last.
                            CTdevice.EventMode(1, CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, 0);
                        }
                    }
                }

                if (ICModel.CurrentIC.IsStreaming)
                {
                    ReStartStreamingClass.ReStartStreaming();
                }
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ApplyStyleButton_Click(object sender, RoutedEventArgs e)
        {
            // Each style points the four shared colour keys at other colour resources. Anything
            // that looks up Color_1 to Color_4 dynamically picks up the new values.
            if (Style1.IsChecked == true)
            {
                System.Windows.Application.Current.Resources["Color_1"] = System.Windows.Application.Current.Resources["Color_ObvevoBlue"];
                System.Windows.Application.Current.Resources["Color_2"] = System.Windows.Application.Current.Resources["Color_ObvevoLightBlue"];
                System.Windows.Application.Current.Resources["Color_3"] = System.Windows.Application.Current.Resources["Color_ObvevoBlue"];
                System.Windows.Application.Current.Resources["Color_4"] = System.Windows.Application.Current.Resources["Color_ObvevoBlue"];
            }
            if (Style2.IsChecked == true)
            {
                System.Windows.Application.Current.Resources["Color_1"] = System.Windows.Application.Current.Resources["Color_DarkGrey"];
                System.Windows.Application.Current.Resources["Color_2"] = System.Windows.Application.Current.Resources["Color_LightGrey"];
                System.Windows.Application.Current.Resources["Color_3"] = System.Windows.Application.Current.Resources["Color_DarkGrey"];
                System.Windows.Application.Current.Resources["Color_4"] = System.Windows.Application.Current.Resources["Color_LightBlue"];
            }
            // GenerateEvents runs after either swap, and also when neither style is checked.
            CreateEventsClass.GenerateEvents();
        }

        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            // The tree model always takes the text, empty text included. The session copy is
            // written only for a non-empty prefix, so setting an empty prefix leaves the earlier
            // session prefix in place; only Clear sets the session value to null.
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text;
            if (HFilePrefixText.Text != "")
            {
                CurrentHFilePrefixText.Text = HFilePrefixText.Text;
                Session.thisSession.EngineeringSettings.HFilePrefix = HFilePrefixText.Text;
            }
            else
            {
                CurrentHFilePrefixText.Text = "-None-";
            }
        }

        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            // Clear resets the prefix in the tree model, the input box, the label and the session,
            // which Set with empty text does not do for the session.
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";
            Session.thisSession.EngineeringSettings.HFilePrefix = null;
        }

        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine + "Software where the same prefix is not defined will not be able to import the H-file."
                + Environment.NewLine + "Take note: Changes made to prefix will persist when GUI is closed and re-opened"
                ,"H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // int.Parse accepts only whole-number text such as "500". On failure the message
                // appears and the logging interval keeps its earlier value.
                LoggingModel.logModel.LoggingInterval = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch
            {
                MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // Both delay setters cast the up-down's nullable value to int, so an empty box throws
            // here instead of setting a delay.
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = (int)ATIDelayUpDown.Value;
        }
        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = (int)PowerOnDelayUpDown.Value;
        }

        /// <summary>
        /// Reads the four IO levels into their labels. These labels are the only record of pin
        /// state that Toggle_IO_Click uses.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                // Only tools whose type text contains "ds200", in any letter case, have their four
                // pins set as inputs first. Each pin uses its combo's selected index as the
                // IO_CONFIG_TYPE, and other tools are read as they are.
                if (device.TypeOfTool.ToLower().Contains("ds200"))
                {
                    device.ConfigureIO(CT210_constants.IO_NR.Pin2, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Input);
                    device.ConfigureIO(CT210_constants.IO_NR.Pin4, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Input);
                    device.ConfigureIO(CT210_constants.IO_NR.Pin6, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Input);
                    device.ConfigureIO(CT210_constants.IO_NR.Pin8, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Input);
                }
                // Each ReadIO response is checked the same way. If byte 1 equals NOT_OK the label
                // shows "ERROR"; otherwise byte 4 gives "LOW" or "HIGH", and any other byte 4
                // leaves the label unchanged.
                byte[] response = device.ReadIO(CT210_constants.IO_NR.Pin2);
                if (response[1] == (byte)CT210_constants.EVENTMODE_RESPONSE_CODES.NOT_OK)
                {
                    P2Level.Text = "ERROR";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_LOW)
                {
                    P2Level.Text = "LOW";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_HIGH)
                {
                    P2Level.Text = "HIGH";
                } 
                response = device.ReadIO(CT210_constants.IO_NR.Pin4);
                if(response[1] == (byte)CT210_constants.EVENTMODE_RESPONSE_CODES.NOT_OK)
                {
                    P4Level.Text = "ERROR";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_LOW)
                {
                    P4Level.Text = "LOW";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_HIGH)
                {
                    P4Level.Text = "HIGH";
                }
                response = device.ReadIO(CT210_constants.IO_NR.Pin6);
                if (response[1] == (byte)CT210_constants.EVENTMODE_RESPONSE_CODES.NOT_OK)
                {
                    P6Level.Text = "ERROR";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_LOW)
                {
                    P6Level.Text = "LOW";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_HIGH)
                {
                    P6Level.Text = "HIGH";
                }
                response = device.ReadIO(CT210_constants.IO_NR.Pin8);
                if (response[1] == (byte)CT210_constants.EVENTMODE_RESPONSE_CODES.NOT_OK)
                {
                    P8Level.Text = "ERROR";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_LOW)
                {
                    P8Level.Text = "LOW";
                }
                else if (response[4] == (byte)CT210_constants.IO_STATE.PIN_HIGH)
                {
                    P8Level.Text = "HIGH";
                }
            }
            // All four flags are cleared, even when no tool is connected. After a read may have
            // set the pins as inputs, the next toggle on each pin configures it as an output
            // again.
            Pin2configured = false;
            Pin4configured = false;
            Pin6configured = false;
            Pin8configured = false;
        }

        private void Toggle_IO_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                // The pin number is the text after the first underscore in the button name, so
                // "TogglePinButton_2" gives "2". A name yielding any other text matches no case,
                // and with no device nothing happens and no message is shown.
                string PinNo = (sender as Button).Name.Split('_')[1];
                switch (PinNo)
                {
                    case "2":
                        // The first toggle after a read or a combo change configures the pin as an
                        // output, using the combo's type. This happens before the label check, so
                        // even the read-first message path leaves the pin configured.
                        if (!Pin2configured)
                        {
                            device.ConfigureIO(CT210_constants.IO_NR.Pin2, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Output);
                            Pin2configured = true;
                        }
                        // The new level is chosen from the label text. "LOW" writes high and
                        // "HIGH" writes low, each updating the label to match; an empty or "ERROR"
                        // label asks for a read and writes nothing.
                        if (P2Level.Text == "LOW")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin2, CT210_constants.IO_STATE.PIN_HIGH);
                            P2Level.Text = "HIGH";
                        }
                        else if (P2Level.Text == "HIGH")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin2, CT210_constants.IO_STATE.PIN_LOW);
                            P2Level.Text = "LOW";
                        }
                        else if (P2Level.Text == "" || P2Level.Text == "ERROR")
                        {
                            System.Windows.MessageBox.Show("No initial level read yet, click Read IO's");
                        }
                        break;
                    case "4":
                        if (!Pin4configured)
                        {
                            device.ConfigureIO(CT210_constants.IO_NR.Pin4, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Output);
                            Pin4configured = true;
                        }
                        if (P4Level.Text == "LOW")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin4, CT210_constants.IO_STATE.PIN_HIGH);
                            P4Level.Text = "HIGH";
                        }
                        else if (P4Level.Text == "HIGH")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin4, CT210_constants.IO_STATE.PIN_LOW);
                            P4Level.Text = "LOW";
                        }
                        else if (P4Level.Text == "" || P4Level.Text == "ERROR")
                        {
                            System.Windows.MessageBox.Show("No initial level read yet, click Read IO's");
                        }
                        break;
                    case "6":
                        if (!Pin6configured)
                        {
                            device.ConfigureIO(CT210_constants.IO_NR.Pin6, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Output);
                            Pin6configured = true;
                        }
                        if (P6Level.Text == "LOW")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin6, CT210_constants.IO_STATE.PIN_HIGH);
                            P6Level.Text = "HIGH";
                        }
                        else if (P6Level.Text == "HIGH")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin6, CT210_constants.IO_STATE.PIN_LOW);
                            P6Level.Text = "LOW";
                        }
                        else if (P6Level.Text == "" || P6Level.Text == "ERROR")
                        {
                            System.Windows.MessageBox.Show("No initial level read yet, click Read IO's");
                        }
                        break;
                    case "8":
                        if (!Pin8configured)
                        {
                            device.ConfigureIO(CT210_constants.IO_NR.Pin8, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Output);
                            Pin8configured = true;
                        }
                        if (P8Level.Text == "LOW")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin8, CT210_constants.IO_STATE.PIN_HIGH);
                            P8Level.Text = "HIGH";
                        }
                        else if (P8Level.Text == "HIGH")
                        {
                            device.WriteIO(CT210_constants.IO_NR.Pin8, CT210_constants.IO_STATE.PIN_LOW);
                            P8Level.Text = "LOW";
                        }
                        else if (P8Level.Text == "" || P8Level.Text == "ERROR")
                        {
                            System.Windows.MessageBox.Show("No initial level read yet, click Read IO's");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The extra no-RDY settings are shown only while NoReadyOption is selected. Each selection
        /// change in the combo re-evaluates this.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(NoReadyOption.IsSelected)
            {
                NoRDYStack.Visibility = Visibility.Visible;
            }
            else
            {
                NoRDYStack.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The text is a comma-separated list of hex bytes, for example "0A,1F". An empty token, a
        /// non-hex token or no connected tool is reported, and nothing is sent.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper CTdevice = DeviceDictionary.GetDevDict(1);
            if (CTdevice == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            List<byte> CTCommand = new List<byte> { };
            try
            {
                // Convert.ToInt32 with base 16 also accepts a "0x" prefix, and the byte cast keeps
                // the low byte, so "1FF" is sent as 0xFF.
                foreach (var item in CustomCTText.Text.Split(',').ToList())
                {
                    CTCommand.Add((byte)Convert.ToInt32(item, 16));
                }
            }
            catch
            {
                MessageBox.Show("Custom command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            CTdevice.CustomCTCommand(CTCommand);
        }

        /// <summary>
        /// Resolves each DS200 option group from its bound flags and sends it at once, in order:
        /// voltage, I2C bus speed, interrupt, then device setup.
        /// </summary>
        private void SetupDS200Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Voltage
            if (CTManagerModel.ctManModel.DS200_Voltage_1_8V_Selected)
            {
                CTManagerModel.ctManModel.DS200_Voltage = 1.8;
            }
            if (CTManagerModel.ctManModel.DS200_Voltage_3_3V_Selected)
            {
                CTManagerModel.ctManModel.DS200_Voltage = 3.3;
            }
            device.SetDUTVoltage(CTManagerModel.ctManModel.DS200_Voltage);
            // Bus Speed
            if (CTManagerModel.ctManModel.DS200_BusSpeed_Standard_Selected)
            {
                CTManagerModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.Standard;
            }
            if (CTManagerModel.ctManModel.DS200_BusSpeed_Fast_Selected)
            {
                CTManagerModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.Fast;
            }
            if (CTManagerModel.ctManModel.DS200_BusSpeed_FastPlus_Selected)
            {
                CTManagerModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.FastPlus;
            }
            if (CTManagerModel.ctManModel.DS200_BusSpeed_FastPlusPlus_Selected)
            {
                CTManagerModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.FastPlusPlus;
            }
            device.SetupI2CPeripheral(CTManagerModel.ctManModel.DS200_BusSpeed);
            // Interrupt state
            if (CTManagerModel.ctManModel.DS200_ReadyActive_Low_Selected)
            {
                CTManagerModel.ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.ActiveLow;
            }

            if (CTManagerModel.ctManModel.DS200_ReadyActive_High_Selected)
            {
                CTManagerModel.ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.ActiveHigh;
            }
            // The interrupt uses the Comms type, the resolved active level and the ready IO number
            // from the bound up-down.
            device.SetInterrupt(DS200_constants.INTERRUPT_TYPES.Comms, CTManagerModel.ctManModel.DS200_InterruptState, CTManagerModel.ctManModel.DS200_ReadyIO);
            // ComDs200Data
            if (CTManagerModel.ctManModel.DS200_Polling_Enabled)
            {
                CTManagerModel.ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.Yes;
            }
            else
            {
                CTManagerModel.ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.No;
            }
            if (CTManagerModel.ctManModel.DS200_ForceComms_Disable_Selected)
            {
                CTManagerModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.Disable;
            }
            if (CTManagerModel.ctManModel.DS200_ForceComms_Start_Selected)
            {
                CTManagerModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.Start;
            }
            if (CTManagerModel.ctManModel.DS200_ForceComms_End_Selected)
            {
                CTManagerModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.End;
            }
            if (CTManagerModel.ctManModel.DS200_ForceComms_StartEnd_Selected)
            {
                CTManagerModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.StartEnd;
            }
            if (CTManagerModel.ctManModel.DS200_ForceComms_Stretch_Selected)
            {
                CTManagerModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.Stretch;
            }
            // The I2C address sent here is the one kept by DS200I2CAddress_TextChanged, which is
            // the last hex text that parsed.
            device.SetupDevice(CTManagerModel.ctManModel.DS200_PollingState,
                               CTManagerModel.ctManModel.DS200_PollingInterval,
                               CTManagerModel.ctManModel.DS200PeriphType,
                               CTManagerModel.ctManModel.DS200PeriphSelect,
                               CTManagerModel.ctManModel.DS200_ReadyIO,
                               (int)CTManagerModel.ctManModel.DS200_I2CAddress,
                               CTManagerModel.ctManModel.DS200_ForceComms,
                               0);
        }
        private void InterruptButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Only the interrupt is resent, using values stored on the model. In this view
            // DS200_InterruptState is assigned only in SetupDS200Button_Click, so a changed
            // active-level choice reaches the tool here only after a setup.
            device.SetInterrupt(DS200_constants.INTERRUPT_TYPES.Comms,
                                CTManagerModel.ctManModel.DS200_InterruptState,
                                CTManagerModel.ctManModel.DS200_ReadyIO);
        }

        private void DS200PowerOn_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            device.PowerOn();
        }
        private void DS200PowerOff_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            device.PowerOff();
        }
        /// <summary>
        /// Applies the IC's refresh rates, read as milliseconds, to the update timers of every
        /// module model, so a rate of 50 gives a 50 ms interval. The events rate drives both bar
        /// event timers and each events module timer.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.dt.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.TrackpadRefreshRate);
            SliderModule.SliderModel.sliderModel.dt.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.SliderRefreshRate);
            // Bar, scope, XY, text and events models are held in lists, so every instance of a
            // module type gets the same interval.
            foreach (BarModule.BarModel barModel in BarModule.BarModule1.barModels)
            {
                barModel.dt_BarValues.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.BarRefreshRate);
                barModel.dt3_BarEventsSingle.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.EventsRefreshRate);
                barModel.dt2_BarEventsMultiple.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.EventsRefreshRate);
            }
            foreach (ScopeModule.ScopeModel scopeModel in ScopeModule.ScopeModule1.scopeModels)
            {
                scopeModel.dt.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.ScopeRefreshRate);
            }
            foreach (XYModule.XYModel xYModel in XYModule.XYModule.XYModels)
            {
                xYModel.dt.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.XYRefreshRate);
            }
            foreach (TextModule.TextModel textModel in TextModule.TextModule1.TextModels)
            {
                textModel.dt.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.TextModuleRefreshRate);
            }
            foreach (EventsModule.EventsModel eventsModel in EventsModule.EventsModule1.EventsModels)
            {
                eventsModel.dt_Events.Interval = new TimeSpan(
                days: 0,
                hours: 0,
                minutes: 0,
                seconds: 0,
                milliseconds: ICModel.CurrentIC.EventsRefreshRate);

            }
        }

        private void SetIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            // This acts only while streaming: it stops the stream on device 1 and starts it again
            // through ReStartStreamingClass. When nothing is streaming, no call is made.
            if (ICModel.CurrentIC.IsStreaming)
            {
                DeviceWrapper device = DeviceDictionary.GetDevDict(1);
                device.StopStreaming();
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        private void LogRPiButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device1 = DeviceDictionary.GetDevDict(1);
            if (device1 == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The button's caption doubles as the logging state. "Log" turns logging on and
            // relabels the button, "Stop Logging" turns it off, and any other caption does
            // nothing.
            if (LogRPiButton.Content.ToString() == "Log")
            {
                device1.raspberryPiPicoW.RPiLogging = true;
                LogRPiButton.Content = "Stop Logging";
            }
            else if (LogRPiButton.Content.ToString() == "Stop Logging")
            {
                device1.raspberryPiPicoW.RPiLogging = false;
                LogRPiButton.Content = "Log";
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // The path is a plain string concatenation, so AppDataPath needs its trailing
            // separator for the file to be inside that folder. Notepad is started only if the file
            // exists, and a failure to start it is reported with its message.
            string filePath = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            if (File.Exists(filePath))
            {
                try
                {
                    Process.Start("notepad.exe", filePath);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("An error occurred: " + ex.Message);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Errorlog not found");
            }

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device1 = DeviceDictionary.GetDevDict(1);
            if (device1 == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // This uses the same caption-based switch as LogRPiButton_Click, applied to the ds200
            // logger on the same device.
            if (DS200LogButton.Content.ToString() == "Log")
            {
                device1.ds200.DS200Logging = true;
                DS200LogButton.Content = "Stop Logging";
            }
            else if (DS200LogButton.Content.ToString() == "Stop Logging")
            {
                device1.ds200.DS200Logging = false;
                DS200LogButton.Content = "Log";
            }
        }

        private void DS200I2CAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // This runs on every text change, so typing "4" then "44" stores 0x04 and then
                // 0x44. Text that doesn't parse, such as "" or "4G", is ignored.
                CTManagerModel.ctManModel.DS200_I2CAddress = (byte)Convert.ToInt32(DS200I2CAddress.Text, 16);
            }
            catch
            {
                //Don't do anything, the value will rever to previous value
            }
        }

        /// <summary>
        /// Resets the DS200 values held by the tool manager model; the bound controls show whatever
        /// the model then holds.
        /// </summary>
        private void DS200ResetDefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            CTManagerModel.ctManModel.SetupDS200Manager();
        }

        /// <summary>Counts the periodic toggle loops started, so that only the newest one toggles.</summary>
        private int periodRun;

        /// <summary>
        /// Starts or stops a loop that toggles one pin every period milliseconds by clicking that
        /// pin's toggle button, while the sending box stays checked.
        /// </summary>
        private async void Pin_Period_Check_Click(object sender, RoutedEventArgs e)
        {
            // Trim removes any of these characters from both ends of the box name; it does not
            // remove them as a word. The pin is then chosen by the first of 2, 4, 6 and 8 that the
            // remaining name contains.
            string pin = (sender as CheckBox).Name.Trim(new Char[] { '_', 'C', 'h', 'e', 'c', 'k','_', 'C', 'l', 'i', 'c', 'k' });
            int period = 0;
            bool check = (sender as CheckBox).IsChecked.Value;
            // Unchecking only re-enables all four boxes. The running loop sees the unchecked box
            // at its next loop test and ends.
            if (!check)
            {
                PeriodToggle_2.IsEnabled = true;
                PeriodToggle_4.IsEnabled = true;
                PeriodToggle_6.IsEnabled = true;
                PeriodToggle_8.IsEnabled = true;
                return;
            }
            // Checking one box disables the other three, so only one pin runs a periodic toggle at
            // a time. The period is read once here, in milliseconds.
            if (pin.Contains("2"))
            {
                period = (int)Pin2_Period.Value;
                if (check)
                {
                    PeriodToggle_4.IsEnabled = false; PeriodToggle_6.IsEnabled = false; PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("4"))
            {
                period = (int)Pin4_Period.Value;
                if (check)
                {
                    PeriodToggle_2.IsEnabled = false; PeriodToggle_6.IsEnabled = false; PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("6"))
            {
                period = (int)Pin6_Period.Value;
                if (check)
                {
                    PeriodToggle_2.IsEnabled = false; PeriodToggle_4.IsEnabled = false; PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("8"))
            {
                period = (int)Pin8_Period.Value;
                if (check)
                {
                    PeriodToggle_2.IsEnabled = false; PeriodToggle_4.IsEnabled = false; PeriodToggle_6.IsEnabled = false;
                }
            }
            // Taking a new run number makes any older loop still waiting in Task.Delay exit,
            // rather than toggling alongside this one.
            int run = ++periodRun;
            while ((sender as CheckBox).IsChecked.Value)
            {
                await Task.Delay(period);
                // A newer loop, started by checking the box again, takes over; this one stops untoggled.
                if (run != periodRun) break;
                // Yielding at Background priority lets pending input and rendering run before each
                // toggle, so the UI keeps responding even with a period of 0.
                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                // Each tick goes through the same handler as a manual click. A pin whose label is
                // still empty or "ERROR" therefore shows the read-first message on every tick.
                if (pin.Contains("2")) { TogglePinButton_2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
                else if (pin.Contains("4")) { TogglePinButton_4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
                else if (pin.Contains("6")) { TogglePinButton_6.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
                else if (pin.Contains("8")) { TogglePinButton_8.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string folderPath = ICModel.CurrentIC.AppDataPath;
            // Opens the IC's app data folder, the same folder that holds the error log, in
            // Explorer.
            Process.Start("explorer.exe", folderPath);
        }

        private void ConfigureIO2Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing a pin's configuration type clears that pin's flag, so the next toggle
            // reconfigures it as an output with the new type.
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
    }
}
