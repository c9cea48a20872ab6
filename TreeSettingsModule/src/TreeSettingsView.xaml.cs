/*
 * Builds an editable settings tree from the "/IC/Modules/Tree" node of the current IC XML
 * document, and hosts the buttons that read, write, export, reload and search those settings.
 * SetupTree is the core: it clears the tree and the shared byte and hex dictionaries, then walks
 * memory blocks, bytes and properties, validating each one and handing it to a matching
 * TreeSettingsModel.treeModel handler that creates the control and its PropertyModel. Search,
 * show-all and reload all rerun SetupTree, so the tree is always rebuilt from the XML rather than
 * patched. Chip reads and writes and hex export are passed on to the shared model singleton. The
 * static pop-up and edit windows are hidden instead of closed, so the same instances can be shown
 * again.
 */
using BackEnd;
using CommonModule;
using CommonModule.XMLErrorMessages;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.UserControls;
using Microsoft.Win32;

namespace TreeSettingsModule
{
    public partial class TreeSettingsView : UserControl
    {
        /// <summary>
        /// Static, so every instance of the view shares one pop-up settings control, created when
        /// the type is first used.
        /// </summary>
        public static PopUpSettingsView PopUpUC = new PopUpSettings.PopUpSettingsView();
        /// <summary>
        /// Shared window for the pop-up settings; its Closing handler hides it instead of closing,
        /// because a closed WPF window cannot be shown again.
        /// </summary>
        public static Window PopUpSettingsWindow = new Window { Title = "Settings", Content = PopUpUC, WindowStartupLocation = WindowStartupLocation.CenterScreen, Topmost = false };
        /// <summary>
        /// The edit-tree control is bound to the CreateTreeModel singleton, so its state outlives
        /// each showing of the window.
        /// </summary>
        public static CreateTreeView CreateTreeUC = new CreateTreeView { DataContext = CreateTreeModel.createTreeModel };
        /// <summary>
        /// Fixed-size modal editor window; like the pop-up it is hidden on close so the static
        /// instance stays usable.
        /// </summary>
        public static Window EditTreeWindow = new Window { Title = "Edit Tree", Content = CreateTreeUC, Width = 1000, Height = 770, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        /// <summary>
        /// Command that ExpandSettingsButton_Click binds to Ctrl+E on the pop-up window to toggle
        /// the engineering settings.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// Loaded can fire more than once, for example when the control is taken out of the visual
        /// tree and put back. This flag makes the first-load setup run once, which matters because
        /// SetupDeviceCombo adds combo items without clearing them first.
        /// </summary>
        private bool UserControlLoaded = false;
        /// <summary>
        /// Set from the Tree node's AutoExpand attribute in SetupTree and read there to expand byte
        /// items as they are created. When the attribute is missing the property keeps its current
        /// value, which is false on a new instance.
        /// </summary>
        public bool AutoExpand { get; set; }

        /// <summary>
        /// Sets the shared tree model as DataContext and subscribes to three Prism events, so other
        /// modules can trigger a rebuild, a read or a write without a reference to this view.
        /// </summary>
        public TreeSettingsView()
        {
            //Initializing UI component
            InitializeComponent();
            //Setting initial DataContext to TreeSettingsModel
            this.DataContext = TreeSettingsModel.treeModel;

            //Subscribing to Button Press Events

            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { SetupTree(); });
            // Uses the same model call as ReadFromChipButton_Click, so the event and the button
            // behave the same way.
            EventAg.ReadButtonPressAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { TreeSettingsModel.treeModel.ReadAllFromChip(); });
            EventAg.WriteButtonPressAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { TreeSettingsModel.treeModel.WriteChangesToChip(); });
        }
        /// <summary>
        /// One-time initialisation: the tree is built first, then the device selector, then the
        /// pop-up generation is started.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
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
        /// <summary>
        /// After the user confirms, decodes the device's recent-settings header file from the app
        /// data folder. The path is built by plain concatenation, so AppDataPath must end with a
        /// separator. Once decoding has been awaited, the link is collapsed so it is not offered
        /// again.
        /// </summary>
        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to load the last settings written to the chip?", "Recent Settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                await TreeSettingsModel.treeModel.DecodeHFile(ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_RecentSettings.h", false, true);
                TreeSettingsModel.treeModel.LoadLastSettingsVisibility = Visibility.Collapsed;
            }
                
        }
        /// <summary>
        /// ShowDialog blocks until the window is hidden. The Closing handler turns a close into a
        /// hide, so the dialog returns while the window instance stays reusable.
        /// </summary>
        private void EditTreeButton_Click(object sender, RoutedEventArgs e)
        {
            EditTreeWindow.Closing += Window_Closing;
            EditTreeWindow.ShowDialog();
        }
        /// <summary>
        /// Cancelling the close and hiding instead keeps the static EditTreeWindow valid for the
        /// next ShowDialog call.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            EditTreeWindow.Hide();
        }
        /// <summary>
        /// Sizes and shows the non-modal pop-up settings window from the PopUpSettings node's
        /// WindowWidth and WindowHeight attributes. SetupTree makes the expand button visible when
        /// that node exists.
        /// </summary>
        private void ExpandSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var headerSettings = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings");

            // Width and minimum width both default to 700 when WindowWidth is missing. The
            // invariant culture makes a value such as "700.5" parse with a dot in any locale.
            PopUpSettingsWindow.Width = double.Parse((headerSettings.Attributes["WindowWidth"]?.Value ?? "700"), CultureInfo.InvariantCulture);
            PopUpSettingsWindow.MinWidth = double.Parse((headerSettings.Attributes["WindowWidth"]?.Value ?? "700"), CultureInfo.InvariantCulture);
            // Height defaults to 750 and is capped at 770. WindowHeight="900" gives 770, "600"
            // gives 600, and a missing attribute gives 750.
            if (double.Parse((headerSettings.Attributes["WindowHeight"]?.Value ?? "750"), CultureInfo.InvariantCulture) > 770)
            {
                PopUpSettingsWindow.Height = 770;
            }
            else
            {
                PopUpSettingsWindow.Height = double.Parse((headerSettings.Attributes["WindowHeight"]?.Value ?? "750"), CultureInfo.InvariantCulture);
            }

            // Adds a binding that routes Ctrl+E on the pop-up window to
            // NewCommandBinding_Executed. The gesture is attached to the static command and the
            // binding to the static window.
            CommandBinding engineeringSettingsCommandBinding = new CommandBinding();
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));

            engineeringSettingsCommandBinding.Command = EngineeringSettingsCommand;
            engineeringSettingsCommandBinding.Executed += NewCommandBinding_Executed;

            PopUpSettingsWindow.CommandBindings.Add(engineeringSettingsCommandBinding);

            // The Closing handler makes closing the pop-up a hide, so this shared window can be
            // opened again by the next click.
            PopUpSettingsWindow.Closing += PopUpSettingsWindow_Closing;
            // Show is non-modal, so the tree stays usable. Activate brings an already open window
            // to the front.
            PopUpSettingsWindow.Show();
            PopUpSettingsWindow.Activate();
            PopUpSettingsWindow.BringIntoView();

            //Focus updated window if minimized
            if (PopUpSettingsWindow.WindowState == WindowState.Minimized)
            {
                PopUpSettingsWindow.WindowState = WindowState.Normal;
            }
        }
        /// <summary>
        /// Same hide-instead-of-close pattern as Window_Closing, for the pop-up settings window.
        /// </summary>
        private void PopUpSettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            PopUpSettingsWindow.Hide();
        }
        /// <summary>
        /// Runs on the Ctrl+E gesture bound in ExpandSettingsButton_Click.
        /// </summary>
        private void NewCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleEngineeringSettingsClass.ToggleEngineeringSettings();
        }
        /// <summary>
        /// Exports a hex file in four steps. It picks a base hex file and loads it into the model,
        /// has the model replace the settings data in it, names the output after the device, app
        /// version and an MD5 of the new content, and then saves it where the user chooses.
        /// </summary>
        private void ExportHexButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = null;

            // Three cases. Engineering mode without generic software asks whether to browse for a
            // custom base. Generic software always browses, whatever the engineering flag. Every
            // other case uses the device's default hex file from XMLDataPath.
            if (TreeSettingsModel.treeModel.IsEngineering && !TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                if (System.Windows.MessageBox.Show("Load custom hex file?", "Custom Hex", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The user may browse for a base file or cancel; filename stays null unless a
                    // file is chosen.
                    filename = null;

                    OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    openFileDialog.Title = "Open Hex File to use as base:";
                    openFileDialog.Filter = "Hex File (.hex)|*.hex";
                    openFileDialog.FilterIndex = 1;
                    string personal = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    openFileDialog.InitialDirectory = personal + "\\Obvevo\\Resources";

                    if (openFileDialog.ShowDialog() == true)
                    {
                        filename = openFileDialog.FileName;
                        TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                    }

                    // A cancelled open dialog leaves filename null, so the export stops before any
                    // data is replaced or saved.
                    if (filename == null)
                        return;
                }
                else
                {
                    // Answering "No" falls back to the device's stock hex file, named after
                    // DeviceName, in the XML data folder.
                    filename = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + ".hex";
                    TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                }

            }
            else if (TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                // Generic software has no stock hex file to fall back on, so the user must pick a
                // base file.
                Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
                openFileDialog1.Title = "Open Hex File to use as base:";
                openFileDialog1.Filter = "Hex File (.hex)|*.hex";
                openFileDialog1.FilterIndex = 1;
                string personal1 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                openFileDialog1.InitialDirectory = personal1 + "\\Obvevo\\Resources";

                if (openFileDialog1.ShowDialog() == true)
                {
                    filename = openFileDialog1.FileName;
                    TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
                }

                // Cancelling here also stops the export before anything is replaced.
                if (filename == null)
                    return;
            }
            else
            {
                // Without engineering or generic mode the stock device hex file is always the
                // base.
                filename = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + ".hex";
                TreeSettingsModel.treeModel.ReadIntelHexFile(filename);
            }


            // Replaces the data block in the loaded lines; the lines held in IntelHexFile are then
            // used both for the hash and for the file written to disk.
            TreeSettingsModel.treeModel.ReplaceDataInIntelHexFile(filename);
            // Lines are joined with the platform newline and a trailing newline is appended, so
            // the hash covers the whole text in line order. Any change to a setting changes the
            // hash and so the suggested file name.
            String hexfile = String.Join(Environment.NewLine, TreeSettingsModel.treeModel.IntelHexFile);
            var sb = new StringBuilder();
            sb.Append(hexfile);
            sb.Append(Environment.NewLine);

            string generatedHash = CommonFunctions.CreateMD5(sb.ToString());

            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Suggested name is DeviceName, "_v", major and minor version and the hash. A device
            // "X" at version 1.2 gives "X_v1.2_" followed by the hash.
            dlg.FileName = ICModel.CurrentIC.DeviceName + "_v" + TreeSettingsModel.treeModel.AppMajorVersion + "." + TreeSettingsModel.treeModel.AppMinorVersion + "_" + generatedHash;
            dlg.DefaultExt = ".hex";
            dlg.Filter = "Hex File (.hex)|*.hex";
            string personal2 = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Starts the save dialog in a fixed subfolder of the user's Documents folder, the same
            // one the open dialogs use.
            dlg.InitialDirectory = personal2 + "\\Obvevo\\Resources";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            string filename1 = null;
            if (result == true)
            {
                // Save document
                filename1 = dlg.FileName;
                try
                {
                    // Truncates any existing file first, so WriteIntelHexFileToDisk starts from an
                    // empty file even when overwriting.
                    File.WriteAllText(filename1, string.Empty);
                    TreeSettingsModel.treeModel.WriteIntelHexFileToDisk(filename1);
                }
                catch (IOException ex)
                {
                    // Only IOException is caught and shown. Other exceptions, such as an
                    // access-denied UnauthorizedAccessException, are not caught here.
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                return;
            }

            
        }

        /// <summary>
        /// After an information message, the user picks a base hex file that contains a Mastery.
        /// Cancelling returns; otherwise the model reads that file and writes the new transactions
        /// into it.
        /// </summary>
        private void ExportMasteryHexButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = null;
            System.Windows.MessageBox.Show("You will now be directed to browse for a base hex file with a Mastery to which you would like to add transactions", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "Open Hex File to use as base:";
            openFileDialog.Filter = "Hex File (.hex)|*.hex";
            openFileDialog.FilterIndex = 1;
            string personal = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            openFileDialog.InitialDirectory = personal + "\\Obvevo\\Resources";

            if (openFileDialog.ShowDialog() == true)
            {
                filename = openFileDialog.FileName;
            }

            if (filename == null)
                return;

            TreeSettingsModel.treeModel.ReadIntelHexFileWithMasteryAndReplaceWithNewTransactions(filename);
        }

        /// <summary>
        /// Reloads the IC XML from its file on disk and rebuilds the tree from the fresh document,
        /// so external edits to the XML take effect without a restart.
        /// </summary>
        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            XmlDocument newICDoc = new XmlDocument();
            newICDoc.Load(ICModel.CurrentIC.FileName);
            ICModel.CurrentIC.ICDocument = newICDoc;

            // Setting IsFirstTreeSetup again lets the SetupTree below show the log window if the
            // reloaded XML has errors.
            TreeSettingsModel.treeModel.IsFirstTreeSetup = true;
            // Clears the old Tree-module messages before revalidation adds new ones. The matches
            // are copied into a new list first, because removing from Errors while enumerating the
            // Where query would throw.
            new List<XMLValidatorMessage>(ICModel.CurrentIC.Errors.Where(er => er.Module == "Tree")).ForEach(o => ICModel.CurrentIC.Errors.Remove(o));
            // Tree is rebuilt before the pop-up is regenerated, the same order as in
            // UserControl_Loaded.
            SetupTree();
            CreatePopUpEventClass.GeneratePopUp();
        }
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Search handler. It rebuilds the full tree first, so the results of an earlier search are
        /// undone, then prunes the tree to what matches the lower-cased term. An empty term just
        /// rebuilds and refreshes the bindings.
        /// </summary>
        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var treeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

            string term = SearchBox.Text.ToLower();

            SetupTree();
            if (term != "")
            {
                List<UIElement> group_items = new List<UIElement>();
                List<UIElement> byte_items = new List<UIElement>();
                List<UIElement> items_tobe_removed_from_tree = new List<UIElement>();

                // Casts every top-level item to TreeGroupTitle, so the tree root is expected to
                // hold only group titles at this point.
                foreach (TreeGroupTitle mgGroup in Tree.Items)
                {
                    // A group whose title matches is kept whole: it and all its bytes, plus any
                    // nested byte titles, are expanded and nothing in it is filtered.
                    if (mgGroup.Title.ToLower().Contains(term))
                    {
                        mgGroup.GroupItem.IsExpanded = true;
                        foreach (TreeByteTitle bitem in mgGroup.GroupItem.Items)
                        {
                            bitem.ByteItem.IsExpanded = true;
                            foreach (var property in bitem.ByteItem.Items)
                            {
                                if (property.GetType() == typeof(TreeByteTitle))
                                {
                                    (property as TreeByteTitle).ByteItem.IsExpanded = true;
                                }
                            }
                        }
                        continue;
                    }

                    // Removals are collected in lists and applied after each loop, because
                    // changing an ItemCollection while enumerating it throws
                    // InvalidOperationException.
                    items_tobe_removed_from_tree.Clear();
                    foreach (TreeByteTitle Bitem in mgGroup.GroupItem.Items)
                    {
                        // A byte whose title matches expands every byte of its group and keeps all
                        // its own properties. The continue moves on to the next byte, so later
                        // bytes in the same group are still filtered.
                        if (Bitem.Title.ToLower().Contains(term))
                        {
                            mgGroup.GroupItem.IsExpanded = true;
                            foreach (TreeByteTitle bitem in mgGroup.GroupItem.Items)
                            {
                                bitem.ByteItem.IsExpanded = true;
                                foreach (var property in bitem.ByteItem.Items)
                                {
                                    if (property.GetType() == typeof(TreeByteTitle))
                                    {
                                        (property as TreeByteTitle).ByteItem.IsExpanded = true;
                                    }
                                }
                            }
                            continue;
                        }

                        // Collects the controls of this byte that do not match, to be removed
                        // after the inner loop.
                        byte_items.Clear();
                        foreach (UIElement item in Bitem.ByteItem.Items)
                        {
                            if (item.GetType() == typeof(TreeCheckBox))
                            {
                                // A check box stays when its label contains the term. For example,
                                // with term "mute", a check box titled "Mute output" is kept and
                                // its byte and group expanded.
                                if (!(item as TreeCheckBox).CheckTitle.Text.ToLower().Contains(term) && !Bitem.Title.ToLower().Contains(term))
                                {
                                    byte_items.Add(item);
                                }
                                else
                                {
                                    Bitem.ByteItem.IsExpanded = true;
                                    mgGroup.GroupItem.IsExpanded = true;
                                }

                            }
                            if (item.GetType() == typeof(TreeComboBox))
                            {
                                if (!(item as TreeComboBox).ComboText.Text.ToLower().Contains(term) && !Bitem.Title.ToLower().Contains(term))
                                {
                                    byte_items.Add(item);
                                }
                                else
                                {
                                    Bitem.ByteItem.IsExpanded = true;
                                    mgGroup.GroupItem.IsExpanded = true;
                                }
                            }
                            // A nested byte title is kept when its own title or its group's title
                            // matches.
                            if (item.GetType() == typeof(TreeByteTitle))
                            {
                                if (!(item as TreeByteTitle).Title.ToLower().Contains(term) && !mgGroup.Title.ToLower().Contains(term))
                                {
                                    byte_items.Add(item);
                                }
                                else
                                {
                                    Bitem.ByteItem.IsExpanded = true;
                                    (item as TreeByteTitle).ByteItem.IsExpanded = true;
                                    mgGroup.GroupItem.IsExpanded = true;
                                }
                            }
                            // Sliders and hex inputs have no searchable text. Unless the byte
                            // title matches, the whole byte is queued for removal from the group,
                            // even if other controls in that byte matched.
                            if (item.GetType() == typeof(TreeSliderWithConversion) || item.GetType() == typeof(TreeSliderWithoutConversion) || item.GetType() == typeof(TreeHexIntInput))
                            {
                                if (!Bitem.Title.ToLower().Contains(term))
                                {
                                    items_tobe_removed_from_tree.Add(Bitem);
                                }
                                else
                                {
                                    Bitem.ByteItem.IsExpanded = true;
                                    mgGroup.GroupItem.IsExpanded = true;
                                }
                            }
                            if (item.GetType() == typeof(TreeRadioButton))
                            {
                                if (!(item as TreeRadioButton).RadioText.Text.ToLower().Contains(term) && !Bitem.Title.ToLower().Contains(term))
                                {
                                    byte_items.Add(item);
                                }
                                else
                                {
                                    Bitem.ByteItem.IsExpanded = true;
                                    mgGroup.GroupItem.IsExpanded = true;
                                }
                            }
                        }
                        // Removes the non-matching controls now that iteration over the byte's
                        // items is finished.
                        foreach (var byte_item in byte_items)
                        {
                            Bitem.ByteItem.Items.Remove(byte_item);
                        }
                        byte_items.Clear();
                        // Trace: with term "gain", a byte "Volume" whose only control is check box
                        // "Mute" loses that control, drops to zero items, and is queued for
                        // removal.
                        if (Bitem.ByteItem.Items.Count == 0) //if all properties removed the remove byte object from tree
                        {
                            items_tobe_removed_from_tree.Add(Bitem);
                        }
                    }
                    // Applies the byte removals for this group after its byte loop has finished.
                    foreach (var item in items_tobe_removed_from_tree)
                    {
                        mgGroup.GroupItem.Items.Remove(item);
                    }
                    items_tobe_removed_from_tree.Clear();
                    // A group left with no bytes is queued and removed from the root after the
                    // group loop.
                    if (mgGroup.GroupItem.Items.Count == 0) //if all byte objects removed the remove group object from tree
                    {
                        group_items.Add(mgGroup);
                    }
                }

                foreach (var mg_group_item in group_items)
                {
                    Tree.Items.Remove(mg_group_item);
                }
                group_items.Clear();

                //checking again to make sure nothing is left
                foreach (TreeGroupTitle mgGroup in Tree.Items)
                {
                    // Any kept byte clears removeGroup, so a group is dropped only when none of
                    // its bytes keeps a visible control.
                    bool removeGroup = true;
                    foreach (TreeByteTitle bitem in mgGroup.GroupItem.Items)
                    {
                        bool removeByte = true;

                        foreach (var item in bitem.ByteItem.Items)
                        {
                            if (item.GetType() == typeof(TreeCheckBox))
                            {
                                if ((item as TreeCheckBox).Visible)
                                {
                                    removeByte = false;
                                    removeGroup = false;

                                }
                            }
                            else if (item.GetType() == typeof(TreeByteTitle))
                            {
                                if ((item as TreeByteTitle).Visible)
                                {
                                    removeByte = false;
                                    removeGroup = false;
                                }
                            }
                            else if (item.GetType() == typeof(TreeComboBox))
                            {
                                if ((item as TreeComboBox).Visible)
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
                            items_tobe_removed_from_tree.Add(bitem);

                        }
                    }
                    // The group is queued here, but its byte removals below still run so the
                    // group's items stay consistent until the root removal.
                    if (removeGroup)
                    {
                        group_items.Add(mgGroup);

                    }
                    foreach (var item in items_tobe_removed_from_tree)
                    {
                        mgGroup.GroupItem.Items.Remove(item);
                    }
                    items_tobe_removed_from_tree.Clear();

                }
                foreach (var item in group_items)
                {
                    Tree.Items.Remove(item);
                }
                group_items.Clear();
            }
            // The rebuilt controls are new, so the last data read from the chip is passed to the
            // model again to update their bindings. Skipped when nothing has been read yet.
            if (TreeSettingsModel.treeModel.LastReadData.Count != 0)
            {
                await TreeSettingsModel.treeModel.UpdateSettingsBindingsAsync(treeNode, TreeSettingsModel.treeModel.LastReadData);
            }
        }
        /// <summary>
        /// Enter raises the search button's Click event, so pressing Enter behaves the same as
        /// clicking it.
        /// </summary>
        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                SearchButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        /// <summary>
        /// Toggles the search box, its button and the panel. Opening focuses the box for typing.
        /// Closing raises the show-all click, which clears the term and restores the full tree.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SearchBox.Visibility == Visibility.Collapsed)
            {
                SearchBox.Visibility = Visibility.Visible;
                SearchButton.Visibility = Visibility.Visible;
                SearchButtonPanel.Visibility = Visibility.Visible;
                System.Windows.Input.Keyboard.Focus(SearchBox);
            }
            else
            {
                SearchBox.Visibility = Visibility.Collapsed;
                SearchButton.Visibility = Visibility.Collapsed;
                SearchButtonPanel.Visibility = Visibility.Collapsed;
                ShowAllButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        /// <summary>
        /// Clears the term and rebuilds the unfiltered tree, then, as after a search, passes the
        /// last read chip data back to the model for the new controls.
        /// </summary>
        private async void ShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Text = "";
            SetupTree();
            //refresh settings
            var treeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            if (TreeSettingsModel.treeModel.LastReadData.Count != 0)
            {
                await TreeSettingsModel.treeModel.UpdateSettingsBindings(treeNode, TreeSettingsModel.treeModel.LastReadData);
            }
        }

        /// <summary>
        /// Handle the behaviour when selection has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Select changed event arguments.</param>
        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When DeviceDictionary returns a wrapper, stores the combo's selected index in it as
            // the current device.
            DeviceWrapper deviceWrapper = DeviceDictionary.GetDevDict(1);
            if (deviceWrapper != null)
            {
                deviceWrapper.CurrentSelectedDevice = DeviceCombo.SelectedIndex;
            }
            // The items are ComboBoxItems, whose ToString gives the type name, a colon and the
            // content. Splitting on ':' and trimming takes the content, and a colon is appended:
            // "Device 1" becomes "Device 1:".
            TreeSettingsModel.treeModel.SelectedDeviceName = DeviceCombo.SelectedItem.ToString().Split(':')[1].Trim() + ":";
        }
        /// <summary>
        /// Shows a device selector only when the Keyboard node's Devices element has more than one
        /// child. Items are named by zero-based position, so three devices give "Device 0" to
        /// "Device 2". Items are appended without clearing, which is why this runs only on first
        /// load.
        /// </summary>
        public void SetupDeviceCombo()
        {
            var keyboardNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");
            if (keyboardNode != null)
            {
                if (keyboardNode.SelectSingleNode("Devices").ChildNodes.Count > 1)
                {
                    TreeSettingsModel.treeModel.DeviceComboVisibility = Visibility.Visible;

                    int deviceNumber = 0;
                    foreach (XmlNode device in keyboardNode.SelectSingleNode("Devices").ChildNodes)
                    {
                        DeviceCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Device " + deviceNumber.ToString() });
                        deviceNumber++;
                    }
                    // Selecting index 0 raises SelectionChanged, which sets the initial device and
                    // SelectedDeviceName.
                    DeviceCombo.SelectedIndex = 0;
                }
                else
                {
                    TreeSettingsModel.treeModel.DeviceComboVisibility = Visibility.Collapsed;
                }
            }

        }
        /// <summary>
        /// Rebuilds the whole tree from the Tree XML node. It reads the node's attributes into the
        /// model and logs missing or bad ones, clears the tree and dictionaries, then creates
        /// group, byte and property controls through the model handlers, registering validated
        /// bytes by address and hex index. It finishes by wiring slider math arguments, adding
        /// trackpad items and, on the first setup only, showing the log when errors exist.
        /// </summary>
        public void SetupTree()
        {
            // Everything below reads TreeNode, so a document without "/IC/Modules/Tree" fails
            // here.
            TreeSettingsModel.treeModel.TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
            TreeSettingsModel.treeModel.FirstBarEnableBitsCheck = true;
            // Defaults to 2 bytes per address when the attribute is missing, and logs an error,
            // because byte address labels depend on it.
            TreeSettingsModel.treeModel.amountofbytesperaddress = int.Parse(TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"]?.Value ?? "2");
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"] == null)
            {
                XMLValidator.AddMessage("ERROR", "Tree", "'AmountOfBytesPerAddress' attribute is not defined on Tree node. This should be set to display byte addresses in Tree, correctly determine addresses in H-file comments and for EEPROM feature.");
            }

            XMLValidator.ValidateUniqueByteNames(TreeSettingsModel.treeModel.TreeNode);

            //Pop-Up Settings print
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/PopUpSettings") != null)
            {
                // Only ever set to Visible here; the expand button's handler reads the
                // PopUpSettings node this check looks for.
                TreeSettingsModel.treeModel.ExpandButtonVisibility = Visibility.Visible;
            }

            int item_count = -1;
            // A hex data block address enables hex export. Its length is also required, and a
            // missing length is reported here and again by the failed parse below.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"] != null)
            {
                TreeSettingsModel.treeModel.ExportHexButtonVisibility = Visibility.Visible;
                if (TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Tree", "'HexFileDataBlockLength' attribute is not defined on Tree node, this has to be set if 'HexFileDataBlockAddress' is defined.");
                }
                try
                {

                    // Parsed as base 16. Convert.ToUInt16 with base 16 accepts an optional "0x"
                    // prefix, so "0x7C00" gives 31744. A bad value or one above 0xFFFF is logged,
                    // and the model keeps its previous start address.
                    TreeSettingsModel.treeModel.HexSettingsStartAddress = Convert.ToUInt16(TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"].Value, 16);
                }
                catch
                {
                    XMLValidator.AddMessage("ERROR", "Tree", "'HexFileDataBlockAddress' value of '" + TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockAddress"].Value + "' can not be parsed as a uint16.");
                }
                try
                {
                    // Parsed as decimal. A missing attribute throws on .Value, which the catch
                    // logs using the null-conditional read.
                    TreeSettingsModel.treeModel.AmountOfHexBytes = Convert.ToInt32(TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"].Value);
                }
                catch
                {
                    XMLValidator.AddMessage("ERROR", "Tree", "'HexFileDataBlockLength' value of '" + TreeSettingsModel.treeModel.TreeNode.Attributes["HexFileDataBlockLength"]?.Value + "' can not be parsed as a int.");
                }
            }
            // Compared case-insensitively; the Mastery export button is only ever made visible
            // here, never hidden.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["MasteryEnabled"]?.Value.ToLower() == "true")
            {
                TreeSettingsModel.treeModel.ExportMasteryHexButtonVisibility = Visibility.Visible;
            }
            // The advanced check box is shown or hidden on every rebuild, following the
            // AdvancedSettings attribute.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AdvancedSettings"]?.Value.ToLower() == "true")
            {
                AdvancedCheckbox.Visibility = Visibility.Visible;
            }
            else
            {
                AdvancedCheckbox.Visibility = Visibility.Collapsed;
            }

            // A missing AutoExpand attribute only logs an INFO message and leaves AutoExpand
            // unchanged; any value other than "true", in any case, turns it off.
            if (TreeSettingsModel.treeModel.TreeNode.Attributes["AutoExpand"] == null)
            {
                XMLValidator.AddMessage("INFO", "Tree", "'AutoExpand' attribute is not defined on Tree node, this can be set to 'true' to expand the tree at startup.");
            }
            else
            {
                if (TreeSettingsModel.treeModel.TreeNode.Attributes["AutoExpand"]?.Value.ToLower() == "true")
                {
                    AutoExpand = true;
                }
                else
                {
                    AutoExpand = false;
                }
            }


            var buttonNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");

            // The reconfigure button is available when a child of Buttons has an element name
            // equal, ignoring case, to the ReconfigureDeviceButtonID attribute. The flag is only
            // ever set true here.
            if (buttonNode != null)
            {
                foreach (XmlNode button in buttonNode?.ChildNodes)
                {
                    if (button.Name.ToLower() == buttonNode.Attributes["ReconfigureDeviceButtonID"]?.Value.ToLower())
                    {
                        TreeSettingsModel.treeModel.IsReconfigureDeviceButtonAvailable = true;
                        break;
                    }
                }
            }

            //Setting up Tree
            Tree.Items.Clear();
            // Clearing the dictionaries before rebuilding matters: otherwise HexFileDictionary.Add
            // would hit the entries from the previous build and log every hex index as a
            // duplicate.
            ByteDictionary.byteDict.Clear();
            TreeSettingsModel.treeModel.MasteryHexDictionary.Clear();
            TreeSettingsModel.treeModel.HexFileDictionary.Clear();


            //If a "MemoryBlock" attribute is "Tag=Engineering" then should only show if IsEngineering is true
            foreach (XmlNode memNode in TreeSettingsModel.treeModel.TreeNode.ChildNodes)
            {
                // A block without Name is logged, and its element name is used as the group title
                // instead.
                if (memNode.Attributes["Name"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Tree", memNode.Attributes["StartAddress"]?.Value, memNode.Name ?? "", "'Name' attribute is not defined on Memory Block node.");
                }

                TreeGroupTitle mg = new TreeGroupTitle { Title = memNode.Attributes["Name"]?.Value ?? memNode.Name };

                if (memNode.Attributes["StartAddress"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Tree", memNode.Attributes["StartAddress"]?.Value, memNode.Name ?? "", "'StartAddress' attribute is not defined on Memory Block node.");
                }
                else
                {
                    // Normalises the hex address: "0x00ff" becomes "0x00FF". The value must
                    // contain an 'x', otherwise the Split index throws.
                    mg.GroupAddress.Text = "0x" + memNode.Attributes["StartAddress"].Value.ToLower().Split('x')[1].ToUpper();
                }
                mg.GroupAddress.ToolTip = "Address";
                CommonFunctions.BindData(Tree, mg.TextGrid, "ActualWidth", WidthProperty, new WidthConverter3());
                // A missing Tag counts as basic and is always shown; "engineering" ties visibility
                // to the model's IsEngineering flag; any other tag sets no visibility here.
                string memTag = memNode.Attributes["Tag"]?.Value ?? "basic";
                if (memTag.ToLower() == "basic")
                {
                    mg.Visible = true;
                }
                else if (memTag.ToLower() == "engineering")
                {
                    CommonFunctions.BindData(TreeSettingsModel.treeModel, mg, "IsEngineering", TreeGroupTitle.VisibleProperty);
                }
                // item_count counts the groups added, starting at -1.
                Tree.Items.Add(mg);
                item_count++;
                // address_counter advances only for validated bytes when AmountOfBytesPerAddress
                // is set. address_offset_counter advances for every byte node and is added to the
                // block's HexIndex. The model's own counter is reset per block and advances per
                // validated byte.
                int address_counter = 0; //tree address counter
                int address_offset_counter = 0; //hex-file index counter (in initialized blocks) 
                TreeSettingsModel.treeModel.address_offset_counter = 0;
                foreach (XmlNode byteNode in memNode.ChildNodes)
                {
                    // The result decides, after the properties are handled, whether the byte gets
                    // a ByteDictionary entry, an address label and a hex index.
                    bool validated_byte = XMLValidator.ValidateByte(byteNode);

                    TreeByteTitle tbt = new TreeByteTitle { Title = byteNode.Attributes["Name"]?.Value, Visible = true, ToolTip = byteNode.Attributes["Tooltip"]?.Value };

                    if (AutoExpand)
                    {
                        tbt.ByteItem.IsExpanded = true;
                    }

                    mg.GroupItem.Items.Add(tbt);
                    // Byte tags work like block tags, with an extra "advanced" level bound to
                    // IsAdvanced.
                    string byteTag = byteNode.Attributes["Tag"]?.Value ?? "basic";
                    if (byteTag.ToLower() == "basic")
                    {
                        tbt.Visible = true;
                    }
                    else if (byteTag.ToLower() == "advanced")
                    {
                        CommonFunctions.BindData(TreeSettingsModel.treeModel, tbt, "IsAdvanced", TreeByteTitle.VisibleProperty);
                    }
                    else if (byteTag.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(TreeSettingsModel.treeModel, tbt, "IsEngineering", TreeByteTitle.VisibleProperty);
                    }
                    // A byte holding only a MultiBitProperty gets no visible title. Its properties
                    // are still parsed into the ByteModel and the byte is still registered below.
                    if (byteNode.ChildNodes.Count == 1)
                    {
                        if (byteNode.ChildNodes[0].Attributes["UIControl"]?.Value == "MultiBitProperty")
                        {
                            mg.GroupItem.Items.Remove(tbt);
                        }
                    }
                    // Collects the PropertyModels the handlers create for this byte; it is
                    // registered by address once the byte has validated.
                    ByteModel bm = new ByteModel { Name = byteNode.Name };
                    foreach (XmlNode property in byteNode.ChildNodes)
                    {
                        bool VisibilityOverride = false; // skips the control when its bit does not validate
                        // Only the exact value "multibyteproperty" skips bit validation; the
                        // MultiByteProperty_0, _1 and other variants are still checked with
                        // ValidateBit.
                        if (property.Attributes["UIControl"] != null && property.Attributes["UIControl"].Value.ToLower() != "multibyteproperty")
                        {
                            VisibilityOverride = !XMLValidator.ValidateBit(property);
                        }

                        // A property with a Version attribute is built only when it matches the
                        // device version, or when no device version is known yet.
                        bool versionCheck = true;
                        if (property.Attributes["Version"] != null)
                        {
                            versionCheck = TreeSettingsModel.treeModel.IsVersionMatch(property);
                        }
                        // Node path used in log messages: block, byte and property element names
                        // joined by '/'.
                        string propertyNodePath = $"{property.ParentNode.ParentNode.Name}/{property.ParentNode.Name}/{property.Name}";
                        if (property.Attributes["UIControl"] == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Tree", property.ParentNode.Attributes["Address"]?.Value, propertyNodePath ?? "", "'UIControl' attribute undefined");
                        }
                        else
                        {
                            if ((versionCheck) || ICModel.CurrentIC.CurrentDeviceVersion == null)
                            {
                                // Matched lower-cased and trimmed, so "Check " and "CHECK" both
                                // select the check control. Inside the switch, continue skips to
                                // the next property without building a control, and break ends the
                                // switch after a handler has run.
                                switch (property.Attributes["UIControl"].Value.ToLower().Trim())
                                {
                                    case "check":
                                        if (!XMLValidator.ValidateCheck(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleCheckControl(property, bm, tbt, Tree);
                                        break;
                                    case "radio":
                                        if (!XMLValidator.ValidateRadio(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleRadioControl(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "sliderwithconversion":
                                        if (!XMLValidator.ValidateSliderWithConversion(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleSliderWithConversion(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    // Sliders have no control-specific validator; only the bit
                                    // validation can skip them.
                                    case "slider":
                                        if (VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleSlider(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "hexintinput":
                                        if (!XMLValidator.ValidateHexIntInput(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleHexIntInput(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    // Parses bit ranges written as "start-end", so BitsIndex "3-7"
                                    // gives StartIndex 3 and EndIndex 7. Only a model is added,
                                    // with no control or validation, so missing BitsIndex,
                                    // BitsIndexSecondByte or AddressOfOtherByte attributes throw.
                                    case "multibitproperty":
                                        PropertyModel pm1 = new PropertyModel { Name = property.Name, TypeOfControl = "MultiBitProperty", PropertyName = property.Attributes["Name"].Value };
                                        pm1.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                        pm1.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                        pm1.StartIndex_2 = int.Parse(property.Attributes["BitsIndexSecondByte"].Value.Split('-')[0]);
                                        pm1.EndIndex_2 = int.Parse(property.Attributes["BitsIndexSecondByte"].Value.Split('-')[1]);
                                        pm1.OtherAddress = property.Attributes["AddressOfOtherByte"].Value;
                                        bm.Properties.Add(pm1);
                                        break;
                                    case "multibyteproperty":
                                        if (!XMLValidator.ValidateMultiByteProperty(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleMultiByteProperty(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "multibyteproperty_hexintinput":
                                        if (!XMLValidator.ValidateMultiByteProperty(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleMultiBytePropertyHexIntInput(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "multibyteproperty_0":
                                        if (!XMLValidator.ValidateMultiByteProperty_0(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleMultiByteProperty_0(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "multibyteproperty_0_combobox_discrete":
                                        if (!XMLValidator.ValidateMultiByteProperty_0_Combobox_Discrete(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleMultiByteProperty_0_ComboBox_Discrete(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "multibyteproperty_0_hexintinput":
                                        if (!XMLValidator.ValidateMultiByteProperty_0_HexIntInput(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleMultiByteProperty_0_HexIntInput(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "multibyteproperty_1":
                                        if (!XMLValidator.ValidateMultiByteProperty_1(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        // This handler gets no byte title or tree, so it adds no
                                        // control to the byte; it is the variant the address step
                                        // below checks for.
                                        TreeSettingsModel.treeModel.HandleMultiByteProperty_1(property, byteNode, bm);
                                        break;
                                    case "combobox":
                                        if (!XMLValidator.ValidateComboBox(property) || VisibilityOverride)
                                        {
                                            continue;
                                        }
                                        TreeSettingsModel.treeModel.HandleComboBoxProperty(property, byteNode, bm, tbt, Tree);
                                        break;
                                    // Neither radio discrete-value variant is validated or checked
                                    // against VisibilityOverride before its handler runs.
                                    case "radiodiscretevalues":
                                        TreeSettingsModel.treeModel.HandleRadioDiscreteValues(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    case "radiodiscretevaluesdependant":
                                        TreeSettingsModel.treeModel.HandleRadioDiscreteValuesDependant(property, byteNode, bm, tbt, AutoExpand, Tree);
                                        break;
                                    // Unknown UIControl values are logged with the property's path
                                    // and no control is built.
                                    default:
                                        string propertyPath_default = $"{property.ParentNode.ParentNode.Name}/{ property.ParentNode.Name}/{ property.Name}";
                                        XMLValidator.AddMessage("ERROR", "Tree", property.ParentNode.Attributes["Address"]?.Value, propertyPath_default, "'UIControl' attribute has an invalid value of '" + property.Attributes["UIControl"].Value + "'.");
                                        break;
                                }


                            }
                        }

                    }
                    // Bytes that failed validation get no dictionary entry, address label or hex
                    // index, though their properties were already processed above.
                    if (validated_byte)
                    {
                        // Registered under the raw Address attribute, so later lookups must use
                        // that same "base_offset" form.
                        ByteDictionary.SetByte(byteNode.Attributes["Address"].Value, bm);
                        string address = byteNode.Attributes["Address"].Value;


                        if (TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"] != null)
                        {
                            int amountofbytesperaddress = int.Parse(TreeSettingsModel.treeModel.TreeNode.Attributes["AmountOfBytesPerAddress"].Value);

                            // A block StartAddress longer than four characters, such as "0x1000",
                            // selects 16-bit labels; shorter ones, such as "0x10", select 8-bit
                            // labels.
                            if (memNode.Attributes["StartAddress"]?.Value.Count() > 4)
                            {
                                //use int or long-int

                                ushort overflow = (ushort)(Convert.ToUInt16(address.Split('_')[0], 16) + ((int.Parse(address.Split('_')[1]) / amountofbytesperaddress)));
                                // With a raw address "0x1000_5" and 2 bytes per address, the label
                                // base is 0x1000 + 5/2 = 0x1002 and the byte number is 5%2 = 1,
                                // giving "0x1002_1". The raw address must contain '_'.
                                int bytenumber = int.Parse(address.Split('_')[1]) % amountofbytesperaddress;

                                // For multibytes with two addresses use the one of the first
                                bool isFirstOfMultiByte = false;
                                // XmlNodeList's indexer returns null past the end, so for the last
                                // byte the ?. chain yields false. When the next node is a single
                                // MultiByteProperty_1 pointing back at this raw address, the "_n"
                                // suffix is dropped so the pair shows one address.
                                if (memNode.ChildNodes[address_counter + 1]?.ChildNodes?.Count == 1)
                                {
                                    if (memNode.ChildNodes[address_counter + 1]?.ChildNodes[0]?.Attributes["UIControl"]?.Value == "MultiByteProperty_1")
                                    {
                                        if (memNode.ChildNodes[address_counter + 1]?.ChildNodes[0]?.Attributes["AddressOfOtherByte"]?.Value == address)
                                        {
                                            isFirstOfMultiByte = true;
                                        }
                                    }
                                }

                                if (isFirstOfMultiByte)
                                {
                                    // The suffix is dropped for the first byte of a multi-byte
                                    // pair; "_n" is added only when an address holds more than one
                                    // byte.
                                    address = "0x" + overflow.ToString("X4").ToUpperInvariant();
                                }
                                else if (amountofbytesperaddress > 1)
                                {
                                    address = "0x" + overflow.ToString("X4").ToUpperInvariant() + "_" + bytenumber.ToString();
                                }
                                else
                                {
                                    address = "0x" + overflow.ToString("X4").ToUpperInvariant();
                                }

                            }
                            else
                            {
                                //use byte

                                byte overflow = (byte)(Convert.ToInt32(address.Split('_')[0], 16) + ((int.Parse(address.Split('_')[1]) / amountofbytesperaddress)));
                                // The byte cast wraps: a base of 0xFF plus an offset of 1 address
                                // gives 0x00. Example: "0x10_3" with 2 bytes per address gives
                                // 0x11 and byte 1, so "0x11_1".
                                int bytenumber = int.Parse(address.Split('_')[1]) % amountofbytesperaddress;

                                // For multibytes with two addresses use the one of the first
                                bool isFirstOfMultiByte = false;
                                if (memNode.ChildNodes[address_counter + 1]?.ChildNodes?.Count == 1)
                                {
                                    if (memNode.ChildNodes[address_counter + 1]?.ChildNodes[0]?.Attributes["UIControl"]?.Value == "MultiByteProperty_1")
                                    {
                                        if (memNode.ChildNodes[address_counter + 1]?.ChildNodes[0]?.Attributes["AddressOfOtherByte"]?.Value == address)
                                        {
                                            isFirstOfMultiByte = true;
                                        }
                                    }
                                }

                                // Same suffix rules as the 16-bit branch, with two hex digits.
                                if (isFirstOfMultiByte)
                                {
                                    address = "0x" + overflow.ToString("X2").ToUpperInvariant();
                                }
                                else if (amountofbytesperaddress > 1)
                                {
                                    address = "0x" + overflow.ToString("X2").ToUpperInvariant() + "_" + bytenumber.ToString();
                                }
                                else
                                {
                                    address = "0x" + overflow.ToString("X2").ToUpperInvariant();
                                }

                            }

                            // Advances only when a label was produced, that is, for validated
                            // bytes while AmountOfBytesPerAddress is set.
                            address_counter++;

                            tbt.GroupAddress.Text = address;
                            tbt.GroupAddress.ToolTip = "Address";
                            CommonFunctions.BindData_WidthConverter1(Tree, tbt.TextGrid, "ActualWidth", WidthProperty);
                        }

                        // Counts the validated bytes of this block in the model.
                        TreeSettingsModel.treeModel.address_offset_counter++;
                        // A byte's own HexIndex takes precedence over the block's. An empty value
                        // is ignored and the byte gets no hex entry.
                        if (byteNode.Attributes["HexIndex"] != null)
                        {
                            if (byteNode.Attributes["HexIndex"].Value != "")
                            {
                                int hex_address = 0;
                                if (int.TryParse(byteNode.Attributes["HexIndex"].Value, out hex_address))
                                {
                                    try
                                    {
                                        // Dictionary.Add throws on a duplicate key. The catch
                                        // reports the byte already holding that index, read from
                                        // the existing entry.
                                        TreeSettingsModel.treeModel.HexFileDictionary.Add(hex_address, bm);
                                    }
                                    catch
                                    {
                                        XMLValidator.AddMessage("ERROR", "Tree", byteNode.Attributes["Address"].Value, byteNode.ParentNode.Name + "/" + byteNode.Name, "'HexIndex' ('" + byteNode.Attributes["HexIndex"].Value + "')  has already been used for another byte: " + TreeSettingsModel.treeModel.HexFileDictionary[hex_address].Name);
                                    }
                                }
                                else
                                {
                                    XMLValidator.AddMessage("ERROR", "Tree", byteNode.Attributes["Address"].Value, byteNode.ParentNode.Name + "/" + byteNode.Name, "'HexIndex' ('" + byteNode.Attributes["HexIndex"].Value + "')  can not be parsed");
                                }
                            }
                        }
                        else if (memNode.Attributes["HexIndex"] != null)
                        {
                            try
                            {
                                // The block's HexIndex plus the byte's position: with HexIndex
                                // "10", the third byte node (offset 2) maps to hex index 12.
                                // Unvalidated bytes still advance the offset, so positions follow
                                // the XML order.
                                TreeSettingsModel.treeModel.HexFileDictionary.Add(int.Parse(memNode.Attributes["HexIndex"].Value) + address_offset_counter, bm);
                            }
                            catch
                            {
                                // The same catch handles both a non-numeric block HexIndex and a
                                // duplicate key; TryParse tells them apart before the message is
                                // built.
                                int hex_index;
                                if (!int.TryParse(memNode.Attributes["HexIndex"].Value, out hex_index))
                                {
                                    XMLValidator.AddMessage("ERROR", "Tree", byteNode.Attributes["Address"].Value, byteNode.ParentNode.Name + "/" + byteNode.Name, "'HexIndex' ('" + memNode.Attributes["HexIndex"].Value + "')  can not be parsed");
                                }
                                else
                                {
                                    hex_index += address_offset_counter;
                                    XMLValidator.AddMessage("ERROR", "Tree", byteNode.Attributes["Address"].Value, byteNode.ParentNode.Name + "/" + byteNode.Name, "'HexIndex' ('" + hex_index + "')  has already been used for another byte: " + TreeSettingsModel.treeModel.HexFileDictionary[hex_index].Name);
                                }

                            }
                        }
                    }

                    // A byte whose properties were all skipped has no controls, so its title is
                    // removed; its ByteModel stays registered if it validated.
                    if (tbt.ByteItem.Items.Count == 0) //if all properties removed the remove byte object from tree
                    {
                        mg.GroupItem.Items.Remove(tbt);
                    }
                    address_offset_counter++;
                }
                // A block whose bytes were all removed is dropped from the tree.
                if (mg.GroupItem.Items.Count == 0) //if all byte objects removed the remove group object from tree
                {
                    Tree.Items.Remove(mg);
                }
            }

            // Has to run after the whole tree is built, because it looks up the PropertyModels
            // that the handlers above created.
            SetupMathArgumentsToUpdateProperties();

            // Trackpad items are added only after the memory blocks, and only when the IC document
            // has a Trackpad module.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
            {
                TreeSettingsModel.treeModel.AddTrackpadInputGridToTree();
                TreeSettingsModel.treeModel.SetupTrackpadPropertyModels();
            }

            //Check for any UI errors:

            if (TreeSettingsModel.treeModel.IsFirstTreeSetup)
            {
                // The log window is shown only on the first build, or the first after a reload,
                // and only for ERROR or ACTION messages; search and show-all rebuilds never show
                // it.
                if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
                {
                    XMLValidator.LogWindow.Show();
                }
                TreeSettingsModel.treeModel.IsFirstTreeSetup = false;
            }



        }
        /// <summary>
        /// For every slider that uses tree arguments, looks up the PropertyModel of each argument
        /// and adds the slider to that model's PropertiesToUpdate, turning on
        /// UpdateOtherProperties. Each entry in the list must be a TreeSliderWithConversion, since
        /// the as-casts are dereferenced without a null check.
        /// </summary>
        public void SetupMathArgumentsToUpdateProperties()
        {
            foreach (UIElement p in TreeSettingsModel.treeModel.properties_containing_tree_arguments) //list of UIElements that are working with tree arguments, populated in switch case in setuptree function, buttons has its own update code behind
            {
                foreach (KeyValuePair<string, string> argument_propertyname_pairs in (p as TreeSliderWithConversion).argumentnodes) //for contained property in proerties_containing_tree_arguments, get the arguments
                {
                    // The pair's Value is the node reference passed to GetPropertyModelByNode; the
                    // Key is not used here.
                    PropertyModel p_member = TreeSettingsModel.treeModel.GetPropertyModelByNode(argument_propertyname_pairs.Value);
                    p_member.PropertiesToUpdate.Add((p as TreeSliderWithConversion).TreeSlider);
                    p_member.UpdateOtherProperties = true;

                }
            }
        }
    }
}
