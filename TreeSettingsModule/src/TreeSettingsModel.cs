/*
 * Loads register values into the shared ByteDictionary byte models and then derives UI module
 * state from them. DecodeHFile matches each #define of a header file against the tree nodes of the
 * current IC's XML description and sets the matching bytes through the Dispatcher. With a
 * connected device it can also write those bytes, set a reconfigure bit and read back.
 * UpdateSettingsBindings copies raw read buffers into the byte models. DecodeReadSettings fans
 * out, in a fixed order, to checks for standalone mode, event mode, bar and grid enable bits,
 * slider maxima and variable streaming, which share ICModel.CurrentIC, treeModel flags and dt.
 */
using CommonModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Xceed.Wpf.Toolkit;
using System.IO;
using Grid = GridModule.GridModel;
using Xml = TreeSettingsModule.XmlAssignments;
using ByteClass = CommonModule.ByteModel;
using PropertyClass = CommonModule.PropertyModel;
using ICClass = CommonModule.ICModel;
using FirmwareClass = CommonModule.FirmwareModel;
using WarningClass = CommonModule.DialogClass;
using TrackpadClass = TrackpadModule.TrackpadModel;
using GridClass = GridModule.GridModel;
using SliderClass = SliderModule.SliderModel;
using static CommonModule.PanelNavigation;
using static BackEnd.OpenFile;
using static CommonModule.AddVariableStreamingClass;
using static CommonModule.ResetMaximumNoiseClass;
using static CommonModule.UpdateTrackpadLoggingClass;
using static CommonModule.CreatePopUpEventClass;
using Prism.Commands;
using BackEnd;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Parses a C header of #define lines into the byte models, then optionally pushes them to
        /// the device. With IsPrefixUsed each macro name must start with HFilePrefix; with ReadBack
        /// the device is read again after the write. The tree button is disabled first and is
        /// re-enabled on the read-back path, or when a device is connected but DoWriteHFile is off.
        /// </summary>
        public async System.Threading.Tasks.Task DecodeHFile(string sFileName, bool IsPrefixUsed, bool ReadBack)
        {
            // dt stays stopped while the header is parsed and is started again only after the byte
            // updates, before any device traffic.
            dt.Stop();
            // Disable Tree Button while H-file is decoded
            treeModel.TreeButtonEnabled = false;

            // Awaits 100 ms after disabling the button and before the synchronous file scan
            // starts.
            await Task.Delay(100);

            // The whole file is read at once; the array is scanned here for defines and scanned
            // again below for the device-specific arrays.
            string[] array = System.IO.File.ReadAllLines(sFileName);
            // Reset for every define and set when any tree node consumes the line.
            bool bDefineFound = false;
            // Counts define lines that matched no tree node.
            int DefineNotFoundCounter = 0;
            foreach (string line in array)
            {
                // The include guard is skipped: a device name A-B gives the guard #define
                // A_B_INIT_H, with hyphens turned into underscores.
                if (line.StartsWith("#define") && !line.StartsWith("#define " + ICClass.CurrentIC.DeviceName.Replace('-', '_') + "_INIT_H"))
                {
                    string newline = line;
                    // Strips a trailing // comment by keeping only the text before the first '/',
                    // so any slash earlier in the line also ends the usable text.
                    if (line.Contains("//"))
                        newline = line.Split('/')[0];
                    bDefineFound = false;
                    // Split() without arguments splits on whitespace, and removing empty entries
                    // collapses repeated spaces, so '#define  NAME   0x1F' becomes [#define, NAME,
                    // 0x1F]; _data[1] is the macro name and the last element the value.
                    List<String> _data = newline.Split().ToList();
                    _data.RemoveAll(x => x == "");

                    // Each top-level tree node is tried in document order until one consumes the
                    // define.
                    foreach (XmlNode node in ICClass.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes)
                    {
                        // A missing ExcludeFromHFile attribute counts as false, so nodes are
                        // included unless marked true.
                        if ((node.Attributes["ExcludeFromHFile"]?.Value ?? "false") != "true")
                        {
                            // A node without children is a block of AmountOfBytes bytes named
                            // NAME_0, NAME_1 and so on. Example: node abc with AmountOfBytes 3 and
                            // StartAddress 0x10 accepts ABC_0 to ABC_2 and maps them to keys
                            // 0x10_0 to 0x10_2. A missing AmountOfBytes gives no iterations.
                            if (node.ChildNodes.Count == 0)
                            {
                                for (int i = 0; i < int.Parse(node.Attributes["AmountOfBytes"]?.Value ?? "0"); i++)
                                {
                                    string prefixedNode = "";
                                    if (IsPrefixUsed)
                                    {
                                        // Node names are upper-cased before comparison, but
                                        // HFilePrefix is used as it is, so the header must carry
                                        // the prefix in that exact case.
                                        prefixedNode = HFilePrefix + node.Name.ToUpper() + "_" + i.ToString();
                                    }
                                    else
                                    {
                                        prefixedNode = node.Name.ToUpper() + "_" + i.ToString();
                                    }

                                    // The macro name must match exactly; no case folding is
                                    // applied to the header text.
                                    if (_data[1] == prefixedNode)
                                    {
                                        // The byte key is the block's StartAddress plus the byte
                                        // index.
                                        ByteClass relevantByteModel = ByteDictionary.GetByte(node.Attributes["StartAddress"].Value + "_" + i.ToString());
                                        // The value is the last token split at 'x' and read as
                                        // base 16, so 0x1F gives 31. The cast to byte keeps only
                                        // the low 8 bits in the default unchecked context, so
                                        // 0x123 would give 0x23.
                                        Application.Current.Dispatcher.Invoke(() => relevantByteModel.HexValue = (byte)Convert.ToInt32(_data[_data.Count - 1].Split('x')[1], 16));
                                        // Both updates are Invoke calls, so they run in order on
                                        // the UI thread and the properties are recalculated from
                                        // the hex value just set.
                                        Application.Current.Dispatcher.Invoke(() => { relevantByteModel.CalculatePropertiesFromHexValue(); });
                                        bDefineFound = true;
                                        // Stopping here, together with the check after the child
                                        // loop, means each define updates at most one byte.
                                        break;
                                    }
                                }
                            }
                            // Child nodes are single registers keyed by their Address attribute;
                            // for a leaf node this loop has nothing to visit.
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                string prefixedNode = "";
                                if (IsPrefixUsed)
                                {
                                    prefixedNode = HFilePrefix + childNode.Name.ToUpper();
                                }
                                else
                                {
                                    prefixedNode = childNode.Name.ToUpper();
                                }
                                // A plain name match gives the value to the register's own byte.
                                if (_data[1] == prefixedNode)
                                {
                                    ByteClass relevantByteModel = ByteDictionary.GetByte(childNode.Attributes["Address"].Value);
                                    Application.Current.Dispatcher.Invoke(() => relevantByteModel.HexValue = (byte)Convert.ToInt32(_data[_data.Count - 1].Split('x')[1], 16));
                                    Application.Current.Dispatcher.Invoke(() => { relevantByteModel.CalculatePropertiesFromHexValue(); });
                                    bDefineFound = true;
                                    break;
                                }
                                // If the register has more than one byte (Predifined Touch Settings for Trackpad)
                                if (_data[1] == prefixedNode + "_0")
                                {
                                    // A _0 suffix also targets the register's own address.
                                    ByteClass relevantByteModel = ByteDictionary.GetByte(childNode.Attributes["Address"].Value);
                                    Application.Current.Dispatcher.Invoke(() => relevantByteModel.HexValue = (byte)Convert.ToInt32(_data[_data.Count - 1].Split('x')[1], 16));
                                    Application.Current.Dispatcher.Invoke(() => { relevantByteModel.CalculatePropertiesFromHexValue(); });
                                    bDefineFound = true;
                                    break;
                                }
                                if (_data[1] == prefixedNode + "_1")
                                {
                                    // A _1 suffix targets the next byte: the index after '_' is
                                    // incremented, so Address 0x20_0 gives 0x20_1. This needs an
                                    // Address containing '_' followed by a numeric index.
                                    string address = childNode.Attributes["Address"].Value.Split('_')[0] + "_" + (int.Parse(childNode.Attributes["Address"].Value.Split('_')[1]) + 1).ToString();
                                    ByteClass relevantByteModel = ByteDictionary.GetByte(address);
                                    Application.Current.Dispatcher.Invoke(() => relevantByteModel.HexValue = (byte)Convert.ToInt32(_data[_data.Count - 1].Split('x')[1], 16));
                                    Application.Current.Dispatcher.Invoke(() => { relevantByteModel.CalculatePropertiesFromHexValue(); });
                                    bDefineFound = true;
                                    break;
                                }
                            }
                            // Leaves the node loop as soon as a child or block byte matched.
                            if (bDefineFound)
                                break;
                        }
                    }
                    // Unmatched lines only raise the counter; they are not reported.
                    if (!bDefineFound)
                    {
                        DefineNotFoundCounter++;
                    }
                }
            }

            // A second pass runs only for device names containing this marker: two initializer
            // arrays each supply one byte, chosen by TrimValue.
            if (ICClass.CurrentIC.DeviceName.Contains("IQS625"))
            {
                foreach (string line in array)
                {
                    if (line.StartsWith("const static uint8_t CH2_3_HALL_ATI_SETTINGS[]"))
                    {
                        // Takes everything after '{' and splits on commas, so '{0x01, 0x02,
                        // 0x03};' yields ['0x01', ' 0x02', ' 0x03};'].
                        string[] _dataAfterLine = line.Split('{')[1].Split(',');
                        // Strips ';' then '}' from the last element, turning ' 0x03};' into '
                        // 0x03'; the order matters because TrimEnd only removes trailing
                        // characters.
                        _dataAfterLine[_dataAfterLine.Length - 1] = _dataAfterLine[_dataAfterLine.Length - 1].TrimEnd(';').TrimEnd('}');
                        // TrimValue is a 1-based index into the array, and 0 means leave the byte
                        // alone. With TrimValue 2 the element ' 0x02' is used, and its leading
                        // space is dropped by the split at 'x'.
                        if (TrimValue != 0)
                        {
                            // Unlike the define loop, these updates run on the calling thread and
                            // not through the Dispatcher.
                            ByteDictionary.GetByte("0x70_2").HexValue = (byte)Convert.ToInt32(_dataAfterLine[TrimValue - 1].Split('x')[1], 16);
                            ByteDictionary.GetByte("0x70_2").CalculatePropertiesFromHexValue();
                        }
                    }
                    // Same parsing for the second array, which feeds a different byte.
                    if (line.StartsWith("const static uint8_t CH4_5_HALL_ATI_SETTINGS[]"))
                    {
                        string[] _dataAfterLine = line.Split('{')[1].Split(',');
                        _dataAfterLine[_dataAfterLine.Length - 1] = _dataAfterLine[_dataAfterLine.Length - 1].TrimEnd(';').TrimEnd('}');
                        if (TrimValue != 0)
                        {
                            ByteDictionary.GetByte("0x70_3").HexValue = (byte)Convert.ToInt32(_dataAfterLine[TrimValue - 1].Split('x')[1], 16);
                            ByteDictionary.GetByte("0x70_3").CalculatePropertiesFromHexValue();
                        }
                    }
                }
            }

            // An empty device slot 1 means the import stays local: both messages are shown and no
            // write is attempted.
            if (BackEnd.DeviceDictionary.GetDevDict(1) == null)
            {
                // Only the part of the path after the last backslash is shown.
                MessageClass.PublishMessage("Imported H File: " + sFileName.Split('\\')[sFileName.Split('\\').Length - 1], Brushes.Green);
                MessageClass.PublishMessage("No device connected, could not write H-file", Brushes.Orange);
            }

            // Restarted before any device traffic, which happens in the awaited calls below.
            dt.Start();

            // Writing needs both the DoWriteHFile setting and a device in slot 1.
            if (DoWriteHFile && BackEnd.DeviceDictionary.GetDevDict(1) != null)
            {
                // Awaited, so the success message follows the completed write.
                await treeModel.Write(false);

                MessageClass.PublishMessage("Wrote H File to IC: " + sFileName.Split('\\')[sFileName.Split('\\').Length - 1], Brushes.Green);

                DeviceWrapper CurrentTool = BackEnd.DeviceDictionary.GetDevDict(1);

                // In standalone mode, reconfigure and read-back are skipped and the user is told
                // bus transactions are unavailable. Tools whose type contains ds200 also have
                // their queue held after a 200 ms wait.
                if (ICModel.CurrentIC.IsStandaloneMode)
                {
                    await Task.Delay(200);
                    if (CurrentTool.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        CurrentTool.HoldQueue();
                    }
                    MessageClass.PublishMessage("The device has entered standalone mode and I2C transactions are no longer available", Brushes.Orange);
                }
                else
                {
                    // Read-modify-write of one device bit, using the button whose name equals the
                    // ReconfigureDeviceButtonID attribute of the Buttons node, compared
                    // case-insensitively.
                    if (treeModel.IsReconfigureDeviceButtonAvailable)
                    {
                        XmlNode buttons = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");

                        foreach (XmlNode button in buttons.ChildNodes)
                        {
                            if (button.Name.ToLower() == buttons.Attributes["ReconfigureDeviceButtonID"].Value.ToLower())
                            {
                                // BitIndex is the bit to set within the target byte.
                                int pos = int.Parse(button.Attributes["BitIndex"].Value);
                                // An Address such as 0x10_2 gives start address 10 and byte offset
                                // 2; without '_' the offset is 0. The read then covers offset plus
                                // one bytes from the start address.
                                int amountofbytes = int.Parse(button.Attributes["Address"].Value.Contains("_") ? button.Attributes["Address"].Value.Split('_')[1] : "0");
                                string startAddress = button.Attributes["Address"].Value.Contains("_") ? button.Attributes["Address"].Value.Split('_')[0].Split('x')[1] : button.Attributes["Address"].Value.Split('x')[1];

                                byte[] Read = CurrentTool.I2CRead(startAddress, amountofbytes + 1);
                                // Read[1] carries the reply status and data starts at Read[4]. A
                                // reply of exactly 4 bytes has no data, so an error status or an
                                // empty reply aborts the reconfigure and leaves the loop.
                                if (Read[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR || Read.Count() == 4)
                                {
                                    MessageClass.PublishMessage("Could not reconfigure device", Brushes.Red);
                                    break;
                                }

                                List<byte> ByteData = new List<byte>();
                                // With offset 2 the target byte is Read[6]; only bit BitIndex is
                                // set and all other read bits are kept.
                                Read[4 + amountofbytes] = CommonFunctions.SetBit(Read[4 + amountofbytes], pos);

                                // Copies Read[4] through Read[4 + offset], so the write covers the
                                // same range that was read.
                                for (int i = 4; i <= 4 + amountofbytes; i++)
                                {
                                    ByteData.Add(Read[i]);
                                }

                                CurrentTool.CommsWrite(startAddress, ByteData.ToArray());
                                MessageClass.PublishMessage("Device Reconfigured", Brushes.Green);

                                // Only the first matching button is used.
                                break;
                            }
                        }
                    }

                    // Read-back waits 100 ms, then refreshes the tree from the device. Streaming
                    // data is also read only when EngineeringSettings has
                    // ReadStreamingDataAfterWrite set to true in any letter case, so the
                    // EngineeringSettings node must exist for this check.
                    if (ReadBack)
                    {
                        await Task.Delay(100);
                        if (await treeModel.Read())
                        {
                            if (ICClass.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"] != null && ICClass.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["ReadStreamingDataAfterWrite"].Value.ToLower() == "true")
                            {
                                ReadStreamingDataClass.ReadStreamingData();
                            }
                        }
                        // Re-enabled whether or not the read succeeded.
                        treeModel.TreeButtonEnabled = true;
                    }
                    else if (DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming && !CurrentTool.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        // Without read-back, streaming is restarted here when it was stopped for
                        // communication and is running, except for tool types containing ds200.
                        ReStartStreamingClass.ReStartStreaming();
                    }
                }

            }
            else if (BackEnd.DeviceDictionary.GetDevDict(1) != null)
            {
                // Enabled tree button when dealing with no H-file write; without a bridge the
                // buttons stay off.
                treeModel.TreeButtonEnabled = true;
            }

        }

        // Indicator for amount of bytes per address for a Tree
        public int amountofbytesperaddress { get; set; }
        private BackgroundWorker bgW_UpdateSettingsBindings { get; set; }
        /// <summary>
        /// Started from the update worker's completion handler once it is no longer busy.
        /// </summary>
        private BackgroundWorker bgW_RestartStreaming { get; set; }
        /// <summary>
        /// Runs the copy on a thread pool thread; the returned task completes once every byte of
        /// every node has been set.
        /// </summary>
        public Task UpdateSettingsBindingsAsync(XmlNode TreeNode, List<byte[]> ReadData)
        {
            return Task.Run(() => UpdateSettingsBindings(TreeNode, ReadData));
        }
        /// <summary>
        /// Copies read buffers into byte models: ReadData[i] belongs to the i-th child of TreeNode,
        /// and each buffer has 4 header bytes before the data. Example: a child with StartAddress
        /// 0x30, 2 bytes and buffer [h,h,h,h,0xAA,0xBB] sets 0x30_0 to 0xAA and 0x30_1 to 0xBB. It
        /// runs synchronously, overwrites the shared StartAddress and AmountOfBytes properties on
        /// the way, and always returns a completed true task.
        /// </summary>
        public Task<bool> UpdateSettingsBindings(XmlNode TreeNode, List<byte[]> ReadData)
        {
            // Method to update the UI elements on the settings tree pages
            int i = 0;
            foreach (XmlNode node in TreeNode.ChildNodes)
            {
                // For each node, retrieve start address and amount of bytes
                StartAddress = node.Attributes["StartAddress"].Value.Split('x')[1];
                // CalculateAmountOfBytes decides how many data bytes of this node's buffer are
                // applied.
                AmountOfBytes = CalculateAmountOfBytes(node);

                for (int j = 0; j < AmountOfBytes; j++)
                {
                    // Update hex value
                    ByteClass ByteM = ByteDictionary.GetByte("0x" + StartAddress + "_" + j.ToString());
                    // No Dispatcher is used here, so the byte models are changed on whichever
                    // thread calls this method.
                    ByteM.HexValue = ReadData[i][4 + j];
                    ByteM.CalculatePropertiesFromHexValue();
                }
                // There is one buffer per child, in document order, so ReadData needs at least as
                // many entries as TreeNode has children.
                i++;
            }
            return Task.FromResult(true);
        }
        /// <summary>
        /// This async void handler polls every millisecond until the restart worker is idle,
        /// because RunWorkerAsync throws while a BackgroundWorker is busy. It then starts that
        /// worker and records the read state.
        /// </summary>
        private async void BgW_UpdateSettingsBindings_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            while (bgW_RestartStreaming.IsBusy) await Task.Delay(1);
            bgW_RestartStreaming.RunWorkerAsync();
            dt.Stop();
            // Stores a copy of the current byte dictionary as prevbyteDict while dt is stopped, so
            // the snapshot holds the values just read.
            ByteDictionary.prevbyteDict = ByteDictionary.CloneDictionaryCloningValues(ByteDictionary.byteDict);
            dt.Start();
            MessageClass.PublishMessage("Settings read from device", Brushes.Green);
        }
        private void BgW_UpdateSettingsBindings_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker argument is a list with the tree node at index 0 and the read buffers at
            // index 1.
            List<object> arguments = e.Argument as List<object>;
            // The result is discarded; UpdateSettingsBindings finishes synchronously, so the work
            // is done when this returns.
            _ = UpdateSettingsBindings((XmlNode)arguments[0], (List<byte[]>)arguments[1]);
        }
        private void BgW_RestartStreaming_DoWork(object sender, DoWorkEventArgs e)
        {
            // Streaming is restarted only when it was stopped for communication and the IC is
            // streaming. A tool whose type is exactly DS200 is left alone, using a case-sensitive
            // comparison.
            if (treeModel.DoStopStreamingDuringComms && ICModel.CurrentIC.IsStreaming)
            {
                if (DeviceDictionary.GetDevDict(1).TypeOfTool == "DS200")
                {
                    return;
                }
                ReStartStreamingClass.ReStartStreaming();
            }
        }

        /// <summary>
        /// Refreshes every settings-dependent view after a read. Toggle buttons, standalone, comms
        /// force and bar bits come first. Lookup tables are then rebuilt before the read-based
        /// lookup values and the tree math that uses them, and module checks run only for modules
        /// present in the IC description.
        /// </summary>
        public void DecodeReadSettings()
        {


            // Update ToggleButton bindings
            ButtonsClass.CheckToggleButtonStatus();

            // Update standalone mode check
            if (treeModel.IsStandAloneModeDefined)
            {
                // Called only when the tree defines a standalone node; the method repeats this
                // guard for direct callers.
                CheckStandaloneBit();
            }

            // Update comms force bit check
            CheckCommsForceBitClass.CheckCommsForceBit();

            // Update Bar Enable Bits
            CheckBarEnableBits();

            // Update all lookup tables before loading and reading IC
            CreatePopUpEventClass.UpdateLookUps();

            // Update all lookup based values based on Read infromation
            CreatePopUpEventClass.UpdateLookUpsAfterRead();

            // Update properties in tree calculations
            UpdateSettingsInSettingPathsForMath();


            // Event-mode checks run only when the tree defines an event mode node.
            if (treeModel.IsEventModeDefined)
            {
                CheckEventMode();
            }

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

            if (IsModuleAvailable("Grid"))
            {
                CheckGridEnableBits();
                // For a grid IC, variable streaming is always redone after the enable bits are
                // applied.
                DoVariableStreamingUpdate();
            }

            if (IsModuleAvailable("Trackpad"))
            {
                // Trackpad values and the grid are refreshed from the byte dictionary first;
                // variable streaming is redone only when IsVariableStreamingUpdateNeccesary is
                // set.
                CheckTrackpadValues();

                UpdateGridFromByteDictionary();

                if (IsVariableStreamingUpdateNeccesary)
                {
                    DoVariableStreamingUpdate();
                }
            }

            // For this device, byte 0x70_13 below 10 raises a modal warning; the value itself is
            // not changed.
            if (ICClass.CurrentIC.DeviceName.Contains("IQS625") && ByteDictionary.GetByte("0x70_13").HexValue < 10)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("The Interval UI Divider is <10 and should be >=10", "Interval UI Divider Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Derives ICModel.CurrentIC.IsStandaloneMode from the standalone node's control and the
        /// configured StandAloneValue. Entering standalone holds the streaming queue for tools
        /// whose type contains ds200, or stops streaming for those containing ct210. Leaving
        /// releases the queue only if an earlier entry set IsStreamingStoppedForStandalone_DS200.
        /// </summary>
        public void CheckStandaloneBit()
        {
            if (!treeModel.IsStandAloneModeDefined)
            {
                return;
            }
            PropertyClass property = GetPropertyModelByNode(treeModel.StandAloneNode);

            // The tool in slot 1 is dereferenced on every path that enters standalone, so a device
            // must be connected when the setting is active.
            BackEnd.DeviceWrapper tool = BackEnd.DeviceDictionary.GetDevDict(1);

            // Checkbox case: standalone applies when the box state matches StandAloneValue, either
            // checked with value 1 or unchecked with value 0; any other pairing leaves standalone.
            if (property.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeCheckBox))
            {
                if (property.TreeCheck && treeModel.StandAloneValue == 1)
                {
                    if (tool.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        tool.HoldStreamingQueue();
                    }

                    // CT210 only
                    else if (tool.TypeOfTool.ToLower().Contains("ct210"))
                    {
                        // Stop streaming for CT210
                        tool.StopStreaming();
                    }

                    // The flag is set after either tool action and is what later permits the queue
                    // release.
                    IsStreamingStoppedForStandalone_DS200 = true;
                    ICModel.CurrentIC.IsStandaloneMode = true;

                    return;
                }
                else if (!property.TreeCheck && treeModel.StandAloneValue == 0)
                {
                    if (tool.TypeOfTool.ToLower().Contains("ds200"))
                    {
                        tool.HoldStreamingQueue();
                        // CT210 only
                    }
                    else if (tool.TypeOfTool.ToLower().Contains("ct210"))
                    {
                        // Stop streaming for CT210
                        tool.StopStreaming();
                    }
                    IsStreamingStoppedForStandalone_DS200 = true;
                    ICModel.CurrentIC.IsStandaloneMode = true;

                    return;
                }
                else
                {
                    // Leaving standalone releases the queue only for ds200-type tools and only
                    // once, because the flag is cleared afterwards.
                    if (IsStreamingStoppedForStandalone_DS200)
                    {
                        if (tool.TypeOfTool.ToLower().Contains("ds200"))
                        {
                            tool.ReleaseQueue();
                        }

                        IsStreamingStoppedForStandalone_DS200 = false;
                    }

                    ICModel.CurrentIC.IsStandaloneMode = false;

                    return;
                }
            }
            else if (property.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeComboBox))
            {
                // Combo box case: TreeRadioOptions marks the selected option, and standalone
                // applies when its index equals StandAloneValue. Example: with StandAloneValue 2,
                // selecting option 2 enters standalone and selecting option 0 leaves it. There is
                // no break, so every selected option is evaluated in turn.
                for (int i = 0; i < property.TreeRadioOptions.Count; i++)
                {
                    if (property.TreeRadioOptions[i])
                    {
                        // If selected option is the options which forces standalone mode
                        if (i == treeModel.StandAloneValue)
                        {
                            if (tool.TypeOfTool.ToLower().Contains("ds200"))
                            {
                                tool.HoldStreamingQueue();
                                // CT210 only
                            }
                            else if (tool.TypeOfTool.ToLower().Contains("ct210"))
                            {
                                // Stop streaming for CT210
                                tool.StopStreaming();
                            }
                            IsStreamingStoppedForStandalone_DS200 = true;
                            ICModel.CurrentIC.IsStandaloneMode = true;
                        }
                        else
                        {
                            if (IsStreamingStoppedForStandalone_DS200)
                            {
                                if (tool.TypeOfTool.ToLower().Contains("ds200"))
                                {
                                    tool.ReleaseQueue();
                                }

                                IsStreamingStoppedForStandalone_DS200 = false;
                            }

                            ICModel.CurrentIC.IsStandaloneMode = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets EventMode on every events model from the event mode node, using the same matching
        /// rules as the standalone check. It then reports the change and shows or hides the read
        /// button only when the IC's event mode state changes.
        /// </summary>
        public void CheckEventMode()
        {
            PropertyClass property = GetPropertyModelByNode(treeModel.EventModeNode);

            // Checked with EventModeValue 1, or unchecked with 0, turns event mode on for all
            // models; any other pairing turns it off.
            if (property.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeCheckBox))
            {
                if (property.TreeCheck && treeModel.EventModeValue == 1)
                {
                    foreach (var v in EventsModule.EventsModule1.EventsModels)
                    {
                        v.EventMode = true;
                    }
                }
                else if (!property.TreeCheck && treeModel.EventModeValue == 0)
                {
                    foreach (var v in EventsModule.EventsModule1.EventsModels)
                    {
                        v.EventMode = true;
                    }
                }
                else
                {
                    foreach (var v in EventsModule.EventsModule1.EventsModels)
                    {
                        v.EventMode = false;
                    }
                }
            }
            else if (property.UIControlUsed_Tree.GetType() == typeof(UserControls.TreeComboBox))
            {
                // Only the first selected option is considered, because of the break after it.
                for (int i = 0; i < property.TreeRadioOptions.Count; i++)
                {
                    if (property.TreeRadioOptions[i])
                    {
                        if (i == treeModel.EventModeValue)
                        {
                            foreach (var v in EventsModule.EventsModule1.EventsModels)
                            {
                                v.EventMode = true;
                            }
                        }
                        else
                        {
                            foreach (var v in EventsModule.EventsModule1.EventsModels)
                            {
                                v.EventMode = false;
                            }
                        }
                        break;
                    }
                }
            }
            // IsICInEventMode holds the last state, so the message and button change happen once
            // per transition.
            if (EventsModule.EventsModule1.EventsModels.Any(x => x.EventMode))
            {
                if (!ICModel.CurrentIC.IsICInEventMode)
                {
                    // Push message to output to say device has entered event mode
                    MessageClass.PublishMessage("Device entered Event Mode.", Brushes.Green);
                    ReadStreamingDataClass.ReadStreamingDataButtonVisibility(Visibility.Visible);
                }
                ICModel.CurrentIC.IsICInEventMode = true;
            }
            else
            {
                if (ICModel.CurrentIC.IsICInEventMode)
                {
                    // Only if streaming - hide the button again (after it's been shown on entering event mode)
                    if (ICModel.CurrentIC.IsStreaming)
                    {
                        // On leaving event mode, the read-streaming button is collapsed only while
                        // streaming; otherwise it keeps its current visibility.
                        ReadStreamingDataClass.ReadStreamingDataButtonVisibility(Visibility.Collapsed);
                    }
                    // Push message to output to say device has exited event mode
                    MessageClass.PublishMessage("Device exited Event Mode.", Brushes.Green);
                }
                ICModel.CurrentIC.IsICInEventMode = false;
            }
        }

        /// <summary>
        /// Builds BarEnableBitProperties: one list per bar model, holding the tree property of each
        /// bar that has an EnableBit or DisableBit, in series then bar order. CheckBarEnableBits
        /// walks the same order with a counter, so both traversals must stay identical.
        /// </summary>
        public void SetupBarEnableBitProperties()
        {
            int barcounter = 0;
            int seriescounter = 0;
            // Cleared first, so a rebuild does not append to earlier lists.
            BarEnableBitProperties.Clear();
            // For Each bar module
            foreach (var barModel in BarModule.BarModule1.barModels)
            {
                // Get bar module for tree enable/disable bit checks
                XmlNode bar = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar") ?? ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar_" + barcounter.ToString());

                // Assign List<PropertyModel> for bar module in BarEnableBitProperties
                BarEnableBitProperties.Add(new List<PropertyModel>());
                // The shared /IC/Modules/Bar node, when present, serves every bar model; otherwise
                // Bar_0, Bar_1 and so on are used by index. The list above is added even when
                // neither node exists, which keeps the list index equal to barcounter.
                if (bar != null)
                {
                    // Go through all series
                    for (int i = 0; i < BarModule.BarModule1.barModels[barcounter].AmountOfSeries; i++)
                    {
                        // Go through all bars
                        for (int j = 0; j < bar.SelectSingleNode("Series" + i.ToString()).ChildNodes.Count; j++)
                        {
                            // Check if bar has enable or disable bit on it
                            XmlNode currentBar = bar.SelectSingleNode("Series" + i.ToString() + "/Bar" + j.ToString());
                            // Bars without either attribute add nothing; when both exist,
                            // EnableBit names the tree node.
                            if (currentBar?.Attributes["EnableBit"] != null || currentBar?.Attributes["DisableBit"] != null)
                            {
                                // Get the node from the tree that has the enable or disable bit name in it
                                XmlNode nodeFromTreeWithName = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + (currentBar.Attributes["EnableBit"] ?? currentBar.Attributes["DisableBit"]).Value);

                                // The property cache keyed by XML node is tried first. Otherwise
                                // the properties of the byte at the parent's Address are searched
                                // by node name, and the first match is taken.
                                if (ByteDictionary._propertyCache.TryGetValue(nodeFromTreeWithName, out PropertyClass p))
                                {
                                    BarEnableBitProperties[barcounter].Add(p);
                                }
                                else
                                {
                                    foreach (var v in ByteDictionary.GetByte(nodeFromTreeWithName.ParentNode.Attributes["Address"].Value).Properties.ToList())
                                    {
                                        if (v.Name == nodeFromTreeWithName.Name)
                                        {
                                            BarEnableBitProperties[barcounter].Add(v);
                                            break;
                                        }
                                    }
                                }
                            }

                            seriescounter++;
                        }
                    }

                }
                // Counters restart for the next bar model.
                barcounter++;
                seriescounter = 0;
            }
        }
        /// <summary>
        /// Applies the properties collected by SetupBarEnableBitProperties to each bar model's
        /// BarItemsActive. It then updates the hall flag switches and, for one device family,
        /// whether the RX select settings are available.
        /// </summary>
        public void CheckBarEnableBits()
        {
            // Setup runs once per built tree: each tree build sets the flag again.
            if (FirstBarEnableBitsCheck)
            {
                SetupBarEnableBitProperties();
                FirstBarEnableBitsCheck = false;
            }

            int barcounter = 0;
            int seriescounter = 0;
            // enablebitscounter indexes the property list of the current bar model and advances
            // only for bars carrying an enable or disable bit, matching how the list was filled.
            int enablebitscounter = 0;
            // For Each bar module
            foreach (var barModel in BarModule.BarModule1.barModels)
            {
                // Update bar enabled/disabled status, based on fetched properties
                XmlNode bar = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar") ?? ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar_" + barcounter.ToString());
                if (bar != null)
                {
                    // Go through all series
                    for (int i = 0; i < BarModule.BarModule1.barModels[barcounter].AmountOfSeries; i++)
                    {
                        // Go through all bars
                        for (int j = 0; j < bar.SelectSingleNode("Series" + i.ToString()).ChildNodes.Count; j++)
                        {
                            // Check if bar has enable or disable bit on it
                            XmlNode currentBar = bar.SelectSingleNode("Series" + i.ToString() + "/Bar" + j.ToString());
                            // With an EnableBit, the bar is active when its property is checked.
                            // Example: with series 0 holding 3 bars and series 1 holding 2, the
                            // second bar of series 1 is BarItemsActive[4], because seriescounter
                            // counts bars across all series of the module.
                            if (currentBar?.Attributes["EnableBit"] != null)
                            {
                                if (BarEnableBitProperties[barcounter][enablebitscounter].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[barcounter].BarItemsActive[seriescounter] = true;
                                }
                                else if (!BarEnableBitProperties[barcounter][enablebitscounter].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[barcounter].BarItemsActive[seriescounter] = false;
                                }
                                enablebitscounter++;
                            }
                            else if (currentBar?.Attributes["DisableBit"] != null)
                            {
                                // A DisableBit inverts the rule: a checked property deactivates
                                // the bar.
                                if (BarEnableBitProperties[barcounter][enablebitscounter].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[barcounter].BarItemsActive[seriescounter] = false;
                                }
                                else if (!BarEnableBitProperties[barcounter][enablebitscounter].TreeCheck)
                                {
                                    BarModule.BarModule1.barModels[barcounter].BarItemsActive[seriescounter] = true;
                                }
                                enablebitscounter++;
                            }
                            // Bars with neither attribute keep their BarItemsActive value but
                            // still take up an index.
                            seriescounter++;
                        }
                    }

                }
                barcounter++;
                seriescounter = 0;
                enablebitscounter = 0;
            }

            // The hall flags view reads relative mode and swapped directions every frame; these
            // tree nodes must exist whenever a HallFlags module is present.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/HallFlags") != null)
            {
                // FindProperty resolves a path below the tree; both values come from the checkbox
                // state of their nodes.
                HallFlagsModule.HallFlagsModel.hallFlagsModel.IsRelativeModeOn = FindProperty("HallSwitchUISettings/HALL_SWITCH_UI_SETTINGS/RelativeEnable").TreeCheck;
                HallFlagsModule.HallFlagsModel.hallFlagsModel.IsSwapDirOn = FindProperty("HallSwitchUISettings/HALL_SWITCH_UI_SETTINGS/SwapDirections").TreeCheck;
            }

            // On IQS630 the RX select of channels 0 to 2 is disabled while option 2 of the
            // channel's sensor mode is selected.
            if (ICModel.CurrentIC.DeviceName.Contains("630"))
            {
                for (int ch = 0; ch < 3; ch++)
                {
                    // Option index 2 of the sensor mode disables the RX select property of the
                    // same channel; any other option enables it.
                    FindProperty($"PXSSensorSettings0/PXSSettings0_CH{ch}/RXSelectCH{ch}_0").IsEnabled = !FindProperty($"PXSSensorSettings0/PXSSettings0_CH{ch}/SensorModeCH{ch}").TreeRadioOptions[2];
                }
            }
        }
        /// <summary>
        /// Enables or disables each grid cell from the DisableDisplay rules. The rules are the
        /// node's children, or the node itself when it has none, and each needs Type, Path, Value
        /// and WildcardOptions attributes.
        /// </summary>
        public void CheckGridEnableBits()
        {
            if (Grid.gridModel.GridNode != null)
            {
                XmlNode DisableDisplayNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid/DisableDisplay");
                if (DisableDisplayNode != null)
                {
                    List<XmlNode> DisableDisplayNodes = new List<XmlNode>();
                    if (DisableDisplayNode.ChildNodes.Count > 0)
                    {
                        DisableDisplayNodes = DisableDisplayNode.ChildNodes.Cast<XmlNode>().ToList();
                    }
                    else
                    {
                        DisableDisplayNodes.Add(DisableDisplayNode);
                    }

                    // cellCounter numbers the cells row by row, so in a 3-column grid, row 1
                    // column 2 is cell 5.
                    int cellCounter = 0;
                    for (int row = 0; row < Grid.gridModel.AmountOfRows; row++)
                    {
                        for (int col = 0; col < Grid.gridModel.AmountOfColumns; col++)
                        {
                            bool CellDisable = false;
                            // A cell is disabled when any rule matches; rule types other than row
                            // and cell are ignored.
                            foreach (XmlNode node in DisableDisplayNodes)
                            {
                                string type = node.Attributes["Type"].Value;
                                string path = node.Attributes["Path"].Value;
                                List<string> values = node.Attributes["Value"].Value.Split(',').ToList();
                                List<string> wildCardOptions = node.Attributes["WildcardOptions"].Value.Split(',').ToList();
                                if (type == "row")
                                {
                                    foreach (string option in wildCardOptions)
                                    {
                                        // '#' becomes the row number and '*' each wildcard option.
                                        // Example: Path Ch#/Set*, options A,B and Value 0,3 at row
                                        // 2 check Ch2/SetA and Ch2/SetB, and the cell is disabled
                                        // if either TreeSlider is 0 or 3. Values are compared as
                                        // strings without trimming, so spaces after commas would
                                        // prevent a match.
                                        string fullpath = path.Replace("#", row.ToString()).Replace("*", option);
                                        PropertyClass p = FindProperty(fullpath);

                                        // Paths that resolve to no property are skipped.
                                        if (p != null)
                                        {
                                            if (values.Contains(p.TreeSlider.ToString()))
                                            {
                                                CellDisable = true;
                                            }
                                        }
                                    }
                                }
                                else if (type == "cell")
                                {
                                    foreach (string option in wildCardOptions)
                                    {
                                        // Cell rules substitute the running cell number instead of
                                        // the row.
                                        string fullpath = path.Replace("#", cellCounter.ToString()).Replace("*", option);
                                        PropertyClass p = FindProperty(fullpath);

                                        if (p != null)
                                        {
                                            if (values.Contains(p.TreeSlider.ToString()))
                                            {
                                                CellDisable = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (CellDisable)
                            {
                                // Every cell is written on each pass, so a cell is enabled again
                                // as soon as no rule matches; gridDict keys have the form row-col.
                                Grid.gridModel.gridDict[row.ToString() + "-" + col.ToString()].IsCellEnabled = false;
                            }
                            else
                            {
                                Grid.gridModel.gridDict[row.ToString() + "-" + col.ToString()].IsCellEnabled = true;
                            }
                            cellCounter++;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Rebuilds variable streaming. The trackpad model's dt is stopped and its collected
        /// packets drained; for ds200-type tools the queue is also held and cleared.
        /// AddVariableStreaming then runs, and for those tools streaming is released and restarted
        /// before dt is started again. A device must be present in slot 1.
        /// </summary>
        public void DoVariableStreamingUpdate()
        {
            // Update variable streaming
            DeviceWrapper CT = BackEnd.DeviceDictionary.GetDevDict(1);
            TrackpadClass.trackpadModel.dt.Stop();

            // The count is captured once, so only the packets queued when draining starts are
            // removed.
            for (int i = 0, queued = TrackpadClass.trackpadModel.TPCollection.Count; i < queued; i++)
            {
                TrackpadClass.trackpadModel.TPCollection.TryDequeue(out List<byte> _);
            }
            if (CT.TypeOfTool.ToLower().Contains("ds200"))
            {
                // For ds200-type tools the streaming queue is held and cleared, the buffer timer,
                // if set, is rescheduled, and a fresh frame replaces the packet being assembled.
                CT.HoldStreamingQueue();
                CT.ClearQueue();
                var temp_queue = ((BackEnd.SerialComms)CT.ds200).streaming_queue.Take(((BackEnd.SerialComms)CT.ds200).streaming_queue.Count);
                ((BackEnd.SerialComms)CT.ds200).handlebuffertimer?.Change(0, -1);
                ((BackEnd.SerialComms)CT.ds200).newPacket = new BackEnd.Frame(true);
            }
            // Runs while the queue is held for ds200-type tools, and before streaming is released
            // and restarted.
            AddVariableStreamingClass.AddVariableStreaming();
            if (CT.TypeOfTool.ToLower().Contains("ds200"))
            {
                Task.Delay(50);
                CT.ReleaseStreamingQueue();
                ReStartStreamingClass.ReStartStreaming();
            }

            Task.Delay(50);
            // VariableStreamingDone is set before the trackpad model's dt starts again.
            TrackpadClass.trackpadModel.VariableStreamingDone = true;
            TrackpadClass.trackpadModel.dt.Start();
            // THis line is needed, because otherwise tree fields and settings which require variable streaming do not update
            Application.Current.Dispatcher.Invoke(() => UpdateTrackpadLoggingClass.UpdateTrackpadLogging());
        }

        /// <summary>
        /// Checks the tree module node for Slider module to updatre slider maximum values 
        /// (e.g. hz in trackpad)
        /// </summary>
        private void CheckSliderResolution()
        {
            // Max is read first and SliderMax is the fallback. A child's position in the Slider
            // node is its index in SliderMaximums, which needs an entry for each child.
            XmlNode SliderNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Slider");
            if (SliderNode == null) return;

            var sliderMaximums = SliderClass.sliderModel.SliderMaximums;
            var xmlRoot = ICModel.CurrentIC.ICDocument.DocumentElement;

            for (int i = 0; i < SliderNode.ChildNodes.Count; i++)
            {
                var childNode = SliderNode.ChildNodes[i];
                string maxValue = childNode.Attributes["Max"]?.Value ?? childNode.Attributes["SliderMax"]?.Value;

                // Children without either attribute keep their current maximum.
                if (string.IsNullOrEmpty(maxValue)) continue;

                // Direct numeric value
                if (int.TryParse(maxValue, out int literalValue))
                {
                    // A plain number such as 255 is used as it is.
                    sliderMaximums[i] = literalValue;
                    continue;
                }

                // Property cache lookup
                if (ByteDictionary._propertyCache_string.TryGetValue(maxValue, out var cachedProp) &&
                    int.TryParse(cachedProp.FinalValue, out int cachedValue))
                {
                    // Otherwise the value is treated as a tree path, and a cached property whose
                    // FinalValue parses as an integer supplies the maximum.
                    sliderMaximums[i] = cachedValue;
                    continue;
                }

                // Fallback: Search XML structure
                var targetNode = xmlRoot.SelectSingleNode($"/IC/Modules/Tree/{maxValue}");
                // As a last resort, the node is found under the tree, and the TreeSlider of the
                // same-named property in the byte at its parent's Address is used. If nothing
                // matches, the maximum is unchanged.
                if (targetNode != null)
                {
                    string parentAddress = targetNode.ParentNode?.Attributes["Address"]?.Value;
                    if (parentAddress != null)
                    {
                        var byteModel = ByteDictionary.GetByte(parentAddress);
                        if (byteModel?.Properties != null)
                        {
                            foreach (var prop in byteModel.Properties)
                            {
                                if (prop.Name == targetNode.Name)
                                {
                                    sliderMaximums[i] = prop.TreeSlider;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
