/*
 * Code-behind for an engineering settings panel that drives the device held in slot 1 of
 * DeviceDictionary and keeps several shared singleton models in step. The constructor binds the
 * panel's controls to properties of CTManagerModel.ctManModel. Each click handler then reads its
 * inputs from EngineeringSettingsModel.engineeringSettingsModel or from the controls, checks them,
 * and sends raw register reads and writes, power, comms-speed or I2C configuration commands to the
 * device. Indirect register access takes its register addresses from the current IC's XML
 * document, and the H-file prefix handlers write back into that document and save it to disk. The
 * checkbox handlers copy flags from the engineering model into the other modules' models.
 */
using BackEnd;
using ButtonsModule;
using CommonModule;
using CTManagerModule;
using EventsModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using TreeSettingsModule;
using Xceed.Wpf.Toolkit;

namespace GenericGUI
{
    public partial class EngineeringSettingsView : UserControl
    {
        public EngineeringSettingsView()
        {
            InitializeComponent();

            // Each control is bound to the property of the same shared model instance; nameof
            // keeps the binding path in step if a property is renamed. The comms-speed, RDY and
            // pull-up options bind their IsSelected to one model flag each, so the model holds the
            // last selection between visits to the panel.
            BindData(CTManagerModel.ctManModel, VoltageUpDown, nameof(CTManagerModel.ctManModel.VariableVoltage), DoubleUpDown.ValueProperty);
            BindData(CTManagerModel.ctManModel, PollingWindowUpDown, nameof(CTManagerModel.ctManModel.PollingWindow), IntegerUpDown.ValueProperty);
            BindData(CTManagerModel.ctManModel, SlowCommsSpeedOption, nameof(CTManagerModel.ctManModel.CommsSpeed_Slow), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, MediumCommsSpeedOption, nameof(CTManagerModel.ctManModel.CommsSpeed_Medium), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, FastCommsSpeedOption, nameof(CTManagerModel.ctManModel.CommsSpeed_Fast), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, ReadyActiveHighOption, nameof(CTManagerModel.ctManModel.RDYActiveHigh), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, ReadyActiveLowOption, nameof(CTManagerModel.ctManModel.RDYActiveLow), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, NoReadyOption, nameof(CTManagerModel.ctManModel.NoRDY), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, PullUpsDisabledOption, nameof(CTManagerModel.ctManModel.PullUp_Disabled), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, PullUpsEnabledOption, nameof(CTManagerModel.ctManModel.PullUp_Enabled), ListViewItem.IsSelectedProperty);
            BindData(CTManagerModel.ctManModel, I2CAddressText, nameof(CTManagerModel.ctManModel.I2CAddressText), TextBox.TextProperty);

        }



        /// <summary>
        /// Reads Offset+1 bytes starting at the hex Address and shows only the last of them. For
        /// example, Offset "2" requests 3 bytes and shows TestReadData[6], because the data bytes
        /// of a response start at index 4.
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            // The same null check as the power and comms handlers.
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (EngineeringSettingsModel.engineeringSettingsModel.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;

            }
            try
            {
                // The parsed number is discarded; this only checks that Address is valid hex
                // (Convert accepts an optional 0x prefix), and the original string is what gets
                // passed to I2CRead.
                Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            }
            catch
            {
                System.Windows.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            int Offset;
            try
            {
                // Offset is decimal, not hex, and a null Offset counts as 0.
                Offset = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset ?? "0");
            }
            catch
            {
                System.Windows.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte[] TestReadData = dev.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, Offset + 1);
            // A response with 0x0E at index 1 and 0x03 at index 5 is reported as a read time-out,
            // and Value is left unchanged.
            if (TestReadData[1] == 0x0E && TestReadData[5] == 0x03)
            {
                System.Windows.MessageBox.Show("I2CRead Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Shown as two upper-case hex digits, so 10 becomes "0A".
            EngineeringSettingsModel.engineeringSettingsModel.Value = TestReadData[4 + Offset].ToString("X2");

        }

        /// <summary>
        /// Read-modify-write: reads the bytes from Address up to and including Offset, replaces the
        /// last one with the new value, and writes all of them back starting at Address. The
        /// earlier bytes are therefore rewritten with their current contents. For example, Offset
        /// "1", Value "FF" and a read payload of 12 34 produce a write of 12 FF.
        /// </summary>
        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte[] TestWriteData;
            byte writeValue=0;
            if (EngineeringSettingsModel.engineeringSettingsModel.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;

            }

            if (EngineeringSettingsModel.engineeringSettingsModel.Value == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;

            }
            int DataSize;
            try
            {
                Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                // DataSize is the decimal offset, parsed the same way as in the read handler; null
                // counts as 0.
                DataSize = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset ?? "0");
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // The cast keeps only the low 8 bits, so "1FF" is written as 0xFF.
                writeValue = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Value, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            List<byte> writeBytes = new List<byte>();

            // The read runs with stop-bit control disabled, and stop-bit control is enabled again
            // before the write.
            dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.DISABLED);
            byte[] testReadData = dev.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, DataSize + 1);
            if (testReadData[1] == 0x0E && testReadData[5] == 0x03)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                testReadData[4 + DataSize] = writeValue;
                // The bound is inclusive, so DataSize+1 payload bytes (indices 4 to 4+DataSize)
                // are copied, the last of them already replaced by writeValue.
                for (int i = 0; i <= DataSize; i++)
                    writeBytes.Add(testReadData[4 + i]);
            }
            dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
            TestWriteData = dev.CommsWrite(EngineeringSettingsModel.engineeringSettingsModel.Address, writeBytes.ToArray());

            // A write response with 0x0E at index 1 is a failure; Value is set to "ERROR" so the
            // bound field shows it.
            if (TestWriteData[1] == 0x0E)
            {
                EngineeringSettingsModel.engineeringSettingsModel.Value = "ERROR";
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Write Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else
            {
                // After a successful write, the tree settings are read back only when the
                // read-at-start-up option is on.
                if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp == true)
                {
                    TreeSettingsModel.treeModel.Read();
                }

            }


        }

        /// <summary>
        /// Indirect read. Writes an empty payload to the register numbered by the XML IndirectData
        /// attribute. It then writes the user's IndirectAddress either to the XML IndirectAddress
        /// register or to a RAM-window register, and reads one byte back. Streaming is paused
        /// around the access only when the stop-streaming option is set and the IC is streaming.
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode selectNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            byte IndirectData;
            try
            {
                // Both XML attributes must look like "0xF0": Split('x')[1] takes the text after
                // the x, so a value without an x throws here and is reported as an XML error. The
                // parsed address is discarded; only the raw attribute string is used later.
                Convert.ToInt32(selectNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                IndirectData = (byte)Convert.ToInt32(selectNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte IndirectAddress;
            try
            {
                // The user's hex IndirectAddress is truncated to one byte by the cast.
                IndirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            byte[] ReadData = new byte[] { 0x00 };
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // This pause and the restarts below use the same condition, so every return path after
            // the pause restarts streaming under the same condition.
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                dev.StopStreaming();
            }
            dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.DISABLED);
            // The XML IndirectData value is used here as an 8-bit register number with no data
            // bytes.
            dev.CommsWrite_8bit(IndirectData, new byte[0]);


            // A collapsed RAM window selects the plain mode: the address goes to the XML
            // IndirectAddress register, and the result is read from the fixed address string
            // "0xF1".
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                dev.CommsWrite(selectNode.Attributes["IndirectAddress"].Value, new byte[] { IndirectAddress });
                dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
                ReadData = dev.I2CRead("0xF1", 1).ToList().ToArray();
            }
            else
            {
                // The window register is 240 plus the up-down value, in hex. For example, 3 gives
                // 243, which is "F3". A null up-down value makes the sum null, and the ?? turns it
                // into "00".
                string comAddress = ((240 + RAMWindowValue.Value)?? 0).ToString("X2");
                dev.CommsWrite(comAddress, new byte[] { IndirectAddress });
                dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
                // The 16-bit address is the window register text followed by the indirect address,
                // so "F3" and 0x2A give "F32A".
                ReadData = dev.I2CRead_16bitAddr(comAddress + IndirectAddress.ToString("X2"), 1).ToList().ToArray();
                // Only the RAM-window branch checks for a time-out, and it restarts streaming
                // before its early return so that streaming does not stay paused.
                if (ReadData[1] == 0x0E && ReadData[5] == 0x03)
                {
                    System.Windows.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
                    {
                        ReStartStreamingClass.ReStartStreaming();
                    }

                    return;
                }
            }
            // The single data byte sits at index 4 of the response and is shown as two hex digits.
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = ReadData[4].ToString("X2");
            
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }

        }

        /// <summary>
        /// Indirect write. Both XML attributes are checked only for format; here the data byte
        /// comes from the user's IndirectValue, not from XML. The address goes out first with
        /// stop-bit control disabled. The value is then written, with stop-bit control enabled, to
        /// the register named by the XML IndirectData attribute.
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode selectNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            byte IndirectData;
            try
            {
                Convert.ToInt32(selectNode.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                Convert.ToInt32(selectNode.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte IndirectAddress;
            try
            {
                IndirectAddress = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            try
            {
                IndirectData = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                dev.StopStreaming();
            }
            dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.DISABLED);
            // Only Visible selects the RAM-window branch here, whereas the indirect read uses the
            // window for any state other than Collapsed.
            if ((int)EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == (int)Visibility.Visible)
            {
                // The same window-register formula as the indirect read: 240 plus the up-down
                // value in hex, or "00" when the value is null.
                string comAddress = ((240 + RAMWindowValue.Value) ?? 0).ToString("X2");
                // In RAM-window mode IndirectAddress is written to the window register, as in the
                // indirect read.
                dev.CommsWrite(comAddress, new byte[] { IndirectAddress });
            }
            else
            {
                dev.CommsWrite(selectNode.Attributes["IndirectAddress"].Value, new byte[] { IndirectAddress });
            }

            dev.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
            // The attribute string, including its 0x prefix, is passed to CommsWrite as the
            // register address.
            dev.CommsWrite(selectNode.Attributes["IndirectData"].Value, new byte[] { IndirectData });

            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true && ICModel.CurrentIC.IsStreaming)
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Copies the engineering model's read-at-start-up flag into CTManagerModel so both models
        /// hold the same value.
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp == true)
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
            }
        }

        /// <summary>
        /// Copies the stop-streaming flag into the tree settings model.
        /// </summary>
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms == true)
            {
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }

        /// <summary>
        /// The wait-for-ack flag is kept in three models (CT manager, buttons and current IC), and
        /// all three are set to the same value.
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.WaitForAckReset == true)
            {
                CTManagerModel.ctManModel.WaitForAckReset = true;
                ButtonsModel.buttonsModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;
            }
            else
            {
                CTManagerModel.ctManModel.WaitForAckReset = false;
                ButtonsModel.buttonsModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
            }
        }

        /// <summary>
        /// Copies the write-H-file flag into the tree settings model.
        /// </summary>
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            if (EngineeringSettingsModel.engineeringSettingsModel.DoWriteHFile == true)
            {
                TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                TreeSettingsModel.treeModel.DoWriteHFile = false;
            }
        }

        /// <summary>
        /// Like every device handler here, it does nothing but show an error when slot 1 of
        /// DeviceDictionary has no device.
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            dev.PowerOn();
        }
        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            dev.PowerOff();
        }
        /// <summary>
        /// The model's ICType is cast straight to the IC_TYPE enum, so the model must hold a value
        /// of that enum.
        /// </summary>
        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            dev.SetICType((CT210_constants.IC_TYPE)CTManagerModel.ctManModel.ICType);
        }

        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper  dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Rounded to one decimal place before it is sent, so 3.27 becomes 3.3. The rounded
            // value is also stored in dev.Voltage.
            double voltage = Math.Round(VoltageUpDown.Value.Value, 1);
            dev.SetDUTVoltage(voltage);
            dev.Voltage = voltage;
        }

        /// <summary>
        /// Each selected option configures I2C at its speed, sets its model flag and records the
        /// speed on the device. The checks are independent, so if more than one option were
        /// selected, the last one applied would win.
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                System.Windows.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (SlowCommsSpeedOption.IsSelected == true)
            {
                dev.SetupComms(CT210_constants.COMMS_TYPE.I2C, CT210_constants.COMMS_SPEED.COMMS_SPEED_100kHz);
                CTManagerModel.ctManModel.CommsSpeed_Slow = true;
                dev.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_100kHz;
            }
            if (MediumCommsSpeedOption.IsSelected == true)
            {
                dev.SetupComms(CT210_constants.COMMS_TYPE.I2C, CT210_constants.COMMS_SPEED.COMMS_SPEED_400kHz);
                CTManagerModel.ctManModel.CommsSpeed_Medium = true;
                dev.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_400kHz;
            }
            if (FastCommsSpeedOption.IsSelected == true)
            {
                dev.SetupComms(CT210_constants.COMMS_TYPE.I2C, CT210_constants.COMMS_SPEED.COMMS_SPEED_800kHz);
                CTManagerModel.ctManModel.CommsSpeed_Fast = true;
                dev.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_800kHz;
            }
        }

        /// <summary>
        /// Copies the selected pull-up and RDY options to the model and the device. It then sets
        /// the device's I2C address from the hex text and calls ConfigI2C with those values and
        /// fixed remaining options. The RDY choice then decides between wait-for-RDY with event
        /// mode 2, and polling with event mode 1.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (PullUpsEnabledOption.IsSelected == true)
            {
                CTManagerModel.ctManModel.PullUp_Enabled = true;
                dev.PullUp = CT210_constants.I2C_PULLUP.ENABLED;
            }
            if (PullUpsDisabledOption.IsSelected == true)
            {
                CTManagerModel.ctManModel.PullUp_Disabled = true;
                dev.PullUp = CT210_constants.I2C_PULLUP.DISABLED;
            }
            if(ReadyActiveHighOption.IsSelected == true)
            {
                CTManagerModel.ctManModel.RDYActiveHigh = true;
                dev.RDYUsage = CT210_constants.I2C_TYPE.USE_RDY_ACTIVE_HIGH;
            }
            if (ReadyActiveLowOption.IsSelected == true)
            {
                CTManagerModel.ctManModel.RDYActiveLow = true;
                dev.RDYUsage = CT210_constants.I2C_TYPE.USE_RDY_ACTIVE_LOW;
            }
            if (NoReadyOption.IsSelected == true)
            {
                CTManagerModel.ctManModel.NoRDY = true;
                dev.RDYUsage = CT210_constants.I2C_TYPE.NO_RDY;
            }

            // The address text is hex, and the cast keeps its low byte: "74" gives 0x74.
            dev.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
            CTManagerModel.ctManModel.I2CAddress = dev.I2C_ADDRESS;
            

            dev.ConfigI2C(dev.RDYUsage, dev.PullUp, dev.I2C_ADDRESS, CT210_constants.I2C_RDYPIN.RDY_IS_P7, CT210_constants.I2C_STOP.NO_STOP, CT210_constants.I2C_POLL.I2C_POLL_SRTH, CT210_constants.I2C_FASTLEVELSHIFTERS.NORMAL, CT210_constants.I2C_PORTNUM.PORT1, CT210_constants.I2C_ADDRSIZE.BITS_8);
            
            
            // Without RDY, the polling window from the up-down control is passed to EventMode
            // together with an extra trailing argument; with RDY, the window is passed without it.
            if (dev.RDYUsage == CT210_constants.I2C_TYPE.NO_RDY)
            {
                dev.WaitForRDY(false);
                dev.EventMode(1, 100, 3000, PollingWindowUpDown.Value.Value, 1);
            }
            else
            {
                dev.WaitForRDY(true);
                dev.EventMode(2, 100, 3000, PollingWindowUpDown.Value.Value);
            }
        }

        /// <summary>
        /// Creates a path binding on Source and attaches it to the given dependency property; the
        /// binding mode and update trigger are that property's defaults.
        /// </summary>
        public void BindData(Object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding labelBinding = new Binding
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };

            control.SetBinding(propToBindTo, labelBinding);
        }

        private void ApplyStyleButton_Click(object sender, RoutedEventArgs e)
        {

            // Each style replaces the shared Color_1 to Color_4 application resources with other
            // named colour resources. If neither style is checked, no colours change, and only the
            // events are generated again.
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
        /// Applies the prefix to the tree model and shows "-None-" when it is empty. It then stores
        /// the prefix on the WriteHFile node of the IC XML, creating the attribute if it is
        /// missing, and saves the document so the prefix is kept after a restart.
        /// </summary>
        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {

            TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text;
            if (HFilePrefixText.Text != "")
            {
                CurrentHFilePrefixText.Text = HFilePrefixText.Text;
            }
            else
            {
                CurrentHFilePrefixText.Text = "-None-";
            }

            XmlNode selectNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if(selectNode.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute createAttrib = ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                createAttrib.Value = HFilePrefixText.Text;
                selectNode.Attributes.SetNamedItem(createAttrib);
            }
            else
            {
                selectNode.Attributes["HFilePrefix"].Value = HFilePrefixText.Text;
            }
            // The file path is XMLDataPath followed by DeviceName and "_GUI.xml"; for example,
            // device name "ABC" gives ABC_GUI.xml in that folder.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            
        }

        /// <summary>
        /// Clears the prefix in the model, both text fields and the XML, leaving an empty
        /// HFilePrefix attribute, and saves the document the same way as the set handler.
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {

            TreeSettingsModel.treeModel.HFilePrefix = "";
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";
            XmlNode selectNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if (selectNode.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute createAttrib = ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                createAttrib.Value = "";
                selectNode.Attributes.SetNamedItem(createAttrib);
            }
            else
            {
                selectNode.Attributes["HFilePrefix"].Value = "";
            }
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
        }

        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + Environment.NewLine
                + "Software where the same prefix is not defined will not be able to import the H-file."+ Environment.NewLine
                +"Take note: Changes made to prefix will persist when GUI is closed and re-opened", "H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// If the text is not an integer, the logging model keeps its previous interval.
        /// </summary>
        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            

            try
            {
                LoggingModel.logModel.LoggingInterval = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch (Exception)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // ATIDelayUpDown.Value is nullable, and .Value reads the number it holds.
            ButtonsModel.buttonsModel.ATIDelay = ATIDelayUpDown.Value.Value;
        }

        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelayUpDown.Value.Value;
        }

        /// <summary>
        /// Reads pins P4, P6 and P8 in turn. A response with 0x0E at index 1 shows ERROR, a data
        /// byte of 1 shows LOW and 2 shows HIGH. Any other data byte leaves the previous text as it
        /// was. With no device it returns without a message.
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                return;
            }
            byte[] data = dev.ReadIO(CT210_constants.IO_NR.IO_P4);
            if (data[1] == 0x0E)
            {
                P4Level.Text = "ERROR";
            }
            else if(data[4] == 1)
            {
                P4Level.Text = "LOW";
            }
            else if(data[4] ==2)
            {
                P4Level.Text = "HIGH";
            }

            data = dev.ReadIO(CT210_constants.IO_NR.IO_P6);
            if (data[1] == 0x0E)
            {
                P6Level.Text = "ERROR";
            }
            else if (data[4] == 1)
            {
                P6Level.Text = "LOW";
            }
            else if (data[4] == 2)
            {
                P6Level.Text = "HIGH";
            }

            data = dev.ReadIO(CT210_constants.IO_NR.IO_P8);
            if (data[1] == 0x0E)
            {
                P8Level.Text = "ERROR";
            }
            else if (data[4] == 1)
            {
                P8Level.Text = "LOW";
            }
            else if (data[4] == 2)
            {
                P8Level.Text = "HIGH";
            }
        }

        /// <summary>
        /// The no-RDY settings panel is shown only while the No-RDY option is selected.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(NoReadyOption.IsSelected == true)
            {
                NoRDYStack.Visibility = Visibility.Visible;
            }
            else
            {
                NoRDYStack.Visibility = Visibility.Collapsed;
            }
        }
    }
}
