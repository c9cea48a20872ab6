/*
 * Code-behind for a WPF settings panel that works with the device returned by
 * DeviceDictionary.GetDevDict(1). It reads and writes raw register bytes over I2C, both directly
 * and through an indirect address/data register pair named in the loaded IC XML, and it sends
 * power, voltage, speed, pull-up, ready-pin and event-mode settings to that device. Most inputs
 * come from the EngineeringSettingsModel singleton, which the handlers read at click time, while
 * the constructor binds a set of controls straight to the CTManagerModel singleton. Direct reads
 * take data bytes from index 4 of the returned array, and direct writes first read the register
 * block, patch it and send it back. Four private flags remember which number format and byte order
 * the Value text is currently in, so the radio-button handlers convert it only when the selection
 * really changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using BackEnd;
using System.Xml;
using EngineeringSettingsModule;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {
        /// <summary>
        /// Together with DisplayIntActive, this records the format the model's Value text is
        /// currently written in, starting as hex. DisplayStyleRadioButton_Click compares it with
        /// the newly selected HexDisplay/IntDisplay, converts only on a real change, and then flips
        /// both flags.
        /// </summary>
        bool DisplayHexActive = true;
        bool DisplayIntActive = false;

        /// <summary>
        /// Byte-order counterpart of the display flags: records which order the current Value text
        /// is in, starting as little-endian, so EndianRadioButton_Click swaps bytes only when the
        /// model's selection differs from it. The two flags are always set as a pair, one true and
        /// one false.
        /// </summary>
        bool BigEndianActive = false;
        bool LittleEndianActive = true;

        public EngineeringSettingsView()
        {
            // InitializeComponent must run first because it creates the named controls that the
            // bindings below attach to.
            InitializeComponent();
            // Each call binds one control property to the CTManagerModel property of the given
            // name. The voltage, polling window, speed, ready-pin and pull-up choices and the I2C
            // address text therefore show the shared model's values, and the Set and Reconfigure
            // buttons later read these controls back.
            BindData(CTManagerModule.CTManagerModel.ctManModel, VoltageUpDown, "VariableVoltage", 
                DoubleUpDown.ValueProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, PollingWindowUpDown, "PollingWindow", 
                Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty);

            // The three speed items are bound to separate boolean model properties;
            // SetCommsSpeedButton_Click decides what to send from each item's IsSelected state.
            BindData(CTManagerModule.CTManagerModel.ctManModel, SlowCommsSpeedOption, "CommsSpeed_Slow", 
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, MediumCommsSpeedOption, "CommsSpeed_Medium", 
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, FastCommsSpeedOption, "CommsSpeed_Fast", 
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, ReadyActiveHighOption, "RDYActiveHigh",
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, ReadyActiveLowOption, "RDYActiveLow",
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, NoReadyOption, "NoRDY",
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, PullUpsDisabledOption, "PullUp_Disabled", 
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, PullUpsEnabledOption, "PullUp_Enabled", 
                ListBoxItem.IsSelectedProperty);

            BindData(CTManagerModule.CTManagerModel.ctManModel, I2CAddressText, "I2CAddressText", 
                TextBox.TextProperty);
        }

        /// <summary>
        /// Method to read out register value of IC
        /// Value is read out on offset from start address
        /// This can be specified as 8- or 16-bit
        /// Number format can be set to decimal or hexadecimal
        /// 16-bit values can be read in either 'big' endian or 'little' endian
        /// </summary>
        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Read flow: check the device, check the hex address, parse the decimal offset, read
            // Offset+1 or Offset+2 bytes from the start address, then format the bytes at the
            // offset into Value. Each failed check shows a message box and returns before any bus
            // traffic.
            var device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Only the empty string is rejected here; any other text is checked as hex in the next
            // step.
            if (EngineeringSettingsModel.engineeringSettingsModel.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // The parsed number is discarded. This call only proves the text is hex, because
                // I2CRead below takes the address as the original string: "3A" passes, while "3G"
                // lands in the catch.
                Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            }
            catch 
            {
                System.Windows.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            
            int Offset;
            try
            {
                // Offset is decimal, not hex, and a null model value counts as 0; "10" means ten
                // bytes past the start address.
                Offset = Int32.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset != null ? 
                    EngineeringSettingsModel.engineeringSettingsModel.Offset : "0");
            }
            catch
            {
                System.Windows.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The 36-byte array is only a placeholder; it is replaced by whatever I2CRead returns.
            byte[] response = new byte[36];
            try
            {
                // The read always starts at the register address itself and covers everything up
                // to the target, so the byte count is Offset + 1 for 8-bit and Offset + 2 for
                // 16-bit values. With Offset 3 in 16-bit mode, five bytes are read and the value
                // sits in the last two.
                if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
                {
                    response = device.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, Offset + 1);
                }
                else
                {
                    response = device.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, Offset + 2);
                }
            }
            catch 
            {
                // Any exception from the device call ends the handler with a message and leaves
                // Value unchanged.
                System.Windows.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The code treats 14 at index 1 together with 3 at index 5 as a read timeout, as its
            // message says. Otherwise the data bytes start at index 4, so the register at the
            // offset is response[4 + Offset].
            if (response[1] == 14 && response[5] == 3)
            {
                System.Windows.MessageBox.Show("I2CRead Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // If the model has neither HexDisplay nor IntDisplay set, or neither endian flag
                // in 16-bit mode, none of the branches below runs and Value keeps its old text.
                if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
                {
                    if (EngineeringSettingsModel.engineeringSettingsModel.HexDisplay)
                    {
                        // An 8-bit hex value shows two upper-case digits, so a byte of 10 becomes
                        // "0A"; decimal mode shows "10".
                        EngineeringSettingsModel.engineeringSettingsModel.Value = response[4 + Offset].ToString("X2");
                    }
                    else if (EngineeringSettingsModel.engineeringSettingsModel.IntDisplay)
                    {
                        EngineeringSettingsModel.engineeringSettingsModel.Value = response[4 + Offset].ToString();
                    }
                }
                else
                {
                    if (EngineeringSettingsModel.engineeringSettingsModel.HexDisplay)
                    {
                        // In hex mode the 16-bit value is built as text from the two bytes. With
                        // 0x34 at response[4 + Offset] and 0x12 after it, little-endian shows
                        // "1234" and big-endian shows "3412".
                        if (EngineeringSettingsModel.engineeringSettingsModel.LittleEndian)
                        {
                            EngineeringSettingsModel.engineeringSettingsModel.Value = response[5 + Offset].ToString("X2") + response[4 + Offset].ToString("X2");
                        }
                        else if (EngineeringSettingsModel.engineeringSettingsModel.BigEndian)
                        {
                            EngineeringSettingsModel.engineeringSettingsModel.Value = response[4 + Offset].ToString("X2") + response[5 + Offset].ToString("X2");
                        }
                    }
                    else if (EngineeringSettingsModel.engineeringSettingsModel.IntDisplay)
                    {
                        // Decimal mode combines the same two bytes numerically. With 0x34 then
                        // 0x12, little-endian gives 0x1234 = 4660 and big-endian gives 0x3412 =
                        // 13330, so results always lie in 0 to 65535.
                        if (EngineeringSettingsModel.engineeringSettingsModel.LittleEndian)
                        {
                            EngineeringSettingsModel.engineeringSettingsModel.Value = (response[4 + Offset + 1] << 8 | response[4 + Offset]).ToString();
                        }
                        else if (EngineeringSettingsModel.engineeringSettingsModel.BigEndian)
                        {
                            EngineeringSettingsModel.engineeringSettingsModel.Value = (response[4 + Offset] << 8 | response[4 + Offset + 1]).ToString();
                        }
                    }                  
                }
            }  
        }

        /// <summary>
        /// Method to adjust the UI if a 8- or 16-bit values is selected to be read/written
        /// </summary>
        private void ValueSizeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The endian choice is shown only when 16-bit values are selected, since byte order
            // has no meaning for a single byte.
            if (EngineeringSettingsModel.engineeringSettingsModel.Read16Bit)
            {
                EndianStack.Visibility = Visibility.Visible;
            }
            else if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
            {
                EndianStack.Visibility = Visibility.Collapsed;
            }
            // Raising the Read button's Click event runs ReadButton_Click at once, so changing the
            // size immediately re-reads the register with the new byte count and replaces Value.
            // With no device connected, this shows the same error box as a manual read.
            this.ReadButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); 
        }

        /// <summary>
        /// Method to adjust the UI if a number format is selected
        /// Decimal and hexadecimal is supported
        /// </summary>
        private void DisplayStyleRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Converts the current Value text between hex and decimal when the format radio
            // buttons change, using the flags to know which format the text is in now.
            int value = 0;
            try
            {
                if (EngineeringSettingsModel.engineeringSettingsModel.HexDisplay)
                {
                    // Decimal to hex: the text is parsed as decimal and written as at least two
                    // upper-case hex digits, padded to four. For example, 255 becomes "FF" and
                    // then "00FF"; 70000 becomes "11170", which is already longer than four.
                    if (DisplayIntActive)
                    {
                        value = Int32.Parse(EngineeringSettingsModel.engineeringSettingsModel.Value);
                        EngineeringSettingsModel.engineeringSettingsModel.Value = value.ToString("X2").PadLeft(4,'0');
                    }
                    // The flags change only after a successful conversion. If parsing throws,
                    // control jumps to the catch and the flags still name the old format, so the
                    // next click converts from it again.
                    DisplayHexActive = true;
                    DisplayIntActive = false;
                }
                else if (EngineeringSettingsModel.engineeringSettingsModel.IntDisplay)
                {
                    if (DisplayHexActive)
                    {
                        // Hex to decimal parses the text as an unsigned 16-bit hex number, so
                        // "00FF" becomes "255"; text above FFFF or text that is not hex throws and
                        // is reported below.
                        EngineeringSettingsModel.engineeringSettingsModel.Value = Convert.ToUInt16(EngineeringSettingsModel.engineeringSettingsModel.Value, 16).ToString(); ;
                    }
                    DisplayHexActive = false;
                    DisplayIntActive = true;
                }
            }
            catch 
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            
        }

        /// <summary>
        /// Method to adjust the UI if an endian type is selected
        /// Big- and little-endian supported
        /// </summary>
        private void EndianRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the two bytes of the current Value when the endian selection differs from the
            // order recorded in BigEndianActive/LittleEndianActive, keeping the text in whichever
            // format it is already in.
            string Val = "0000";
            try
            {
                // The format flags, not the model's HexDisplay/IntDisplay, decide how the text is
                // parsed, because they describe the text as it currently stands.
                if (DisplayIntActive)
                {
                    if ((BigEndianActive) && (EngineeringSettingsModel.engineeringSettingsModel.LittleEndian))
                    {
                        // The decimal text is parsed as a 16-bit number but written back as UInt16
                        // after the swap. For example, 4660 (0x1234) becomes 13330 (0x3412).
                        byte[] bytes = ParseDecimal16(EngineeringSettingsModel.engineeringSettingsModel.Value);
                        Array.Reverse(bytes, 0, bytes.Length);
                        EngineeringSettingsModel.engineeringSettingsModel.Value = BitConverter.ToUInt16(bytes, 0).ToString();
                    }
                    else if ((LittleEndianActive) && (EngineeringSettingsModel.engineeringSettingsModel.BigEndian))
                    {
                        // Little to big uses the same byte reversal, since swapping two bytes is
                        // its own inverse: 13330 goes back to 4660.
                        byte[] bytes = ParseDecimal16(EngineeringSettingsModel.engineeringSettingsModel.Value);
                        Array.Reverse(bytes, 0, bytes.Length);
                        EngineeringSettingsModel.engineeringSettingsModel.Value = BitConverter.ToUInt16(bytes, 0).ToString();
                    }
                }
                else if(DisplayHexActive)
                {
                    // In hex mode the swap is done on the text itself. The last two characters
                    // move to the front and the rest follows, padded to two digits, so "1234"
                    // becomes "3412" and "ABC" becomes "BC0A".
                    if (((BigEndianActive) && (EngineeringSettingsModel.engineeringSettingsModel.LittleEndian))
                        || ((LittleEndianActive) && (EngineeringSettingsModel.engineeringSettingsModel.BigEndian)))
                    {
                        if (EngineeringSettingsModel.engineeringSettingsModel.Value.Length > 2)
                        {
                            Val = EngineeringSettingsModel.engineeringSettingsModel.Value.Substring(EngineeringSettingsModel.engineeringSettingsModel.Value.Length - 2, 2) +
                                  EngineeringSettingsModel.engineeringSettingsModel.Value.Substring(0, EngineeringSettingsModel.engineeringSettingsModel.Value.Length - 2).PadLeft(2, '0');
                        }
                        else
                        {
                            // Text of two characters or fewer is only left-padded with zeros to
                            // four characters, so "AB" becomes "00AB".
                            Val = EngineeringSettingsModel.engineeringSettingsModel.Value.PadLeft(4, '0');
                        }
                        EngineeringSettingsModel.engineeringSettingsModel.Value = Val;
                    }
                }

                // Set flags
                if (BigEndianActive && EngineeringSettingsModel.engineeringSettingsModel.LittleEndian)
                {
                    // The recorded order is updated after the conversion, so a second click on the
                    // same option changes nothing. An exception from the conversion above skips
                    // this step, and the old order stays recorded.
                    BigEndianActive = false;
                    LittleEndianActive = true;
                }
                else if (LittleEndianActive && EngineeringSettingsModel.engineeringSettingsModel.BigEndian)
                {
                    BigEndianActive = true;
                    LittleEndianActive = false;
                }
            }
            catch 
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        // Accepts signed 16-bit decimal text and, above that range, unsigned 16-bit decimal text.
        private static byte[] ParseDecimal16(string text)
        {
            // For example, "-1" fits Int16 and yields bytes FF FF, while "40000" fails Int16 and
            // is parsed as UInt16 0x9C40. Text outside -32768..65535, or text that is not a
            // number, throws to the caller's catch. The two bytes come in BitConverter's host
            // order.
            short signedValue;
            if (Int16.TryParse(text, out signedValue))
            {
                return BitConverter.GetBytes(signedValue);
            }
            return BitConverter.GetBytes(UInt16.Parse(text));
        }

        /// <summary>
        /// Method to write 8- or 16-bit (only 8- and 16-bit values are cuurently supported) value to a given register
        /// Value is read out on offset from start address
        /// Number format can be set to decimal or hexadecimal
        /// 16-bit values can be either written in big endian or litle endian
        /// </summary>
        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            // Write flow: validate the device, address, value and offset; read the block from the
            // start address up to the target; patch the target byte or bytes in that copy; then
            // write the whole block back from the start address. Registers before the offset are
            // therefore rewritten with the values just read.
            var device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int Offset;
            byte[] Value = new byte[2];

            // Preliminary checks of values provided
            if (EngineeringSettingsModel.engineeringSettingsModel.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (EngineeringSettingsModel.engineeringSettingsModel.Value == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // As in ReadButton_Click, the parse only validates the hex text; the device calls
                // below receive the string itself.
                Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Checks completed => Continue to write to register
            try
            {
                // Offset parsing matches ReadButton_Click: decimal, with null treated as 0.
                Offset = Int32.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset != null ?
                    EngineeringSettingsModel.engineeringSettingsModel.Offset : "0");
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // Value holds two bytes after this step, or zeros if neither format flag is set.
                // An 8-bit write uses only Value[0], the low byte on a little-endian host, so hex
                // "1FF" writes FF.
                if (EngineeringSettingsModel.engineeringSettingsModel.IntDisplay)
                {
                    // Decimal input is parsed as a 16-bit number, so it accepts -32768..65535. In hex
                    // mode the value is parsed as UInt16 (0..FFFF).
                    Value = ParseDecimal16(EngineeringSettingsModel.engineeringSettingsModel.Value);
                }
                else if(EngineeringSettingsModel.engineeringSettingsModel.HexDisplay)
                {
                    Value = System.BitConverter.GetBytes(Convert.ToUInt16(EngineeringSettingsModel.engineeringSettingsModel.Value, 16));
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            List<byte> FrameList = new List<byte>();
            // The stop bit is disabled for the read-back and enabled again only after the block
            // has been patched, just before CommsWrite; the indirect handlers bracket their bus
            // steps with the same disable/enable pair.
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_DISABLED);
            byte[] response = new byte[36];
            try
            {
                // The read covers the same Offset + 1 or Offset + 2 bytes as ReadButton_Click,
                // giving a current copy of every register from the start address to the target.
                if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
                {
                    response = device.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, Offset + 1);
                }
                else
                {
                    response = device.I2CRead(EngineeringSettingsModel.engineeringSettingsModel.Address, Offset + 2);
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // On a timeout FrameList stays empty, yet the stop bit is still re-enabled and
            // CommsWrite below still runs, with an empty array.
            if (response[1] == 14 && response[5] == 3)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            
            // I2C Write
            else
            {
                // 8-bit example with Offset 2: three bytes were read, response[6] is replaced by
                // Value[0], and the frame is response[4], response[5] and the new response[6].
                if (EngineeringSettingsModel.engineeringSettingsModel.Read8Bit)
                {
                    response[4 + Offset] = Value[0];
                    for (int loopNr = 0; loopNr <= Offset; loopNr++)
                    {
                        FrameList.Add(response[4 + loopNr]);
                    }
                }
                else
                {
                    // Little-endian puts Value[0] at the lower register, while big-endian puts
                    // Value[1] there. With Offset 1 and 0x1234 in little-endian mode, 34 goes to
                    // response[5] and 12 to response[6], and the frame is response[4..6].
                    if (EngineeringSettingsModel.engineeringSettingsModel.LittleEndian)
                    {
                        response[4 + Offset] = Value[0];
                        response[4 + Offset + 1] = Value[1];
                    }
                    else if (EngineeringSettingsModel.engineeringSettingsModel.BigEndian)
                    {
                        response[4 + Offset] = Value[1];
                        response[4 + Offset + 1] = Value[0];
                    }
                    for (int loopNr = 0; loopNr <= Offset + 1; loopNr++)
                    {
                        FrameList.Add(response[4 + loopNr]);
                    }
                }
            }
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_ENABLED);

            byte[] writeResponse = new byte[36];
                       
            // The whole frame goes to the start address, so the device receives Offset + 1 or
            // Offset + 2 bytes beginning at that address.
            writeResponse = device.CommsWrite(EngineeringSettingsModel.engineeringSettingsModel.Address, FrameList.ToArray());

            // The code treats 14 at index 1 as a write failure, as its message says. Value is
            // overwritten with "ERROR", so the next read or write needs a fresh value.
            if (writeResponse[1] == 14)
            {
                EngineeringSettingsModel.engineeringSettingsModel.Value = "ERROR";
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Write Error", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Only after a successful write, and only when read-at-startup is enabled and the
                // IC XML has a /IC/Modules/Tree node, is TreeSettingsModel.Read called again.
                if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp)
                {
                    if (CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") != null)
                    {
                        TreeSettingsModule.TreeSettingsModel.treeModel.Read();
                    }
                }
            }
        }

        /// <summary>
        /// Method to read out value of a register encapsulated by an 'address window'
        /// Method will read out value of register specified and write it into the designated textbox
        /// </summary>
        private void IndirectReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads one register behind the indirect window. The IndirectReadWrite node of the
            // loaded IC XML names an address register and a data register as "0x.." text, and the
            // register number to reach comes from the model's IndirectAddress. A missing node or
            // attribute throws inside the try below and is also reported as an XML error.
            XmlNode inRead = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");

            try
            {
                // Split('x')[1] takes the text after the x, so "0xF4" gives "F4". The numbers are
                // discarded; this only checks that both attributes exist and are hex. A value
                // without an x throws on the [1] index and lands in the catch.
                Convert.ToInt32(inRead.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                Convert.ToInt32(inRead.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch 
            {
                // If XML doesn't contain proper settings
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            byte Address;
            try
            {
                // The cast keeps only the low 8 bits, so "1A0" becomes 0xA0; text that is not hex
                // throws.
                Address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                // If non-hex-number is given
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Stop streaming, if chosen in settings
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                // Streaming is paused only when the setting asks for it and the IC is streaming;
                // both exits after this point restart it under the same condition.
                device.StopStreaming();
            }

            // Set address and read
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_DISABLED);
            // With the stop bit disabled, the IndirectData register is first written with an empty
            // payload, before the address register is set.
            device.CommsWrite_8bit((byte)Convert.ToInt32(inRead.Attributes["IndirectData"].Value.Split('x')[1], 16), new byte[] { });
            List<byte> FrameList = new List<byte>();
            // Low Window
            if(EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Collapsed)
            {
                // A collapsed RAM-window selector means the low window: the register number is
                // written to the IndirectAddress register, and one byte is read from register
                // "F1".
                device.CommsWrite(inRead.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { Address });
                device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_ENABLED);
                FrameList = device.I2CRead("F1", 1).ToList();
            }
            // High Window
            else
            {
                // In the high window, the address register is 0xF0 plus the selector value as two
                // hex digits, so a selector of 2 gives "F2". The read then uses a 16-bit register
                // address built from that byte and the register number: "F2" + "A0" gives "F2A0".
                string lsb = Convert.ToInt16(0xF0 + RAMWindowValue.Value).ToString("X2");
                device.CommsWrite(lsb, new byte[] { Address });
                device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_ENABLED);
                FrameList = device.I2CRead_16bitAddr(lsb + Address.ToString("X2"), 1).ToList();
                // I2C Read Time Out
                if (FrameList[1] == 14 && FrameList[5] == 3)
                {
                    // Only the high-window read checks the timeout pattern; the low-window result
                    // goes straight to IndirectValue.
                    System.Windows.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
                    {
                        CommonModule.ReStartStreamingClass.ReStartStreaming();
                    }
                    return;
                }
            }
            // The data byte is at index 4 of the returned frame, as in the direct read, and is
            // shown as two hex digits.
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = FrameList[4].ToString("X2");

            // Restart streaming, if chosen in settings
            if(EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Method to write to a register encapsulated by an 'address window'
        /// Address and value of register to be written to is specified in XML
        /// Other information are read out from the UI
        /// </summary>
        private void IndirectWriteButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes one byte behind the indirect window. It validates the XML registers, the
            // indirect address and the value, all as hex; the address and value are cast to a
            // byte, so "1FF" becomes FF. It then sets the address register and writes the value to
            // the IndirectData register.
            XmlNode inWrite = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/IndirectReadWrite");
            try
            {
                Convert.ToInt32(inWrite.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
                Convert.ToInt32(inWrite.Attributes["IndirectData"].Value.Split('x')[1], 16);
            }
            catch
            {
                // If XML doesn't contain proper settings
                Xceed.Wpf.Toolkit.MessageBox.Show("Error in XML", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            byte Address;
            try
            {
                Address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            }
            catch
            {
                // If non-hex-number is given
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            byte Value;
            try
            {
                Value = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);
            }
            catch
            {
                // If non-hex-number is given
                Xceed.Wpf.Toolkit.MessageBox.Show("Indirect Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Stop streaming, if chosen in settings
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                device.StopStreaming();
            }

            // The stop bit is disabled for the address write and enabled before the data write.
            // Unlike the indirect read, there is no empty write to IndirectData first, and no
            // response is checked.
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_DISABLED);
            if (EngineeringSettingsModel.engineeringSettingsModel.RAMWindowVisibility == Visibility.Visible)
            {
                // In the high window the indirect address is written to register F0+n.
                string lsb = Convert.ToInt16(0xF0 + RAMWindowValue.Value).ToString("X2");
                device.CommsWrite(lsb, new byte[]{ Address });
            }
            else
            {
                // In the low window, the register number goes to the register named by the
                // IndirectAddress attribute.
                device.CommsWrite(inWrite.Attributes["IndirectAddress"].Value.Split('x')[1], new byte[] { Address });
            }
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOPBIT_ENABLED);
            // The data register is the one named in the XML in both windows.
            device.CommsWrite(inWrite.Attributes["IndirectData"].Value.Split('x')[1], new byte[] { Value });

            // Restart streaming, if chosen in settings
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms && CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Method to react on DoReadSettingsAtStartUp checkbox being checked - update settings variable
        /// </summary>
        private void ReadSettingsStartUpCheck_Click(object sender, RoutedEventArgs e)
        {
            // Copies the model's DoReadSettingsAtStartUp flag into CTManagerModel, so the two are
            // equal after each click; the check in WriteButton_Click reads the
            // EngineeringSettingsModel copy.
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
        /// Method to react on DoStopStreamingDuringComms checkbox being checked - update settings variable
        /// </summary>
        private void StopStreamingCommsCheck_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors DoStopStreamingDuringComms into TreeSettingsModel; the indirect handlers in
            // this view read the EngineeringSettingsModel flag instead.
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }

        /// <summary>
        /// Method to react on WaitForAckReset checkbox being checked - update settings variable
        /// </summary>
        private void WaitForAckCheck_Click(object sender, RoutedEventArgs e)
        {
            // The same flag is copied into three models (CTManagerModel, ButtonsModel and the
            // current IC), so all three hold the same value after each click.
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
        /// Method to react on WriteImportHFile checkbox being checked - update settings variable
        /// </summary>
        private void WriteImportHFileCheck_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors DoWriteHFile into TreeSettingsModel.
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
        /// Method to power on DUT
        /// </summary>
        private void PowerOnButton_Click(object sender, RoutedEventArgs e)
        {
            // Power on and power off each send a single command; with no device, only a message is
            // shown.
            var device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                //Power the device ON.
                device.PowerOn();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Method to power off DUT
        /// </summary>
        private void PowerOffButton_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceDictionary.GetDevDict(1);

            if (device != null)
            {
                //Power the device OFF.
                device.PowerOff();
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Method to power off DUT
        /// </summary>
        private void SetICTypeButton_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceDictionary.GetDevDict(1);

            if (device != null)
            {
                // The model's ICType number is cast directly to the IC type enum, with no lookup.
                device.SetICType((CT210_constants.IC_TYPE)CTManagerModule.CTManagerModel.ctManModel.ICType);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Method to apply a voltage to the DUT
        /// Does not do a power off or on
        /// </summary>
        private void SetVoltageButton_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                // The voltage is rounded to one decimal place before sending, so 3.27 becomes 3.3,
                // and the same rounded value is stored on the device object. Reading .Value.Value
                // throws if the control is empty.
                double voltage = Math.Round(VoltageUpDown.Value.Value, 1);
                device.SetDUTVoltage(voltage);
                device.Voltage = voltage;              
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Method to change the communication speed between CT tool and IC
        /// </summary>
        private void SetCommsSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                //Setup CT210 Comms & Power
                if (SlowCommsSpeedOption.IsSelected)
                {
                    // Each selected item sends SetupComms for I2C at its speed, sets its own model
                    // flag and records the speed on the device. The three tests are independent,
                    // so if several were selected, the device would end with the last one in this
                    // order.
                    device.SetupComms(CT210_constants.COMMS_TYPE.COMM_I2C,
                                  CT210_constants.COMMS_SPEED.COMMS_SPEED_400K);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Slow = true;
                    device.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_400K;
                }
                if (MediumCommsSpeedOption.IsSelected)
                {
                    device.SetupComms(CT210_constants.COMMS_TYPE.COMM_I2C,
                                  CT210_constants.COMMS_SPEED.COMMS_SPEED_1M);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Medium = true;
                    device.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_1M;
                }
                if (FastCommsSpeedOption.IsSelected)
                {
                    device.SetupComms(CT210_constants.COMMS_TYPE.COMM_I2C,
                                  CT210_constants.COMMS_SPEED.COMMS_SPEED_3100K);
                    CTManagerModule.CTManagerModel.ctManModel.CommsSpeed_Fast = true;
                    device.CommsSpeed = CT210_constants.COMMS_SPEED.COMMS_SPEED_3100K;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Method to reconfigure I2C type / level shifters / address etc.
        /// </summary>
        private void ReconfigureI2CButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies the pull-up, ready-pin and address selections in one ConfigI2C call, then
            // re-sends the event-mode setup that matches the ready-pin choice, with streaming
            // paused around it.
            var device = DeviceDictionary.GetDevDict(1);
            if (device != null)
            {
                //Setup CT210 Pullup
                if (PullUpsEnabledOption.IsSelected)
                {
                    // Pull-up and ready-pin choices are first stored in the model and on the
                    // device object, then sent together by ConfigI2C. If no item in a group is
                    // selected, the device object keeps its previous setting.
                    CTManagerModule.CTManagerModel.ctManModel.PullUp_Enabled = true;
                    device.PullUp = CT210_constants.I2C_PULLUP.RECHARGE_PULLUPS;
                }
                if (PullUpsDisabledOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.PullUp_Disabled = true;
                    device.PullUp = CT210_constants.I2C_PULLUP.NO_PULLUPS;
                }

                //CT210 RDY Type
                if (ReadyActiveHighOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYActiveHigh = true;
                    device.RDYUsage = CT210_constants.I2C_TYPE.RDY_HIGH;
                }
                if (ReadyActiveLowOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.RDYActiveLow = true;
                    device.RDYUsage = CT210_constants.I2C_TYPE.RDY_LOW;
                }
                if (NoReadyOption.IsSelected)
                {
                    CTManagerModule.CTManagerModel.ctManModel.NoRDY = true;
                    device.RDYUsage = CT210_constants.I2C_TYPE.NORDY_E;
                }


                // The address text is hex and cast to a byte, keeping the low 8 bits. Text that is
                // not hex makes Convert.ToInt32 throw out of this handler before ConfigI2C runs.
                // The other ConfigI2C arguments are fixed: ready pin P3, STOP_1, POLL_1, slow
                // level shifters, port 0 and one-byte register addresses.
                device.I2C_ADDRESS = (byte)Convert.ToInt32(I2CAddressText.Text, 16);
                CTManagerModule.CTManagerModel.ctManModel.I2CAddress = device.I2C_ADDRESS;

                //Setup CT210
                device.ConfigI2C(device.RDYUsage, device.PullUp, device.I2C_ADDRESS,
                    CT210_constants.I2C_RDYPIN.P3_RDY, CT210_constants.I2C_STOP.STOP_1,
                    CT210_constants.I2C_POLL.POLL_1, CT210_constants.I2C_FASTLEVELSHIFTERS.SLOW_LEVEL_SHIFTERS,
                    CT210_constants.I2C_PORTNUM.I2C_PORT_0, CT210_constants.I2C_ADDRSIZE.ADDR_1BYTE);

                // Stop streaming for writing to register
                XmlNode nIC = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
                // Streaming is stopped unconditionally here, unlike in the indirect handlers, and
                // is restarted at the end only if the IC reports that it is streaming.
                device.StopStreaming();

                //Setup CT210 RDY type
                if (device.RDYUsage == CT210_constants.I2C_TYPE.NORDY_E)
                {

                    // With no ready pin, the event mode comes from the CTSettings attribute
                    // CustomEventModeSetupNoRDY when present, sent as comma-separated hex bytes,
                    // so "01,A2" becomes 0x01 and 0xA2. Otherwise EventMode is called with 2 and 1
                    // as its first and last arguments and the model's polling values.
                    if (nIC.Attributes["CustomEventModeSetupNoRDY"]?.Value != null)
                    {
                        List<byte> CustomCTCommand = new List<byte>();

                        foreach (var j in nIC.Attributes["CustomEventModeSetupNoRDY"].Value.Split(',').ToList())
                        {
                            CustomCTCommand.Add((byte)Convert.ToInt32(j, 16));
                        }
                        device.CustomCTCommand(CustomCTCommand);
                    }
                    else
                    {
                        device.EventMode(2, CTManagerModule.CTManagerModel.ctManModel.PollingSpeed,
                            CTManagerModule.CTManagerModel.ctManModel.PollingDuration,
                            CTManagerModule.CTManagerModel.ctManModel.PollingWindow,
                            1);
                    }
                }
                else
                {
                    // With a ready pin, the order is: the CustomEventModeSetup bytes if that
                    // attribute exists; otherwise EventMode700_ForceComms when the model's ICType
                    // is 6 and CommsType is 9; otherwise EventMode with 1 and 0 around the polling
                    // values.
                    if (nIC.Attributes["CustomEventModeSetup"]?.Value != null)
                    {
                        List<byte> CustomCTCommand = new List<byte>();

                        foreach (var j in nIC.Attributes["CustomEventModeSetup"].Value.Split(',').ToList())
                        {
                            CustomCTCommand.Add((byte)Convert.ToInt32(j, 16));
                        }
                        device.CustomCTCommand(CustomCTCommand);
                    }
                    else if ((CTManagerModule.CTManagerModel.ctManModel.ICType == 6) && (CTManagerModule.CTManagerModel.ctManModel.CommsType == 9))
                    {
                        device.EventMode700_ForceComms(CTManagerModule.CTManagerModel.ctManModel.PollingSpeed,
                            CTManagerModule.CTManagerModel.ctManModel.PollingDuration,
                            CTManagerModule.CTManagerModel.ctManModel.PollingWindow,
                            0);
                    }
                    else
                    {
                        device.EventMode(1, CTManagerModule.CTManagerModel.ctManModel.PollingSpeed,
                            CTManagerModule.CTManagerModel.ctManModel.PollingDuration,
                            CTManagerModule.CTManagerModel.ctManModel.PollingWindow,
                            0);
                    }
                }

                // restart streaming if need to
                if (CommonModule.ICModel.CurrentIC.IsStreaming)
                {
                    CommonModule.ReStartStreamingClass.ReStartStreaming();
                }
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        /// <summary>
        /// Method to bind data to UI
        /// </summary>
        /// <param name="Source">Object</param>
        /// <param name="control">Object creates by 'BackEnd' or user in UI</param>
        /// <param name="propToBind">Property to bind from UI 'control'</param>
        /// <param name="propToBindTo">Dependency property that we want to bind to</param>
        public void BindData(Object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            // The Binding constructor already sets the path from propToBind, and the Path
            // assignment sets it to the same property. Source is the model object itself; for
            // example, the constructor binds VoltageUpDown's ValueProperty to VariableVoltage on
            // CTManagerModel. The mode stays at the target property's default.
            Binding dataBind = new Binding(propToBind)
            {
                Source = Source,
                Path = new System.Windows.PropertyPath(propToBind)
            };

            control.SetBinding(propToBindTo,dataBind);
        }

        private void ApplyStyleButton_Click(object sender, RoutedEventArgs e)
        {
            // Each style copies four brushes from named application resources into the keys
            // Color_1 to Color_4. Both checks are tested in turn, so if both were checked, Style2
            // would win because it is applied last; GenerateEvents runs afterwards in either case.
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
        /// Sets H-File prefix for exported H-Files 
        /// </summary>
        private void SetHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            // Set prefix to settings file
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = HFilePrefixText.Text;
            // An empty prefix is displayed as "-None-" but stored as an empty string in both the
            // tree model and the XML.
            if (HFilePrefixText.Text != "")
            {
                CurrentHFilePrefixText.Text = HFilePrefixText.Text;
            }
            else
            {
                CurrentHFilePrefixText.Text = "-None-";
            }

            // The prefix is kept in the WriteHFile node of the IC XML: the attribute is created
            // when missing and overwritten otherwise, and the whole document is saved to
            // XMLDataPath + DeviceName + "_GUI.xml". A missing WriteHFile node makes the
            // Attributes access throw.
            XmlNode XMLNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");

            // Write to XMLGUI file
            if (XMLNode.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute HFilePrefixAttribute = CommonModule.ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                HFilePrefixAttribute.Value = HFilePrefixText.Text;
                XMLNode.Attributes.SetNamedItem(HFilePrefixAttribute);
            }
            else
            {
                XMLNode.Attributes["HFilePrefix"].Value = HFilePrefixText.Text;
            }
            CommonModule.ICModel.CurrentIC.ICDocument.Save(CommonModule.ICModel.CurrentIC.XMLDataPath +
                                   CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");

        }

        /// <summary>
        /// Clears H-File prefix for exported H-Files 
        /// </summary>
        private void ClearHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            // Clear prefix in settings file
            TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            // Clearing follows SetHFilePrefixButton_Click step for step with an empty prefix, so
            // the saved file then holds HFilePrefix="" rather than having no attribute.
            HFilePrefixText.Text = "";
            CurrentHFilePrefixText.Text = "-None-";

            XmlNode XMLNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");

            // Write to XMLGUI-file
            if (XMLNode.Attributes["HFilePrefix"] == null)
            {
                XmlAttribute HFilePrefixAttribute = CommonModule.ICModel.CurrentIC.ICDocument.CreateAttribute("HFilePrefix");
                HFilePrefixAttribute.Value = "";
                XMLNode.Attributes.SetNamedItem(HFilePrefixAttribute);
            }
            else
            {
                XMLNode.Attributes["HFilePrefix"].Value = "";
            }
            CommonModule.ICModel.CurrentIC.ICDocument.Save(CommonModule.ICModel.CurrentIC.XMLDataPath +
                                   CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");
        }

        /// <summary>
        /// 'More info' about H-File-Prefix
        /// </summary>
        private void MoreInfoHFilePrefixButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows information only; no setting changes.
            System.Windows.MessageBox.Show("Be mindful when adding a prefix and exporting a H-file!" + 
                Environment.NewLine + "Software where the same prefix is not defined will not be able to import the H-file." +
                Environment.NewLine + "Take note: Changes made to prefix will persist when GUI is closed and re-opened",
                "H-file Prefix Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void SetLoggingIntervalButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // LoggingInterval is parsed as a decimal integer; on failure, a message is shown
                // and the logging model keeps its previous interval.
                CTManagerModule.LoggingModel.logModel.LoggingInterval = Int32.Parse(EngineeringSettingsModule.EngineeringSettingsModel.engineeringSettingsModel.LoggingInterval);
            }
            catch (Exception)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not parse logging interval to integer", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ATIDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the up-down value directly; reading .Value.Value throws if the control is
            // empty.
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = ATIDelayUpDown.Value.Value;
        }

        private void PowerOnDelaySetButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the ATI delay: the value goes straight into CTManagerModel, and an
            // empty control throws.
            CTManagerModule.CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelayUpDown.Value.Value;
        }

        /// <summary>
        /// Read IO Method
        /// </summary>
        private void ReadIOsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads inputs P4, P6 and P8 in turn. For each, 14 at index 1 shows "ERROR", and 1 or
            // 2 at index 4 shows "LOW" or "HIGH"; any other byte leaves the previous text. With no
            // device, nothing happens and no message is shown.
            var device = DeviceDictionary.GetDevDict(1);

            if (device != null)
            {
                //Read Ready Pin
                var IO4 = device.ReadIO(CT210_constants.IO_NR.IN_P4);

                // I2C Read Time Out
                if (IO4[1] == 14)
                {
                    P4Level.Text = "ERROR";
                }
                else
                {
                    if (IO4[4] == 1)
                    {
                        P4Level.Text = "LOW";
                    }
                    else if (IO4[4] == 2)
                    {
                        P4Level.Text = "HIGH";
                    }
                }

                //Read Comms Direction
                var IO6 = device.ReadIO(CT210_constants.IO_NR.IN_P6);

                // I2C Read Time Out
                if (IO6[1] == 14)
                {
                    P6Level.Text = "ERROR";
                }
                else
                {
                    if (IO6[4] == 1)
                    {
                        P6Level.Text = "LOW";
                    }
                    else if (IO6[4] == 2)
                    {
                        P6Level.Text = "HIGH";
                    }
                }

                //Read Attention Pin
                var IO8 = device.ReadIO(CT210_constants.IO_NR.IN_P8);

                // I2C Read Time Out
                if (IO8[1] == 14)
                {
                    P8Level.Text = "ERROR";
                }
                else
                {
                    if (IO8[4] == 1)
                    {
                        P8Level.Text = "LOW";
                    }
                    else if (IO8[4] == 2)
                    {
                        P8Level.Text = "HIGH";
                    }
                }
            }

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The extra no-ready settings panel is shown only while the no-ready option is
            // selected.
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
        /// Sends a raw command list to the device through the same CustomCTCommand call that
        /// ReconfigureI2CButton_Click uses for the event-mode bytes from the XML.
        /// </summary>
        private void SendCustomCTCommandButton_Click(object sender, RoutedEventArgs e)
        {
            var device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            List<byte> CustomCTCommand = new List<byte>();

            // Input is comma-separated hex bytes, so "A0,01" sends 0xA0 and 0x01. Bad text or an
            // empty field is reported as an error.
            try
            {
                foreach (var j in CustomCTText.Text.Split(',').ToList())
                {
                    CustomCTCommand.Add((byte)Convert.ToInt32(j, 16));
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Command not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The command is sent only when every field parsed. Each field is cast to a byte, so
            // "1FF" is sent as 0xFF.
            device.CustomCTCommand(CustomCTCommand);
        }
    }
}
