/*
 * Builds the tabbed pop-up settings panel from the PopUpSettings section of the current IC's XML
 * document and keeps its controls in step with the shared tree model. GeneratePopUp turns each tab
 * node into a TabItem holding a grid of blocks. It hands every tree-backed setting to a matching
 * handler on TreeSettingsModel.treeModel, and creates demo buttons, custom dialogs and lookup
 * sliders itself. A demo button runs ExecuteDemoButton, which decodes H-files or imports from
 * EEPROM and may then trigger an ATI and a full read. Event-aggregator callbacks rebuild the
 * panel, record the values behind each lookup slider, and re-derive each lookup slider's position
 * after a read.
 */
namespace TreeSettingsModule.PopUpSettings
{
    using BackEnd;
    using CommonModule.XMLErrorMessages;
    using MahApps.Metro.Controls;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using System.Xml;

    /// <summary>
    /// Interaction logic for PopUpSettingsView.xaml
    /// </summary>
    public partial class PopUpSettingsView : UserControl
    {
        /// <summary>
        /// Set true at the end of the first GeneratePopUp. After that the Loaded handler no longer
        /// rebuilds, and the XMLValidator messages gated on this flag are skipped, so a rebuild
        /// after a reload or an event does not log the same problems again.
        /// </summary>
        public bool popup_loaded = false;
        /// <summary>
        /// Raised while an individual control resets its linked group control to 0. The group
        /// handlers (TreeSlider_ValueChanged, TreeSlider_ValueChanged2, TreeUpDownInt_ValueChanged)
        /// check it, so they ignore that reset instead of pushing 0 to every grouped property.
        /// </summary>
        private bool DontUpdate = false;
        /// <summary>
        /// Raised while a group handler writes its value into each grouped PropertyModel. The
        /// individual handlers check it and then leave the group control's colour and value alone.
        /// </summary>
        private bool SelectAllClick = false;

        private Dictionary<string, Control> SelectAllControls = new Dictionary<string, Control>();

        /// <summary>
        /// Static, so the Ctrl+E gesture added in the constructor belongs to the one command shared
        /// by every instance of this view.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();

        public PopUpSettingsView()
        {
            // Must run first so PopUpTabControl and the other named XAML elements exist before any
            // subscribed event can call GeneratePopUp.
            InitializeComponent();
            // XAML bindings resolve against the single shared TreeSettingsModel instance, the same
            // object BindData later uses as its binding source.
            DataContext = TreeSettingsModel.treeModel;
            // Each publish of these events rebuilds the panel, records lookup-slider values, or
            // recalculates lookup-slider positions. Prism subscribers run on the publishing thread
            // by default, which is why the lookup handlers send their visual-tree work through the
            // dispatcher.
            CommonModule.EventAg.PopUpEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(GeneratePopUp);
            CommonModule.EventAg.LookUpPopUpEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(CheckLookUpControls);
            CommonModule.EventAg.LookUpReadBackEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(UpdateLookUpSliderAfterRead);

            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
        }

        /// <summary>
        /// Builds the tabs the first time the TabControl loads. If an event already built them,
        /// popup_loaded is true and the existing tabs are kept as they are.
        /// </summary>
        private void PopUpTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!popup_loaded)
            {
                GeneratePopUp();
            }
        }

        /// <summary>
        /// Click handler shared by every generated demo button. It turns off TreeButtonEnabled,
        /// which all bound demo buttons follow, while ExecuteDemoButton runs, and turns it back on
        /// afterwards.
        /// </summary>
        private async void DemoButton_Button_Click(object sender, RoutedEventArgs e)
        {
            CommonModule.MessageClass.PublishMessage("Demo loading...", Brushes.Green);
            TreeSettingsModel.treeModel.TreeButtonEnabled = false;
            // Yields for 100 ms after posting the status message and disabling the buttons, before
            // the longer demo work starts.
            await Task.Delay(100);

            // Relies on the clicked Button sitting directly in a Grid whose parent is the
            // DemoButton. Any other layout inside DemoButton would make these casts produce null.
            var ClickedButton = ((sender as Button).Parent as Grid).Parent as DemoButton;
            // Execute the demo button code
            await ExecuteDemoButton(ClickedButton);

            // Reached after ExecuteDemoButton returns, including its early returns on a missing
            // H-file or an unmatched version, so the buttons are re-enabled in those cases too.
            TreeSettingsModel.treeModel.TreeButtonEnabled = true;
        }

        /// <summary>
        /// Loads a demo configuration for one button. EEPROM buttons import from EEPROM; other
        /// buttons decode an H-file whose path is XMLDataPath joined to the stored file name,
        /// choosing among several files by device version. When RedoATI is "true" it then sets the
        /// ATI bit of each configured ATI command register, waits a configurable delay and reads
        /// the whole device back. A missing file or no matching version publishes an error and
        /// returns before any ATI.
        /// </summary>
        public async Task ExecuteDemoButton(DemoButton ClickedButton)
        {
            if (!ClickedButton.IsEEPROMButton)
            {
                // A single H-file needs no version check. Buttons built from an HFiles list take
                // the versioned branch below; a button with no files also lands there and ends
                // with the 'No H-File' message.
                if (ClickedButton.HFilePaths.Count == 1)
                {
                    if (File.Exists(CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0]))
                    {
                        // The DecodeHFile form depends on RedoATI: two arguments when it is
                        // "true", and an extra true argument otherwise.
                        if (ClickedButton.RedoATI == "true")
                        {
                            await TreeSettingsModel.treeModel.DecodeHFile(CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], false);
                        }
                        else
                        {
                            await TreeSettingsModel.treeModel.DecodeHFile(CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], false, true);
                        }
                    }
                    else
                    {
                        // The message box is shown through the application dispatcher so that it
                        // opens on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        Xceed.Wpf.Toolkit.MessageBox.Show("Could not find " + CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], "Could not find file", MessageBoxButton.OK, MessageBoxImage.Error));
                        CommonModule.MessageClass.PublishMessage("Demo loading failed", Brushes.Red);
                        return;
                    }
                }
                else
                {
                    // Each entry of HFilePathsVersions pairs by index with HFilePaths. It is a
                    // colon-separated version such as "1:3", which is compared part by part with
                    // CurrentDeviceVersion, so "1:3" matches a device version starting 1, 3.
                    bool IsVersionMatch = true;
                    bool IsHFilePathFound = false;
                    // Check H-File Versions
                    for (int i = 0; i < ClickedButton.HFilePathsVersions.Count; i++)
                    {
                        for (int j = 0; j < ClickedButton.HFilePathsVersions[i].Split(':').Length; j++)
                        {
                            // Only as many parts as the entry has are compared, so an entry of "1"
                            // matches any device whose first version part is 1. The first
                            // differing part ends the comparison for that entry.
                            if (int.Parse(ClickedButton.HFilePathsVersions[i].Split(':')[j]) != CommonModule.ICModel.CurrentIC.CurrentDeviceVersion[j])
                            {
                                IsVersionMatch = false;
                                break;
                            }
                        }

                        // Every matching entry that has a file at the same index is decoded, in
                        // list order. If several entries match, several files are loaded one after
                        // another.
                        if (IsVersionMatch && ClickedButton.HFilePaths.Count >= i + 1)
                        {
                            // Version is valid, check value
                            if (ClickedButton.RedoATI == "true")
                            {
                                await TreeSettingsModel.treeModel.DecodeHFile(CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[i], false);
                            }
                            else
                            {
                                await TreeSettingsModel.treeModel.DecodeHFile(CommonModule.ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[i], false, true);
                            }
                            // States that the hfile is found so file path exists
                            IsHFilePathFound = true;
                        }

                        // Reset for the next entry, so a mismatch in one entry does not carry over
                        // into the check of the next.
                        IsVersionMatch = true;
                    }

                    // Returning here also skips the ATI step below.
                    if (!IsHFilePathFound)
                    {
                        CommonModule.MessageClass.PublishMessage("No H-File is attached to this version of the IC", Brushes.Red);
                        return;
                    }
                }
            }
            else
            {
                // EEPROM buttons take their data from the EEPROM import instead of a file. The ATI
                // step below still follows when RedoATI is "true".
                CommonModule.ImportFromEEPROMClass.ImportFromEEPROM();
            }


            // Check for ATI
            bool IsATIDone = false;
            // ATI is attempted only when RedoATI is exactly "true"; otherwise the method ends once
            // the data is loaded.
            if (ClickedButton.RedoATI == "true")
            {
                // Short pause after loading before the device registers are read again.
                await Task.Delay(100);

                // Every child of /IC/Modules/Buttons whose element name contains "aticommand", in
                // any case, is treated as an ATI command.
                foreach (XmlNode Button in CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons").ChildNodes)
                {
                    if (Button.Name.ToLower().Contains("aticommand"))
                    {
                        List<XmlNode> Buttons = new List<XmlNode>();

                        // A MultiAction button lists its individual register actions as child
                        // nodes; a plain button is itself the single action.
                        if (Button.Attributes["Action"].Value == "MultiAction")
                        {
                            foreach (XmlNode node in Button.ChildNodes)
                            {
                                Buttons.Add(node);
                            }
                        }
                        else
                        {
                            Buttons.Add(Button);
                        }

                        var DevDict = DeviceDictionary.GetDevDict(1);

                        foreach (XmlNode node in Buttons)
                        {
                            int BitIndex = int.Parse(node.Attributes["BitIndex"].Value);
                            // Address is "0x<hex>" or "0x<hex>_<n>". For "0x12_2", Address becomes
                            // "12" and NumOfBytes 2, so three bytes are read; without "_",
                            // NumOfBytes is 0 and one byte is read.
                            int NumOfBytes = int.Parse(node.Attributes["Address"].Value.Contains("_") ? node.Attributes["Address"].Value.Split('_')[1] : "0");
                            string Address = node.Attributes["Address"].Value.Contains("_") ? node.Attributes["Address"].Value.Split('_')[0].Split('x')[1] : node.Attributes["Address"].Value.Split('x')[1];

                            var ATIByte = DevDict.I2CRead(Address, NumOfBytes + 1);

                            // A reply whose second element is 0xE, or that has exactly four
                            // elements, is treated as a failed read. The remaining actions of this
                            // button are then skipped.
                            if (ATIByte[1] == 0xE || ATIByte.Count() == 4)
                            {
                                CommonModule.MessageClass.PublishMessage("ATI could not be done", Brushes.Red);
                                break;
                            }

                            List<byte> NewData = new List<byte>();

                            // The read data starts at index 4 of the reply. For "0x12_2" the bit
                            // is set in element 6, the last of the three data bytes.
                            ATIByte[4 + NumOfBytes] = CommonModule.CommonFunctions.SetBit(ATIByte[4 + NumOfBytes], BitIndex);

                            // Copies elements 4 through 4+NumOfBytes, which are the same
                            // NumOfBytes+1 bytes that were read, now carrying the set bit. The
                            // write therefore covers exactly the range that was read.
                            for (int i = 4; i <= 4 + NumOfBytes; i++)
                            {
                                NewData.Add(ATIByte[i]);
                            }

                            // Writes back to the same register address, so every other bit keeps
                            // the value just read.
                            DevDict.CommsWrite(Address, NewData.ToArray());

                            // Records that at least one ATI write happened, which gates the
                            // delayed full read below.
                            IsATIDone = true;

                        }
                    }
                }

                // There was an ATI Button so read all after doing an ATI
                if (IsATIDone)
                {
                    CommonModule.MessageClass.PublishMessage("ATI Done", Brushes.Green);
                    // Waits DelayBetweenATIandReadAll_ms from EngineeringSettings (500 ms when the
                    // attribute is absent) before Read, so the model is refreshed from the device
                    // after the ATI.
                    await Task.Delay(int.Parse(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings").Attributes["DelayBetweenATIandReadAll_ms"]?.Value ?? "500"));
                    await TreeSettingsModel.treeModel.Read();

                }

                // Set here only on the ATI path; the click handler sets it again after this method
                // returns.
                TreeSettingsModel.treeModel.TreeButtonEnabled = true;
            }
        }

        #region Control Update Events
        /// <summary>
        /// Handler for an individual slider-with-conversion that belongs to a group. When its value
        /// changes outside a group update, the group control that the model's SelectAllControls
        /// holds under KeyToUpdate gets a red header and is reset to 0.
        /// </summary>
        private void TreeSlider_ValueChanged3(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Set before the reset below so that the group control's own ValueChanged handler
            // ignores its value going to 0.
            DontUpdate = true;
            PopUpSliderWithConversion Parent = (((Slider)sender).Parent as Grid).Parent as PopUpSliderWithConversion;

            // A control without KeyToUpdate is not linked to a group control and needs no further
            // action.
            if (Parent.KeyToUpdate != null)
            {
                // Skipped while a group handler is pushing its value, since that change came from
                // the group control itself.
                if (SelectAllClick == false)
                {
                    ((PopUpSliderWithConversion)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).Header.Foreground = Brushes.Red;
                    ((PopUpSliderWithConversion)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).TreeSlider.Value = 0;
                }
            }


            // Cleared after the reset so that later user changes on the group control are handled
            // again.
            DontUpdate = false;
        }

        /// <summary>
        /// Group handler for a slider-with-conversion. It writes the slider's value, cast to int,
        /// into the TreeSlider of every PropertyModel listed in the control's comma-separated
        /// Properties, then turns the header back to black.
        /// </summary>
        private void TreeSlider_ValueChanged2(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (DontUpdate == false)
            {
                PopUpSliderWithConversion Parent = (((Slider)sender).Parent as Grid).Parent as PopUpSliderWithConversion;
                List<XmlNode> Nodes = new List<XmlNode>();

                SelectAllClick = true;

                // Each Properties entry is an XPath step sequence relative to /IC/Modules/Tree, so
                // "A/B,C/D" resolves two tree nodes.
                for (int i = 0; i < Parent.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + Parent.Properties.Split(',')[i]));
                }

                foreach (XmlNode node in Nodes)
                {
                    // A tree node's PropertyModel is looked up in the byte keyed by the parent
                    // node's Address attribute and matched by element name. The first match is
                    // used.
                    foreach (PropertyModel prop in ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (prop.Name == node.Name)
                        {
                            // The cast truncates toward zero, so a slider value of 3.7 stores 3.
                            prop.TreeSlider = (int)Parent.TreeSlider.Value;
                            break;
                        }
                    }
                }

                // Cleared only after every grouped property has been updated, so individual
                // handlers triggered along the way leave the group control untouched.
                SelectAllClick = false;

                Parent.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Same behaviour as TreeSlider_ValueChanged3, for a plain PopUpSlider that belongs to a
        /// group.
        /// </summary>
        private void TreeSlider_ValueChanged1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DontUpdate = true;
            PopUpSlider Parent = (((Slider)sender).Parent as Grid).Parent as PopUpSlider;

            if (Parent.KeyToUpdate != null)
            {
                if (SelectAllClick == false)
                {
                    ((PopUpSlider)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).Header.Foreground = Brushes.Red;
                    ((PopUpSlider)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).TreeSlider.Value = 0;
                }
            }


            DontUpdate = false;
        }

        /// <summary>
        /// Same pattern for a hex/integer input in a group: the group control's Description turns
        /// red and its IntegerUpDown is set to 0.
        /// </summary>
        private void TreeUpDownInt_ValueChanged1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DontUpdate = true;
            PopUpHexIntInput Parent = (((Xceed.Wpf.Toolkit.IntegerUpDown)sender).Parent as Grid).Parent as PopUpHexIntInput;

            if (Parent.KeyToUpdate != null)
            {
                if (SelectAllClick == false)
                {
                    ((PopUpHexIntInput)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).Description.Foreground = Brushes.Red;
                    ((PopUpHexIntInput)TreeSettingsModel.treeModel.SelectAllControls[Parent.KeyToUpdate]).TreeUpDownInt.Value = 0;
                }
            }


            DontUpdate = false;
        }

        /// <summary>
        /// Group handler for a plain PopUpSlider, following the same flow as
        /// TreeSlider_ValueChanged2.
        /// </summary>
        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (DontUpdate == false)
            {
                PopUpSlider Parent = (((Slider)sender).Parent as Grid).Parent as PopUpSlider;
                List<XmlNode> Nodes = new List<XmlNode>();

                SelectAllClick = true;

                for (int i = 0; i < Parent.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + Parent.Properties.Split(',')[i]));
                }

                foreach (XmlNode node in Nodes)
                {
                    foreach (PropertyModel prop in ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (prop.Name == node.Name)
                        {
                            prop.TreeSlider = (int)Parent.TreeSlider.Value;
                            break;
                        }
                    }
                }

                SelectAllClick = false;

                Parent.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Group handler for a hex/integer input. It stores the IntegerUpDown value into each
        /// grouped property's TreeSlider and turns the description back to black.
        /// </summary>
        private void TreeUpDownInt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DontUpdate == false)
            {
                PopUpHexIntInput Parent = (((Xceed.Wpf.Toolkit.IntegerUpDown)sender).Parent as Grid).Parent as PopUpHexIntInput;
                List<XmlNode> Nodes = new List<XmlNode>();

                SelectAllClick = true;

                for (int i = 0; i < Parent.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + Parent.Properties.Split(',')[i]));
                }

                foreach (XmlNode node in Nodes)
                {
                    foreach (PropertyModel prop in ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (prop.Name == node.Name)
                        {
                            // IntegerUpDown.Value is int?, so .Value throws
                            // InvalidOperationException if the input holds no number when this
                            // runs.
                            prop.TreeSlider = Parent.TreeUpDownInt.Value.Value;
                            break;
                        }
                    }
                }

                SelectAllClick = false;

                Parent.Description.Foreground = Brushes.Black;
            }
        }
        #endregion

        /// <summary>
        /// Walks the visual tree under obj depth-first. It clears the Content of every
        /// ContentControl and the Items of every ItemsControl it meets, then recurses into that
        /// child.
        /// </summary>
        public void ClearAllControls(DependencyObject obj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child is ContentControl)
                {
                    ((ContentControl)child).Content = null;
                }
                else if (child is ItemsControl)
                {
                    ((ItemsControl)child).Items.Clear();
                }

                ClearAllControls(child);
            }
        }

        /// <summary>
        /// Rebuilds every tab from /IC/Modules/PopUpSettings, so it can run again after the
        /// document changes. Each child node becomes one tab, either with its own layout or copied
        /// from another tab with text substitutions. Tree-backed settings go to the model's
        /// Handle*_PopUp methods, which place them in the block's SettingsGrid.
        /// </summary>
        public void GeneratePopUp()
        {
            #region Setup
            XmlNode PopUpNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings");

            // For an IC without a PopUpSettings section, the existing tabs and popup_loaded are
            // left unchanged.
            if (PopUpNode == null)
            {
                return;
            }

            // Clearing both the tabs and the model's SelectAllControls before rebuilding keeps
            // group keys from pointing at controls of the previous build.
            PopUpTabControl.Items.Clear();
            TreeSettingsModel.treeModel.SelectAllControls.Clear();
            #endregion

            // Iterate through necessary TabItems
            foreach (XmlNode node in PopUpNode.ChildNodes)
            {
                // With CopyPrevious, a tab reuses another tab's layout and rewrites its headers,
                // paths and names. Each Find text is replaced with the Replace text at the same
                // index.
                bool CopyPreviousIsValid = false;
                XmlNode TabToCopy;

                string replaceMe = "";
                string replaceWith = "";

                if (node.Attributes["CopyPrevious"]?.Value != null)
                {
                    CopyPreviousIsValid = true;

                    if (node.Attributes["Find"] != null)
                    {
                        replaceMe = node.Attributes["Find"].Value;
                    }
                    else if (!popup_loaded)
                    {
                        XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: node.Attributes["Header"]?.Value ?? node.Name,
                        customMessage: $"'Find' attribute undefined. Must be defined if 'CopyPrevious' exists.");
                    }

                    if (node.Attributes["Replace"] != null)
                    {
                        replaceWith = node.Attributes["Replace"].Value;
                    }
                    else if (!popup_loaded)
                    {
                        XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: node.Attributes["Header"]?.Value ?? node.Name,
                        customMessage: $"'Replace' attribute undefined. Must be defined if 'CopyPrevious' exists.");
                    }

                    // The CopyPrevious value is appended to /IC/Modules/PopUpSettings/ as an
                    // XPath, so it can name any sibling tab node.
                    TabToCopy = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode($"/IC/Modules/PopUpSettings/{node.Attributes["CopyPrevious"].Value}");

                    if (!popup_loaded && TabToCopy == null)
                    {
                        XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: node.Attributes["Header"]?.Value ?? node.Name,
                        customMessage: $"'CopyPrevious' attribute value of '{node.Attributes["CopyPrevious"].Value}' can not be found. Must point to a valid node under PopUpSettings.");
                    }

                    // A copy whose source cannot be found produces no tab at all.
                    if (TabToCopy == null)
                    {
                        continue;
                    }
                }
                else
                {
                    // Without CopyPrevious, the tab's own node supplies the layout and no text is
                    // replaced.
                    TabToCopy = node;
                }

                #region Initializing and Adding TabItem to the TabControl
                TabItem NewTabItem = new TabItem();

                ScrollViewer CurrentItem = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                };

                // Engineering tabs follow the model's EngineeringButtonVisibility and deselect
                // themselves when hidden.
                if (node.Attributes["Tag"]?.Value.ToLower() == "engineering")
                {
                    BindData(TreeSettingsModel.treeModel, NewTabItem, "EngineeringButtonVisibility", VisibilityProperty);
                    NewTabItem.IsVisibleChanged += NewTabItem_IsVisibleChanged;
                }
                #endregion

                Grid TabGrid;
                #region Headers

                // This error is not gated on popup_loaded, so it is logged on every build rather
                // than only the first.
                if (TabToCopy.Attributes["Header"] == null)
                {
                    XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: TabToCopy.Name,
                    customMessage: $"'Header' attribute undefined.");
                    NewTabItem.Header = "<EMPTY>";
                }
                else
                {
                    if (!CopyPreviousIsValid)
                    {
                        NewTabItem.Header = TabToCopy.Attributes["Header"].Value;
                    }
                    else if (replaceMe.Contains(','))
                    {
                        int i = 0;
                        string ReplacementHeader = TabToCopy.Attributes["Header"].Value;
                        // Find and Replace lists pair by position and are applied in order, each
                        // replacement seeing the results of the earlier ones. A header "Ch0 A"
                        // with Find "0,A" and Replace "1,B" becomes "Ch1 B".
                        foreach (string str in replaceMe.Split(','))
                        {
                            ReplacementHeader = ReplacementHeader.Replace(str, replaceWith.Split(',')[i]);

                            i++;
                        }

                        NewTabItem.Header = ReplacementHeader;
                    }
                    else
                    {
                        // With a single Find value every occurrence is replaced, so "Channel 0"
                        // with Find "0" and Replace "1" gives "Channel 1".
                        NewTabItem.Header = TabToCopy.Attributes["Header"].Value.Replace(replaceMe, replaceWith);
                    }
                }

                // Each tab header gets a fixed width of 150.
                NewTabItem.Width = 150;

                // The tab is added before its content is built; the rest of this iteration fills
                // it in place.
                PopUpTabControl.Items.Add(NewTabItem);
                #endregion

                // Create a TabGrid and add it to the TabItem
                TabGrid = new Grid();
                CurrentItem.Content = TabGrid;
                NewTabItem.Content = CurrentItem;

                #region Rows and Columns of TabGrid
                // Rows and Columns are child elements of the source tab node, and each of their
                // children defines one row or column of the tab grid.
                foreach (XmlNode rownode in TabToCopy.SelectSingleNode("Rows").ChildNodes)
                {
                    if (rownode.Attributes["Height"] != null)
                    {
                        // A height ending in '*' is a star size, so "2*" gives a star weight of 2.
                        // A plain number such as "40" is pixels, and a missing Height gives 1*.
                        // Values parse with the invariant culture, so "1.5" reads the same under
                        // any locale.
                        if (rownode.Attributes["Height"].Value.Contains('*'))
                        {
                            TabGrid.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(
                                double.Parse(rownode.Attributes["Height"].Value.Split('*')[0], System.Globalization.CultureInfo.InvariantCulture),
                                GridUnitType.Star)
                            });
                        }
                        else
                        {
                            TabGrid.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(
                                double.Parse(rownode.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture),
                                GridUnitType.Pixel)
                            });
                        }
                    }
                    else
                    {
                        TabGrid.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        });
                    }
                }

                // Column widths follow the same rules as row heights.
                foreach (XmlNode columnNode in TabToCopy.SelectSingleNode("Columns").ChildNodes)
                {
                    if (columnNode.Attributes["Width"] != null)
                    {
                        if (columnNode.Attributes["Width"].Value.Contains('*'))
                        {
                            TabGrid.ColumnDefinitions.Add(new ColumnDefinition
                            {
                                Width = new GridLength(
                                double.Parse(columnNode.Attributes["Width"].Value.Split('*')[0], System.Globalization.CultureInfo.InvariantCulture),
                                GridUnitType.Star)
                            });
                        }
                        else
                        {
                            TabGrid.ColumnDefinitions.Add(new ColumnDefinition
                            {
                                Width = new GridLength(
                                double.Parse(columnNode.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture),
                                GridUnitType.Pixel)
                            });
                        }
                    }
                    else
                    {
                        TabGrid.ColumnDefinitions.Add(new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                    }
                }
                #endregion

                // Main Element that holds all blocks
                foreach (XmlNode block in TabToCopy.SelectSingleNode("Blocks").ChildNodes)
                {
                    // Each block becomes a BlockView placed in the tab grid; the block's settings
                    // are added to its SettingsGrid.
                    BlockView CurrentBlock = new BlockView();

                    #region Header and Block Setup
                    // When the tab is a copy, the block header is rewritten with Find/Replace in
                    // the same way as the tab header.
                    if (block.Attributes["Header"] != null)
                    {
                        if (!CopyPreviousIsValid)
                            CurrentBlock.Header.Text = block.Attributes["Header"].Value;
                        else if (replaceMe.Contains(','))
                        {
                            int i = 0;
                            string ReplacementHeader = block.Attributes["Header"].Value;
                            foreach (string str in replaceMe.Split(','))
                            {
                                ReplacementHeader = ReplacementHeader.Replace(str, replaceWith.Split(',')[i]);

                                i++;
                            }

                            CurrentBlock.Header.Text = ReplacementHeader;
                        }
                        else
                        {
                            CurrentBlock.Header.Text = block.Attributes["Header"].Value.Replace(replaceMe, replaceWith);
                        }
                        CurrentBlock.ToolTip = block.Attributes["HeaderTooltip"]?.Value;

                        // A HorizontalAlignment of "center" centres the block header; the same
                        // attribute with left, right or stretch is applied to SettingsGrid further
                        // down.
                        if (block.Attributes["HorizontalAlignment"]?.Value.ToLower() == "center")
                        {
                            CurrentBlock.Header.HorizontalAlignment = HorizontalAlignment.Center;
                        }
                    }
                    else
                    {
                        // Without a header, the BlockView's first row definition is removed, so
                        // the rows after it move up one index.
                        CurrentBlock.BlockGrid.RowDefinitions.RemoveAt(0);
                    }

                    // A Text attribute makes a wrapped TextBlock the block's content.
                    if (block.Attributes["Text"] != null)
                    {
                        TextBlock BlockTextBlock = new TextBlock
                        {
                            Text = block.Attributes["Text"].Value,
                            TextWrapping = TextWrapping.Wrap
                        };

                        CurrentBlock.Content = BlockTextBlock;
                    }
                    else if (block.ChildNodes.Count == 0)
                    {
                        // A block with neither text nor children drops its second row definition.
                        // The empty catch ignores the exception RemoveAt throws when that row does
                        // not exist.
                        try
                        {
                            CurrentBlock.BlockGrid.RowDefinitions.RemoveAt(1);
                        }
                        catch
                        {
                        }
                    }

                    // Grid placement defaults to row 0 and column 0, spanning one row and one
                    // column. The attribute names are spelled Rowspan and Columnspan.
                    CurrentBlock.SetValue(Grid.RowProperty, int.Parse(block.Attributes["Row"]?.Value ?? "0"));
                    CurrentBlock.SetValue(Grid.ColumnProperty, int.Parse(block.Attributes["Column"]?.Value ?? "0"));
                    CurrentBlock.SetValue(Grid.RowSpanProperty, int.Parse(block.Attributes["Rowspan"]?.Value ?? "1"));
                    CurrentBlock.SetValue(Grid.ColumnSpanProperty, int.Parse(block.Attributes["Columnspan"]?.Value ?? "1"));

                    // Alignment values other than those listed leave SettingsGrid at its default.
                    if (block.Attributes["HorizontalAlignment"] != null)
                    {
                        if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "left")
                        {
                            CurrentBlock.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "right")
                        {
                            CurrentBlock.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                        else if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "stretch")
                        {
                            CurrentBlock.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                        }
                    }

                    if (block.Attributes["VerticalAlignment"] != null)
                    {
                        if (block.Attributes["VerticalAlignment"].Value.ToLower() == "top")
                        {
                            CurrentBlock.SettingsGrid.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if (block.Attributes["VerticalAlignment"].Value.ToLower() == "bottom")
                        {
                            CurrentBlock.SettingsGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        else if (block.Attributes["VerticalAlignment"].Value.ToLower() == "stretch")
                        {
                            CurrentBlock.SettingsGrid.VerticalAlignment = VerticalAlignment.Stretch;
                        }
                    }
                    #endregion

                    // Go through all Settings to add to the block's grid
                    bool SettingOrientationIsHorizontal = true;
                    // SettingOrientation "horizontal" adds one column per child node, each
                    // Auto-sized except the last, which takes the remaining width; three children
                    // give Auto, Auto, 1*. Otherwise the same is done with rows. Without the
                    // attribute, no rows or columns are added.
                    if (block.Attributes["SettingOrientation"] != null)
                    {
                        if (block.Attributes["SettingOrientation"].Value.ToLower() == "horizontal")
                        {
                            for (int i = 0; i < block.ChildNodes.Count; i++)
                            {
                                if (i < block.ChildNodes.Count - 1)
                                {
                                    CurrentBlock.SettingsGrid.ColumnDefinitions.Add(new ColumnDefinition
                                    {
                                        Width = GridLength.Auto
                                    });
                                }
                                else
                                {
                                    CurrentBlock.SettingsGrid.ColumnDefinitions.Add(new ColumnDefinition
                                    {
                                        Width = new GridLength(1, GridUnitType.Star)
                                    });
                                }
                            }

                            // For the column layout, the flag handed to the Handle*_PopUp methods
                            // is false. For the row layout, and for blocks without the attribute,
                            // it stays true.
                            SettingOrientationIsHorizontal = false;
                        }
                        else if (block.Attributes["SettingOrientation"].Value.ToLower() == "vertical" || SettingOrientationIsHorizontal)
                        {
                            for (int i = 0; i < block.ChildNodes.Count; i++)
                            {
                                if (i < block.ChildNodes.Count - 1)
                                {
                                    CurrentBlock.SettingsGrid.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = GridLength.Auto
                                    });
                                }
                                else
                                {
                                    CurrentBlock.SettingsGrid.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(1, GridUnitType.Star)
                                    });
                                }
                            }

                            SettingOrientationIsHorizontal = true;
                        }
                    }

                    // Ties the block's visibility to the model's EEPROM state. If both Hide
                    // attributes are true, the second SetBinding replaces the first on the same
                    // Visibility property.
                    if ((block.Attributes["HideIfEEPROMPresent"]?.Value.ToLower() ?? "false") == "true")
                    {
                        BindData(TreeSettingsModel.treeModel, CurrentBlock, "HFileDemoButtonsVisibility", VisibilityProperty);
                    }

                    if ((block.Attributes["HideIfEEPROMNotPresent"]?.Value.ToLower() ?? "false") == "true")
                    {
                        BindData(TreeSettingsModel.treeModel, CurrentBlock, "EEPROMDemoButtonsVisibility", VisibilityProperty);
                    }

                    // Added to the tab grid before its settings are created, so the handlers work
                    // on a block that is already part of the tab.
                    TabGrid.Children.Add(CurrentBlock);

                    int childIndex = 0; // Radio buttons have special logic since they need the key

                    #region Go through each child and see what control to put in the slot
                    // Each child element is matched by its lower-cased name against setting,
                    // demobutton, customdialog and lookupslider. Any other name adds nothing.
                    foreach (XmlNode setting in block.ChildNodes)
                    {
                        if (setting.Name.ToLower() == "setting")
                        {
                            List<XmlNode> TreeNodes = new List<XmlNode>();
                            bool IsMultiProperty = false;

                            // A comma in Path makes a multi-property setting. Every listed tree
                            // node is resolved and all of them go to the handler in TreeNodes,
                            // while the first one supplies the Version and UIControl checks below.
                            if (setting.Attributes["Path"].Value.Contains(","))
                            {
                                bool FalsePath = false;

                                for (int i = 0; i < setting.Attributes["Path"].Value.Split(',').Count(); i++)
                                {
                                    TreeNodes.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + setting.Attributes["Path"].Value.Split(',')[i]));

                                    if (TreeNodes[i] == null)
                                    {
                                        if (!popup_loaded)
                                        {
                                            XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: NewTabItem.Header.ToString(),
                                            customMessage: $"Path of '{setting.Attributes["Path"].Value}' can not be found in tree.");

                                        }

                                        FalsePath = true;
                                    }
                                }

                                // Any unresolved path stops the handling of this block's remaining
                                // children, not just of this setting.
                                if (FalsePath)
                                {
                                    break;
                                }

                                IsMultiProperty = true;
                            }
                            else
                            {
                                TreeNodes.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + setting.Attributes["Path"].Value));
                                IsMultiProperty = false;
                            }

                            XmlNode TreeNode = TreeNodes[0];

                            string XPath;

                            // A single unresolved path likewise stops the rest of the block. On
                            // rebuilds it does so without logging.
                            if (TreeNode == null)
                            {
                                if (popup_loaded)
                                {
                                    break;
                                }
                                XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                customMessage: $"Path of '{setting.Attributes["Path"].Value}' can not be found in tree.");
                                break;
                            }

                            // For copied tabs the tree node is resolved again from the rewritten
                            // path. Path "CH0/GAIN" with Find "0" and Replace "1" looks up
                            // /IC/Modules/Tree/CH1/GAIN.
                            if (CopyPreviousIsValid)
                            {
                                XPath = "/IC/Modules/Tree/" + setting.Attributes["Path"].Value;
                                if (replaceMe.Contains(','))
                                {
                                    int i = 0;
                                    foreach (string str in replaceMe.Split(','))
                                    {
                                        XPath = XPath.Replace(str, replaceWith.Split(',')[i]);

                                        i++;
                                    }

                                    TreeNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode(XPath);
                                }
                                else
                                {
                                    XPath = "/IC/Modules/Tree/" + setting.Attributes["Path"].Value.Replace(replaceMe, replaceWith);
                                    TreeNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode(XPath);
                                }

                                if (TreeNode == null)
                                {
                                    // The prefix is removed only so the message shows the
                                    // tree-relative path.
                                    string XPathTemp = XPath.Replace("/IC/Modules/Tree/", "");
                                    if (popup_loaded)
                                    {
                                        break;
                                    }
                                    XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                    customMessage: $"Path of '{XPathTemp}' can not be found in tree.");
                                    break;
                                }
                            }

                            bool IsVersionMatch = true;
                            // Go through versions
                            if (TreeNode.Attributes["Version"] != null)
                            {
                                // Tree nodes with a Version attribute are checked against the
                                // device through the model.
                                IsVersionMatch = TreeSettingsModel.treeModel.IsVersionMatch(TreeNode);
                            }

                            // A mismatched setting is skipped without using a slot index, but only
                            // when a device version is known. With no device version, every
                            // setting is shown.
                            if (!IsVersionMatch && CommonModule.ICModel.CurrentIC.CurrentDeviceVersion != null)
                            {
                                continue;
                            }

                            // Add element based off of the class depending on control
                            switch (TreeNode.Attributes["UIControl"].Value.ToLower())
                            {
                                // UIControl is compared lower-cased. A value not listed here adds
                                // nothing and leaves childIndex unchanged, so the next setting
                                // takes its slot.
                                case "check":
                                    TreeSettingsModel.treeModel.HandleCheckBox_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "radio":
                                    TreeSettingsModel.treeModel.HandleRadio_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "combobox":
                                    TreeSettingsModel.treeModel.HandleComboBox_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "multibyteproperty_0_combobox_discrete":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_Combobox_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "slider":
                                    TreeSettingsModel.treeModel.HandleSlider_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "hexintinput":
                                    TreeSettingsModel.treeModel.HandleHexIntInput_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "multibyteproperty_0_hexintinput":
                                // Both spellings go to the same handler.
                                case "multibyteproperty_hexintinput":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_HexIntInput_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "multibyteproperty_0":
                                case "multibyteproperty":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                                case "sliderwithconversion":
                                    TreeSettingsModel.treeModel.HandleSliderWithConversion_PopUp(TreeNode, setting, node, TreeNodes, CurrentBlock, childIndex, SettingOrientationIsHorizontal, IsMultiProperty);
                                    childIndex++;
                                    break;
                            }
                        }

                        // H-File Demo Button
                        if (setting.Name.ToLower() == "demobutton")
                        {
                            // A demo button's text, size, image, file list and ATI option all come
                            // from this element's attributes.
                            DemoButton NewDemoButton = new DemoButton();

                            NewDemoButton.DemoButtonText.Text = setting.Attributes["ButtonText"]?.Value;
                            // FontSize defaults to 12. Like Width and Height, it is parsed with
                            // the invariant culture.
                            NewDemoButton.DemoButtonText.FontSize = double.Parse(setting.Attributes["FontSize"]?.Value ?? "12", System.Globalization.CultureInfo.InvariantCulture);

                            // If an image name is put in
                            if (setting.Attributes["ImageName"]?.Value != null)
                            {
                                try
                                {
                                    // The image path is XMLDataPath with ImageName appended
                                    // directly. If the image cannot be created, the attempted path
                                    // is shown as text in place of the picture.
                                    NewDemoButton.DemoButtonImage.Source = new BitmapImage(new Uri(CommonModule.ICModel.CurrentIC.XMLDataPath + setting.Attributes["ImageName"]?.Value));
                                    NewDemoButton.ImagePath.Visibility = Visibility.Collapsed;
                                }
                                catch
                                {
                                    NewDemoButton.ImagePath.Text = "Could not find " + CommonModule.ICModel.CurrentIC.XMLDataPath + setting.Attributes["ImageName"]?.Value;
                                    if (!popup_loaded)
                                    {
                                        XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                        customMessage: $"'DemoButton': 'ImageName' of '{setting.Attributes["ImageName"].Value}' can not be found in {CommonModule.ICModel.CurrentIC.XMLDataPath}.");
                                    }
                                }
                            }

                            // Set width and height of the button image if specified
                            if (setting.Attributes["Width"]?.Value != null)
                            {
                                NewDemoButton.DemoButton_Button.Width = double.Parse(setting.Attributes["Width"]?.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            if (setting.Attributes["Height"]?.Value != null)
                            {
                                NewDemoButton.DemoButton_Button.Height = double.Parse(setting.Attributes["Height"]?.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            #region HFile Post-A What to do when button is pressed
                            // ImportFrom accepts "EEPROM" or "HFile" in any case; when it is
                            // missing, the button loads H-files.
                            bool EEPROMImport = false;
                            if (setting.Attributes["ImportFrom"] != null)
                            {
                                if (setting.Attributes["ImportFrom"].Value.ToLower() == "eeprom")
                                {
                                    EEPROMImport = true;
                                    // EEPROM buttons are visible only as the model's
                                    // EEPROMDemoButtonsVisibility allows.
                                    BindData(TreeSettingsModel.treeModel, NewDemoButton, "EEPROMDemoButtonsVisibility", VisibilityProperty);
                                }
                                else if (setting.Attributes["ImportFrom"].Value.ToLower() != "hfile" && !popup_loaded)
                                {
                                    XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                    customMessage: $"'DemoButton': 'ImportFrom' value of '{setting.Attributes["ImportFrom"].Value}' is not valid. Can only be 'EEPROM' or 'HFile'.");
                                }
                            }

                            if (!EEPROMImport)
                            {
                                if ((setting.Attributes["HideIfEEPROMPresent"]?.Value.ToLower() ?? "false") == "true")
                                {
                                    BindData(TreeSettingsModel.treeModel, NewDemoButton, "HFileDemoButtonsVisibility", VisibilityProperty);
                                }

                                // Store button's H-File location in the button class
                                if (setting.Attributes["HFileName"] != null)
                                {
                                    // A single HFileName attribute takes precedence over an HFiles
                                    // list. Such a button stores no versions, and
                                    // ExecuteDemoButton loads its one file directly.
                                    NewDemoButton.HFilePaths.Add(setting.Attributes["HFileName"].Value);

                                    if (!popup_loaded && !File.Exists(CommonModule.ICModel.CurrentIC.XMLDataPath + setting.Attributes["HFileName"].Value))
                                    {
                                        XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                        customMessage: $"'DemoButton': 'HFileName' of '{setting.Attributes["HFileName"].Value}' can not be found in {CommonModule.ICModel.CurrentIC.XMLDataPath}.");
                                    }
                                }
                                else
                                {
                                    if (setting.SelectSingleNode("HFiles") != null)
                                    {
                                        // Each HFiles child adds a file and its Version, keeping
                                        // HFilePaths and HFilePathsVersions aligned by index for
                                        // the version matching in ExecuteDemoButton.
                                        foreach (XmlNode HFile in setting.SelectSingleNode("HFiles").ChildNodes)
                                        {
                                            NewDemoButton.HFilePaths.Add(HFile.Attributes["HFileName"].Value);

                                            if (!popup_loaded && !File.Exists(CommonModule.ICModel.CurrentIC.XMLDataPath + HFile.Attributes["HFileName"].Value))
                                            {
                                                XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                                customMessage: $"'DemoButton': 'HFileName' of '{HFile.Attributes["HFileName"].Value}' can not be found in {CommonModule.ICModel.CurrentIC.XMLDataPath}.");
                                            }

                                            NewDemoButton.HFilePathsVersions.Add(HFile.Attributes["Version"].Value);
                                        }
                                    }
                                    else
                                    {
                                        if (!popup_loaded)
                                        {
                                            XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                            customMessage: $"'DemoButton with 'ButtonText' of '{setting.Attributes["ButtonText"]?.Value}' has no H-files associated with it.");
                                        }
                                    }

                                }

                            }
                            else
                            {
                                // EEPROM buttons keep no file paths; ExecuteDemoButton branches on
                                // this flag.
                                NewDemoButton.IsEEPROMButton = true;
                            }

                            // Add Warning or Info depending if 'RedoATI' is true or false. Note: If it is false the H-File or the Data Set itself must internally to do an ATI

                            NewDemoButton.RedoATI = setting.Attributes["RedoATI"]?.Value ?? "false";

                            // A missing RedoATI is stored as "false" and logged as a warning; an
                            // explicit false is logged as info.
                            if (setting.Attributes["RedoATI"] == null)
                            {
                                if (!popup_loaded)
                                {
                                    XMLValidator.AddMessage("WARNING", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                    customMessage: $"'DemoButton with 'ButtonText' of '{setting.Attributes["ButtonText"]?.Value}' has no 'RedoATI' attribute so ATI will not be done after writing H-file.");
                                }
                            }
                            else if (setting.Attributes["RedoATI"].Value.ToLower() == "false" && !popup_loaded)
                            {
                                XMLValidator.AddMessage("INFO", windowName: "PopUpSettings", path: "", nodeText: setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(),
                                customMessage: $"'DemoButton with 'ButtonText' of '{setting.Attributes["ButtonText"]?.Value}' has 'RedoATI' attribute set to false, so ATI will not be done after writing H-file. It is recommended to set this to 'true' rather than to set the ATI bit in the H-file.");
                            }

                            // Every demo button uses the same click handler, which finds its
                            // DemoButton through the visual parents.
                            NewDemoButton.DemoButton_Button.Click += new RoutedEventHandler(DemoButton_Button_Click);
                            #endregion
                            CurrentBlock.SettingsGrid.Children.Add(NewDemoButton);
                            // IsEnabled follows TreeButtonEnabled, which the click handler turns
                            // off during a demo load, so no second demo can start meanwhile.
                            BindData(TreeSettingsModel.treeModel, NewDemoButton, "TreeButtonEnabled", IsEnabledProperty);
                        }

                        if (setting.Name.ToLower() == "customdialog")
                        {
                            if (setting.Attributes["Name"] != null)
                            {
                                // Name is matched lower-cased, and two different names select the
                                // phase-angle dialog.
                                switch (setting.Attributes["Name"].Value.ToLower())
                                {
                                    case "rxtxsettings":
                                        // MaxHeight 600 and MaxWidth 700 cap how large this dialog
                                        // can grow inside the block.
                                        CustomDialogs.RxTxSettings DisplayGrid = new CustomDialogs.RxTxSettings()
                                        {
                                            MaxHeight = 600,
                                            MaxWidth = 700
                                        };

                                        CurrentBlock.SettingsGrid.Children.Add(DisplayGrid);
                                        break;
                                    case "iqs7221d_phaseangle":
                                    case "phaseangle":

                                        // The second argument makes the validator report problems
                                        // only on the first build. An invalid dialog is left out
                                        // of the block.
                                        if (!XMLValidator.IsPhaseAngleDialogValid(setting, !popup_loaded))
                                        {
                                            break;
                                        }

                                        // A new phase-angle control is put on the model each time.
                                        // It must be stored there before SetupPhaseAngleDialog
                                        // runs, because that method configures and links whatever
                                        // control the model holds.
                                        TreeSettingsModel.treeModel.IQS7221CustomSettings = new IQS7221CustomPopUpSettings();
                                        CurrentBlock.SettingsGrid.Children.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                                        SetupPhaseAngleDialog();
                                        break;
                                    case "trackpadinputgrid":
                                        if (!XMLValidator.IsTrackpadInputGridValid(setting, !popup_loaded))
                                        {
                                            break;
                                        }
                                        CustomDialogs.TrackpadInputGrid TInputGrid = new CustomDialogs.TrackpadInputGrid();
                                        CurrentBlock.SettingsGrid.Children.Add(TInputGrid);
                                        break;
                                    default:
                                        if (!popup_loaded)
                                        {
                                            XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: NewTabItem.Header.ToString(),
                                            customMessage: $"'CustomDialog' with 'Name' attribute of '{setting.Attributes["Name"].Value}' is not a valid option.");
                                        }
                                        break;
                                }
                            }
                            else if (!popup_loaded)
                            {
                                XMLValidator.AddMessage("ERROR", windowName: "PopUpSettings", path: "", nodeText: NewTabItem.Header.ToString(),
                                        customMessage: $"'CustomDialog' has an undefined 'Name' attribute.");
                            }

                        }

                        #region Lookup Slider
                        // A lookup slider steps through named presets. Position 0 is the default
                        // option, and position k applies the value at index k-1 of every child
                        // path's Values list.
                        if (setting.Name.ToLower() == "lookupslider")
                        {
                            PopUpLookUpSlider lookUpSlider = new PopUpLookUpSlider();

                            // The option count comes from AmountOfOptions, else SliderMax, else
                            // Max. If none is present, int.Parse receives null and throws
                            // ArgumentNullException.
                            int amountOfOptions = int.Parse(setting.Attributes["AmountOfOptions"]?.Value ?? setting.Attributes["SliderMax"]?.Value ?? setting.Attributes["Max"]?.Value);
                            lookUpSlider.TreeSlider.Maximum = amountOfOptions;

                            string lookUpHeader = setting.Attributes["Name"]?.Value;

                            if (CopyPreviousIsValid && !string.IsNullOrEmpty(lookUpHeader))
                            {
                                if (replaceMe.Contains(','))
                                {
                                    int i = 0;
                                    foreach (string str in replaceMe.Split(','))
                                    {
                                        lookUpHeader = lookUpHeader.Replace(str, replaceWith.Split(',')[i]);

                                        i++;
                                    }
                                }
                                else
                                {
                                    lookUpHeader = lookUpHeader.Replace(replaceMe, replaceWith);
                                }
                            }

                            lookUpSlider.Header.Text = lookUpHeader;

                            // Option names are filled only when AmountOfOptions itself is given.
                            // AmountOfOptions 3 with OptionNames "Low,Mid,High" yields Default,
                            // Low, Mid, High for slider positions 0 to 3.
                            if (setting.Attributes["AmountOfOptions"]?.Value != null)
                            {
                                string lookUpDefaultOptionName = setting.Attributes["DefaultOptionName"]?.Value ?? "Default";
                                List<string> lookUpOptionNames = setting.Attributes["OptionNames"]?.Value.Split(',').ToList() ?? new List<string>();

                                if (CopyPreviousIsValid)
                                {
                                    if (replaceMe.Contains(','))
                                    {
                                        int i = 0;
                                        foreach (string str in replaceMe.Split(','))
                                        {
                                            lookUpDefaultOptionName = lookUpDefaultOptionName.Replace(str, replaceWith.Split(',')[i]);

                                            i++;
                                        }

                                        // Every option name gets the same paired replacements as
                                        // the default name.
                                        for (int j = 0; j < lookUpOptionNames.Count; j++)
                                        {
                                            i = 0;
                                            foreach (string str in replaceMe.Split(','))
                                            {
                                                lookUpOptionNames[j] = lookUpOptionNames[j].Replace(str, replaceWith.Split(',')[i]);

                                                i++;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        lookUpDefaultOptionName = lookUpDefaultOptionName.Replace(replaceMe, replaceWith);

                                        for (int j = 0; j < lookUpOptionNames.Count; j++)
                                        {
                                            lookUpOptionNames[j] = lookUpOptionNames[j].Replace(replaceMe, replaceWith);
                                        }
                                    }
                                }

                                lookUpSlider.OptionNames.Add(lookUpDefaultOptionName);
                                lookUpSlider.OptionNames.AddRange(lookUpOptionNames);
                            }

                            // For each path, add value
                            foreach (XmlNode Path in setting.ChildNodes)
                            {
                                // Each child gives a tree path, rewritten for copied tabs, and a
                                // comma-separated integer list. "0,5,10" maps options 1 to 3 to
                                // the values 0, 5 and 10 for that path.
                                string current = Path.Attributes["Path"].Value;

                                if (CopyPreviousIsValid)
                                {
                                    if (replaceMe.Contains(','))
                                    {
                                        int i = 0;
                                        foreach (string str in replaceMe.Split(','))
                                        {
                                            current = current.Replace(str, replaceWith.Split(',')[i]);

                                            i++;
                                        }
                                    }
                                    else
                                    {
                                        current = current.Replace(replaceMe, replaceWith);
                                    }
                                }

                                lookUpSlider.PathAndValues.Add(current, Path.Attributes["Values"].Value.Split(',').ToList().Select(int.Parse).ToList());
                            }

                            CurrentBlock.SettingsGrid.Children.Add(lookUpSlider);
                        }
                        #endregion
                    }
                    #endregion
                }

                // Trackpad selection checkbox
                if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS269A") || CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
                {
                    // When the device name contains either of the two identifiers, the tab element
                    // named Tab5 gets an extra view in row 3 (the fourth row) of the tab grid,
                    // spanning two columns.
                    if (node.Name == "Tab5")
                    {
                        IQS269ACapCalculationView TrackpadSelection = new IQS269ACapCalculationView();

                        TrackpadSelection.SetValue(Grid.RowProperty, 3);
                        TrackpadSelection.SetValue(Grid.ColumnSpanProperty, 2);

                        TabGrid.Children.Add(TrackpadSelection);
                    }
                }

            }

            // The same device check appends a final "Demo Settings" tab holding a fixed
            // demo-buttons control, enabled only while TreeButtonEnabled is true.
            if (CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS269A") || CommonModule.ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
            {
                IQS269ADemoButtons Buttons = new IQS269ADemoButtons();
                TabItem NewTabItem = new TabItem();
                NewTabItem.Header = "Demo Settings";

                PopUpTabControl.Items.Add(NewTabItem);

                Grid TabGrid = new Grid();
                NewTabItem.Content = TabGrid;
                TabGrid.Children.Add(Buttons);

                BindData(TreeSettingsModel.treeModel, Buttons, "TreeButtonEnabled", IsEnabledProperty);
            }

            #region Validating
            // The log window opens only on the first build, and only when the IC's collected
            // errors include an ERROR or ACTION entry. Warnings and info alone do not open it.
            if (!popup_loaded && CommonModule.ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
            {
                XMLValidator.LogWindow.Show();
            }
            #endregion

            // Set last, so every gated validation check above still runs during the first build.
            popup_loaded = true;
        }

        /// <summary>
        /// When a selected engineering tab collapses, setting SelectedIndex to -1 stops the
        /// TabControl from keeping the hidden tab selected.
        /// </summary>
        private void NewTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TabItem).IsSelected && (sender as TabItem).Visibility == Visibility.Collapsed)
            {
                ((sender as TabItem).Parent as TabControl).SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds the control's propToBindTo to the property named propToBind on Source, using
        /// default binding settings. The generated controls use it to follow the shared model's
        /// visibility and enabled flags.
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding binding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };

            control.SetBinding(propToBindTo, binding);
        }

        /// <summary>
        /// The read and write buttons hand off to shared command classes and change none of this
        /// view's state directly.
        /// </summary>
        private void ReadFromChipButton_Click(object sender, RoutedEventArgs e)
        {
            CommonModule.ReadButtonPress.ExecuteRead();

        }

        private void WriteChangesToChipButton_Click(object sender, RoutedEventArgs e)
        {
            CommonModule.WriteButtonPress.ExecuteWrite();

        }

        /// <summary>
        /// Reloads the IC XML from FileName and swaps it into CurrentIC, then rebuilds from it. If
        /// Load throws on a bad file, the old document stays in place. Since popup_loaded is
        /// already true, the gated validation messages are not repeated.
        /// </summary>
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument NewDoc = new XmlDocument();

            NewDoc.Load(CommonModule.ICModel.CurrentIC.FileName);
            CommonModule.ICModel.CurrentIC.ICDocument = NewDoc;


            // The pop-up is rebuilt before the tree is regenerated.
            GeneratePopUp();
            CommonModule.CreateTreeEventClass.GenerateTree();
        }

        /// <summary>
        /// Records the current value of each tree path of every lookup slider in this view into
        /// PrevPathAndValue. Sliders, multi-byte and hex inputs store TreeSlider, check boxes store
        /// 1 or 0, and radio groups store the selected index, or -1 when none is selected.
        /// </summary>
        private void CheckLookUpControls()
        {
            List<PopUpLookUpSlider> sliders = new List<PopUpLookUpSlider>();

            // Only the visual-tree search runs through the dispatcher, on the UI thread; the rest
            // of the method works on the returned list.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                sliders = CommonModule.CommonFunctions.FindVisualChildren<PopUpLookUpSlider>(this).ToList();
            });

            foreach (var slider in sliders)
            {
                foreach (var Path in slider.PathAndValues)
                {
                    XmlNode CurrentNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + Path.Key);

                    if (CurrentNode == null)
                    {
                        // A lookup path missing from the tree throws, and the remaining sliders
                        // are not processed.
                        throw new Exception($"Error with LookUpSlider: Path = {Path.Key} can not be found");
                    }

                    foreach (PropertyModel prop in ByteDictionary.GetByte(CurrentNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (prop.Name == CurrentNode.Name)
                        {
                            // Other TypeOfControl values leave PrevPathAndValue unchanged for that
                            // path.
                            switch (prop.TypeOfControl)
                            {
                                case "TreeSlider":
                                    slider.PrevPathAndValue[Path.Key] = prop.TreeSlider;
                                    break;
                                case "MultiByteProperty_0":
                                    slider.PrevPathAndValue[Path.Key] = prop.TreeSlider;
                                    break;
                                case "TreeCheck":
                                    if (prop.TreeCheck)
                                    {
                                        slider.PrevPathAndValue[Path.Key] = 1;
                                    }
                                    else
                                    {
                                        slider.PrevPathAndValue[Path.Key] = 0;
                                    }
                                    break;
                                case "TreeHexIntInput":
                                    slider.PrevPathAndValue[Path.Key] = prop.TreeSlider;
                                    break;
                                case "TreeRadio":
                                    if (prop.TreeRadioOptions.Contains(true))
                                    {
                                        slider.PrevPathAndValue[Path.Key] = prop.TreeRadioOptions.IndexOf(true);
                                    }
                                    else
                                    {
                                        slider.PrevPathAndValue[Path.Key] = -1;
                                    }
                                    break;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a tree-relative path, then searches the properties of the byte at the parent's
        /// Address for one with the node's element name. Returns null if none matches.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(string node)
        {
            XmlNode CurrentNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);

            foreach (PropertyModel prop in ByteDictionary.GetByte(CurrentNode.ParentNode.Attributes["Address"].Value).Properties)
            {
                if (prop.Name == CurrentNode.Name)
                {
                    return prop;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves each lookup slider to the first option whose values all match the model. The first
        /// path seeds the candidate indices whose value equals the current property, and each later
        /// path removes candidates that disagree. The slider goes to the first remaining index plus
        /// one, or to 0, the default option, when none remain.
        /// </summary>
        public void UpdateLookUpSliderAfterRead()
        {
            List<PopUpLookUpSlider> sliders = new List<PopUpLookUpSlider>();

            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                sliders = CommonModule.CommonFunctions.FindVisualChildren<PopUpLookUpSlider>(this).ToList();
            });

            foreach (var slider in sliders)
            {
                List<int> indicesthataretrue = new List<int>();
                // Separates the first path, which fills the candidate list, from later ones, which
                // only filter it. If seeding finds no candidates, the list stays empty and the
                // slider goes to 0.
                bool candidatesSeeded = false;

                // With paths A [0,1,2] and B [5,5,7] and current values A=1, B=5, A seeds {1}, B
                // keeps 1, and the slider goes to 2. With B=7 no candidate remains and the slider
                // goes to 0.
                foreach (var Path in slider.PathAndValues)
                {
                    XmlNode CurrentNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + Path.Key);

                    if (CurrentNode == null)
                    {
                        throw new Exception($"Error with LookUpSlider: Path = {Path.Key} can not be found");
                    }

                    foreach (PropertyModel prop in ByteDictionary.GetByte(CurrentNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (prop.Name == CurrentNode.Name)
                        {
                            if (candidatesSeeded)
                            {
                                // Iterates over a copy because candidates are removed from the
                                // list inside the loop.
                                foreach (var index in indicesthataretrue.ToList())
                                {
                                    switch (prop.TypeOfControl)
                                    {
                                        case "TreeSlider":
                                            if (Path.Value[index] != prop.TreeSlider)
                                            {
                                                indicesthataretrue.Remove(index);
                                            }
                                            break;
                                        case "MultiByteProperty_0":
                                            if (Path.Value[index] != prop.TreeSlider)
                                            {
                                                indicesthataretrue.Remove(index);
                                            }
                                            break;
                                        case "TreeCheck":
                                            // Removes the option if its stored value disagrees
                                            // with the current check-box state.
                                            if (prop.TreeCheck && Path.Value[index] != 1)
                                            {
                                                indicesthataretrue.Remove(index);
                                            }
                                            else if (!prop.TreeCheck && Path.Value[index] == 1)
                                            {
                                                indicesthataretrue.Remove(index);
                                            }
                                            break;
                                        case "TreeHexIntInput":
                                            if (Path.Value[index] != prop.TreeSlider)
                                            {
                                                indicesthataretrue.Remove(index);
                                            }
                                            break;
                                        case "TreeRadio":
                                            // A radio group with nothing selected has
                                            // IndexOf(true) equal to -1, so only a stored -1
                                            // matches it.
                                            if (Path.Value[index] != prop.TreeRadioOptions.IndexOf(true))
                                                indicesthataretrue.Remove(index);
                                            break;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                candidatesSeeded = true;
                                int CurrentIndex = 0;
                                foreach (var value in Path.Value)
                                {
                                    switch (prop.TypeOfControl)
                                    {
                                        case "TreeSlider":
                                            if (prop.TreeSlider == value)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            break;
                                        case "MultiByteProperty_0":
                                            if (prop.TreeSlider == value)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            break;
                                        case "TreeCheck":
                                            if (prop.TreeCheck && value == 1)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            else if (!prop.TreeCheck && value == 0)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            break;
                                        case "TreeHexIntInput":
                                            if (prop.TreeSlider == value)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            break;
                                        case "TreeRadio":
                                            if (prop.TreeRadioOptions.IndexOf(true) == value)
                                            {
                                                indicesthataretrue.Add(CurrentIndex);
                                            }
                                            break;
                                    }

                                    // CurrentIndex is the position in the Values list, which is
                                    // the option number minus one.
                                    CurrentIndex++;
                                }
                                break;
                            }
                        }
                    }
                }

                // The slider value is set through the dispatcher because this handler may run off
                // the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (indicesthataretrue.Count > 0)
                    {
                        slider.TreeSlider.Value = indicesthataretrue[0] + 1;
                    }
                    else
                    {
                        slider.TreeSlider.Value = 0;
                    }
                }));
            }
        }

        /// <summary>
        /// Configures the model's phase-angle control from the first CustomDialog anywhere in the
        /// document named with either phase-angle name. It sets the sine and cosine tree nodes,
        /// Tolerance and ScalingFactor, then sets UpdateOtherProperties on both matching
        /// PropertyModels and adds the control to their PropertiesToUpdate. The control must
        /// already be stored on the model.
        /// </summary>
        public void SetupPhaseAngleDialog()
        {
            var PhaseAngleNodes = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("//CustomDialog[@Name='PhaseAngle' or @Name='IQS7221D_PhaseAngle']");

            // Without such a dialog element, the control keeps the values it was created with.
            if (PhaseAngleNodes == null)
            {
                return;
            }

            TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + (PhaseAngleNodes.Attributes["SinValuePath"]?.Value ?? "HALL_WHEEL_SETTINGS/PHASE_SINE_0/PHASE_SINE"));
            TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + (PhaseAngleNodes.Attributes["CosValuePath"]?.Value ?? "HALL_WHEEL_SETTINGS/PHASE_COSE_0/PHASE_COSE"));
            TreeSettingsModel.treeModel.IQS7221CustomSettings.Tolerance = double.Parse(PhaseAngleNodes.Attributes["Tolerance"]?.Value ?? "1");
            // Parsed as base 16, which also accepts a 0x prefix: "0x10000" is 65536, and "100"
            // would be 256.
            TreeSettingsModel.treeModel.IQS7221CustomSettings.ScalingFactor = Convert.ToInt32(PhaseAngleNodes.Attributes["ScalingFactor"]?.Value ?? "0x10000", 16);

            // Iterates over a ToList snapshot, and links only the first property whose name
            // matches the sine node.
            foreach (PropertyModel prop in ByteDictionary.GetByte(TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
            {
                if (prop.Name == TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode.Name)
                {
                    prop.UpdateOtherProperties = true;
                    prop.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                    break;
                }
            }

            // Same linking for the cosine property.
            foreach (PropertyModel prop in ByteDictionary.GetByte(TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
            {
                if (prop.Name == TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode.Name)
                {
                    prop.UpdateOtherProperties = true;
                    prop.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                    break;
                }
            }
        }
    }
}
