/*
 * Ties each XY plot view to a new XYModel, which is registered in the shared XYModule.XYModels
 * list and used as the data context. The start button reconfigures device 1 for I2C at address
 * 0x68 and starts a long stream, while grid resizing sets the plot's width from its height.
 */
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OxyPlot.Axes;
using OxyPlot.Series;
using BackEnd;
using static BackEnd.CT210_constants;
using System.Timers;

namespace XYModule.Views
{
    /// <summary>
    /// Interaction logic for XYView.xaml
    /// </summary>
    /// 
    public partial class XYView : UserControl
    {
        public XYView()
        {
            InitializeComponent();
            // The id takes the counter's current value and the counter then advances, so each view
            // gets a distinct id.
            xyModel = new XYModel() { xy_id = XYModule.ModelCounter++ };
            xyModel.SetupXYModel();
            XYModule.XYModels.Add(xyModel);
            this.DataContext = xyModel;
        }
        /// <summary>
        /// Each view has its own model, at its xy_id in XYModule.XYModels.
        /// </summary>
        public XYModel xyModel;
        List<int> xarray = new List<int> { };
        List<int> yarray = new List<int> { };
        private void StartXY_Click(object sender, RoutedEventArgs e)
        {
                //temporarily using one device...expand to have more devices/trasducites
            DeviceWrapper ctDevice = DeviceDictionary.GetDevDict(1);
            byte[] bytearry = new byte[] { 0x03 };
            int[] intarray = new int[] { 0x02 };

            // Streaming is stopped before the IC type, comms and I2C settings are changed and
            // power is applied.
            ctDevice.StopStreaming();
            ctDevice.SetICType(IC_TYPE.SPEC);
            ctDevice.SetupComms(COMMS_TYPE.TWI, ctDevice.CommsSpeed);
            ctDevice.ConfigI2C(ctDevice.RDYUsage, ctDevice.PullUp, 0x68, ctDevice.RDYPin, I2C_STOP.I2C_STOP_END, ctDevice.I2CPolling, I2C_FASTLEVELSHIFTERS.DISABLE, I2C_PORTNUM.PORT0, I2C_ADDRSIZE.ADDR_1BYTE);
            ctDevice.EventMode(2, 100, 100, 20, 1);
            ctDevice.PowerOn();

            // Waits 5 ms after PowerOn before the stream is set up.
            Thread.Sleep(5);
            ctDevice.LongStreamSetupByAddr_8bitaddr(bytearry, intarray);
        }

        private void xyPlot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        //keeps the window ratio 1:2
        private void xyGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double plotViewHieght = this.xyPlot.ActualHeight;
            // For example, a height of 510 gives a width of 254.
            this.xyPlot.Width = plotViewHieght * (127.0 / 255.0);
        }
    }
}
