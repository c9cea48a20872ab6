/*
 * Runs the two choices of an IQS625 start-up pop-up. Both handlers set the popup model's streaming
 * flag, apply a setup, publish a green status message and then close the shared start-up window.
 * The default choice writes the interval UI divider. The EV kit choice loads a header file of
 * settings and then sets one bit in register D0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BackEnd;
using CalibrationIQS624_5Module;
using CommonModule;
using TreeSettingsModule;

namespace CTManagerModule.StartUpPopUps
{
    /// <summary>
    /// Interaction logic for IQS625StartUpPopUp.xaml
    /// </summary>
    public partial class IQS625StartUpPopUp : UserControl
    {
        public IQS625StartUpPopUp()
        {
            InitializeComponent();
        }

        private void LoadDefaultSetupButton_Click(object sender, RoutedEventArgs e)
        {
            PopUpModel.popupModel.DoStartStreaming = true;
            HallWheelCalibModel.hallWheelCalibModel.WriteIntervalUIDivider();
            // The text is fixed here and is not read back from the divider that was just written.
            MessageClass.PublishMessage("Interval UI Divider set to 10", Brushes.Green);
            PopUpModel.StartUpPopUpWindow.Close();
        }

        private async void LoadEVKitSetupButton_Click(object sender, RoutedEventArgs e)
        {
            PopUpModel.popupModel.DoStartStreaming = true;
            // Awaited so decoding finishes before register D0 is read and changed below.
            await TreeSettingsModel.treeModel.DecodeHFile(AppDomain.CurrentDomain.BaseDirectory + "/lib/IQS625EVKit_init.h", false, true);
            MessageClass.PublishMessage("EV kit setup loaded", Brushes.Green);

            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            // Read-modify-write: the current register value is fetched so that writing it back
            // changes only bit 1. The data byte sits at index 4 of the returned array.
            byte data = dev.I2CRead("D0", 1)[4];//read the original byte
            data = CommonFunctions.SetBit(data, 1);//set bit 1
            dev.CommsWrite("D0", new byte[] { data });

            PopUpModel.StartUpPopUpWindow.Close();
        }
    }
}
