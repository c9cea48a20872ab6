/*
 * Drives a hardware tool device from an engineering settings panel and keeps several shared static
 * models in step with the panel's controls. The constructor binds controls to ctManModel and
 * ICModel.CurrentIC. The click handlers then read those models or the controls, fetch the device
 * wrapper from DeviceDictionary slot 1, show an error box when it is null, and issue device calls.
 * Register accesses can stop streaming first and restart it afterwards when
 * DoStopStreamingDuringComms and IsStreaming are both true. The eight pin fields are shared by the
 * IO read, the single toggle and the periodic toggle loop, which works by raising the toggle
 * buttons' Click events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BackEnd;
using BarModule;
using CommonModule;
using CTManagerModule;
using EventsModule;
using ScopeModule;
using System.Xml;
using Xceed.Wpf.Toolkit;
using TextModule;
using TrackpadModule;
using TreeSettingsModule;
using static ButtonsModule.ButtonsModel;
using static CTManagerModule.CTManagerModel;
using static GenericGUI.EngineeringSettingsModel;
using System.Windows.Threading;
using CommonModule;
using XYModule;
using Session = CommonModule.Session;
using HidSharp;
using SliderModule;
using System.Threading;
using System.IO;
using System.Diagnostics;
using Prism.Events;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {
        /// <summary>
        /// Per-pin flags recording whether ConfigureIO has been sent for that pin. Toggle_IO_Click
        /// sets a flag after the first configure and ReadIOsButton_Click clears all four, so the
        /// next toggle after a read sends the configuration again, taken from that pin's combo.
        /// </summary>
        bool Pin2configured = false;
        bool Pin4configured = false;
        bool Pin6configured = false;
        bool Pin8configured = false;
        /// <summary>
        /// Last level known for each pin. ReadIOsButton_Click sets it from a read, and
        /// Toggle_IO_Click sets it after each write. Together with the level label text, it decides
        /// which way the next toggle drives the pin.
        /// </summary>
        bool IsHighPin2 = false;
        bool IsHighPin4 = false;
        bool IsHighPin6 = false;
        bool IsHighPin8 = false;
        /// <summary>
        /// InitializeComponent has to run before the bindings, because it creates every named
        /// control they reference; calling BindData earlier would pass null controls.
        /// </summary>
        public EngineeringSettingsView()
        {
            InitializeComponent();

            // The first groups pair controls with properties of ctManModel by property name. The
            // names are plain strings, so renaming a model property without updating the string is
            // not caught at compile time.
            CommonFunctions.BindData(CTManagerModel.ctManModel, VoltageUpDown, "VariableVoltage", DoubleUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PollingWindowUpDown, "PollingWindow", IntegerUpDown.ValueProperty);

            // The three items of one combo each bind to their own flag. The set handlers later
            // test these IsSelected values one by one, so whichever item is selected decides the
            // speed that is sent.
            CommonFunctions.BindData(CTManagerModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", ComboBoxItem.IsSelectedProperty);

            // The ready-usage and ready-pin items follow the same pattern;
            // ReconfigureI2CButton_Click reads them and also writes the matching flags back to
            // true.
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, NoReadyOption, "NoRDY", ComboBoxItem.IsSelectedProperty);

            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin6, "RDYPin6", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin8, "RDYPin8", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin10, "RDYPin10", ComboBoxItem.IsSelectedProperty);


            // Pull-up items and the I2C address text feed ReconfigureI2CButton_Click. The address
            // text is hex, parsed with base 16, so "44" means 0x44 (68).
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CPollingCheck, "I2CPollingEnabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CAddressText, "I2CAddressText", TextBox.TextProperty);
            // The DS200 address text is also parsed on every edit by DS200I2CAddress_TextChanged,
            // which writes the byte into ctManModel.DS200_I2CAddress.
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200I2CAddress, "DS200_I2CAddress_Text", TextBox.TextProperty);


            // DS200 controls bind to selection flags and values that SetupDS200Button_Click turns
            // into enum settings before sending them to the tool.
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200_Voltage, "DS200_Voltage", DoubleUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ReadyIO, "DS200_ReadyIO", IntegerUpDown.ValueProperty);

            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_Standard, "DS200_BusSpeed_Standard_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_Fast, "DS200_BusSpeed_Fast_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_FastPlus, "DS200_BusSpeed_FastPlus_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200BusSpeed_FastPlusPlus, "DS200_BusSpeed_FastPlusPlus_Selected", ComboBoxItem.IsSelectedProperty);

            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ReadyActive_Low, "DS200_ReadyActive_Low_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ReadyActive_High, "DS200_ReadyActive_High_Selected", ComboBoxItem.IsSelectedProperty);

            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200PollingModeCheckBox, "DS200_Polling_Enabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200PollingInterval, "DS200_PollingInterval", IntegerUpDown.ValueProperty);

            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Disable, "DS200_ForceComms_Disable_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Start, "DS200_ForceComms_Start_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_End, "DS200_ForceComms_End_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_StartEnd, "DS200_ForceComms_StartEnd_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200ForceComms_Stretch, "DS200_ForceComms_Stretch_Selected", ComboBoxItem.IsSelectedProperty);

            // Per-module refresh rates in milliseconds bind to the current IC object. They reach
            // the modules' timers only when Button_Click_1 copies them over; editing a box alone
            // changes no timer.
            CommonFunctions.BindData(ICModel.CurrentIC, BarRefreshRate, "BarRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, ScopeRefreshRate, "ScopeRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, EventsRefreshRate, "EventsRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TextModuleRefreshRate, "TextModuleRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TrackpadRefreshRate, "TrackpadRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, XYRefreshRate, "XYRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, SliderRefreshRate, "SliderRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, KeyScanRefreshRate, "KeyScanRefreshRate", IntegerUpDown.ValueProperty);

            // DoStopStreamingDuringComms, bound here, is the flag the indirect read and write
            // handlers check before pausing and restarting streaming.
            CommonFunctions.BindData(ICModel.CurrentIC, ReportIntervalUpDown, "ReportInterval_ms", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, StopStreamingCommsCheck, "DoStopStreamingDuringComms", CheckBox.IsCheckedProperty);

        }

        /// <summary>
        /// All read logic lives in the settings model. ValueSizeRadioButton_Click also raises this
        /// button's Click to refresh after the size changes.
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {

            engineeringSettingsModel.ReadButtonClick();
        }

        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            engineeringSettingsModel.WriteButtonClick();
        }

        /// <summary>
        /// Reads one byte through an indirect register pair. The target address comes from the
        /// model as hex and the register names come from the IC XML. The address is written to a
        /// pointer register, then one byte is read and its value shown as hex in the model. Two
        /// paths are chosen by RAM window visibility: a fixed register read, or a 16-bit address
        /// built from the window number.
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Absolute XPath into the IC document. If the node is missing, indNode is null and the
            // attribute access inside the next try throws, so the user sees "Error in XML" rather
            // than a crash.
            XmlNode indNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            byte indirectReadSize = 0;


            // Attribute values are expected as "0x.." text. Split('x')[1] takes the part after the
            // first x, so "0x1F" gives "1F" (31). A value with no x makes index 1 throw, which is
            // caught here.
            try
            {
                // Only checks that the address attribute parses as hex; a bad value jumps to the
                // catch before any device traffic.
                Convert.ToInt32(indNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                // The data attribute is parsed and cast to byte, so "0x0A" gives 10, and a larger
                // value keeps only its low byte (0x1FF gives 0xFF). It is passed to
                // CommsWrite_8bit below.
                indirectReadSize = (byte)Convert.ToInt32(indNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte indAdress;
            try
            {
                // Parses the typed address with base 16, which also accepts a leading "0x". The
                // cast keeps the low byte, so "1FF" becomes 0xFF. Empty or non-hex text throws
                // into the catch; a null string converts to 0 without error.
                indAdress = (byte)Convert.ToInt32(engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // Slot 1 holds the one tool that every handler in this panel talks to; null means no
            // tool is connected.
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Streaming is paused only when the user asked for it and it is running. Each exit
            // path below restarts it under the same test, so the streaming state is left as it was
            // found.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ICInfo.StopStreaming();
            }

            // Stop-bit control is set to continuous for the writes that set up the access and
            // switched to STOP just before the final transfer of the sequence.
            ICInfo.StopBitControl(CT210_constants.STOPBIT_CONTROL.CONTINUOUS);

            // Sends an 8-bit write carrying the size parsed from the XML data attribute and an
            // empty payload, before the address is written.
            ICInfo.CommsWrite_8bit(indirectReadSize, new byte[0]);

            List<byte> indirectReadBuffer = new List<byte>();
            // Collapsed window means the fixed pointer register from the XML is used. Visible
            // window means a register derived from the window number is used, together with a
            // 16-bit read address.
            if (engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                // The pointer register name is the XML attribute text after the x, for example
                // "1F" from "0x1F", and the payload is the single typed address byte.
                ICInfo.CommsWrite(indNode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { indAdress });
                ICInfo.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP);
                // Reads one byte from register "F1". The returned buffer is a response frame, and
                // its byte at index 4 is taken as the value further down.
                indirectReadBuffer = ICInfo.I2CRead("F1", 1).ToList();
            }
            else
            {
                // The window register is 240 plus the window number, formatted as at least two hex
                // digits. Window 3 gives 243, which is "F3"; window 16 gives 256, which is "100".
                // A null window value makes the sum null, and Convert.ToInt16 turns that into 0,
                // giving "00".
                string indAdrRam = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                ICInfo.CommsWrite(indAdrRam, new byte[] { indAdress });
                ICInfo.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP);

                // The 16-bit read address is the window register text followed by the address byte
                // in hex, so "F3" and 0x1A give "F31A".
                indirectReadBuffer = ICInfo.I2CRead_16bitAddr(indAdrRam + indAdress.ToString("X2"), 1).ToList();
                // A response with 14 at index 1 and 3 at index 5 is reported as an I2C read
                // timeout. Streaming is restarted before the early return so it is not left
                // stopped.
                if (indirectReadBuffer[1] == 14 && indirectReadBuffer[5] == 3)
                {
                    System.Windows.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (ICModel.CurrentIC.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
                    {
                        ReStartStreamingClass.ReStartStreaming();
                    }

                    return;
                }
            }
            // Both paths end here. Response byte 4 is shown as two hex digits, so 7 becomes "07".
            engineeringSettingsModel.IndirectValue = indirectReadBuffer[4].ToString("X2");
            if (ICModel.CurrentIC.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }


        /// <summary>
        /// Writes one byte through the indirect register pair. It validates the XML attributes,
        /// then the typed address and the typed value, then writes the address to the pointer
        /// register (fixed from the XML, or window-derived) and the value to the XML data register.
        /// Any parse failure shows a message and returns before any device traffic.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {

            XmlNode indNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");


            // Both XML attributes are parsed only to prove they are hex after the x; the results
            // are not used further, because the raw attribute text is used for the writes.
            try
            {
                int test1 = Convert.ToInt32(indNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                int data1 = Convert.ToInt32(indNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte indAdress;
            try
            {
                indAdress = (byte)Convert.ToInt32(engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte indValue;
            try
            {
                // The value field from the model is parsed as hex and cut to its low byte, the
                // same way as the address; "80" writes 0x80.
                indValue = (byte)Convert.ToInt32(engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Same pause and restart pairing as the indirect read; this handler has no early
            // return after the pause, so the single restart at the end covers it.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ICInfo.StopStreaming();
            }

            ICInfo.StopBitControl(CT210_constants.STOPBIT_CONTROL.CONTINUOUS);

            // The test here is on Visible, while the read tests Collapsed. Both select the same
            // two modes: window register when the window is shown, XML pointer register otherwise.
            if (engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                // Same window register derivation as the read: window 3 gives "F3".
                string indAdrRam = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                // In window mode, the typed indirect address is written to the window register.
                ICInfo.CommsWrite(indAdrRam, new byte[] { indAdress });
            }
            else
            {
                // Fixed mode writes the typed address to the register named by the XML
                // IndirectAddress attribute, for example "1F" from "0x1F".
                ICInfo.CommsWrite(indNode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { indAdress });
            }

            // STOP is set before the data write so that this last write ends the sequence. The
            // data register is the same XML attribute in both modes.
            ICInfo.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP);
            ICInfo.CommsWrite(indNode.Attributes["IndirectData"].Value.Split('x')[1], new byte[] { indValue });
            if (ICModel.CurrentIC.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The endian choice only applies to 16-bit values, so it is shown only for that size. If
        /// neither flag is set, visibility is left as it was. A read is raised in every case so the
        /// display reflects the new size.
        /// </summary>
        private void ValueSizeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (engineeringSettingsModel.Read16Bit)
            {
                EndianStack.Visibility = Visibility.Visible;
            }
            else if (engineeringSettingsModel.Read8Bit)
            {
                EndianStack.Visibility = Visibility.Collapsed;
            }
            ReadButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void DisplayStyleRadioButton_Click(object sender, RoutedEventArgs e)
        {
            engineeringSettingsModel.DisplayStyleChange();
        }

        private void EndianRadioButton_Click(object sender, RoutedEventArgs e)
        {
            engineeringSettingsModel.EndianChange();
        }

        /// <summary>
        /// Copies the panel model's startup-read flag into the CT manager model, which holds the
        /// setting used elsewhere.
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (engineeringSettingsModel.DoReadSettingsAtStartUp)
            {
                ctManModel.DoReadSettingsAtStartUp = true;
            }
            else
            {
                ctManModel.DoReadSettingsAtStartUp = false;
            }
        }

        /// <summary>
        /// The check is bound to the current IC's flag, so its value is read from there and copied
        /// to the tree settings model, keeping both owners of the setting equal.
        /// </summary>
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }

        /// <summary>
        /// The wait-for-ack setting is held by three models; all three are set to the same value on
        /// each click so none of them disagrees.
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            if (engineeringSettingsModel.WaitForAckReset)
            {
                ctManModel.WaitForAckReset = true;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;
            }
            else
            {
                ctManModel.WaitForAckReset = false;
                ButtonsModule.ButtonsModel.buttonsModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
            }
        }

        /// <summary>
        /// Mirrors the H-file write option into the tree settings model, where it is held outside
        /// this panel.
        /// </summary>
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            if (engineeringSettingsModel.DoWriteHFile)
            {
                TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                TreeSettingsModel.treeModel.DoWriteHFile = false;
            }
        }

        /// <summary>
        /// Powers the tool's target on, or reports that no tool is connected.
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);

            if (ICInfo != null)
            {
                ICInfo.PowerOn();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                ICInfo.PowerOff();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The integer IC type from the CT manager model is cast to the tool's enum. C# accepts any
        /// integer in such a cast, even one with no matching member.
        /// </summary>
        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                ICInfo.SetICType((CT210_constants.IC_TYPE)CTManagerModel.ctManModel.ICType);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                // The voltage is rounded to one decimal before sending, so 3.26 becomes 3.3. The
                // rounded value is also stored on the wrapper, so the wrapper holds what was
                // actually sent.
                double voltage = Math.Round((double)VoltageUpDown.Value, 1);
                ICInfo.SetDUTVoltage(voltage);

                ICInfo.Voltage = voltage;
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The three items are tested independently. Combo selection allows one at a time, so at
        /// most one setup call is made, and if nothing is selected no speed is sent. Each branch
        /// sends the comms type from the model with the chosen speed, marks the flag and records
        /// the speed on the wrapper.
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                if (SlowCommsSpeedOption.IsSelected)
                {
                    ICInfo.SetupComms((CT210_constants.COMMS_TYPE)ctManModel.CommsType, CT210_constants.COMMS_SPEED.SPEED_100kHz);
                    ctManModel.CommsSpeed_Slow = true;
                    ICInfo.CommsSpeed = CT210_constants.COMMS_SPEED.SPEED_100kHz;
                }
                if (MediumCommsSpeedOption.IsSelected)
                {
                    ICInfo.SetupComms((CT210_constants.COMMS_TYPE)ctManModel.CommsType, CT210_constants.COMMS_SPEED.SPEED_400kHz);
                    ctManModel.CommsSpeed_Medium = true;
                    ICInfo.CommsSpeed = CT210_constants.COMMS_SPEED.SPEED_400kHz;
                }
                if (FastCommsSpeedOption.IsSelected)
                {
                    ICInfo.SetupComms((CT210_constants.COMMS_TYPE)ctManModel.CommsType, CT210_constants.COMMS_SPEED.SPEED_1000kHz);
                    ctManModel.CommsSpeed_Fast = true;
                    ICInfo.CommsSpeed = CT210_constants.COMMS_SPEED.SPEED_1000kHz;
                }

            }
            else
            {
                System.Windows.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Collects pull-up, ready usage and ready pin from the combos into wrapper properties,
        /// parses the hex address, and sends one ConfigI2C. It then stops streaming and sends the
        /// event-mode setup for the chosen ready usage, restarting streaming afterwards if it was
        /// on. A combo with no selected item leaves that wrapper property at its previous value.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);

            if (ICInfo != null)
            {
                if (PullUpsEnabledOption.IsSelected)
                {
                    ctManModel.PullUp_Enabled = true;
                    ICInfo.PullUp = CT210_constants.I2C_PULLUP.ON_1K8;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    ctManModel.PullUp_Disabled = true;
                    ICInfo.PullUp = CT210_constants.I2C_PULLUP.OFF;
                }

                // Ready usage decides which event-mode setup is sent further down, so it has to be
                // assigned before that branch.
                if (ReadyActiveHighOption.IsSelected)
                {
                    ctManModel.RDYActiveHigh = true;
                    ICInfo.RDYUsage = CT210_constants.I2C_TYPE.WITH_ACTIVE_HIGH_RDY;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    ctManModel.RDYActiveLow = true;
                    ICInfo.RDYUsage = CT210_constants.I2C_TYPE.WITH_ACTIVE_LOW_RDY;
                }
                if (NoReadyOption.IsSelected)
                {
                    ctManModel.NoRDY = true;
                    ICInfo.RDYUsage = CT210_constants.I2C_TYPE.WITHOUT_RDY;
                }

                if (RDYPin6.IsSelected)
                {
                    ctManModel.RDYPin6 = true;
                    ICInfo.RDYPin = CT210_constants.I2C_RDYPIN.RDY_PIN_6;
                }
                if (RDYPin8.IsSelected)
                {
                    ctManModel.RDYPin8 = true;
                    ICInfo.RDYPin = CT210_constants.I2C_RDYPIN.RDY_PIN_8;
                }
                if (RDYPin10.IsSelected)
                {
                    ctManModel.RDYPin10 = true;
                    ICInfo.RDYPin = CT210_constants.I2C_RDYPIN.RDY_PIN_10;
                }

                // The address text is hex, so "44" gives 0x44 (68). The byte is stored on the
                // wrapper and in the CT manager model before ConfigI2C uses it.
                ICInfo.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                ctManModel.I2CAddress = ICInfo.I2C_ADDRESS;
                // Sends continuous stop mode, the wrapper's own polling setting, two zero
                // arguments and 1-byte register addressing, together with the values gathered
                // above.
                ICInfo.ConfigI2C(ICInfo.RDYUsage, ICInfo.PullUp, ICInfo.I2C_ADDRESS, ICInfo.RDYPin,
        CT210_constants.I2C_STOP.CONTINUOUS, ICInfo.I2CPolling, 0,
        0,
        CT210_constants.I2C_ADDRSIZE.ADDR_1BYTE);

                // The CTSettings node may carry custom event-mode command strings; without them
                // the built-in EventMode calls are used.
                XmlNode commsnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");

                // Streaming is stopped here whatever the IC model's flags say, and restarted below
                // only when the IC model reports streaming.
                ICInfo.StopStreaming();

                if (ICInfo.RDYUsage == BackEnd.CT210_constants.I2C_TYPE.WITHOUT_RDY)
                {
                    // The null-conditional read returns null when the attribute is missing, which
                    // sends control to the EventMode fallback.
                    if (commsnode.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> customEventCommandNoRDY = new List<byte>();
                        // The attribute holds comma-separated hex bytes, so "A1,0F" is sent as
                        // 0xA1 then 0x0F. A token that is not hex throws here, since there is no
                        // catch.
                        foreach (string command in commsnode.Attributes["CustomEventModeSetupNoRDY"].Value.Split(',').ToList())
                        {
                            customEventCommandNoRDY.Add((byte)Convert.ToInt32(command, 16));
                        }
                        ICInfo.CustomCTCommand(customEventCommandNoRDY);
                    }
                    else
                    {
                        // The no-ready event mode differs from the ready case further down only in
                        // its first and last arguments; polling speed, duration and window come
                        // from the CT manager model.
                        ICInfo.EventMode(2, ctManModel.PollingSpeed, ctManModel.PollingDuration, ctManModel.PollingWindow, 1);
                    }
                }
                else
                {
                    // With a ready line, a custom setup attribute takes precedence over every
                    // other choice.
                    if (commsnode.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> customEventCommand = new List<byte>();
                        foreach (string command in commsnode.Attributes["CustomEventModeSetup"].Value.Split(',').ToList())
                        {
                            customEventCommand.Add((byte)Convert.ToInt32(command, 16));
                        }
                        ICInfo.CustomCTCommand(customEventCommand);
                    }
                    else if (ctManModel.ICType == 6 && ctManModel.CommsType == 9)
                    {
                        // The force-comms event mode is used only for IC type 6 together with
                        // comms type 9, and only when no custom setup attribute exists. It passes
                        // the streaming, mode, ready and window-address settings from the model.
                        ICInfo.EventMode700_ForceComms(ctManModel.PollingSpeed, ctManModel.PollingDuration,
                            ctManModel.PollingWindow, ctManModel.StreamingEnable, ctManModel.Mode, ctManModel.UseReady, ctManModel.ForceCommsWindowAddress);

                    }
                    else
                    {
                        // Every other ready-line case uses the plain event mode.
                        ICInfo.EventMode(1, ctManModel.PollingSpeed, ctManModel.PollingDuration, ctManModel.PollingWindow, 0);
                    }
                }
                // Restarting re-applies streaming on top of the new I2C and event-mode setup.
                if (ICModel.CurrentIC.IsStreaming)
                {
                    ReStartStreamingClass.ReStartStreaming();
                }
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Swaps the four theme colour keys to the pair chosen by the style radio buttons. If
        /// neither is checked, the colours stay as they are. GenerateEvents runs in every case.
        /// </summary>
        private void ApplyStyleButton_Click(object sender, RoutedEventArgs e)
        {
            if (Style1.IsChecked == true)
            {
                // Replacing an application resource entry updates elements that use it as a
                // DynamicResource; StaticResource users keep the old value.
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

            CreateEventsClass.GenerateEvents();
        }

        /// <summary>
        /// The tree model always receives the text, empty included. The session prefix is only
        /// overwritten when the text is non-empty, so setting an empty prefix leaves the session's
        /// previous value in place; only the clear button sets it to null.
        /// </summary>
        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text;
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

        /// <summary>
        /// Clears the prefix in the tree model, the input box, the label and the session, so all
        /// four agree that no prefix is set.
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";
            Session.thisSession.EngineeringSettings.HFilePrefix = null;
        }




        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine +
                "Software where the same prefix is not defined will not be able to import the H-file." + Environment.NewLine +
                "Take note: Changes made to prefix will persist when GUI is closed and re-opened", "H-file Prefix Info",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Int32.Parse rejects text that is not a whole number, is null or is out of range; the
        /// error box is shown and the previous logging interval is kept.
        /// </summary>
        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoggingModel.logModel.LoggingInterval = Int32.Parse(engineeringSettingsModel.LoggingInterval);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// The delay is copied into the buttons model only when this is clicked; changing the box
        /// alone does nothing.
        /// </summary>
        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = (int)ATIDelayUpDown.Value;
        }

        /// <summary>
        /// Stored in milliseconds in the CT manager model, the value waited between power-on and
        /// the first read.
        /// </summary>
        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            ctManModel.DelayBetweenPowerOnandRead_ms = (int)PowerOnDelayUpDown.Value;
        }

        /// <summary>
        /// Reads pins 2, 4, 6 and 8 in turn and shows each level. A response with 0xE at index 1
        /// shows ERROR. Otherwise byte 4 equal to 1 or 2 sets LOW or HIGH and the pin's level flag;
        /// any other value leaves both as they were.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                byte[] tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_2);

                if (tempReadIO[1] == 0xE)
                {
                    P2Level.Text = "ERROR";
                }
                else
                {
                    if (tempReadIO[4] == 1)//0x1 == lowLevel
                    {
                        P2Level.Text = "LOW";
                        IsHighPin2 = false;
                    }
                    else if (tempReadIO[4] == 2)//0x2 == highLevel
                    {
                        P2Level.Text = "HIGH";
                        IsHighPin2 = true;
                    }
                }

                tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_4);

                if (tempReadIO[1] == 0xE)
                {
                    P4Level.Text = "ERROR";
                }
                else
                {
                    if (tempReadIO[4] == 1)//0x1 == lowLevel
                    {
                        P4Level.Text = "LOW";
                        IsHighPin4 = false;
                    }
                    else if (tempReadIO[4] == 2)//0x2 == highLevel
                    {
                        P4Level.Text = "HIGH";
                        IsHighPin4 = true;
                    }
                }

                tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_6);

                if (tempReadIO[1] == 0xE)
                {
                    P6Level.Text = "ERROR";
                }
                else
                {
                    if (tempReadIO[4] == 1)//0x1 == lowLevel
                    {
                        P6Level.Text = "LOW";
                        IsHighPin6 = false;
                    }
                    else if (tempReadIO[4] == 2)//0x2 == highLevel
                    {
                        P6Level.Text = "HIGH";
                        IsHighPin6 = true;
                    }
                }

                tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_8);

                if (tempReadIO[1] == 0xE)
                {
                    P8Level.Text = "ERROR";
                }
                else
                {
                    if (tempReadIO[4] == 1)//0x1 == lowLevel
                    {
                        P8Level.Text = "LOW";
                        IsHighPin8 = false;
                    }
                    else if (tempReadIO[4] == 2)//0x2 == highLevel
                    {
                        P8Level.Text = "HIGH";
                        IsHighPin8 = true;
                    }
                }
            }

            // The configured flags are cleared even when no tool was found, so the next toggle on
            // each pin resends its IO configuration.
            Pin2configured = false;
            Pin4configured = false;
            Pin6configured = false;
            Pin8configured = false;
        }

        /// <summary>
        /// Drives one pin to the opposite level. The pin number is the part of the button name
        /// after the first underscore, so "TogglePinButton_2" gives "2"; other text falls to the
        /// default and does nothing.
        /// </summary>
        private void Toggle_IO_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo != null)
            {
                string senderPIN = (sender as Button).Name.Split('_')[1];
                switch (senderPIN)
                {
                    case "2":

                        if (!Pin2configured)
                        {
                            // Configuration is sent only on the first toggle since the last IO
                            // read. The combo index is cast to the config enum, so index 0 is its
                            // first member.
                            ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_2, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex);
                            Pin2configured = true;
                        }
                        // High is driven when the label says LOW or the flag says not high, so
                        // with an ERROR or empty label the flag decides. With label HIGH and flag
                        // false, the first test is still true and the pin is driven high.
                        if (P2Level.Text == "LOW" || !IsHighPin2)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_2, CT210_constants.IO_STATE.HIGH);
                            IsHighPin2 = true;
                            // A DS200 tool updates the label from the write itself, a CT210A reads
                            // the level back after the pause, and any other tool leaves the label
                            // unchanged.
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P2Level.Text = "HIGH";
                            }
                        }
                        else if (P2Level.Text == "HIGH" || IsHighPin2)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_2, CT210_constants.IO_STATE.LOW);
                            IsHighPin2 = false;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P2Level.Text = "LOW";
                            }

                        }

                        // Thread.Sleep blocks the UI thread for 100 ms on every toggle, for every
                        // tool type, before the optional readback.
                        System.Threading.Thread.Sleep(100);
                        if (ICInfo.TypeOfTool.ToLower().Contains("ct210a"))
                        {
                            // The readback decodes the response like ReadIOsButton_Click but only
                            // updates the label, not the level flag.
                            byte[] tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_2);

                            if (tempReadIO[1] == 0xE)
                            {
                                P2Level.Text = "ERROR";
                            }
                            else
                            {
                                if (tempReadIO[4] == 1)//0x1 == lowLevel
                                {
                                    P2Level.Text = "LOW";
                                }
                                else if (tempReadIO[4] == 2)//0x2 == highLevel
                                {
                                    P2Level.Text = "HIGH";
                                }
                            }
                        }
                        break;
                    // Same steps as pin 2, using pin 4's combo, label and flags.
                    case "4":
                        if (!Pin4configured)
                        {
                            ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_4, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex);
                            Pin4configured = true;
                        }
                        if (P4Level.Text == "LOW" || !IsHighPin4)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_4, CT210_constants.IO_STATE.HIGH);
                            IsHighPin4 = true;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P4Level.Text = "HIGH";
                            }
                        }
                        else if (P4Level.Text == "HIGH" || IsHighPin4)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_4, CT210_constants.IO_STATE.LOW);
                            IsHighPin4 = false;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P4Level.Text = "LOW";
                            }
                        }

                        System.Threading.Thread.Sleep(100);

                        if (ICInfo.TypeOfTool.ToLower().Contains("ct210a"))
                        {
                            byte[] tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_4);

                            if (tempReadIO[1] == 0xE)
                            {
                                P4Level.Text = "ERROR";
                            }
                            else
                            {
                                if (tempReadIO[4] == 1)//0x1 == lowLevel
                                {
                                    P4Level.Text = "LOW";
                                }
                                else if (tempReadIO[4] == 2)//0x2 == highLevel
                                {
                                    P4Level.Text = "HIGH";
                                }
                            }
                        }
                        break;
                    // Same steps as pin 2, using pin 6's combo, label and flags.
                    case "6":
                        if (!Pin6configured)
                        {
                            ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_6, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex);
                            Pin6configured = true;
                        }
                        if (P6Level.Text == "LOW" || !IsHighPin6)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_6, CT210_constants.IO_STATE.HIGH);
                            IsHighPin6 = true;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P6Level.Text = "HIGH";
                            }
                        }
                        else if (P6Level.Text == "HIGH" || IsHighPin6)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_6, CT210_constants.IO_STATE.LOW);
                            IsHighPin6 = false;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P6Level.Text = "LOW";
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                        if (ICInfo.TypeOfTool.ToLower().Contains("ct210a"))
                        {
                            byte[] tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_6);

                            if (tempReadIO[1] == 0xE)
                            {
                                P6Level.Text = "ERROR";
                            }
                            else
                            {
                                if (tempReadIO[4] == 1)//0x1 == lowLevel
                                {
                                    P6Level.Text = "LOW";
                                }
                                else if (tempReadIO[4] == 2)//0x2 == highLevel
                                {
                                    P6Level.Text = "HIGH";
                                }
                            }
                        }
                        break;
                    // Same steps as pin 2, using pin 8's combo, label and flags.
                    case "8":
                        if (!Pin8configured)
                        {
                            ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_8, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex);
                            Pin8configured = true;
                        }
                        if (P8Level.Text == "LOW" || !IsHighPin8)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_8, CT210_constants.IO_STATE.HIGH);
                            IsHighPin8 = true;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P8Level.Text = "HIGH";
                            }
                        }
                        else if (P8Level.Text == "HIGH" || IsHighPin8)
                        {
                            ICInfo.WriteIO(CT210_constants.IO_NR.PIN_8, CT210_constants.IO_STATE.LOW);
                            IsHighPin8 = false;
                            if (ICInfo.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                P8Level.Text = "LOW";
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                        if (ICInfo.TypeOfTool.ToLower().Contains("ct210a"))
                        {
                            byte[] tempReadIO = ICInfo.ReadIO(CT210_constants.IO_NR.PIN_8);

                            if (tempReadIO[1] == 0xE)
                            {
                                P8Level.Text = "ERROR";
                            }
                            else
                            {
                                if (tempReadIO[4] == 1)//0x1 == lowLevel
                                {
                                    P8Level.Text = "LOW";
                                }
                                else if (tempReadIO[4] == 2)//0x2 == highLevel
                                {
                                    P8Level.Text = "HIGH";
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The extra no-ready settings are shown only while the no-ready item is selected and
        /// hidden for every other selection.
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
        /// Sends a user-typed raw command to the tool. The text is parsed as comma-separated hex
        /// bytes, and the command is sent only if every token parses.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            List<byte> customEventCommand = new List<byte>();
            try
            {
                foreach (string command in CustomCTText.Text.Split(',').ToList())
                {
                    // Each comma-separated token is parsed as hex and truncated to a byte, so "1,FF"
                    // sends 0x01 and 0xFF. An empty box or an invalid token shows an error. Tokens with
                    // surrounding spaces still parse, because Convert tolerates leading and trailing
                    // whitespace.
                    customEventCommand.Add((byte)Convert.ToInt32(command, 16));
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Custom command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The parsed bytes are sent in the order typed.
            ICInfo.CustomCTCommand(customEventCommand);
        }

        /// <summary>
        /// Turns the DS200 selection flags into enum settings in the CT manager model and sends
        /// them in three steps: bus speed, then interrupt configuration, then device setup with
        /// polling and force comms. Flags are checked in order, so if several are true the last one
        /// wins; if none is true, the previously stored enum is kept.
        /// </summary>
        private void SetupDS200Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (ctManModel.DS200_BusSpeed_Standard_Selected)
            {
                ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.BUS_SPEED_STANDARD;
            }
            if (ctManModel.DS200_BusSpeed_Fast_Selected)
            {
                ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.BUS_SPEED_FAST;
            }
            if (ctManModel.DS200_BusSpeed_FastPlus_Selected)
            {
                ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.BUS_SPEED_FAST_PLUS;
            }
            if (ctManModel.DS200_BusSpeed_FastPlusPlus_Selected)
            {
                ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.BUS_SPEED_FAST_PLUS_PLUS;
            }
            // The peripheral is set up with the bus speed before the interrupt and device commands
            // that follow.
            ICInfo.SetupI2CPeripheral(ctManModel.DS200_BusSpeed);

            /*############  INTERRUPT Config ############### */
            if (ctManModel.DS200_ReadyActive_Low_Selected)
            {
                ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.LOW;
            }
            if (ctManModel.DS200_ReadyActive_High_Selected)
            {
                ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.HIGH;
            }
            // The chosen interrupt state is stored in the model, which InterruptButton_Click later
            // resends without rereading the combos.
            ICInfo.SetInterrupt(DS200_constants.INTERRUPT_TYPES.CONFIGURE, ctManModel.DS200_InterruptState, (int)ctManModel.DS200_ReadyIO);

            /* ############## Polling Mode ################## */
            if (ctManModel.DS200_Polling_Enabled)
            {
                ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.ENABLE;
            }
            else
            {
                ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.DISABLE;
            }

            /* ################ Force Communication ############ */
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

            // Sends polling state, interval, peripheral type and select, ready IO, I2C address and
            // force comms from the model, with a final zero argument. Peripheral type and select
            // are not set in this handler.
            ICInfo.SetupDevice(ctManModel.DS200_PollingState, ctManModel.DS200_PollingInterval, ctManModel.DS200PeriphType, ctManModel.DS200PeriphSelect, (int)ctManModel.DS200_ReadyIO, (int)ctManModel.DS200_I2CAddress, ctManModel.DS200_ForceComms, 0);
        }

        /// <summary>
        /// Resends only the interrupt configuration, using the state last stored by
        /// SetupDS200Button_Click or the model's own default.
        /// </summary>
        private void InterruptButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ICInfo.SetInterrupt(DS200_constants.INTERRUPT_TYPES.CONFIGURE, ctManModel.DS200_InterruptState, (int)ctManModel.DS200_ReadyIO);
        }

        /// <summary>
        /// DS200 power buttons call the same wrapper methods as the general power buttons.
        /// </summary>
        private void DS200PowerOn_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ICInfo.PowerOn();
        }

        private void DS200PowerOff_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ICInfo.PowerOff();
        }

        /// <summary>
        /// Copies the bound refresh rates, in milliseconds, into every module's timer. For example
        /// 50 becomes a 50 ms interval. The events rate is shared by the bars' single and multiple
        /// event timers and the events modules.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            TrackpadModule.TrackpadModel.trackpadModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TrackpadRefreshRate);
            SliderModule.SliderModel.sliderModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.SliderRefreshRate);

            // Each module type keeps its own collection of models, and every model in it gets the
            // new interval.
            foreach (BarModel barModel in BarModule1.barModels)
            {
                barModel.dt_BarValues.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.BarRefreshRate);
                barModel.dt3_BarEventsSingle.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
                barModel.dt2_BarEventsMultiple.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            }

            foreach (ScopeModel Model in ScopeModule1.scopeModels)
            {
                Model.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.ScopeRefreshRate);
            }

            foreach (XYModel Model in XYModule.XYModule.XYModels)
            {
                Model.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.XYRefreshRate);
            }

            foreach (TextModel Model in TextModule1.TextModels)
            {
                Model.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TextModuleRefreshRate);
            }

            foreach (EventsModel Model in EventsModule1.EventsModels)
            {
                Model.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            }
        }

        /// <summary>
        /// A restart applies the current interval settings; nothing happens when streaming is not
        /// running.
        /// </summary>
        private void SetIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            if (ICModel.CurrentIC.IsStreaming)
            {
                DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
                ICInfo.StopStreaming();
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The button caption holds the logging state. "Log" turns logging on and relabels the
        /// button, and "Stop Logging" reverses that; any other caption does nothing.
        /// </summary>
        private void LogRPiButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (LogRPiButton.Content.ToString() == "Log")
            {
                ICInfo.raspberryPiPicoW.RPiLogging = true;
                LogRPiButton.Content = "Stop Logging";
            }
            else if (LogRPiButton.Content.ToString() == "Stop Logging")
            {
                ICInfo.raspberryPiPicoW.RPiLogging = false;
                LogRPiButton.Content = "Log";
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // The path is a plain concatenation with no separator added, so an AppDataPath of "X\"
            // and a device named "D" give "X\D_errorlog.txt".
            string errLogFile = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            if (File.Exists(errLogFile))
            {
                try
                {
                    // Start Notepad with the specified file
                    Process.Start("notepad.exe", errLogFile);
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

        /// <summary>
        /// DS200 logging toggle, keyed by caption text in the same way as the Pico W logging
        /// button.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);
            if (ICInfo == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (DS200LogButton.Content.ToString() == "Log")
            {
                ICInfo.ds200.DS200Logging = true;
                DS200LogButton.Content = "Stop Logging";
            }
            else if (DS200LogButton.Content.ToString() == "Stop Logging")
            {
                ICInfo.ds200.DS200Logging = false;
                DS200LogButton.Content = "Log";
            }
        }

        /// <summary>
        /// Runs on every edit, so typing "44" stores 0x04 and then 0x44. Text that does not parse,
        /// including an empty box, is ignored and the last valid address stays.
        /// </summary>
        private void DS200I2CAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ctManModel.DS200_I2CAddress = (byte)Convert.ToInt32(DS200I2CAddress.Text, 16);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Restores the DS200 settings through the CT manager model's own setup method.
        /// </summary>
        private void DS200ResetDefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            ctManModel.SetupDS200Manager();
        }

        /// <summary>Counts the periodic toggle loops started, so that only the newest one toggles.</summary>
        private int periodRun;

        /// <summary>
        /// Toggles one pin repeatedly at the period set for it while its check box stays checked.
        /// Checking one pin disables the other three boxes, and unchecking re-enables all of them.
        /// Each pass raises that pin's toggle button Click, so all pin logic stays in
        /// Toggle_IO_Click.
        /// </summary>
        private async void Pin_Period_Check_Click(object sender, RoutedEventArgs e)
        {
            // Trim removes any of the listed characters from both ends, not the suffix as a whole.
            // The result is only searched for a digit, so a name such as "PeriodToggle_2" is left
            // unchanged and still matches "2".
            string pin = (sender as CheckBox).Name.Trim("_Check_Click".ToCharArray());
            int period = 0;
            bool isChecked = (sender as CheckBox).IsChecked.Value;



            // Unchecking only re-enables the boxes. A loop waiting in its delay still makes one
            // more toggle before its while test sees the box unchecked and ends.
            if (isChecked == false)
            {
                PeriodToggle_2.IsEnabled = true;
                PeriodToggle_4.IsEnabled = true;
                PeriodToggle_6.IsEnabled = true;
                PeriodToggle_8.IsEnabled = true;
                return;
            }
            else
            {
                // The period comes from the chosen pin's box, and the other three boxes are
                // disabled so only one pin loops at a time.
                if (pin.Contains("2"))
                {
                    period = (int)Pin2_Period.Value;
                    if (isChecked)
                    {
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("4"))
                {
                    period = (int)Pin4_Period.Value;
                    if (isChecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("6"))
                {
                    period = (int)Pin6_Period.Value;
                    if (isChecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_8.IsEnabled = false;
                    }
                }
                else if (pin.Contains("8"))
                {
                    period = (int)Pin8_Period.Value;
                    if (isChecked)
                    {
                        PeriodToggle_2.IsEnabled = false;
                        PeriodToggle_4.IsEnabled = false;
                        PeriodToggle_6.IsEnabled = false;
                    }
                }
            }
            // The run number is taken after setup and compared after each delay, so a loop started
            // later replaces this one.
            int run = ++periodRun;
            while ((sender as CheckBox).IsChecked.Value == true)
            {
                // A period of 0 is waited as 1 ms so the loop still yields, but the toggle handler then
                // blocks the UI thread for 100 ms on every pass, so the effective period is at
                // least about 100 ms.
                await Task.Delay(Math.Max(period, 1));
                // A newer loop, started by checking the box again, takes over; this one stops untoggled.
                if (run != periodRun) break;
                // Raising Click runs Toggle_IO_Click with this button as sender, so the pin is
                // picked there from the button's name.
                if (pin.Contains("2"))
                {
                    this.TogglePinButton_2.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (pin.Contains("4"))
                {
                    this.TogglePinButton_4.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (pin.Contains("6"))
                {
                    this.TogglePinButton_6.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (pin.Contains("8"))
                {
                    this.TogglePinButton_8.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        /// <summary>
        /// DS200 only: sends each pin's output type from its combo, where index 0 is push-pull
        /// output and index 1 open-drain; any other index sends nothing for that pin. The
        /// configured flags used by Toggle_IO_Click are not changed here.
        /// </summary>
        private void ConfigureIOsDS200Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper ICInfo = DeviceDictionary.GetDevDict(1);

            if (ICInfo != null && ICInfo.TypeOfTool.ToLower().Contains("ds200"))
            {
                if (ConfigureIO2Combo.SelectedIndex == 0) // Pin 2 is OUT selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_2, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT);
                }
                else if (ConfigureIO2Combo.SelectedIndex == 1) // Pin 2 is OUT OD selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_2, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT_OPEN_DRAIN);
                }

                if (ConfigureIO4Combo.SelectedIndex == 0) // Pin 4 is OUT selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_4, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT);
                }
                else if (ConfigureIO4Combo.SelectedIndex == 1) // Pin 4 is OUT OD selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_4, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT_OPEN_DRAIN);
                }

                if (ConfigureIO6Combo.SelectedIndex == 0) // Pin 6 is OUT selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_6, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT);
                }
                else if (ConfigureIO6Combo.SelectedIndex == 1) // Pin 6 is OUT OD selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_6, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT_OPEN_DRAIN);
                }

                if (ConfigureIO8Combo.SelectedIndex == 0) // Pin 8 is OUT selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_8, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT);
                }
                else if (ConfigureIO8Combo.SelectedIndex == 1) // Pin 8 is OUT OD selected
                {
                    ICInfo.ConfigureIO(CT210_constants.IO_NR.PIN_8, DS200_constants.IO_CONFIG_TYPE.TOOL_PIN_OUT_OPEN_DRAIN);
                }
            }
        }

        /// <summary>
        /// Opens the IC's application data folder in Explorer.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string assemblyFolderPath = ICModel.CurrentIC.AppDataPath;
            Process.Start("explorer.exe", assemblyFolderPath);
        }
    }

}
