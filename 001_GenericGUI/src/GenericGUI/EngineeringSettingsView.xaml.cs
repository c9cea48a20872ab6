/*
 * WPF code-behind for an engineering settings panel that reads and writes single register bytes on
 * the device registered as entry 1 in DeviceDictionary. Direct access uses a hex address and a
 * decimal offset, while indirect access goes through an address/data register pair named in the
 * current IC's XML description. All inputs and results pass through the shared
 * EngineeringSettingsModel instance: handlers parse its strings and write read results back as
 * two-digit hex. Two checkbox handlers copy the model's flags into the CT manager and tree
 * settings models.
 */
using BackEnd;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for EngineeringSettingsView.xaml
    /// </summary>
    public partial class EngineeringSettingsView : UserControl
    {
        public EngineeringSettingsView()
        {
            InitializeComponent();
        }

        private void ReadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Address is parsed as hex but Offset as decimal, so Address "50" and Offset "3" read
            // four bytes (offsets 0 to 3) from 0x50.
            byte address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            int offset = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset);

            byte[] ret = dev.I2CRead_8bitAddr(address, offset + 1);
            // Data bytes in the returned array begin at index 4, so offset 3 is taken from ret[7].
            EngineeringSettingsModel.engineeringSettingsModel.Value = ret[4 + offset].ToString("X2");
        }

        private void WriteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            byte address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Address, 16);
            byte write = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.Value, 16);
            int offset = int.Parse(EngineeringSettingsModel.engineeringSettingsModel.Offset);

            // Offsets 0 through offset are read first so the write can resend the earlier bytes
            // unchanged with only the target byte replaced.
            byte[] ret = dev.I2CRead_8bitAddr(address, offset + 1);
            ret[4 + offset] = write;
            List<byte> writeBuffList = new List<byte>();
            writeBuffList.Add(address);
            // The buffer is the address followed by offset + 1 data bytes; for offset 2 that is
            // the address plus three bytes.
            for (int i = 0; i <= offset; i++)
            {
                writeBuffList.Add(ret[4 + i]);
            }
            dev.CommsWrite(writeBuffList.ToArray());
        }

        private void IndirectReadButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Xml.XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");
            // The XML attributes are expected in "0x.." form; only the text after the 'x' is
            // parsed as hex, so a value with no 'x' makes the index step throw.
            byte indirectAddress = (byte)Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
            byte indirectData = (byte)Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            byte address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);

            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The first write puts the chosen register into the indirect address register; then
            // the data register is selected and one byte is read back from index 4 of the result.
            dev.CommsWrite(new byte[] { indirectAddress, address });
            dev.CommsWrite(new byte[] { indirectData });
            byte[] ret = dev.CommsRead(1);
            EngineeringSettingsModel.engineeringSettingsModel.IndirectValue = ret[4].ToString("X2");
        }

        private void IndirectWriteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Xml.XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");
            byte indirectAddress = (byte)Convert.ToInt32(node.Attributes["IndirectAddress"].Value.Split('x')[1], 16);
            byte indirectData = (byte)Convert.ToInt32(node.Attributes["IndirectData"].Value.Split('x')[1], 16);
            byte address = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectAddress, 16);
            byte write = (byte)Convert.ToInt32(EngineeringSettingsModel.engineeringSettingsModel.IndirectValue, 16);

            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if (dev == null)
            {
                MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            dev.CommsWrite(new byte[] { indirectAddress, address });
            // A single write of the data register followed by the value stores the byte at the
            // register selected just before.
            dev.CommsWrite(new byte[] { indirectData, write });
        }

        private void ReadSettingsStartUpCheck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the model's checkbox state into the CT manager model, which holds the
            // start-up read setting.
            if (EngineeringSettingsModel.engineeringSettingsModel.DoReadSettingsAtStartUp)
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
            }
        }

        private void StopStreamingCommsCheck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the model's checkbox state into the tree settings model, which holds the
            // streaming-during-comms setting.
            if (EngineeringSettingsModel.engineeringSettingsModel.DoStopStreamingDuringComms)
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
        }
    }
}
