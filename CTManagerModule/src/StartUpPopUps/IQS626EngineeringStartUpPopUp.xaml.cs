/*
 * Engineering pop-up that shows the IQS626 configuration block at register "10" of device 1 as
 * separate bit fields. Read fetches the block and decodes each byte into controls through
 * GetInteger, BitsToInt and BoolsToInt. Write packs the controls back into eight bytes with
 * SetMultipleBits. Quick write sends eight comma-separated hex bytes, and Read fills that text box
 * too. Loading the control raises a Read click, so the fields start out showing the device's
 * values.
 */
using BackEnd;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace CTManagerModule.StartUpPopUps
{
    /// <summary>
    /// Interaction logic for IQS626EngineeringStartUpPopUp.xaml
    /// </summary>
    public partial class IQS626EngineeringStartUpPopUp : UserControl
    {
        public IQS626EngineeringStartUpPopUp()
        {
            InitializeComponent();
        }

        private void ReadButton_Click(object sender, RoutedEventArgs e)
        {
            // Data starts at index 4, so entries 4 to 11 are configuration bytes 0 to 7, and the
            // reply must hold at least 12 entries.
            byte[] data = DeviceDictionary.GetDevDict(1).I2CRead("10", 8);

            int data_index = 4;
            // The two-bit field scales as raw times 2 plus 4, so raw 0 to 3 shows as 4 to 10. For
            // example, raw 2 shows 8, and Write turns 8 back into (8 - 4) / 2 = 2.
            Byte0_TempPMirror.Value = GetInteger(data[data_index], 0, 1) * 2 + 4;
            Byte0_HallTempSign.SelectedIndex = GetInteger(data[data_index], 2, 2);
            Byte0_TouchHallIOS.SelectedIndex = GetInteger(data[data_index], 3, 3);
            Byte0_ReadyBus.SelectedIndex = GetInteger(data[data_index], 4, 4);
            Byte0_I2CSubAddress.SelectedIndex = GetInteger(data[data_index], 5, 5);
            Byte0_PXSCRXSelect.SelectedIndex = GetInteger(data[data_index], 6, 6);
            Byte0_OscFreq.SelectedIndex = GetInteger(data[data_index], 7, 7);

            data_index = 5;
            int temp = GetInteger(data[data_index], 0, 7);
            // Bits 2 to 7 keep their place, and bits 0 and 1 move up to bits 8 and 9 before 512 is
            // added. For example, 0x05 gives 4 + 256 + 512 = 772.
            Byte1_TempRef.Value = (temp & 0b1111_1100) + ((temp & 0b0000_0011) << 8) + 512;

            data_index = 6;
            // Four-bit fields are stored minus one, so raw 0 to 15 shows as 1 to 16.
            Byte2_ApproxFactorA.Value = GetInteger(data[data_index], 0, 3) + 1;
            Byte2_ApproxFactorB.Value = GetInteger(data[data_index], 4, 7) + 1;

            data_index = 7;
            Byte3_HallPMirror.Value = GetInteger(data[data_index], 0, 3) + 0;
            Byte3_HallNMirror.Value = GetInteger(data[data_index], 4, 5) + 0;
            Byte3_HallATI.SelectedIndex = GetInteger(data[data_index], 6, 7);

            data_index = 8;
            Byte4_HallOpAmpBias.SelectedIndex = GetInteger(data[data_index], 0, 1);
            // Raw 0 to 63 scales by 8 plus 7, giving 7 to 511. For example, raw 3 shows 31.
            Byte4_HallThreshold.Value = GetInteger(data[data_index], 2, 7) * 8 + 7;

            data_index = 9;
            Byte5_PXSTouchThreshold.SelectedIndex = GetInteger(data[data_index], 0, 1);
            Byte5_PORUIType.SelectedIndex = GetInteger(data[data_index], 2, 3);
            Byte5_LSOSCTrim.Value = GetInteger(data[data_index], 4, 7);

            data_index = 10;
            Byte6_CrefTrim.Value = GetInteger(data[data_index], 0, 3);
            Byte6_VrefTrim.Value = GetInteger(data[data_index], 4, 7);

            data_index = 11;
            Byte7_IrefTrim.Value = GetInteger(data[data_index], 0, 3);
            Byte7_HSOSCTrim.Value = GetInteger(data[data_index], 4, 7);

            //binding byte for quick write functionality
            QuickWriteData.Text = data[4].ToString("X2") + "," + data[5].ToString("X2") + "," + data[6].ToString("X2") + "," + data[7].ToString("X2") + "," +
                data[8].ToString("X2") + "," + data[9].ToString("X2") + "," + data[10].ToString("X2") + "," + data[11].ToString("X2");
        }
        private void WriteButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            // Every byte starts at zero, and the fields below cover all eight bits of each byte,
            // so each bit comes from a control.
            int[] bytes = new int[8];
            
            // Each Value here is nullable. If the control is empty the result is null, and .Value
            // throws.
            bytes[0] = SetMultipleBits(bytes[0], 0, 1, ((Byte0_TempPMirror.Value - 4) / 2).Value);
            bytes[0] = SetMultipleBits(bytes[0], 2, 2, Byte0_HallTempSign.SelectedIndex);
            bytes[0] = SetMultipleBits(bytes[0], 3, 3, Byte0_TouchHallIOS.SelectedIndex);
            bytes[0] = SetMultipleBits(bytes[0], 4, 4, Byte0_ReadyBus.SelectedIndex);
            bytes[0] = SetMultipleBits(bytes[0], 5, 5, Byte0_I2CSubAddress.SelectedIndex);
            bytes[0] = SetMultipleBits(bytes[0], 6, 6, Byte0_PXSCRXSelect.SelectedIndex);
            bytes[0] = SetMultipleBits(bytes[0], 7, 7, Byte0_OscFreq.SelectedIndex);

            // This reverses the decoding in Read. For example, 772 - 512 = 260, 260 & 0xFC = 4 and
            // 260 >> 8 = 1, which gives 5, the original 0x05.
            bytes[1] = SetMultipleBits(bytes[1], 0, 7, (((Byte1_TempRef.Value - 512) & 0b1111_1100)
                                                        + ((Byte1_TempRef.Value - 512) >> 8)).Value);

            bytes[2] = SetMultipleBits(bytes[2], 0, 3, (Byte2_ApproxFactorA.Value - 1).Value);
            bytes[2] = SetMultipleBits(bytes[2], 4, 7, (Byte2_ApproxFactorB.Value - 1).Value);

            bytes[3] = SetMultipleBits(bytes[3], 0, 3, Byte3_HallPMirror.Value.Value);
            bytes[3] = SetMultipleBits(bytes[3], 4, 5, Byte3_HallNMirror.Value.Value);
            bytes[3] = SetMultipleBits(bytes[3], 6, 7, Byte3_HallATI.SelectedIndex);

            bytes[4] = SetMultipleBits(bytes[4], 0, 1, Byte4_HallOpAmpBias.SelectedIndex);
            // Integer division drops any value between the steps of 8. For example, 31 gives 3,
            // and 35 gives 3 as well.
            bytes[4] = SetMultipleBits(bytes[4], 2, 7, ((Byte4_HallThreshold.Value - 7)/8).Value);

            bytes[5] = SetMultipleBits(bytes[5], 0, 1, Byte5_PXSTouchThreshold.SelectedIndex);
            bytes[5] = SetMultipleBits(bytes[5], 2, 3, Byte5_PORUIType.SelectedIndex);
            bytes[5] = SetMultipleBits(bytes[5], 4, 7, Byte5_LSOSCTrim.Value.Value);

            bytes[6] = SetMultipleBits(bytes[6], 0, 3, Byte6_CrefTrim.Value.Value);
            bytes[6] = SetMultipleBits(bytes[6], 4, 7, Byte6_VrefTrim.Value.Value);

            bytes[7] = SetMultipleBits(bytes[7], 0, 3, Byte7_IrefTrim.Value.Value);
            bytes[7] = SetMultipleBits(bytes[7], 4, 7, Byte7_HSOSCTrim.Value.Value);

            // Each int is cast to byte, which keeps its low 8 bits, and the eight bytes go to
            // register "10" in field order.
            dev.CommsWrite("10", bytes.Select(i => (byte)i).ToArray());

        }

        public int GetInteger(byte hex, int startindex, int endindex)
        {
            // BitArray index 0 is the least significant bit of the byte, so bit positions match
            // the register's bit numbers.
            BitArray b = new BitArray(new byte[] { hex });
            return BitsToInt(startindex, endindex, b);
        }

        /// <summary>
        /// Copies the bits from startindex to endindex inclusive, low to high. Both indexes must
        /// lie within the BitArray.
        /// </summary>
        public int BitsToInt(int startindex, int endindex, BitArray bitarray)
        {
            //we first need to draw out the bits that we need from our full byte
            bool[] bits = new bool[(endindex - startindex + 1)];

            int j = 0;
            for (int i = startindex; i <= endindex; i++)
            {
                bits[j] = bitarray[i];
                j++;
            }

            //then place it together in a decimal number
            return BoolsToInt(bits);
        }
        /// <summary>
        /// The first element is the least significant bit. For example, false, true, true gives 2 +
        /// 4 = 6.
        /// </summary>
        public int BoolsToInt(bool[] bits)
        {
            int i = 0; //bit start point
            int total = 0; // initially zero
            foreach (bool bit in bits)
            {
                int b = 0;
                if (bit) { b = 1; } else { b = 0; }
                total = total + (b << i);
                i++;
            }

            return total;
        }

        /// <summary>
        /// Built from an int, the BitArray holds 32 bits. Bit j of value goes to bit startindex +
        /// j, and value bits beyond the field width are ignored. For example, SetMultipleBits(0, 4,
        /// 7, 0x1F) gives 0xF0.
        /// </summary>
        public int SetMultipleBits(int hex, int startindex, int endindex, int value)
        {
            int j = 0;
            BitArray bitarray = new BitArray(new[] { hex });
            BitArray datatoplace = new BitArray(new[] { value });

            //Place the bits in the data here after shifting it
            for (int i = startindex; i <= endindex; i++)
            {
                bitarray[i] = datatoplace[j];
                j++;
            }

            int[] newbyte = new int[1];
            // Copying into a one-int array turns the 32 bits back into an integer.
            bitarray.CopyTo(newbyte, 0); //convert the bit array back 
            return newbyte[0]; // return this value
        }

        private void QuickWriteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                byte[] write_bytes = new byte[8];

                // Each entry is parsed as hex. Fewer than eight entries leave the last bytes at
                // zero, and more than eight overflow the array and throw.
                List<String> array = QuickWriteData.Text.Split(',').ToList();
                int i = 0;
                foreach (string str in array)
                {
                    // The byte cast keeps only the low 8 bits, so a value above FF is cut down.
                    write_bytes[i] = (byte)Convert.ToInt32(str, 16);
                    i++;
                }

                DeviceDictionary.GetDevDict(1).CommsWrite("10",write_bytes);
            }
            catch 
            {
                // Parsing finishes before the write, so a parse error here means nothing was sent.
                // An exception from the write itself lands here too.
                Xceed.Wpf.Toolkit.MessageBox.Show("Error with data entry for quick write", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // START OF UI CHANGED EVENTS //

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            //do the read function as soon as it is loaded into place.
            ReadButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
