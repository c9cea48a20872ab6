using CommonModule;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace TreeSettingsModule
{
    /// <summary>
    /// The settings files: .h import and export, the hex export (the settings written into the
    /// data block of a firmware .hex) and the Mastery export (register transactions added to the
    /// Mastery table of a .hex).
    /// </summary>
    public partial class TreeSettingsModel
    {
        #region .h files

        /// <summary>
        /// Writes the tree's settings to <paramref name="path"/> as a .h file; with
        /// <paramref name="IsPrefixUsed"/> every define starts with HFilePrefix.
        /// </summary>
        public void PopulateHFile(string path, bool IsPrefixUsed)
        {
            try
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                XmlNode tree = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
                File.WriteAllLines(path, HFile.Lines(tree, ICModel.CurrentIC.DeviceName, IsPrefixUsed ? HFilePrefix : ""));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageClass.PublishMessage("Could not write H File: " + ex.Message, Brushes.Red);
            }
        }

        /// <summary>Asks for a .h file and loads it into the tree (and writes it to the chip, see DecodeHFile).</summary>
        public async Task ImportHFile(bool IsPrefixUsed)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "Open H File:",
                Filter = "H File (.h)|*.h",
                FilterIndex = 1,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources"
            };
            if (dialog.ShowDialog() != true)
            {
                MessageClass.PublishMessage("No H File imported", Brushes.Orange);
                return;
            }
            await DecodeHFile(dialog.FileName, IsPrefixUsed, true);
        }

        /// <summary>Asks where to save, and exports the tree's settings as a .h file with the define prefix.</summary>
        public Task CreateNewHFile()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                FileName = ICModel.CurrentIC.DeviceName + "_init",
                DefaultExt = ".h",
                Filter = "H File (.h)|*.h",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources"
            };
            if (dialog.ShowDialog() == true)
            {
                PopulateHFile(dialog.FileName, true);
                MessageClass.PublishMessage("Exported H File: " + Path.GetFileName(dialog.FileName), Brushes.Green);
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Hex and Mastery export

        /// <summary>Loads the records of a .hex file into IntelHexFile.</summary>
        public void ReadIntelHexFile(string filename)
        {
            IntelHexFile = new List<string>();
            try
            {
                IntelHexFile = File.ReadAllLines(filename).Where(line => line.Trim() != "").ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageClass.PublishMessage("Could not read hex file: " + ex.Message, Brushes.Red);
            }
        }

        /// <summary>
        /// Writes the tree's bytes into the settings block of IntelHexFile: the byte with HexIndex
        /// i goes to HexFileDataBlockAddress + i, for i below HexFileDataBlockLength.
        /// </summary>
        public void ReplaceDataInIntelHexFile(string filename)
        {
            Dictionary<uint, byte> bytes = new Dictionary<uint, byte>();
            foreach (KeyValuePair<int, ByteModel> entry in HexFileDictionary)
            {
                if (entry.Key >= 0 && entry.Key < AmountOfHexBytes)
                {
                    entry.Value.CalculateHexValueFromProperties();
                    bytes[(uint)(HexSettingsStartAddress + entry.Key)] = entry.Value.HexValue;
                }
            }
            List<uint> missing = IntelHex.ReplaceBytes(IntelHexFile, bytes);
            if (missing.Count > 0)
            {
                MessageClass.PublishMessage(missing.Count + " settings byte(s) from 0x" + missing[0].ToString("X4") + " are outside the data of " + Path.GetFileName(filename) + " and were not exported", Brushes.Orange);
            }
        }

        /// <summary>Appends IntelHexFile to the file, one record per line.</summary>
        public void WriteIntelHexFileToDisk(string filename)
        {
            File.AppendAllLines(filename, IntelHexFile);
        }

        /// <summary>
        /// Reads the Mastery table of a .hex (the data block: 4-byte transactions of register
        /// address and value, little endian; "FFFF","FFFF" is a free slot), offers the tree's
        /// registers that the table does not already hold as new transactions, and opens the
        /// Mastery window, where the user unticks the ones not to add.
        /// </summary>
        public void ReadIntelHexFileWithMasteryAndReplaceWithNewTransactions(string filename)
        {
            ReadIntelHexFile(filename);
            if (IntelHexFile.Count == 0)
            {
                return;
            }

            MasteryHexDictionary.Clear();
            MasteryHexDictionary.AddRange(Mastery.ReadTable(IntelHexFile, HexSettingsStartAddress, AmountOfHexBytes));

            XmlNode tree = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            newTransactions = Mastery.Transactions(tree, amountofbytesperaddress, CalculateAmountOfBytes)
                .Where(transaction => !MasteryHexDictionary.Contains(transaction)).ToList();
            TransactionAddingList = newTransactions.Select(_ => true).ToList();

            MasteryUC.TransactionStack.Children.Clear();
            for (int i = 0; i < newTransactions.Count; i++)
            {
                int index = i;
                CheckBox transaction = new CheckBox { Content = "0x" + newTransactions[i].Item1 + " = 0x" + newTransactions[i].Item2, IsChecked = true };
                transaction.Click += (sender, e) => TransactionAddingList[index] = transaction.IsChecked == true;
                MasteryUC.TransactionStack.Children.Add(transaction);
            }
            int freeSlots = MasteryHexDictionary.Count(slot => slot.Item1 == "FFFF" && slot.Item2 == "FFFF");
            MasteryUC.MasteryTransactionStack.Children.Clear();
            MasteryUC.MasteryTransactionStack.Children.Add(new TextBlock { Text = freeSlots + " free Mastery slot(s) for " + newTransactions.Count + " new transaction(s). Add them?" });
            MasteryWindow.Show();
        }

        /// <summary>Writes MasteryHexDictionary back into the Mastery table of IntelHexFile.</summary>
        public void AddTransactionsToIntelHexFile()
        {
            List<uint> missing = IntelHex.ReplaceBytes(IntelHexFile, Mastery.TableBytes(MasteryHexDictionary, HexSettingsStartAddress));
            if (missing.Count > 0)
            {
                MessageClass.PublishMessage("The Mastery table is outside the data of the hex file; " + missing.Count + " byte(s) were not written", Brushes.Orange);
            }
        }

        #endregion
    }
}
