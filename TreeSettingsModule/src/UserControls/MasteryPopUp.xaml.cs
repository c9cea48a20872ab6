/*
 * Builds the mastery Intel HEX image from the tree model and saves it. The Yes handler first fills
 * free "FFFF"/"FFFF" slots in the mastery table with the new transactions the user kept and writes
 * them into the model's hex lines. If stitching is on, it places those lines inside another hex
 * file, just before that file's last line. It then names the save file with an MD5 of the final
 * text. TextBox_Loaded and the Browse button choose the file to stitch, and No only hides the
 * shared window.
 */
using CommonModule;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for MasteryPopUp.xaml
    /// </summary>
    public partial class MasteryPopUp : UserControl
    {
        /// <summary>
        /// Path of the hex file to stitch; it stays empty until TextBox_Loaded or Browse sets it,
        /// and File.Exists("") is false, so no stitching happens before that.
        /// </summary>
        private string sFileName = "";
        public MasteryPopUp()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {          

        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // i walks newTransactions and TransactionAddingList in step, while j walks the mastery
            // slots.
            int i = 0;
            for (int j = 0; j < TreeSettingsModel.treeModel.MasteryHexDictionary.Count; j++)
            {
                // A slot whose two parts are both "FFFF" counts as free and can take the next
                // transaction.
                if (TreeSettingsModel.treeModel.MasteryHexDictionary[j].Item1 == "FFFF" && TreeSettingsModel.treeModel.MasteryHexDictionary[j].Item2 == "FFFF")
                {
                    if (i < TreeSettingsModel.treeModel.newTransactions.Count)
                    {
                        // Check if the transaction was unchecked in the xml code block
                        if (TreeSettingsModel.treeModel.TransactionAddingList[i])
                        {
                            //Go to tree settings tree model
                            TreeSettingsModel.treeModel.MasteryHexDictionary[j] = TreeSettingsModel.treeModel.newTransactions[i];
                        }
                        else
                        {
                            // A skipped transaction must not use up the slot, so j is stepped back
                            // and the same free slot is tried with the next transaction. For
                            // example, if transaction 0 is unchecked and transaction 1 is checked,
                            // slot j ends up holding transaction 1.
                            j--;
                        }
                    }
                    i++;
                }
            }

            //Go to tree settings tree model
            if (TreeSettingsModel.treeModel.newTransactions.Count > 0)
            {
                // Only called when there is something new, so the hex lines stay as they were
                // otherwise.
                TreeSettingsModel.treeModel.AddTransactionsToIntelHexFile();
            }

            // Stitching runs only when the box is ticked and the chosen path exists on disk.
            if (StitchCheck.IsChecked == true && File.Exists(sFileName))
            {
                //Go to tree settings tree model
                List<string> strings = new List<string>();
                if (UpdateFWCheck.IsChecked == true)
                {
                    // ReadIntelHexFile and ReplaceDataInIntelHexFile work on the model's
                    // IntelHexFile, so the current image is copied first and put back after the
                    // stitched file's lines are taken.
                    List<string> image = new List<string>(TreeSettingsModel.treeModel.IntelHexFile);
                    TreeSettingsModel.treeModel.ReadIntelHexFile(sFileName);
                    TreeSettingsModel.treeModel.ReplaceDataInIntelHexFile(sFileName);
                    strings = new List<string>(TreeSettingsModel.treeModel.IntelHexFile);
                    TreeSettingsModel.treeModel.IntelHexFile = image;
                }
                else
                {
                    // Without the firmware update the file's lines are used exactly as they are on
                    // disk.
                    strings = File.ReadAllLines(sFileName).ToList();
                }

                // The stitched file's final line is taken off and added back after the tree's
                // lines, so the tree's records go just before it. In Intel HEX that line is
                // normally the end-of-file record.
                string lastString = strings[strings.Count - 1];
                strings.RemoveAt(strings.Count - 1);
                strings.AddRange(TreeSettingsModel.treeModel.IntelHexFile);
                strings.Add(lastString);
                TreeSettingsModel.treeModel.IntelHexFile = strings;
            }

            //Calculating MD5
            string text = String.Join(Environment.NewLine, TreeSettingsModel.treeModel.IntelHexFile);

            // The hash covers the lines joined by newlines plus one trailing newline.
            var strBuilder = new StringBuilder();
            strBuilder.Append(text);
            strBuilder.Append(Environment.NewLine);

            //Add MD5 character to filename
            string generatedHash = CommonFunctions.CreateMD5(strBuilder.ToString());

            //Saving file
            var dialog = new SaveFileDialog
            {
                FileName = ICModel.CurrentIC.DeviceName + "_v" + TreeSettingsModel.treeModel.AppMajorVersion + "." + TreeSettingsModel.treeModel.AppMinorVersion + "_mastery_" + generatedHash,
                DefaultExt = ".hex",
                Filter = "Hex File (.hex)|*.hex"
            };
            string docopath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            dialog.InitialDirectory = docopath + "\\Obvevo\\Resources";

            // Show save file dialog box
            bool? result = dialog.ShowDialog();
            string fileName = null;

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                fileName = dialog.FileName;
                try
                {
                    // The chosen file is emptied first, so nothing from an older, longer file is
                    // left after WriteIntelHexFileToDisk writes to it.
                    File.WriteAllText(fileName, string.Empty);
                    TreeSettingsModel.treeModel.WriteIntelHexFileToDisk(fileName);
                }
                catch (IOException ex)
                {
                    // Only IOException is shown to the user as a message box.
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written here; the window is hidden, not closed.
            TreeSettingsModel.MasteryWindow.Hide();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The firmware update option is shown only when the Tree node in the IC document has a
            // HexFileDataBlockAddress attribute.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").Attributes["HexFileDataBlockAddress"] != null)
            {
                UpdateFWCheck.Visibility = Visibility.Visible;
            }

            // The first .hex file returned from the IC's AppDataPath becomes the default stitch
            // file. If there is none, sFileName stays empty.
            string[] files = Directory.GetFiles(ICModel.CurrentIC.AppDataPath, "*.hex");
            if (files.Length != 0)
            {
                StitchFile.Text = files[0];
                sFileName = files[0];
            }
        }

        /// <summary>
        /// Lets the user pick the stitch file. The dialog starts in the Obvevo\Resources folder
        /// under Documents, and a cancelled dialog leaves the current choice unchanged.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Open Hex File:",
                Filter = "Hex File (.hex)|*.hex",
                FilterIndex = 1
            };
            string docopath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            dlg.InitialDirectory = docopath + "\\Obvevo\\Resources";

            // Launch OpenFileDialog by calling ShowDialog method 
            Nullable<Boolean> result = dlg.ShowDialog();

            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                // Open document 
                sFileName = dlg.FileName;
                StitchFile.Text = sFileName;

            }
        }
    }
}
