/*
 * Builds the main window of a device-configuration GUI. A device description XML is chosen in one
 * of three ways: a fixed name passed to SetupGUI, a combo box of *_GUI.xml files, or a file
 * dialog. The chosen file is loaded into ICModel.CurrentIC, and StartGUI turns its
 * /IC/DockingManager section into an AvalonDock layout of named Prism regions. StartGUI needs
 * CurrentIC.ICDocument and XMLDataPath set first, because it reads that document and writes
 * Layout.xml into that folder, which ResetLayout_Click later reads back. Engineering mode and the
 * menu handlers work through shared singletons: ICModel.CurrentIC, the tree model, the CT manager
 * model and the engineering settings model.
 */
using CommonModule;
using IQS625;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GenericGUI;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using BackEnd;
using Microsoft.Win32;
using System.Windows.Markup;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Themes;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// Ctrl+E is attached to this command in the constructor, so that key raises it wherever a
        /// CommandBinding for it is in scope.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();

        /// <summary>
        /// Static, so every Shell shares one engineering view and one data context, and both
        /// outlive the window being hidden.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView()
        {
            DataContext = EngineeringSettingsModel.engineeringSettingsModel
        };
        /// <summary>
        /// Host window for the engineering view. EngineeringWindow_Closing hides it instead of
        /// letting it close, so this one instance can be shown again.
        /// </summary>
        public static Window EngineeringWindow = new Window()
        {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 400,
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = false,
        };

        public static AboutView AboutUC = new AboutView();
        /// <summary>
        /// Kept alive the same way as EngineeringWindow, through AboutWindow_Closing. NoResize
        /// holds it at 600x350.
        /// </summary>
        public static Window AboutWindow = new Window()
        {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };

        public Shell()
        {
            InitializeComponent();
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
            // StartGUI takes no arguments and can be triggered by publishing this Prism event.
            // Whoever publishes it must have set ICModel.CurrentIC.ICDocument first, because
            // StartGUI reads the layout from that document.
            EventAg.CreateGUIEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(StartGUI);

        }
        /// <summary>
        /// Toggles engineering mode by flipping IsEngineering. Turning it on shows the engineering
        /// menu, forces IsAdvanced to true and shows both upgrade buttons. Turning it off hides the
        /// menu and the custom DFU button but leaves IsAdvanced as it was.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering)
            {
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsAdvanced = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = true;
                CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = System.Windows.Visibility.Visible;
                RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                EngineeringSettingsMenuItem.Visibility = Visibility.Hidden;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = false;
                DeviceWrapper dw = DeviceDictionary.GetDevDict(1);
                // Outside engineering mode, the CT upgrade button stays visible only while the
                // firmware check reports that the firmware is out of date.
                if (RalveVik.STFirmwareUpgrader.IsOutOfDate())
                {
                    CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = System.Windows.Visibility.Hidden;
                }
                RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = System.Windows.Visibility.Hidden;
            }
        }



        /// <summary>
        /// The device name passed here is fixed, so the "Generic Software" branch of SetupGUI,
        /// which fills the picker, is not reached from this handler.
        /// </summary>
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            SetupGUI("IQS7210A");
        }

        /// <summary>
        /// Has two modes. "Generic Software" keeps the picker, fills DeviceCombo and then waits for
        /// StartGUIButton_Click. Any other name sets up the per-device folder and menus, loads
        /// &lt;DeviceName&gt;_GUI.xml and builds the layout at once.
        /// </summary>
        public void SetupGUI(string DeviceName)
        {
            if (DeviceName == "Generic Software")
            {
                MainWindow.Title = "Obvevo Generic Software V" +
                Assembly.GetExecutingAssembly().GetName().Version.Major + "." +
                Assembly.GetExecutingAssembly().GetName().Version.Minor + "." +
                Assembly.GetExecutingAssembly().GetName().Version.Build;
                ShowAvailableXML();
                DownloadDatasheetMenuItem.Visibility = System.Windows.Visibility.Hidden;
                // IsGenericSoftware is set only in this branch. The fixed-device branch below
                // leaves it untouched.
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
            }
            else
            {
                // For a fixed device the picker is removed, and the description file must already
                // exist under LocalApplicationData\Obvevo\<DeviceName>\ as <DeviceName>_GUI.xml.
                MainShellGrid.Children.Remove(StartupView);
                MainWindow.Title = "Obvevo " + DeviceName + " V" +
                    Assembly.GetExecutingAssembly().GetName().Version.Major + "." +
                    Assembly.GetExecutingAssembly().GetName().Version.Minor + "." +
                    Assembly.GetExecutingAssembly().GetName().Version.Build;
                // ChooseAnotherICMenuOption restarts the executable, and the restarted process
                // runs MainShellGrid_Loaded with the same fixed name again.
                ChooseAnotherICMenuOption.Visibility = Visibility.Hidden;
                // The trailing backslash is needed because later code appends file names directly,
                // for example XMLDataPath + "Layout.xml".
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\"
                    + DeviceName + "\\";
                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
                // The switch only sets menu visibility. Names not listed keep the menu state from
                // XAML and carry on to the XML load below.
                switch (DeviceName)
                {
                    // This case returns early. It adds a selection control instead of loading a
                    // description file, so neither Load nor StartGUI runs in this method for it.
                    case "PXS2TWS_3TWS":
                        ProductName.Text = "PXS2/3TWS";
                        JalviNia.PXSxTWSGUISelection PXSxTWSGUISelectionUC = new JalviNia.PXSxTWSGUISelection();
                        ICModel.CurrentIC.DeviceName = "PXS2TWS_3TWS";
                        MainShellGrid.Children.Add(PXSxTWSGUISelectionUC);
                        return;
                    case "IQS223":
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS630":
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS626":
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS269A":
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS5TWS":
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS7211A":
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS7219A":
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS7219B":
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                    case "IQS7218A":
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        break;
                }
                // DeviceName must be set before Load because the path is built from it.
                // XmlDocument.Load throws if the file is missing or malformed, and StartGUI is
                // then not reached.
                XmlDocument DeviceDocument = new XmlDocument();
                ICModel.CurrentIC.DeviceName = DeviceName;
                DeviceDocument.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                ICModel.CurrentIC.ICDocument = DeviceDocument;
                StartGUI();
            }
        }

        /// <summary>
        /// Lists bare file names, for example "...\IQS269A_GUI.xml" becomes "IQS269A_GUI.xml", for
        /// files in the Generic Software folder that end in "_GUI.xml". Directory.GetFiles throws
        /// if that folder does not exist.
        /// </summary>
        public void ShowAvailableXML()
        {
            ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + "\\Obvevo\\Generic Software\\";
            ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
            string[] filePaths = Directory.GetFiles(ICModel.CurrentIC.XMLDataPath);
            foreach (string s in filePaths)
            {
                // EndsWith here is case-sensitive, so a file ending in "_gui.xml" is not offered.
                if (s.EndsWith("_GUI.xml") == true)
                {
                    string[] splitpath = s.Split('\\');
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = splitpath[splitpath.Count() - 1];
                    DeviceCombo.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Restores the snapshot StartGUI wrote to Layout.xml onto the current DockingManager. It
        /// relies on StartGUI having already run for this device, so that both the manager and the
        /// file exist.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            string DockFile = ICModel.CurrentIC.XMLDataPath + "Layout.xml";
                XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(DockingManager);
            // StreamReader throws if Layout.xml is missing from XMLDataPath.
            using (var stream = new StreamReader(DockFile))
            {
                layoutSerializer.Deserialize(stream);
            }
            // The tree settings are read again only while the device is streaming, and only after
            // the layout has been restored.
            if (ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Only three device names open a datasheet. Every other name falls through to the default
        /// branch and does nothing.
        /// </summary>
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch (ICModel.CurrentIC.DeviceName)
            {
                case "IQS223":
                    Process.Start("https://www.sensor-vendor.example/images/stories/pdf/iqs223_datasheet.pdf");
                    break;
                case "IQS626":
                    Process.Start("https://www.sensor-vendor.example/images/stories/pdf/iqs626_datasheet.pdf");
                    break;
                case "IQS269A":
                    Process.Start("https://www.sensor-vendor.example/images/stories/pdf/iqs269_overview.pdf");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Four device names have a product page. Every other name does nothing.
        /// </summary>
        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch(ICModel.CurrentIC.DeviceName)
            {
                case "IQS223":
                    Process.Start("https://www.sensor-vendor.example/product/iqs223/");
                    break;
                case "IQS626":
                    Process.Start("https://www.sensor-vendor.example/product/iqs626/");
                    break;
                case "IQS269A":
                    Process.Start("https://www.sensor-vendor.example/product/iqs269/");
                    break;
                case "IQS7211A":
                    Process.Start("https://www.sensor-vendor.example/product/iqs7211/");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// StartGUI replaces this manager each time it runs. ResetLayout_Click and the Layout.xml
        /// serializer act on the most recent one.
        /// </summary>
        private DockingManager DockingManager { get; set; }
        /// <summary>
        /// Requires a selected item. The button is only enabled once DeviceCombo_SelectionChanged
        /// sees a valid index. The file is reloaded from the XMLDataPath that ShowAvailableXML set.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            string extension = "_GUI.xml";
            char[] chars = extension.ToCharArray();
            // Strips the "_GUI.xml" suffix by length, so "IQS269A_GUI.xml" becomes "IQS269A";
            // the name is taken from the content of the selected ComboBoxItem, which holds the
            // bare file name.
            string selectedFile = ((ComboBoxItem)DeviceCombo.SelectedItem).Content.ToString();
            ICModel.CurrentIC.DeviceName = selectedFile.Remove(selectedFile.Length - extension.Length, extension.Length);
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            XmlDocument DeviceDocument = new XmlDocument();
            // The file name is rebuilt from the stripped name, so it resolves to the same file
            // that was listed in the combo box.
            DeviceDocument.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = DeviceDocument;
            StartGUI();
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the docking layout, then publishes the tree event, fills the engineering settings
        /// and saves the new layout as Layout.xml. Each child of /IC/DockingManager becomes a
        /// column, and each child of a column becomes a pane that hosts Prism regions.
        /// </summary>
        public async void StartGUI()
        {
            ProductName.Text = ICModel.CurrentIC.DeviceName;

            // ProductName was just copied from DeviceName, so only these two exact names get the
            // back-to-selection and reset-layout menu items.
            if((string)ProductName.Text == "PXS2TWS" || (string)ProductName.Text == "PXS3TWS")
            {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
            DockingManager = new DockingManager
            {
                Theme = new Xceed.Wpf.AvalonDock.Themes.CustomMetroTheme()
            };
            // If the document has no DockingManager node, no layout is added to the grid. The
            // event, the settings and the serialization below still run.
            XmlNode node = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");
            if (node != null)
            {
                LayoutPanel layPanel = new LayoutPanel();
                foreach (XmlNode colNode in node.ChildNodes)
                {
                    LayoutAnchorablePaneGroup vertPanel = new LayoutAnchorablePaneGroup()
                    {
                        DockWidth = new GridLength(Double.Parse(colNode.Attributes["Width"].InnerText,
                        CultureInfo.InvariantCulture), GridUnitType.Star),
                        Orientation = Orientation.Vertical
                    };

                    foreach (XmlNode rowNode in colNode.ChildNodes)
                    {
                        LayoutAnchorablePane layPane = new LayoutAnchorablePane()
                        {
                            DockHeight = new GridLength(Double.Parse(rowNode.Attributes["Height"].InnerText,
                            CultureInfo.InvariantCulture), GridUnitType.Star)
                        };
                        // Every row needs a Content attribute. "GraphRegion" is the one special
                        // value and turns into two tabbed regions in a single pane.
                        if (rowNode.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            LayoutAnchorable layDockBarWindow = new LayoutAnchorable()
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl barView = new ContentControl();


                            LayoutAnchorable layDockScopeWindow = new LayoutAnchorable()
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl scopeView = new ContentControl();

                            // Name, RegionName and ContentId carry the same string. RegionName
                            // lets Prism place views into the control. ContentId is the key
                            // XmlLayoutSerializer uses to match saved anchorables to live ones
                            // when Layout.xml is read back.
                            barView.Name = "BarRegion";
                            scopeView.Name = "ScopeRegion";
                            barView.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "BarRegion");
                            scopeView.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "ScopeRegion");
                            layDockBarWindow.Content = barView;
                            layDockBarWindow.ContentId = "BarRegion";
                            layDockScopeWindow.Content = scopeView;
                            layDockScopeWindow.ContentId = "ScopeRegion";
                            layPane.Children.Add(layDockBarWindow);
                            layPane.Children.Add(layDockScopeWindow);
                            vertPanel.Children.Add(layPane);
                        }
                        else
                        {
                            // Any other Content value gets one untitled tab whose region, name and
                            // ContentId all equal that value, for example "TreeRegion" gives a
                            // region called "TreeRegion".
                            LayoutAnchorable layDockWindow = new LayoutAnchorable()
                            {
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl view = new ContentControl();
                            view.Name = rowNode.Attributes["Content"].InnerText;
                            view.SetValue(Prism.Regions.RegionManager.RegionNameProperty, rowNode.Attributes["Content"].InnerText);
                            layDockWindow.Content = view;
                            layDockWindow.ContentId = rowNode.Attributes["Content"].InnerText;
                            layPane.Children.Add(layDockWindow);
                            // Each pane is appended to its column's vertical group, so rows stack
                            // top to bottom in document order.
                            vertPanel.Children.Add(layPane);
                        }
                    }
                    layPanel.Children.Add(vertPanel);
                }
                // The root panel holds the columns left to right in document order. Setting Layout
                // replaces whatever layout the new manager had.
                LayoutRoot layroot = new LayoutRoot
                {
                    RootPanel = layPanel
                };
                this.DockingManager.Layout = layroot;
                MainShellGrid.Children.Add(DockingManager);
            }
            // Runs after the regions have been created and added to the window, and before the
            // snapshot is saved.
            EventAg.TreeEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Publish();
            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();
            XmlLayoutSerializer layoutSerializeradv = new XmlLayoutSerializer(DockingManager);
            // StreamWriter overwrites Layout.xml, so each StartGUI call saves the layout as
            // freshly built from the XML, not any arrangement the user made earlier.
            using (var stream = new StreamWriter(ICModel.CurrentIC.XMLDataPath + "Layout" + ".xml"))
            {
                layoutSerializeradv.Serialize(stream);
            }
        }

        /// <summary>
        /// Restarts the application by launching its own executable and then shutting this process
        /// down. The new process starts over from MainShellGrid_Loaded.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Device 1 is stopped and powered off only when its wrapper exists and the CT is
        /// connected. Shutdown is then called explicitly, because the static Engineering and About
        /// windows are hidden rather than closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DeviceWrapper dw = DeviceDictionary.GetDevDict(1);
            if(dw != null && BackEnd.BackEnd.Instance.CTConnected)
            {
                dw.StopStreaming();
                dw.PowerOff();
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The start button is enabled once any item is chosen. Nothing here disables it again.
        /// </summary>
        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DeviceCombo.SelectedIndex != -1)
            StartGUIButton.IsEnabled = true;
        }

        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EngineeringWindow.Closing += new System.ComponentModel.CancelEventHandler(this.EngineeringWindow_Closing);
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
            EngineeringWindow.BringIntoView();
            // Show does not restore a minimized window, so the state is reset to Normal
            // explicitly.
            if (EngineeringWindow.WindowState == WindowState.Minimized)
            {
                EngineeringWindow.WindowState = WindowState.Normal;
            }
        }

        private void EngineeringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the static window usable, because a WPF window cannot be
            // shown again after it has closed.
            e.Cancel = true;
            EngineeringWindow.Hide();
        }

        private void AboutWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            AboutWindow.Hide();
        }

        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow.Closing += new System.ComponentModel.CancelEventHandler(this.AboutWindow_Closing);
            AboutWindow.Show();
            AboutWindow.BringIntoView();
        }

        /// <summary>
        /// Loads any XML the user picks, straight from its chosen path. XMLDataPath is not changed
        /// here, so StartGUI writes Layout.xml into whatever folder was set earlier.
        /// </summary>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {
            string filePath = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            openFileDialog.FilterIndex = 1;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The dialog starts in a Resources folder under the user's Documents folder.
            openFileDialog.InitialDirectory = path + "\\Obvevo\\Resources";
            if (openFileDialog.ShowDialog() == true)
            {
                filePath = openFileDialog.FileName;
            }
            // filePath stays null when the dialog is cancelled, so nothing is loaded in that case.
            if (filePath != null)
            {
                string[] parts = filePath.Split(new char[] { '\\' });
                string FileName = parts[parts.Count() - 1];
                char[] chars = "_GUI.xml".ToCharArray();
                // A "_GUI.xml" suffix is removed as a unit, so "IQS7210I_GUI.xml" gives
                // "IQS7210I". Any other name keeps TrimEnd, which removes any trailing run of the
                // characters in "_GUI.xml".
                ICModel.CurrentIC.DeviceName = FileName.EndsWith("_GUI.xml") ? FileName.Remove(FileName.Length - chars.Length) : FileName.TrimEnd(chars);
                ProductName.Text = ICModel.CurrentIC.DeviceName;
                XmlDocument DeviceDocument = new XmlDocument();
                DeviceDocument.Load(filePath);
                ICModel.CurrentIC.ICDocument = DeviceDocument;
                StartGUI();
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
        }

        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Same restart as ChooseAnotherICMenuOption_Click: launch a new process, then shut this
        /// one down.
        /// </summary>
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Rewrites AddressOfOtherByte on the multibyte rows of six SensorSetup groups, then saves
        /// the document over &lt;DeviceName&gt;_GUI.xml. Within each group, counter is the index of
        /// the setup node, not of the row. Each group's setup nodes and rows are enumerated, and
        /// any missing group or UIControl attribute throws.
        /// </summary>
        private void RandomScript_Click(object sender, RoutedEventArgs e)
        {
            // SelectSingleNode returns null when a group is absent, and reading ChildNodes on null
            // then throws before anything is changed.
            XmlNodeList Tx0_2 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup0-2").ChildNodes;
            XmlNodeList Tx3_5 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup3-5").ChildNodes;
            XmlNodeList Tx6_8 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup6-8").ChildNodes;
            XmlNodeList Tx9_11 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup9-11").ChildNodes;
            XmlNodeList Tx12_14 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup12-14").ChildNodes;
            XmlNodeList Tx15_17 = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/SensorSetup15-17").ChildNodes;
            int counter = 0;
            foreach (XmlNode setupsnode in Tx0_2)
            {
                foreach (XmlNode rowNode in setupsnode.ChildNodes)
                {
                    // For the setup at counter 2, a _0 row gets prefix + "3" and a _1 row gets
                    // prefix + "1". At counter 0, a _1 row gets prefix + "-1".
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB000_" + (counter + 1).ToString();

                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB000_" + (counter - 1).ToString();

                    }
                }
                counter++;
            }
            // The counter restarts at 0 for each group, so every group numbers its setup nodes
            // independently, using its own prefix.
            counter = 0;    
            foreach (XmlNode setupsnode in Tx3_5)
            {
                foreach (XmlNode rowNode in setupsnode.ChildNodes)
                {
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB300_" + (counter + 1).ToString();
                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB300_" + (counter - 1).ToString();
                    }
                }
                counter++;
            }
            counter = 0;
            foreach (XmlNode Tx6_8node in Tx6_8)
            {
                foreach (XmlNode rowNode in Tx6_8node.ChildNodes)
                {
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB600_" + (counter + 1).ToString();
                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB600_" + (counter - 1).ToString();
                    }
                }
                counter++;
            }
            counter = 0;
            foreach (XmlNode Tx9_11node in Tx9_11)
            {
                foreach (XmlNode rowNode in Tx9_11node.ChildNodes)
                {
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB900_" + (counter + 1).ToString();
                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xB900_" + (counter - 1).ToString();
                    }
                }
                counter++;
            }
            counter = 0;
            foreach (XmlNode Tx12_14node in Tx12_14)
            {
                foreach (XmlNode rowNode in Tx12_14node.ChildNodes)
                {
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xBC00_" + (counter + 1).ToString();
                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xBC00_" + (counter - 1).ToString();
                    }
                }
                counter++;
            }
            counter = 0;
            foreach (XmlNode Tx15_17node in Tx15_17)
            {
                foreach (XmlNode rowNode in Tx15_17node.ChildNodes)
                {
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_0")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xBF00_" + (counter + 1).ToString();
                    }
                    if (rowNode.Attributes["UIControl"].Value == "MultiByteProperty_1")
                    {
                        rowNode.Attributes["AddressOfOtherByte"].Value = "0xBF00_" + (counter - 1).ToString();
                    }
                }
                counter++;
            }
            // Overwrites the device's description file in XMLDataPath, so the new addresses are in
            // the file the next time it is loaded.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

        }

        /// <summary>
        /// Replaces oldRoot with a new element named newname that holds deep copies of its
        /// children. Attributes of oldRoot are not copied, and the new element goes to the end of
        /// the parent's children. oldRoot must have an element parent, because appending a second
        /// root to an XmlDocument throws.
        /// </summary>
        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname)
        {
            XmlNode newRoot = doc.CreateElement(newname);
            foreach (XmlNode node in oldRoot.ChildNodes)
            {
                // Cloning instead of moving keeps oldRoot.ChildNodes unchanged while the loop
                // enumerates it.
                newRoot.AppendChild(node.CloneNode(true));
            }
            XmlNode parent = oldRoot.ParentNode;
            parent.AppendChild(newRoot);
            // The old node is removed only after the new one is attached, so the parent never
            // lacks the content during the swap.
            parent.RemoveChild(oldRoot);
        }
    }
}
