/*
 * Reads every child node of the settings tree back from the device over I2C and hands the
 * collected bytes to binding and decoding. ReadAllFromChip puts the shared static treeModel into a
 * busy state and awaits Read. Read may pause streaming and open a comms window. It then reads each
 * node's bytes, splitting long reads into chunks and managing the stop-bit mode so that only the
 * final read ends with a NACK. Every exit after a failed read restarts streaming if it was paused.
 * Most exits also restart the timer dt.
 */
using BackEnd;
using EventsModule;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        public async void ReadAllFromChip()
        {
            // Works on the shared static instance rather than this; Read below also reads
            // DoStopStreamingDuringComms from that instance.
            TreeSettingsModel treeModel = TreeSettingsModule.TreeSettingsModel.treeModel;
            // The button is re-enabled only when Read succeeds, so after a failure it stays
            // disabled.
            treeModel.TreeButtonEnabled = false;
            treeModel.dt.Stop();
            treeModel.NoChanges = false;
            treeModel.ChangesMade = false;
            treeModel.SettingsStatusText = "Busy...";
            treeModel.SettingsStatusColor = Brushes.DarkOrange;
            // Read does all its work synchronously before returning, so yielding here first lets
            // the busy text and colour be drawn.
            await Task.Delay(10);
            if (await treeModel.Read() == true)
            {
                treeModel.TreeButtonEnabled = true;
            }
            else
            {
                CommonModule.MessageClass.PublishMessage("Error reading from device", Brushes.Red );
            }
        }

        /// <summary>
        /// Builds and returns an already-completed task; nothing inside runs asynchronously.
        /// </summary>
        public Task<bool> Read()
        {
            dt.Stop();
            NoChanges = false;
            ChangesMade = false;
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            bool streaming = CommonModule.ICModel.CurrentIC.IsStreaming;
            // Case-insensitive substring match; a DS200 tool keeps streaming during the read and
            // uses a larger read chunk.
            bool is200 = dev.TypeOfTool.ToLower().Contains("ds200");
            var tnl = TreeNode.ChildNodes;
            int cc = tnl.Count;
            // The same three-part test is repeated at every exit, so streaming is restarted only
            // when it was stopped here.
            if (treeModel.DoStopStreamingDuringComms && streaming && !is200)
            {
                if (dev.StopStreaming() != true)
                {
                    return Task.FromResult(false);
                }
            }
            bool updateStopBit = true;
            int i = 0;
            if (dev.DoOpenCommsWindow == true)
            {
                if (dev.OpenCommsWindow() == false)
                {
                    CommonModule.MessageClass.PublishMessage("Could not open comms window", Brushes.Red);
                    if (treeModel.DoStopStreamingDuringComms && streaming && !is200)
                    {
                        CommonModule.ReStartStreamingClass.ReStartStreaming();
                    }
                    return Task.FromResult(false);
                }
            }

            // Every read before the final one is issued with updateStopBit false under normal stop
            // control; an empty tree skips this and reads nothing.
            if (cc != 0)
            {
                dev.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOP_CONTROL_NORMAL);
                updateStopBit = false;
            }

            List<byte[]> ReadDataList = new List<byte[]>(cc);

            int maxChunk = 32;
            if (is200)
                maxChunk = 1000;

            foreach (XmlNode treeNode in tnl)
            {
                // Takes the hex digits after the 'x', e.g. "0x40" gives "40".
                string s = treeNode.Attributes["StartAddress"].Value.Split('x')[1];
                int amountofbytes = CalculateAmountOfBytes(treeNode);
                bool last = (i == cc - 1);

                // If the last node fits in one read, the NACK-last-byte mode is set before that
                // single read.
                if (last && amountofbytes <= maxChunk)
                {
                    dev.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOP_CONTROL_ACK_MASTER_ADC_NACK_LAST_BYTE);
                    updateStopBit = true;
                }
                List<byte> payload = new List<byte>(amountofbytes + 8);

                {
                    // Example with 80 bytes and maxChunk 32: one 32-byte read, then chunks of 32
                    // and 16. The first reply is appended whole, while later replies drop their
                    // first four bytes.
                    if (amountofbytes > maxChunk)
                    {
                        payload.AddRange(dev.I2CRead(s, maxChunk, updateStopBit));
                        int remaining = amountofbytes - maxChunk;
                        int StartAddressInt = Convert.ToInt32(s, 16);
                        while (remaining > 0)
                        {
                            int chunk = Math.Min(remaining, maxChunk);
                            // Only the final chunk of the final node switches to NACK-last-byte.
                            if (last && remaining <= maxChunk)
                            {
                                dev.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOP_CONTROL_ACK_MASTER_ADC_NACK_LAST_BYTE);
                                updateStopBit = true;
                            }

                            // Advances by a full maxChunk, which matches every chunk except the
                            // last one. At two bytes per address, 0x40 moves to 0x50 and then to
                            // 0x60.
                            if (amountofbytesperaddress == 2)
                            {
                                StartAddressInt += (maxChunk / 2);
                            }
                            else if (amountofbytesperaddress == 1)
                            {
                                StartAddressInt += (maxChunk);
                            }
                            // "X2" gives uppercase hex of at least two digits, so 80 becomes "50".
                            byte[] payload2 = dev.I2CRead(StartAddressInt.ToString("X2"), chunk, updateStopBit);
                            if (payload2 != null)
                            {
                                // Skips the four-byte prefix and copies at most chunk bytes, even
                                // if the reply is shorter or longer.
                                for (int b = 4; b < 4 + chunk && b < payload2.Length; b++)
                                {
                                    payload.Add(payload2[b]);
                                }
                            }
                            else
                            {
                                CommonModule.MessageClass.PublishMessage("Error reading from device", Brushes.Red);
                                if (treeModel.DoStopStreamingDuringComms && streaming && !is200)
                                {
                                    CommonModule.ReStartStreamingClass.ReStartStreaming();
                                }
                                dt.Start();
                                return Task.FromResult(false);
                            }
                            remaining -= chunk;
                        }
                    }
                    else
                    {
                        payload.AddRange(dev.I2CRead(s, amountofbytes, updateStopBit));
                    }
                }

                i++;
                // A reply fails if its second byte is the I2C_ERROR status, or if it is exactly
                // four bytes long, which is only the prefix with no data.
                if ((payload.Count >= 2 && payload[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR) || payload.Count == 4)
                {
                    CommonModule.MessageClass.PublishMessage("Error reading from device", Brushes.Red);
                    if (treeModel.DoStopStreamingDuringComms && streaming && !is200)
                    {
                        CommonModule.ReStartStreamingClass.ReStartStreaming();
                    }
                    dt.Start();
                    return Task.FromResult(false);
                }
                // One array per node, in the same order as the child nodes, which
                // UpdateSettingsBindings receives.
                ReadDataList.Add(payload.ToArray());
            }
            LastReadData = ReadDataList;

            // Invoke blocks until binding and decoding finish on the UI thread, so the snapshot
            // below sees the decoded values.
            Application.Current.Dispatcher.Invoke(() =>
            {
                UpdateSettingsBindings(TreeNode, ReadDataList);
                DecodeReadSettings();
            });

            if (treeModel.DoStopStreamingDuringComms && streaming && !is200)
            {
                CommonModule.ReStartStreamingClass.ReStartStreaming();
            }
            dt.Stop();
            // Copies the freshly decoded byteDict into prevbyteDict as the new baseline, with dt
            // held stopped during the copy.
            ByteDictionary.prevbyteDict = ByteDictionary.CloneDictionaryCloningValues(ByteDictionary.byteDict);
            dt.Start();
            CommonModule.MessageClass.PublishMessage("Settings read from device", Brushes.Green);
            return Task.FromResult(true);
        }
    }
}
