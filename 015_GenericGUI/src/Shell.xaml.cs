/*
 * Acts as the main window: it picks a GUI definition XML file and builds a docked window layout
 * from it. A fixed device name loads that device's file at startup. Generic mode instead offers a
 * file list, a file dialog, drag and drop and a last-used link. Every route stores the file path,
 * the parsed document, the data folders and the device name in the shared
 * CommonModule.ICModel.CurrentIC before it calls StartGUI, and StartGUI reads only from there.
 * StartGUI sends any file whose name contains "_GUIS" to StartGUIwithSelection, which shows one
 * button per product listed in that file. It also creates ContentControls named as Prism regions
 * for other modules to fill, saves a default Layout.xml and restores the per-device session that
 * Window_Closing writes back. The engineering toggle shows or hides panes tagged "engineering" and
 * flips visibility flags held in other modules' shared models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using System.Xml;
using Newtonsoft.Json;
using RalveVik;
using HidSharp;
using IQS625;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Themes;
using System.Runtime.InteropServices;
using BackEnd;
using IQS223;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Reflection;
using Prism.Events;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    /// 
    public partial class Shell : Window
    {
        #region Variables
        /// <summary>
        /// XML file names read from the children of a GUIS file. A button named "button_N" maps to
        /// the entry at index N.
        /// </summary>
        List<string> XMLFiles = new List<string>();
        /// <summary>
        /// Holds the last used XML file and the last folder the file dialog loaded from. It is read
        /// from and written to gen.json in the generic software data folder.
        /// </summary>
        GenShell shell = new GenShell();
        /// <summary>
        /// Anchorables whose tab carried Tag="engineering". The list is cleared and refilled on
        /// every StartGUI, and ToggleEngineeringSettings shows or hides each entry.
        /// </summary>
        public List<LayoutAnchorable> layoutAnchorables_engineering = new List<LayoutAnchorable>();
        #endregion Variables

        //Initialize
        public Shell()
        {
            // Must run before the gesture and subscriptions below, because they and the handlers
            // they reach use the named elements created from the XAML.
            InitializeComponent();

            //Add key gesture to open engineering settings a second way
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));

            //Events
            CommonModule.EventAg.CreateGUIEventAggregator.GetEvent<PubSubEvent>().Subscribe(StartGUI);
            // Other modules can publish these events to start the GUI, open the product selection
            // or flip engineering mode without holding a reference to this window.
            CommonModule.EventAg.CreateGUISelectionEventAggregator.GetEvent<PubSubEvent>().Subscribe(StartGUIwithSelection);
            CommonModule.EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<PubSubEvent>().Subscribe(ToggleEngineeringSettings);
        }

        //Menu Stuff
        #region menuConfigurations

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both the menu command and the Ctrl+E gesture added in the constructor end up here.
            ToggleEngineeringSettings();
        }

        // to show or hide engineering stuff, like Has Custom layout region
        public void ToggleEngineeringSettings()
        {
            // The current mode lives in treeModel.IsEngineering, so each call flips it. This
            // branch switches engineering on.
            if (!TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering)
            {
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
                {
                    anchorable.IsVisible = true;
                }
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                // Switching engineering on also forces IsAdvanced to true. The off branch leaves
                // IsAdvanced as it is, so advanced mode stays on afterwards.
                TreeSettingsModule.TreeSettingsModel.treeModel.IsAdvanced = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Visible;
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Visible;

                //Read Button Visibility
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    // The reload button is touched only in generic software mode. For a fixed
                    // device its visibility is left unchanged.
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Visible;
                }
                //Keyboard
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Visible;
                //CT Manager
                CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                // The custom DFU button and the .h file button are turned on unconditionally here.
                // The off branch collapses the DFU button only for the CT tool checked below and
                // never disables the .h file button.
                ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Visible;
                CTManagerModule.CTManagerModel.ctManModel.HFileButtonEnabled = true;
                //Trackpad Mode
                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Visible;

                // After the flags change, each byte entry under /IC/Modules/Tree is recomputed
                // from its properties, so values that depend on engineering mode are rebuilt. The
                // entry is looked up in byteDict by the node's Address attribute.
                XmlNode treeGlobalNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
                if (treeGlobalNode != null)
                {
                    // Walks two levels: each pagination child of Tree, then each of its children,
                    // which carry the Address used as the key.
                    foreach (var paginationNode in treeGlobalNode.ChildNodes)
                    {
                        foreach (XmlNode subpaginationNode in (paginationNode as XmlNode).ChildNodes)
                        {
                            TreeSettingsModule.ByteDictionary.byteDict[(subpaginationNode as XmlNode).Attributes["Address"].Value].CalculateHexValueFromProperties();
                        }
                    }
                }
            }
            else
            {
                // Switching engineering off hides every tagged pane again.
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
                {
                    anchorable.IsVisible = false;
                }
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Collapsed;
                EngineeringSettingsMenuItem.Visibility = Visibility.Collapsed;
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Collapsed;
                //Read Button Visibility
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Collapsed;
                }
                //Keyboard
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Collapsed;
                // The flag is cleared here, after the tree and keyboard visibilities change.
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = false;
                // Device 1 in DeviceDictionary is used as the CT tool. The upgrade and DFU buttons
                // are set only when that device exists and its TypeOfTool contains "ct210a" in any
                // letter case. Otherwise they keep whatever visibility they had.
                DeviceWrapper deviceWrapper_ctManagerModule = DeviceDictionary.GetDevDict(1);
                //CT Manager
                if (deviceWrapper_ctManagerModule != null && deviceWrapper_ctManagerModule.TypeOfTool.ToLower().Contains("ct210a"))
                {
                    // Outside engineering mode the upgrade button stays visible only while the
                    // firmware reports it is out of date.
                    if(RalveVik.STFirmwareUpgrader.IsOutOfDate())
                    {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Collapsed;
                    }

                    ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Collapsed;
                } 

                //Trackpad Mode
                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Collapsed;

                // Same recompute as in the on branch, so the byte values follow the mode that was
                // just switched off.
                XmlNode treeGlobalNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
                if (treeGlobalNode != null)
                {
                    foreach (var paginationNode in treeGlobalNode.ChildNodes)
                    {
                        foreach (XmlNode subpaginationNode in (paginationNode as XmlNode).ChildNodes)
                        {
                            TreeSettingsModule.ByteDictionary.byteDict[(subpaginationNode as XmlNode).Attributes["Address"].Value].CalculateHexValueFromProperties();
                        }
                    }
                }
            }
        }
        #endregion menuConfigurations

        #region startup
        //ON LOAD ON STARTUP USER CHOOSES IC OR PROVIDES XML, GENERIC SOFTWARE XML's MUST BE STORED ON THIS PATH, OTHERWISE WILL HAVE TO ADD XML TO APP
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a file supplied at launch, a fixed device name is used and its XML is loaded
            // from that device's folder. Otherwise generic mode is set and StartGUI runs on the
            // FileName and ICDocument already held in CurrentIC.
            if (!CommonModule.ICModel.CurrentIC.IsGUIOpenedWithFile)
            {
                SetupGUI("IQS391");
            }
            else {
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
                StartGUI();
            }
            org.mariuszgromada.math.mxparser.License.iConfirmNonCommercialUse("Sample User");
        }

        //sets up the GUI to show IC selection and XML loading screens
        public void SetupGUI(string DeviceName)
        {
            // Only this exact name shows the generic file picker. Any other name is treated as a
            // device whose XML sits in its own data folder.
            if (DeviceName == "Generic Software")
            {
                // The title is built from the assembly version, e.g. 2.4.17 gives "Obvevo
                // Generic Software V2.4.17". The revision number is left out.
                MainWindow.Title = "Obvevo Generic Software V" + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
                // Also points AppDataPath and XMLDataPath at the generic software folder, so files
                // picked from the combo are read from there.
                ShowAvailableXML();
                DownloadDatasheetMenuItem.Visibility = Visibility.Collapsed;
                //Generic Software GUI
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;

                //Load gen.json
                string genJsonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\" + "gen.json";
                // Starts from an empty GenShell, so shell is never null when gen.json is missing.
                // A file that exists replaces it wholesale.
                shell = new GenShell();
                if (File.Exists(genJsonPath))
                {
                    string shellJson = File.ReadAllText(genJsonPath);
                    shell = JsonConvert.DeserializeObject<GenShell>(shellJson);
                    if (shell.LastUsedXMLFileName != null)
                    {
                        if (File.Exists(shell.LastUsedXMLFileName))
                        {
                            // The last-XML link appears only when gen.json names a file that still
                            // exists on disk.
                            LoadLastXMLLink.Visibility = Visibility.Visible;
                        }
                    }
                }
                
            }
            else
            {
                //hide ic choice screen
                MainShellGrid.Children.Remove(StartupView);

                MainWindow.Title = "Obvevo " + DeviceName + " v1.0.0";

                ChooseAnotherICMenuOption.Visibility = Visibility.Collapsed;
                //Set application context for XML to be loaded
                CommonModule.ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\" + DeviceName + "\\";
                CommonModule.ICModel.CurrentIC.XMLDataPath = CommonModule.ICModel.CurrentIC.AppDataPath;

                //Load XML
                XmlDocument xmlDoc = new XmlDocument();

                // DeviceName must be set before the file names below are built from it.
                CommonModule.ICModel.CurrentIC.DeviceName = DeviceName;
                //Auto Load XML if it is there
                if (!File.Exists(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUIS.xml"))
                {
                    xmlDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");
                    CommonModule.ICModel.CurrentIC.FileName = CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml";
                    CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
                    StartGUI();
                }
                else
                {
                    // ICDocument is not loaded on this path. StartGUIwithSelection reads the file
                    // itself and loads a document only after a product is clicked.
                    CommonModule.ICModel.CurrentIC.FileName = CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUIS.xml";
                    StartGUIwithSelection();
                }
            }
        }

        //shows IC selection for when there are more than one GUI's being supported
        public void StartGUIwithSelection()
        {
            // Clears everything in the grid, including the startup view and any docking manager
            // from an earlier start.
            MainShellGrid.Children.Clear();
            ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;

            // The multi-product file path is kept separately because FileName is overwritten once
            // a product is chosen. BackToSelectionViewMenuOption_Click relies on it.
            CommonModule.ICModel.CurrentIC.MultiXMLFileName = CommonModule.ICModel.CurrentIC.FileName; //path to file

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(CommonModule.ICModel.CurrentIC.MultiXMLFileName);
            // The root element must be GUIS. Each of its children becomes one product button.
            XmlNode GUIS = xmlDoc.SelectSingleNode("GUIS");

            StackPanel stackpanel_startup = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            BitmapImage biCustomRendering = new BitmapImage();

            biCustomRendering.BeginInit();
            // The logo comes from the application's own resources through a pack URI, not from the
            // data folder.
            biCustomRendering.UriSource = new Uri("pack://application:,,,/Images/ObvevoIcon.ico");
            biCustomRendering.EndInit();

            Image LogoImage = new Image() { Height = 100 };
            LogoImage.Source = biCustomRendering;

            TextBlock textBlockChooseDevice = new TextBlock
            {
                Text = "Choose product:",
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            StackPanel stackpanel_product_buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            stackpanel_startup.Children.Add(LogoImage);
            stackpanel_startup.Children.Add(textBlockChooseDevice);
            stackpanel_startup.Children.Add(stackpanel_product_buttons);
                
                

            //Loading these devices
            int buttonNum = 0;
            // Cleared so the list indices restart at 0 and match the "button_N" names created in
            // this loop.
            XMLFiles.Clear();
            // Each child needs DeviceName and XMLName attributes. ImageName is optional.
            foreach(XmlNode node in GUIS.ChildNodes)
            {
                Button button = new Button();
                button.MaxHeight = 300;
                button.MinHeight = 50;
                button.FontSize = 25;
                button.BorderBrush = Application.Current.Resources["Color_ObvevoBlue"] as SolidColorBrush;
                button.BorderThickness = new Thickness(5);
                button.Margin = new Thickness(20);

                StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Vertical };

                if (node.Attributes["ImageName"] != null)
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // The image path is XMLDataPath followed by ImageName. For example, folder F
                    // and "a.png" give F + "a.png", so images must sit next to the GUIS file.
                    bitmapImage.UriSource = new Uri(CommonModule.ICModel.CurrentIC.XMLDataPath + node.Attributes["ImageName"].Value);
                    bitmapImage.EndInit();

                    Image image = new Image() { MaxHeight = 200 };
                    image.Source = bitmapImage;
                    image.Margin = new Thickness(5);
                    stackPanel.Children.Add(image);
                }

                TextBlock textBlock = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center};
                textBlock.Text = node.Attributes["DeviceName"].Value;
                textBlock.Margin = new Thickness(5);
                stackPanel.Children.Add(textBlock);

                button.Content = stackPanel;

                //Attributes
                button.Name = "button_" + buttonNum.ToString();

                XMLFiles.Add(node.Attributes["XMLName"].Value);

                stackpanel_product_buttons.Children.Add(button);

                //Attach event to handle button clicks
                button.Click += NewButton_Click;

                buttonNum++;
            }

            MainShellGrid.Children.Add(stackpanel_startup);
        }

        private async void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes the text after the first underscore. For example, "button_2" gives index 2.
            int index = int.Parse((sender as Button).Name.Split('_')[1]);

            XmlDocument xmlDoc = new XmlDocument();
            // The chosen product's XML is read from the same folder as the GUIS file.
            xmlDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + XMLFiles[index]);

            CommonModule.ICModel.CurrentIC.FileName = CommonModule.ICModel.CurrentIC.XMLDataPath + XMLFiles[index];
            CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;

            //remove extensions
            string gui = "_GUI.xml";
            string GUIs = ".xml";

            // Strips a known suffix to get the device name. "Foo_GUI.xml" gives "Foo", "Foo.xml"
            // gives "Foo", and any other name is used whole.
            if (XMLFiles[index].EndsWith(gui))
            {
                CommonModule.ICModel.CurrentIC.DeviceName = XMLFiles[index].Substring(0, XMLFiles[index].Length - gui.Length);
            }
            else if (XMLFiles[index].EndsWith(GUIs))
            {
                CommonModule.ICModel.CurrentIC.DeviceName = XMLFiles[index].Substring(0, XMLFiles[index].Length - GUIs.Length);
            }
            else
            {
                CommonModule.ICModel.CurrentIC.DeviceName = XMLFiles[index];
            }

            // Shows the overlay, then awaits a short delay so the dispatcher can render it before
            // StartGUI builds the layout on the UI thread.
            LoadingScreen.Visibility = Visibility.Visible;
            await Task.Delay(100);
            StartGUI();
            // A product was picked from a list, so going back to that list becomes possible.
            BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
            LoadingScreen.Visibility = Visibility.Collapsed;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            //Load gen.json
            string shellJson = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\" + "gen.json");
            // gen.json is read again so the link uses the path saved most recently, including by
            // StartGUI in this run.
            shell = JsonConvert.DeserializeObject<GenShell>(shellJson);
            if (File.Exists(shell.LastUsedXMLFileName))
            {
                if(Xceed.Wpf.Toolkit.MessageBox.Show("Do you want to load the last XML opened? \n "+shell.LastUsedXMLFileName, "Recent XML", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    CommonModule.ICModel.CurrentIC.FileName = shell.LastUsedXMLFileName;

                    //Device Name
                    string[] names = CommonModule.ICModel.CurrentIC.FileName.Split('\\');
                    string name = names[names.Count() - 1];

                    string gui = "_GUI.xml";
                    string guis = "_GUIS.xml";
                    string GUIs = ".xml";

                    // The order matters only between "_GUI.xml" and ".xml". For example,
                    // "Foo_GUIS.xml" fails the first test, matches the second and gives "Foo".
                    if (name.EndsWith(gui))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - gui.Length);
                    }
                    else if (name.EndsWith(guis))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - guis.Length);
                    }
                    else if (name.EndsWith(GUIs))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - GUIs.Length);
                    }
                    else
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name;
                    }

                    ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;

                    // Any path containing "_GUIS" goes to the product selection, which loads its
                    // own document. Other files are parsed here first because StartGUI reads
                    // ICDocument.
                    if (!shell.LastUsedXMLFileName.Contains("_GUIS"))
                    {

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(shell.LastUsedXMLFileName);
                        CommonModule.ICModel.CurrentIC.FileName = shell.LastUsedXMLFileName;
                        CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;

                        StartGUI();

                    }
                    else
                    {
                        StartGUIwithSelection();
                    }
                    // The link is hidden once it has been used, whichever view opened.
                    LoadLastXMLLink.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // A missing file hides the link for the rest of the session.
                Xceed.Wpf.Toolkit.MessageBox.Show("The last used XML can no longer be found \n " + shell.LastUsedXMLFileName, "Recent XML", MessageBoxButton.OK, MessageBoxImage.Hand);
                LoadLastXMLLink.Visibility = Visibility.Collapsed;
            }
        }

        public void CheckForDatasheetAndProductPageURL()
        {
            // Both URL attributes on the /IC root are optional. A menu item is shown only when its
            // attribute exists, and an absent attribute leaves the item's earlier visibility in
            // place.
            XmlNode IC = CommonModule.ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC");

            if (IC.Attributes["DatasheetURL"] != null)
            {
                DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                CommonModule.ICModel.CurrentIC.DatasheetURL = IC.Attributes["DatasheetURL"].Value;
            }

            if (IC.Attributes["ProductPageURL"] != null)
            {
                VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                CommonModule.ICModel.CurrentIC.ProductPageURL = IC.Attributes["ProductPageURL"].Value;
            }
        }

        /// <summary>
        /// Lists only the files in the generic folder whose names end in "_GUI.xml", showing the
        /// bare file name. For example, "...\Foo_GUI.xml" appears as "Foo_GUI.xml".
        /// Directory.GetFiles throws if the folder does not exist.
        /// </summary>
        public void ShowAvailableXML()
        {
            //Set application context for XML to be loaded
            CommonModule.ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";
            CommonModule.ICModel.CurrentIC.XMLDataPath = CommonModule.ICModel.CurrentIC.AppDataPath;


            string[] fileList = Directory.GetFiles(CommonModule.ICModel.CurrentIC.XMLDataPath);

            foreach (var device in fileList)
            {
                if (device.EndsWith("_GUI.xml"))
                {
                    string[] deviceNames = device.Split('\\');
                    DeviceCombo.Items.Add(new ComboBoxItem { Content = deviceNames[deviceNames.Count() - 1] });
                }
            }
        }
        #endregion startup

        //the reset layout button restores the layout saved when the GUI was started
        #region layoutReset
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            //Deserialize Layout with default layout file in folder
            string oldpath = CommonModule.ICModel.CurrentIC.AppDataPath + "Layout.xml"; //old layout

            // Reads back the Layout.xml that StartGUI wrote into AppDataPath. StreamReader throws
            // if it has not been written yet.
            XmlLayoutSerializer oldLayoutSerializer = new XmlLayoutSerializer(DockingManager);
            using (var oldstream = new StreamReader(oldpath))
            {
                oldLayoutSerializer.Deserialize(oldstream);
            }

            // While streaming, the tree settings are read again after the layout has been
            // restored.
            if (CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        #endregion layoutReset

        //download datasheets and go to shop links
        #region WebsiteLinks
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebLink(CommonModule.ICModel.CurrentIC.DatasheetURL);
        }

        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebLink(CommonModule.ICModel.CurrentIC.ProductPageURL);
        }

        private static void OpenWebLink(string url)
        {
            // Opens only absolute http or https URLs. A null, relative or other-scheme value is
            // ignored, because TryCreate returns false or the scheme check fails.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
        #endregion WebsiteLinks

        //start GUI from the IC selection and also from the Loaded XML's menu options
        #region startGUI

        private DockingManager DockingManager { get; set; }
        /// <summary>
        /// Reached only after a combo selection, because DeviceCombo_SelectionChanged is what
        /// enables the button.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            string name = DeviceCombo.SelectedValue.ToString();

            //remove extensions
            string gui = "_GUI.xml";
            string guis = "_GUIs.xml";
            string GUIs = ".xml";

            //default, but not needed if xml's are loaded directly from file dialogs or whatever
            if (name.EndsWith(gui))
            {
                CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - gui.Length);
            }
            else if (name.EndsWith(guis))
            {
                CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - guis.Length);
            }
            else if(name.EndsWith(GUIs))
            {
                CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - GUIs.Length);
            }
            else
            {
                CommonModule.ICModel.CurrentIC.DeviceName = name;
            }
            
            ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;
            //multiple GUI's
            if (!File.Exists(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUIS.xml"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml");
                CommonModule.ICModel.CurrentIC.FileName = CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml";
                CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
                StartGUI();
            }
            else
            {
                StartGUIwithSelection();
            }

            // The reset option is shown because StartGUI has saved a Layout.xml to reset to, on
            // the single-GUI path.
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        //start the actual generic GUI !!!
        public void StartGUI()
        {
            //if the xml contains guis, start the selection view instead if a single gui view
            if (CommonModule.ICModel.CurrentIC.FileName.Contains("_GUIS"))
            {
                StartGUIwithSelection();
                return;
            }

            // Reads the URL attributes from the /IC root, so ICDocument must already be loaded.
            CheckForDatasheetAndProductPageURL();

            //remove the ic selection screen
            MainShellGrid.Children.Remove((UIElement)StartupView);
            //set menu header stuff correctly
            ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;
            // Two specific device names get the back and reset options straight away.
            if (ProductName.Text == "PXS2TWS" || ProductName.Text == "PXS3TWS")
            {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }    

            // check for last Used Session
            string sessionPath = CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_session.json";
            if (File.Exists(sessionPath))
            {
                string sessionText = File.ReadAllText(sessionPath);
                // Unreadable JSON is replaced by a fresh session with empty Trackpad, Scope,
                // DeviceManager and EngineeringSettings parts, so later readers find none of them
                // null.
                try
                {
                    CommonModule.Session.thisSession = JsonConvert.DeserializeObject<CommonModule.Session>(sessionText);
                }
                catch (Exception)
                {
                    CommonModule.Session.thisSession = new CommonModule.Session()
                    {
                        Trackpad = new CommonModule.Trackpad(),
                        Scope = new CommonModule.Scope(),
                        DeviceManager = new CommonModule.DeviceManager(),
                        EngineeringSettings = new CommonModule.EngineeringSettings(),
                    };
                }
            }
            // Covers a missing file and JSON that deserializes to null. If a session is already
            // held and no file exists, that session is kept.
            if (CommonModule.Session.thisSession == null)
            {
                CommonModule.Session.thisSession = new CommonModule.Session()
                {
                    Trackpad = new CommonModule.Trackpad(),
                    Scope = new CommonModule.Scope(),
                    DeviceManager = new CommonModule.DeviceManager(),
                    EngineeringSettings = new CommonModule.EngineeringSettings(),
                };
            }

            // Restarting removes the old docking manager so layouts do not stack in the grid. The
            // engineering list is cleared because its anchorables belong to the discarded layout.
            if (DockingManager != null)
            {
                MainShellGrid.Children.Remove(DockingManager);
            }
            layoutAnchorables_engineering.Clear();

            DockingManager = new DockingManager();
            DockingManager.Theme = new CustomMetroTheme();

            //Add Modules / Reasigning Regions
            XmlNode dockingManager = CommonModule.ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");
            if (dockingManager != null)
            {
                // Region sets are added by a case-insensitive substring search of the whole layout
                // XML. "graphregion" triggers both the scope and the bar regions because a
                // GraphRegion pane creates both.
                if (dockingManager.InnerXml.ToLower().Contains("scoperegion") || dockingManager.InnerXml.ToLower().Contains("graphregion"))
                {
                    ScopeModule.ScopeModule1.AddScopeRegions();
                }

                if (dockingManager.InnerXml.ToLower().Contains("barregion") || dockingManager.InnerXml.ToLower().Contains("graphregion"))
                {
                    BarModule.BarModule1.AddBarRegions();
                }

                if (dockingManager.InnerXml.ToLower().Contains("xyregion"))
                {
                    XYModule.XYModule.AddXYRegions();
                }

                if (dockingManager.InnerXml.ToLower().Contains("textregion"))
                {
                    TextModule.TextModule1.AddTextRegions();
                }

                if (dockingManager.InnerXml.ToLower().Contains("eventsregion"))
                {
                    EventsModule.EventsModule1.AddEventsRegions();
                }

                LayoutPanel layoutPanel = new LayoutPanel();

                // Gives custom grids unique names across the whole layout, such as Grid0 and
                // Grid1. The name is then used as the anchorable's ContentId.
                int gridcounter = 0;
                foreach (XmlNode LayoutPanelGroup in dockingManager.ChildNodes)
                {
                    LayoutAnchorablePaneGroup layoutanchorablepanegroup = new LayoutAnchorablePaneGroup
                    {
                        DockWidth = new GridLength(double.Parse(LayoutPanelGroup.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star),
                        Orientation = Orientation.Vertical,
                    };
                    foreach (XmlNode AnchorablePanel in LayoutPanelGroup.ChildNodes)
                    {
                        LayoutAnchorablePane layoutanchorablepane = new LayoutAnchorablePane
                        {
                            DockHeight = new GridLength(double.Parse(AnchorablePanel.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                        };
                        // A GraphRegion pane holds two tabs, BARS and SCOPE, backed by the regions
                        // BarRegion and ScopeRegion.
                        if (AnchorablePanel.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            LayoutAnchorable barRegionDoc = new LayoutAnchorable
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false,
                            };
                            ContentControl barRegionContent = new ContentControl();
                            LayoutAnchorable scopeRegionDoc = new LayoutAnchorable
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false,
                            };
                            ContentControl scopeRegionContent = new ContentControl();


                            //set it's name and put in the region
                            barRegionContent.Name = "BarRegion";
                            // Setting RegionNameProperty turns the ContentControl into a Prism
                            // region that modules fill by this name. ContentId is the key
                            // AvalonDock's layout serializer uses to match saved layout entries
                            // back to content.
                            barRegionContent.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "BarRegion");

                            scopeRegionContent.Name = "ScopeRegion";
                            scopeRegionContent.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "ScopeRegion");


                            barRegionDoc.Content = barRegionContent;
                            barRegionDoc.ContentId = "BarRegion";
                            scopeRegionDoc.Content = scopeRegionContent;
                            scopeRegionDoc.ContentId = "ScopeRegion";

                            layoutanchorablepane.Children.Add(barRegionDoc);
                            layoutanchorablepane.Children.Add(scopeRegionDoc);

                            //Add to the layout
                            layoutanchorablepanegroup.Children.Add(layoutanchorablepane);
                        }
                        else if (AnchorablePanel.Attributes["Content"].InnerText == "TabbedRegion")
                        {
                            // Each child of a TabbedRegion pane becomes one tab in the same pane
                            // and needs a Title attribute.
                            foreach (XmlNode TabbedPanels in AnchorablePanel.ChildNodes)
                            {
                                //create the document region in the dockingmanager
                                LayoutAnchorable Anchorable = new LayoutAnchorable
                                {
                                    Title = TabbedPanels.Attributes["Title"].Value,
                                    CanAutoHide = false,
                                    CanHide = false,
                                    CanClose = false
                                };
                                ContentControl con = new ContentControl();

                                //if one or more tabs have a grid inside..
                                if (TabbedPanels.ChildNodes.Count == 0)
                                {
                                    //set it's name and put in the region
                                    con.Name = TabbedPanels.Attributes["Content"].Value;
                                    con.SetValue(Prism.Regions.RegionManager.RegionNameProperty, TabbedPanels.Attributes["Content"].Value);

                                    Anchorable.Content = con;
                                    Anchorable.ContentId = TabbedPanels.Attributes["Content"].Value;
                                    //Add to the layout
                                    layoutanchorablepane.Children.Add(Anchorable);
                                }
                                else
                                {
                                    Grid customGrid = new Grid();
                                    customGrid.Name = "Grid" + gridcounter.ToString();
                                    gridcounter++;

                                    ContentControl con1 = new ContentControl();
                                    // An explicit Grid child defines Rows and Columns with star
                                    // sizes. Each Region element then names a region and places it
                                    // by Row and Column. RowSpan and ColumnSpan default to 1 when
                                    // absent.
                                    if (TabbedPanels.SelectSingleNode("Grid") != null)
                                    {
                                        foreach (XmlNode gridRows in TabbedPanels.SelectSingleNode("Grid").SelectSingleNode("Rows").ChildNodes)
                                        {
                                            customGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(gridRows.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                        }
                                        foreach (XmlNode gridColumns in TabbedPanels.SelectSingleNode("Grid").SelectSingleNode("Columns").ChildNodes)
                                        {
                                            customGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(gridColumns.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                        }

                                        foreach (XmlNode Region in TabbedPanels.SelectSingleNode("Grid").SelectNodes("Region"))
                                        {
                                            ContentControl con2 = new ContentControl();
                                            con2.Name = Region.Attributes["Content"].Value;
                                            con2.SetValue(Prism.Regions.RegionManager.RegionNameProperty, Region.Attributes["Content"].Value);
                                            con2.Name = Region.Attributes["Content"].Value;
                                            customGrid.Children.Add(con2);
                                            con2.SetValue(Grid.RowProperty, int.Parse(Region.Attributes["Row"].Value));
                                            con2.SetValue(Grid.RowSpanProperty, int.Parse(Region.Attributes["RowSpan"]?.Value ?? "1"));
                                            con2.SetValue(Grid.ColumnProperty, int.Parse(Region.Attributes["Column"].Value));
                                            con2.SetValue(Grid.ColumnSpanProperty, int.Parse(Region.Attributes["ColumnSpan"]?.Value ?? "1"));
                                        }
                                    }
                                    else
                                    {
                                        // Without a Grid child, the tab's children are stacked in
                                        // order. Each child adds one star-sized row, or one column
                                        // when the orientation is horizontal, and is placed at the
                                        // running index.
                                        int count = 0;
                                        foreach (XmlNode Region in TabbedPanels.ChildNodes)
                                        {
                                            // A missing Orientation attribute yields null here, so
                                            // the stack is vertical unless the value is
                                            // "horizontal" in any case. For example, three
                                            // children with heights 1, 1 and 2 get rows 0, 1 and 2
                                            // at 25%, 25% and 50%.
                                            if (TabbedPanels.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                            {
                                                customGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(Region.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                            }
                                            else
                                            {
                                                customGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(Region.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star) });
                                            }
                                            ContentControl con2 = new ContentControl();
                                            con2.Name = Region.Attributes["Content"].Value;
                                            con2.SetValue(Prism.Regions.RegionManager.RegionNameProperty, Region.Attributes["Content"].Value);
                                            customGrid.Children.Add(con2);
                                            if (TabbedPanels.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                            {
                                                con2.SetValue(Grid.ColumnProperty, count);
                                            }
                                            else
                                            {
                                                con2.SetValue(Grid.RowProperty, count);
                                            }
                                            count++;
                                        }
                                    }

                                    Anchorable.Content = customGrid;
                                    Anchorable.ContentId = customGrid.Name;
                                    //Add to the layout
                                    layoutanchorablepane.Children.Add(Anchorable);
                                }

                                // Tabs tagged "engineering" in any letter case are collected here
                                // and hidden once the layout is built.
                                if (TabbedPanels.Attributes["Tag"]?.Value.ToLower() == "engineering")
                                {
                                    layoutAnchorables_engineering.Add(Anchorable);
                                }
                            }

                            layoutanchorablepanegroup.Children.Add(layoutanchorablepane);
                        }
                        else
                        {
                            // Any other Content value becomes a single untitled anchorable whose
                            // region and ContentId are that value.
                            LayoutAnchorable Anchorable = new LayoutAnchorable
                            {
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl con = new ContentControl();

                            //set it's name and put in the region
                            con.Name = AnchorablePanel.Attributes["Content"].InnerText;
                            con.SetValue(Prism.Regions.RegionManager.RegionNameProperty, AnchorablePanel.Attributes["Content"].InnerText);

                            Anchorable.Content = con;
                            Anchorable.ContentId = AnchorablePanel.Attributes["Content"].InnerText;

                            //Add to the layout
                            layoutanchorablepane.Children.Add(Anchorable);

                            layoutanchorablepanegroup.Children.Add(layoutanchorablepane);

                            // Hidden="true" first makes the anchorable hideable, because it was
                            // created with CanHide false, and then hides it.
                            if(AnchorablePanel.Attributes["Hidden"]?.InnerText.ToLower() == "true"){
                                Anchorable.CanHide = true;
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Anchorable.Hide(false);
                                });
                            }
                        }
                    }
                    // A group marked Hidden="true" is built but never added to the panel, so none
                    // of its regions appear.
                    if (LayoutPanelGroup.Attributes["Hidden"]?.InnerText.ToLower() != "true")
                    {

                        layoutPanel.Children.Add(layoutanchorablepanegroup);
                    }
                    
                }

                //set the root panel
                LayoutRoot layout = new LayoutRoot
                {
                    RootPanel = layoutPanel
                };
                // The docking manager joins the grid only when /IC/DockingManager exists.
                // Otherwise no panes are shown.
                DockingManager.Layout = layout;

                MainShellGrid.Children.Add(DockingManager);
            }

            // Newly built engineering panes start hidden, whatever the current engineering flag
            // holds.
            foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
            {
                anchorable.IsVisible = false;
            }

            //trigger the tree now, as all regions are in place
            CommonModule.EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();

            //Start up engineering settings page
            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            //Save Default Layout file
            XmlLayoutSerializer newLayoutSerializer = new XmlLayoutSerializer(DockingManager);
            // Layout.xml in AppDataPath is overwritten on every start, so Reset Layout always
            // returns to the layout just built. The folder must already exist for StreamWriter.
            using (var stream = new StreamWriter(CommonModule.ICModel.CurrentIC.AppDataPath + "Layout.xml"))
            {
                newLayoutSerializer.Serialize(stream);
            }

            // Only generic mode records the last file. gen.json is re-read first so that its other
            // fields survive the rewrite.
            if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                //Save Last Used XML in GEN.json
                string genJsonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\" + "gen.json";
                if (File.Exists(genJsonPath))
                {
                    string shellJson = File.ReadAllText(genJsonPath);
                    shell = JsonConvert.DeserializeObject<GenShell>(shellJson);

                    shell.LastUsedXMLFileName = CommonModule.ICModel.CurrentIC.FileName;

                    //write new gen json
                    string genJson = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(genJsonPath, genJson);
                }
                else
                {
                    // With no gen.json yet, the in-memory shell is written out, which creates the
                    // file if its folder exists.
                    shell.LastUsedXMLFileName = CommonModule.ICModel.CurrentIC.FileName;

                    //write new gen json
                    string genJson = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(genJsonPath, genJson);
                }
            }

            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }
        #endregion startGUI

        //Choose another option button from menu
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new copy of this executable and shuts this one down, which brings back the
            // startup selection.
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        //off
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The CT device is stopped and powered off only when device 1 exists and the back end
            // reports a CT connection.
            DeviceWrapper deviceWrapper_ctManagerModule = DeviceDictionary.GetDevDict(1);
            if (deviceWrapper_ctManagerModule != null && BackEnd.BackEnd.Instance.CTConnected)
            {
                deviceWrapper_ctManagerModule.StopStreaming();
                deviceWrapper_ctManagerModule.PowerOff();
            }

            // The session is stored per device so that StartGUI restores it on the next start of
            // the same device.
            string sessionJson = JsonConvert.SerializeObject(CommonModule.Session.thisSession);
            System.IO.File.WriteAllText(CommonModule.ICModel.CurrentIC.XMLDataPath + CommonModule.ICModel.CurrentIC.DeviceName + "_session.json", sessionJson);

            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            Application.Current.Shutdown();
        }

        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The start button is enabled once anything is selected. Nothing here disables it
            // again.
            if (DeviceCombo.SelectedIndex != -1)
            {
                StartGUIButton.IsEnabled = true;
            }
        }

        #region engineeringsettings
        //engineering settings window
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// The view and window are static, so they are created once and shared by every Shell.
        /// Closing is cancelled and the window hidden instead, because a closed WPF window cannot
        /// be shown again.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView() { DataContext = EngineeringSettingsModel.engineeringSettingsModel };
        public static Window EngineeringWindow = new Window()
        {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 400,
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = false
        };

        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EngineeringWindow.Closing += EngineeringWindow_Closing;
            // Show, Activate and a restore from the minimized state bring the one shared window to
            // the front.
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
            EngineeringWindow.BringIntoView();

            // To bring the window to the front if its minimized
            if (EngineeringWindow.WindowState == WindowState.Minimized)
            {
                EngineeringWindow.WindowState = WindowState.Normal;
            }
        }

        private void EngineeringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps the static instance usable for the
            // next menu click.
            e.Cancel = true;
            EngineeringWindow.Hide();
        }
        #endregion engineeringsettings

        #region AboutWindow
        public static AboutView AboutUC = new AboutView();
        public static Window AboutWindow = new Window()
        {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };

        private void AboutWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same hide-instead-of-close rule as the engineering window, for the shared About
            // window.
            e.Cancel = true;
            AboutWindow.Hide();
        }

        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow.Closing += AboutWindow_Closing;
            AboutWindow.Show();
            AboutWindow.BringIntoView();
        }
        #endregion AboutWindow

        #region loadxml
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {

            // Configure open file dialog box
            string filename = null;
            // Microsoft.Win32.OpenFileDialog limited to .xml files. ShowDialog returns true only
            // when a file was chosen.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XML Files (*.xml)|*.xml";
            dlg.FilterIndex = 1;
            // SpecialFolder.Personal is the user's Documents folder.
            string _documentsPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // The dialog opens in the folder of the last file loaded, otherwise in
            // Documents\Obvevo\Resources.
            dlg.InitialDirectory = shell?.LastUsedXMLLoadingFolderPath != null ? shell.LastUsedXMLLoadingFolderPath : _documentsPath + "\\Obvevo\\Resources";

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                filename = dlg.FileName;
            }

            // A cancelled dialog leaves filename null, and nothing else changes.
            if(filename != null)
            {
                //Device Name
                string[] names = filename.Split('\\');
                string name = names[names.Count() - 1];

                string gui = "_GUI.xml";
                string guis = "_GUIS.xml";
                string GUIs = ".xml";

                // Strips the known suffixes. For example, "Foo_GUIS.xml" fails "_GUI.xml", matches
                // "_GUIS.xml" and gives "Foo".
                if (name.EndsWith(gui))
                {
                    CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - gui.Length);
                }
                else if (name.EndsWith(guis))
                {
                    CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - guis.Length);
                }
                else if (name.EndsWith(GUIs))
                {
                    CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - GUIs.Length);
                }
                else
                {
                    CommonModule.ICModel.CurrentIC.DeviceName = name;
                }

                ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filename);

                CommonModule.ICModel.CurrentIC.FileName = filename;
                CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
                //this Device Data Path should be the file path
                char[] nameArr = name.ToCharArray();
                CommonModule.ICModel.CurrentIC.XMLDataPath = filename.TrimEnd(nameArr);

                // Single-GUI files start the layout at once. "_GUIS" files open the product
                // selection, which reads the same file again through FileName.
                if (!filename.Contains("_GUIS"))
                {
                    xmlDoc.Load(filename);

                    CommonModule.ICModel.CurrentIC.FileName = filename;
                    CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;

                    StartGUI();
                }
                else
                {

                    StartGUIwithSelection();
                }

                // The loading folder is stored in shell and gen.json is written at once, so the
                // next dialog opens where this file came from.
                shell.LastUsedXMLLoadingFolderPath = CommonModule.ICModel.CurrentIC.FileName.TrimEnd(CommonModule.ICModel.CurrentIC.FileName.Split('\\')[CommonModule.ICModel.CurrentIC.FileName.Split('\\').Count() - 1].ToCharArray());
                //Write the shell generif file
                string genJsonPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\" + "gen.json";
                string shellJson = JsonConvert.SerializeObject(shell, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(genJsonPath, shellJson);

                // The reset option is shown after either route, matching StartGUIButton_Click.
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
        }

        #endregion loadxml

        #region dragschemes
        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled, and only the first dropped file is used.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                string fileExtension = System.IO.Path.GetExtension(files[0]);
                // The extension check ignores case, so ".XML" is accepted. Other files are ignored
                // silently.
                if (fileExtension != null && fileExtension.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    string[] names = files[0].Split('\\');
                    CommonModule.ICModel.CurrentIC.FileName = files[0];
                    string name = names[names.Count() - 1];

                    //remove extensions
                    string gui = "_GUI.xml";
                    string guis = "_GUIS.xml";
                    string GUIs = ".xml";

                    //default, but not needed if xml's are loaded directly from file dialogs or whatever
                    if (name.EndsWith(gui))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - gui.Length);
                    }
                    else if (name.EndsWith(guis))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - guis.Length);
                    }
                    else if (name.EndsWith(GUIs))
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name.Substring(0, name.Length - GUIs.Length);
                    }
                    else
                    {
                        CommonModule.ICModel.CurrentIC.DeviceName = name;
                    }

                    ProductName.Text = CommonModule.ICModel.CurrentIC.DeviceName;

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(files[0]);

                    CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
                    //this Device Data Path should be the file path
                    char[] nameArr = name.ToCharArray();
                    CommonModule.ICModel.CurrentIC.XMLDataPath = files[0].TrimEnd(nameArr);

                    // As on the other load paths, a "_GUIS" file opens the product selection
                    // instead of the layout.
                    if (!CommonModule.ICModel.CurrentIC.FileName.Contains("_GUIS"))
                    {
                        xmlDoc.Load(CommonModule.ICModel.CurrentIC.FileName);
                        CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;

                        StartGUI();
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        StartGUIwithSelection();
                    }
                }
            }
        }

        #endregion dragschemes

        #region back_to_selection_view
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e) //back to selection view (menu option clicked)
        {
            // Restarting needs the multi-product file. If it is missing, only a console message is
            // written, but the shutdown below still runs.
            if (File.Exists(CommonModule.ICModel.CurrentIC.MultiXMLFileName)) // Check if the XML file exists
            {
                string applicationPath = Application.ResourceAssembly.Location;

                // Check if the application is in GenericSoftwareMode
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    // In generic mode the multi-product file is passed as one quoted argument so
                    // that a path with spaces reaches the new instance intact.
                    string arguments = $"\"{CommonModule.ICModel.CurrentIC.MultiXMLFileName}\"";

                    try
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = applicationPath,
                            Arguments = arguments,
                            UseShellExecute = false
                        });
                    }
                    catch (Exception ex)
                    {
                        // Handle any exceptions
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }
                }
                else
                {
                    // Outside generic mode the new instance starts without arguments and so
                    // follows the normal device startup.
                    try
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = applicationPath,
                            UseShellExecute = false
                        });
                    }
                    catch (Exception ex)
                    {
                        // Handle any exceptions
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }
                }
            }
            else
            {
                Console.WriteLine("File not found: " + CommonModule.ICModel.CurrentIC.MultiXMLFileName);
            }

            // Shutdown runs on every path, including when the new process failed to start.
            Application.Current.Shutdown();
        }

        #endregion back_to_selection_view

        //Special Updates rename function
        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname)
        {
            // Builds a new element with the new name, deep-copies every child into it, appends it
            // to the old node's parent and removes the old node. Attributes of the old node are
            // not copied, and the new node lands at the end of the parent. For example, renaming X
            // to Y in <A><X/><B/></A> gives <A><B/><Y/></A>.
            XmlNode newRoot = doc.CreateElement(newname);
            foreach (XmlNode node in oldRoot.ChildNodes)
                newRoot.AppendChild(node.CloneNode(true));
            XmlNode data = oldRoot.ParentNode;
            data.AppendChild(newRoot);
            data.RemoveChild(oldRoot);
        }
    }
}
