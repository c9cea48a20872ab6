/*
 * Loads one of three demo setups from a header file into the settings tree and then configures the
 * connected device to match. Each button click disables the tree buttons and starts its own
 * background worker. The workers are created once, on the first Loaded event. A worker chooses an
 * IQS269A or IQS5TWS header by device name and decodes it. It then acknowledges reset, runs ATI
 * with a read-back, and, for the 2- and 8-button demos, sets bit 7 of register F5. Every device
 * access here goes to device 1 from DeviceDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.ComponentModel;

using TreeSettingsModule;
using BackEnd;
using CommonModule;
using Xceed.Wpf.Toolkit;
using static TextModule.TextModel;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for IQS269ADemoButtons.xaml.
    /// </summary>
    public partial class IQS269ADemoButtons : UserControl
    {
        /// <summary>
        /// Guards UserControl_Loaded: WPF can raise Loaded again when the control re-enters the
        /// visual tree, and without this flag every later Loaded would create new workers.
        /// </summary>
        bool UserControlLoaded = false;
        #region Initialisation
        public IQS269ADemoButtons()

        {
            InitializeComponent();


        }


        private void IQS269A_2Button_Demo_Button_Click(object sender, RoutedEventArgs e)
        {
            // Tree buttons stay disabled until the worker sets TreeButtonEnabled back to true;
            // RunWorkerAsync throws InvalidOperationException if this worker is still busy, and
            // the worker is null until Loaded has run.
            TreeSettingsModel.treeModel.TreeButtonEnabled = false;
            backgroundWorker_2ButtonDemo.RunWorkerAsync();
        }

        private void IQS269A_8Button_Demo_Button_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.TreeButtonEnabled = false;
            backgroundWorker_8ButtonDemo.RunWorkerAsync();
        }
        private void IQS269A_InductiveCoil_Demo_Button_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.TreeButtonEnabled = false;
            backgroundWorker_3CoilDemo.RunWorkerAsync();
        }
        #region Backgroundworkers
        /// <summary>
        /// Assigned in UserControl_Loaded; each worker has only a DoWork handler, with no progress
        /// or completion handlers.
        /// </summary>
        private BackgroundWorker backgroundWorker_2ButtonDemo { get; set; }
        private BackgroundWorker backgroundWorker_8ButtonDemo { get; set; }
        private BackgroundWorker backgroundWorker_3CoilDemo { get; set; }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UserControlLoaded)
            {
                backgroundWorker_2ButtonDemo = new BackgroundWorker();
                backgroundWorker_2ButtonDemo.DoWork += new DoWorkEventHandler(BackgroundWorker_2ButtonDemo_DoWork);

                backgroundWorker_8ButtonDemo = new BackgroundWorker();
                backgroundWorker_8ButtonDemo.DoWork += new DoWorkEventHandler(BackgroundWorker_8ButtonDemo_DoWork);

                backgroundWorker_3CoilDemo = new BackgroundWorker();
                backgroundWorker_3CoilDemo.DoWork += new DoWorkEventHandler(BackgroundWorker_3CoilDemo_DoWork);

                UserControlLoaded = true;
            }

        }

        /// <summary>
        /// Loads the Linearised header and, unlike the two button demos, makes no write to F5; if
        /// the device name matches neither family, no header is decoded but reset and ATI still
        /// run.
        /// </summary>
        private async void BackgroundWorker_3CoilDemo_DoWork(object sender, DoWorkEventArgs e)
        {
            if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS269A"))
            {
                // The file name is appended directly to XMLDataPath, so that path must already end
                // with a directory separator.
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS269A_Linearised_v2.h", false, true);
            }
            else if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
            {
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS5TWS_Linearised_v2.h", false, true);
            }

            // The ack-reset comes first, then a 50 ms pause, then ATI and read-back.
            SetAckResetIQS269A();
            await Task.Delay(50);
            SetATIAllandReadIQS269A();
            await Task.Delay(50); TreeSettingsModel.treeModel.TreeButtonEnabled = true;

        }

        private async void BackgroundWorker_8ButtonDemo_DoWork(object sender, DoWorkEventArgs e)
        {
            if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS269A"))
            {
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS269A_init_8button_AZP1017A1.h", false, true);
            }
            else if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
            {
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS5TWS_init_8button_AZP1017A1.h", false, true);
            }

            SetAckResetIQS269A();
            await Task.Delay(50);
            SetATIAllandReadIQS269A();

            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            // Read-modify-write: the code takes the register byte from index 4 of the returned
            // array, sets bit 7 and writes it back, so the other seven bits keep their current
            // values.
            byte[] regCommands = device.I2CRead("F5", 1);
            device.CommsWrite("F5", new List<byte>()
                {
                    CommonFunctions.SetBit(regCommands[4],7)
                }.ToArray());

            await Task.Delay(50);
            TreeSettingsModel.treeModel.TreeButtonEnabled = true;
        }

        private async void BackgroundWorker_2ButtonDemo_DoWork(object sender, DoWorkEventArgs e)
        {
            if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS269A"))
            {
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS269A_init_2button_AZP1018A1.h", false, true);
            }
            else if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
            {
                TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + "IQS5TWS_init_2button_AZP1018A1.h", false, true);
            }

            SetAckResetIQS269A();
            await Task.Delay(50);
            SetATIAllandReadIQS269A();


            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            byte[] regCommands = device.I2CRead("F5", 1);
            device.CommsWrite("F5", new List<byte>()
                {
                    CommonFunctions.SetBit(regCommands[4],7)
                }.ToArray());

            await Task.Delay(50);


            TreeSettingsModel.treeModel.TreeButtonEnabled = true;
        }

        #endregion Backgroundworkers


        /// <summary>
        /// Reads two bytes at 80, writes the first byte plus 0xFF to 8B, then writes 80 back with
        /// bit 2 of the second byte set. After a 500 ms pause it refreshes the tree model through
        /// Read, and it returns true on every path.
        /// </summary>
        public async Task<bool> SetATIAllandReadIQS269A()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);

            // The read of 80 and the write to 8B both run between the CLOSE and OPEN stop-bit
            // calls; the later write to 80 runs after OPEN.
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.CLOSE);
                byte[] SystemControl0RegCommands = device.I2CRead("80", 2);
                device.CommsWrite("8B", new List<byte>()
                {
                    SystemControl0RegCommands[4],
                    0xff,
                }.ToArray());
            device.StopBitControl(CT210_constants.STOPBIT_CONTROL.OPEN);

            device.CommsWrite("80", new List<byte>()
            {
                SystemControl0RegCommands[4],
                 CommonFunctions.SetBit(SystemControl0RegCommands[5],2),
            }.ToArray());

            await Task.Delay(500);
            TreeSettingsModel.treeModel.Read();
            return true;
        }
        /// <summary>
        /// Sets bit 0 of the second byte of register 80 and leaves the first byte unchanged. If the
        /// current IC has both AckResetSet and WaitForAckReset and is not streaming, it starts
        /// streaming and then clears reset, in that order. Dispatcher.Invoke runs both calls
        /// synchronously on the UI thread, because this method is called from a worker thread.
        /// </summary>
        public void SetAckResetIQS269A()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            byte[] SystemControl0RegCommands = device.I2CRead("80", 2);
            device.CommsWrite("80", new List<byte>()
                {
                     SystemControl0RegCommands[4],
                     CommonFunctions.SetBit(SystemControl0RegCommands[5],0),
                }.ToArray());

            if ((CommonModule.ICModel.CurrentIC.AckResetSet == true) && (CommonModule.ICModel.CurrentIC.WaitForAckReset == true))
            {
                if (!CommonModule.ICModel.CurrentIC.IsStreaming)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        StartStreamingClass.StartStreaming();
                    }));
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ClearResetClass.ClearReset();
                    }));
                }
            }
        }
        #endregion Initialisation
    }
}
