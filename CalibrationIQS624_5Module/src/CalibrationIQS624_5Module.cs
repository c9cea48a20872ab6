/*
 * A Prism module places the calibration view in the "CalibrationRegion" region, and that view
 * binds to the shared CalibrationModel.calibModel instance. Its start button resets the model's
 * status, gives it a new queue of byte lists and calls StartCalibration. A single static
 * hall-wheel window is shown and hidden, never closed. The EVKit button loads an init header and
 * then rewrites register "D0" on device 1.
 */
using BackEnd;
using CommonModule;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace CalibrationIQS624_5Module
{
    public class CalibrationIQS624_5Module : IModule
    {

        private readonly IRegionManager regionManager;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Only the view type is registered here; Prism creates the view when the named region
            // is shown.
            regionManager.RegisterViewWithRegion("CalibrationRegion", typeof(CalibrationIQS624_5View));
        }
        public CalibrationIQS624_5Module(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
    /// <summary>
    /// Interaction logic for CalibrationIQS624_5View.xaml
    /// </summary>
    public partial class CalibrationIQS624_5View : UserControl
    {
        /// <summary>
        /// These fields are static, so every view instance shares the same table control and
        /// window.
        /// </summary>
        public static HallWheelCalibrationTableView HallWheelUC = new HallWheelCalibrationTableView
        {
            DataContext = HallWheelCalibModel.hallWheelCalibModel
        };

        public static Window HallWheelWindow = new Window
        {
            Title = "Hall Wheel Calibration Table",
            Content = HallWheelUC,
            Width = 700,
            Height = 550,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };

        public CalibrationIQS624_5View()
        {
            InitializeComponent();
            DataContext = CalibrationModel.calibModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CalibrationModel.calibModel.ProgressVisibility = Visibility.Visible;
            // The queue is replaced before DoCalibration is set, so each run starts with an empty
            // collection.
            CalibrationModel.calibModel.CalibrationCollection = new BlockingCollection<List<byte>>();
            CalibrationModel.calibModel.DoCalibration = true;
            CalibrationModel.calibModel.CalibrationStatus = "Turn the wheel 360° in a direction";
            CalibrationModel.calibModel.CalibrationStatusColor = System.Windows.Media.Brushes.Green;
            CalibrationModel.calibModel.StartCalibration();
        }

        private void HallWheelWindow_Deactivated(object sender, EventArgs e)
        {
            HallWheelWindow.Hide();
        }

        private void HallWheelWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window usable; WPF cannot show a Window again once it
            // has been closed.
            e.Cancel = true;
            HallWheelWindow.Hide();
        }

        private void HallWheelCalibButton_Click(object sender, RoutedEventArgs e)
        {
            HallWheelWindow.Closing += HallWheelWindow_Closing;
            HallWheelWindow.Deactivated += HallWheelWindow_Deactivated;
            HallWheelWindow.Show();
        }

        private async void EVKitButton_Click(object sender, RoutedEventArgs e)
        {
            // This is awaited so the header is fully decoded before device 1 is read and written.
            await TreeSettingsModule.TreeSettingsModel.treeModel.DecodeHFile(AppDomain.CurrentDomain.BaseDirectory + @"/lib/IQS625EVKit_init.h", false, true);
            var _device = DeviceDictionary.GetDevDict(1);
            // Only the byte at index 4 of the returned array is used as the current value.
            byte val = _device.I2CRead("D0", 1)[4];
            val = CommonFunctions.SetBit(val, 1);
            _device.CommsWrite("D0", new byte[1] { val });
        }
    }
}
