/*
 * Runs the main window of a device configuration tool. It picks a device description XML, loads it
 * into the shared ICModel.CurrentIC, and builds a docked workspace of Prism regions from it. A
 * fixed device starts at once from its app data folder; generic mode waits on the startup view for
 * a combo choice, file dialog, dropped file or last-used link. Each path sets DeviceName, FileName
 * and ICDocument before StartGUI, which saves the new layout as Layout.xml for the reset command
 * and, in generic mode, records the file in gen.json.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xaml;
using System.Xml;
using TreeSettingsModule;
using CommonModule;
using BackEnd;
using ScopeModule;
using System.Xml.Linq;
using System.Windows.Markup;
using CTManagerModule;
using KeyboardModule;
using TrackpadModule;
using System.IO;
using Newtonsoft.Json;
using EventsModule;
using TreeSettingsModule.ViewModels;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Themes;
using XYModule;
using TextModule;
using System.CodeDom;
using System.Reflection;
using Xceed.Wpf.AvalonDock.Controls;
using CalibrationIQS624_5Module;
using BarModule;
using RalveVik;
using Prism.Events;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// Static routed command shared by every Shell; its Ctrl+E gesture is attached in the
        /// constructor, and CommandBinding_Executed turns execution into a call to
        /// ToggleEngineeringSettings.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// The About content and its window are static, built once when the type is first used and
        /// reused on every open; the window is fixed at 600 by 350 and cannot be resized.
        /// </summary>
        public static IQS625.AboutView AboutUC = new IQS625.AboutView();
        public static Window AboutWindow = new Window
        {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };

        /// <summary>
        /// The engineering view is bound to the single shared engineering settings model, so each
        /// time it is shown it reflects that one model's current state.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView
        {
            DataContext = EngineeringSettingsModel.engineeringSettingsModel
        };
        /// <summary>
        /// Single static engineering window that is hidden rather than closed (see
        /// EngineeringWindow_Closing), so the same instance can be shown again; Topmost false lets
        /// it fall behind the shell.
        /// </summary>
        public static Window EngineeringWindow = new Window
        {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 400,
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = false
        };

        /// <summary>
        /// Connects the shell to the app's event aggregators, so other modules can start the
        /// workspace or toggle engineering mode without a reference to this window.
        /// </summary>
        public Shell()
        {
            InitializeComponent();

            // The gesture goes into the static command's collection, which every Shell instance
            // shares.
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));

            // Publishing the CreateGUI event runs StartGUI, the same entry point the startup
            // controls use, so ICModel.CurrentIC must already hold the loaded document when it is
            // published.
            EventAg.CreateGUIEventAggregator.GetEvent<PubSubEvent>().Subscribe(StartGUI);

            EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<PubSubEvent>().Subscribe(ToggleEngineeringSettings);
        }

        /// <summary>
        /// Both the Ctrl+E gesture and the menu command land here; the toggle works out the
        /// direction from the current state.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleEngineeringSettings();
        }

        /// <summary>
        /// Chooses the direction from TreeSettingsModel.treeModel.IsEngineering rather than a
        /// parameter. Enabling shows the engineering menu item and the engineering controls on the
        /// tree, keyboard, CT manager and trackpad models; disabling hides most of them again. Both
        /// branches end by walking every register under each child of /IC/Modules/Tree and
        /// recomputing that register's hex value, after the flag has already been changed.
        /// </summary>
        public void ToggleEngineeringSettings()
        {
            if (!TreeSettingsModel.treeModel.IsEngineering)
            {
                /* Enabling engineering settings */
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                // Enabling also forces advanced mode on; the disabling branch never sets
                // IsAdvanced back, so it stays on after leaving engineering mode.
                TreeSettingsModel.treeModel.IsAdvanced = true;
                TreeSettingsModel.treeModel.IsEngineering = true;

                TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Visible;

                // The tree model's engineering button is only changed in generic mode, in both
                // branches; otherwise its visibility is left as it was.
                if (TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Visible;
                }
                KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Visible;
                // Upgrade and custom DFU buttons are shown whatever tool is connected; on
                // disabling they are only revisited for a matching tool in device slot 1, and
                // HFileButtonEnabled is never set back to false there.
                CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Visible;
                CTManagerModel.ctManModel.HFileButtonEnabled = true;

                TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Visible;

                // Each child of the Tree element is a group and each of its children a register;
                // the register's Address attribute is the key into ByteDictionary.byteDict, so a
                // register without that attribute, or an address absent from the dictionary,
                // throws here.
                foreach (XmlNode treeNode in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes)
                {
                    foreach (XmlNode registerNode in treeNode.ChildNodes)
                    {
                        ByteDictionary.byteDict[registerNode.Attributes["Address"].Value].CalculateHexValueFromProperties();
                    }
                }
            }
            else
            {
                /* Disabling engineering settings */
                TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Collapsed;

                EngineeringSettingsMenuItem.Visibility = Visibility.Collapsed;
                if (TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Collapsed;
                }
                KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Collapsed;
                TreeSettingsModel.treeModel.IsEngineering = false;
                // Device slot 1 is looked up; with no device there, the upgrade and DFU buttons
                // keep the visibility they had while engineering mode was on.
                DeviceWrapper dev = DeviceDictionary.GetDevDict(1);

                if (dev != null)
                {
                    // For a tool whose TypeOfTool contains the checked text in any case, the
                    // upgrade button stays visible only when the firmware check reports it out of
                    // date, and the custom DFU button is hidden.
                    if (dev.TypeOfTool.ToLower().Contains("ct210a"))
                    {
                        if (STFirmwareUpgrader.IsOutOfDate())
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                        }
                        else
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Collapsed;
                        }
                        ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Collapsed;

                    }
                }
                TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Collapsed;


                // Same recomputation as in the enabling branch, now running with IsEngineering
                // false.
                foreach (XmlNode treeNode in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree").ChildNodes)
                {
                    foreach (XmlNode registerNode in treeNode.ChildNodes)
                    {
                        ByteDictionary.byteDict[registerNode.Attributes["Address"].Value].CalculateHexValueFromProperties();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the start path when the grid loads: without an opening file, the fixed-device
        /// setup runs for one hard-coded name; with one, generic mode is set and the workspace is
        /// built straight away, and since StartGUI reads ICDocument it must already be set in that
        /// case.
        /// </summary>
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if(!ICModel.CurrentIC.IsGUIOpenedWithFile)
            {
                SetupGUI("IQS323-0xx");
            }
            else
            {
                TreeSettingsModel.treeModel.IsGenericSoftware = true;
                StartGUI();
            }
                
        }

        /// <summary>
        /// Prepares the window for a device name. "Generic Software" keeps the startup view, lists
        /// the available XML files and offers the last-used file when gen.json names one that still
        /// exists, then waits for the user. Any other name is a fixed device whose XML is loaded
        /// from its own app data folder, after which the workspace is built at once.
        /// </summary>
        public void SetupGUI(string DeviceName)
        {
            if (DeviceName == "Generic Software")
            {
                MainWindow.Title = "Obvevo Generic Software V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
                // Besides filling the combo, ShowAvailableXML sets AppDataPath and XMLDataPath to
                // the generic folder that StartGUIButton_Click later loads from.
                ShowAvailableXML();
                DownloadDatasheetMenuItem.Visibility = Visibility.Collapsed;
                TreeSettingsModel.treeModel.IsGenericSoftware = true;

                string JSON_path = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\gen.json";
                GenShell JSONFile = new GenShell();

                // A missing gen.json just leaves the load-last link hidden; the first StartGUI in
                // generic mode creates it.
                if (File.Exists(JSON_path))
                {
                    JSONFile = JsonConvert.DeserializeObject<GenShell>(File.ReadAllText(JSON_path));

                    /* If the last used xml object is not null and the path still exists*/
                    if (JSONFile.LastUsedXMLFileName != null && File.Exists(JSONFile.LastUsedXMLFileName))
                    {
                        LoadLastXMLLink.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                // Fixed-device mode never shows the picker, so the startup view is removed before
                // the load.
                MainShellGrid.Children.Remove(StartupView);
                MainWindow.Title = "Obvevo " + DeviceName + " v1.3.0";
                ChooseAnotherICMenuOption.Visibility = Visibility.Collapsed;

                // For a device name D, the folder is D under the app's subfolder of
                // LocalApplicationData with a trailing backslash, and the file loaded below is
                // that folder plus D_GUI.xml; the backslash lets the file name be appended
                // directly.
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo" + "\\" + DeviceName + "\\";

                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;

                XmlDocument xml_doc = new XmlDocument();
                ICModel.CurrentIC.DeviceName = DeviceName;

                // Load throws when the file is absent or not well-formed XML and nothing here
                // catches it, so StartGUI is only reached with a parsed document.
                xml_doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml";
                ICModel.CurrentIC.ICDocument = xml_doc;

                StartGUI();
            }
        }

        /// <summary>
        /// Reopens the file stored in gen.json after a yes/no prompt. SetupGUI only makes this link
        /// visible after reading gen.json, so the file is expected to exist when this runs.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string JSON_path = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\gen.json";
            GenShell JSONFile = new GenShell();
            JSONFile = JsonConvert.DeserializeObject<GenShell>(File.ReadAllText(JSON_path));

            if (File.Exists(JSONFile.LastUsedXMLFileName))
            {

                if (Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to load the last XML opened? \n " + JSONFile.LastUsedXMLFileName, "Recent XML", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ICModel.CurrentIC.FileName = JSONFile.LastUsedXMLFileName;
                    string[] FileName = ICModel.CurrentIC.FileName.Split('\\');
                    // The last path segment is the file name. The suffix test strips _GUI.xml
                    // first, else .xml, else keeps the name: Foo_GUI.xml gives Foo, Foo.xml gives
                    // Foo, Foo.txt stays Foo.txt. The _GUI.xml test must come first, since such a
                    // name also ends in .xml and would otherwise leave Foo_GUI.
                    string DeviceName = FileName[FileName.Count() - 1];

                    string GUITerminator = "_GUI.xml";
                    string XML97Terminator = ".xml";

                    if (DeviceName.EndsWith(GUITerminator))
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName.Substring(0, DeviceName.Length - GUITerminator.Length);
                    }
                    else if (DeviceName.EndsWith(XML97Terminator))
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName.Substring(0, DeviceName.Length - XML97Terminator.Length);
                    }
                    else
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName;
                    }

                    ProductName.Text = ICModel.CurrentIC.DeviceName;

                    XmlDocument Doc = new XmlDocument();
                    // Unlike StartGUIButton_Click, the stored full path is loaded as it is, so
                    // files outside the generic folder and names without _GUI still load.
                    Doc.Load(ICModel.CurrentIC.FileName);

                    ICModel.CurrentIC.FileName = ICModel.CurrentIC.FileName;
                    ICModel.CurrentIC.ICDocument = Doc;

                    char[] charsToTrim = DeviceName.ToCharArray();
                    ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.FileName.TrimEnd(charsToTrim);
                    StartGUI();
                    // The link is hidden once used so the same file is not offered again in this
                    // session.
                    LoadLastXMLLink.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // A stale path is reported and the link hidden; gen.json keeps the old entry until
                // StartGUI writes a new one.
                Xceed.Wpf.Toolkit.MessageBox.Show("The last used XML can no longer be found \n " + JSONFile.LastUsedXMLFileName, "Recent XML", MessageBoxButton.OK, MessageBoxImage.Error);
                LoadLastXMLLink.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the optional DatasheetURL and ProductPageURL attributes of the root IC element and
        /// shows each matching menu item only when its attribute is present. Items are never hidden
        /// here, and a stored URL is replaced but not cleared when its attribute is absent.
        /// </summary>
        public void CheckForDatasheetAndProductPageURL()
        {
            XmlNode IcNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC");

            if (IcNode.Attributes["DatasheetURL"] != null)
            {
                DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.DatasheetURL = IcNode.Attributes["DatasheetURL"].Value;
            }
            if (IcNode.Attributes["ProductPageURL"] != null)
            {
                VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.ProductPageURL = IcNode.Attributes["ProductPageURL"].Value;
            }
        }

        /// <summary>
        /// Lists files ending in _GUI.xml in the generic software folder under
        /// LocalApplicationData; the combo shows only the file name, so the folder stays in
        /// XMLDataPath for the later load. Directory.GetFiles throws if that folder does not exist.
        /// </summary>
        public void ShowAvailableXML()
        {
            ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo" + "\\" + "Generic Software" + "\\";

            ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;

            foreach (string file in Directory.GetFiles(ICModel.CurrentIC.XMLDataPath))
            {
                if (file.EndsWith("_GUI.xml"))
                {
                    string[] FileName = file.Split('\\');
                    DeviceCombo.Items.Add(new ComboBoxItem() { Content = FileName[FileName.Count() - 1] });
                }
            }
        }

        /// <summary>
        /// Restores the layout StartGUI saved right after building the workspace. The AvalonDock
        /// serializer matches anchorables by ContentId, so each anchorable StartGUI creates carries
        /// one. When the device is streaming, the tree settings are read again after the restore;
        /// the handler awaits that read rather than blocking the UI thread.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            string xml = ICModel.CurrentIC.AppDataPath + "Layout.xml";
            var serializer = new XmlLayoutSerializer(DockingManager);
            using (var stream = new StreamReader(xml))
            {
                serializer.Deserialize(stream);
            }

            if (ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Opens the datasheet URL taken from the IC element; OpenWebPage ignores it when it is
        /// unset or not http(s).
        /// </summary>
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebPage(ICModel.CurrentIC.DatasheetURL);
        }

        /// <summary>
        /// Same as the datasheet item, for the product page URL.
        /// </summary>
        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebPage(ICModel.CurrentIC.ProductPageURL);
        }

        /// <summary>
        /// Passes the URL to the shell only when it parses as an absolute http or https URI; null,
        /// relative or other-scheme values, such as a file path or a mailto value, are ignored
        /// without any message.
        /// </summary>
        private static void OpenWebPage(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Null until StartGUI first runs, and replaced by a new instance on each call;
        /// MainShellGrid_Drop treats a non-null value as a sign that a workspace is already built.
        /// </summary>
        DockingManager DockingManager { get; set; }

        /// <summary>
        /// Starts the workspace from the combo choice. DeviceCombo_SelectionChanged only enables
        /// the button after a selection, so SelectedItem is set. Entries come from ShowAvailableXML
        /// and all end in _GUI.xml, so the first branch applies and the path rebuilt below is the
        /// listed file.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            string FileName = ((ComboBoxItem)DeviceCombo.SelectedItem).Content.ToString();
            string GUITerminator = "_GUI.xml";
            string XML97Terminator = ".xml";

            if (FileName.EndsWith(GUITerminator))
            {
                ICModel.CurrentIC.DeviceName = FileName.Substring(0, FileName.Length - GUITerminator.Length);
            }
            else if (FileName.EndsWith(XML97Terminator))
            {
                ICModel.CurrentIC.DeviceName = FileName.Substring(0, FileName.Length - XML97Terminator.Length);
            }
            else
            {
                ICModel.CurrentIC.DeviceName = FileName;
            }

            ProductName.Text = ICModel.CurrentIC.DeviceName;
            XmlDocument Doc = new XmlDocument();
            // The path is XMLDataPath from ShowAvailableXML plus the stripped name plus _GUI.xml,
            // so choosing Foo_GUI.xml loads Foo_GUI.xml from the generic folder.
            Doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml";
            ICModel.CurrentIC.ICDocument = Doc;
            StartGUI();
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the workspace from ICModel.CurrentIC.ICDocument, which callers must set first. It
        /// removes the startup view, creates a new DockingManager and, when /IC/DockingManager
        /// exists, turns that element into panel groups, panes and anchorables whose
        /// ContentControls carry Prism region names. It then publishes the tree event, fills the
        /// engineering settings, saves the new layout as Layout.xml in AppDataPath and, in generic
        /// mode, records the loaded file in gen.json.
        /// </summary>
        public void StartGUI()
        {
            CheckForDatasheetAndProductPageURL();

            MainShellGrid.Children.Remove(StartupView);

            ProductName.Text = ICModel.CurrentIC.DeviceName;

            // Only two exact device names get the back-to-selection option here; the reset-layout
            // item is shown for every device at the end anyway.
            if (ProductName.Text == "PXS2TWS" || ProductName.Text == "PXS3TWS")
            {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }

            // A fresh manager is made on every call; without a DockingManager element it is never
            // added to the grid and its layout stays empty, yet it is still serialized below.
            DockingManager = new DockingManager
            {
                Theme = new CustomMetroTheme()
            };

            XmlNode node = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");

            if (node != null)
            {
                // The region checks are plain substring tests on the lowercased inner XML, so a
                // region name anywhere in it, even in a title or other attribute value, triggers
                // the matching module call. GraphRegion counts for both scope and bar because that
                // pane creates both a ScopeRegion and a BarRegion below.
                if (node.InnerXml.ToLower().Contains("scoperegion") || node.InnerXml.ToLower().Contains("graphregion"))
                {
                    ScopeModule.ScopeModule1.AddScopeRegions();
                }

                if (node.InnerXml.ToLower().Contains("barregion") || node.InnerXml.ToLower().Contains("graphregion"))
                {
                    BarModule.BarModule1.AddBarRegions();
                }

                if (node.InnerXml.ToLower().Contains("xyregion"))
                {
                    XYModule.XYModule.AddXYRegions();
                }

                if (node.InnerXml.ToLower().Contains("textregion"))
                {
                    TextModule.TextModule1.AddTextRegions();
                }

                if(node.InnerXml.ToLower().Contains("eventsregion"))
                {
                    EventsModule.EventsModule1.AddEventsRegions();
                }

                // Expected shape: each child of DockingManager is a panel group with a Width, each
                // of its children a pane with Height and Content, and Content selects GraphRegion,
                // TabbedRegion or a single named region.
                LayoutPanel PanelLayout = new LayoutPanel();
                foreach (XmlNode PanelGroup in node.ChildNodes)
                {
                    // Widths and heights are star sizes, so siblings share space in proportion:
                    // group widths 2 and 1 give two thirds and one third. Parsing uses the
                    // invariant culture, so 0.5 reads the same under any locale; a missing Width
                    // throws. Vertical orientation stacks the group's panes top to bottom.
                    LayoutAnchorablePaneGroup PaneGroup = new LayoutAnchorablePaneGroup
                    {
                        DockWidth = new GridLength(Double.Parse(PanelGroup.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star),
                        Orientation = System.Windows.Controls.Orientation.Vertical
                    };

                    foreach (XmlNode PaneNode in PanelGroup.ChildNodes)
                    {
                        LayoutAnchorablePane Pane = new LayoutAnchorablePane
                        {
                            DockHeight = new GridLength(Double.Parse(PaneNode.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                        };

                        // GraphRegion builds one pane with two fixed tabs, BARS and SCOPE, whose
                        // content controls become the BarRegion and ScopeRegion Prism regions.
                        if (PaneNode.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            LayoutAnchorable BarAnchorable = new LayoutAnchorable
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl BarControl = new ContentControl();

                            LayoutAnchorable ScopeAnchorable = new LayoutAnchorable
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };

                            ContentControl ScopeControl = new ContentControl();

                            BarControl.Name = "BarRegion";
                            // The RegionName attached property is what Prism looks for to treat
                            // the control as a region; Name and ContentId get the same value.
                            BarControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "BarRegion");

                            ScopeControl.Name = "ScopeRegion";
                            ScopeControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "ScopeRegion");

                            BarAnchorable.Content = BarControl;
                            BarAnchorable.ContentId = "BarRegion";
                            ScopeAnchorable.Content = ScopeControl;
                            ScopeAnchorable.ContentId = "ScopeRegion";

                            Pane.Children.Add(BarAnchorable);
                            Pane.Children.Add(ScopeAnchorable);
                            PaneGroup.Children.Add(Pane);
                        }
                        else if (PaneNode.Attributes["Content"].InnerText == "TabbedRegion")
                        {
                            // Each child of a TabbedRegion pane becomes one tab titled by its
                            // Title attribute, and all of those tabs share this one pane.
                            foreach (XmlNode TabbedNode in PaneNode.ChildNodes)
                            {
                                LayoutAnchorable TabbedAnchorable = new LayoutAnchorable
                                {
                                    Title = TabbedNode.Attributes["Title"].Value,
                                    CanAutoHide = false,
                                    CanHide = false,
                                    CanClose = false
                                };

                                ContentControl TabbedControl = new ContentControl();

                                // A tab node with no children holds a single region named by its
                                // Content attribute.
                                if (TabbedNode.ChildNodes.Count == 0)
                                {
                                    TabbedControl.Name = TabbedNode.Attributes["Content"].Value;
                                    TabbedControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, TabbedNode.Attributes["Content"].Value);
                                    TabbedAnchorable.Content = TabbedControl;
                                    TabbedAnchorable.ContentId = TabbedNode.Attributes["Content"].Value;
                                    Pane.Children.Add(TabbedAnchorable);
                                }
                                else
                                {
                                    Grid RegionsGrid = new Grid();

                                    // A Grid child gives an explicit layout: Rows and Columns list
                                    // star sizes, and each Region element names a region and its
                                    // cell, with RowSpan and ColumnSpan defaulting to 1. Example:
                                    // rows 1 and 1, one column, and a region at Row 0 with RowSpan
                                    // 2 fills the whole tab.
                                    if (TabbedNode.SelectSingleNode("Grid") != null)
                                    {
                                        foreach (XmlNode RowNode in TabbedNode.SelectSingleNode("Grid").SelectSingleNode("Rows").ChildNodes)
                                        {
                                            RegionsGrid.RowDefinitions.Add(new RowDefinition
                                            {
                                                Height = new GridLength(Double.Parse(RowNode.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                                            });
                                        }

                                        foreach (XmlNode ColumnNode in TabbedNode.SelectSingleNode("Grid").SelectSingleNode("Columns").ChildNodes)
                                        {
                                            RegionsGrid.ColumnDefinitions.Add(new ColumnDefinition
                                            {
                                                Width = new GridLength(Double.Parse(ColumnNode.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                                            });
                                        }



                                        // SelectNodes("Region") picks only Region elements
                                        // directly under Grid, so the Rows and Columns elements
                                        // are not treated as regions.
                                        foreach (XmlNode RegionNode in TabbedNode.SelectSingleNode("Grid").SelectNodes("Region"))
                                        {
                                            ContentControl RegionControl = new ContentControl();
                                            RegionControl.Name = RegionNode.Attributes["Content"].Value;
                                            RegionControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, RegionNode.Attributes["Content"].Value);
                                            RegionsGrid.Children.Add(RegionControl);

                                            RegionControl.SetValue(Grid.RowProperty, Int32.Parse(RegionNode.Attributes["Row"].Value));
                                            RegionControl.SetValue(Grid.RowSpanProperty, Int32.Parse(RegionNode.Attributes["RowSpan"]?.Value ?? "1"));
                                            RegionControl.SetValue(Grid.ColumnProperty, Int32.Parse(RegionNode.Attributes["Column"].Value));
                                            RegionControl.SetValue(Grid.ColumnSpanProperty, Int32.Parse(RegionNode.Attributes["ColumnSpan"]?.Value ?? "1"));
                                        }
                                    }
                                    else
                                    {
                                        // Without a Grid child, each child adds a row, or a column
                                        // when Orientation is horizontal in any case, and sits at
                                        // index i. Three children with heights 1, 2 and 1 under a
                                        // vertical tab give rows of a quarter, a half and a
                                        // quarter at rows 0, 1 and 2. A missing Orientation counts
                                        // as vertical.
                                        int i = 0;
                                        foreach (XmlNode RegionNode in TabbedNode.ChildNodes)
                                        {
                                            if (TabbedNode.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                            {
                                                RegionsGrid.ColumnDefinitions.Add(new ColumnDefinition
                                                {
                                                    Width = new GridLength(Double.Parse(RegionNode.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                                                });
                                            }
                                            else
                                            {
                                                RegionsGrid.RowDefinitions.Add(new RowDefinition
                                                {
                                                    Height = new GridLength(Double.Parse(RegionNode.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                                                });
                                            }
                                            ContentControl RegionControl = new ContentControl();
                                            RegionControl.Name = RegionNode.Attributes["Content"].Value;
                                            RegionControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, RegionNode.Attributes["Content"].Value);
                                            RegionsGrid.Children.Add(RegionControl);

                                            if (TabbedNode.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                            {
                                                RegionControl.SetValue(Grid.ColumnProperty, i);
                                            }
                                            else
                                            {
                                                RegionControl.SetValue(Grid.RowProperty, i);
                                            }
                                            i++;
                                        }
                                    }


                                    TabbedAnchorable.Content = RegionsGrid;
                                    // A multi-region tab's ContentId joins its region names with
                                    // commas, for example A,B for regions A and B.
                                    TabbedAnchorable.ContentId = string.Join(",", RegionsGrid.Children.OfType<ContentControl>().Select(c => c.Name));

                                    Pane.Children.Add(TabbedAnchorable);
                                }
                            }
                            PaneGroup.Children.Add(Pane);
                        }
                        else
                        {
                            // Any other Content value is a single region in its own pane, named by
                            // that value.
                            LayoutAnchorable Anchorable = new LayoutAnchorable
                            {
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl RegionControl = new ContentControl();
                            RegionControl.Name = PaneNode.Attributes["Content"].InnerText;
                            RegionControl.SetValue(Prism.Regions.RegionManager.RegionNameProperty, PaneNode.Attributes["Content"].InnerText);
                            Anchorable.Content = RegionControl;
                            Anchorable.ContentId = PaneNode.Attributes["Content"].InnerText;
                            Pane.Children.Add(Anchorable);

                            PaneGroup.Children.Add(Pane);

                            // A pane marked Hidden=true in any case is made hideable and then
                            // hidden through the dispatcher; it stays part of the layout, unlike a
                            // hidden panel group.
                            if (PaneNode.Attributes["Hidden"]?.InnerText.ToLower() == "true")
                            {
                                Anchorable.CanHide = true;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Anchorable.Hide(false);
                                });
                            }
                        }
                    }

                    // A panel group marked Hidden=true is built but never added to the panel, so
                    // its panes and regions do not appear in the layout at all.
                    if (!(PanelGroup.Attributes["Hidden"]?.InnerText.ToLower() == "true"))
                    {
                        PanelLayout.Children.Add(PaneGroup);
                    }
                }

                LayoutRoot layoutRoot = new LayoutRoot
                {
                    RootPanel = PanelLayout
                };

                DockingManager.Layout = layoutRoot;

                // The manager joins the grid only after its layout is complete.
                MainShellGrid.Children.Add(DockingManager);
            }

            // The tree event goes out only after the region controls are in the window.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();

            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            // The layout saved here is the baseline that ResetLayout_Click restores; every
            // StartGUI call overwrites the file.
            var serializer = new XmlLayoutSerializer(DockingManager);
            using (var stream = new StreamWriter(ICModel.CurrentIC.AppDataPath + "Layout.xml"))
                serializer.Serialize(stream);

            // Generic mode remembers the loaded file for the load-last link: an existing gen.json
            // is read, its LastUsedXMLFileName replaced and written back indented, keeping the
            // other fields GenShell reads; otherwise a new file holding just that field is
            // created.
            if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                string JSON_path = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\gen.json";
                GenShell JSONFile = new GenShell();

                if (File.Exists(JSON_path))
                {
                    JSONFile = JsonConvert.DeserializeObject<GenShell>(File.ReadAllText(JSON_path));
                    JSONFile.LastUsedXMLFileName = ICModel.CurrentIC.FileName;

                    string output = JsonConvert.SerializeObject(JSONFile, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(JSON_path, output);
                }
                else
                {
                    GenShell TempGenJSON = new GenShell
                    {
                        LastUsedXMLFileName = ICModel.CurrentIC.FileName
                    };

                    string output = JsonConvert.SerializeObject(TempGenJSON, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(JSON_path, output);
                }
            }
            // Shown for every device once a workspace exists, since Layout.xml has now been
            // written.
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts a new process of this executable with no arguments and shuts this one down, so
        /// the new instance starts without a file argument.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Before exit, device slot 1 stops streaming and then powers off, only while the back end
        /// reports the CT connected. Shutdown is called in every case.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            DeviceWrapper dev = DeviceDictionary.GetDevDict(1);

            if (dev != null)
            {
                if (BackEnd.BackEnd.Instance.CTConnected)
                {
                    dev.StopStreaming();
                    dev.PowerOff();
                }
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The start button is enabled once any item is selected; nothing here disables it again.
        /// </summary>
        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeviceCombo.SelectedIndex != -1)
            {
                StartGUIButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the static engineering window, brings it forward and restores it if minimized;
        /// because it is hidden rather than closed, Show works on every click.
        /// </summary>
        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EngineeringWindow.Closing += EngineeringWindow_Closing;
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
            EngineeringWindow.BringIntoView();
            if (EngineeringWindow.WindowState == WindowState.Minimized)
            {
                EngineeringWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps the static window usable, since a WPF window that
        /// has been closed cannot be shown again.
        /// </summary>
        private void EngineeringWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            EngineeringWindow.Hide();
        }

        /// <summary>
        /// Same hide-instead-of-close handling as the engineering window, for the static About
        /// window.
        /// </summary>
        private void AboutWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            AboutWindow.Hide();
        }

        /// <summary>
        /// Open an about window.
        /// </summary>
        /// <param name="sender">The item being clicked on to generate the event.</param>
        /// <param name="e">The event itself.</param>
        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            // Subscribe the window closing function.
            AboutWindow.Closing += AboutWindow_Closing;

            // Unlike the engineering window, it is not activated or restored from a minimized
            // state.
            AboutWindow.Show();
            // Bring the window to the front.
            AboutWindow.BringIntoView();
        }

        /// <summary>
        /// Loads any XML the user picks, starting in a Resources folder under the user's documents.
        /// Cancelling leaves FilePath null and nothing happens. The device name is derived as in
        /// Hyperlink_Click, and the picked path is loaded directly, so the file need not sit in the
        /// generic folder or end in _GUI.xml.
        /// </summary>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {
            string FilePath = null;
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "XML Files (*.xml)|*.xml";
            openFileDlg.FilterIndex = 1;
            string my_documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDlg.InitialDirectory = my_documents + "\\Obvevo\\Resources";
            
            var result = openFileDlg.ShowDialog();
            if (result == true)
            {
                FilePath = openFileDlg.FileName;
            }
            if (FilePath != null)
            {
                string[] FileName = FilePath.Split('\\');
                string actualFilename = FileName[FileName.Count() - 1];

                string GUITerminator = "_GUI.xml";
                string XML97Terminator = ".xml";

                if (actualFilename.EndsWith(GUITerminator))
                {
                    ICModel.CurrentIC.DeviceName = actualFilename.Substring(0, actualFilename.Length - GUITerminator.Length);
                }
                else if (actualFilename.EndsWith(XML97Terminator))
                {
                    ICModel.CurrentIC.DeviceName = actualFilename.Substring(0, actualFilename.Length - XML97Terminator.Length);
                }
                else
                {
                    ICModel.CurrentIC.DeviceName = actualFilename;
                }

                ProductName.Text = ICModel.CurrentIC.DeviceName;

                XmlDocument Doc = new XmlDocument();
                Doc.Load(FilePath);

                ICModel.CurrentIC.FileName = FilePath;
                ICModel.CurrentIC.ICDocument = Doc;

                char[] charsToTrim = actualFilename.ToCharArray();
                ICModel.CurrentIC.XMLDataPath = FilePath.TrimEnd(charsToTrim);
                StartGUI();
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
        }

        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Note that you can have more than one file.
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // Only the first dropped file is used; the rest are ignored. The extension check
                // ignores case, so FOO.XML is accepted.
                string fileExtension = System.IO.Path.GetExtension(files[0]);
                if (fileExtension != null && fileExtension.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    // With a GUI already running, a new process opens the file: a second start
                    // here would add a second docking manager and add the region modules again.
                    if (DockingManager != null)
                    {
                        // The path is wrapped in quotes so a path with spaces reaches the new
                        // process as one argument.
                        System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, "\"" + files[0] + "\"");
                        Application.Current.Shutdown();
                        return;
                    }
                    string[] FileName = files[0].Split('\\');
                    // FileName is set before the load; if Load throws, it already points at the
                    // dropped file while ICDocument keeps its earlier value.
                    ICModel.CurrentIC.FileName = files[0];
                    string DeviceName = FileName[FileName.Count() - 1];

                    string GUITerminator = "_GUI.xml";
                    string XML97Terminator = ".xml";

                    if (DeviceName.EndsWith(GUITerminator))
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName.Substring(0, DeviceName.Length - GUITerminator.Length);
                    }
                    else if (DeviceName.EndsWith(XML97Terminator))
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName.Substring(0, DeviceName.Length - XML97Terminator.Length);
                    }
                    else
                    {
                        ICModel.CurrentIC.DeviceName = DeviceName;
                    }

                    ProductName.Text = ICModel.CurrentIC.DeviceName;

                    XmlDocument Doc = new XmlDocument();
                    Doc.Load(files[0]);
                    ICModel.CurrentIC.ICDocument = Doc;

                    char[] charsToTrim = DeviceName.ToCharArray();
                    ICModel.CurrentIC.XMLDataPath = files[0].TrimEnd(charsToTrim);
                    StartGUI();
                    ResetLayoutMenuItem.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Same restart as ChooseAnotherICMenuOption_Click: a new process with no arguments, then
        /// shutdown of this one.
        /// </summary>
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Rename an xml node.
        /// </summary>
        /// <param name="doc">The xml document being worked on.</param>
        /// <param name="oldRoot">The old node name</param>
        /// <param name="newname">The name to update the node to.</param>
        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname)
        {
            // Deep-clones every child into the new element, appends it as the parent's last child,
            // then removes the old node. The old node's attributes are not copied and its place
            // among its siblings is lost, so renaming B in <A><B/><C/></A> to Z gives
            // <A><C/><Z/></A>. oldRoot must have a parent and belong to doc, because CreateElement
            // makes the new node in doc.
            XmlNode newRoot = doc.CreateElement(newname);
            foreach (XmlNode childNode in oldRoot.ChildNodes)
            {
                newRoot.AppendChild(childNode.CloneNode(true));
            }
            XmlNode parent = oldRoot.ParentNode;
            parent.AppendChild(newRoot);
            parent.RemoveChild(oldRoot);
        }
    }
}
