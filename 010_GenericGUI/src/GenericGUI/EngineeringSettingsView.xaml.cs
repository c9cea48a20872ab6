/*
 * Drives the engineering settings panel: the constructor binds its controls to the shared
 * CTManModel.ctManModel and ICModel.CurrentIC objects, and click handlers turn those values into
 * commands for the tool from DeviceDictionary.GetDevDict(1), most of them showing an error box
 * when that lookup is null. Indirect read and write run short I2C sequences addressed by the IC
 * XML's IndirectReadWrite node, pausing streaming around them when the stop-during-comms option is
 * set. Four per-pin flags record which IOs are set as outputs: Read IO's reads levels and clears
 * them, Toggle_IO_Click sets outputs and flips levels, and a periodic loop raises that toggle on a
 * timer. Remaining handlers mirror flags into other models or retime module timers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonModule;
using CTManagerModule;
using System.Xml;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using TreeSettingsModule;
using System.Diagnostics;
using Xceed.Wpf.Toolkit;
using BackEnd;
using BarModule;
using SliderModule;
using TrackpadModule;
using ScopeModule;
using TextModule;
using EventsModule;
using XYModule;
using ButtonsModule;
using System.IO;
using CTManModel = CTManagerModule.CTManagerModel;
using MessageBox = System.Windows.MessageBox;

namespace GenericGUI
{
    public partial class EngineeringSettingsView : UserControl
    {
        /// <summary>
        /// Each of these four flags becomes true once Toggle_IO_Click has configured its IO as an
        /// output. ReadIOsButton_Click clears all four, and the matching ConfigureIO combo handler
        /// clears one. After either, the next toggle sends ConfigureIO again with the type
        /// currently chosen in the combo.
        /// </summary>
        private bool Pin2configured = false;
        private bool Pin4configured = false;
        private bool Pin6configured = false;
        private bool Pin8configured = false;
        /// <summary>
        /// Most controls are bound to CTManModel.ctManModel, and the refresh-rate group is bound to
        /// ICModel.CurrentIC. Each option item of a combo box is bound to its own boolean, so a
        /// single choice is held as a set of flags. The click handlers below check those flags one
        /// by one and turn whichever is true into a device constant.
        /// </summary>
        public EngineeringSettingsView()
        {
            InitializeComponent();
            // SetVoltageButton_Click reads VoltageUpDown.Value from the control itself when the
            // button is pressed, then rounds it before sending.
            CommonFunctions.BindData(CTManModel.ctManModel, VoltageUpDown, "VariableVoltage", DoubleUpDown.ValueProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, PollingWindowUpDown, "PollingWindow", IntegerUpDown.ValueProperty);
            // The three speed items map to separate flags; SetCommsSpeedButton_Click checks the
            // items' IsSelected and sets the matching flag again when it applies the speed.
            CommonFunctions.BindData(CTManModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", ComboBoxItem.IsSelectedProperty);
            // The ready mode and ready pin items are read back by ReconfigureI2CButton_Click, and
            // ComboBox_SelectionChanged shows or hides NoRDYStack from NoReadyOption.
            CommonFunctions.BindData(CTManModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, NoReadyOption, "NoRDY", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, RDYPin6, "RDYPin6", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, RDYPin8, "RDYPin8", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, RDYPin10, "RDYPin10", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, I2CPollingCheck, "I2CPollingEnabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", ComboBoxItem.IsSelectedProperty);
            // The text is bound as it stands; ReconfigureI2CButton_Click parses
            // I2CAddressText.Text as hexadecimal only when the button is pressed.
            CommonFunctions.BindData(CTManModel.ctManModel, I2CAddressText, "I2CAddressText", TextBox.TextProperty);
            // This binds the address as text, while DS200I2CAddress_TextChanged separately parses
            // the same text into the byte DS200_I2CAddress that SetupDS200Button_Click passes on.
            CommonFunctions.BindData(CTManModel.ctManModel, DS200I2CAddress, "DS200_I2CAddress_Text", TextBox.TextProperty);
            // The voltage, bus speed, ready level and force-comms flags bound here and below are
            // turned into DS200 constants by SetupDS200Button_Click, one if per flag.
            CommonFunctions.BindData(CTManModel.ctManModel, DS200_Voltage_1_8V, "DS200_Voltage_1_8V_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200_Voltage_3_3V, "DS200_Voltage_3_3V_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ReadyIO, "DS200_ReadyIO", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_Off, "DS200GPIO8FreqOff", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_16MHz, "DS200GPIO8Freq16MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_8MHz, "DS200GPIO8Freq8MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_4MHz, "DS200GPIO8Freq4MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_2MHz, "DS200GPIO8Freq2MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_1MHz, "DS200GPIO8Freq1MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200BusSpeed_Standard, "DS200_BusSpeed_Standard_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200BusSpeed_Fast, "DS200_BusSpeed_Fast_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200BusSpeed_FastPlus, "DS200_BusSpeed_FastPlus_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200BusSpeed_FastPlusPlus, "DS200_BusSpeed_FastPlusPlus_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ReadyActive_Low, "DS200_ReadyActive_Low_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ReadyActive_High, "DS200_ReadyActive_High_Selected", ComboBoxItem.IsSelectedProperty);
            // SetupDS200Button_Click turns this boolean into the POLL_ENABLED or POLL_DISABLED
            // polling state before calling SetupDevice.
            CommonFunctions.BindData(CTManModel.ctManModel, DS200PollingModeCheckBox, "DS200_Polling_Enabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200PollingInterval, "DS200_PollingInterval", IntegerUpDown.ValueProperty);          
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ForceComms_Disable, "DS200_ForceComms_Disable_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ForceComms_Start, "DS200_ForceComms_Start_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ForceComms_End, "DS200_ForceComms_End_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ForceComms_StartEnd, "DS200_ForceComms_StartEnd_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200ForceComms_Stretch, "DS200_ForceComms_Stretch_Selected", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_Off, "DS200GPIO8FreqOff", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_16MHz, "DS200GPIO8Freq16MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_8MHz, "DS200GPIO8Freq8MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_4MHz, "DS200GPIO8Freq4MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_2MHz, "DS200GPIO8Freq2MHz", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200FI08Freq_1MHz, "DS200GPIO8Freq1MHz", ComboBoxItem.IsSelectedProperty);

            // Button_Click_1 reads these refresh rates, in milliseconds, from ICModel.CurrentIC
            // and copies them into the timers of the bar, scope, XY, text, events, trackpad and
            // slider modules.
            CommonFunctions.BindData(ICModel.CurrentIC, BarRefreshRate, "BarRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, ScopeRefreshRate, "ScopeRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, EventsRefreshRate, "EventsRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TextModuleRefreshRate, "TextModuleRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TrackpadRefreshRate, "TrackpadRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, XYRefreshRate, "XYRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, SliderRefreshRate, "SliderRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, KeyScanRefreshRate, "KeyScanRefreshRate", IntegerUpDown.ValueProperty);
            // SetIntervalButton_Click stops and restarts streaming when streaming is active, so a
            // stream begins again after ReportInterval_ms has been changed here.
            CommonFunctions.BindData(ICModel.CurrentIC, ReportIntervalUpDown, "ReportInterval_ms", IntegerUpDown.ValueProperty);
            // StopStreamingCommsCheck_Click copies this same flag into TreeSettingsModel after
            // each click.
            CommonFunctions.BindData(ICModel.CurrentIC, StopStreamingCommsCheck, "DoStopStreamingDuringComms", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManModel.ctManModel, DS200VoltageSwitchCheck, "CheckDS200VoltageSwitch", CheckBox.IsCheckedProperty);
        }

        /// <summary>
        /// ValueSizeRadioButton_Click also runs this handler, by raising the Click event on
        /// ReadButton.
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
        /// Reads one byte from an indirect address. It validates the XML attributes and the typed
        /// address, fetches the tool, pauses streaming if asked, then writes the address either to
        /// the register named by IndirectAddress or to a RAM window register. Finally it reads one
        /// byte and stores it in IndirectValue as two hex digits. IndirectWriteButton_Click reads
        /// that same IndirectValue property.
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            // A missing node or attribute is not caught here; it throws inside the first try
            // below, on the Attributes access, and ends the method with the XML error box.
            XmlNode indRWNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            byte IndirectAddressConverted;
            byte TestData;
            try
            {
                // Both attributes are hex text containing an x, such as "0x12". Split('x')[1]
                // keeps "12", and an attribute without an x throws here. Parsing IndirectAddress
                // in this try rejects bad XML before any bus traffic, so the later Split calls on
                // it find an x.
                int TestAddress = Convert.ToInt32(indRWNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                // The (byte) cast keeps the low eight bits, so an attribute such as "0x1A3" gives
                // 0xA3.
                TestData = (byte)Convert.ToInt32(indRWNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                // The typed address is read as hex, so "3C" gives 0x3C. Text that Convert cannot
                // read in base 16 goes to the catch, and nothing is sent.
                IndirectAddressConverted = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Slot 1 of the device dictionary is the tool every handler here uses. A null result
            // means no tool is connected, and the method returns before streaming is touched.
            var analogGUIDevice = DeviceDictionary.GetDevDict(1);
            if (analogGUIDevice == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The same two conditions, DoStopStreamingDuringComms and IsStreaming, decide the
            // restart at the end and on the time-out return. A pause here is therefore always
            // matched by a restart.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                if (ICModel.CurrentIC.IsStreaming)
                    analogGUIDevice.StopStreaming();
            }
            // The stop-bit mode is set to NOTATENDOFSEQUENCE for the leading writes. Each branch
            // switches it to ATENDOFSEQUENCE just before its final read, so only that last
            // transfer gets the end-of-sequence setting.
            analogGUIDevice.StopBitControl(CT210_constants.STOPBIT_CONTROL.NOTATENDOFSEQUENCE);
            // Sends the IndirectData value taken from the XML, with an empty payload, before the
            // address is written.
            analogGUIDevice.CommsWrite_8bit(TestData, new byte[0]);
            List<Byte> AddressSpaceBytes = new List<byte>();
            // When the RAM window panel is collapsed, the address byte goes to the register named
            // by IndirectAddress and one byte is read back from register F1.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                analogGUIDevice.CommsWrite(indRWNode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { IndirectAddressConverted });
                analogGUIDevice.StopBitControl(CT210_constants.STOPBIT_CONTROL.ATENDOFSEQUENCE);
                AddressSpaceBytes = analogGUIDevice.I2CRead("F1", 1).ToList();
            }
            else
            {
                // The window register number is 240 plus the RAM window spinner, written as two
                // hex digits. A value of 0 gives 240, which is "F0". With address 0x3C, the 16-bit
                // read address below becomes "F03C".
                string EndianWindow = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                analogGUIDevice.CommsWrite(EndianWindow, new byte[] { IndirectAddressConverted });
                analogGUIDevice.StopBitControl(CT210_constants.STOPBIT_CONTROL.ATENDOFSEQUENCE);
                // The 16-bit read takes the window register and the indirect address as one
                // four-digit hex string, and asks for one byte.
                AddressSpaceBytes = analogGUIDevice.I2CRead_16bitAddr(EndianWindow + IndirectAddressConverted.ToString("X2"), 1).ToList();
                // A reply with 14 at index 1 and 3 at index 5 is reported as a read time-out.
                // Streaming is resumed before the early return, so the pause above does not stay
                // in force.
                if (AddressSpaceBytes[1] == 14 && AddressSpaceBytes[5] == 3)
                {
                    MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
                        ReStartStreamingClass.ReStartStreaming();
                    return;
                }
            }
            // The byte read sits at index 4 of the reply list. It is written back as two
            // upper-case hex digits, so 10 becomes "0A".
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = AddressSpaceBytes[4].ToString("X2");
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                if (ICModel.CurrentIC.IsStreaming)
                    ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Writes one byte to an indirect address, after the same XML, address and tool checks as
        /// the read plus a check on the typed value. It writes the address byte to a RAM window
        /// register or to the IndirectAddress register. It then writes the value byte to the
        /// IndirectData register as the end of the sequence.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode indRWNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            try
            {
                // Parsing both attributes here rejects malformed XML before any bus traffic. The
                // later Split('x')[1] calls on these attributes therefore find a hex part after
                // the x.
                int TestAddress = Convert.ToInt32(indRWNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                int TestData = Convert.ToInt32(indRWNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte IndirectAddressConverted;
            try
            {
                IndirectAddressConverted = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte IndirectValueConverted;
            try
            {
                // IndirectValue holds either what the user typed or the result of the last
                // indirect read. Both reach this parse as hex text such as "0A", and the (byte)
                // cast keeps the low byte.
                IndirectValueConverted = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var analogGUIDevice = DeviceDictionary.GetDevDict(1);
            if (analogGUIDevice == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Streaming is paused only when DoStopStreamingDuringComms and IsStreaming are both
            // set. The same test after the data write decides the restart.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                if (ICModel.CurrentIC.IsStreaming)
                    analogGUIDevice.StopStreaming();
            }
            analogGUIDevice.StopBitControl(CT210_constants.STOPBIT_CONTROL.NOTATENDOFSEQUENCE);
            // Only Visible selects the windowed path. Any other visibility sends the address to
            // the register named by the IndirectAddress attribute.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                string EndianWindow = Convert.ToInt16(240 + RAMWindowValue.Value).ToString("X2");
                // In windowed mode the indirect address is written to the window register, for
                // example 0xF2.
                analogGUIDevice.CommsWrite(EndianWindow, new byte[] { IndirectAddressConverted });
            }
            else
                analogGUIDevice.CommsWrite(indRWNode.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { IndirectAddressConverted });
            // The end-of-sequence stop bit is set between the two writes, so the value write to
            // IndirectData is the transfer that carries it.
            analogGUIDevice.StopBitControl(CT210_constants.STOPBIT_CONTROL.ATENDOFSEQUENCE);
            analogGUIDevice.CommsWrite(indRWNode.Attributes["IndirectData"].Value.Split('x')[1], new byte[] { IndirectValueConverted });
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
            {
                if (ICModel.CurrentIC.IsStreaming)
                    ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The endian choice matters only for 16-bit values, so EndianStack is shown for Read16Bit
        /// and hidden for Read8Bit. With neither flag set, the panel is left as it was. Raising
        /// ReadButton's Click then runs ReadButton_Click, so the display refreshes at the new size
        /// straight away.
        /// </summary>
        private void ValueSizeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.Read16Bit)
                EndianStack.Visibility = Visibility.Visible;
            else if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
                EndianStack.Visibility = Visibility.Collapsed;
            ReadButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Display style and endian changes are handled entirely by EngineeringSettingsModel; these
        /// handlers only forward the click.
        /// </summary>
        private void DisplayStyleRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.DisplayStyleChange();
        }

        private void EndianRadioButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.EndianChange(); ;
        }

        /// <summary>
        /// Copies the engineering model's start-up flag into CTManModel, so both hold the same
        /// value after each click. The if/else sets the target to the same boolean as the source.
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp)
                CTManModel.ctManModel.DoReadSettingsAtStartUp = true;
            else
                CTManModel.ctManModel.DoReadSettingsAtStartUp = false;
        }

        /// <summary>
        /// Reads the flag that the check box is bound to in the constructor and copies it into
        /// TreeSettingsModel, so the tree settings hold the same stop-during-comms choice.
        /// </summary>
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            if (ICModel.CurrentIC.DoStopStreamingDuringComms)
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            else
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
        }

        /// <summary>
        /// The wait-for-acknowledge setting is copied into three places, CTManModel, ButtonsModel
        /// and the current IC, so each one holds the value the engineering model has after the
        /// click.
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.WaitForAckReset)
            {
                CTManModel.ctManModel.WaitForAckReset = true;
                ButtonsModel.buttonsModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;

            }
            else
            {
                CTManModel.ctManModel.WaitForAckReset = false;
                ButtonsModel.buttonsModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
            }
        }

        /// <summary>
        /// Copies the H-file write flag into TreeSettingsModel in the same way as the other mirror
        /// handlers.
        /// </summary>
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoWriteHFile)
                TreeSettingsModel.treeModel.DoWriteHFile = true;
            else
                TreeSettingsModel.treeModel.DoWriteHFile = false;
        }
        /// <summary>
        /// Power on and off go straight to the tool in slot 1. With no tool, only the error box is
        /// shown.
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
            {
                iqsDevice.PowerOn();
            }
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
                iqsDevice.PowerOff();
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// The numeric value stored in CTManModel.ICType is cast to the tool's IC_TYPE enum and
        /// sent as it stands.
        /// </summary>
        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
                iqsDevice.SetICType((CT210_constants.IC_TYPE)CTManModel.ctManModel.ICType);
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// The spinner value is rounded to one decimal before use, so 3.26 becomes 3.3. The rounded
        /// number is sent with SetDUTVoltage and then stored on the device's Voltage property,
        /// keeping the two equal.
        /// </summary>
        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if(iqsDevice!= null)
            {
                double Voltage = Math.Round((double)VoltageUpDown.Value, 1);  
                iqsDevice.SetDUTVoltage(Voltage);
                iqsDevice.Voltage = Voltage;
            }
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// Each speed option sends SetupComms with the current comms type taken from CTManModel and
        /// a speed code: slow is 3, medium is 2 and fast is 1. The same code is stored on the
        /// device, and the model's matching flag is set.
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
            {
                // A ComboBox selects one item at a time, so at most one of these three branches
                // runs. With none selected, nothing is sent.
                if (SlowCommsSpeedOption.IsSelected)
                {
                    iqsDevice.SetupComms((CT210_constants.COMMS_TYPE)CTManModel.ctManModel.CommsType, (CT210_constants.COMMS_SPEED)3);
                    CTManModel.ctManModel.CommsSpeed_Slow = true;
                    iqsDevice.CommsSpeed = (CT210_constants.COMMS_SPEED)3;
                }
                if (MediumCommsSpeedOption.IsSelected)
                {
                    iqsDevice.SetupComms((CT210_constants.COMMS_TYPE)CTManModel.ctManModel.CommsType, (CT210_constants.COMMS_SPEED)2);
                    CTManModel.ctManModel.CommsSpeed_Medium = true;
                    iqsDevice.CommsSpeed = (CT210_constants.COMMS_SPEED)2;
                }
                if (FastCommsSpeedOption.IsSelected)
                {
                    iqsDevice.SetupComms((CT210_constants.COMMS_TYPE)CTManModel.ctManModel.CommsType, (CT210_constants.COMMS_SPEED)1);
                    CTManModel.ctManModel.CommsSpeed_Fast = true;
                    iqsDevice.CommsSpeed = (CT210_constants.COMMS_SPEED)1;
                }
            }
            else
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// Stores the chosen pull-up, ready mode, ready pin and hex address both in CTManModel and
        /// on the device, then sends them with ConfigI2C. It then stops streaming and sends the
        /// event-mode setup again, restarting streaming if IsStreaming is set. Any option that is
        /// not selected leaves the device's earlier value, because each device property is set only
        /// inside its own if.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
            {
                if (PullUpsEnabledOption.IsSelected)
                {
                    CTManModel.ctManModel.PullUp_Enabled = true;
                    iqsDevice.PullUp = CT210_constants.I2C_PULLUP.ENABLED;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    CTManModel.ctManModel.PullUp_Disabled = true;
                    iqsDevice.PullUp = CT210_constants.I2C_PULLUP.DISABLED;
                }
                if (ReadyActiveHighOption.IsSelected)
                {
                    CTManModel.ctManModel.RDYActiveHigh = true;
                    iqsDevice.RDYUsage = CT210_constants.I2C_TYPE.NORDY_ACTIVE_HIGH;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    CTManModel.ctManModel.RDYActiveLow = true;
                    iqsDevice.RDYUsage = CT210_constants.I2C_TYPE.NORDY_ACTIVE_LOW;
                }
                if (NoReadyOption.IsSelected)
                {
                    CTManModel.ctManModel.NoRDY = true;
                    iqsDevice.RDYUsage = CT210_constants.I2C_TYPE.NORDY;
                }
                if (RDYPin6.IsSelected)
                {
                    CTManModel.ctManModel.RDYPin6 = true;
                    iqsDevice.RDYPin = CT210_constants.I2C_RDYPIN._6;
                }
                if (RDYPin8.IsSelected)
                {
                    CTManModel.ctManModel.RDYPin8 = true;
                    iqsDevice.RDYPin = CT210_constants.I2C_RDYPIN._8;
                }
                if (RDYPin10.IsSelected)
                {
                    CTManModel.ctManModel.RDYPin10 = true;
                    iqsDevice.RDYPin = CT210_constants.I2C_RDYPIN._10;
                }
                // The address text is read as hex, so "44" gives 0x44. The byte is copied back
                // into CTManModel.I2CAddress.
                iqsDevice.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                CTManModel.ctManModel.I2CAddress = iqsDevice.I2C_ADDRESS;

                // The device properties set just above are passed in, along with fixed values: a 2
                // ms stop, fast level shifters disabled, port 0 and byte-sized addresses.
                iqsDevice.ConfigI2C(iqsDevice.RDYUsage, iqsDevice.PullUp, iqsDevice.I2C_ADDRESS, iqsDevice.RDYPin, CT210_constants.I2C_STOP._2ms, iqsDevice.I2CPolling, CT210_constants.I2C_FASTLEVELSHIFTERS.DISABLED, CT210_constants.I2C_PORTNUM.PORT_0, CT210_constants.I2C_ADDRSIZE.BYTE);

                XmlNode ctSettingsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
                // Streaming is stopped here whatever the stop-during-comms option says, because
                // the event-mode command follows. It is restarted below only when IsStreaming is
                // set.
                iqsDevice.StopStreaming();
                if (iqsDevice.RDYUsage == CT210_constants.I2C_TYPE.NORDY)
                { 
                    // With no ready line, a CustomEventModeSetupNoRDY attribute takes the place of
                    // the default EventMode call. The attribute is a comma-separated list of hex
                    // bytes, such as "1A,02,FF", sent as one CustomCTCommand.
                    if (ctSettingsNode.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> customList = new List<byte>();
                        foreach (string num_str in ctSettingsNode.Attributes["CustomEventModeSetupNoRDY"].Value.Split(',').ToList())
                            customList.Add((byte)Convert.ToInt32(num_str, 16));

                        iqsDevice.CustomCTCommand(customList);
                    }
                    else
                        iqsDevice.EventMode(2, CTManModel.ctManModel.PollingSpeed, CTManModel.ctManModel.PollingDuration, CTManModel.ctManModel.PollingWindow, 1); //default
                }
                else
                {
                    // With a ready line, a CustomEventModeSetup attribute wins in the same way.
                    // Without one, an IQS700 on I2C gets EventMode700_ForceComms with the
                    // force-comms window address. Any other case gets EventMode with first
                    // argument 1 and last argument 0, where the no-ready default uses 2 and 1.
                    if (ctSettingsNode.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> customList = new List<byte>();
                        foreach (string num_str in ctSettingsNode.Attributes["CustomEventModeSetup"].Value.Split(',').ToList())
                            customList.Add((byte)Convert.ToInt32(num_str, 16));

                        iqsDevice.CustomCTCommand(customList);
                    }
                    else if((int)CTManModel.ctManModel.ICType == (int)IC_TYPE.IQS700 && (int)CTManModel.ctManModel.CommsType == (int)CT210_constants.COMMS_TYPE.COMMS_TYPE_I2C)
                        iqsDevice.EventMode700_ForceComms(CTManModel.ctManModel.PollingSpeed, CTManModel.ctManModel.PollingDuration, CTManModel.ctManModel.PollingWindow, CTManModel.ctManModel.StreamingEnable, CTManModel.ctManModel.Mode, CTManModel.ctManModel.UseReady, CTManModel.ctManModel.ForceCommsWindowAddress);
                    else
                        iqsDevice.EventMode(1, CTManModel.ctManModel.PollingSpeed, CTManModel.ctManModel.PollingDuration, CTManModel.ctManModel.PollingWindow, 0); //default
                }
                if (ICModel.CurrentIC.IsStreaming)
                    ReStartStreamingClass.ReStartStreaming();
            }
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// Overwrites the four application-wide Color_ resources with the palette entries for the
        /// chosen style. Style1 and Style2 are checked separately, and with neither checked the
        /// colours stay as they are. CreateEventsClass.GenerateEvents runs in every case.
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
            CreateEventsClass.GenerateEvents();
        }
        /// <summary>
        /// The tree model always receives the typed prefix, even an empty one. The session value
        /// and the shown current prefix change only for non-empty text. An empty box displays
        /// "-None-" and leaves the session value as it was.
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
                CurrentHFilePrefixText.Text = "-None-";
        }
        /// <summary>
        /// Clearing sets the tree model to an empty string but sets the session value to null. The
        /// two therefore hold different representations of "no prefix".
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";
            Session.thisSession.EngineeringSettings.HFilePrefix = null;
        }
        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine + "Software where the same prefix is not defined will not be able to import the H-file." + Environment.NewLine + "Take note: Changes made to prefix will persist when GUI is closed and re-opened", "H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// The logging interval text is parsed as a decimal integer. If parsing fails, the error
        /// box is shown and LoggingModel keeps its previous interval.
        /// </summary>
        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoggingModel.logModel.LoggingInterval = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Copies the spinner value into ButtonsModel.ATIDelay when pressed; changing the spinner
        /// alone does not call this handler.
        /// </summary>
        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            ButtonsModel.buttonsModel.ATIDelay = (int)ATIDelayUpDown.Value;
        }

        /// <summary>
        /// Copies the spinner into CTManModel's delay between power-on and read, in milliseconds as
        /// the property name states.
        /// </summary>
        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            CTManModel.ctManModel.DelayBetweenPowerOnandRead_ms = (int)PowerOnDelayUpDown.Value;
        }

        /// <summary>
        /// Reads the level of IOs 2, 4, 6 and 8 and writes LOW, HIGH or ERROR into each level text
        /// box. These texts are what Toggle_IO_Click later flips. On a DS200 tool the four pins are
        /// first configured as inputs.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
            {
                // DS200 tools are recognised by a case-insensitive "ds200" inside TypeOfTool. Each
                // combo's selected index is cast directly to IO_CONFIG_TYPE, so the combo items
                // must follow that enum's order.
                if (iqsDevice.TypeOfTool.ToLower().Contains("ds200"))
                {
                    iqsDevice.ConfigureIO(CT210_constants.IO_NR._2, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    iqsDevice.ConfigureIO(CT210_constants.IO_NR._4, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    iqsDevice.ConfigureIO(CT210_constants.IO_NR._6, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                    iqsDevice.ConfigureIO(CT210_constants.IO_NR._8, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.INPUT);
                }
                // In each reply, 14 at index 1 is shown as ERROR. Otherwise index 4 gives the
                // level: 1 is LOW and 2 is HIGH. Any other value leaves the previous text in the
                // box.
                var Result2 = iqsDevice.ReadIO(CT210_constants.IO_NR._2);
                if (Result2[1] == 14)
                    P2Level.Text = "ERROR";
                else if (Result2[4] == 1)
                    P2Level.Text = "LOW";
                else if (Result2[4] == 2)
                    P2Level.Text = "HIGH";

                var Result4 = iqsDevice.ReadIO(CT210_constants.IO_NR._4);
                if (Result4[1] == 14)
                    P4Level.Text = "ERROR";
                else if (Result4[4] == 1)
                    P4Level.Text = "LOW";
                else if (Result4[4] == 2)
                    P4Level.Text = "HIGH";

                var Result6 = iqsDevice.ReadIO(CT210_constants.IO_NR._6);
                if (Result6[1] == 14)
                    P6Level.Text = "ERROR";
                else if (Result6[4] == 1)
                    P6Level.Text = "LOW";
                else if (Result6[4] == 2)
                    P6Level.Text = "HIGH";

                var Result8 = iqsDevice.ReadIO(CT210_constants.IO_NR._8);
                if (Result8[1] == 14)
                    P8Level.Text = "ERROR";
                else if (Result8[4] == 1)
                    P8Level.Text = "LOW";
                else if (Result8[4] == 2)
                    P8Level.Text = "HIGH";
            }
            // These resets run even when no tool is connected. After a read the next toggle of
            // each pin configures it as an output again, which matters because a DS200 read has
            // just set all four as inputs.
            Pin2configured = false;
            Pin4configured = false;
            Pin6configured = false;
            Pin8configured = false;
        }

        /// <summary>
        /// The pin comes from the text after the first underscore in the sender's name, so a button
        /// named TogglePinButton_6 selects pin 6, and any other suffix does nothing. The shown
        /// level text is the only record of the pin state: LOW writes HIGH, HIGH writes LOW, and an
        /// empty or ERROR text only asks the user to read first.
        /// </summary>
        private void Toggle_IO_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice != null)
            {
                string IO_NR = (sender as Button).Name.Split('_')[1];
                switch (IO_NR)
                {
                    case "2":
                        // The output configuration is sent before the write and only once per flag
                        // reset, using the type currently chosen in ConfigureIO2Combo. The other
                        // three cases repeat this pattern for their own pin, combo and text box.
                        if (!Pin2configured)
                        {
                            iqsDevice.ConfigureIO(CT210_constants.IO_NR._2, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO2Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                            Pin2configured = true;
                        }
                        if(P2Level.Text == "LOW")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._2, CT210_constants.IO_STATE.HIGH);
                            P2Level.Text = "HIGH";
                        }  
                        else if (P2Level.Text == "HIGH")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._2, CT210_constants.IO_STATE.LOW);
                            P2Level.Text = "LOW";
                        }
                        else if (P2Level.Text == "" || P2Level.Text == "ERROR")
                        {
                            // The pin has already been switched to output above, even though no
                            // level is written in this case.
                            MessageBox.Show("No initial level read yet, click Read IO's");
                            break;
                        }
                        break;
                    case "4":
                        if (!Pin4configured)
                        {
                            iqsDevice.ConfigureIO(CT210_constants.IO_NR._4, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO4Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                            Pin4configured = true;
                        }
                        if (P4Level.Text == "LOW")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._4, CT210_constants.IO_STATE.HIGH);
                            P4Level.Text = "HIGH";
                        }
                        else if (P4Level.Text == "HIGH")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._4, CT210_constants.IO_STATE.LOW);
                            P4Level.Text = "LOW";
                        }
                        else if (P4Level.Text == "" || P4Level.Text == "ERROR")
                        {
                            MessageBox.Show("No initial level read yet, click Read IO's");
                            break;
                        }
                        break;
                    case "6":
                        if (!Pin6configured)
                        {
                            iqsDevice.ConfigureIO(CT210_constants.IO_NR._6, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO6Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                            Pin6configured = true;
                        }
                        if (P6Level.Text == "LOW")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._6, CT210_constants.IO_STATE.HIGH);
                            P6Level.Text = "HIGH";
                        }
                        else if (P6Level.Text == "HIGH")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._6, CT210_constants.IO_STATE.LOW);
                            P6Level.Text = "LOW";
                        }
                        else if (P6Level.Text == "" || P6Level.Text == "ERROR")
                        {
                            MessageBox.Show("No initial level read yet, click Read IO's");
                            break;
                        }
                        break;
                    case "8":
                        if (!Pin8configured)
                        {
                            iqsDevice.ConfigureIO(CT210_constants.IO_NR._8, (DS200_constants.IO_CONFIG_TYPE)ConfigureIO8Combo.SelectedIndex, DS200_constants.IO_CONFIG_INPUT_OUTPUT.OUTPUT);
                            Pin8configured = true;
                        }
                        if (P8Level.Text == "LOW")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._8, CT210_constants.IO_STATE.HIGH);
                            P8Level.Text = "HIGH";
                        }
                        else if (P8Level.Text == "HIGH")
                        {
                            iqsDevice.WriteIO(CT210_constants.IO_NR._8, CT210_constants.IO_STATE.LOW);
                            P8Level.Text = "LOW";
                        }
                        else if (P8Level.Text == "" || P8Level.Text == "ERROR")
                        {
                            MessageBox.Show("No initial level read yet, click Read IO's");
                            break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// NoRDYStack is shown only while NoReadyOption is the selected ready mode; every other
        /// selection collapses it.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NoReadyOption.IsSelected)
                NoRDYStack.Visibility = Visibility.Visible;
            else
                NoRDYStack.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The text is split on commas and each piece is read as hex, so "01,A2,3" becomes 0x01,
        /// 0xA2 and 0x03. If any piece fails to parse, including an empty piece from a trailing
        /// comma, the whole list is dropped and nothing is sent.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            var iqsDevice = DeviceDictionary.GetDevDict(1);
            if (iqsDevice == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            List<byte> customList = new List<byte>();
            try
            {
                foreach (string num_str in CustomCTText.Text.Split(',').ToList())
                    customList.Add((byte)Convert.ToInt32(num_str, 16));
            }
            catch
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("Custom command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            iqsDevice.CustomCTCommand(customList);
        }

        /// <summary>
        /// Turns the DS200 option flags into constants in CTManModel and applies them in order:
        /// voltage, peripheral bus, ready interrupt, the awaited SetupDevice call, and finally the
        /// GPIO8 frequency. Within each group the ifs run in sequence, so if several flags were
        /// true the last one wins. If none is true, the value stored earlier is used.
        /// </summary>
        private async void SetupDS200Button_Click(object sender, RoutedEventArgs e)
        {
            var DS = DeviceDictionary.GetDevDict(1);
            if (DS == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (CTManModel.ctManModel.DS200_Voltage_1_8V_Selected)
                CTManModel.ctManModel.DS200_Voltage = 1.8;
            if (CTManModel.ctManModel.DS200_Voltage_3_3V_Selected)
                CTManModel.ctManModel.DS200_Voltage = 3.3;
            DS.SetDUTVoltage(CTManModel.ctManModel.DS200_Voltage);

            if (CTManModel.ctManModel.DS200_BusSpeed_Standard_Selected)
                CTManModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.STANDARD;
            if (CTManModel.ctManModel.DS200_BusSpeed_Fast_Selected)
                CTManModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.FAST;
            if (CTManModel.ctManModel.DS200_BusSpeed_FastPlus_Selected)
                CTManModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.FASTPLUS;
            if (CTManModel.ctManModel.DS200_BusSpeed_FastPlusPlus_Selected)
                CTManModel.ctManModel.DS200_BusSpeed = DS200_constants.BUS_SPEED.FASTPLUSPLUS;
            DS.SetupPeripheral(CTManModel.ctManModel.DS200_BusSpeed, CTManModel.ctManModel.DS200SPIMode, CTManModel.ctManModel.DS200SPIBitOrder, CTManModel.ctManModel.DS200SPIFreq, CTManModel.ctManModel.IsSPI);
            
            if (CTManModel.ctManModel.DS200_ReadyActive_Low_Selected)
                CTManModel.ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.ACTIVE_LOW;
            if (CTManModel.ctManModel.DS200_ReadyActive_High_Selected)
                CTManModel.ctManModel.DS200_InterruptState = DS200_constants.INTERRUPT_STATE_SELECT.ACTIVE_HIGH;
            DS.SetInterrupt(DS200_constants.INTERRUPT_TYPES.READY, CTManModel.ctManModel.DS200_InterruptState, CTManModel.ctManModel.DS200_ReadyIO);
            
            if (CTManModel.ctManModel.DS200_Polling_Enabled)
                CTManModel.ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.POLL_ENABLED;
            else
                CTManModel.ctManModel.DS200_PollingState = DS200_constants.DEVICE_POLLING_STATE.POLL_DISABLED;

            if (CTManModel.ctManModel.DS200_ForceComms_Disable_Selected)
                CTManModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.DISABLE;
            if (CTManModel.ctManModel.DS200_ForceComms_Start_Selected)
                CTManModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.START;
            if (CTManModel.ctManModel.DS200_ForceComms_End_Selected)
                CTManModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.END;
            if (CTManModel.ctManModel.DS200_ForceComms_StartEnd_Selected)
                CTManModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.START_END;
            if (CTManModel.ctManModel.DS200_ForceComms_Stretch_Selected)
                CTManModel.ctManModel.DS200_ForceComms = DS200_constants.FORCE_COMMS.STRETCH;
            // DS200_I2CAddress is the byte parsed by DS200I2CAddress_TextChanged, passed as an
            // int. A literal 0 fills the argument between force comms and the SPI chip select.
            // Because this handler is async, the UI stays responsive while SetupDevice runs, and
            // SetGPIO8Freq waits for it to finish.
            await DS.SetupDevice(CTManModel.ctManModel.DS200_PollingState, CTManModel.ctManModel.DS200_PollingInterval, CTManModel.ctManModel.DS200PeriphType, CTManModel.ctManModel.DS200PeriphSelect,
            CTManModel.ctManModel.DS200_ReadyIO, (int)CTManModel.ctManModel.DS200_I2CAddress, CTManModel.ctManModel.DS200_ForceComms, 0, 
            CTManModel.ctManModel.DS200SPIChipSelectIO, CTManModel.ctManModel.DS200SPIChipSelectActive, CTManModel.ctManModel.DS200SPIPollingMode, CTManModel.ctManModel.DS200SPIAugmentFunc, 
            CTManModel.ctManModel.DS200SPIAugmentParms, CTManModel.ctManModel.IsAugmentSPI);
            // The GPIO8 frequency is set through CTManModel's own helper with the same tool
            // object, after device setup has completed.
            CTManModel.ctManModel.SetGPIO8Freq(DS);
        }

        /// <summary>
        /// Sends the ready interrupt again using DS200_InterruptState as last stored by
        /// SetupDS200Button_Click. This handler does not read the active-low or active-high flags
        /// itself.
        /// </summary>
        private void InterruptButton_Click(object sender, RoutedEventArgs e)
        {
            var DS = DeviceDictionary.GetDevDict(1);
            if (DS == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DS.SetInterrupt(DS200_constants.INTERRUPT_TYPES.READY, CTManModel.ctManModel.DS200_InterruptState, CTManModel.ctManModel.DS200_ReadyIO);
        }
        /// <summary>
        /// DS200 power on and power off use the same slot-1 tool as the generic power buttons, with
        /// the same no-tool check.
        /// </summary>
        private void DS200PowerOn_Click(object sender, RoutedEventArgs e)
        {
            var DS = DeviceDictionary.GetDevDict(1);
            if (DS == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DS.PowerOn();
        }
        private void DS200PowerOff_Click(object sender, RoutedEventArgs e)
        {
            var DS = DeviceDictionary.GetDevDict(1);
            if (DS == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DS.PowerOff();
        }
        /// <summary>
        /// Copies each refresh rate from ICModel.CurrentIC into its module timers as a TimeSpan in
        /// milliseconds, so 50 gives a 50 ms interval. The bar models take both the bar rate and
        /// the events rate, and the events rate also drives the events modules.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            TrackpadModule.TrackpadModel.trackpadModel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.TrackpadRefreshRate);
            SliderModule.SliderModel.sliderModel.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.SliderRefreshRate);
            foreach (BarModel model in BarModule.BarModule1.barModels)
            {
                model.dt_BarValues.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.BarRefreshRate);
                model.dt3_BarEventsSingle.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
                model.dt2_BarEventsMultiple.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
            }
            foreach (ScopeModel model in ScopeModule.ScopeModule1.scopeModels)
                model.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.ScopeRefreshRate);
            foreach (XYModel model in XYModule.XYModule.XYModels)
                model.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.XYRefreshRate);
            foreach (TextModel model in TextModule.TextModule1.TextModels)
                model.dt.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.TextModuleRefreshRate);
            foreach (EventsModel model in EventsModule.EventsModule1.EventsModels)
                model.dt_Events.Interval = new TimeSpan(0, 0, 0, 0, CommonModule.ICModel.CurrentIC.EventsRefreshRate);
        }
        /// <summary>
        /// When streaming, this stops the tool and starts streaming again so it resumes with the
        /// current settings. When not streaming, it does nothing.
        /// </summary>
        private void SetIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            if (ICModel.CurrentIC.IsStreaming)
            {
                var Device = DeviceDictionary.GetDevDict(1);
                Device.StopStreaming();
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The button's text is the only state here: "Log" turns Pico W logging on and relabels the
        /// button, and "Stop Logging" turns it off. Any other text changes nothing.
        /// </summary>
        private void LogRPiButton_Click(object sender, RoutedEventArgs e)
        {
            var Device = DeviceDictionary.GetDevDict(1);
            if (Device == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (LogRPiButton.Content.ToString() == "Log")
            {
                Device.raspberryPiPicoW.RPiLogging = true;
                LogRPiButton.Content = "Stop Logging";
            }
            else if (LogRPiButton.Content.ToString() == "Stop Logging")
            {
                Device.raspberryPiPicoW.RPiLogging = false;
                LogRPiButton.Content = "Log";
            }
        }
        /// <summary>
        /// The path is a plain concatenation with no separator added, so AppDataPath must end with
        /// one. For example "C:\Data\" and device "X" give "C:\Data\X_errorlog.txt". A missing file
        /// only shows a message.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            string filePath = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            if(File.Exists(filePath))
            {
                try
                {
                    // Start the Notepad process to open the file
                    Process.Start("notepad.exe", filePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"An error occurred: {ex.Message}");
                }
            }
            else
            MessageBox.Show("Errorlog not found");
        }

        /// <summary>
        /// Works like the Pico W logging toggle, but switches DS200Logging on the tool's ds200
        /// object, using DS200LogButton's text as the state.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            var Device = DeviceDictionary.GetDevDict(1);
            if (Device == null)
            {
                _ = Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (DS200LogButton.Content.ToString() == "Log")
            {
                Device.ds200.DS200Logging = true;
                DS200LogButton.Content = "Stop Logging";
            }
            else if (DS200LogButton.Content.ToString() == "Stop Logging")
            {
                Device.ds200.DS200Logging = false;
                DS200LogButton.Content = "Log";
            }
        }

        /// <summary>
        /// The text is parsed as hex on each change, so typing "4" then "44" stores 0x04 and then
        /// 0x44. Text that cannot be parsed, such as an empty box or a non-hex character, leaves
        /// the last good value in DS200_I2CAddress.
        /// </summary>
        private void DS200I2CAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                CTManModel.ctManModel.DS200_I2CAddress = (byte)Convert.ToInt32(DS200I2CAddress.Text, 16);
            }
            catch
            {
                //Just letting the user type, dont want errors
            }
        }

        /// <summary>
        /// Delegates to CTManModel.SetupDS200Manager; the DS200 controls bound in the constructor
        /// pick up whatever values it sets.
        /// </summary>
        private void DS200ResetDefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            CTManModel.ctManModel.SetupDS200Manager();
        }
        /// <summary>Counts the periodic toggle loops started, so that only the newest one toggles.</summary>
        private int periodRun;

        /// <summary>
        /// Toggles one pin at a fixed period while its check box stays checked, by raising the
        /// click on that pin's toggle button after each delay. Checking one pin disables the other
        /// three PeriodToggle controls. Unchecking re-enables all four and lets the running loop
        /// end after its current delay.
        /// </summary>
        private async void Pin_Period_Check_Click(object sender, RoutedEventArgs e)
        {
            // Trim strips only the listed characters from both ends of the name. Digits are never
            // stripped, so the Contains checks below still find the pin digit.
            string pin = (sender as CheckBox).Name.Trim(new char[] { '_', 'C', 'h', 'e', 'c', 'k',
                            '_', 'C', 'l', 'i', 'c', 'k' });
            int period = 0;
            bool toggle = (sender as CheckBox).IsChecked.Value;
            
            // An uncheck does not stop the loop directly. The loop re-reads IsChecked after its
            // next toggle and ends there.
            if (!toggle)
            {
                PeriodToggle_2.IsEnabled = true;
                PeriodToggle_4.IsEnabled = true;
                PeriodToggle_6.IsEnabled = true;
                PeriodToggle_8.IsEnabled = true;
                return;
            }

            // The first digit match, in the order 2, 4, 6, 8, picks both the period spinner and
            // the pin. The loop below repeats that same order of checks.
            if (pin.Contains("2"))
            {
                period = (int)Pin2_Period.Value;
                if(toggle)
                {
                    PeriodToggle_4.IsEnabled = false;
                    PeriodToggle_6.IsEnabled = false;
                    PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("4"))
            {
                period = (int)Pin4_Period.Value;
                if (toggle)
                {
                    PeriodToggle_2.IsEnabled = false;
                    PeriodToggle_6.IsEnabled = false;
                    PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("6"))
            {
                period = (int)Pin6_Period.Value;
                if (toggle)
                {
                    PeriodToggle_2.IsEnabled = false;
                    PeriodToggle_4.IsEnabled = false;
                    PeriodToggle_8.IsEnabled = false;
                }
            }
            else if (pin.Contains("8"))
            {
                period = (int)Pin8_Period.Value;
                if (toggle)
                {
                    PeriodToggle_2.IsEnabled = false;
                    PeriodToggle_4.IsEnabled = false;
                    PeriodToggle_6.IsEnabled = false;
                }
            }

            // Example: a first check sets periodRun to 1. If the box is unchecked and checked
            // again within one period, periodRun becomes 2, so the first loop wakes with run 1 and
            // stops. Only the second loop keeps toggling.
            int run = ++periodRun;
            while (toggle)
            {
                // The spinner value is used as milliseconds, so 500 toggles the pin about twice a
                // second, and each toggle flips the level once.
                await Task.Delay(period);
                // A newer loop, started by checking the box again, takes over; this one stops untoggled.
                if (run != periodRun) break;
                if (pin.Contains("2"))
                {
                    // Raising this click runs Toggle_IO_Click for the pin, so it follows that
                    // handler's rules. The level must first have been read with Read IO's;
                    // otherwise every tick shows the read-first message.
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
                // The check box is read again after each toggle. This, or a newer loop, ends the
                // loop.
                toggle = (sender as CheckBox).IsChecked.Value;         
            }
        }

        /// <summary>
        /// Opens the application data folder of the current IC in Windows Explorer.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string path = ICModel.CurrentIC.AppDataPath;
            // Open in explorer
            Process.Start("explorer.exe", path);
        }

        /// <summary>
        /// A change of IO type clears the pin's output flag, so the next toggle sends ConfigureIO
        /// with the new type.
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
        /// If the IC's XML has no /IC/CTSettings node, the CT settings and custom CT command tabs
        /// are hidden when the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings") == null)
            {
                CTSettingsTab.Visibility = Visibility.Collapsed;
                CustomCTCommandTab.Visibility = Visibility.Collapsed;
            }
        }
    }
}
