/*
 * Code-behind for a button panel that writes settings bytes to a device. Each click handler sets
 * one flag on the shared TreeSettingsView.settings object, packs eight flags into a byte with
 * ConvertToByte, stores it back in settings and sends it with CommsWrite to the device from
 * DeviceDictionary. After a 250 ms pause, each handler calls WriteTreeStreamingOn or
 * WriteTreeStreamingOff to match the device's isstreaming flag.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TempBackEnd;
using TreeSettingsModule.Views;

namespace ButtonsModule.Views
{
    /// <summary>
    /// Interaction logic for ButtonsView.xaml
    /// </summary>
    public partial class ButtonsView : UserControl
    {
        public ButtonsView()
        {
            InitializeComponent();
            // Binding to the shared ButtonsModel.buttons instance lets handlers change button
            // state, such as AckResetEnabled, through the object the XAML reads.
            this.DataContext = ButtonsModel.buttons;
        }
        private void RedoATIButton_Click(object sender, RoutedEventArgs e)
        {

            // Set before packing, so the byte sent below carries the RedoATI bit.
            TreeSettingsView.settings.RedoATI = true;

            // Array order sets bit positions: ForceHalt becomes the lowest bit and AutoATI the
            // highest, so with only RedoATI true the byte is 16.
            BitArray writes = new BitArray(new bool[]{TreeSettingsView.settings.ForceHalt, TreeSettingsView.settings.IncreaseStability, TreeSettingsView.settings.DebugATI,
                 TreeSettingsView.settings.DoReseed, TreeSettingsView.settings.RedoATI, TreeSettingsView.settings.ATIBand_large,
                 TreeSettingsView.settings.PartialATI, TreeSettingsView.settings.AutoATI});
            TreeSettingsView.settings.ProxSettings0 = ConvertToByte(writes);
            CT210 device = DeviceDictionary.GetDevDict(1);
            device.CommsWrite(new byte[2] { 128, TreeSettingsView.settings.ProxSettings0 });
            // Blocks the calling thread for 250 ms before the follow-up tree write; on the UI
            // thread the window stays unresponsive that long.
            Thread.Sleep(250);
            // The follow-up write matches whether the device currently reports streaming.
            if (device.isstreaming)
            {
                TreeSettingsView.settings.WriteTreeStreamingOn();
            }
            else
            {
                TreeSettingsView.settings.WriteTreeStreamingOff();
            }
        }
        /// <summary>
        /// BitArray.CopyTo puts element 0 in the lowest bit, so only the first element true gives 1
        /// and only the last gives 128; any count other than eight throws ArgumentException.
        /// </summary>
        private byte ConvertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        private void ReseedButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsView.settings.DoReseed = true;

            // Same packing as the RedoATI handler, with DoReseed at index 3, so DoReseed alone
            // gives 8.
            BitArray writes = new BitArray(new bool[]{TreeSettingsView.settings.ForceHalt, TreeSettingsView.settings.IncreaseStability, TreeSettingsView.settings.DebugATI,
                 TreeSettingsView.settings.DoReseed, TreeSettingsView.settings.RedoATI, TreeSettingsView.settings.ATIBand_large,
                 TreeSettingsView.settings.PartialATI, TreeSettingsView.settings.AutoATI});
            TreeSettingsView.settings.ProxSettings0 = ConvertToByte(writes);
            CT210 device = DeviceDictionary.GetDevDict(1);
            device.CommsWrite(new byte[2] { 128, TreeSettingsView.settings.ProxSettings0 });
            Thread.Sleep(250);
            if (device.isstreaming)
            {
                TreeSettingsView.settings.WriteTreeStreamingOn();
            }
            else
            {
                TreeSettingsView.settings.WriteTreeStreamingOff();
            }
        }

        private void AckResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the streaming-on tree write and waits 5 ms before rebuilding the settings
            // byte.
            TreeSettingsView.settings.WriteTreeStreamingOn();
            Thread.Sleep(5);
            TreeSettingsView.settings.AckReset = true;

            // Packs the second flag group: ChargingFreqCh0 is bit 0 and AckReset bit 7, so
            // AckReset alone gives 128.
            BitArray writes = new BitArray(new bool[] {
                TreeSettingsView.settings.ChargingFreqCh0, TreeSettingsView.settings.ChargingFreqCh1_6, TreeSettingsView.settings.Ch0Distr,
                TreeSettingsView.settings.HaltCharge, TreeSettingsView.settings.FloatCxPins, TreeSettingsView.settings.ProjBiasCurrent,
                TreeSettingsView.settings.OffMode, TreeSettingsView.settings.AckReset});
            TreeSettingsView.settings.ProxSettings3 = ConvertToByte(writes);
            CT210 device = DeviceDictionary.GetDevDict(1);
            // Sends 129, the unchanged ProxSettings2, then the rebuilt ProxSettings3.
            device.CommsWrite(new byte[3] { 129, TreeSettingsView.settings.ProxSettings2, TreeSettingsView.settings.ProxSettings3 });
            Thread.Sleep(250);
            if (device.isstreaming)
            {
                TreeSettingsView.settings.WriteTreeStreamingOn();
            }
            else
            {
                TreeSettingsView.settings.WriteTreeStreamingOff();
            }
            // Disables and greys the button through the bound model once the write sequence
            // finishes.
            ButtonsModel.buttons.AckResetEnabled = false;
            ButtonsModel.buttons.AckResetColor = Brushes.Gray;
        }

        private void SoftResetButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsView.settings.WriteTreeStreamingOn();
            Thread.Sleep(5);
            // OffMode is index 6 of the packed array, so OffMode alone yields 64.
            TreeSettingsView.settings.OffMode = true;

            BitArray writes = new BitArray(new bool[] {
                TreeSettingsView.settings.ChargingFreqCh0, TreeSettingsView.settings.ChargingFreqCh1_6, TreeSettingsView.settings.Ch0Distr,
                TreeSettingsView.settings.HaltCharge, TreeSettingsView.settings.FloatCxPins, TreeSettingsView.settings.ProjBiasCurrent,
                TreeSettingsView.settings.OffMode, TreeSettingsView.settings.AckReset});
            TreeSettingsView.settings.ProxSettings3 = ConvertToByte(writes);
            CT210 device = DeviceDictionary.GetDevDict(1);
            device.CommsWrite(new byte[3] { 129, TreeSettingsView.settings.ProxSettings2, TreeSettingsView.settings.ProxSettings3 });
            Thread.Sleep(250);
            if (device.isstreaming)
            {
                TreeSettingsView.settings.WriteTreeStreamingOn();
            }
            else
            {
                TreeSettingsView.settings.WriteTreeStreamingOff();
            }
        }
    }
}
