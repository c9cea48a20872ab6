/*
 * Main window of a WPF desktop tool that turns an XML device description into a docked workspace
 * of Prism regions. Several routes lead to a loaded description: a fixed device at startup, a
 * combo box of *_GUI.xml files, a file dialog, drag-and-drop, a recent-file link, or a published
 * event. Most of these fill the shared ICModel.CurrentIC (file name, device name, data folder,
 * XmlDocument) and then call StartGUI. StartGUI restores the per-device session JSON, registers
 * module regions, builds an AvalonDock layout from /IC/DockingManager, hides engineering tabs and
 * saves Layout.xml for later resets. In generic mode it also records the last opened file in
 * gen.json. Engineering mode is switched by Ctrl+E, a menu command or an event, and closing the
 * window saves the session and stops the connected device before shutting the application down.
 */
namespace GenericGUI {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.Xml;
    using Xceed.Wpf.AvalonDock;
    using Xceed.Wpf.AvalonDock.Layout;
    using System.IO;
    using System.Reflection;
    using System.Windows.Input;
    using Prism.Events;
    using Xceed.Wpf.AvalonDock.Layout.Serialization;
    using System.Collections.Generic;
    using CommonModule;
    using Newtonsoft.Json;
    using System.Linq;

    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window {
        /// <summary>
        /// Static, so the Ctrl+E gesture added in the constructor goes onto one shared command;
        /// building a second Shell adds the gesture again.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// The engineering settings view is bound to the shared EngineeringSettingsModel singleton,
        /// so the window below always shows the same model instance.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView() { DataContext = EngineeringSettingsModel.engineeringSettingsModel };
        /// <summary>
        /// Shared engineering window that is created once and reused; its Closing handler cancels
        /// the close and hides it, so Show can be called again later.
        /// </summary>
        public static Window EngineeringWindow = new Window() {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 400,
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = false,
        };
        public static IQS625.AboutView AboutUC = new IQS625.AboutView();
        /// <summary>
        /// Fixed-size About window, reused across openings in the same way as the engineering
        /// window: closing only hides it.
        /// </summary>
        public static Window AboutWindow = new Window() {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };
        /// <summary>
        /// Holds the gen.json contents (last used XML file and last loading folder). It starts as
        /// an empty GenShell so that it can be saved even when gen.json does not exist yet.
        /// </summary>
        GenShell shell = new GenShell();
        /// <summary>
        /// Set only by StartGUI. It stays null until a layout has been built, and the drop handler
        /// uses that to tell whether a GUI is already running.
        /// </summary>
        private DockingManager DockingManager { get; set; }

        /// <summary>
        /// Anchorables whose XML element carries Tag="engineering". StartGUI fills this list, and
        /// ToggleEngineeringSettings shows or hides exactly these tabs.
        /// </summary>
        public List<LayoutAnchorable> layoutAnchorables_engineering = new List<LayoutAnchorable>();

        public Shell() {
            InitializeComponent();
            // Binds Ctrl+E to the static command; CommandBinding_Executed then toggles engineering
            // mode.
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
            // Other modules can start the GUI, or toggle engineering mode, by publishing on these
            // aggregators without holding a reference to this window.
            EventAg.CreateGUIEventAggregator.GetEvent<PubSubEvent>().Subscribe(StartGUI);
            EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<PubSubEvent>().Subscribe(ToggleEngineeringSettings);
        }

        /// <summary>
        /// Routed-command handler, so Ctrl+E and the menu go through the same toggle as the
        /// published event.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
            ToggleEngineeringSettings();
        }

        /// <summary>
        /// Flips engineering mode using the current IsEngineering flag on the tree model as the
        /// state. Each branch sets matching visibilities on the tree, keyboard, CT manager and
        /// trackpad models, then recomputes every tree register's hex value.
        /// </summary>
        public void ToggleEngineeringSettings() {
            // Leaving engineering mode: every engineering tab and engineering-only control is
            // collapsed.
            if (TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering) {
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering) {
                    anchorable.IsVisible = false;
                }
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Collapsed;
                EngineeringSettingsMenuItem.Visibility = Visibility.Collapsed;
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Collapsed;
                // The reload button only exists in generic mode, so it is touched only when
                // IsGenericSoftware is set, both here and in the other branch.
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware) {
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Collapsed;
                }
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Collapsed;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = false;
                // Device 1 in the back end's dictionary is taken as the connected tool; when no
                // device is registered there, the upgrade-button logic is skipped.
                var matchedDevice = BackEnd.DeviceDictionary.GetDevDict(1);
                // For a tool whose type (case-insensitive) contains this specific name, the
                // upgrade button stays visible only while the firmware reports out of date, and
                // the custom DFU button is hidden.
                if (matchedDevice != null && matchedDevice.TypeOfTool.ToLower().Contains("ct210a")) {
                    // If CT210A not Enginnering, check if there is a need for an update
                    if (RalveVik.STFirmwareUpgrader.IsOutOfDate()) {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                    }
                    else {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Collapsed;
                    }
                    RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Collapsed;
                }
                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Collapsed;
                // /IC/Modules/Tree holds groups whose children carry an Address attribute. Each
                // address keys ByteDictionary.byteDict, and the hex value is rebuilt from the
                // entry's properties, since the set of properties that are visible has changed
                // with the mode.
                foreach (XmlNode node in CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes) {
                    foreach (XmlNode childnode in node.ChildNodes) {
                        TreeSettingsModule.ByteDictionary.byteDict[childnode.Attributes["Address"].Value].CalculateHexValueFromProperties();
                    }
                }
            } else {
                // Entering engineering mode: the tagged tabs and every engineering-only control
                // become visible.
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering) {
                    anchorable.IsVisible = true;
                }
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                // Engineering mode also turns on the advanced view. Leaving engineering mode does
                // not reset IsAdvanced, so the advanced view stays on afterwards.
                TreeSettingsModule.TreeSettingsModel.treeModel.IsAdvanced = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Visible;
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Visible;
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware) {
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Visible;
                }
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Visible;
                // In engineering mode the upgrade and DFU buttons are shown whatever the tool type
                // or firmware state, unlike the check made when leaving.
                CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Visible;
                // We dont know the type of the DUT when opening engineering GUI
                CTManagerModule.CTManagerModel.ctManModel.HFileButtonEnabled = true;

                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Visible;
                // Same pass over every tree register as in the other branch, so the hex values
                // match the properties shown in engineering mode.
                foreach (XmlNode node in CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes) {
                    foreach (XmlNode childnode in node.ChildNodes) {
                        TreeSettingsModule.ByteDictionary.byteDict[childnode.Attributes["Address"].Value].CalculateHexValueFromProperties();
                    }
                }
            }
        }

        /// <summary>
        /// Startup entry point once the grid is loaded. Without a file argument, a fixed device is
        /// set up; with one, the tool runs in generic mode and builds the GUI straight away.
        /// </summary>
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e) {
            // The file-opened path calls StartGUI directly, so it relies on ICModel.CurrentIC
            // already holding the document, file name and data folder before this handler runs.
            if (!ICModel.CurrentIC.IsGUIOpenedWithFile) {
                this.SetupGUI("IQS9151");
            }
            else {
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
                StartGUI();
            }
        }

        /// <summary>
        /// Prepares either the generic selection screen or a fixed device. Only the fixed-device
        /// branch calls StartGUI; the generic branch leaves the start-up view in place so the user
        /// can pick an XML.
        /// </summary>
        public void SetupGUI(string DeviceName) {
            if (DeviceName == "Generic Software") {
                this.MainWindow.Title = "Obvevo Generic Software V" + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
                ShowAvailableXML();
                DownloadDatasheetMenuItem.Visibility = Visibility.Collapsed;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
                // gen.json under local application data is the generic-mode settings file that
                // StartGUI and LoadXMLButton_Click also read and write.
                var json_location = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\" + "gen.json";
                shell = new GenShell();
                if (File.Exists(json_location)) {
                    var stringy_json = File.ReadAllText(json_location);
                    // Replaces the fresh GenShell set just above. The recent-file link appears
                    // only when a last file is recorded and still exists on disk.
                    shell = JsonConvert.DeserializeObject<GenShell>(stringy_json);
                    // Check if Last used XML exists and show the link
                    if (shell.LastUsedXMLFileName != null && File.Exists(shell.LastUsedXMLFileName)) {
                        LoadLastXMLLink.Visibility = Visibility.Visible;
                    }
                }
            }
            else {
                // Fixed-device mode skips the start-up selection view completely.
                MainShellGrid.Children.Remove(StartupView);
                this.MainWindow.Title = "Obvevo " + DeviceName + " v1.0.0";
                ChooseAnotherICMenuOption.Visibility = Visibility.Collapsed;
                // The data folder is a per-device folder under local application data, ending with
                // a backslash so file names can be appended directly, as in
                // <folder>\<Device>_GUI.xml.
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\" + DeviceName + @"\";
                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
                XmlDocument doc = new XmlDocument();
                ICModel.CurrentIC.DeviceName = DeviceName;
                // Loads the device description; doc.Load throws when the file is missing, before
                // CurrentIC is updated.
                doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml";
                ICModel.CurrentIC.ICDocument = doc;
                StartGUI();
            }

        }

        /// <summary>
        /// Recent-file link: rereads gen.json, asks for confirmation, then loads the recorded XML
        /// the same way as the file dialog does. If the file has gone, the link is hidden after a
        /// warning.
        /// </summary>
        private void Hyperlink_Click(Object sender, RoutedEventArgs e) {
            // Open JSON recent XML
            var stringy_json = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\" + "gen.json");
            shell = JsonConvert.DeserializeObject<GenShell>(stringy_json);
            if (File.Exists(shell.LastUsedXMLFileName)) {
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to load the last XML opened? \n " + shell.LastUsedXMLFileName, "Recent XML", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes) {
                    ICModel.CurrentIC.FileName = shell.LastUsedXMLFileName;
                    // The device name is the last path segment with "_GUI.xml" or ".xml" removed;
                    // for example, C:\cfg\Board_GUI.xml gives "Board" and C:\cfg\Board.xml gives
                    // "Board". The match is case-sensitive, so "Board.XML" keeps its full name.
                    var parts = ICModel.CurrentIC.FileName.Split('\\');
                    var last = parts[parts.Count() - 1];
                    var gui = "_GUI.xml";
                    var xmlenddetect = ".xml";
                    if (last.EndsWith(gui)) {
                        ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - gui.Length);
                    }
                    else if (last.EndsWith(xmlenddetect)) {
                        ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - xmlenddetect.Length);
                    }
                    else {
                        ICModel.CurrentIC.DeviceName = last;
                    }
                    ProductName.Text = ICModel.CurrentIC.DeviceName;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(ICModel.CurrentIC.FileName);
                    ICModel.CurrentIC.FileName = ICModel.CurrentIC.FileName;
                    ICModel.CurrentIC.ICDocument = doc;
                    // TrimEnd strips trailing characters that belong to the file name's character
                    // set. Because the name contains no backslash, trimming stops at the last '\';
                    // for example, C:\cfg\Board_GUI.xml becomes C:\cfg\.
                    char[] charsToTrim = last.ToCharArray();
                    ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.FileName.TrimEnd(charsToTrim);
                    StartGUI();
                    LoadLastXMLLink.Visibility = Visibility.Collapsed;
                }
            }
            else {
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show("The last used XML can no longer be found \n " + shell.LastUsedXMLFileName, "Recent XML", MessageBoxButton.OK, MessageBoxImage.Stop);
                LoadLastXMLLink.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the datasheet and product-page menu items only when the root /IC element has those
        /// attributes, and stores the URLs for the click handlers. Items that are already visible
        /// are never hidden again.
        /// </summary>
        public void CheckForDatasheetAndProductPageURL() {
            // Does the config have a datasheet & product page link?
            XmlNode IC = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC");
            // A missing attribute returns null from the attribute collection, so null here means
            // the XML has no datasheet link.
            if (IC.Attributes["DatasheetURL"] != null) {
                DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.DatasheetURL = IC.Attributes["DatasheetURL"].Value;
            }
            if (IC.Attributes["ProductPageURL"] != null) {
                VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.ProductPageURL = IC.Attributes["ProductPageURL"].Value;
            }
            
        }

        /// <summary>
        /// Fills the device combo with every *_GUI.xml file name found in the generic-software
        /// folder under local application data, and points CurrentIC's data folder there so the
        /// start button can rebuild the full path.
        /// </summary>
        public void ShowAvailableXML() {
            ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\";
            ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
            // Directory.GetFiles throws if the folder does not exist; only the file name, without
            // its directory, is shown in the combo.
            string[] filePaths = Directory.GetFiles(ICModel.CurrentIC.XMLDataPath);
            foreach (var filepath in filePaths) {
                // Only files ending in "_GUI.xml" are listed, so the start button always strips
                // that suffix to get the device name.
                if (filepath.EndsWith("_GUI.xml")) {
                    string[] parts = filepath.Split('\\');
                    DeviceCombo.Items.Add(new ComboBoxItem {
                        Content = parts[parts.Count() - 1]
                    });
                }
            }
        }

        /// <summary>
        /// Restores the layout saved by StartGUI to Layout.xml, undoing any docking changes the
        /// user made. While streaming, all values are read again afterwards, because the
        /// deserialized layout can replace the hosted content.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e) {
            var Layoutpath = ICModel.CurrentIC.AppDataPath + "Layout.xml";
            var layoutSerializer = new XmlLayoutSerializer(DockingManager);
            // The using block closes the reader before the awaited read begins.
            using (var stream = new StreamReader(Layoutpath)) {
                layoutSerializer.Deserialize(stream);
            }
            if (ICModel.CurrentIC.IsStreaming) {
                // Read All
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Process.Start on a URL hands it to the shell to open. The URLs come from
        /// CheckForDatasheetAndProductPageURL, which is also what makes these menu items visible.
        /// </summary>
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e) {
            Process.Start(ICModel.CurrentIC.DatasheetURL);
        }

        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e) {
            Process.Start(ICModel.CurrentIC.ProductPageURL);
        }

        /// <summary>
        /// Starts the GUI for the device picked in the combo; the button is enabled only once a
        /// selection exists (see DeviceCombo_SelectionChanged).
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e) {
            string FullPathWithName;
            // The selected value's text is treated as the file name, and the same suffix rules as
            // the other loaders derive the device name from it.
            FullPathWithName = DeviceCombo.SelectedValue.ToString();
            var gui = "_GUI.xml";
            var xmlenddetect = ".xml";
            if (FullPathWithName.EndsWith(gui)) {
                ICModel.CurrentIC.DeviceName = FullPathWithName.Substring(0, FullPathWithName.Length - gui.Length);
            }
            else if (FullPathWithName.EndsWith(xmlenddetect)) {
                ICModel.CurrentIC.DeviceName = FullPathWithName.Substring(0, FullPathWithName.Length - xmlenddetect.Length);
            }
            else {
                ICModel.CurrentIC.DeviceName = FullPathWithName;
            }
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            XmlDocument doc = new XmlDocument();
            // The path is rebuilt from the data folder set by ShowAvailableXML plus the device
            // name and the "_GUI.xml" suffix; for "Board" this gives <folder>Board_GUI.xml.
            doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml";
            ICModel.CurrentIC.ICDocument = doc;
            StartGUI();
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the workspace from CurrentIC.ICDocument. Callers must have set the document,
        /// device name and data folder first. The order matters: regions are registered before the
        /// layout that hosts them is created, engineering tabs are hidden before the tree event
        /// fires, and the layout is saved only after it is complete.
        /// </summary>
        public void StartGUI() {
            // Reads /IC attributes from the current document, so the document must already be
            // loaded.
            CheckForDatasheetAndProductPageURL();
            MainShellGrid.Children.Remove(StartupView);
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            // Only for two specific device names are the back-to-selection option and reset-layout
            // item shown at this point.
            if (ProductName.Text == "PXS2TWS" || ProductName.Text == "PXS3TWS") {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
            // The session file sits next to the XML as <Device>_session.json and is written by
            // Window_Closing.
            string filePath = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json";
            if (File.Exists(filePath)) {
                var stringy_json = File.ReadAllText(filePath);
                // A corrupt session file does not stop start-up; it is replaced by a default
                // session whose four parts are freshly built.
                try {
                    Session.thisSession = JsonConvert.DeserializeObject<Session>(stringy_json);
                }
                catch {
                    Session.thisSession = new Session() {
                        Trackpad = new Trackpad(),
                        Scope = new Scope(),
                        DeviceManager = new DeviceManager(),
                        EngineeringSettings = new EngineeringSettings(),
                    };
                }
            }
            // Covers two cases: no session file and no earlier session, or a file whose JSON
            // deserializes to null. An existing in-memory session is kept when there is no file.
            if (Session.thisSession == null) {
                Session.thisSession = new Session() {
                    Trackpad = new Trackpad(),
                    Scope = new Scope(),
                    DeviceManager = new DeviceManager(),
                    EngineeringSettings = new EngineeringSettings(),
                };
            }

            // A new DockingManager is created on every call, even when the XML has no
            // DockingManager element. In that case it is never added to the grid, but it is still
            // serialized to Layout.xml below.
            DockingManager = new DockingManager {
                Theme = new Xceed.Wpf.AvalonDock.Themes.CustomMetroTheme()
            };
            // Without /IC/DockingManager, no regions or panes are built and only the session, tree
            // event and settings steps run.
            XmlNode DockingManagerNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");
            if (DockingManagerNode != null) {
                // A substring test on the lower-cased inner XML decides which modules register
                // their regions. GraphRegion holds both bars and scope, so it triggers both the
                // scope and bar modules.
                if (DockingManagerNode.InnerXml.ToLower().Contains("scoperegion") || DockingManagerNode.InnerXml.ToLower().Contains("graphregion")) {
                    ScopeModule.ScopeModule1.AddScopeRegions();
                }
                if (DockingManagerNode.InnerXml.ToLower().Contains("barregion") || DockingManagerNode.InnerXml.ToLower().Contains("graphregion")) {
                    BarModule.BarModule1.AddBarRegions();
                }
                if (DockingManagerNode.InnerXml.ToLower().Contains("xyregion")) {
                    XYModule.XYModule.AddXYRegions();
                }
                if (DockingManagerNode.InnerXml.ToLower().Contains("textregion")) {
                    TextModule.TextModule1.AddTextRegions();
                }
                if (DockingManagerNode.InnerXml.ToLower().Contains("eventsregion")) {
                    EventsModule.EventsModule1.AddEventsRegions();
                }


                // The XML is read as columns, then panes, then content. Each DockingManager child
                // becomes a vertical pane group (a column), and each grandchild becomes a pane
                // inside it.
                LayoutPanel layoutPanel = new LayoutPanel();
                foreach (XmlNode node in DockingManagerNode.ChildNodes) {
                    LayoutAnchorablePaneGroup pg1 = new LayoutAnchorablePaneGroup();
                    // Widths and heights are star-sized weights parsed with the invariant culture,
                    // so "0.5" parses the same in every locale. For example, two columns with
                    // Width 2 and 1 take two thirds and one third of the space.
                    pg1.DockWidth = new GridLength(double.Parse(node.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
                    pg1.Orientation = Orientation.Vertical;
                    foreach (XmlNode childnode in node.ChildNodes) {
                        LayoutAnchorablePane pane1 = new LayoutAnchorablePane();
                        pane1.DockHeight = new GridLength(double.Parse(childnode.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
                        // Content="GraphRegion" expands to a fixed pair of tabs, BARS and SCOPE,
                        // in one pane. They host the BarRegion and ScopeRegion regions registered
                        // by the modules above.
                        if (childnode.Attributes["Content"].InnerText == "GraphRegion") {
                            var barAnchorable = new LayoutAnchorable();
                            barAnchorable.Title = "BARS";
                            barAnchorable.CanAutoHide = false;
                            barAnchorable.CanHide = false;
                            barAnchorable.CanClose = false;

                            var barContentControl = new ContentControl();

                            var scopeAnchorable = new LayoutAnchorable();
                            scopeAnchorable.Title = "SCOPE";
                            scopeAnchorable.CanAutoHide = false;
                            scopeAnchorable.CanHide = false;
                            scopeAnchorable.CanClose = false;

                            var scopeContentControl = new ContentControl();

                            // Setting RegionManager.RegionNameProperty turns the ContentControl
                            // into a named Prism region, which the modules fill with their views.
                            barContentControl.Name = "BarRegion";
                            barContentControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "BarRegion");
                            scopeContentControl.Name = "ScopeRegion";
                            scopeContentControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "ScopeRegion");

                            barAnchorable.Content = barContentControl;
                            barAnchorable.ContentId = "BarRegion";
                            scopeAnchorable.Content = scopeContentControl;
                            scopeAnchorable.ContentId = "ScopeRegion";

                            pane1.Children.Add(barAnchorable);
                            pane1.Children.Add(scopeAnchorable);

                            pg1.Children.Add(pane1);

                        }
                        else if (childnode.Attributes["Content"].InnerText == "TabbedRegion") {
                            // Add Text Tab region
                            foreach (XmlNode childnode1 in childnode.ChildNodes) {
                                // TabbedRegion: each child element becomes its own tab in the same
                                // pane, titled by its Title attribute. None of these tabs can be
                                // closed, hidden or auto-hidden by the user.
                                var textAnchorable = new LayoutAnchorable();
                                textAnchorable.Title = childnode1.Attributes["Title"].Value;
                                textAnchorable.CanAutoHide = false;
                                textAnchorable.CanHide = false;
                                textAnchorable.CanClose = false;

                                var textContentControl = new ContentControl();
                                // A child with no sub-elements is a single region named by its
                                // Content attribute; a child with sub-elements hosts several
                                // regions in a Grid.
                                if (childnode1.ChildNodes.Count == 0) {
                                    textContentControl.Name = childnode1.Attributes["Content"].Value;
                                    textContentControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, childnode1.Attributes["Content"].Value);
                                    textAnchorable.Content = textContentControl;
                                    textAnchorable.ContentId = childnode1.Attributes["Content"].Value;
                                    pane1.Children.Add(textAnchorable);
                                }
                                else {
                                    // Add Grid rows and columns
                                    var grid = new Grid();
                                    // An explicit Grid element gives full control: Rows and
                                    // Columns define star sizes, and each Region element is placed
                                    // by its Row and Column attributes.
                                    if (childnode1.SelectSingleNode("Grid") != null) {
                                        foreach (XmlNode node1 in childnode1.SelectSingleNode("Grid").SelectSingleNode("Rows").ChildNodes) {
                                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(node1.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });

                                        }
                                        foreach (XmlNode node1 in childnode1.SelectSingleNode("Grid").SelectSingleNode("Columns").ChildNodes) {
                                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(node1.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                        }
                                        foreach (XmlNode node1 in childnode1.SelectSingleNode("Grid").SelectNodes("Region")) {
                                            var regionControl = new ContentControl();
                                            regionControl.Name = node1.Attributes["Content"].Value;
                                            regionControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, node1.Attributes["Content"].Value);
                                            grid.Children.Add(regionControl);
                                            regionControl.SetValue(Grid.RowProperty, Int32.Parse(node1.Attributes["Row"].Value));
                                            // RowSpan and ColumnSpan are optional and default to
                                            // 1. For example, Row="0" Column="0" ColumnSpan="2"
                                            // spans the whole top row of a two-column grid.
                                            regionControl.SetValue(Grid.RowSpanProperty, Int32.Parse((node1.Attributes["RowSpan"]?.Value ?? "1")));
                                            regionControl.SetValue(Grid.ColumnProperty, Int32.Parse(node1.Attributes["Column"].Value));
                                            regionControl.SetValue(Grid.ColumnSpanProperty, Int32.Parse((node1.Attributes["ColumnSpan"]?.Value ?? "1")));
                                        }
                                    }
                                    else {

                                        // Without a Grid element, the sub-elements are stacked in
                                        // order. Horizontal orientation gives one column per
                                        // element, sized by Width; any other orientation, or none,
                                        // gives one row per element, sized by Height. The counter
                                        // is the element's cell index.
                                        var counter = 0;
                                        foreach (XmlNode node1 in childnode1.ChildNodes) {
                                            if (childnode1.Attributes["Orientation"]?.Value.ToLower() == "horizontal") {
                                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(node1.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                            }
                                            else {
                                                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(node1.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                            }
                                            var regionControl = new ContentControl();
                                            regionControl.Name = node1.Attributes["Content"].Value;
                                            regionControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, node1.Attributes["Content"].Value);
                                            grid.Children.Add(regionControl);
                                            if (childnode1.Attributes["Orientation"]?.Value.ToLower() == "horizontal") {
                                                regionControl.SetValue(Grid.ColumnProperty, counter);
                                            }
                                            else {
                                                regionControl.SetValue(Grid.RowProperty, counter);
                                            }
                                            counter++;
                                        }
                                    }
                                    textAnchorable.Content = grid;
                                    // The ContentId is built from the names of the grid's
                                    // regions, so each grid tab has its own ContentId.
                                    textAnchorable.ContentId = string.Join(",", grid.Children.OfType<ContentControl>().Select(c => c.Name));
                                    pane1.Children.Add(textAnchorable);
                                }

                                // Tabs tagged "engineering" (case-insensitive) are remembered so
                                // they can be hidden now and shown when engineering mode is
                                // switched on.
                                if (childnode1.Attributes["Tag"]?.Value.ToLower() == "engineering") {
                                    layoutAnchorables_engineering.Add(textAnchorable);
                                }
                            }
                            pg1.Children.Add(pane1);
                        }
                        else {
                            // Any other Content value is a single region tab in its own pane, with
                            // the region named after the Content attribute.
                            var Anchorable = new LayoutAnchorable() {
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false,
                            };
                            ContentControl contentControl = new ContentControl();
                            contentControl.Name = childnode.Attributes["Content"].InnerText;
                            contentControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, childnode.Attributes["Content"].InnerText);
                            Anchorable.Content = contentControl;
                            Anchorable.ContentId = childnode.Attributes["Content"].InnerText;
                            pane1.Children.Add(Anchorable);
                            pg1.Children.Add(pane1);
                            // Hidden="true" on a pane element hides its tab; CanHide is turned on
                            // first because the anchorable was created with hiding disabled.
                            if (childnode.Attributes["Hidden"]?.InnerText.ToLower() == "true") {
                                Anchorable.CanHide = true;
                                // The hide call is run through the application dispatcher.
                                App.Current.Dispatcher.Invoke(delegate {
                                    Anchorable.Hide(false);
                                });
                            }
                        }
                    }

                    // Hidden="true" on a column element leaves the whole pane group out of the
                    // layout. Its anchorables are still built, and any engineering tags are still
                    // recorded.
                    if (!(node.Attributes["Hidden"]?.InnerText.ToLower() == "true")) {
                        layoutPanel.Children.Add(pg1);
                    }

                }
                // The finished panel becomes the layout root, and the DockingManager is placed in
                // the shell grid that the start-up view was removed from.
                var layoutRoot = new LayoutRoot {
                    RootPanel = layoutPanel
                };
                DockingManager.Layout = layoutRoot;

                MainShellGrid.Children.Add(DockingManager);
            }
            // Engineering tabs always start hidden, whatever the current engineering state;
            // ToggleEngineeringSettings makes them visible.
            foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering) {
                anchorable.IsVisible = false;
            }
            // The tree event tells subscribers that a new document is ready; then the engineering
            // settings are filled from it.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();
            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            // The freshly built layout is saved as the baseline that ResetLayout_Click
            // deserializes. It overwrites any earlier Layout.xml in the data folder.
            var layoutSerializer = new XmlLayoutSerializer(DockingManager);
            using (var stream = new StreamWriter(ICModel.CurrentIC.AppDataPath + "Layout.xml"))
                layoutSerializer.Serialize(stream);

            // Generic mode records the opened XML as the last used file, merging into the existing
            // gen.json when there is one so that the saved folder path is kept.
            if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware) {
                // Write the file to applocal 
                var json_location = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\" + "gen.json";
                // Rereading gen.json replaces the in-memory shell, so values set on it earlier
                // without being saved are dropped here.
                if (File.Exists(json_location)) {
                    var stringy_json = File.ReadAllText(json_location);
                    shell = JsonConvert.DeserializeObject<GenShell>(stringy_json);
                    shell.LastUsedXMLFileName = ICModel.CurrentIC.FileName;
                    string output = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(json_location, output);
                }
                else {
                    shell.LastUsedXMLFileName = ICModel.CurrentIC.FileName;
                    string output = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(json_location, output);
                }
            }
            // Reset becomes available only after a layout has been saved for it.
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Picking another IC starts a new instance of the application and shuts this one down, so
        /// the selection screen comes back with no state left over.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e) {
            Process.Start(Application.ResourceAssembly.Location);
            App.Current.Shutdown();
        }
        

        /// <summary>
        /// Enables the start button once an item is selected. It is never disabled again here, even
        /// if the selection is cleared.
        /// </summary>
        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (DeviceCombo.SelectedIndex != -1) {
                StartGUIButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the shared engineering window, brings it to the front and restores it if it was
        /// minimized.
        /// </summary>
        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e) {
            // The Closing handler is attached on every menu click.
            EngineeringWindow.Closing += EngineeringWindow_Closing;
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
            EngineeringWindow.BringIntoView();
            // If window start minimized, set to normal state.
            if (EngineeringWindow.WindowState == WindowState.Minimized) {
                EngineeringWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so the static window object can be shown
        /// again.
        /// </summary>
        private void EngineeringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            EngineeringWindow.Hide();
        }

        /// <summary>
        /// Same hide-instead-of-close handling for the shared About window.
        /// </summary>
        private void AboutWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            AboutWindow.Hide();
        }

        /// <summary>
        /// Shows the shared About window with the hide-on-close handler attached.
        /// </summary>
        private void AboutItem_Click(object sender, RoutedEventArgs e) {
            AboutWindow.Closing += AboutWindow_Closing;
            AboutWindow.Show();
            AboutWindow.BringIntoView();
        }

        /// <summary>
        /// File-dialog loader: takes any .xml file, derives the device name from its file name,
        /// loads it, starts the GUI and then saves the file's folder to gen.json for the next
        /// dialog.
        /// </summary>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e) {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.Filter = "XML Files (*.xml)|*.xml";
            dlg.FilterIndex = 1;

            // Display OpenFileDialog by calling ShowDialog method 
            string FullPathWithName = null;
            var defaultlocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Opens in the last loading folder from gen.json; otherwise it uses a Resources folder
            // under the user's Documents folder. The ?? applies to the whole concatenated default
            // path.
            dlg.InitialDirectory = shell?.LastUsedXMLLoadingFolderPath ?? defaultlocation + @"\Azoteq\Resources";
            bool? result = dlg.ShowDialog();
            // Get the selected file name
            if (result == true) {
                // Open document 
                FullPathWithName = dlg.FileName;
            }
            // A cancelled dialog leaves FullPathWithName null, so nothing changes.
            if (FullPathWithName != null) {
                var parts = FullPathWithName.Split('\\');
                var last = parts[parts.Count() - 1];
                var gui = "_GUI.xml";
                var xmlenddetect = ".xml";
                if (last.EndsWith(gui)) {
                    ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - gui.Length);
                }
                else if (last.EndsWith(xmlenddetect)) {
                    ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - xmlenddetect.Length);
                }
                else {
                    ICModel.CurrentIC.DeviceName = last;
                }
                ProductName.Text = ICModel.CurrentIC.DeviceName;
                XmlDocument doc = new XmlDocument();
                doc.Load(FullPathWithName);
                ICModel.CurrentIC.FileName = FullPathWithName;
                ICModel.CurrentIC.ICDocument = doc;
                // The data folder is the file path with the trailing file-name characters trimmed,
                // which stops at the last backslash; for example, D:\x\Pad.xml gives D:\x\.
                char[] charsToTrim = last.ToCharArray();
                ICModel.CurrentIC.XMLDataPath = FullPathWithName.TrimEnd(charsToTrim);
                // StartGUI runs first and, in generic mode, rewrites gen.json and reloads the
                // shell; the folder path is then added to that reloaded shell and the file is
                // written again.
                StartGUI();
                // Save last Folder Path
                shell.LastUsedXMLLoadingFolderPath = ICModel.CurrentIC.FileName.TrimEnd(ICModel.CurrentIC.FileName.Split('\\')[ICModel.CurrentIC.FileName.Split('\\').Count() - 1].ToCharArray());
                var json_location = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\" + "gen.json";
                string output = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(json_location, output);
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
        }

        

        /// <summary>
        /// Drag-and-drop loader. Only the first dropped file is used, and only if its extension is
        /// .xml in any letter case. When a GUI already exists, a new process opens the file.
        /// </summary>
        private void MainShellGrid_Drop(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[] Files;
                Files = (string[])(e.Data.GetData(DataFormats.FileDrop));
                var extension = Path.GetExtension(Files[0]);
                if (extension != null && extension.Equals(".xml", StringComparison.OrdinalIgnoreCase)) {
                    // With a GUI already running, a new process opens the file: a second start
                    // here would add a second layout and register the regions again.
                    if (DockingManager != null) {
                        // The dropped path is quoted so that paths with spaces reach the new
                        // process as a single argument.
                        Process.Start(Application.ResourceAssembly.Location, "\"" + Files[0] + "\"");
                        App.Current.Shutdown();
                        return;
                    }
                    // Same device-name and data-folder derivation as the other loaders. For
                    // example, dropping E:\Cfg\Dev_GUI.xml gives device "Dev" and data folder
                    // E:\Cfg\.
                    var parts = Files[0].Split('\\');
                    ICModel.CurrentIC.FileName = Files[0];
                    var last = parts[parts.Count() - 1];
                    var gui = "_GUI.xml";
                    var xmlenddetect = ".xml";
                    if (last.EndsWith(gui)) {
                        ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - gui.Length);
                    }
                    else if (last.EndsWith(xmlenddetect)) {
                        ICModel.CurrentIC.DeviceName = last.Substring(0, last.Length - xmlenddetect.Length);
                    }
                    else {
                        ICModel.CurrentIC.DeviceName = last;
                    }
                    ProductName.Text = ICModel.CurrentIC.DeviceName;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Files[0]);
                    ICModel.CurrentIC.ICDocument = doc;
                    char[] charsToTrim = last.ToCharArray();
                    ICModel.CurrentIC.XMLDataPath = Files[0].TrimEnd(charsToTrim);
                    StartGUI();
                    ResetLayoutMenuItem.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Returning to the selection view restarts the application without arguments, the same way
        /// as choosing another IC.
        /// </summary>
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e) {
            Process.Start(Application.ResourceAssembly.Location);
            App.Current.Shutdown();
        }

        /// <summary>
        /// Replaces an element with a new element named newname that holds deep copies of all its
        /// child nodes. Attributes of the old element are not copied, and the new element is
        /// appended as the parent's last child. For example, &lt;a x="1"&gt;&lt;b/&gt;&lt;/a&gt;
        /// renamed to "c" becomes &lt;c&gt;&lt;b/&gt;&lt;/c&gt; at the end of the parent.
        /// </summary>
        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname) {
            XmlNode newRoot = doc.CreateElement(newname);

            foreach (XmlNode childNode in oldRoot.ChildNodes) {
                // Children are cloned rather than moved, because moving them would change
                // oldRoot.ChildNodes while it is being looped over.
                newRoot.AppendChild(childNode.CloneNode(true));
            }
            XmlNode parent = oldRoot.ParentNode;
            // The new node is appended before the old one is removed, so the parent never loses
            // its content in between.
            parent.AppendChild(newRoot);
            parent.RemoveChild(oldRoot);
        }

        /// <summary>
        /// Shutdown sequence: stop and power off the connected tool, save the session so StartGUI
        /// can restore it next time, release this session's devices, then end the application.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

            // Streaming is stopped and the tool powered off only when device 1 exists and the back
            // end reports the tool as connected.
            var matchedDevice = BackEnd.DeviceDictionary.GetDevDict(1);
            if (matchedDevice != null && BackEnd.BackEnd.Instance.CTConnected) {
                matchedDevice.StopStreaming();
                matchedDevice.PowerOff();
            }
            // Store session values before closing so that they can be loaded on reopening
            var sessionFileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json";
            // The session is written to the same <data folder><Device>_session.json path that
            // StartGUI reads, so the two must keep using the same name format.
            string output = JsonConvert.SerializeObject(Session.thisSession);
            File.WriteAllText(sessionFileName, output);

            // Unhide all devices prior to shutting down
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();

            // Shuts the whole application down, which also closes the shared engineering and About
            // windows that would otherwise only hide.
            App.Current.Shutdown();
        }
    }
}
