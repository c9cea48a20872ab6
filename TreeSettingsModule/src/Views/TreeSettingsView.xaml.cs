/*
 * A settings panel that binds to one shared static model, sends that model's byte properties to
 * device 1 as a 27-byte packet, and then rereads the settings through the model. The Apply handler
 * packs and writes the packet, waits half a second, and then calls one of the model's two reread
 * methods, chosen by the device's streaming flag. The Update handler does only that reread. Each
 * ValueChanged handler leaves the device alone and turns a spin box's raw value into a readable
 * figure in a nearby text block. The header click expands the tree's first item and its direct
 * children.
 */
using System.Windows.Controls;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Input;
using System;

namespace TreeSettingsModule.Views
{
	public partial class TreeSettingsView : UserControl
	{
		/// <summary>
		/// Static, so every instance of this view binds to, and sends from, the same model object.
		/// </summary>
		public static TreeSettingsModel settings = new TreeSettingsModel();
		public TreeSettingsView()
		{
			InitializeComponent();
			// Set after InitializeComponent so the bindings declared in the markup resolve against
			// the shared model.
			DataContext = settings;
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			TempBackEnd.CT210 device = TempBackEnd.DeviceDictionary.GetDevDict(1);
			// 27 bytes in all: index 0 holds the command byte and indices 1 through 26 each take
			// one setting, each filled exactly once below.
			byte[] tempBytes = new byte[12 + 15];
			tempBytes[0] = 0x80; //write event packet
			tempBytes[1] = settings.ProxSettings0;
			tempBytes[2] = settings.ProxSettings1;
			tempBytes[3] = settings.ProxSettings2;
			tempBytes[4] = settings.ProxSettings3;
			tempBytes[5] = settings.EventMask;
			tempBytes[6] = settings.ZoomTimeoutByte;
			tempBytes[7] = settings.HaltTimeoutByte;
			tempBytes[8] = settings.RDYTimeoutByte;
			tempBytes[9] = settings.NormalModePeriodByte;
			tempBytes[10] = settings.LowPowerPeriodByte;
			tempBytes[11] = settings.ProxThresholdCh0Byte;
			tempBytes[12] = settings.TouchThresholdCh0Byte;

			// The index alone fixes where each setting sits in the packet, so moving or swapping
			// an assignment changes what the device receives in that position.
			tempBytes[13] = settings.TouchThresholdCh1Byte;
			tempBytes[14] = settings.TouchThresholdCh2Byte;
			tempBytes[15] = settings.TouchThresholdCh3Byte;
			tempBytes[16] = settings.TouchThresholdCh4Byte;
			tempBytes[17] = settings.TouchThresholdCh5Byte;
			tempBytes[18] = settings.TouchThresholdCh6Byte;
			tempBytes[19] = settings.ATITargetCH1_6Byte;
			tempBytes[20] = settings.ATITargetCH0Byte;
			tempBytes[21] = settings.BaseValueByte;
			tempBytes[22] = settings.ActiveChannels;
			tempBytes[23] = settings.TapTimerLimitByte;
			tempBytes[24] = settings.TapThresholdByte;
			tempBytes[25] = settings.SwipeTimerLimitByte;
			tempBytes[26] = settings.SwipeThresholdByte;
			

			device.CommsWrite(tempBytes);

			// The reread below starts only after this 500 ms pause on the calling thread.
			System.Threading.Thread.Sleep(500);

			// The device's isstreaming flag picks which model method refreshes the settings;
			// UpdateButton_Click makes the same choice.
			if (device.isstreaming) settings.WriteTreeStreamingOn();
			else settings.WriteTreeStreamingOff();
		}

		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
			if (TempBackEnd.DeviceDictionary.GetDevDict(1).isstreaming) settings.WriteTreeStreamingOn();
			else settings.WriteTreeStreamingOff();
		}

		private void HaltTimeoutUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Three separate checks cover 0, exactly 127.5 and the range between; any other value
			// keeps the previous label. The final text halves the raw value, so 10 shows "5s".
			if (HaltTimeoutUpDown.Value == 0) HaltTimeoutText.Text = "0: Never Halt";
			if (HaltTimeoutUpDown.Value == 127.5m) HaltTimeoutText.Text = "127.5 s: Always Halt";
			if (HaltTimeoutUpDown.Value > 0 && HaltTimeoutUpDown.Value < 127.5m) HaltTimeoutText.Text = "Period in 500ms increments";
			HaltTimeoutFinalVal.Text = ((double)HaltTimeoutUpDown.Value * 0.5).ToString() + "s";
		}

		private void RDYTimeoutUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Multiplies the raw count by 1.28, so 100 shows "128ms".
			RDYTimeoutFinalVal.Text = ((double)RDYTimeoutUpDown.Value.Value * 1.28).ToString() + "ms";
		}

		private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
		{

		}

		private void LPPeriodUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Zero gets a label instead of a duration; any other value is 16 ms per step, so 5
			// shows "80 ms".
			if (LPPeriodUpDown.Value == 0) LPPeriodFinalVal.Text = "Never LP";
			else LPPeriodFinalVal.Text = ((double)LPPeriodUpDown.Value.Value * 16.0).ToString() + " ms";
		}

		private void TouchThrCH0UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Shows the value as a share of 256, rounded to two decimals: 64 gives "25%", and 10
			// gives 3.90625, shown as "3.91%". The handlers for channels 1 to 6 use the same
			// formula.
			TouchThrCH0FinalVal.Text = (Math.Round(((double)(TouchThrCH0UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}

		private void TouchThrCH1UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH1FinalVal.Text = (Math.Round(((double)(TouchThrCH1UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}

		private void TouchThrCH2UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH2FinalVal.Text = (Math.Round(((double)(TouchThrCH2UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}
		private void TouchThrCH3UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH3FinalVal.Text = (Math.Round(((double)(TouchThrCH3UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}
		private void TouchThrCH4UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH4FinalVal.Text = (Math.Round(((double)(TouchThrCH4UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}
		private void TouchThrCH5UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH5FinalVal.Text = (Math.Round(((double)(TouchThrCH5UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}
		private void TouchThrCH6UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			TouchThrCH6FinalVal.Text = (Math.Round(((double)(TouchThrCH6UpDown.Value.Value) / 256.0) * 100.0, 2)).ToString() + "%";
		}

		private void ATITargetCH16UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			int conversionFactor = 8;
			// Multiplies the raw value by 8, so 5 shows "40 target"; the channel 0 handler below
			// does the same.
			ATITargetCH16FinalVal.Text = (ATITargetCH16UpDown.Value * conversionFactor).ToString() + " target";
		}

		private void ATITargetCH0UpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			int conversionFactor = 8;
			ATITargetCH0FinalVal.Text = (ATITargetCH0UpDown.Value * conversionFactor).ToString() + " target";
		}

		private void TapTimerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Two ms per step, so 25 shows "50ms"; the swipe timer uses the same scale.
			TapTimerFinalVal.Text = ((double)(TapTimerUpDown.Value.Value) * 2.0).ToString() + "ms";
		}

		private void SwipeTimerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			SwipeTimerFinalVal.Text = ((double)SwipeTimerUpDown.Value.Value * 2.0).ToString() + "ms";
		}

		private void LTAFilter_radio_Checked(object sender, RoutedEventArgs e)
		{

		}

		private void ZoomTimeoutUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Half a second per step, so 7 shows "3.5s".
			ZoomTimeoutFinalVal.Text = ((double)ZoomTimeoutUpDown.Value.Value * 0.5).ToString() + "s";
		}

		private void SettingsHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Expands the tree's first item and each of its direct children; items nested deeper
			// keep their current state.
			TreeViewItem settingsItem = Tree.Items[0] as TreeViewItem;
			settingsItem.IsExpanded = true;
			foreach (var x in settingsItem.Items)
			{
				(x as TreeViewItem).IsExpanded = true;
			}
			
		}
	}
}
