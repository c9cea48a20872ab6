/*
 * Builds and drives a settings tree for the current IC from the `/IC/Modules/Tree` section of its
 * XML description. SetupTree clears the shared dictionaries and rebuilds every group and byte row,
 * reporting malformed attributes through XMLValidator. It hands each property node to a
 * TreeSettingsModel handler that matches its UIControl value. The search, show-all and reload
 * handlers all rebuild through SetupTree, then prune or rebind the result. The remaining handlers
 * open the shared static pop-up and edit windows, forward read and write actions to the model, and
 * export Intel hex files built from the current values.
 */
using BackEnd;
using CommonModule;
using CommonModule.XMLErrorMessages;
using EventsModule;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.UserControls;
using static CommonModule.ByteClass;
using static CommonModule.XMLErrorMessages.XMLErrorMessages;

namespace TreeSettingsModule
{
    /// <summary>
    /// Interaction logic for TreeSettingsView.xaml
    /// </summary>
    public partial class TreeSettingsView : UserControl
    {
        /// <summary>
        /// Static, so every TreeSettingsView shares one pop-up settings control and one host
        /// window; ExpandSettingsButton_Click shows this window, and PopUpSettingsWindow_Closing
        /// hides it instead of closing it.
        /// </summary>
        public static PopUpSettingsView PopUpUC = new PopUpSettingsView();
        public static Window PopUpSettingsWindow = new Window { Title = "Settings", Content = PopUpUC, WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = false };
        /// <summary>
        /// The tree editor is created once with CreateTreeModel.createTreeModel as its context, and
        /// EditTreeWindow hosts it. Both are shared through static fields, so any edits made in
        /// that window outlive a single view instance.
        /// </summary>
        public static CreateTreeView CreateTreeUC = new CreateTreeView { DataContext = CreateTreeModel.createTreeModel };
        public static Window EditTreeWindow = new Window { Title = "Edit Tree", Content = CreateTreeUC, Width = 1000, Height = 770, WindowStartupLocation = WindowStartupLocation.CenterScreen };

        /// <summary>
        /// Routed command that toggles engineering settings. ExpandSettingsButton_Click gives it a
        /// Ctrl+E gesture and binds it on the pop-up window only, so the shortcut works while that
        /// window has focus.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// Set by SetupTree from the Tree node's AutoExpand attribute and passed to the model's
        /// control handlers; when true, every byte row is created expanded. If the attribute is
        /// missing, it keeps whatever value it had from the previous build.
        /// </summary>
        public bool AutoExpand { get; set; }
        /// <summary>
        /// Guards the one-time setup in UserControl_Loaded. WPF can raise Loaded again when the
        /// control re-enters the visual tree, and repeating SetupDeviceCombo would add the device
        /// entries a second time.
        /// </summary>
        bool UserControlLoaded = false;

        public TreeSettingsView()
        {
            InitializeComponent();
            // All bindings in the XAML resolve against the single shared TreeSettingsModel
            // instance rather than a per-view model.
            DataContext = TreeSettingsModel.treeModel;
            // Lets other modules trigger a rebuild of the tree, a full read from the chip, or a
            // write of changes through the shared aggregators. These subscriptions do the same
            // work as the buttons in this view.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => SetupTree());
            EventAg.ReadButtonPressAggregator.GetEvent<PubSubEvent>().Subscribe(() => TreeSettingsModel.treeModel.ReadAllFromChip());
            EventAg.WriteButtonPressAggregator.GetEvent<PubSubEvent>().Subscribe(() => TreeSettingsModel.treeModel.WriteChangesToChip());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded builds the tree before the device combo and the pop-up are
            // generated. SetupTree is what reads the IC's Tree node and fills the byte
            // dictionaries those later steps may depend on.
            if (!UserControlLoaded)
            {
                SetupTree();
                SetupDeviceCombo();
                CreatePopUpEventClass.GeneratePopUp();
                UserControlLoaded = true;
            }
        }

        private void ReadFromChipButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.ReadAllFromChip();
        }

        private void WriteChangesToChipButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.WriteChangesToChip();
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Asks the user first; on Yes, it decodes the header file the device last wrote, found
            // at AppDataPath plus DeviceName plus "_RecentSettings.h", then hides the link so the
            // same settings are not offered twice.
            var result = Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to load the last settings written to the chip?", "Recent Settings", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_RecentSettings.h", false, true);
                TreeSettingsModel.treeModel.LoadLastSettingsVisibility = Visibility.Collapsed;
            }
        }

        private void EditTreeButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is modal. Its Closing handler cancels the close and hides it, so the same
            // static window object can be shown again; a WPF window that has really closed cannot
            // be shown again.
            EditTreeWindow.Closing += Window_Closing;
            EditTreeWindow.ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the shared EditTreeWindow and its editor state
            // alive for the next click of the Edit Tree button.
            e.Cancel = true;
            EditTreeWindow.Hide();
        }

        private void ExpandSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads its sizes from the PopUpSettings node. SetupTree only sets
            // ExpandButtonVisibility to Visible when that node exists, and this handler
            // dereferences it without checking.
            XmlNode rootModule = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings");

            // Width and minimum width come from WindowWidth and default to 700; parsing uses the
            // invariant culture so a value such as "700.5" reads the same on any locale.
            PopUpSettingsWindow.Width = double.Parse((rootModule.Attributes["WindowWidth"]?.Value ?? "700"), CultureInfo.InvariantCulture);
            PopUpSettingsWindow.MinWidth = double.Parse((rootModule.Attributes["WindowWidth"]?.Value ?? "700"), CultureInfo.InvariantCulture);
            // Height comes from WindowHeight, defaults to 750 and is capped at 770. For example,
            // "900" gives 770 and "600" gives 600.
            if (double.Parse((rootModule.Attributes["WindowHeight"]?.Value ?? "750"), CultureInfo.InvariantCulture) > 770)
            {
                PopUpSettingsWindow.Height = 770;
            }
            else
            {
                PopUpSettingsWindow.Height = double.Parse((rootModule.Attributes["WindowHeight"]?.Value ?? "750"), CultureInfo.InvariantCulture);
            }

            // Wires Ctrl+E on the pop-up window to NewCommandBinding_Executed, which toggles the
            // engineering settings.
            var NewCommandBinding = new CommandBinding();
            EngineeringSettingsCommand.InputGestures.Add(
                new KeyGesture(Key.E, ModifierKeys.Control));
            NewCommandBinding.Command = EngineeringSettingsCommand;
            NewCommandBinding.Executed += new ExecutedRoutedEventHandler(this.NewCommandBinding_Executed);
            PopUpSettingsWindow.CommandBindings.Add(NewCommandBinding);

            // Show followed by Activate, and restoring from Minimized, brings an already open but
            // hidden or minimized pop-up back to the front instead of leaving it behind the main
            // window.
            PopUpSettingsWindow.Closing += PopUpSettingsWindow_Closing;
            PopUpSettingsWindow.Show();
            PopUpSettingsWindow.Activate();
            PopUpSettingsWindow.BringIntoView();
            if (PopUpSettingsWindow.WindowState == WindowState.Minimized)
            {
                PopUpSettingsWindow.WindowState = WindowState.Normal;
            }
        }

        private void PopUpSettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Like the edit window, the pop-up is hidden rather than closed so the static window
            // can be shown again by ExpandSettingsButton_Click.
            e.Cancel = true;
            PopUpSettingsWindow.Hide();
        }

        private void NewCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleEngineeringSettingsClass.ToggleEngineeringSettings();
        }

        /// <summary>
        /// Builds a hex file from a base file plus the current settings, then saves it under a name
        /// carrying the app version and an MD5 of the content. The base file depends on the mode.
        /// In engineering mode outside generic software, the user may pick a custom file or fall
        /// back to the device's default. Generic software must always pick one. Every other case
        /// uses DeviceName + ".hex" under XMLDataPath.
        /// </summary>
        private void ExportHexButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = null;
            if (TreeSettingsModel.treeModel.IsEngineering && !TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                // Answering No skips the file dialog and uses the device's bundled hex file under
                // XMLDataPath.
                if (MessageBox.Show("Load custom hex file?", "Custom Hex", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    filename = null;
                    var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.Title = "Open Hex File to use as base:";
                    openFileDialog.Filter = "Hex File (.hex)|*.hex";
                    openFileDialog.FilterIndex = 1;

                    string myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The dialog starts in a Resources folder under the user's Documents folder.
                    openFileDialog.InitialDirectory = myDocumentsDirectory + @"\Azoteq\Resources";

                    var result = openFileDialog.ShowDialog();
                    if (result == true)
                    {
                        filename = openFileDialog.FileName;
                        TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                    }
                    // filename stays null when the dialog is cancelled, so the export stops before
                    // any replacement or save takes place.
                    if (filename == null)
                    {
                        return;
                    }
                }
                else
                {
                    filename = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + ".hex";
                    TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                }
            }
            else if (TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Title = "Open Hex File to use as base:";
                openFileDialog.Filter = "Hex File (.hex)|*.hex";
                openFileDialog.FilterIndex = 1;

                string myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.InitialDirectory = myDocumentsDirectory + @"\Azoteq\Resources";

                var result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    filename = openFileDialog.FileName;
                    TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                }
                if (filename == null)
                {
                    return;
                }
            }
            else
            {
                filename = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + ".hex";
                TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
            }

            // After one of the branches above has loaded the base file into the model, this
            // overwrites its settings data with the current values. IntelHexFile then holds the
            // finished lines.
            TreeSettingsModel.treeModel.ReplaceDataInIntelHexFile(filename);


            // The hash covers the hex lines joined with newlines plus one trailing newline, the
            // form the lines presumably take on disk. The hash goes into the suggested file name,
            // so two exports with the same content get the same name.
            string content = string.Join(Environment.NewLine, TreeSettingsModel.treeModel.IntelHexFile);
            var stringBuilder = new StringBuilder();
            // Append  data to the StringBuilder.
            stringBuilder.Append(content);
            stringBuilder.Append(Environment.NewLine);
            string hash = CommonFunctions.CreateMD5(stringBuilder.ToString());

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The suggested name has the form DeviceName_vMajor.Minor_hash; for example, major 1
            // and minor 2 give "<device>_v1.2_<md5>".
            saveFileDialog.FileName = ICModel.CurrentIC.DeviceName + "_v" + TreeSettingsModel.treeModel.AppMajorVersion + "." + TreeSettingsModel.treeModel.AppMinorVersion + "_" + hash;
            saveFileDialog.DefaultExt = ".hex";
            saveFileDialog.Filter = "Hex File (.hex)|*.hex";

            string myDocumentsDirectoryy = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.InitialDirectory = myDocumentsDirectoryy + @"\Azoteq\Resources";
            var saveResult = saveFileDialog.ShowDialog();
            string saveFilename = null;
            if (saveResult == true)
            {
                saveFilename = saveFileDialog.FileName;
                try
                {
                    // Empties the target first, so nothing from an older file is left after
                    // WriteIntelHexFileToDisk writes the new content. Only IOException is caught
                    // and shown; any other exception propagates out of the handler.
                    System.IO.File.WriteAllText(saveFilename, string.Empty);
                    TreeSettingsModel.treeModel.WriteIntelHexFileToDisk(saveFilename);
                }
                catch (System.IO.IOException ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else { return; }
        }

        /// <summary>
        /// Tells the user what to choose, lets them pick a base hex file and hands its path to the
        /// model's ReadIntelHexFileWithMasteryAndReplaceWithNewTransactions. Cancelling the dialog
        /// leaves filename null and returns without calling the model.
        /// </summary>
        private void ExportMasteryHexButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = null;
            MessageBox.Show("You will now be directed to browse for a base hex file with a Mastery to which you would like to add transactions", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open Hex File to use as base:";
            openFileDialog.Filter = "Hex File (.hex)|*.hex";
            openFileDialog.FilterIndex = 1;

            string myDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.InitialDirectory = myDocumentsDirectory + @"\Azoteq\Resources";
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                filename = openFileDialog.FileName;
            }
            if (filename == null)
            {
                return;
            }
            TreeSettingsModel.treeModel.ReadIntelHexFileWithMasteryAndReplaceWithNewTransactions(filename);
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the IC description from its file on disk, so XML edits made outside the app
            // take effect without a restart.
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(ICModel.CurrentIC.FileName);
            ICModel.CurrentIC.ICDocument = xmlDoc;

            // Setting IsFirstTreeSetup makes the next SetupTree open the log window again if the
            // reloaded XML produces errors or actions.
            TreeSettingsModel.treeModel.IsFirstTreeSetup = true;
            // Drops the Tree module's earlier messages before the rebuild reports its own, so
            // stale entries do not pile up. ToList takes a copy, which lets items be removed from
            // Errors while looping.
            foreach (var item in ICModel.CurrentIC.Errors.Where(er => er.Module == "Tree").ToList())
            {
                ICModel.CurrentIC.Errors.Remove(item);
            }
            // The tree is rebuilt first, then the pop-up is generated again from the reloaded
            // document.
            SetupTree();
            CreatePopUpEventClass.GeneratePopUp();
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Search handler. It rebuilds the full tree, then removes everything that does not match
        /// the lowercased search text, so repeated searches always start from the complete tree.
        /// Matching is a case-insensitive substring test. After pruning, it rebinds the last data
        /// read from the chip, if any, to the new controls.
        /// </summary>
        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            XmlNode rootModegetMuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            string searchText = SearchBox.Text.ToLower();
            // SetupTree runs even for an empty search, so an empty search just restores the full
            // tree.
            SetupTree();
            if (searchText != "")
            {
                // The removal lists collect the items to delete. Removing them only after each
                // loop avoids changing an ItemCollection while it is being enumerated.
                List<UIElement> _removableProp = new List<UIElement>();
                List<UIElement> _removableByte = new List<UIElement>();
                List<UIElement> _removableGroup = new List<UIElement>();

                foreach (TreeGroupTitle treeGroupTitle in Tree.Items)
                {
                    // A group whose title matches is kept whole: it, every byte in it and any
                    // nested byte rows are expanded.
                    if (treeGroupTitle.Title.ToLower().Contains(searchText))
                    {
                        treeGroupTitle.GroupItem.IsExpanded = true;
                        foreach (TreeByteTitle tbt in treeGroupTitle.GroupItem.Items)
                        {
                            tbt.ByteItem.IsExpanded = true;
                            foreach (UIElement element in tbt.ByteItem.Items)
                            {
                                if (element.GetType() == typeof(TreeByteTitle))
                                {
                                    (element as TreeByteTitle).ByteItem.IsExpanded = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The byte list is cleared per group, so only rows belonging to this group
                        // are removed from it below.
                        _removableByte.Clear();
                        foreach (TreeByteTitle tbt in treeGroupTitle.GroupItem.Items)
                        {
                            // A byte whose title matches keeps all its children and expands every
                            // byte row in its group. This branch removes nothing.
                            if (tbt.Title.ToLower().Contains(searchText))
                            {
                                treeGroupTitle.GroupItem.IsExpanded = true;
                                foreach (TreeByteTitle tbtTwo in treeGroupTitle.GroupItem.Items)
                                {
                                    tbtTwo.ByteItem.IsExpanded = true;
                                    foreach (UIElement element in tbtTwo.ByteItem.Items)
                                    {
                                        if (element.GetType() == typeof(TreeByteTitle))
                                        {
                                            (element as TreeByteTitle).ByteItem.IsExpanded = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise each child of the byte is tested on its own. Check
                                // boxes, combo boxes and radio buttons stay if their text or the
                                // byte title matches. A nested byte row stays if its title or the
                                // group title matches.
                                _removableProp.Clear();
                                foreach (UIElement element in tbt.ByteItem.Items)
                                {
                                    if (element.GetType() == typeof(TreeCheckBox))
                                    {
                                        if ((element as TreeCheckBox).CheckTitle.Text.ToLower().Contains(searchText) == false && tbt.Title.ToLower().Contains(searchText) == false)
                                        {
                                            _removableProp.Add(element);
                                        }
                                        else
                                        {
                                            tbt.ByteItem.IsExpanded = true;
                                            treeGroupTitle.GroupItem.IsExpanded = true;
                                        }
                                    }

                                    if (element.GetType() == typeof(TreeComboBox))
                                    {
                                        if ((element as TreeComboBox).ComboText.Text.ToLower().Contains(searchText) == false && tbt.Title.ToLower().Contains(searchText) == false)
                                        {
                                            _removableProp.Add(element);
                                        }
                                        else
                                        {
                                            tbt.ByteItem.IsExpanded = true;
                                            treeGroupTitle.GroupItem.IsExpanded = true;
                                        }
                                    }

                                    if (element.GetType() == typeof(TreeByteTitle))
                                    {
                                        if ((element as TreeByteTitle).Title.ToLower().Contains(searchText) == false && treeGroupTitle.Title.ToLower().Contains(searchText) == false)
                                        {
                                            _removableProp.Add(element);
                                        }
                                        else
                                        {
                                            tbt.ByteItem.IsExpanded = true;
                                            (element as TreeByteTitle).ByteItem.IsExpanded = true;
                                            treeGroupTitle.GroupItem.IsExpanded = true;
                                        }
                                    }

                                    // Sliders and hex/int inputs carry no searchable text of their
                                    // own, so they survive only through the byte title; otherwise
                                    // the whole byte row is queued for removal.
                                    if (element.GetType() == typeof(TreeSliderWithConversion) || element.GetType() == typeof(TreeSliderWithoutConversion) || element.GetType() == typeof(TreeHexIntInput))
                                    {
                                        if (tbt.Title.ToLower().Contains(searchText) == false)
                                        {
                                            _removableByte.Add(tbt);
                                        }
                                        else
                                        {
                                            tbt.ByteItem.IsExpanded = true;
                                            treeGroupTitle.GroupItem.IsExpanded = true;
                                        }
                                    }

                                    if (element.GetType() == typeof(TreeRadioButton))
                                    {
                                        if ((element as TreeRadioButton).RadioText.Text.ToLower().Contains(searchText) == false && tbt.Title.ToLower().Contains(searchText) == false)
                                        {
                                            _removableProp.Add(element);
                                        }
                                        else
                                        {
                                            tbt.ByteItem.IsExpanded = true;
                                            treeGroupTitle.GroupItem.IsExpanded = true;
                                        }
                                    }
                                }
                                foreach (UIElement item in _removableProp)
                                {
                                    tbt.ByteItem.Items.Remove(item);
                                }
                                _removableProp.Clear();
                                // A byte left with no children after pruning is removed too. For
                                // example, searching "gain" in a byte whose only child is a check
                                // box titled "Enable" empties the byte, so it is removed.
                                if (tbt.ByteItem.Items.Count == 0)
                                {
                                    _removableByte.Add(tbt);
                                }
                            }
                        }
                        foreach (UIElement tbt in _removableByte)
                        {
                            treeGroupTitle.GroupItem.Items.Remove(tbt);
                        }
                        _removableByte.Clear();
                        // A group with no bytes left after the removals is queued as well and
                        // taken out of the tree after the loop.
                        if (treeGroupTitle.GroupItem.Items.Count == 0)
                        {
                            _removableGroup.Add(treeGroupTitle);
                        }
                    }
                }

                foreach (UIElement item in _removableGroup)
                {
                    Tree.Items.Remove(item);
                }
                _removableGroup.Clear();

                // Second pass over what survived. It also removes byte rows whose remaining check
                // boxes, combo boxes and nested byte rows all have Visible false, for example
                // controls hidden by an advanced or engineering tag. Any other control type keeps
                // the row.
                foreach (TreeGroupTitle treeGroupTitle in Tree.Items)
                {
                    // Both flags start true and are cleared by the first visible element. A group
                    // is removed only if none of its bytes holds anything visible.
                    bool removeGroup = true;
                    foreach (TreeByteTitle tbt in treeGroupTitle.GroupItem.Items)
                    {
                        bool removeByte = true;
                        foreach (UIElement element in tbt.ByteItem.Items)
                        {
                            if (element.GetType() == typeof(TreeCheckBox))
                            {
                                if ((element as TreeCheckBox).Visible)
                                {
                                    removeByte = false;
                                    removeGroup = false;
                                }
                            }
                            else if (element.GetType() == typeof(TreeByteTitle))
                            {
                                if ((element as TreeByteTitle).Visible)
                                {
                                    removeByte = false;
                                    removeGroup = false;
                                }
                            }
                            else if (element.GetType() == typeof(TreeComboBox))
                            {
                                if ((element as TreeComboBox).Visible)
                                {
                                    removeByte = false;
                                    removeGroup = false;
                                }
                            }
                            else
                            {
                                removeByte = false;
                                removeGroup = false;
                            }
                        }
                        if (removeByte)
                        {
                            _removableByte.Add(tbt);
                        }
                    }
                    if (removeGroup)
                    {
                        _removableGroup.Add(treeGroupTitle);
                    }
                    foreach (UIElement tbt in _removableByte)
                    {
                        treeGroupTitle.GroupItem.Items.Remove(tbt);
                    }
                    _removableByte.Clear();
                }

                foreach (UIElement item in _removableGroup)
                {
                    Tree.Items.Remove(item);
                }
                _removableGroup.Clear();
            }

            // The rebuilt controls are fresh, so the last values read from the chip are applied
            // again, but only when a read has happened.
            if(TreeSettingsModel.treeModel.LastReadData.Count != 0)
            {
                await TreeSettingsModel.treeModel.UpdateSettingsBindingsAsync(rootModegetMuleNode, TreeSettingsModel.treeModel.LastReadData);
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Enter in the search box runs the same search as clicking the search
                // button.
                SearchButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The image toggles the search panel. Opening it focuses the box. Closing it raises
            // the Show All click, so a filtered tree does not stay filtered while the search box
            // is hidden.
            if (SearchBox.Visibility == Visibility.Collapsed)
            {
                SearchBox.Visibility = Visibility.Visible;
                SearchButton.Visibility = Visibility.Visible;
                SearchButtonPanel.Visibility = Visibility.Visible;
                Keyboard.Focus(SearchBox);
            }
            else
            {
                SearchBox.Visibility = Visibility.Collapsed;
                SearchButton.Visibility = Visibility.Collapsed;
                SearchButtonPanel.Visibility = Visibility.Collapsed;
                ShowAllButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Clears the search text, rebuilds the complete tree, and rebinds the last chip data when
        /// any has been read, as the search handler does.
        /// </summary>
        private async void ShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Text = "";

            SetupTree();

            XmlNode rootModegetMuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            if (TreeSettingsModel.treeModel.LastReadData.Count != 0)
            {
                await TreeSettingsModel.treeModel.UpdateSettingsBindings(rootModegetMuleNode, TreeSettingsModel.treeModel.LastReadData);
            }
        }

        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the selected index on the device wrapper registered under key 1, if one
            // exists. It also stores a display name on the model derived from the item text.
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);
            if(dev != null)
                dev.CurrentSelectedDevice = DeviceCombo.SelectedIndex;
            // ToString on a ComboBoxItem gives the type name, a colon and its content. The text
            // after the colon is trimmed and a colon appended; for example, content "Device 1"
            // gives "Device 1:".
            TreeSettingsModel.treeModel.SelectedDeviceName = (DeviceCombo.SelectedItem.ToString().Split(':')[1]).Trim()+":";
        }

        /// <summary>
        /// Shows the device selector only when the Keyboard module lists more than one device. It
        /// then fills one item per child node, "Device 0", "Device 1" and so on. Selecting index 0
        /// raises SelectionChanged, so the model's device name is set straight away.
        /// </summary>
        public void SetupDeviceCombo()
        {
            XmlNode rootModegetDevNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");
            if (rootModegetDevNode != null)
            {
                if (rootModegetDevNode.SelectSingleNode("Devices").ChildNodes.Count > 1)
                {
                    TreeSettingsModel.treeModel.DeviceComboVisibility = Visibility.Visible;
                    int count = 0;
                    foreach (XmlNode device in rootModegetDevNode.SelectSingleNode("Devices").ChildNodes)
                    {
                        DeviceCombo.Items.Add(new ComboBoxItem { Content = "Device " + count.ToString() });
                        count++;
                    }
                    DeviceCombo.SelectedIndex = 0;
                }
                else
                {
                    TreeSettingsModel.treeModel.DeviceComboVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the IC's Tree node. It reads the node's settings
        /// attributes, clears the shared byte, hex and mastery dictionaries, and then creates one
        /// group per memory block and one byte row per byte. It then dispatches each property to
        /// the model handler named by its UIControl value and registers valid bytes by address and
        /// hex index. Search, Show All, Reload and the tree event all call it, and every call
        /// starts again from an empty tree.
        /// </summary>
        public void SetupTree()
        {
            TreeSettingsModel.treeModel.TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            // AmountOfBytesPerAddress defaults to 2 when missing; the missing attribute is also
            // logged as an error.
            TreeSettingsModel.treeModel.amountofbytesperaddress = Int32.Parse(TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"]?.Value ?? "2");
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"] == null)
            {
                XMLValidator.AddMessage(@type: "ERROR", module: "Tree", message: "'AmountOfBytesPerAddress' attribute is not defined on Tree node. This should be set to display byte addresses in Tree, correctly determine addresses in H-file comments and for EEPROM feature.");
            }
            XMLValidator.ValidateUniqueByteNames(TreeSettingsModel.treeModel.TreeNode);

            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings") != null)
            {
                TreeSettingsModel.treeModel.ExpandButtonVisibility = Visibility.Visible;
            }


            int childNodesIndex = -1;
            // The hex-export button appears only when the Tree node declares
            // HexFileDataBlockAddress. That address is parsed as hex into a UInt16, and
            // HexFileDataBlockLength is parsed as a decimal int. Either failure is reported as an
            // error rather than thrown.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"] != null)
            {
                TreeSettingsModel.treeModel.ExportHexButtonVisibility = Visibility.Visible;

                if (TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"] == null)
                {
                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", message: "'HexFileDataBlockLength' attribute is not defined on Tree node, this has to be set if 'HexFileDataBlockAddress' is defined.");
                }


                try
                {
                    TreeSettingsModel.treeModel.HexSettingsStartAddress = Convert.ToUInt16(TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"].Value, 16);
                }
                catch
                {
                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", message: "'HexFileDataBlockAddress' value of '" + TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"].Value + "' can not be parsed as a uint16.");
                }

                try
                {
                    // If HexFileDataBlockLength is absent, reading its Value throws here; the
                    // catch then logs a parse error naming an empty value, in addition to the
                    // earlier missing-attribute error.
                    TreeSettingsModel.treeModel.AmountOfHexBytes = Convert.ToInt32(TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"].Value);
                }
                catch
                {
                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", message: "'HexFileDataBlockLength' value of '" + TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"]?.Value + "' can not be parsed as a int.");
                }
            }
            // The Mastery export button and the advanced-settings check box are switched on by
            // case-insensitive "true" on MasteryEnabled and AdvancedSettings. A missing attribute
            // counts as not true.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["MasteryEnabled"]?.Value.ToLower() == "true")
            {
                TreeSettingsModel.treeModel.ExportMasteryHexButtonVisibility = Visibility.Visible;
            }

            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AdvancedSettings"]?.Value.ToLower() == "true")
            {
                AdvancedCheckbox.Visibility = Visibility.Visible;
            }
            else
            {
                AdvancedCheckbox.Visibility = Visibility.Collapsed;
            }

            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AutoExpand"] == null)
            {
               XMLValidator.AddMessage(@type: "WARNING", module: "Tree", message: "'AutoExpand' attribute is not defined on Tree node, this can be set to 'true' to expand the tree at startup.");
            }
            else if (TreeSettingsModel.treeModel.TreeNode.Attributes["AutoExpand"]?.Value.ToLower() == "true")
            {
                this.AutoExpand = true;
            }
            else
            {
                this.AutoExpand = false;
            }

            // Marks the reconfigure-device button as available when any child of the Buttons
            // module has an element name equal, ignoring case, to the ReconfigureDeviceButtonID
            // attribute. The flag is only ever set here, never cleared.
            XmlNode rootModeButtonNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");
            if (rootModeButtonNode != null)
            {
                foreach (XmlNode button in (rootModeButtonNode != null) ? rootModeButtonNode.ChildNodes : null)
                {
                    if (button.Name.ToLower() == rootModeButtonNode.Attributes["ReconfigureDeviceButtonID"]?.Value.ToLower())
                    {
                        TreeSettingsModel.treeModel.IsReconfigureDeviceButtonAvailable = true;
                        break;
                    }
                }
            }

            // Everything built by a previous call is discarded here, so the dictionaries hold only
            // bytes from this build.
            Tree.Items.Clear();

            ByteDictionary.byteDict.Clear();
            TreeSettingsModel.treeModel.MasteryHexDictionary.Clear();
            TreeSettingsModel.treeModel.HexFileDictionary.Clear();

            foreach (XmlNode memoryBlock in TreeSettingsModel.treeModel.TreeNode.ChildNodes)
            {
                if (memoryBlock.Attributes["Name"] == null)
                {
                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: memoryBlock.Attributes["StartAddress"]?.Value, path: memoryBlock.Name ?? "", message: "'Name' attribute is not defined on Memory Block node.");
                }
                TreeGroupTitle TitleGroupItem = new TreeGroupTitle();
                // The group title falls back to the element name when Name is missing, so the
                // group is still shown after the error is logged.
                TitleGroupItem.Title = memoryBlock.Attributes["Name"]?.Value ?? memoryBlock.Name;
                if (memoryBlock.Attributes["StartAddress"] == null)
                {
                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: memoryBlock.Attributes["StartAddress"]?.Value, path: memoryBlock.Name ?? "", message: "'StartAddress' attribute is not defined on Memory Block node.");
                }
                else
                {
                    // Normalises the start address by splitting on 'x' after lowercasing, so
                    // "0X1a" and "0x1A" both display as "0x1A".
                    TitleGroupItem.GroupAddress.Text = "0x" + memoryBlock.Attributes["StartAddress"].Value.ToLower().Split('x')[1].ToUpper();
                }
                TitleGroupItem.GroupAddress.ToolTip = "Address";
                CommonFunctions.BindData(Tree, TitleGroupItem.TextGrid, "ActualWidth", Control.WidthProperty, new WidthConverter3());
                // Memory blocks default to the "basic" tag. Basic blocks are always visible, while
                // engineering blocks follow the model's IsEngineering through a binding.
                string memBlkTag = memoryBlock.Attributes["Tag"]?.Value ?? "basic";
                if (memBlkTag.ToLower() == "basic")
                {
                    TitleGroupItem.Visible = true;
                }
                else if (memBlkTag.ToLower() == "engineering")
                {
                    CommonFunctions.BindData(TreeSettingsModel.treeModel, TitleGroupItem, "IsEngineering", TreeGroupTitle.VisibleProperty);
                }
                Tree.Items.Add(TitleGroupItem);
                childNodesIndex++;
                int byteIndex = 0;
                int hexMemoryBlockIndex = 0;
                // byteIndex counts only bytes that pass validation while AmountOfBytesPerAddress
                // is set, and it is used to look ahead to a sibling node. hexMemoryBlockIndex
                // counts every child node and offsets the block's HexIndex.
                foreach (XmlNode Byte in memoryBlock.ChildNodes)
                {
                    bool IsByteValid = XMLValidator.ValidateByte(Byte);
                    TreeByteTitle wholeByteItem = new TreeByteTitle
                    {
                        Title = Byte.Attributes["Name"]?.Value,
                        Visible = true,
                        ToolTip = Byte.Attributes["Tooltip"]?.Value
                    };

                    if (IsByteValid)
                    {
                        string address = "0x00";
                        // Address is written as "base_offset". The shown address is the base plus
                        // offset divided by AmountOfBytesPerAddress, plus "_" and offset modulo
                        // that amount when it exceeds 1. For example, "0x10_3" with 2 bytes per
                        // address gives 0x11 and 1.
                        if (TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"] != null)
                        {
                            int amountofbytesperaddress = int.Parse(TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"].Value);
                            // A block StartAddress longer than four characters, such as "0x1000",
                            // selects 16-bit addresses printed as four hex digits; otherwise the
                            // arithmetic is done in a byte and printed as two digits. For example,
                            // "0x10_3" gives "0x0011_1" or "0x11_1".
                            if (memoryBlock.Attributes["StartAddress"]?.Value.Count() > 4)
                            {
                                UInt16 startAddress = (UInt16)((UInt16)(Convert.ToUInt16(Byte.Attributes["Address"].Value.Split('_')[0], 16)) + ((int.Parse(Byte.Attributes["Address"].Value.Split('_')[1])) / amountofbytesperaddress));
                                int startAddressByte = ((int.Parse(Byte.Attributes["Address"].Value.Split('_')[1])) % amountofbytesperaddress);

                                // Looks ahead at the node at byteIndex + 1. If it holds a single
                                // MultiByteProperty_1 whose AddressOfOtherByte names this byte,
                                // the "_n" suffix is left off. Past the last node the list indexer
                                // yields null, so the test is false.
                                if (memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes?.Count == 1 && memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes[0]?.Attributes["UIControl"]?.Value == "MultiByteProperty_1" && memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes[0]?.Attributes["AddressOfOtherByte"]?.Value == Byte.Attributes["Address"].Value)
                                {
                                    address = "0x" + startAddress.ToString("X4").ToUpperInvariant();
                                }
                                else
                                {
                                    if (amountofbytesperaddress > 1)
                                    {
                                        address = "0x" + startAddress.ToString("X4").ToUpperInvariant() + "_" + startAddressByte.ToString();
                                    }
                                    else
                                    {
                                        address = "0x" + startAddress.ToString("X4").ToUpperInvariant();
                                    }
                                }
                            }
                            else
                            {
                                byte startAddress = (byte)((byte)(Convert.ToInt32(Byte.Attributes["Address"].Value.Split('_')[0], 16)) + ((int.Parse(Byte.Attributes["Address"].Value.Split('_')[1])) / amountofbytesperaddress));
                                int startAddressByte = ((int.Parse(Byte.Attributes["Address"].Value.Split('_')[1])) % amountofbytesperaddress);

                                if (memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes?.Count == 1 && memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes[0]?.Attributes["UIControl"]?.Value == "MultiByteProperty_1" && memoryBlock.ChildNodes[byteIndex + 1]?.ChildNodes[0]?.Attributes["AddressOfOtherByte"]?.Value == Byte.Attributes["Address"].Value)
                                {
                                    address = "0x" + startAddress.ToString("X2").ToUpperInvariant();
                                }
                                else
                                {
                                    if (amountofbytesperaddress > 1)
                                    {
                                        address = "0x" + startAddress.ToString("X2").ToUpperInvariant() + "_" + startAddressByte.ToString();
                                    }
                                    else
                                    {
                                        address = "0x" + startAddress.ToString("X2").ToUpperInvariant();
                                    }
                                }
                            }
                            byteIndex++;

                            wholeByteItem.GroupAddress.Text = address;
                            wholeByteItem.GroupAddress.ToolTip = "Address";
                            CommonFunctions.BindData_WidthConverter1(Tree, wholeByteItem.TextGrid, "ActualWidth", Control.WidthProperty);
                        }
                    }

                    // With AutoExpand, every byte row starts expanded.
                    if (AutoExpand)
                    {
                        wholeByteItem.ByteItem.IsExpanded = true;
                    }

                    TitleGroupItem.GroupItem.Items.Add(wholeByteItem);

                    // Bytes default to the "basic" tag and are always visible. Advanced and
                    // engineering bytes bind their visibility to the model's IsAdvanced and
                    // IsEngineering flags.
                    string byteTag = Byte.Attributes["Tag"]?.Value ?? "basic";
                    if (byteTag.ToLower() == "basic")
                    {
                        wholeByteItem.Visible = true;
                    }
                    else if (byteTag.ToLower() == "advanced")
                    {
                        CommonFunctions.BindData(TreeSettingsModel.treeModel, wholeByteItem, "IsAdvanced", TreeByteTitle.VisibleProperty);
                    }
                    else if (byteTag.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(TreeSettingsModel.treeModel, wholeByteItem, "IsEngineering", TreeByteTitle.VisibleProperty);
                    }

                    // A byte holding just one MultiBitProperty gets no row of its own; its
                    // property model is still built below and registered with the byte.
                    if (Byte.ChildNodes.Count == 1)
                    {
                        if (Byte.ChildNodes[0].Attributes["UIControl"]?.Value == "MultiBitProperty")
                        {
                            TitleGroupItem.GroupItem.Items.Remove(wholeByteItem);
                        }
                    }

                    // Collects this byte's property models as the handlers process each child; the
                    // model is stored in ByteDictionary under the byte's Address once all
                    // properties are done.
                    ByteModel byteModel = new ByteModel();
                    byteModel.Name = Byte.Name;

                    foreach (XmlNode prop in Byte.ChildNodes)
                    {
                        // ValidateBit runs for every control except MultiByteProperty. A property
                        // that fails it is skipped by the guarded cases below, but
                        // MultiBitProperty and the two RadioDiscreteValues kinds do not check this
                        // flag.
                        bool hideControlObject = false;
                        if (prop.Attributes["UIControl"]?.Value.ToLower() != "multibyteproperty")
                        {
                            hideControlObject = !XMLValidator.ValidateBit(prop);
                        }
                        bool isVersionMatch = true;
                        if (prop.Attributes["Version"] != null)
                        {
                            isVersionMatch = TreeSettingsModel.treeModel.IsVersionMatch(prop);
                        }
                        string path = prop.ParentNode.ParentNode.Name + "/" + prop.ParentNode.Name + "/" + prop.Name;
                        if (prop.Attributes["UIControl"] == null)
                        {
                            XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: prop.ParentNode.Attributes["Address"]?.Value, path: path ?? "", message: "'UIControl' attribute undefined");
                        }
                        else
                        {
                            // Properties with a Version attribute are filtered by IsVersionMatch,
                            // but only once a device version is known. With CurrentDeviceVersion
                            // null, every property is built.
                            if (isVersionMatch || ICModel.CurrentIC.CurrentDeviceVersion == null)
                            {
                                // The UIControl value is compared in lower case, so "Check" and
                                // "check" select the same handler. Values not listed here create
                                // nothing.
                                switch (prop.Attributes["UIControl"].Value.ToLower())
                                {
                                    case "check":
                                        if (XMLValidator.ValidateCheck(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleCheckControl(prop, byteModel, wholeByteItem, Tree);
                                        }
                                        break;
                                    case "radio":
                                        if (XMLValidator.ValidateRadio(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleRadioControl(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "sliderwithconversion":
                                        if (XMLValidator.ValidateSliderWithConversion(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleSliderWithConversion(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "slider":
                                        if (!hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleSlider(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "hexintinput":
                                        if (XMLValidator.ValidateHexIntInput(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleHexIntInput(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    // Builds the model directly with no tree control. BitsIndex
                                    // and BitsIndexSecondByte are "start-end" ranges; for example,
                                    // "2-5" gives StartIndex 2 and EndIndex 5. AddressOfOtherByte
                                    // names the second byte.
                                    case "multibitproperty":
                                        PropertyModel multiBitProp = new PropertyModel
                                        {
                                            Name = prop.Name,
                                            TypeOfControl = "MultiBitProperty",
                                            PropertyName = prop.Attributes["Name"].Value
                                        };
                                        multiBitProp.StartIndex = int.Parse(prop.Attributes["BitsIndex"].Value.Split('-')[0]);
                                        multiBitProp.EndIndex = int.Parse(prop.Attributes["BitsIndex"].Value.Split('-')[1]);
                                        multiBitProp.StartIndex_2 = int.Parse(prop.Attributes["BitsIndexSecondByte"].Value.Split('-')[0]);
                                        multiBitProp.EndIndex_2 = int.Parse(prop.Attributes["BitsIndexSecondByte"].Value.Split('-')[1]);
                                        multiBitProp.OtherAddress = prop.Attributes["AddressOfOtherByte"].Value;

                                        byteModel.Properties.Add(multiBitProp);
                                        break;
                                    case "multibyteproperty":
                                        if (XMLValidator.ValidateMultiByteProperty(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiByteProperty(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "multibyteproperty_hexintinput":
                                        if (XMLValidator.ValidateMultiByteProperty(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiBytePropertyHexIntInput(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "multibyteproperty_0":
                                        if (XMLValidator.ValidateMultiByteProperty_0(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiByteProperty_0(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "multibyteproperty_0_combobox_discrete":
                                        if (XMLValidator.ValidateMultiByteProperty_0_Combobox_Discrete(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiByteProperty_0_ComboBox_Discrete(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    case "multibyteproperty_0_hexintinput":
                                        if (XMLValidator.ValidateMultiByteProperty_0_HexIntInput(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiByteProperty_0_HexIntInput(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        }
                                        break;
                                    // This handler receives no tree row or Tree, so it only adds
                                    // to the byte model and shows no control.
                                    case "multibyteproperty_1":
                                        if (XMLValidator.ValidateMultiByteProperty_1(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleMultiByteProperty_1(prop, Byte, byteModel);
                                        }
                                        break;
                                    case "combobox":
                                        if (XMLValidator.ValidateComboBox(prop) && !hideControlObject)
                                        {
                                            TreeSettingsModel.treeModel.HandleComboBoxProperty(prop, Byte, byteModel, wholeByteItem, Tree);
                                        }
                                        break;
                                    case "radiodiscretevalues":
                                        TreeSettingsModel.treeModel.HandleRadioDiscreteValues(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        break;
                                    case "radiodiscretevaluesdependant":
                                        TreeSettingsModel.treeModel.HandleRadioDiscreteValuesDependant(prop, Byte, byteModel, wholeByteItem, AutoExpand, Tree);
                                        break;
                                }
                            }
                        }
                    }

                    if (IsByteValid)
                    {
                        // Only valid bytes are registered. A byte's own HexIndex, if present and
                        // not empty, takes precedence. Otherwise the block's HexIndex plus the
                        // byte's position in the block is used; for example, HexIndex 10 gives the
                        // third child index 12.
                        ByteDictionary.SetByte(Byte.Attributes["Address"].Value, byteModel);

                        if (Byte.Attributes["HexIndex"] != null)
                        {
                            if (Byte.Attributes["HexIndex"].Value != "")
                            {
                                if (int.TryParse(Byte.Attributes["HexIndex"].Value, out int result))
                                {
                                    try
                                    {
                                        // Dictionary.Add throws on a duplicate key; the catch
                                        // reports which byte already holds that index, and the
                                        // first byte keeps it.
                                        TreeSettingsModel.treeModel.HexFileDictionary.Add(result, byteModel);
                                    }
                                    catch
                                    {
                                        XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: Byte.Attributes["Address"].Value, path: Byte.ParentNode.Name + "/" + Byte.Name, message: "'HexIndex' ('" + Byte.Attributes["HexIndex"].Value + "')  has already been used for another byte: " + TreeSettingsModel.treeModel.HexFileDictionary[result].Name);
                                    }
                                }
                                else
                                {
                                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: Byte.Attributes["Address"].Value, path: Byte.ParentNode.Name + "/" + Byte.Name, message: "'HexIndex' ('" + Byte.Attributes["HexIndex"].Value + "')  can not be parsed");
                                }
                            }
                        }
                        else if (memoryBlock.Attributes["HexIndex"] != null)
                        {
                            try
                            {
                                TreeSettingsModel.treeModel.HexFileDictionary.Add(int.Parse(memoryBlock.Attributes["HexIndex"].Value) + hexMemoryBlockIndex, byteModel);
                            }
                            catch
                            {
                                // The block-level catch separates the two failures: an unparsable
                                // HexIndex, or a duplicate index, for which the message names the
                                // byte that holds it.
                                if (!int.TryParse(memoryBlock.Attributes["HexIndex"].Value, out int hexIndex))
                                {
                                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: Byte.Attributes["Address"].Value, path: Byte.ParentNode.Name + "/" + Byte.Name, message: "'HexIndex' ('" + memoryBlock.Attributes["HexIndex"].Value + "')  can not be parsed");
                                }
                                else
                                {
                                    hexIndex += hexMemoryBlockIndex;
                                    XMLValidator.AddMessage(@type: "ERROR", module: "Tree", address: Byte.Attributes["Address"].Value, path: Byte.ParentNode.Name + "/" + Byte.Name, message: "'HexIndex' ('" + hexIndex + "')  has already been used for another byte: " + TreeSettingsModel.treeModel.HexFileDictionary[hexIndex].Name);
                                }
                            }
                        }
                    }

                    // Byte rows whose handlers added no controls are dropped, and below, groups
                    // left without rows are dropped as well.
                    if (wholeByteItem.ByteItem.Items.Count == 0)
                    {
                        TitleGroupItem.GroupItem.Items.Remove(wholeByteItem);
                    }
                    hexMemoryBlockIndex++;
                }

                if (TitleGroupItem.GroupItem.Items.Count == 0)
                {
                    Tree.Items.Remove(TitleGroupItem);
                }

            } // end of foreach.Tree node
            // Runs after all bytes exist, because it looks up property models that may belong to
            // bytes built later in the loop.
            SetupMathArgumentsToUpdateProperties();

            // When the IC has a Trackpad module, the model adds its input grid to the tree and
            // sets up its property models after the normal groups.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
            {
                TreeSettingsModel.treeModel.AddTrackpadInputGridToTree();
                TreeSettingsModel.treeModel.SetupTrackpadPropertyModels();
            }

            // The log window opens automatically only on the first build, or the first after a
            // reload, and only if any ERROR or ACTION message has been recorded.
            if (TreeSettingsModel.treeModel.IsFirstTreeSetup)
            {
                if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
                {
                    XMLValidator.LogWindow.Show();
                }
                TreeSettingsModel.treeModel.IsFirstTreeSetup = false;
            }
        }

        /// <summary>
        /// Links each slider with conversion that the model collected in
        /// properties_containing_tree_arguments to the property models its argument nodes name.
        /// Each such model gets the slider added to PropertiesToUpdate and UpdateOtherProperties
        /// set, so a change to that property can refresh the dependent slider. Every entry is cast
        /// to TreeSliderWithConversion.
        /// </summary>
        public void SetupMathArgumentsToUpdateProperties()
        {
            foreach (UIElement ele in TreeSettingsModel.treeModel.properties_containing_tree_arguments)
            {
                foreach (var treeProperty in (ele as TreeSliderWithConversion).argumentnodes)
                {
                    PropertyModel pp = TreeSettingsModel.treeModel.GetPropertyModelByNode(treeProperty.Value);
                    pp.PropertiesToUpdate.Add((ele as TreeSliderWithConversion).TreeSlider);
                    pp.UpdateOtherProperties = true;
                }
            }
        }

    }
}
