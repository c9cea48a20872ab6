/*
 * Builds the tabbed pop-up settings panel from the PopUpSettings section of the current IC's XML
 * document and handles the events of the controls it creates. GeneratePopUp walks each tab node,
 * lays out a Grid from its Rows, Columns and Blocks, and passes each Setting to a
 * TreeSettingsModel.treeModel Handle*_PopUp method chosen by the tree node's UIControl attribute;
 * demo buttons, custom dialogs and look-up sliders and combo boxes are built here instead. The
 * shared and linked control handlers keep a shared control and its per-property controls in step
 * through the DontUpdate and SelectAllClick flags, writing values into PropertyModel objects found
 * through ByteDictionary. Demo buttons decode an H-file or import from EEPROM, can then set ATI
 * bits over I2C, and read the settings back. Prism events trigger regeneration and the look-up
 * controls' snapshot and read-back matching, which collect their controls on the UI dispatcher.
 */
using CommonModule;
using CommonModule.XMLErrorMessages;
using MahApps.Metro.Controls;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Xceed.Wpf.Toolkit;


namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpSettingsView.xaml
    /// </summary>
    public partial class PopUpSettingsView : UserControl
    {

        /// <summary>
        /// Static command shared by every instance; each constructed view adds a Ctrl+E key gesture
        /// to it.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new();
        /// <summary>
        /// Set while a linked control's handler zeroes the shared control, so the shared handler
        /// raised by that assignment does not write 0 into every linked property.
        /// </summary>
        bool DontUpdate;
        /// <summary>
        /// Set while a shared control writes its value into all of its properties; the linked
        /// handlers test it and leave the shared control's header colour and value alone during
        /// that write.
        /// </summary>
        bool SelectAllClick;
        Dictionary<string, Control> SelectAllControls = new();
        /// <summary>
        /// False until GeneratePopUp finishes once. While it is false, XML problems are reported to
        /// XMLValidator; later regenerations build the same controls silently, and the Loaded
        /// handler no longer rebuilds.
        /// </summary>
        public bool popup_loaded = false;
        public PopUpSettingsView()
        {

            this.InitializeComponent();
            // The view binds to the single shared tree model, so XAML bindings and the BindData
            // calls below read the same object.
            DataContext = TreeSettingsModel.treeModel;
            // The three Prism subscriptions let other code ask this view to rebuild its tabs,
            // snapshot the look-up controls' current values, or match them against freshly read
            // values. Subscribe without a thread option runs each handler on the publisher's
            // thread, which is why the look-up handlers collect their controls through the
            // dispatcher.
            EventAg.PopUpEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(GeneratePopUp);
            EventAg.LookUpPopUpEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(CheckLookUpControls);
            EventAg.LookUpReadBackEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(UpdateLookUpControlsAfterRead);
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
        }

        private void PopUpTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the tabs only if nothing has built them yet. If PopUpSettings was missing,
            // popup_loaded stays false and every later Loaded tries again.
            if(popup_loaded == false)
            {
                GeneratePopUp();
            }
        }

        private async void DemoButton_Button_Click(object sender, RoutedEventArgs e)
        {
            MessageClass.PublishMessage("Demo loading...", Brushes.Green);
            // Every control bound to TreeButtonEnabled greys out, including all demo buttons (see
            // BindData in GeneratePopUp), so a second demo cannot start while this one runs.
            TreeSettingsModel.treeModel.TreeButtonEnabled = false;
            // Awaiting the short delay hands control back to the dispatcher, so the status message
            // and disabled buttons render before the decode work starts.
            await Task.Delay(100);

            // Walks up from the inner Button to its Grid and then to the DemoButton. This relies
            // on the DemoButton layout keeping exactly that nesting; otherwise a cast gives null
            // and ExecuteDemoButton fails on its first access.
            DemoButton clickedButton = (((sender as Button).Parent as Grid).Parent as DemoButton);

            await ExecuteDemoButton(clickedButton);

            // Reached whenever ExecuteDemoButton returns, including its early returns for a
            // missing file or no matching version.
            TreeSettingsModel.treeModel.TreeButtonEnabled = true;
        }
        /// <summary>
        /// An EEPROM button imports from EEPROM. Otherwise one H-file under XMLDataPath is decoded,
        /// chosen by device version when several are listed. When RedoATI is exactly "true", the
        /// ATI command bits are then set on the device and all settings are read back. The test is
        /// case-sensitive, so "True" skips the ATI step.
        /// </summary>
        public async Task ExecuteDemoButton(DemoButton ClickedButton)
        {
            if (ClickedButton.IsEEPROMButton == false)
            {
                // A single HFileName is used whatever the device version. Lists go through the
                // version matching below, and so does a count of 0, where the empty version list
                // ends in the "no H-file" message.
                if (ClickedButton.HFilePaths.Count == 1)
                {
                    if (File.Exists(ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0]))
                    {
                        // The third DecodeHFile argument is false when ATI will be redone here and
                        // true otherwise; the version branch below uses the same pairing.
                        if (ClickedButton.RedoATI == "true")
                        {
                            await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], false, false);
                        }
                        else
                        {
                            await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], false, true);
                        }
                    }
                    else
                    {
                        // Dispatcher.Invoke shows the Xceed message box on the UI thread and waits
                        // for it to close before the failure status is published. Returning here
                        // also skips the ATI step.
                        Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() => { return Xceed.Wpf.Toolkit.MessageBox.Show("Could not find " + ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[0], "Could not find file", MessageBoxButton.OK, MessageBoxImage.Error); }));
                        MessageClass.PublishMessage("Demo loading failed", Brushes.Red);
                        return;

                    }
                }
                else
                {
                    bool Match = true;
                    bool Done = false;
                    // Each HFilePathsVersions entry is a colon-separated version compared part by
                    // part with CurrentDeviceVersion, and entry j pairs with HFilePaths[j].
                    // Example: entry "1:3" matches a device version starting 1, 3, because only as
                    // many parts as the entry holds are compared. Every matching entry is decoded
                    // in order, not just the first. A non-numeric part makes int.Parse throw.
                    for (int j = 0; j < ClickedButton.HFilePathsVersions.Count; j++)
                    {
                        for (int i = 0; i < ClickedButton.HFilePathsVersions[j].Split(':').Length; i++)
                        {
                            if (int.Parse(ClickedButton.HFilePathsVersions[j].Split(':')[i]) != ICModel.CurrentIC.CurrentDeviceVersion[i])
                            {
                                Match = false;
                                break;
                            }
                        }

                        // The Count check keeps j inside HFilePaths when fewer paths than versions
                        // are listed. Such a version matches but loads nothing, and if no other
                        // entry loads, Done stays false.
                        if (Match && ClickedButton.HFilePaths.Count >= (j + 1))
                        {
                            if (ClickedButton.RedoATI == "true")
                            {
                                await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[j], false, false);
                            }
                            else
                            {
                                await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.XMLDataPath + ClickedButton.HFilePaths[j], false, true);
                            }
                            Done = true;
                        }
                        // Reset for the next entry, because a mismatch above left it false.
                        Match = true;
                    }

                    // No entry matched the device version, so nothing was loaded and the ATI step
                    // is skipped too.
                    if (!Done)
                    {
                        MessageClass.PublishMessage("No H-File is attached to this version of the IC", Brushes.Red);
                        return;
                    }
                }
            }
            else
            {
                // EEPROM buttons skip all file lookup; the RedoATI step below still applies to
                // them.
                ImportFromEEPROMClass.ImportFromEEPROM();
            }

            // Becomes true once any ATI bit has been written. Only then are the delay and the full
            // read performed.
            bool IsATIDone = false;
            if (ClickedButton.RedoATI == "true") //Automatically finishes half done ATI
            {
                // A short pause after loading, before the ATI registers are read from the device.
                await Task.Delay(100);
                // Scans the Buttons module for every node whose name contains "aticommand" in any
                // case; /IC/Modules/Buttons must exist or this line throws. A MultiAction node
                // contributes each of its children as a separate bit write; any other node is
                // itself the single write.
                foreach (XmlNode xmlnode in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons").ChildNodes)
                {
                    if (xmlnode.Name.ToLower().Contains("aticommand"))
                    {
                        List<XmlNode> Nodes = new List<XmlNode>();
                        if (xmlnode.Attributes["Action"].Value == "MultiAction")
                        {
                            foreach (XmlNode childNode in xmlnode.ChildNodes)
                            {
                                Nodes.Add(childNode);
                            }
                        }
                        else
                        {
                            Nodes.Add(xmlnode);
                        }

                        // All ATI reads and writes go through the device wrapper stored under key
                        // 1 in the device dictionary.
                        BackEnd.DeviceWrapper dev = BackEnd.DeviceDictionary.GetDevDict(1);
                        foreach (XmlNode node in Nodes)
                        {
                            int bitindex = Int32.Parse(node.Attributes["BitIndex"].Value);
                            // Address is either "0x<hex>" or "0x<hex>_<n>", where n is the number
                            // of bytes to read beyond the first. Example: "0x12_1" gives addvalue
                            // "12" and addlength 1, so two bytes are read; "0x12" gives addlength
                            // 0 and a single byte.
                            int addlength = Int32.Parse(node.Attributes["Address"].Value.Contains("_") ? node.Attributes["Address"].Value.Split('_')[1] : "0");
                            string addvalue = node.Attributes["Address"].Value.Contains("_") ? node.Attributes["Address"].Value.Split('_')[0].Split('x')[1] : node.Attributes["Address"].Value.Split('x')[1];

                            byte[] x = dev.I2CRead(addvalue, addlength + 1);
                            // The reply is rejected when the status byte at index 1 reports an I2C
                            // error, or when the reply is only four bytes long and so carries no
                            // data bytes. The break abandons the remaining writes of this ATI
                            // node.
                            if (x[1] == (byte)BackEnd.CT210_constants.REPLY_STATUS.I2C_ERROR || x.Count() == 4)
                            {
                                MessageClass.PublishMessage("ATI could not be done", Brushes.Red);
                                break;
                            }
                            List<byte> Hey = new List<byte>();
                            // Data bytes start at index 4, so the bit goes into the last byte
                            // read. With addlength 1 the data is x[4] and x[5]: BitIndex is set in
                            // x[5], and both bytes are written back, so x[4] keeps the value just
                            // read.
                            x[4 + addlength] = CommonFunctions.SetBit(x[4 + addlength], bitindex);

                            for (int i = 4; i <= (4 + addlength); i++)
                            {
                                Hey.Add(x[i]);
                            }
                            dev.CommsWrite(addvalue, Hey.ToArray());
                            IsATIDone = true;
                        }
                    }
                }
                if (IsATIDone)
                {
                    MessageClass.PublishMessage("ATI Done", Brushes.Green);
                    // The wait before the read-back comes from the optional EngineeringSettings
                    // attribute DelayBetweenATIandReadAll_ms. It is 500 ms when the node or the
                    // attribute is absent, and the value must be an integer.
                    await Task.Delay(Int32.Parse(((ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings")?.Attributes["DelayBetweenATIandReadAll_ms"]?.Value) ?? "500")));
                    await TreeSettingsModel.treeModel.Read();
                }
                // Re-enables only on the RedoATI path; the click handler re-enables as well once
                // this method returns.
                TreeSettingsModel.treeModel.TreeButtonEnabled = true;
            }
        }

        /// <summary>
        /// Runs when the user changes a per-property (linked) slider. It turns the header of the
        /// shared slider registered under KeyToUpdate in the model's SelectAllControls red and sets
        /// that slider to 0, showing that the properties no longer share one value.
        /// </summary>
        private void LinkedSliderWithConversion_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // DontUpdate covers the zeroing below, so SharedSliderWithConversion_ValueChanged,
            // raised by that assignment, does not write 0 into every linked property.
            DontUpdate = true;
            PopUpSliderWithConversion n = ((((sender as Slider).Parent as Grid).Parent) as PopUpSliderWithConversion);
            // Skipped while a shared slider is pushing its own value out (SelectAllClick), and for
            // sliders with no shared control. A non-null KeyToUpdate must be a key of
            // SelectAllControls, or the lookup throws.
            if (n.KeyToUpdate != null && SelectAllClick == false)
            {
                (TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpSliderWithConversion).Header.Foreground = Brushes.Red;
                (TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpSliderWithConversion).TreeSlider.Value = 0;
            }
            DontUpdate = false;
        }
        /// <summary>
        /// Runs when the user changes the shared slider. Its value is written into every property
        /// named in its comma-separated Properties paths, and its header then turns black again.
        /// </summary>
        private void SharedSliderWithConversion_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (DontUpdate != true)
            {
                PopUpSliderWithConversion n = ((((sender as Slider).Parent as Grid).Parent) as PopUpSliderWithConversion);
                List<object> Nodes = new List<object>();
                SelectAllClick = true;
                // Each Properties entry is a path below /IC/Modules/Tree and must resolve; an
                // unresolved path makes the lookups below throw.
                for (int i = 0; i < n.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + n.Properties.Split(',')[i]));
                }
                foreach (XmlNode xmlNode in Nodes)
                {
                    // The property cache is keyed by the tree XmlNode. On a miss, the property is
                    // found by element name among the properties of the byte whose Address
                    // attribute sits on the node's parent.
                    if (ByteDictionary._propertyCache.TryGetValue(xmlNode, out PropertyModel cachedProperty))
                    {
                        // The double slider value is truncated to int before it is stored.
                        cachedProperty.TreeSlider = (int)n.TreeSlider.Value;
                        continue;
                    }

                    foreach (PropertyModel pm in ByteDictionary.GetByte(xmlNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (pm.Name == xmlNode.Name)
                        {
                            pm.TreeSlider = (int)n.TreeSlider.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                n.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Same flow as LinkedSliderWithConversion_ValueChanged, for plain sliders: the registered
        /// shared PopUpSlider gets a red header and the value 0, with DontUpdate guarding the
        /// zeroing.
        /// </summary>
        private void LinkedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DontUpdate = true;
            PopUpSlider n = ((((sender as Slider).Parent as Grid).Parent) as PopUpSlider);
            if (n.KeyToUpdate != null && SelectAllClick == false)
            {
                (TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpSlider).Header.Foreground = Brushes.Red;
                (TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpSlider).TreeSlider.Value = 0;
            }
            DontUpdate = false;
        }
        /// <summary>
        /// Same flow as the linked sliders, for hex/int inputs: the shared input's Description
        /// turns red and its TreeUpDownInt value becomes 0.
        /// </summary>
        private void LinkedHexIntInput_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DontUpdate = true;
            PopUpHexIntInput n = ((((sender as IntegerUpDown).Parent as Grid).Parent) as PopUpHexIntInput);
            if (n.KeyToUpdate != null && SelectAllClick == false)
            {
                (TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpHexIntInput).Description.Foreground = Brushes.Red;
                ((TreeSettingsModel.treeModel.SelectAllControls[n.KeyToUpdate] as PopUpHexIntInput).TreeUpDownInt.Value) = 0;
            }
            DontUpdate = false;
        }
        /// <summary>
        /// Same flow as SharedSliderWithConversion_ValueChanged, for plain sliders: the value goes
        /// into TreeSlider of every listed property, and the header is reset to black.
        /// </summary>
        private void SharedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (DontUpdate != true)
            {
                PopUpSlider n = ((((sender as Slider).Parent as Grid).Parent) as PopUpSlider);
                List<object> Nodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < n.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + n.Properties.Split(',')[i]));
                }
                foreach (XmlNode xmlNode in Nodes)
                {
                    if (ByteDictionary._propertyCache.TryGetValue(xmlNode, out PropertyModel cachedProperty))
                    {
                        cachedProperty.TreeSlider = (int)n.TreeSlider.Value;
                        continue;
                    }

                    foreach (PropertyModel pm in ByteDictionary.GetByte(xmlNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (pm.Name == xmlNode.Name)
                        {
                            pm.TreeSlider = (int)n.TreeSlider.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                n.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Writes the shared input's TreeUpDownInt value into TreeSlider of every listed property.
        /// The value must be non-null here, because casting a null int? to int throws.
        /// </summary>
        private void SharedHexIntInput_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DontUpdate != true)
            {
                PopUpHexIntInput n = (((((sender as IntegerUpDown).Parent) as Grid).Parent) as PopUpHexIntInput);
                List<object> Nodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < n.Properties.Split(',').Count(); i++)
                {
                    Nodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + n.Properties.Split(',')[i]));
                }
                foreach (XmlNode xmlNode in Nodes)
                {
                    if (ByteDictionary._propertyCache.TryGetValue(xmlNode, out PropertyModel cachedProperty))
                    {
                        cachedProperty.TreeSlider = (int)n.TreeUpDownInt.Value;
                        continue;
                    }

                    foreach (PropertyModel pm in ByteDictionary.GetByte(xmlNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (pm.Name == xmlNode.Name)
                        {
                            pm.TreeSlider = (int)n.TreeUpDownInt.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                n.Description.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Walks the visual tree below obj depth first. It sets every ContentControl's Content to
        /// null and clears every ItemsControl's Items. Children are visited by index up to the
        /// count read at the start, and each child's own subtree is handled right after the child.
        /// </summary>
        public void ClearAllControls(DependencyObject obj)
        {
            int total = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < total; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                ContentControl? contentControl = child as ContentControl;
                if (contentControl != null)
                {
                    contentControl.Content = null;
                }

                ItemsControl? itemsControl = child as ItemsControl;
                if (itemsControl != null)
                {
                    itemsControl.Items.Clear();
                }

                ClearAllControls(child);
            }
        }

        /// <summary>
        /// Rebuilds every tab from scratch. Each child of PopUpSettings becomes a TabItem holding a
        /// ScrollViewer around a Grid laid out from its Rows and Columns. Each Blocks child becomes
        /// a BlockView placed by Row, Column, Rowspan and Columnspan. Validation messages are added
        /// only on the first run.
        /// </summary>
        public void GeneratePopUp()
        {
            XmlNode PopUp = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings");
            // Without a PopUpSettings section the existing tabs are kept and popup_loaded stays
            // false.
            if (PopUp == null)
            {
                return;
            }
            PopUpTabControl.Items.Clear();
            // The model's SelectAllControls is cleared together with the tabs, so the linked
            // handlers can only find shared controls registered during this run.
            TreeSettingsModel.treeModel.SelectAllControls.Clear();
            foreach (XmlNode xmlnode in PopUp.ChildNodes)
            {
                // CopyPrevious, find and replace belong to the current tab and are reused by every
                // block and setting below.
                bool CopyPrevious = false;
                string find = "";
                string replace = "";
                XmlNode copyFromNode;
                // CopyPrevious names another PopUpSettings child whose layout this tab reuses.
                // Find and Replace are comma lists paired by position and applied in order to
                // headers, setting paths, look-up names, option names and look-up paths. Example:
                // Find "CH0,A" with Replace "CH1,B" turns "CH0 A" into "CH1 B". Replace needs at
                // least as many entries as Find, or the indexing throws.
                if (xmlnode.Attributes["CopyPrevious"]?.Value != null)
                {
                    CopyPrevious = true;
                    if (xmlnode.Attributes["Find"] != null)
                    {
                        find = xmlnode.Attributes["Find"].Value;
                    }
                    else if (popup_loaded == false)
                    {
                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", xmlnode.Attributes["Header"]?.Value ?? xmlnode.Name, "'Find' attribute undefined. Must be defined if 'CopyPrevious' exists.");
                    }
                    if (xmlnode.Attributes["Replace"] != null)
                    {
                        replace = xmlnode.Attributes["Replace"].Value;
                    }
                    else if (popup_loaded == false)
                    {
                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", xmlnode.Attributes["Header"]?.Value ?? xmlnode.Name, "'Replace' attribute undefined. Must be defined if 'CopyPrevious' exists.");
                    }

                    // The value is resolved as a path under /IC/Modules/PopUpSettings, for example
                    // the element name of an earlier tab.
                    copyFromNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings/" + xmlnode.Attributes["CopyPrevious"].Value);

                    if (popup_loaded == false && copyFromNode == null)
                    {
                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", xmlnode.Attributes["Header"]?.Value ?? xmlnode.Name, "'CopyPrevious' attribute value of '" + xmlnode.Attributes["CopyPrevious"].Value + "' can not be found. Must point to a valid node under PopUpSettings.");
                    }

                    // A source that does not resolve skips the whole tab; the error above is
                    // logged only on the first run.
                    if (copyFromNode == null)
                    {
                        continue;
                    }
                }
                else
                {
                    // A plain tab lays itself out from its own node. Either way, xmlnode is still
                    // the tab node passed to the Handle*_PopUp calls.
                    copyFromNode = xmlnode;
                }

                TabItem NewTabItem = new TabItem();

                ScrollViewer scrollViewer = new ScrollViewer() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

                // A Tag of "engineering", in any case, ties the tab's Visibility to the model's
                // EngineeringButtonVisibility. The handler attached here clears the selection if
                // the selected tab becomes hidden.
                if (xmlnode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                {
                    BindData(TreeSettingsModel.treeModel, NewTabItem, "EngineeringButtonVisibility", UIElement.VisibilityProperty);

                    NewTabItem.IsVisibleChanged += NewTabItem_IsVisibleChanged;
                }

                Grid NewGrid;

                // The header comes from the source node, so a copied tab shows the source header
                // with Find/Replace applied. A missing Header is logged, and the tab shows
                // "<EMPTY>".
                if (copyFromNode.Attributes["Header"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "PopUpSettings", "", copyFromNode.Name, "'Header' attribute undefined.");
                    NewTabItem.Header = "<EMPTY>";
                }
                else if (CopyPrevious == false)
                {
                    NewTabItem.Header = copyFromNode.Attributes["Header"].Value;
                }
                else
                {
                    if (find.Contains(','))
                    {
                        int j = 0;
                        string temp = copyFromNode.Attributes["Header"].Value;
                        foreach (string s in find.Split(','))
                        {
                            temp = temp.Replace(s, replace.Split(',')[j]);
                            j++;
                        }
                        NewTabItem.Header = temp;
                    }
                    else
                    {
                        NewTabItem.Header = copyFromNode.Attributes["Header"].Value.Replace(find, replace);
                    }
                }
                NewTabItem.Width = 150;
                PopUpTabControl.Items.Add(NewTabItem);

                NewGrid = new Grid();

                scrollViewer.Content = NewGrid;

                NewTabItem.Content = scrollViewer;

                // Each child of Rows adds one row. Height "2*" gives a star row of weight 2, "40"
                // a 40-pixel row, and no Height a 1* row. A bare "*" fails to parse, because the
                // number before the star is required. The invariant culture means "1.5" is read
                // with a dot on any locale. Rows and Columns must both exist in the source node.
                foreach (XmlNode row in copyFromNode.SelectSingleNode("Rows").ChildNodes)
                {
                    if (row.Attributes["Height"] != null)
                    {
                        if (row.Attributes["Height"].Value.Contains("*"))
                        {
                            NewGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Double.Parse(row.Attributes["Height"].Value.Split('*')[0], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                        }
                        else
                        {
                            NewGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Double.Parse(row.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Pixel) });
                        }
                    }
                    else
                    {
                        NewGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    }
                }

                // Columns follow the same Width rules as rows: star, pixel, or 1* by default.
                foreach (XmlNode column in copyFromNode.SelectSingleNode("Columns").ChildNodes)
                {
                    if (column.Attributes["Width"] != null)
                    {
                        if (column.Attributes["Width"].Value.Contains("*"))
                        {
                            NewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Double.Parse(column.Attributes["Width"].Value.Split('*')[0], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                        }
                        else
                        {
                            NewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Double.Parse(column.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Pixel) });
                        }
                    }
                    else
                    {
                        NewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    }
                }

                // Blocks must exist too. Each child becomes a BlockView added to the tab grid.
                foreach (XmlNode block in copyFromNode.SelectSingleNode("Blocks").ChildNodes)
                {
                    BlockView blocks = new BlockView();

                    // Block headers get the same Find/Replace treatment as the tab header.
                    // HeaderTooltip becomes the block's tooltip, and HorizontalAlignment "center"
                    // centres the header text.
                    if (block.Attributes["Header"] != null)
                    {
                        if (CopyPrevious == false)
                        {
                            blocks.Header.Text = block.Attributes["Header"].Value;
                        }
                        else
                        {
                            if (find.Contains(','))
                            {
                                int j = 0;
                                string temp = block.Attributes["Header"].Value;
                                foreach (string s in find.Split(','))
                                {
                                    temp = temp.Replace(s, replace.Split(',')[j]);
                                    j++;
                                }
                                blocks.Header.Text = temp;
                            }
                            else
                            {
                                blocks.Header.Text = block.Attributes["Header"].Value.Replace(find, replace);
                            }
                        }

                        blocks.ToolTip = block.Attributes["HeaderTooltip"]?.Value;

                        if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "center")
                        {
                            blocks.Header.HorizontalAlignment = HorizontalAlignment.Center;
                        }
                    }
                    else
                    {
                        // Without a Header, the first row of the block's inner grid is removed,
                        // which moves its later rows up by one.
                        blocks.BlockGrid.RowDefinitions.RemoveAt(0);
                    }

                    // A Text attribute fills the block with wrapping text.
                    if (block.Attributes["Text"] != null)
                    {
                        TextBlock newtext = new TextBlock()
                        {
                            Text = block.Attributes["Text"].Value,
                            TextWrapping = TextWrapping.Wrap
                        };

                        blocks.Content = newtext;
                    }
                    else if (block.ChildNodes.Count == 0)
                    {
                        // A block with neither Text nor children drops row 1 of its inner grid. If
                        // fewer than two rows remain, the RemoveAt exception is swallowed and the
                        // block is built unchanged.
                        try
                        {
                            blocks.BlockGrid.RowDefinitions.RemoveAt(1);
                        }
                        catch
                        {

                        }

                    }

                    (blocks).SetValue(Grid.RowProperty, Int32.Parse(block.Attributes["Row"]?.Value ?? "0"));
                    (blocks).SetValue(Grid.ColumnProperty, Int32.Parse(block.Attributes["Column"]?.Value ?? "0"));
                    (blocks).SetValue(Grid.RowSpanProperty, Int32.Parse(block.Attributes["Rowspan"]?.Value ?? "1"));
                    (blocks).SetValue(Grid.ColumnSpanProperty, Int32.Parse(block.Attributes["Columnspan"]?.Value ?? "1"));

                    // Row and Column default to 0 and the spans to 1, as set just above. A block
                    // HorizontalAlignment of left, right or stretch, in any case, aligns its
                    // settings grid; other values keep the default alignment.
                    if (block.Attributes["HorizontalAlignment"] != null)
                    {
                        if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "left")
                        {
                            blocks.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Left;
                        }
                        else if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "right")
                        {
                            blocks.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Right;
                        }
                        else if (block.Attributes["HorizontalAlignment"].Value.ToLower() == "stretch")
                        {
                            blocks.SettingsGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                        }
                    }

                    // VerticalAlignment is handled the same way, with top, bottom and stretch.
                    if (block.Attributes["VerticalAlignment"] != null)
                    {
                        if (block.Attributes["VerticalAlignment"].Value.ToLower() == "top")
                        {
                            blocks.SettingsGrid.VerticalAlignment = VerticalAlignment.Top;
                        }
                        else if (block.Attributes["VerticalAlignment"].Value.ToLower() == "bottom")
                        {
                            blocks.SettingsGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        }
                        else if (block.Attributes["VerticalAlignment"].Value.ToLower() == "stretch")
                        {
                            blocks.SettingsGrid.VerticalAlignment = VerticalAlignment.Stretch;
                        }
                    }

                    // Passed to every Handle*_PopUp call. It ends false when SettingOrientation is
                    // "horizontal" and true otherwise, including when the attribute is absent.
                    bool IsHorizontal = true;

                    if (block.Attributes["SettingOrientation"] != null)
                    {
                        // Horizontal layout adds one settings-grid column per child node, all Auto
                        // except the last, which takes the remaining width as 1*. Three children
                        // give Auto, Auto, 1*. The count covers every child node, not only Setting
                        // elements.
                        if (block.Attributes["SettingOrientation"].Value.ToLower() == "horizontal")
                        {
                            for (int i = 0; i < block.ChildNodes.Count; i++)
                            {
                                if (i < block.ChildNodes.Count - 1)
                                {
                                    blocks.SettingsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                                }
                                else
                                {
                                    blocks.SettingsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                }
                            }
                            IsHorizontal = false;
                        }
                        else if (block.Attributes["SettingOrientation"].Value.ToLower() == "vertical" | IsHorizontal)
                        {
                            for (int i = 0; i < block.ChildNodes.Count; i++)
                            {
                                if (i < block.ChildNodes.Count - 1)
                                {
                                    blocks.SettingsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                                }
                                else
                                {
                                    blocks.SettingsGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                                }
                            }
                            IsHorizontal = true;
                        }
                    }

                    // HideIfEEPROMPresent binds the block's Visibility to
                    // HFileDemoButtonsVisibility, and HideIfEEPROMNotPresent binds it to
                    // EEPROMDemoButtonsVisibility. If both are true, the second SetBinding on the
                    // same property replaces the first.
                    if ((block.Attributes["HideIfEEPROMPresent"]?.Value.ToLower() ?? "false") == "true")
                    {
                        BindData(TreeSettingsModel.treeModel, blocks, "HFileDemoButtonsVisibility", UIElement.VisibilityProperty);
                    }

                    if ((block.Attributes["HideIfEEPROMNotPresent"]?.Value.ToLower() ?? "false") == "true")
                    {
                        BindData(TreeSettingsModel.treeModel, blocks, "EEPROMDemoButtonsVisibility", UIElement.VisibilityProperty);
                    }
                    NewGrid.Children.Add(blocks);

                    // Counts the controls placed by the UIControl switch and is passed to each
                    // Handle*_PopUp call, so the nth switch-handled setting in a block receives n
                    // - 1. Demo buttons, dialogs and look-up controls do not advance it.
                    int q = 0;
                    foreach (XmlNode setting in block.ChildNodes)
                    {
                        if (setting.Name.ToLower() == "setting")
                        {
                            List<XmlNode> xmlnodes = new List<XmlNode>();
                            bool IsMultiProperty = false;
                            // A comma in Path makes a multi-property setting. Every path must
                            // resolve under /IC/Modules/Tree, and the first node decides the
                            // control type and the version check.
                            if (setting.Attributes["Path"].Value.Contains(","))
                            {
                                bool failed = false;
                                for (int i = 0; i < setting.Attributes["Path"].Value.Split(',').Count(); i++)
                                {
                                    xmlnodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + setting.Attributes["Path"].Value.Split(',')[i]));
                                    if (xmlnodes[i] == null)
                                    {
                                        if (popup_loaded == false)
                                        {
                                            XMLValidator.AddMessage("ERROR", "PopUpSettings", "", NewTabItem.Header.ToString(), "Path of '" + setting.Attributes["Path"].Value + "' can not be found in tree.");
                                        }
                                        failed = true;
                                    }
                                }
                                // Any unresolved path ends the loop over this block's children, so
                                // the settings after it in the same block are not built.
                                if (failed == true)
                                {
                                    break;
                                }
                                IsMultiProperty = true;

                            }
                            else
                            {
                                xmlnodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + setting.Attributes["Path"].Value));
                                IsMultiProperty = false;
                            }
                            XmlNode? TreeNode = xmlnodes[0];

                            // A single path that does not resolve likewise ends this block's
                            // settings.
                            if (TreeNode == null)
                            {
                                if (popup_loaded == false)
                                {
                                    XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "Path of '" + setting.Attributes["Path"].Value + "' can not be found in tree.");
                                }
                                break;
                            }

                            // For a copied tab, the path is rewritten with Find/Replace and
                            // resolved again, and the rewritten node decides the control type.
                            if (CopyPrevious == true)
                            {
                                string path = "";
                                if (find.Contains(','))
                                {
                                    int k = 0;
                                    path = "/IC/Modules/Tree/" + setting.Attributes["Path"].Value;
                                    foreach (string s in find.Split(','))
                                    {
                                        path = path.Replace(s, replace.Split(',')[k]);
                                        k++;
                                    }
                                    TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode(path);
                                }
                                else
                                {
                                    path = "/IC/Modules/Tree/" + setting.Attributes["Path"].Value.Replace(find, replace);
                                    TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode(path);
                                }

                                if (TreeNode == null)
                                {
                                    string replacedpath = path.Replace("/IC/Modules/Tree/", "");
                                    if (popup_loaded == false)
                                    {
                                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "Path of '" + replacedpath + "' can not be found in tree.");
                                    }
                                    break;
                                }
                            }

                            // A tree node with a Version attribute is checked against the device
                            // version. A mismatch hides the setting only when CurrentDeviceVersion
                            // is set; while it is null, every setting is built.
                            bool IsVersionMatch = true;

                            if (TreeNode.Attributes["Version"] != null)
                            {
                                IsVersionMatch = TreeSettingsModel.treeModel.IsVersionMatch(TreeNode);
                            }

                            if (IsVersionMatch == false && ICModel.CurrentIC.CurrentDeviceVersion != null)
                            {
                                continue;
                            }

                            // UIControl is compared lowercased and trimmed, and several aliases
                            // share a handler. An unknown value builds nothing and logs nothing.
                            // The attribute must exist on the tree node.
                            switch (TreeNode.Attributes["UIControl"].Value.ToLower().Trim())
                            {
                                case "check":
                                    TreeSettingsModel.treeModel.HandleCheckBox_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "radio":
                                    TreeSettingsModel.treeModel.HandleRadio_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "combobox":
                                    TreeSettingsModel.treeModel.HandleComboBox_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "multibyteproperty_0_combobox_discrete":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_Combobox_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;

                                case "slider":
                                    TreeSettingsModel.treeModel.HandleSlider_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;

                                case "hexintinput":
                                    TreeSettingsModel.treeModel.HandleHexIntInput_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "multibyteproperty_0_hexintinput":
                                case "multibyteproperty_hexintinput":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_HexIntInput_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "multibyteproperty_0":
                                case "multibyteproperty":
                                    TreeSettingsModel.treeModel.HandleMultiByteProperty_0_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                case "sliderwithconversion":
                                    TreeSettingsModel.treeModel.HandleSliderWithConversion_PopUp(TreeNode, setting, xmlnode, xmlnodes, blocks, q, IsHorizontal, IsMultiProperty);
                                    q++;
                                    break;
                                default:
                                    break;
                            }

                        }
                        else if (setting.Name.ToLower() == "demobutton")
                        {
                            // The demo button gets its text and a font size, 12 when none is
                            // given, parsed with the invariant culture. The optional image, the
                            // size and the data source follow.
                            DemoButton demoButton = new DemoButton();
                            demoButton.DemoButtonText.Text = setting.Attributes["ButtonText"]?.Value;
                            demoButton.DemoButtonText.FontSize = Double.Parse(setting.Attributes["FontSize"]?.Value ?? "12", System.Globalization.CultureInfo.InvariantCulture);

                            // The image path is XMLDataPath plus ImageName. If the bitmap cannot
                            // be created, the button shows the missing path as text instead.
                            if (setting.Attributes["ImageName"]?.Value != null)
                            {
                                try
                                {
                                    demoButton.DemoButtonImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(ICModel.CurrentIC.XMLDataPath + setting.Attributes["ImageName"]?.Value));
                                    demoButton.ImagePath.Visibility = Visibility.Collapsed;
                                }
                                catch
                                {
                                    demoButton.ImagePath.Text = "Could not find " + ICModel.CurrentIC.XMLDataPath + setting.Attributes["ImageName"]?.Value;
                                    if (popup_loaded == false)
                                    {
                                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton': 'ImageName' of '" + setting.Attributes["ImageName"].Value + "' can not be found in " + ICModel.CurrentIC.XMLDataPath + ".");
                                    }

                                }

                            }

                            if (setting.Attributes["Width"]?.Value != null)
                            {
                                demoButton.DemoButton_Button.Width = Double.Parse(setting.Attributes["Width"]?.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (setting.Attributes["Height"]?.Value != null)
                            {
                                demoButton.DemoButton_Button.Height = Double.Parse(setting.Attributes["Height"]?.Value, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            bool IsEEPROMButton = false;
                            // ImportFrom "eeprom", in any case, makes an EEPROM button whose
                            // Visibility follows EEPROMDemoButtonsVisibility. "hfile" or no
                            // attribute makes an H-file button, and any other value is reported
                            // and treated as an H-file button.
                            if (setting.Attributes["ImportFrom"] != null)
                            {
                                if (setting.Attributes["ImportFrom"].Value.ToLower() == "eeprom")
                                {
                                    IsEEPROMButton = true;
                                    BindData(TreeSettingsModel.treeModel, demoButton, "EEPROMDemoButtonsVisibility", UIElement.VisibilityProperty);
                                }
                                else if (setting.Attributes["ImportFrom"].Value.ToLower() != "hfile")
                                {
                                    if (popup_loaded == false)
                                    {
                                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton': 'ImportFrom' value of '" + setting.Attributes["ImportFrom"].Value + "' is not valid. Can only be 'EEPROM' or 'HFile'.");
                                    }
                                }
                            }
                            if (IsEEPROMButton == false)
                            {

                                if ((setting.Attributes["HideIfEEPROMPresent"]?.Value.ToLower() ?? "false") == "true")
                                {
                                    BindData(TreeSettingsModel.treeModel, demoButton, "HFileDemoButtonsVisibility", UIElement.VisibilityProperty);
                                }

                                // An H-file button uses either one HFileName, loaded for any
                                // device version, or an HFiles list whose entries each need both
                                // HFileName and Version. The two lists stay index-aligned for
                                // ExecuteDemoButton. File existence is checked only on the first
                                // run.
                                if (setting.Attributes["HFileName"] != null)
                                {
                                    demoButton.HFilePaths.Add(setting.Attributes["HFileName"].Value);
                                    if (popup_loaded == false)
                                    {
                                        if (!File.Exists(ICModel.CurrentIC.XMLDataPath + setting.Attributes["HFileName"].Value))
                                        {
                                            XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton': 'HFileName' of '" + setting.Attributes["HFileName"].Value + "' can not be found in " + ICModel.CurrentIC.XMLDataPath + ".");
                                        }
                                    }



                                }
                                else
                                {
                                    if (setting.SelectSingleNode("HFiles") != null)
                                    {
                                        foreach (XmlNode hfiles in setting.SelectSingleNode("HFiles").ChildNodes)
                                        {
                                            demoButton.HFilePaths.Add(hfiles.Attributes["HFileName"].Value);
                                            if (popup_loaded == false)
                                            {
                                                if (!File.Exists(ICModel.CurrentIC.XMLDataPath + hfiles.Attributes["HFileName"].Value))
                                                {
                                                    XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton': 'HFileName' of '" + hfiles.Attributes["HFileName"].Value + "' can not be found in " + ICModel.CurrentIC.XMLDataPath + ".");
                                                }
                                            }


                                            demoButton.HFilePathsVersions.Add(hfiles.Attributes["Version"].Value);
                                        }

                                    }
                                    else if (popup_loaded == false)
                                    {
                                        XMLValidator.AddMessage("ERROR", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton with 'ButtonText' of '" + setting.Attributes["ButtonText"]?.Value + "' has no H-files associated with it.");
                                    }


                                }
                            }
                            else
                            {
                                demoButton.IsEEPROMButton = true;

                            }

                            // RedoATI is stored as written, so ExecuteDemoButton's case-sensitive
                            // "true" test decides whether ATI runs. A missing attribute is logged
                            // as a warning and "false" as info.
                            demoButton.RedoATI = setting.Attributes["RedoATI"]?.Value ?? "false";

                            if (setting.Attributes["RedoATI"] == null)
                            {
                                if (popup_loaded == false)
                                {
                                    XMLValidator.AddMessage("WARNING", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton with 'ButtonText' of '" + setting.Attributes["ButtonText"]?.Value + "' has no 'RedoATI' attribute so ATI will not be done after writing H-file.");
                                }
                            }
                            else if (setting.Attributes["RedoATI"].Value.ToLower() == "false" && popup_loaded == false)
                            {
                                XMLValidator.AddMessage("INFO", "PopUpSettings", "", setting.ParentNode.ParentNode.ParentNode.Name + ":" + NewTabItem.Header.ToString(), "'DemoButton with 'ButtonText' of '" + setting.Attributes["ButtonText"]?.Value + "' has 'RedoATI' attribute set to false, so ATI will not be done after writing H-file. It is recommended to set this to 'true' rather than to set the ATI bit in the H-file.");
                            }


                            // Binding IsEnabled to TreeButtonEnabled is what disables every demo
                            // button while a demo runs.
                            demoButton.DemoButton_Button.Click += DemoButton_Button_Click;
                            blocks.SettingsGrid.Children.Add(demoButton);
                            BindData(TreeSettingsModel.treeModel, demoButton, "TreeButtonEnabled", UIElement.IsEnabledProperty);
                        }
                        else if (setting.Name.ToLower() == "customdialog")
                        {
                            if (setting.Attributes["Name"] != null)
                            {
                                // Name picks a built-in dialog and is compared lowercased; the two
                                // phase-angle names share one case.
                                switch (setting.Attributes["Name"].Value.ToLower())
                                {
                                    case "rxtxsettings":
                                        CustomDialogs.RxTxSettings rxTxSettings = new() { MaxHeight = 600, MaxWidth = 700 };

                                        blocks.SettingsGrid.Children.Add(rxTxSettings);
                                        break;
                                    case "iqs7221d_phaseangle":
                                    case "phaseangle":
                                        if (XMLValidator.IsPhaseAngleDialogValid(setting, popup_loaded == false) == false)
                                        {
                                            break;
                                        }
                                        // The new settings object must be on the model before
                                        // SetupPhaseAngleDialog runs, because that method reads it
                                        // from there to fill in its nodes and to register it with
                                        // the properties.
                                        TreeSettingsModel.treeModel.IQS7221CustomSettings = new() { };

                                        blocks.SettingsGrid.Children.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                                        SetupPhaseAngleDialog();
                                        break;
                                    case "trackpadinputgrid":
                                        if (XMLValidator.IsTrackpadInputGridValid(setting, popup_loaded == false) == false)
                                        {
                                            break;
                                        }
                                        CustomDialogs.TrackpadInputGrid? inputGrid = new CustomDialogs.TrackpadInputGrid();

                                        blocks.SettingsGrid.Children.Add(inputGrid);
                                        break;
                                    default:
                                        if (popup_loaded == false)
                                        {
                                            XMLValidator.AddMessage("ERROR", "PopUpSettings", "", NewTabItem.Header.ToString(), "'CustomDialog' with 'Name' attribute of '" + setting.Attributes["Name"].Value + "' is not a valid option.");
                                        }

                                        break;
                                }
                            }
                            else
                            {
                                if (popup_loaded == false)
                                {
                                    XMLValidator.AddMessage("ERROR", "PopUpSettings", "", NewTabItem.Header.ToString(), "'CustomDialog' has an undefined 'Name' attribute.");
                                }

                            }
                        }
                        else if (setting.Name.ToLower() == "lookupslider")
                        {
                            // The slider maximum comes from AmountOfOptions, else SliderMax, else
                            // Max. One of them must be present and an integer, since
                            // Int32.Parse(null) throws.
                            PopUpLookUpSlider lookUpSlider = new PopUpLookUpSlider();
                            int AmountOfOptions = Int32.Parse(setting.Attributes["AmountOfOptions"]?.Value ?? setting.Attributes["SliderMax"]?.Value ?? setting.Attributes["Max"]?.Value);
                            lookUpSlider.TreeSlider.Maximum = AmountOfOptions;

                            string name = setting.Attributes["Name"]?.Value;

                            // Name is optional; a missing or empty name skips Find/Replace and is
                            // shown as is.
                            if (CopyPrevious == true && !string.IsNullOrEmpty(name))
                            {
                                if (find.Contains(','))
                                {
                                    int n = 0;
                                    foreach (string s in find.Split(','))
                                    {
                                        name = name.Replace(s, replace.Split(',')[n]);
                                        n++;
                                    }
                                }
                                else
                                {
                                    name = name.Replace(find, replace);
                                }
                            }

                            lookUpSlider.Header.Text = name;

                            // The default option name goes first, so OptionNames "Low,High" gives
                            // Default, Low, High. That fits the read-back rule, where a match at
                            // Values index i sets the slider to i + 1 and no match sets it to 0.
                            if (setting.Attributes["AmountOfOptions"]?.Value != null)
                            {
                                string DefaultOption = setting.Attributes["DefaultOptionName"]?.Value ?? "Default";
                                // Without OptionNames only the default name is added.
                                List<string> OptionNames = setting.Attributes["OptionNames"]?.Value.Split(',').ToList() ?? new List<string>();
                                if (CopyPrevious == true)
                                {
                                    if (find.Contains(','))
                                    {
                                        int n = 0;
                                        foreach (string s in find.Split(','))
                                        {
                                            DefaultOption = DefaultOption.Replace(s, replace.Split(',')[n]);
                                            n++;
                                        }

                                        for (int i = 0; i < OptionNames.Count; i++)
                                        {
                                            n = 0;
                                            foreach (string s in find.Split(','))
                                            {
                                                OptionNames[i] = OptionNames[i].Replace(s, replace.Split(',')[n]);
                                                n++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DefaultOption = DefaultOption.Replace(find, replace);
                                        for (int i = 0; i < OptionNames.Count; i++)
                                        {
                                            OptionNames[i] = OptionNames[i].Replace(find, replace);
                                        }
                                    }
                                }

                                lookUpSlider.OptionNames.Add(DefaultOption);
                                lookUpSlider.OptionNames.AddRange(OptionNames);
                            }
                            // Each child gives a tree Path, with Find/Replace applied on copied
                            // tabs, and a Values list with one integer per option. Example: Values
                            // "3,5" means slider position 1 expects 3 at that path and position 2
                            // expects 5. A Path repeated within one slider throws in
                            // Dictionary.Add.
                            foreach (XmlNode PathAndValues in setting.ChildNodes)
                            {
                                string path = PathAndValues.Attributes["Path"].Value;
                                if (CopyPrevious == true)
                                {
                                    if (find.Contains(','))
                                    {
                                        int n = 0;
                                        foreach (string s in find.Split(','))
                                        {
                                            path = path.Replace(s, replace.Split(',')[n]);
                                            n++;
                                        }
                                    }
                                    else
                                    {
                                        path = path.Replace(find, replace);
                                    }
                                }
                                // Every Values entry must be an integer; int.Parse throws on
                                // anything else, including the empty entry left by a trailing
                                // comma.
                                lookUpSlider.PathAndValues.Add(path, PathAndValues.Attributes["Values"].Value.Split(',').ToList().Select(int.Parse).ToList());
                            }

                            blocks.SettingsGrid.Children.Add(lookUpSlider);
                        }
                        else if (setting.Name.ToLower() == "lookupcombobox")
                        {
                            PopUpLookUpComboBox lookUpComboBox = new PopUpLookUpComboBox();
                            // The combo box reads AmountOfOptions directly, without the slider's
                            // fallbacks, so the attribute is required.
                            int AmountOfOptions = Int32.Parse(setting.Attributes["AmountOfOptions"].Value);
                            string name = setting.Attributes["Name"]?.Value;

                            if (CopyPrevious == true && !string.IsNullOrEmpty(name))
                            {
                                if (find.Contains(','))
                                {
                                    int n = 0;
                                    foreach (string s in find.Split(','))
                                    {
                                        name = name.Replace(s, replace.Split(',')[n]);
                                        n++;
                                    }
                                }
                                else
                                {
                                    name = name.Replace(find, replace);
                                }
                            }

                            lookUpComboBox.ComboText.Text = name;

                            if (setting.Attributes["AmountOfOptions"]?.Value != null)
                            {

                                string DefaultOption = setting.Attributes["DefaultOptionName"]?.Value ?? "Default";
                                List<string> OptionNames = setting.Attributes["OptionNames"]?.Value.Split(',').ToList();
                                if (CopyPrevious == true)
                                {
                                    if (find.Contains(','))
                                    {
                                        int n = 0;
                                        foreach (string s in find.Split(','))
                                        {
                                            DefaultOption = DefaultOption.Replace(s, replace.Split(',')[n]);
                                            n++;
                                        }

                                        for (int i = 0; i < OptionNames.Count; i++)
                                        {
                                            n = 0;
                                            foreach (string s in find.Split(','))
                                            {
                                                OptionNames[i] = OptionNames[i].Replace(s, replace.Split(',')[n]);
                                                n++;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DefaultOption = DefaultOption.Replace(find, replace);
                                        for (int i = 0; i < OptionNames.Count; i++)
                                        {
                                            OptionNames[i] = OptionNames[i].Replace(find, replace);
                                        }
                                    }
                                }

                                // The default name goes into OptionNames but not into the combo
                                // items. Item i is therefore OptionNames entry i and pairs with
                                // Values index i during read-back, and no match clears the
                                // selection with -1.
                                lookUpComboBox.OptionNames.Add(DefaultOption);

                                lookUpComboBox.OptionNames.AddRange(OptionNames);
                                foreach (string optionName in OptionNames)
                                {
                                    lookUpComboBox.ComboBox.Items.Add(optionName);
                                }
                            }
                            foreach (XmlNode PathAndValues in setting.ChildNodes)
                            {
                                string path = PathAndValues.Attributes["Path"].Value;
                                if (CopyPrevious == true)
                                {
                                    if (find.Contains(','))
                                    {
                                        int n = 0;
                                        foreach (string s in find.Split(','))
                                        {
                                            path = path.Replace(s, replace.Split(',')[n]);
                                            n++;
                                        }
                                    }
                                    else
                                    {
                                        path = path.Replace(find, replace);
                                    }
                                }
                                lookUpComboBox.PathAndValues.Add(path, PathAndValues.Attributes["Values"].Value.Split(',').ToList().Select(int.Parse).ToList());
                            }
                            blocks.SettingsGrid.Children.Add(lookUpComboBox);
                        }


                    }

                }

                // For device names containing either of the two identifiers checked, the Tab5
                // element gets an extra calculation view in grid row 3, spanning two columns.
                if (ICModel.CurrentIC.DeviceName.Contains("IQS269A") || ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
                {
                    if (xmlnode.Name == "Tab5")
                    {
                        IQS269ACapCalculationView capCalculationView = new IQS269ACapCalculationView();
                        capCalculationView.SetValue(Grid.RowProperty, 3);
                        capCalculationView.SetValue(Grid.ColumnSpanProperty, 2);
                        NewGrid.Children.Add(capCalculationView);
                    }
                }

            }

            // The same devices get a separate Demo Settings tab holding a demo buttons view,
            // enabled through TreeButtonEnabled like the XML demo buttons.
            if (ICModel.CurrentIC.DeviceName.Contains("IQS269A") || ICModel.CurrentIC.DeviceName.Contains("IQS5TWS"))
            {
                IQS269ADemoButtons iQS269ADemoButtons = new IQS269ADemoButtons() { };
                TabItem newTab = new TabItem();
                newTab.Header = "Demo Settings";
                PopUpTabControl.Items.Add(newTab);
                Grid NewGrid = new Grid();
                newTab.Content = NewGrid;
                NewGrid.Children.Add(iQS269ADemoButtons);
                BindData(TreeSettingsModel.treeModel, iQS269ADemoButtons, "TreeButtonEnabled", UIElement.IsEnabledProperty);
            }

            if(popup_loaded == false)
            {
                // On the first run, the validator's log window opens if any ERROR or ACTION entry
                // is recorded on the IC.
                if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
                {
                    XMLValidator.LogWindow.Show();
                }
            }



            // Set last, so every validation check above runs on the first generation and none
            // repeat on reloads or later PopUp events.
            popup_loaded = true;

        }

        /// <summary>
        /// Attached only to engineering tabs. When the selected tab collapses, SelectedIndex -1
        /// leaves the TabControl with no selected tab.
        /// </summary>
        private void NewTabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TabItem).IsSelected && (sender as TabItem).Visibility == Visibility.Collapsed)
            {
                ((sender as TabItem).Parent as TabControl).SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Binds propToBindTo on the control to the named property of Source itself, independent of
        /// the control's DataContext. Here it serves the visibility and enabled flags on the tree
        /// model.
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            var bind = new System.Windows.Data.Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, bind);
        }

        private void ReadFromChipButton_Click(object sender, RoutedEventArgs e)
        {
            ReadButtonPress.ExecuteRead();
        }

        private void WriteChangesToChipButton_Click(object sender, RoutedEventArgs e)
        {
            WriteButtonPress.ExecuteWrite();
        }

        /// <summary>
        /// Loads the IC XML from disk again and swaps the document in before regenerating, because
        /// GeneratePopUp reads ICModel.CurrentIC.ICDocument. popup_loaded is already true, so no
        /// validation messages are added again.
        /// </summary>
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(ICModel.CurrentIC.FileName);
            ICModel.CurrentIC.ICDocument = xmldoc;
            GeneratePopUp();
            CreateTreeEventClass.GenerateTree();
        }


        /// <summary>
        /// Snapshot step for the look-up controls: for each of their paths, the property's current
        /// value is stored in PrevPathAndValue.
        /// </summary>
        public void CheckLookUpControls()
        {
            ProcessControls<PopUpLookUpSlider>(
                slider => slider.PathAndValues,
                (slider, key, value) => slider.PrevPathAndValue[key] = value
            );

            ProcessControls<PopUpLookUpComboBox>(
                combo => combo.PathAndValues,
                (combo, key, value) => combo.PrevPathAndValue[key] = value
            );
        }
        interface ILookUpControl
        {
            Dictionary<string, List<int>> PathAndValues { get; }
            Dictionary<string, int> PrevPathAndValue { get; }
        }
        /// <summary>
        /// Read-back step: each look-up control selects the option whose Values all match the
        /// properties just read.
        /// </summary>
        public void UpdateLookUpControlsAfterRead()
        {
            // Process both slider and combo box using the same logic.
            UpdateControlAfterRead<PopUpLookUpSlider>(
                pathAndValuesSelector: slider => slider.PathAndValues,
                // Set the slider's value; if index returns null, use 0.
                setControlResult: (slider, index) => slider.TreeSlider.Value = index.HasValue ? index.Value + 1 : 0
            );

            UpdateControlAfterRead<PopUpLookUpComboBox>(
                pathAndValuesSelector: combo => combo.PathAndValues,
                // For combo boxes, use -1 to indicate no selection.
                setControlResult: (combo, index) => combo.ComboBox.SelectedIndex = index ?? -1
            );
        }
        /// <summary>
        /// FindVisualChildren runs inside Dispatcher.Invoke because the look-up handlers can be
        /// called on the publisher's thread, and WPF elements may only be accessed on their own
        /// thread. Invoke blocks until the list is built.
        /// </summary>
        private List<T> GetVisualChildrenOnUIThread<T>() where T : DependencyObject
        {
            List<T> controls = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                controls = CommonFunctions.FindVisualChildren<T>(this).ToList();
            });
            return controls ?? new List<T>();
        }
        
        /// <summary>
        /// Processes UI controls of a given type by comparing their stored configuration values
        /// with the current device's settings and updates the cached previous values.
        /// </summary>
        /// <typeparam name="T">The type of UI control to process (must inherit from DependencyObject).</typeparam>
        /// <param name="pathAndValuesSelector">
        /// A function that selects a dictionary of XML key paths and their expected integer values from a control.
        /// </param>
        /// <param name="updatePrevPathAndValue">
        /// An action to update the control's stored previous value, given the control, key, and current device value.
        /// </param>
        private void ProcessControls<T>(
            Func<T, Dictionary<string, List<int>>> pathAndValuesSelector,
            Action<T, string, int> updatePrevPathAndValue)
            where T : DependencyObject
        {
            // Only the control list comes from the dispatcher; the property lookups and the
            // PrevPathAndValue writes run on the calling thread.
            var controls = GetVisualChildrenOnUIThread<T>();
            var rootElement = ICModel.CurrentIC?.ICDocument?.DocumentElement;
            foreach (var control in controls)
            {
                var pathAndValues = pathAndValuesSelector(control);
                if (pathAndValues == null)
                    continue;

                // Update each stored value with the current device value.
                foreach (var entry in pathAndValues)
                {
                    // A path that does not resolve, or whose property is missing, throws from
                    // GetPropertyModel and stops the whole snapshot.
                    var property = GetPropertyModel(rootElement, entry.Key);
                    int currentValue = GetPropertyValue(property);
                    updatePrevPathAndValue(control, entry.Key, currentValue);
                }
            }
        }

        /// <summary>
        /// Updates UI controls after reading the current device state.
        /// The method compares the device’s actual property values with those stored in the controls,
        /// and updates the control’s current value accordingly.
        /// </summary>
        private void UpdateControlAfterRead<T>(
            Func<T, Dictionary<string, List<int>>> pathAndValuesSelector,
            Action<T, int?> setControlResult)
            where T : DependencyObject
        {
            // Retrieve the controls on the UI thread.
            List<T> controls = GetVisualChildrenOnUIThread<T>();
            // With no IC document loaded, rootElement is null, and GetPropertyModel throws for the
            // first path.
            var rootElement = ICModel.CurrentIC?.ICDocument?.DocumentElement;

            foreach (T control in controls)
            {
                var pathAndValues = pathAndValuesSelector(control);
                // Skip if the control does not have any configuration.
                if (pathAndValues == null)
                    continue;

                // Holds the option indices still consistent with every path checked so far; null
                // means no path has been checked yet.
                List<int> remainingIndices = null;

                // Filter the remaining indices based on matching property values read from the device.
                foreach (var entry in pathAndValues)
                {
                    var property = GetPropertyModel(rootElement, entry.Key);
                    if (remainingIndices == null)
                    {
                        // The first path seeds the candidates with every Values index whose
                        // expected value equals the property's current value.
                        remainingIndices = entry.Value
                            .Select((val, idx) => new { val, idx })
                            .Where(x => IsPropertyValueMatch(property, x.val))
                            .Select(x => x.idx)
                            .ToList();
                    }
                    else if (remainingIndices.Count > 0)
                    {
                        // Later paths keep a candidate only if their own list reaches that index
                        // and the value there matches. Example: path A has Values 0,1,1 and path B
                        // has 0,0,1; with A = 1 and B = 1 the seed is [1, 2] and B keeps [2], so
                        // the slider goes to 3 and the combo box to index 2.
                        remainingIndices = remainingIndices
                            .Where(idx => idx < entry.Value.Count && IsPropertyValueMatch(property, entry.Value[idx]))
                            .ToList();
                    }
                    // No candidate can come back, so the remaining paths are not read.
                    if (remainingIndices.Count == 0)
                        break;
                }
                // The lowest surviving index wins when several options match. An empty dictionary
                // or no match gives null.
                int? targetIndex = (remainingIndices != null && remainingIndices.Count > 0) ? remainingIndices[0] : (int?)null;
                // setControlResult touches WPF controls, so it runs on the UI thread, and each
                // control is updated as soon as its own match is known.
                Application.Current.Dispatcher.Invoke(() => setControlResult(control, targetIndex));
            }
        }
        
        /// <summary>
        /// Retrieves the XML node for a given control and maps it to the corresponding byte-level property model.
        /// </summary>
        /// <param name="rootElement">The root XML element from the IC document.</param>
        /// <param name="key">The XPath-like key pointing to the target XML node (e.g., "Path/To/Node").</param>
        /// <returns>The <see cref="PropertyModel"/> corresponding to the given control’s XML node.</returns>
        /// <exception cref="Exception">Thrown if the node cannot be found or the corresponding property is missing.</exception>
        private PropertyModel GetPropertyModel(XmlElement rootElement, string key)
        {
            XmlNode settingNode = rootElement?.SelectSingleNode("/IC/Modules/Tree/" + key);
            if (settingNode == null)
                throw new Exception($"Error with LookUpControl: Path = '{key}' can not be found.");

            // The property lives in the byte whose Address attribute sits on the node's parent and
            // is matched by element name. Unlike the shared-control handlers, this lookup does not
            // consult _propertyCache.
            string address = settingNode.ParentNode?.Attributes?["Address"]?.Value;
            var propertyModel = ByteDictionary.GetByte(address)?.Properties?
                                 .FirstOrDefault(p => p.Name == settingNode.Name);
            if (propertyModel == null)
                throw new Exception($"Property '{settingNode.Name}' not found for Address '{address}'.");

            return propertyModel;
        }

        /// <summary>
        /// Reduces a property to one integer for look-up matching: TreeSlider for slider,
        /// multi-byte and hex types; 1 or 0 for a check box; the index of the first selected radio
        /// option, or -1 when none is selected or there are no options. Any other control type
        /// gives 0, so it matches only an expected 0.
        /// </summary>
        private int GetPropertyValue(PropertyModel property)
        {
            switch (property.TypeOfControl) {
                case "TreeSlider":
                case "MultiByteProperty_0":
                case "TreeHexIntInput":
                    return property.TreeSlider;
                case "TreeCheck":
                    return property.TreeCheck ? 1 : 0;
                case "TreeRadio":
                    return property.TreeRadioOptions is null ? -1 : property.TreeRadioOptions.IndexOf(true);
                default:
                    return 0;
            }
        }

        private bool IsPropertyValueMatch(PropertyModel property, int expectedValue)
        {
            return GetPropertyValue(property) == expectedValue;
        }

        /// <summary>
        /// Finds the first CustomDialog anywhere in the document carrying either phase-angle name.
        /// The XPath comparison is case-sensitive, unlike the lowercased Name switch in
        /// GeneratePopUp. The method resolves the dialog's sine and cosine tree paths, falling back
        /// to built-in paths, and registers the dialog object with both properties.
        /// </summary>
        public void SetupPhaseAngleDialog()
        {
            string xpath = "//CustomDialog[@Name='PhaseAngle' or @Name='IQS7221D_PhaseAngle']";
            var xmlNamespaceManager = new XmlNamespaceManager(ICModel.CurrentIC.ICDocument.NameTable);
            var node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode(xpath, xmlNamespaceManager);

            // Without such a node, the dialog gets no nodes and no registrations.
            if (node == null)
            {
                return;
            }

            TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + (node.Attributes["SinValuePath"]?.Value ?? "HALL_WHEEL_SETTINGS/PHASE_SINE_0/PHASE_SINE"));
            TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + (node.Attributes["CosValuePath"]?.Value ?? "HALL_WHEEL_SETTINGS/PHASE_COSE_0/PHASE_COSE"));
            // Tolerance defaults to 1 and is parsed with the current culture. ScalingFactor is
            // read as hexadecimal, where Convert.ToInt32 accepts a 0x prefix, so the default
            // "0x10000" becomes 65536.
            TreeSettingsModel.treeModel.IQS7221CustomSettings.Tolerance = Double.Parse(node.Attributes["Tolerance"]?.Value ?? "1");
            TreeSettingsModel.treeModel.IQS7221CustomSettings.ScalingFactor = Convert.ToInt32(node.Attributes["ScalingFactor"]?.Value ?? "0x10000", 16);

            // Registration sets UpdateOtherProperties and appends the dialog to PropertiesToUpdate
            // on the sine property, taken from the cache or found by name in its byte; the cosine
            // property is then handled the same way. Both nodes must resolve, because a null key
            // or null parent makes the lookup throw.
            if (ByteDictionary._propertyCache.TryGetValue(TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode, out PropertyModel cachedProperty))
            {
                cachedProperty.UpdateOtherProperties = true;

                cachedProperty.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
            }
            else
            {
                foreach (PropertyModel pm in ByteDictionary.GetByte(TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
                {
                    if (pm.Name == TreeSettingsModel.treeModel.IQS7221CustomSettings.SinNode.Name)
                    {
                        pm.UpdateOtherProperties = true;

                        pm.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                        break;
                    }
                }
            }

            if (ByteDictionary._propertyCache.TryGetValue(TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode, out PropertyModel cachedProperty1))
            {
                cachedProperty1.UpdateOtherProperties = true;

                cachedProperty1.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                // The early return only skips the cosine search by name, which the cache hit has
                // made unnecessary.
                return;
            }
            foreach (PropertyModel pm in ByteDictionary.GetByte(TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
            {
                if (pm.Name == TreeSettingsModel.treeModel.IQS7221CustomSettings.CosNode.Name)
                {
                    pm.UpdateOtherProperties = true;

                    pm.PropertiesToUpdate.Add(TreeSettingsModel.treeModel.IQS7221CustomSettings);
                    break;
                }
            }

        }
    }
}
