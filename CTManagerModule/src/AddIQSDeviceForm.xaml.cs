/*
 * Lets the user edit the shared model's IQS device list. Entries are added as the device name plus
 * the I2C address in hex and removed by their text. The remove button is enabled only while a row
 * is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CTManagerModule {
    /// <summary>
    /// Interaction logic for AddIQSDeviceForm.xaml
    /// </summary>
    public partial class AddIQSDeviceForm : UserControl {
        public AddIQSDeviceForm() {
            InitializeComponent();
        }

        private void AddIQSToListButton_Click(object sender, RoutedEventArgs e) {
            byte value;
            try {
                // Parses the text as a base-16 byte, so "4a" or "0x4A" gives 74; text that is out
                // of range or not hex throws, and nothing is added.
                value = Convert.ToByte(I2CAddress.Text, 16);
            } catch (Exception) {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not able to parse I2C Address to a byte. Make sure it's a 8-bit hex value.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Writes two uppercase hex digits, so the name "Pad" with address 0x4a becomes "Pad:
            // 0x4A".
            CTManagerModel.ctManModel.IQSDeviceList.Add(DeviceName.Text + ": 0x" + value.ToString("x2").ToUpperInvariant());
        }

        private void RemoveIQSToListButton_Click(object sender, RoutedEventArgs e) {
            if (IQSDeviceList.SelectedValue != null) {
                // Finds the entry to remove by its string text rather than by its index.
                CTManagerModel.ctManModel.IQSDeviceList.Remove(IQSDeviceList.SelectedValue.ToString());
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // SelectedIndex is -1 when no row is selected.
            if (IQSDeviceList.SelectedIndex > -1) {
                RemoveIQSToListButton.IsEnabled = true;
            } else {
                RemoveIQSToListButton.IsEnabled = false;
            }
        }

        private void IQSDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Runs on every selection change, including clearing the selection, so the button
            // follows the current selection.
            if (IQSDeviceList.SelectedIndex > -1) {
                RemoveIQSToListButton.IsEnabled = true;
            } else {
                RemoveIQSToListButton.IsEnabled = false;
            }
        }
    }
}
