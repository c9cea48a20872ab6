using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using OxyPlot.Axes;
using OxyPlot.Series;
using TempBackEnd;
using static TempBackEnd.CT210_constants;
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
            this.DataContext = xyModel;
        }
        /// <summary>
        /// Static, so every XYView instance shares this one model as its DataContext.
        /// </summary>
        public static XYModel xyModel = new XYModel();
        List<int> xarray = new List<int> { };
        List<int> yarray = new List<int> { };
        private void StartXY_Click(object sender, RoutedEventArgs e)
        {
                //temporarily using one device...expand to have more devices/trasducites
            CT210 ctDevice = DeviceDictionary.GetDevDict(1);
            byte[] bytearry = new byte[] { 0x03 };
            int[] intarray = new int[] { 0x02 };

            // Any stream already running is stopped first, so the type, bus and I2C settings below
            // are applied to an idle device.
            ctDevice.StopStreaming();
            ctDevice.SetICType(IC_TYPE.CT210);
            ctDevice.SetupComms(COMMS_TYPE.I2C, COMMS_SPEED.I2C_20KHZ);
            ctDevice.ConfigI2C(I2C_TYPE.I2C_CUSTOM, I2C_PULLUP.MINIMUM, I2C_ADDRESS.I2CAD_68H, I2C_RDYPIN.USERIO0, I2C_STOP.FALSE, I2C_POLL.FALSE, I2C_FASTLEVELSHIFTERS.DISABLE, I2C_PORTNUM.I2CPORT_0, I2C_ADDRSIZE.I2CAS_8BIT);
            ctDevice.EventMode(2, 100, 100, 20);
            ctDevice.PowerOn();

            // A short pause after power-on, before the stream setup is sent to the device.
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
            // Width follows the plot's actual height, so 100 px of height gives about 49.8 px of
            // width; the ratio is fixed whatever the grid's width.
            this.xyPlot.Width = plotViewHieght * (127.0 / 255.0);
        }
    }
}
