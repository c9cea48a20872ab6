/*
 * Applies settings from a header file of #define lines, and from device reads, to the shared
 * ByteDictionary, then derives UI and module state from those bytes. DecodeHFile matches each
 * define name against memory-block and byte nodes under the IC description's Tree element and
 * stores the parsed hex value. When a tool is in slot 1 it then calls the tree model's write, can
 * set a reconfigure bit, and either reads back or restarts streaming. UpdateSettingsBindings
 * copies raw read replies into ByteDictionary, and the background-worker completion handler
 * restarts streaming and snapshots the dictionary. DecodeReadSettings is the post-read pass that
 * refreshes standalone, event-mode, bar, slider, trackpad and grid state from the updated bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using TreeSettingsModule.UserControls;
using Prism.Events;
using BackEnd;
using CommonModule;
using System.Windows.Threading;
using TextModule;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Imports the file's #define values into ByteDictionary, then pushes them to the IC if
        /// DoWriteHFile is set and a tool is present. IsPrefixUsed puts HFilePrefix in front of
        /// every generated name that is matched. ReadBack chooses between reading the IC back after
        /// the write and restarting streaming. The tree button stays disabled while the file is
        /// applied. It is re-enabled on the read-back path and when nothing is written.
        /// </summary>
        public async Task DecodeHFile(string sFileName, bool IsPrefixUsed, bool ReadBack)
        {
            // dt stays stopped for the whole parsing phase and is started again just before the
            // optional write.
            dt.Stop();
            treeModel.TreeButtonEnabled = false;
            // The short delay yields once after disabling the tree button, before the synchronous
            // parse below runs.
            await Task.Delay(100);

            // The whole file is read up front and each line is handled on its own, so a setting
            // must fit on a single #define line.
            string[] lines = System.IO.File.ReadAllLines(sFileName);

            bool Found;
            int c = 0;
            string subst;
            foreach (string line in lines)
            {
                // Only #define lines count. The include-guard define built from the device name,
                // with each '-' replaced by '_', is skipped: for a device named "AB-1" that is the
                // line starting "#define AB_1_INIT_H".
                if (line.StartsWith("#define") && !line.StartsWith("#define " + ICModel.CurrentIC.DeviceName.Replace('-','_') + "_INIT_H"))
                {
                    subst = line;

                    // Trailing // comment text is dropped by keeping only what comes before the
                    // first '/'.
                    if (line.Contains("//"))
                    {
                        subst = line.Split('/')[0];
                    }

                    Found = false;
                    // Splitting on whitespace and removing the empty entries leaves just the
                    // tokens. "#define  FOO_0   0x1A" becomes ["#define", "FOO_0", "0x1A"], so
                    // content[1] is the name and the last token is the value.
                    List<string> content = subst.Split().ToList();
                    Predicate<string> IsEmpty = (string x) => { return x == ""; };
                    content.RemoveAll(IsEmpty);

                    // Every memory block under the Tree element is searched for the name, ignoring
                    // blocks marked ExcludeFromHFile="true". The search stops at the first block
                    // that holds a match.
                    foreach (XmlNode MemblockNode in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes)
                    {
                        if ((MemblockNode.Attributes["ExcludeFromHFile"]?.Value ?? "false") != "true")
                        {
                            // A block with no byte children is treated as AmountOfBytes numbered
                            // bytes. Block "Memblock" with AmountOfBytes 2 matches MEMBLOCK_0 and
                            // MEMBLOCK_1, stored under its StartAddress plus "_0" or "_1". A
                            // missing AmountOfBytes counts as zero, so such a block never matches.
                            if (MemblockNode.ChildNodes.Count == 0)
                            {
                                for (int i = 0; i < Int32.Parse(MemblockNode.Attributes["AmountOfBytes"]?.Value ?? "0"); i++)
                                {
                                    string NodeName = "";
                                    if (IsPrefixUsed)
                                    {
                                        NodeName = HFilePrefix + MemblockNode.Name.ToUpper() + "_" + i.ToString();
                                    }
                                    else
                                    {
                                        NodeName = MemblockNode.Name.ToUpper() + "_" + i.ToString();
                                    }
                                   
                                    // The comparison is case-sensitive against the upper-cased
                                    // node name, so names in the file must be upper case to match.
                                    if (content[1] == NodeName)
                                    {
                                        // The value is the hex text after the 'x' of the last
                                        // token, so "0x1A" is stored as 26. Both calls go through
                                        // the application dispatcher, so the byte model is changed
                                        // on the UI thread. CalculatePropertiesFromHexValue runs
                                        // only after the new value is in place.
                                        Application.Current.Dispatcher.Invoke(() => ByteDictionary.GetByte(MemblockNode.Attributes["StartAddress"].Value + "_" + i.ToString()).HexValue = (byte)Convert.ToInt32((content[content.Count-1]).Split('x')[1], 16)); //number after the 'x'
                                        Application.Current.Dispatcher.Invoke(() => ByteDictionary.GetByte(MemblockNode.Attributes["StartAddress"].Value + "_" + i.ToString()).CalculatePropertiesFromHexValue());
                                        Found = true;
                                        // The break leaves the byte-index loop, and Found then
                                        // ends the block search as well.
                                        break;
                                    }
                                }
                            }
                            
                            // For blocks with byte children, each child is matched by its
                            // upper-cased element name, plus HFilePrefix when used, and stored
                            // under the child's own Address attribute. A block with no children
                            // skips this loop.
                            foreach (XmlNode ByteNode in MemblockNode.ChildNodes)
                            {
                                string NodeName = "";
                                if (IsPrefixUsed)
                                {
                                    NodeName = HFilePrefix + ByteNode.Name.ToUpper();
                                }
                                else
                                {
                                    NodeName = ByteNode.Name.ToUpper();
                                }

                                if (content[1] == NodeName)
                                {
                                    Application.Current.Dispatcher.Invoke(() => ByteDictionary.GetByte(ByteNode.Attributes["Address"].Value).HexValue = (byte)Convert.ToInt32((content[content.Count-1]).Split('x')[1], 16)); //number after the 'x'
                                    Application.Current.Dispatcher.Invoke(() => ByteDictionary.GetByte(ByteNode.Attributes["Address"].Value).CalculatePropertiesFromHexValue());
                                    Found = true;
                                    break;
                                }
                            }

                            if (Found)
                            {
                                break;
                            }
                        }
                    }

                    if (!Found)
                    {
                        c++;
                    }
                }
            }

            // For device names containing this string, two ATI settings arrays are also read from
            // the file. TrimValue picks one element of each into a fixed byte key.
            if (ICModel.CurrentIC.DeviceName.Contains("IQS625"))
            {
                foreach (var line in lines)
                {
                    if (line.StartsWith("const static uint8_t CH2_3_HALL_ATI_SETTINGS[]"))
                    {
                        // The array is parsed from the text after '{'. "...[] = {0x10,0x20,0x30};"
                        // gives ["0x10", "0x20", "0x30};"], and the trims below turn the last
                        // entry into "0x30".
                        var content = line.Split('{')[1].Split(',');

                        //remove the '};' at the end of the last string
                        content[content.Length - 1] = content[content.Length - 1].TrimEnd(';').TrimEnd('}');

                        // TrimValue is 1-based and zero means no selection. With TrimValue 2 the
                        // element "0x20" is used and 32 is stored in "0x70_2".
                        if (TrimValue != 0)
                        {
                            ByteDictionary.GetByte("0x70_2").HexValue = (byte)Convert.ToInt32((content[TrimValue-1]).Split('x')[1], 16); //number after the 'x'
                            ByteDictionary.GetByte("0x70_2").CalculatePropertiesFromHexValue();
                        }
                    }

                    if (line.StartsWith("const static uint8_t CH4_5_HALL_ATI_SETTINGS[]"))
                    {
                        var content = line.Split('{')[1].Split(',');

                        //remove the '};' at the end of the last string
                        content[content.Length - 1] = content[content.Length - 1].TrimEnd(';').TrimEnd('}');

                        // The same element, chosen by TrimValue, from the second array goes into
                        // "0x70_3".
                        if (TrimValue != 0)
                        {
                            ByteDictionary.GetByte("0x70_3").HexValue = (byte)Convert.ToInt32((content[TrimValue-1]).Split('x')[1], 16); //number after the 'x'
                            ByteDictionary.GetByte("0x70_3").CalculatePropertiesFromHexValue();
                        }
                    }
                }
            }


            // With no tool in slot 1, the import is reported as not written, and the write is
            // skipped.
            if (DeviceDictionary.GetDevDict(1) == null)
            {
                // Messages show only the part of the path after the last backslash, so "dir\cfg.h"
                // is reported as "cfg.h".
                MessageClass.PublishMessage("Imported H File: " + sFileName.Split('\\')[sFileName.Split('\\').Length - 1], Brushes.Green);
                MessageClass.PublishMessage("CT not connected, could not write H-file", Brushes.Orange);
            }

            // dt is restarted here, before the write, so it runs again whether or not a tool is
            // connected.
            dt.Start();

            // Writing needs both DoWriteHFile and a tool in slot 1. In every other case the else
            // branch only re-enables the tree button.
            if (DoWriteHFile && DeviceDictionary.GetDevDict(1) != null)
            {
                // The write is awaited before the success message and before the standalone,
                // reconfigure and read-back steps, which all use the same slot-1 tool.
                await treeModel.Write(false);
                MessageClass.PublishMessage("Wrote H File to IC: " + sFileName.Split('\\')[sFileName.Split('\\').Length - 1], Brushes.Green);
                var CT = DeviceDictionary.GetDevDict(1);

                // In standalone mode the method returns right after the write. It waits 200 ms,
                // holds the queue for tools whose type contains the checked name, and skips both
                // reconfigure and read-back.
                if (ICModel.CurrentIC.IsStandaloneMode)
                {
                    await Task.Delay(200);
                    if (CT.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        CT.HoldQueue();
                    }
                    MessageClass.PublishMessage("The device has entered standalone mode and I2C transactions are no longer available", Brushes.Orange);
                    return;
                }

                #region ReconfigureDevice
                //some devices do not save their settings by themselves,
                //this will set the reconfigure button bit on the device so that it reconfigures.

                if (treeModel.IsReconfigureDeviceButtonAvailable)
                {
                    // The Buttons element names its reconfigure button in
                    // ReconfigureDeviceButtonID. The child element with that name, compared
                    // ignoring case, supplies the bit index and the address of the bit to set.
                    var ReconfigureElement = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");
                    foreach (XmlNode reconfigBtn in ReconfigureElement.ChildNodes)
                    {
                        if (reconfigBtn.Name.ToLower() == ReconfigureElement.Attributes["ReconfigureDeviceButtonID"].Value.ToLower())
                        {
                            //read the byte
                            int BitIndex = Int32.Parse(reconfigBtn.Attributes["BitIndex"].Value);
                            // Address is "0x<hex>" or "0x<hex>_<n>". "0x12_3" gives address "12"
                            // and AmountOfBytes 3, while "0x12" gives "12" and 0. The read then
                            // fetches n + 1 bytes, so 4 for "0x12_3".
                            int AmountOfBytes = Int32.Parse(reconfigBtn.Attributes["Address"].Value.Contains("_")? reconfigBtn.Attributes["Address"].Value.Split('_')[1]: "0");
                            string Address = reconfigBtn.Attributes["Address"].Value.Contains("_") ? reconfigBtn.Attributes["Address"].Value.Split('_')[0].Split('x')[1] : reconfigBtn.Attributes["Address"].Value.Split('x')[1];

                            // Device data in the reply begins at index 4, so a reply of exactly
                            // four elements carries no data bytes.
                            byte[] ToRead = CT.I2CRead(Address, AmountOfBytes + 1);

                            // bcc fails or address doesnt exist when a full byte array is returned
                            if ((ToRead[1] == 0x0E) || (ToRead.Count() == 4))
                            {
                                MessageClass.PublishMessage("Could not reconfigure device", Brushes.Red);
                                break;
                            }

                            //create a new byte array
                            List<byte> retList = new List<byte>();

                            //set the reconfigure bit
                            ToRead[4 + AmountOfBytes] = CommonFunctions.SetBit(ToRead[4 + AmountOfBytes], BitIndex);

                            //copy only the device data into another list
                            for (int i = 4; i <= 4 + AmountOfBytes; ++i)
                            {
                                retList.Add(ToRead[i]);
                            }

                            //write the new byte data with the zeroth address taken out
                            CT.CommsWrite(Address, retList.ToArray());
                            // The write sends as many bytes as were read, starting at the read
                            // address. Only the last byte differs from what the device returned.
                            // For "0x12_3", reply entries 4 to 7 are written back with BitIndex
                            // set in entry 7.
                            MessageClass.PublishMessage("Device Reconfigured", Brushes.Green);
                            
                            // Only the first button matching the ID is handled.
                            break;
                        }
                    }

                    
                }
                #endregion

                // With ReadBack the IC is read again after a 100 ms pause. Streaming data is read
                // only if that read succeeds and EngineeringSettings has
                // ReadStreamingDataAfterWrite equal to "true", ignoring case.
                if (ReadBack)
                {
                    await Task.Delay(100);
                    if (await treeModel.Read())
                    {
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"] != null)
                        {
                            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"].Value.ToLower() == "true")
                            {
                                ReadStreamingDataClass.ReadStreamingData();
                            }
                        }
                    }
                    // The button is re-enabled whether or not the read succeeded.
                    treeModel.TreeButtonEnabled = true;
                }
                else
                {
                    //if we only write, start streaming here
                    if (DoStopStreamingDuringComms && (ICModel.CurrentIC.IsStreaming) && !CT.TypeOfTool.ToLower().Contains("ds200")) //not for DS200
                    {
                        ReStartStreamingClass.ReStartStreaming();
                    }
                }
            }
            else
            {
                // Reached when nothing is written, either because DoWriteHFile is off or because
                // no tool is in slot 1.
                treeModel.TreeButtonEnabled = true;
            }

        }

        public int amountofbytesperaddress { get; set; }

        /// <summary>
        /// The two workers are chained by the handlers below: when the settings-binding worker
        /// completes, its handler starts the restart-streaming worker.
        /// </summary>
        private BackgroundWorker bgW_UpdateSettingsBindings { get; set; }
        private BackgroundWorker bgW_RestartStreaming { get; set; }

        /// <summary>
        /// Task.Run given a delegate that returns a task unwraps it, so the returned task finishes
        /// only after UpdateSettingsBindings has copied every byte.
        /// </summary>
        public Task UpdateSettingsBindingsAsync(XmlNode TreeNode, List<byte[]> ReadData)
        {
            return Task.Run(() =>
            {
                return UpdateSettingsBindings(TreeNode, ReadData);
            });
        }

        /// <summary>
        /// Copies read replies into ByteDictionary. ReadData holds one reply per child of TreeNode,
        /// in child order, with device data from index 4, and each child's bytes go to keys
        /// "0x&lt;StartAddress&gt;_&lt;i&gt;". Example: StartAddress "0x40", AmountOfBytes 2 and
        /// reply {h0,h1,h2,h3,d0,d1} set "0x40_0" to d0 and "0x40_1" to d1. The work is synchronous
        /// and the result is an already completed task of true.
        /// </summary>
        public Task<bool> UpdateSettingsBindings(XmlNode TreeNode, List<byte[]> ReadData)
        {
            int index = 0;

            foreach (XmlNode childNode in TreeNode.ChildNodes)
            {
                // StartAddress and AmountOfBytes are class members, so each child overwrites the
                // values left by the previous one. AmountOfBytes falls back to the child's own
                // child count when the attribute is missing.
                StartAddress = childNode.Attributes["StartAddress"].Value.Split('x')[1];

                AmountOfBytes = Int32.Parse(childNode.Attributes["AmountOfBytes"]?.Value ?? childNode.ChildNodes.Count.ToString());

                for (int i = 0; i < (AmountOfBytes); i++)
                {
                    ByteDictionary.GetByte("0x" + StartAddress + "_" + i).HexValue = ReadData[index][4 + i];
                    ByteDictionary.GetByte("0x" + StartAddress + "_" + i).CalculatePropertiesFromHexValue();
                }
                // index advances once per child, not once per byte, which keeps ReadData aligned
                // with the children.
                index++;
            }

            return Task.FromResult(true);
        }

        //Background for restart streaming:

        private async void BgW_UpdateSettingsBindings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The restart worker is polled every millisecond until it is idle, because
            // RunWorkerAsync throws while a BackgroundWorker is still busy.
            while (bgW_RestartStreaming.IsBusy)
            {
                await Task.Delay(1);
            }

            bgW_RestartStreaming.RunWorkerAsync();
            dt.Stop();
            // prevbyteDict becomes a value-by-value clone of the freshly updated byteDict. The
            // copy is made after the binding work has finished, with dt paused for its duration.
            ByteDictionary.prevbyteDict = ByteDictionary.CloneDictionaryCloningValues(ByteDictionary.byteDict);
            dt.Start();
            MessageClass.PublishMessage("Settings read from device", Brushes.Green);
        }

        private void BgW_UpdateSettingsBindings_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker argument must be a List<object> holding the tree XmlNode at index 0 and
            // the List<byte[]> of replies at index 1.
            List<object> arg = e.Argument as List<object>;
            UpdateSettingsBindings((XmlNode)arg[0], (List<byte[]>)arg[1]);
        }

        private void BgW_RestartStreaming_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. Streaming is restarted only when it was stopped for
            // comms, the IC is streaming, and the slot-1 tool type is not exactly the excluded
            // type string.
            if (treeModel.DoStopStreamingDuringComms && (ICModel.CurrentIC.IsStreaming) && DeviceDictionary.GetDevDict(1).TypeOfTool != "DS200")
            {
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Post-read pass that derives UI and module state from the bytes just read. Engineering
        /// checks such as standalone and comms-force come first, then lookups and math setting
        /// paths. Last come per-module checks for each module that IsModuleAvailable reports.
        /// </summary>
        public void DecodeReadSettings()
        {
            ButtonsClass.CheckToggleButtonStatus();

            CheckStandaloneBit();

            CheckCommsForceBitClass.CheckCommsForceBit();

            CheckBarEnableBits();

            // Runs after CheckBarEnableBits, which sets bars that have an EnableBit or no bit at
            // all and leaves bars with only a DisableBit unchanged.
            CheckBarDisableBits();

            CreatePopUpEventClass.UpdateLookUps();

            CreatePopUpEventClass.UpdateLookUpsAfterRead();

            UpdateSettingsInSettingPathsForMath();

            // Event mode is checked only when the EventMode element exists, which CheckEventMode
            // relies on.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/EventMode") != null)
            {
                CheckEventMode();
            }

            //add check for text sliders
            if (IsModuleAvailable("Slider"))
            {
                CheckSliderResolution();
            }

            if (IsModuleAvailable("Text"))
            {
                CheckSliderMaxForTextModules();
            }

            if (IsModuleAvailable("XY"))
            {
                CheckXYMinMax();
            }

            //add check for trackpad values
            if (IsModuleAvailable("Trackpad"))
            {
                // For trackpads the grid is refreshed from ByteDictionary after
                // CheckTrackpadValues. A variable streaming update follows only when
                // IsVariableStreamingUpdateNeccesary is set.
                CheckTrackpadValues();
                UpdateGridFromByteDictionary();

                if (IsVariableStreamingUpdateNeccesary)
                {
                    DoVariableStreamingUpdate();
                }
            }

            //add check for sliders
            if (IsModuleAvailable("Slider"))
            { 
                CheckSliderResolution();
            }

            if (IsModuleAvailable("Grid"))
            {
                // For grids the enable bits are checked before the streaming update.
                CheckGridEnableBits();
                DoVariableStreamingUpdate();
            }

            //if the Interval UI Divider is less then 10, a warning will pop up
            if (ICModel.CurrentIC.DeviceName.Contains("IQS625") && (ByteDictionary.GetByte("0x70_13").HexValue < 10))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("The Interval UI Divider is <10 and should be >=10", "Interval UI Divider Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Sets IsStandaloneMode from the bit named by EngineeringSettings/StandaloneMode, whose
        /// Path locates the tree node and whose Value is the setting that means standalone.
        /// Entering standalone holds or stops streaming depending on the slot-1 tool type and sets
        /// the stopped flag. Leaving it releases a held queue only if that flag was set. Nothing
        /// happens when the Path attribute is absent.
        /// </summary>
        public void CheckStandaloneBit()
        {
            var engineeringNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");

            //Grab the path to the devices design's Standalone bit
            if (engineeringNode.SelectSingleNode("StandaloneMode")?.Attributes["Path"] != null)
            {
                string standaloneModeTreePath = engineeringNode.SelectSingleNode("StandaloneMode").Attributes["Path"].Value;
                int standaloneValue = Int32.Parse(engineeringNode.SelectSingleNode("StandaloneMode").Attributes["Value"].Value);

                XmlNode standaloneModeChildNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + standaloneModeTreePath);

                // A Path that names no tree node throws, which ends the whole DecodeReadSettings
                // pass at this point.
                if (standaloneModeChildNode == null) { throw new Exception("Engineering Settings: Could not find 'StandaloneMode' in Tree with path: " + engineeringNode.SelectSingleNode("StandaloneMode").Attributes["Path"]?.ToString()); }

                var CT = DeviceDictionary.GetDevDict(1);

                // The byte holding the bit is keyed by the parent element's Address attribute. Its
                // properties are copied to a list and searched by the bit node's name.
                foreach (PropertyModel prop in ByteDictionary.GetByte(standaloneModeChildNode.ParentNode.Attributes["Address"].Value).Properties.ToList<PropertyModel>())
                {
                    if (prop.Name == standaloneModeChildNode.Name)
                    {
                        // For a checkbox, standalone means the check state equals Value: checked
                        // with Value 1, or unchecked with Value 0. Any other combination falls
                        // through and clears IsStandaloneMode.
                        if (prop.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeCheckBox))
                        {
                            if (prop.TreeCheck && standaloneValue == 1)
                            {
                                // Tools whose type contains the first checked name get their
                                // streaming queue held, and those containing the second have
                                // streaming stopped. Any other tool is left as it is, but the flag
                                // is still set.
                                if (CT.TypeOfTool.ToLower().Contains("ds200"))
                                {
                                    CT.HoldStreamingQueue();
                                }
                                else if (CT.TypeOfTool.ToLower().Contains("ct210"))
                                {
                                    CT.StopStreaming();
                                }
                                IsStreamingStoppedForStandalone_DS200 = true;
                                ICModel.CurrentIC.IsStandaloneMode = true;
                                break;
                            }
                            else if (!prop.TreeCheck && standaloneValue == 0)
                            {
                                if (CT.TypeOfTool.ToLower().Contains("ds200"))
                                {
                                    CT.HoldStreamingQueue();
                                }
                                else if (CT.TypeOfTool.ToLower().Contains("ct210"))
                                {
                                    CT.StopStreaming();
                                }
                                IsStreamingStoppedForStandalone_DS200 = true;
                                ICModel.CurrentIC.IsStandaloneMode = true;
                                break;
                            }
                            else
                            {
                                // The queue is released only if it was held for standalone
                                // earlier, and only for the tool type that holds queues. The flag
                                // is cleared for every tool type.
                                if (IsStreamingStoppedForStandalone_DS200)
                                {
                                    if (CT.TypeOfTool.ToLower().Contains("ds200"))
                                    {
                                        CT.ReleaseQueue();
                                    }


                                    IsStreamingStoppedForStandalone_DS200 = false;
                                }
                            }

                            ICModel.CurrentIC.IsStandaloneMode = false;
                            break;
                        }
                        else if (prop.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeComboBox))
                        {
                            for (int i = 0; i < prop.TreeRadioOptions.Count; i++)
                            {
                                if (prop.TreeRadioOptions[i])
                                {
                                    if (i == standaloneValue)
                                    {
                                        if (CT.TypeOfTool.ToLower().Contains("ds200"))
                                        {
                                            CT.HoldStreamingQueue();
                                        }
                                        else if (CT.TypeOfTool.ToLower().Contains("ct210"))
                                        {
                                            CT.StopStreaming();
                                        }
                                        IsStreamingStoppedForStandalone_DS200 = true;
                                        ICModel.CurrentIC.IsStandaloneMode = true;
                                        // return leaves both loops at once, since standalone has
                                        // been decided.
                                        return;
                                    }
                                    else
                                    {
                                        if (IsStreamingStoppedForStandalone_DS200)
                                        {
                                            if (CT.TypeOfTool.ToLower().Contains("ds200"))
                                            {
                                                CT.ReleaseQueue();
                                            }


                                            IsStreamingStoppedForStandalone_DS200 = false;
                                        }
                                    }
                                    ICModel.CurrentIC.IsStandaloneMode = false;
                                    break;
                                }
                            }
                        }
                        // Only the first property with the bit's name is examined.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets EventMode on every events model from the bit named by
        /// EngineeringSettings/EventMode, using the same name lookup in the parent's byte as
        /// CheckStandaloneBit. EventModePath locates the tree node and EventModeValue is the value
        /// that means event mode. Nothing changes without an EventModePath attribute.
        /// </summary>
        public void CheckEventMode()
        {
            var engineeringNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");

            if (engineeringNode.SelectSingleNode("EventMode").Attributes["EventModePath"] != null)
            {
                XmlNode eventModeTreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + engineeringNode.SelectSingleNode("EventMode").Attributes["EventModePath"].Value);

                if (eventModeTreeNode == null) { throw new Exception("Engineering Settings: Could not find 'EventMode' in Tree with path: " + engineeringNode.SelectSingleNode("EventMode").Attributes["EventModePath"]?.ToString()); }

                foreach (PropertyModel prop in ByteDictionary.GetByte(eventModeTreeNode.ParentNode.Attributes["Address"].Value).Properties.ToList<PropertyModel>())
                {
                    if (prop.Name == eventModeTreeNode.Name)
                    {
                        if (prop.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeCheckBox))
                        {
                            // Event mode is on when the check state matches EventModeValue, either
                            // checked with 1 or unchecked with 0. It is off in every other case.
                            if (prop.TreeCheck && Int32.Parse(engineeringNode.SelectSingleNode("EventMode").Attributes["EventModeValue"].Value) == 1)
                            {
                                foreach (EventsModule.EventsModel eventModel in EventsModule.EventsModule1.EventsModels)
                                {
                                    eventModel.EventMode = true;
                                }
                                break;
                            }
                            else if (!prop.TreeCheck && Int32.Parse(engineeringNode.SelectSingleNode("EventMode").Attributes["EventModeValue"].Value) == 0)
                            {
                                foreach (EventsModule.EventsModel eventModel in EventsModule.EventsModule1.EventsModels)
                                {
                                    eventModel.EventMode = true;
                                }
                                break;
                            }
                            else
                            {
                                foreach (EventsModule.EventsModel eventModel in EventsModule.EventsModule1.EventsModels)
                                {
                                    eventModel.EventMode = false;
                                }
                            }
                            break;

                        }//TreeCheckBox
                        else if (prop.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeComboBox))
                        {
                            for (int i = 0; i < prop.TreeRadioOptions.Count; i++)
                            {
                                if (prop.TreeRadioOptions[i])
                                {
                                    // For a combo box the selected option index is compared with
                                    // EventModeValue. With no option selected, the events models
                                    // are left unchanged.
                                    if (i == Int32.Parse(engineeringNode.SelectSingleNode("EventMode").Attributes["EventModeValue"].Value))
                                    {
                                        foreach (EventsModule.EventsModel eventModel in EventsModule.EventsModule1.EventsModels)
                                        {
                                            eventModel.EventMode = true;
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        foreach (EventsModule.EventsModel eventModel in EventsModule.EventsModule1.EventsModels)
                                        {
                                            eventModel.EventMode = false;
                                        }
                                    }
                                    break;
                                }
                            }
                            break;

                        }//TreeComboBox
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds BarEnableBitProperties with one list per bar model, holding the property of each
        /// bar that has an EnableBit, in series-then-bar order. A list is added even when the model
        /// has no bar node, so list index always equals model index. CheckBarEnableBits depends on
        /// both this index and this order.
        /// </summary>
        public void SetupBarEnableBitProperties()
        {
            int index = 0;
            int counter = 0;

            foreach (BarModule.BarModel barmodel in BarModule.BarModule1.barModels)
            {
                // A single Bar element, when present, serves every bar model. Otherwise model n
                // uses Bar_n, so the third model reads Bar_2.
                var barNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar") ?? ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar_" + index.ToString());

                BarEnableBitProperties.Add(new List<PropertyModel>());

                if (barNode != null)
                {
                    for (int SeriesIterator = 0; SeriesIterator < BarModule.BarModule1.barModels[index].AmountOfSeries; ++SeriesIterator)
                    {
                        // Each SeriesN element's child count gives the number of bars in that
                        // series, and BarN names a bar within it.
                        for (int BarIterator = 0; BarIterator < barNode.SelectSingleNode("Series" + SeriesIterator.ToString()).ChildNodes.Count; ++BarIterator)
                        {
                            //check for enable bit
                            if (barNode.SelectSingleNode("Series" + SeriesIterator.ToString() + "/Bar" + BarIterator.ToString())?.Attributes["EnableBit"] != null)
                            { 

                                // EnableBit holds a path below the Tree element, and a path that
                                // finds no node throws.
                                XmlNode barEnableBitNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + barNode.SelectSingleNode("Series" + SeriesIterator.ToString() + "/Bar" + BarIterator.ToString()).Attributes["EnableBit"].Value);

                                if (barEnableBitNode == null) { throw new Exception("Series " + SeriesIterator.ToString() + ", Bar " + BarIterator.ToString() + "'s enable bit can not be found in tree"); }

                                // Only the first property whose name equals the bit node's name is
                                // added.
                                foreach (PropertyModel prop in ByteDictionary.GetByte(barEnableBitNode.ParentNode.Attributes["Address"].Value).Properties.ToList<PropertyModel>())
                                {
                                    if (prop.Name == barEnableBitNode.Name)
                                    {
                                        BarEnableBitProperties[index].Add(prop);
                                        break;
                                    }
                                }

                            }
                            counter++;
                        }
                    }
                }
                index++;
                counter = 0;

            }
        }

        /// <summary>
        /// Refreshes each bar's active flag from its enable bit, then the hall-flag switches, then
        /// the receive-select enabling for devices with the checked name. The property lists are
        /// built on the first call only and reused from BarEnableBitProperties afterwards.
        /// </summary>
        public void CheckBarEnableBits()
        {
            if (FirstBarEnableBitsCheck)
            {
                SetupBarEnableBitProperties();
                FirstBarEnableBitsCheck = false;
            }

            // counter is a flat bar index across all series of one model: with 3 bars in Series0,
            // bar 0 of Series1 is item 3 of BarItemsActive. boolIndex counts only bars with an
            // EnableBit, matching the order of the lists built in SetupBarEnableBitProperties.
            int index = 0;
            int counter = 0;
            // boolIndex is reset for each bar model, since each model has its own property
            // list.
            int boolIndex = 0;

            //this function uses enablebit in combination with the variant from bar model. if we want to check for max values, that should also be done here
            foreach (BarModule.BarModel barmodel in BarModule.BarModule1.barModels)
            {
                var barNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar") ?? ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar_" + index.ToString());

                if (barNode != null)
                {
                    for (int SeriesIterator = 0; SeriesIterator < BarModule.BarModule1.barModels[index].AmountOfSeries; ++SeriesIterator)
                    {
                        for (int BarIterator = 0; BarIterator < barNode.SelectSingleNode("Series" + SeriesIterator.ToString()).ChildNodes.Count; ++BarIterator)
                        {
                            //check for enable or disable bit
                            if (barNode.SelectSingleNode("Series" + SeriesIterator.ToString() + "/Bar" + BarIterator.ToString())?.Attributes["EnableBit"] != null)
                            {
                                XmlNode barEnableBitNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + barNode.SelectSingleNode("Series" + SeriesIterator.ToString() + "/Bar" + BarIterator.ToString()).Attributes["EnableBit"].Value);

                                if (barEnableBitNode == null) { throw new Exception("Series " + SeriesIterator.ToString() + ", Bar " + BarIterator.ToString() + "'s enable bit can not be found in tree"); }

                                // The stored property is read instead of searching the tree again,
                                // and the bar's active flag follows its check state.
                                if (BarEnableBitProperties[index][boolIndex].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[index].BarItemsActive[counter] = true;
                                }
                                else if (!BarEnableBitProperties[index][boolIndex].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[index].BarItemsActive[counter] = false;
                                }
                                boolIndex++;
                            }
                            else if (barNode.SelectSingleNode("Series" + SeriesIterator.ToString() + "/Bar" + BarIterator.ToString())?.Attributes["DisableBit"] == null)
                            {
                                // A bar with neither EnableBit nor DisableBit is always active. A
                                // bar with only a DisableBit is left unchanged here.
                                BarModule.BarModule1.barModels[index].BarItemsActive[counter] = true;
                            }
                            counter++;
                        }
                    }
                }
                index++;
                counter = 0;
                boolIndex = 0;

            }

            // When the IC has a HallFlags module, two checkboxes at fixed Tree paths under
            // HALL_SWITCH_UI_SETTINGS set the hall-flags model's relative-mode and swap-direction
            // flags.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/HallFlags") != null)
            {
                XmlNode RelativeModeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/HallSwitchUISettings/HALL_SWITCH_UI_SETTINGS/RelativeEnable");

                // The property is found by name in the byte at the parent's Address, and the first
                // match sets the flag and ends the search.
                foreach (PropertyModel prop in ByteDictionary.GetByte(RelativeModeNode.ParentNode.Attributes["Address"].Value).Properties.ToList<PropertyModel>())
                {
                    if (prop.Name == RelativeModeNode.Name)
                    {
                        if (prop.TreeCheck)
                        {
                            HallFlagsModule.HallFlagsModel.hallFlagsModel.IsRelativeModeOn = true;
                            break;
                        }
                        else
                        {
                            HallFlagsModule.HallFlagsModel.hallFlagsModel.IsRelativeModeOn = false;
                            break;
                        }
                    }
                }

                XmlNode SwapDirNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/HallSwitchUISettings/HALL_SWITCH_UI_SETTINGS/SwapDirections");

                foreach (PropertyModel prop in ByteDictionary.GetByte(SwapDirNode.ParentNode.Attributes["Address"].Value).Properties.ToList<PropertyModel>())
                {
                    if (prop.Name == SwapDirNode.Name)
                    {
                        if (prop.TreeCheck)
                        {
                            HallFlagsModule.HallFlagsModel.hallFlagsModel.IsSwapDirOn = true;
                            break;
                        }
                        else
                        {
                            HallFlagsModule.HallFlagsModel.hallFlagsModel.IsSwapDirOn = false;
                            break;
                        }
                    }
                }
            }

            // For device names containing the checked string, each of channels 0 to 2 disables its
            // first receive-select setting while option index 2 of that channel's sensor mode is
            // set, and enables it otherwise.
            if (ICModel.CurrentIC.DeviceName.Contains("630"))
            {
                XmlNode ThirdChannelMode0 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH0/SensorModeCH0");
                var ThirdChannelReceive0 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH0/RXSelectCH0_0");

                XmlNode ThirdChannelMode1 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH1/SensorModeCH1");
                var ThirdChannelReceive1 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH1/RXSelectCH1_0");

                XmlNode ThirdChannelMode2 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH2/SensorModeCH2");
                var ThirdChannelReceive2 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/PXSSensorSettings0/PXSSettings0_CH2/RXSelectCH2_0");

                // FindProperty receives the tree node directly, and the third entry of the mode
                // property's TreeRadioOptions decides the receive setting's IsEnabled state.
                if (FindProperty(ThirdChannelMode0).TreeRadioOptions[2])
                {
                    FindProperty(ThirdChannelReceive0).IsEnabled = false;
                }
                else
                {
                    FindProperty(ThirdChannelReceive0).IsEnabled = true;
                }

                if (FindProperty(ThirdChannelMode1).TreeRadioOptions[2])
                {
                    FindProperty(ThirdChannelReceive1).IsEnabled = false;
                }
                else
                {
                    FindProperty(ThirdChannelReceive1).IsEnabled = true;
                }

                if (FindProperty(ThirdChannelMode2).TreeRadioOptions[2])
                {
                    FindProperty(ThirdChannelReceive2).IsEnabled = false;
                }
                else
                {
                    FindProperty(ThirdChannelReceive2).IsEnabled = true;
                }
            }
        }
    }//TreeSettingsModel
}//TreeSettingsModule
