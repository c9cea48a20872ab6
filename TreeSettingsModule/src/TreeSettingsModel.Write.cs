/*
 * Pushes the settings tree held in ByteDictionary to the device wrapper in DeviceDictionary slot
 * 1, then handles what follows. WriteChangesToChip is the entry point for the user: it pauses the
 * dt timer and the tree button and calls Write(true). It then either reports standalone mode, or
 * optionally sets a reconfigure bit, reads the settings back and re-enables the button. Write
 * gathers each tree parent's bytes into blocks and splits blocks over 30 bytes into chunks at
 * advancing addresses. It keeps stop bit control disabled until the final transaction, then saves
 * the settings to a recent-settings header file.
 */
using BackEnd;
using CommonModule;
using MahApps.Metro.Controls;
using OxyPlot;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using static BackEnd.CT210_constants;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Halts the dt timer and disables the tree button.
        /// </summary>
        public void StopListeningForTreeChange()
        {
            dt.Stop();
            treeModel.TreeButtonEnabled = false;
        }
        /// <summary>
        /// Runs as async void, so callers cannot await it. In standalone mode after a successful
        /// write, or when the read-back fails, the tree button stays disabled and treeModel.dt is
        /// not restarted.
        /// </summary>
        public async void WriteChangesToChip()
        {
            DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
            treeModel.TreeButtonEnabled = false;
            treeModel.dt.Stop();
            treeModel.NoChanges = false;
            treeModel.ChangesMade = false;
            await Task.Delay(100);
            // Write does all its device I/O synchronously and returns an already completed task,
            // so this await does not hand control back during the write.
            if (await treeModel.Write(true))
            {
                MessageClass.PublishMessage("Changed settings block written to device", Brushes.Green);
                if (ICModel.CurrentIC.IsStandaloneMode == true)
                {
                    await Task.Delay(200);
                    // Only tools whose type name contains ds200, compared case-insensitively, have
                    // their queue held; other tools just get the message.
                    if (CT.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        CT.HoldQueue();
                    }
                    MessageClass.PublishMessage("The device has entered standalone mode and I2C transactions are no longer available", Brushes.Orange);
                }
                else
                {
                    if (treeModel.IsReconfigureDeviceButtonAvailable == true)
                    {
                        // The reconfigure button is the child of Buttons whose element name
                        // matches the ReconfigureDeviceButtonID attribute, compared
                        // case-insensitively. Every path through the match ends in break, so only
                        // the first match is handled.
                        XmlNode buttonNodes = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");
                        foreach (XmlNode child in buttonNodes.ChildNodes)
                        {
                            if (child.Name.ToLower() == buttonNodes.Attributes["ReconfigureDeviceButtonID"].Value.ToLower())
                            {
                                int BitInt = int.Parse(child.Attributes["BitIndex"].Value);
                                // Address has the form 0x<hex> or 0x<hex>_<n>, where n is the
                                // index of the byte holding the bit. For 0x40_1 this gives
                                // StartAdd 40 and BytesToRead 1, so two bytes are read from 0x40.
                                int BytesToRead = int.Parse(child.Attributes["Address"].Value.Contains("_") ? child.Attributes["Address"].Value.Split('_')[1] : "0");
                                string StartAdd = child.Attributes["Address"].Value.Contains("_") ? child.Attributes["Address"].Value.Split('_')[0].Split('x')[1] : child.Attributes["Address"].Value.Split('x')[1];
                                byte[] ReadReply = CT.I2CRead(StartAdd, BytesToRead + 1);

                                // A reply with 14 in its second byte, or one only 4 bytes long, is
                                // treated as a failed read. The reconfigure is then abandoned,
                                // and only "Could not reconfigure device" is published.
                                if (ReadReply[1] == (byte)REPLY_STATUS.I2C_ERROR || ReadReply.Count() == 4)
                                {
                                    MessageClass.PublishMessage("Could not reconfigure device", Brushes.Red);
                                    break;
                                }

                                List<byte> bytes = new List<byte>();
                                // Reply data starts at index 4, so the target byte is ReadReply[4
                                // + BytesToRead]. With BitIndex 3 and BytesToRead 1, bit 3 of
                                // ReadReply[5] is set and ReadReply[4..5] are written back to the
                                // same start address, with the other bits as read.
                                ReadReply[4 + BytesToRead] = CommonFunctions.SetBit(ReadReply[4 + BytesToRead], BitInt);
                                for (int i = 4; i <= 4 + BytesToRead; i++)
                                {
                                    bytes.Add(ReadReply[i]);
                                }
                                CT.CommsWrite(StartAdd, bytes.ToArray());
                                MessageClass.PublishMessage("Device Reconfigured", Brushes.Green);

                                break;
                            }
                        }
                    }
                    // After a short pause the settings are read back, including any reconfigure
                    // change made above.
                    await Task.Delay(10);
                    if (await treeModel.Read() == true)
                    {
                        // The check reads the byte keyed 0x70_13 after the read-back and only
                        // shows a warning; the write is not undone.
                        if (ICModel.CurrentIC.DeviceName.Contains("IQS625") && ByteDictionary.GetByte("0x70_13").HexValue < 10)
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show("The Interval UI Divider is <10 and should be >=10", "Interval UI Divider Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        }
                        // Streaming data is read only when ReadStreamingDataAfterWrite on
                        // EngineeringSettings is true, compared case-insensitively; a missing
                        // attribute skips it.
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"] != null &&
                            ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"].Value.ToLower() == "true")
                        {
                            ReadStreamingDataClass.ReadStreamingData();
                        }
                        treeModel.TreeButtonEnabled = true;
                    }
                    else
                    {
                        MessageClass.PublishMessage("Error reading from device", Brushes.Red);
                    }
                }
            }
            else
            {
                // Nothing was sent, so the flags return to the no-change state and treeModel.dt is
                // restarted, undoing the stop made before the write.
                treeModel.NoChanges = true;
                treeModel.ChangesMade = false;
                treeModel.dt.Start();
                MessageClass.PublishMessage("No changes to write", Brushes.Orange);
                treeModel.TreeButtonEnabled = true;
            }
        }
        /// <summary>
        /// Returns false without touching the device unless a full write is requested, or a
        /// changes-only write finds the settings status red or reading "Writing...". The result is
        /// wrapped in a completed task.
        /// </summary>
        public Task<bool> Write(bool WriteOnlyChanges)
        {
            if (WriteOnlyChanges == true && (treeModel.SettingsStatusColor == Brushes.Red || treeModel.SettingsStatusText == "Writing...") || (WriteOnlyChanges == false))
            {
                dt.Stop();
                CheckStandaloneBit();
                DeviceWrapper CT = DeviceDictionary.GetDevDict(1);
                List<List<byte>> bytelists = new List<List<byte>>();
                List<string> StartAddresses = new List<string>();
                XmlNode TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
                bool Stopped = true;
                // Streaming is stopped only when DoStopStreamingDuringComms is set and the IC is
                // streaming; otherwise Stopped stays true.
                if (treeModel.DoStopStreamingDuringComms == true)
                {
                    if (ICModel.CurrentIC.IsStreaming)
                    {
                        Stopped = CT.StopStreaming();
                    }
                }
                // When stopping the stream fails, nothing is written and the method returns false.
                if (Stopped == true)
                {
                    //nodes in tree - addresses
                    int parentIndex = 0;
                    foreach (XmlNode parent in TreeNode.ChildNodes)
                    {
                        // Parents with ExcludeFromHFile set to true are skipped on a full write
                        // but still considered on a changes-only write; a missing attribute counts
                        // as false.
                        if ((parent.Attributes["ExcludeFromHFile"] != null ? parent.Attributes["ExcludeFromHFile"].Value : "false") != "true" || WriteOnlyChanges == true)
                        {
                            bool ParentChanged = false;
                            List<byte> BytesTemp = new List<byte>();
                            // StartAddress and AmountOfBytes here are class fields holding the hex
                            // digits after 'x' and this parent's byte count. Each byte is fetched
                            // by the key 0x<address>_<index>.
                            StartAddress = parent.Attributes["StartAddress"]?.Value.Split('x')[1];
                            AmountOfBytes = CalculateAmountOfBytes(parent);
                            for (int bytei = 0; bytei < AmountOfBytes; bytei++)
                            {
                                ByteModel byteM = ByteDictionary.GetByte("0x" + StartAddress + "_" + bytei.ToString());
                                // HexValue is rebuilt from the byte's properties before it is
                                // collected, so the sent value follows the current tree settings.
                                byteM.CalculateHexValueFromProperties();
                                BytesTemp.Add(byteM.HexValue);
                                if (byteM.Changed == true)
                                {
                                    ParentChanged = true;
                                }
                            }
                            // A full write keeps every included parent; a changes-only write keeps
                            // a parent only if at least one of its bytes is marked Changed.
                            // StartAddresses and bytelists stay index-aligned, which parentIndex
                            // relies on below.
                            if (ParentChanged == true && WriteOnlyChanges == true || WriteOnlyChanges == false)
                            {
                                StartAddresses.Add(StartAddress);
                                bytelists.Add(BytesTemp);
                            }
                        }
                    }
                    bool lastWrite = false;

                    // Stop bit control stays disabled for every transaction except the last one of
                    // the whole write, which is also flagged with lastWrite.
                    CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.DISABLED);
                    foreach (List<byte> bytes in bytelists)
                    {
                        //prepare for last write
                        if (parentIndex == bytelists.Count - 1 && bytes.Count <= 30)
                        {
                            CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
                            lastWrite = true;
                        }

                        if (bytes.Count > 30)
                        {
                            // Blocks over 30 bytes go out in 30-byte chunks. The address step per
                            // chunk depends on AmountOfBytesPerAddress, which is 2 when the
                            // attribute is absent: 15 addresses for 2 bytes per address and 30 for
                            // 1.
                            int amountofbytesperadd = int.Parse(TreeNode.Attributes["AmountOfBytesPerAddress"] != null ? TreeNode.Attributes["AmountOfBytesPerAddress"].Value : "2");
                            int AmountOfBytes = bytes.Count;
                            byte[] FirstWriteList = bytes.Take(30).ToArray();
                            // Within this branch these locals shadow the StartAddress and
                            // AmountOfBytes fields; AmountOfBytes counts the bytes still to send.
                            string StartAddress = StartAddresses[parentIndex];
                            CT.CommsWrite(StartAddress, FirstWriteList, lastWrite);
                            string CurrentAddress = StartAddress;
                            AmountOfBytes = AmountOfBytes - 30;
                            while (AmountOfBytes > 0)
                            {
                                if (amountofbytesperadd == 2)
                                {
                                    // Example: start 10 with 70 bytes at 2 bytes per address
                                    // writes 30 bytes at 0x10, 30 at 0x1F and the last 10 at 0x2E.
                                    // X2 formats the address as uppercase hex of at least two
                                    // digits.
                                    CurrentAddress = (Convert.ToUInt16(CurrentAddress, 16) + 15).ToString("X2");
                                }
                                else if (amountofbytesperadd == 1)
                                {
                                    CurrentAddress = (Convert.ToUInt16(CurrentAddress, 16) + 30).ToString("X2");
                                }
                                if (AmountOfBytes > 30)
                                {
                                    // bytes.Count - AmountOfBytes is the number of bytes already
                                    // sent, so it is the offset of the next chunk.
                                    byte[] NextWriteList = bytes.GetRange(bytes.Count - AmountOfBytes, 30).ToArray();
                                    CT.CommsWrite(CurrentAddress, NextWriteList, lastWrite);
                                    AmountOfBytes = AmountOfBytes - 30;
                                }
                                else
                                {
                                    if (parentIndex == bytelists.Count - 1)
                                    {
                                        CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.ENABLED);
                                        lastWrite = true;
                                    }
                                    byte[] NextWriteList = bytes.GetRange(bytes.Count - AmountOfBytes, AmountOfBytes).ToArray();
                                    CT.CommsWrite(CurrentAddress, NextWriteList, lastWrite);
                                    AmountOfBytes = AmountOfBytes - NextWriteList.Count();
                                }
                            }
                        }
                        else
                        {
                            CT.CommsWrite(StartAddresses[parentIndex], bytes.ToArray(), lastWrite);
                            // Tools whose type name contains raspberry get a 5 ms pause after each
                            // single-transaction block.
                            if (CT.TypeOfTool.ToLower().Contains("raspberry"))
                            {
                                Thread.Sleep(5);
                            }
                        }
                        parentIndex = parentIndex + 1;
                    }
                    // After the writes, the settings are saved to <DeviceName>_RecentSettings.h
                    // under the IC's AppDataPath, and the load-last-settings control is hidden.
                    string FileLocation = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_RecentSettings.h";
                    this.PopulateHFile(FileLocation, false);

                    treeModel.LoadLastSettingsVisibility = Visibility.Hidden;
                    // In standalone mode the GUI is stopped and true is returned. Otherwise the
                    // comms force bit is checked, and Stopped, which is true on this path, is
                    // returned.
                    if (ICModel.CurrentIC.IsStandaloneMode == true)
                    {
                        StopGUIClass.StopGUI();
                        return Task.FromResult(true);
                    }
                    else
                    {
                        CheckCommsForceBitClass.CheckCommsForceBit();
                    }
                }
                return Task.FromResult(Stopped);
            }
            return Task.FromResult(false);
        }
    }
}
