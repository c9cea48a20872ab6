/*
 * Code-behind for the engineering settings panel. It binds panel controls to the shared singletons
 * CTManagerModel.ctManModel and ICModel.CurrentIC, and passes plain read and write actions on to
 * EngineeringSettingsModel.engineeringSettingsModel. Hardware actions get the tool's DeviceWrapper
 * from DeviceDictionary.GetDevDict(1), and most of them show "No CT Tool connected" when it is
 * null. The indirect read and write handlers pause streaming when DoStopStreamingDuringComms is
 * set. They toggle the stop bit around an address write and a data transfer, then restart
 * streaming. Other handlers copy flags between models, apply timer intervals to the display
 * modules and save the H-file prefix into the IC's XML document.
 */
using BackEnd;
using BarModule;
using CommonModule;
using CTManagerModule;
using EventsModule;
using ScopeModule;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Xceed.Wpf.Toolkit;
using TextModule;
using TrackpadModule;
using XYModule;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {

        /// <summary>
        /// Wires the panel's controls to model properties by name. Because the models are static
        /// singletons, values edited here are shared with every other view that reads the same
        /// instances.
        /// </summary>
        public EngineeringSettingsView()
        {
            InitializeComponent();

            // Each call passes a source model, a control, a property name on that model and the
            // control's dependency property. Each mutually exclusive ComboBoxItem maps to its own
            // boolean on the model, not to a single enum value.
            CommonFunctions.BindData(CTManagerModel.ctManModel, VoltageUpDown, "VariableVoltage", DoubleUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PollingWindowUpDown, "PollingWindow", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, NoReadyOption, "NoRDY", ComboBoxItem.IsSelectedProperty);
            // The RDY pin, RDY mode, speed and pull-up items set here are the ones
            // ReconfigureI2CButton_Click and SetCommsSpeedButton_Click read back through
            // IsSelected.
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin6, "RDYPin6", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin8, "RDYPin8", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, RDYPin10, "RDYPin10", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CPollingCheck, "I2CPollingEnabled", CheckBox.IsCheckedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", ComboBoxItem.IsSelectedProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, I2CAddressText, "I2CAddressText", TextBox.TextProperty);

            // The DS200 controls use the same CTManagerModel properties that Button_Click and
            // InterruptButton_Click pass to the device.
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200Interrupt, "DS200Interrupt", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, InterruptSelect, "DS200InterruptSelect", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PeriphSelect, "DS200PeriphSelect", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(CTManagerModel.ctManModel, PeriphType, "DS200PeriphType", IntegerUpDown.ValueProperty);
            // This box is bound to the same "I2CAddressText" property as I2CAddressText above, so
            // both text boxes edit one shared address string.
            CommonFunctions.BindData(CTManagerModel.ctManModel, DS200I2CAddress, "I2CAddressText", TextBox.TextProperty);

            // These refresh rates are stored on ICModel.CurrentIC in milliseconds. Editing them
            // does not change any running timer until Button_Click_1 copies them into each
            // module's DispatcherTimer.
            CommonFunctions.BindData(ICModel.CurrentIC, BarRefreshRate, "BarRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, ScopeRefreshRate, "ScopeRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, EventsRefreshRate, "EventsRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TextModuleRefreshRate, "TextModuleRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, TrackpadRefreshRate, "TrackpadRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, XYRefreshRate, "XYRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, SliderRefreshRate, "SliderRefreshRate", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, KeyScanRefreshRate, "KeyScanRefreshRate", IntegerUpDown.ValueProperty);

            // ReportInterval_ms and DoStopStreamingDuringComms live on the current IC model. The
            // indirect read and write handlers read DoStopStreamingDuringComms to decide whether
            // to pause streaming.
            CommonFunctions.BindData(ICModel.CurrentIC, ReportIntervalUpDown, "ReportInterval_ms", IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(ICModel.CurrentIC, StopStreamingCommsCheck, "DoStopStreamingDuringComms", CheckBox.IsCheckedProperty);

        }


        /// <summary>
        /// Reading is done entirely by the engineering settings model. ValueSizeRadioButton_Click
        /// also triggers this handler by raising the button's Click event.
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.ReadButtonClick();
        }

        /// <summary>
        /// Writing is done entirely by the engineering settings model singleton.
        /// </summary>
        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            EngineeringSettingsModel.engineeringSettingsModel.WriteButtonClick();
        }

        /// <summary>
        /// Reads one byte through the IC's indirect register pair. The user's indirect address is
        /// written to an address register with the stop bit high. Then, with the stop bit low, a
        /// single byte is read back into IndirectValue.
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            // The register addresses come from attributes of this node in the loaded IC XML
            // document, written as text such as "0x3C".
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");

            //Check if address and data valid
            byte indirectDataAddress;
            // Everything after the first 'x' is parsed as hex, so "0x3C" gives "3C", which is 60.
            // A missing node, a missing attribute, a value with no 'x' or bad hex digits all throw
            // here and end the handler with "Error in XML" before any device traffic.
            try
            {
                Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                // The IndirectData register is written with an empty payload before the address
                // write. This 8-bit address write has to come first in the sequence.
                indirectDataAddress = (byte)Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Check if indirect address valid
            byte indirectAddress;
            // The user's IndirectAddress text is parsed as hex. The byte cast keeps only the low
            // eight bits, so "1FF" would become 0xFF rather than fail.
            try
            {
                //Get Value
                indirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Key 1 selects the single connected tool. The null check comes before any streaming
            // change, so an early exit here leaves streaming untouched.
            DeviceWrapper deviceWrapper = DeviceDictionary.GetDevDict(1);
            if (deviceWrapper == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Streaming is stopped only when the user asked for it and it is running. The same
            // condition is checked again on every exit path below to restart it.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                deviceWrapper.StopStreaming();
            }

            //Set stopbit high
            deviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_HIGH);

            //Write address
            deviceWrapper.CommsWrite_8bit(indirectDataAddress, new byte[0]);

            // The reply is a raw response frame, not just the data byte. Byte 4 holds the value
            // read, and bytes 1 and 5 are checked for the time-out case.
            List<byte> reply = new List<byte>();
            //Check if wrting 8-bit address
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                //Write Data
                deviceWrapper.CommsWrite((node.Attributes["IndirectAddress"].Value.Split('x')[1]), new byte[] { indirectAddress });
                //Set stopbit low
                deviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_LOW);

                //Read Value
                reply = deviceWrapper.I2CRead("F1", 1).ToList();
            }
            else
            {
                // In RAM-window mode the register address is 0xF0 plus the window number, as two
                // hex digits. For example, window 2 gives 0xF2, which becomes "F2".
                string startAddress = Convert.ToInt16(RAMWindowValue.Value + 0xF0).ToString("X2");

                //Write Data
                deviceWrapper.CommsWrite((startAddress), new byte[] { indirectAddress });
                //Set stopbit low
                deviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_LOW);

                //Read Value
                reply = deviceWrapper.I2CRead_16bitAddr(startAddress + indirectAddress.ToString("X2"), 1).ToList();

                //Check if comms timout
                if (reply[1] == 0x0E && reply[5] == 3)
                {
                    // A frame with 0x0E in byte 1 and 3 in byte 5 is reported as a read time-out.
                    // IndirectValue is then left unchanged.
                    System.Windows.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                    // Streaming is restarted before this early return, so a time-out does not
                    // leave streaming stopped.
                    if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
                    {
                        //If streaming before, restart streaming
                        ReStartStreamingClass.ReStartStreaming();
                    }

                    return;
                }
            }

            // Shown as two uppercase hex digits. For example, a reply byte of 10 is displayed as
            // "0A".
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = reply[4].ToString("X2");

            // The final restart matches the stop at the start, so streaming is resumed only if it
            // was paused by this handler.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                //If streaming before, restart streaming
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Writes one byte through the indirect register pair. It sends the address with the stop
        /// bit high, then sends the value to the IndirectData register with the stop bit low.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            //Get XML Node
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");

            //Check if address and data valid
            try
            {
                // Both XML attributes are parsed only to check them. The register names sent later
                // are the raw hex text after the 'x', not these parsed numbers.
                Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Check if indirect address valid
            byte indirectAddress;
            // The hex address parse works as in the read handler, with the same low-byte cast.
            try
            {
                //Get Value
                indirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            //Check if indirect value valid
            byte indirectValue;
            // IndirectValue is the same model property the read handler fills. A value just read
            // can therefore be edited and written back as it is.
            try
            {
                //Get Value
                indirectValue = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // All three inputs are checked before the tool is looked up, so a formatting error
            // never reaches the device.
            DeviceWrapper deviceWrapper = DeviceDictionary.GetDevDict(1);
            if (deviceWrapper == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Streaming is paused under the same condition the read handler uses, and restarted at
            // the end under that same condition.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                deviceWrapper.StopStreaming();
            }

            //Set stopbit high
            deviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_HIGH);

            // In RAM-window mode, the indirect address is written to the window register.
            // Otherwise the indirect address goes to the XML IndirectAddress register.
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                // The window register formula is the same as in the read handler: 0xF0 plus the
                // window number, in two hex digits.
                string startAddress = Convert.ToInt16(RAMWindowValue.Value + 0xF0).ToString("X2");
                //Write start address
                deviceWrapper.CommsWrite((startAddress), new byte[] { indirectAddress });
            }
            else
            {
                //Write address
                deviceWrapper.CommsWrite((node.Attributes["IndirectAddress"].Value.Split('x')[1]), new byte[] { indirectAddress });
            }

            //Set stopbit low
            deviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_LOW);

            //Write Data
            deviceWrapper.CommsWrite((node.Attributes["IndirectData"].Value.Split('x')[1]), new byte[] { indirectValue });

            // Restart streaming only if it was paused above.
            if (ICModel.CurrentIC.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                //If streaming before, restart streaming
                ReStartStreamingClass.ReStartStreaming();
            }
        }


        /// <summary>
        /// Shows the endian choice only for 16-bit values. If neither size flag is set, the
        /// visibility is left as it was.
        /// </summary>
        private void ValueSizeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if(EngineeringSettingsModel.engineeringSettingsModel.Read16Bit)
            {
                EndianStack.Visibility = Visibility.Visible;
            }
            else if(EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
            {
                EndianStack.Visibility = Visibility.Collapsed;
            }
            // Raising the Click event re-runs ReadButton_Click, so changing the value size
            // immediately re-reads with the new size.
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
        /// Copies the model's startup-read flag to CTManagerModel. The check box is assumed to have
        /// already updated the engineering settings model through its binding.
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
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
            // Copies the current IC's stop-streaming flag, set through the binding on
            // StopStreamingCommsCheck, into the tree settings model.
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
        /// Passes the wait-for-ack-reset choice to the three models that keep their own copy of the
        /// flag. Leaving out one of them would make that module behave differently from the others.
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Copies the write-H-file choice into the tree settings model.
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

        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Power on and power off both use the same tool lookup and the same error message.
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                DevDict.PowerOn();
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                DevDict.PowerOff();
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            // The stored ICType integer is cast straight to the IC_TYPE enum, so its value must
            // match an enum member.
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                DevDict.SetICType((CT210_constants.IC_TYPE)CTManagerModel.ctManModel.ICType);
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                // The value is rounded to one decimal place before it is sent, so 3.26 becomes
                // 3.3. The rounded value is also stored on the wrapper as its current voltage.
                double setVoltage = Math.Round(VoltageUpDown.Value.Value, 1);
                DevDict.SetDUTVoltage(setVoltage);
                DevDict.Voltage = setVoltage;
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Each selected speed option sends SetupComms with the stored comms type, sets the
        /// matching model flag and records the speed on the wrapper.
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                if (SlowCommsSpeedOption.IsSelected)
                {
                    DevDict.SetupComms((CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType, CT210_constants.COMMS_SPEED.SLOW);
                    CTManagerModel.ctManModel.CommsSpeed_Slow = true;
                    DevDict.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.SLOW;
                }
                if (MediumCommsSpeedOption.IsSelected)
                {
                    DevDict.SetupComms((CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType, CT210_constants.COMMS_SPEED.MEDIUM);
                    CTManagerModel.ctManModel.CommsSpeed_Medium = true;
                    DevDict.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.MEDIUM;
                }
                if (FastCommsSpeedOption.IsSelected)
                {
                    DevDict.SetupComms((CT210_constants.COMMS_TYPE)CTManagerModel.ctManModel.CommsType, CT210_constants.COMMS_SPEED.FAST);
                    CTManagerModel.ctManModel.CommsSpeed_Fast = true;
                    DevDict.CommsSpeed = BackEnd.CT210_constants.COMMS_SPEED.FAST;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Copies every selected I2C option into the model and the wrapper, then sends one
        /// ConfigI2C. After that it rebuilds the event mode setup and restarts streaming if it was
        /// running.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                // Any option group with nothing selected leaves the wrapper's earlier value in
                // place, and ConfigI2C then uses that earlier value.
                if (PullUpsEnabledOption.IsSelected)
                {
                    CTManagerModel.ctManModel.PullUp_Enabled = true;
                    DevDict.PullUp = CT210_constants.I2C_PULLUP.ENABLED;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    CTManagerModel.ctManModel.PullUp_Disabled = true;
                    DevDict.PullUp = CT210_constants.I2C_PULLUP.DISABLED;
                }
                if (ReadyActiveHighOption.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYActiveHigh = true;
                    DevDict.RDYUsage = CT210_constants.I2C_TYPE.RDY_ACTIVE_HIGH;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYActiveLow = true;
                    DevDict.RDYUsage = CT210_constants.I2C_TYPE.RDY_ACTIVE_LOW;
                }
                if (NoReadyOption.IsSelected)
                {
                    CTManagerModel.ctManModel.NoRDY = true;
                    DevDict.RDYUsage = CT210_constants.I2C_TYPE.NO_READY;
                }
                if (RDYPin6.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin6 = true;
                    DevDict.RDYPin = CT210_constants.I2C_RDYPIN.RDY_6;
                }
                if (RDYPin8.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin8 = true;
                    DevDict.RDYPin = CT210_constants.I2C_RDYPIN.RDY_8;
                }
                if (RDYPin10.IsSelected)
                {
                    CTManagerModel.ctManModel.RDYPin10 = true;
                    DevDict.RDYPin = CT210_constants.I2C_RDYPIN.RDY_10;
                }
                // The address text is read as hex, so "74" gives 0x74. It is stored on both the
                // wrapper and the model.
                DevDict.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                CTManagerModel.ctManModel.I2CAddress = DevDict.I2C_ADDRESS;


                // The stop setting is always STOP_ON here, and the polling flag is taken from the
                // wrapper as it stands.
                DevDict.ConfigI2C(DevDict.RDYUsage, DevDict.PullUp, DevDict.I2C_ADDRESS, DevDict.RDYPin, CT210_constants.I2C_STOP.STOP_ON, DevDict.I2CPolling);

                // The CTSettings node may hold a custom setup command that replaces the built-in
                // event mode call.
                XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
                //Stop Streaming
                DevDict.StopStreaming();

                // Without RDY, the custom command comes from CustomEventModeSetupNoRDY. If that
                // attribute is missing, EventMode is called with 2 as its first argument and 1 as
                // its last.
                if (DevDict.RDYUsage == CT210_constants.I2C_TYPE.NO_READY)
                {
                    if(node.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> ReadLbls = new List<byte>();
                        // The attribute holds comma-separated hex bytes, so "0A,1F" becomes the
                        // bytes 0x0A and 0x1F, sent as one custom command.
                        foreach (string lbl in node.Attributes["CustomEventModeSetupNoRDY"].Value.Split(',').ToList())
                        {
                            ReadLbls.Add((byte)Convert.ToInt32(lbl, 16));
                        }
                        DevDict.CustomCTCommand(ReadLbls);
                    }
                    else
                    {
                        DevDict.EventMode(2, CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, 1);
                    }
                }
                else {
                    // With RDY in use, a CustomEventModeSetup attribute takes priority over both
                    // built-in calls below.
                    if(node.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> ReadLbls = new List<byte>();
                        foreach (string lbl in node.Attributes["CustomEventModeSetup"].Value.Split(',').ToList())
                        {
                            ReadLbls.Add((byte)Convert.ToInt32(lbl, 16));
                        }
                        DevDict.CustomCTCommand(ReadLbls);
                    }
                    else if (CTManagerModel.ctManModel.ICType == 6 && CTManagerModel.ctManModel.CommsType == 9)
                    {
                        // This branch is used only when ICType is 6 and CommsType is 9. It passes
                        // the model's streaming, mode, ready and window address settings.
                        DevDict.EventMode700_ForceComms(CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, CTManagerModel.ctManModel.StreamingEnable, CTManagerModel.ctManModel.Mode, CTManagerModel.ctManModel.UseReady, CTManagerModel.ctManModel.ForceCommsWindowAddress);
                    }
                    else
                    {
                        // This is the default event mode call for RDY use: first argument 1, last
                        // argument 0.
                        DevDict.EventMode(1, CTManagerModel.ctManModel.PollingSpeed, CTManagerModel.ctManModel.PollingDuration, CTManagerModel.ctManModel.PollingWindow, 0);
                    }
                }

                // Streaming was stopped above whatever the stop-streaming flag says, so it is
                // restarted whenever the current IC reports that it is streaming.
                if (ICModel.CurrentIC.IsStreaming)
                {
                    //If streaming before, restart streaming
                    ReStartStreamingClass.ReStartStreaming();
                }
            }
            else
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Copies one of two colour sets into the four shared Color_n resources that the
        /// application uses.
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

            // If both styles were checked, this second block would run last and its colours would
            // win.
            if (Style2.IsChecked == true)
            {
                Application.Current.Resources["Color_1"] = Application.Current.Resources["Color_DarkGrey"];
                Application.Current.Resources["Color_2"] = Application.Current.Resources["Color_LightGrey"];
                Application.Current.Resources["Color_3"] = Application.Current.Resources["Color_DarkGrey"];
                Application.Current.Resources["Color_4"] = Application.Current.Resources["Color_LightBlue"];
            }

            // Events are generated again after the colour change.
            CommonModule.CreateEventsClass.GenerateEvents();
        }

        /// <summary>
        /// Sets the H-file prefix in the tree model, updates the label, and saves the prefix into
        /// the IC's GUI XML file so that it is still there after a restart.
        /// </summary>
        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text;
            // An empty prefix is shown as "-None-", not as a blank label.
            if (HFilePrefixText.Text != "")
            {
                CurrentHFilePrefixText.Text = HFilePrefixText.Text;
            }
            else
            {
                CurrentHFilePrefixText.Text = "-None-";
            }

            // The HFilePrefix attribute is created if it is missing, otherwise overwritten, so
            // later loads of the file always find it.
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if (node.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute attr = ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                attr.Value = HFilePrefixText.Text;
                node.Attributes.SetNamedItem(attr);
            }
            else
            {
                node.Attributes["HFilePrefix"].Value = HFilePrefixText.Text;
            }

            // The file path is XMLDataPath + DeviceName + "_GUI.xml". For a device named "ABC",
            // that is ABC_GUI.xml in that folder.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
        }

        /// <summary>
        /// Works like the set handler, but with an empty prefix. It still writes the attribute and
        /// saves the file, so the cleared state is kept too.
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";

            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if (node.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute attr = ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                attr.Value = "";
                node.Attributes.SetNamedItem(attr);
            }
            else
            {
                node.Attributes["HFilePrefix"].Value = "";
            }

            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
        }

        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine + "Software where the same prefix is not defined will not be able to import the H-file." + Environment.NewLine + "Take note: Changes made to prefix will persist when GUI is closed and re-opened", "H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Parses the logging interval as a decimal integer. On a parse failure the logging model
        /// keeps its previous interval.
        /// </summary>
        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoggingModel.logModel.LoggingInterval = Int32.Parse(EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch
            {
                MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // The up-down's nullable Value is read directly and copied to the buttons model.
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = ATIDelayUpDown.Value.Value;
        }

        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // Stores the power-on-to-read delay, in milliseconds, on the CT manager model.
            CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelayUpDown.Value.Value;
        }

        /// <summary>
        /// Reads the level of pins P4, P6 and P8 in turn and shows each result in its own text
        /// field.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict != null)
            {
                // A frame with 0x0E in byte 1 is shown as "ERROR". Otherwise byte 4 is decoded:
                // 0x01 means LOW and 0x02 means HIGH.
                byte[] p4LevelReply = DevDict.ReadIO(BackEnd.CT210_constants.IO_NR.P4);
                if (p4LevelReply[1] == 0x0E)
                {

                    P4Level.Text = "ERROR";
                }
                else
                {
                    // Any other value in byte 4 leaves the text as it was, so the field may still
                    // show an older reading.
                    if (p4LevelReply[4] == 0x01)
                    {
                        P4Level.Text = "LOW";
                    }
                    else if(p4LevelReply[4] == 0x02)
                    {
                        P4Level.Text = "HIGH";
                    }
                }

                byte[] p6LevelReply = DevDict.ReadIO(BackEnd.CT210_constants.IO_NR.P6);
                if (p6LevelReply[1] == 0x0E)
                {

                    P6Level.Text = "ERROR";
                }
                else
                {
                    if (p6LevelReply[4] == 0x01)
                    {
                        P6Level.Text = "LOW";
                    }
                    else if (p6LevelReply[4] == 0x02)
                    {
                        P6Level.Text = "HIGH";
                    }
                }

                byte[] p8LevelReply = DevDict.ReadIO(BackEnd.CT210_constants.IO_NR.P8);
                if (p8LevelReply[1] == 0x0E)
                {

                    P8Level.Text = "ERROR";
                }
                else
                {
                    if (p8LevelReply[4] == 0x01)
                    {
                        P8Level.Text = "LOW";
                    }
                    else if (p8LevelReply[4] == 0x02)
                    {
                        P8Level.Text = "HIGH";
                    }
                }
            }
        }

        /// <summary>
        /// The NoRDY settings panel is shown only while the no-RDY option is selected.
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
        /// Sends a command typed as comma-separated hex bytes.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            //Parse Text into list of bytes
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            List<byte> LblSetup = new List<byte>();
            try
            {
                // For example, "A0,01,FF" becomes the bytes 0xA0, 0x01 and 0xFF. If any one token
                // fails to parse, nothing is sent.
                foreach (string lbl in CustomCTText.Text.Split(',').ToList())
                {
                    LblSetup.Add((byte)Convert.ToInt32(lbl, 16));
                }
            }
            catch
            {
                MessageBox.Show("Custom command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DevDict.CustomCTCommand(LblSetup);
        }


        /// <summary>
        /// Sets up a DS200 peripheral. It parses the hex address into the wrapper and model, then
        /// calls SetupDevice with the bound type, peripheral select and interrupt select values,
        /// and 0 as the last argument.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            try
            {
                // This box shares its bound address text with I2CAddressText, so a change here is
                // shown in both places.
                DevDict.I2C_ADDRESS = (byte)Convert.ToInt32(DS200I2CAddress.Text, 16);
            }
            catch
            {
                System.Windows.MessageBox.Show("Unable to parse '" + DS200I2CAddress.Text + "' as a hex address", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            CTManagerModel.ctManModel.I2CAddress = DevDict.I2C_ADDRESS;

            DevDict.SetupDevice(CTManagerModel.ctManModel.DS200PeriphType, CTManagerModel.ctManModel.DS200PeriphSelect, CTManagerModel.ctManModel.DS200InterruptSelect, (int)DevDict.I2C_ADDRESS, 0);
        }

        private void InterruptButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Sends the bound DS200Interrupt value to the tool.
            DevDict.SetInterrupt(CTManagerModel.ctManModel.DS200Interrupt);
        }

        /// <summary>
        /// Power handling for the DS200 group is the same as for the main power buttons.
        /// </summary>
        private void DS200PowerOn_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DevDict.PowerOn();
        }

        private void DS200PowerOff_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            DevDict.PowerOff();
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Applies the refresh rates bound in the constructor to each module's timer. The values
        /// are in milliseconds, so a rate of 50 becomes a 50 ms interval.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TrackpadRefreshRate);
            SliderModule.SliderModel.sliderModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.SliderRefreshRate);
            // Every bar model gets the bar rate for its value timer. Its two event timers both get
            // the events rate.
            foreach (BarModel barModel in BarModule.BarModule1.barModels)
            {
                barModel.dt_BarValues.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.BarRefreshRate);
                barModel.dt3_BarEventsSingle.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
                barModel.dt2_BarEventsMultiple.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            }

            // Scope, XY, text and events models are applied in lists, so every open instance is
            // updated, not only the first.
            foreach (var singleScopeModel in ScopeModule.ScopeModule1.scopeModels)
            {
                singleScopeModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.ScopeRefreshRate);
            }
            foreach (var xyModel in XYModule.XYModule.XYModels)
            {
                xyModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.XYRefreshRate);
            }
            foreach (var textModel in TextModule.TextModule1.TextModels)
            {
                textModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TextModuleRefreshRate);
            }
            foreach (var eventsModel in EventsModule.EventsModule1.EventsModels)
            {
                eventsModel.dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            }
        }

        /// <summary>
        /// Does nothing unless the IC is streaming. Otherwise it stops streaming on the tool and
        /// calls the same ReStartStreaming used by the other handlers.
        /// </summary>
        private void SetIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            if (ICModel.CurrentIC.IsStreaming)
            {
                DeviceWrapper deviceWrapper = DeviceDictionary.GetDevDict(1);

                deviceWrapper.StopStreaming();
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// The button's text acts as the logging state. "Log" turns RPiLogging on and "Stop
        /// Logging" turns it off, and the label is flipped to match.
        /// </summary>
        private void LogRPiButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper DevDict = DeviceDictionary.GetDevDict(1);
            if (DevDict == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // If the button shows any other text, neither branch runs and the state is left
            // unchanged.
            if (LogRPiButton.Content.ToString() == "Log")
            {
                DevDict.raspberryPiPicoW.RPiLogging = true;
                LogRPiButton.Content = "Stop Logging";
                
            }
            else if (LogRPiButton.Content.ToString() == "Stop Logging")
            {
                DevDict.raspberryPiPicoW.RPiLogging = false;
                LogRPiButton.Content = "Log";
            }
            
        }

        /// <summary>
        /// Opens the error log, found at AppDataPath + DeviceName + "_errorlog.txt", in Notepad.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            //GUI Error Log
            string filePath = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";

            if (System.IO.File.Exists(filePath))
            {
                try
                {
                    // If Notepad cannot be started, the exception message is shown rather than
                    // passed on to the caller.
                    System.Diagnostics.Process.Start("notepad.exe", filePath);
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
    }
}
