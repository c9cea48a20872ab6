/*
 * Reads the connected device's version block over I2C into this model's version properties and the
 * current IC, reports a device-version mismatch based on a node attribute, and switches the start
 * and loader UI state around connection attempts. Read700VersionInfo decodes little-endian 16-bit
 * words from the reply and passes them to the tree settings model and to version-dependent slider
 * expressions. It then builds a pop-up on the UI thread. When startup reading and the tree are
 * both enabled, HandleSettingsAtStartup starts tree-change listening and either decodes an
 * auto-load header file or reads the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;


using BackEnd;
using System.Windows.Threading;
using System.Windows.Controls;
using CommonModule;
using BarModule;
using GridModule;
using TextModule;
using XYModule;
using ScopeModule;
using EventsModule;
using TreeSettingsModule;
using TrackpadModule;
using CalibrationIQS624_5Module;
using SliderModule;
using ButtonsModule;
using TemperatureModule;
using HallFlagsModule;
using KeyboardModule;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using UIElement = System.Windows.UIElement;

namespace CTManagerModule
{
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns false only when type is "true", after an error box. "warning" shows an
        /// information box and returns true, and any other value returns true silently. The current
        /// version shown is the first required.Count entries of current joined with colons, so
        /// required of 3 and current [1,2,5,9] gives "1:2:5".
        /// </summary>
        private bool HandleOutdatedGUISingleVersion(string type, XmlNode node, List<int> required, List<int> current)
        {
            //  Three states for the HideOnOutdatedGUI attribute:
            //      true    :   Will provide an error message and block the GUI from developing mismatch.
            //      warning :   Will provide a warning message stating that this action is not recommended.
            //      false   :   Has no effect on the GUI (default).
            string devVer = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode( "/IC" ).Attributes[ "DeviceVersion" ].Value;
            // Falls back to the built-in text when the node has no OutdatedGUIMessage attribute.
            string outdatedMessage = node.Attributes[ "OutdatedGUIMessage" ]?.Value ??
                "The current software is intended for an " +
                "older version of the device. The latest software is recommended for detailed analysis and production usage.";
            // The designed-for version comes from the IC document's DeviceVersion attribute, not
            // from the required list.
            string deviceVersion = 
                outdatedMessage + 
                "\nSoftware Designed for Device Version: " + 
                $"{ devVer }" +
                "\nCurrent Device Version: " + 
                $"{string.Join( ":",  current.Take( required.Count ) )}";
            if (type == "true")
            {
                ShowMessage($"{ deviceVersion }" +
                    "\nSee datasheet or contact Examplecorp for more details.", "Error", MessageBoxImage.Error);
                return false;
            }
            else if (type == "warning")
            {
                ShowMessage($"{ deviceVersion }" +
                        "\nSee datasheet or contact Examplecorp for more details.", "Notice", MessageBoxImage.Information);
                return true;
            }
            return true;
        }

        private void ShowMessage(string message, string title, MessageBoxImage icon)
        {
            // Modal, so the caller waits until the user presses OK.
            MessageBox.Show(message, title, MessageBoxButton.OK, icon);
        }

        public bool Read700VersionInfo()
        {
            DeviceWrapper devWrapper = DeviceDictionary.GetDevDict((int)devType.DevI2C);

            XmlNode icBranch = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC");
            // Only the text after the 'x' of the address attribute is sent, so "0x74" sends "74".
            // A missing attribute sends "00".
            byte[] buffer = devWrapper.I2CRead((icBranch.Attributes["VersionStartAddress"]?.Value.Split('x')[1] ?? "00"), 20);

            // An I2C error status in the reply or a four-byte reply means there is no version
            // data, so nothing is updated.
            if (buffer[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR || buffer.Count() == 4)
                return false;
            // Each field is a little-endian 16-bit word: buffer[4]=0x34 and buffer[5]=0x12 give
            // 0x1234, stored as "4660".
            VersionAppProduct = (buffer[4] + (buffer[5] << 8)).ToString();
            VersionAppMajor = (buffer[6] + (buffer[7] << 8)).ToString();
            TreeSettingsModel.treeModel.AppMajorVersion = VersionAppMajor;
            VersionAppMinor = (buffer[8] + (buffer[9] << 8)).ToString();
            TreeSettingsModel.treeModel.AppMinorVersion = VersionAppMinor;
            // Only the raw bytes of the product and major words are kept on the IC.
            ICModel.CurrentIC.DeviceVersionBytes = new byte[] { buffer[4] , buffer[5] , buffer[6] , buffer[7] };


            MessageClass.PublishMessage($"Device Version: {VersionAppProduct}:{VersionAppMajor}:{VersionAppMinor}", Brushes.Green);

            // Bytes are written from the highest index to the lowest, so bytes 10..13 holding 78
            // 56 34 12 give "0x12345678".
            VersionAppPatch =
                "0x"
                + buffer[13].ToString("X2").PadLeft(2, '0')
                + buffer[12].ToString("X2").PadLeft(2, '0')
                + buffer[11].ToString("X2").PadLeft(2, '0')
                + buffer[10].ToString("X2").PadLeft(2, '0');

            VersionLibProduct = (buffer[14] + (buffer[15] << 8)).ToString();
            VersionLibMajor = (buffer[16] + (buffer[17] << 8)).ToString();
            VersionLibMinor = (buffer[18] + (buffer[19] << 8)).ToString();
            VersionLibPatch = "0x"
                + buffer[23].ToString("X2").PadLeft(2, '0')
                + buffer[22].ToString("X2").PadLeft(2, '0')
                + buffer[21].ToString("X2").PadLeft(2, '0')
                + buffer[20].ToString("X2").PadLeft(2, '0');

            ICModel.CurrentIC.StopTryingComms = false; // reset the global stop to ensure we can start writing again...

            // Cleared first so that repeated reads don't append. The loop packs ten words from
            // byte 4 upward, in the same order as the fields above.
            CurrentDeviceVersion_700.Clear();
            for (int i = 0; i < 20; i += 2)
                CurrentDeviceVersion_700.Add(buffer[4 + i] + (buffer[5 + i] << 8));

            ICModel.CurrentIC.CurrentDeviceVersion = CurrentDeviceVersion_700;
            VersionInfoButtonVisibility = Visibility.Visible;

            // Invoke runs the pop-up build on the UI thread and waits for it to finish.
            Application.Current.Dispatcher.Invoke((Action)delegate { CreatePopUpEventClass.GeneratePopUp(); });

            #region setType Arguments
            if (TreeSettingsModel.treeModel.properties_containing_version_arguments.Count > 0)
            {
                foreach (UIElement u in TreeSettingsModel.treeModel.properties_containing_version_arguments)
                {
                    for (int i = 0; i < 20; i++)
                    {
                        string v = string.Format("version_{0}", i);
                        // Each version_N argument that a slider's expression defines is set to the
                        // Nth version word. Every listed element is cast to
                        // TreeSliderWithConversion.
                        if ((u as TreeSettingsModule.UserControls.TreeSliderWithConversion).expression.getArgument(v) != null)
                        {
                            (u as TreeSettingsModule.UserControls.TreeSliderWithConversion).expression.setArgumentValue(v, CurrentDeviceVersion_700[i]);
                        }
                    }
                    // Raising Loaded makes the control's Loaded handlers run again with the new
                    // argument values.
                    u.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
                }
            }
            #endregion

            return true;
        }

        public void StartLoader()
        {
            // Hides the start icon and disables the start button while the loader shows.
            // HandleFailedConnection restores the icon and reactivates the device list.
            ctManModel.StartIconVisibility = Visibility.Hidden;
            ctManModel.LoaderIconVisibility = Visibility.Visible;
            ctManModel.StartButton = false;
        }

        public void HandleFailedConnection()
        {
            ctManModel.StartIconVisibility = Visibility.Visible;
            ctManModel.LoaderIconVisibility = Visibility.Collapsed;
            ctManModel.DeviceListActive = true;
            ctManModel.isDeviceListDone = false;
        }

        public Task HandleSettingsAtStartup()
        {
            // When either flag is off, a completed task is returned, so callers can always await
            // the result.
            if (ctManModel.DoReadSettingsAtStartUp && ctManModel.isTreeIncluded)
            {
                TreeSettingsModel.treeModel.StartListeningForTreeChange();
                //  In order to Menu Chips over, we need to auto load into the studio. For this a file location is required.
                //  -   The auto load check box
                //  -   The auto load file attribute.
                if ( ctManModel.AutoLoadHFile )
                {
                    // The file name is appended directly to XMLDataPath, with no separator added.
                    return TreeSettingsModel.treeModel.DecodeHFile( CommonModule.ICModel.CurrentIC.XMLDataPath + ctManModel.AutoLoadHFile_FileName , false, true );
                }
                else return TreeSettingsModel.treeModel.Read();
            }
            return Task.CompletedTask;
        }
    }
}
