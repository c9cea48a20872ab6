using CommonModule;
using CommonModule.XMLErrorMessages;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Unity;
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
        /// File names indexed by the selection buttons, in the order the buttons were created.
        /// </summary>
        private List<string> XMLFiles = new List<string>();

        /// <summary>
        /// Filled while the docking layout is built; toggled together by ToggleEngineeringSettings.
        /// </summary>
        public List<LayoutAnchorable> layoutAnchorables_engineering = new List<LayoutAnchorable>();

        /// <summary>
        /// Constructor of the winwow
        /// </summary>
        public Shell()
        {
            InitializeComponent();

            // Add a [CTRL] + [E] key gesture to the Engineering Settings View
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));

            // Published by other modules. StartGUI builds the layout, and StartGUIwithSelection
            // builds the device choice.
            EventAg.CreateGUIEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(StartGUI); //Subscribe to event that will initialise the GUI after an IC has been selected and its XML loaded
            EventAg.CreateGUISelectionEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(StartGUIwithSelection); //Subscribe to event that will initialise the initial view which lets the user choose between the available GUIs of a device

            EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(ToggleEngineeringSettings);
        }

        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// A single static view and window live for the whole process. Closing only hides them (see
        /// EngineeringWindow_Closing), so their state survives reopening.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView()
        { DataContext = EngineeringSettingsModel.engineeringSettingsModel };

        public static Window EngineeringWindow = new Window
        {
            Title = "Engineering Settings", // Title of the window
            Content = EngineeringUC, // Wrap the UserControl in the Window
            Width = 400, // Define window dimensions as needed
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen, // Position the window where you want it
            Topmost = false
        };

        //Command event for the engineering settings toggle menu option
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ////Call the ToggleEngineeringSettings method when the toggle event is triggered
            ToggleEngineeringSettings();
        }

        public void ToggleEngineeringSettings()
        {
            // The current IsEngineering value alone decides the direction. Each call flips every
            // listed view and flag to the opposite state.
            if (!TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering)
            {
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
                {
                    //Set all engineering views to visible
                    anchorable.IsVisible = true;
                }

                //Change the visibility of the Engineering settings menu button
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;

                //Enable the sample buffer setting and the set starting pointer button
                TreeSettingsModule.TreeSettingsModel.treeModel.IsAdvanced = true;

                //Enable cell settings button and setting up cells button
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = true;

                //Change to visible
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Visible;

                //Enable the read ByteDictionary button
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Visible;

                // Need to show the Reload  button again, since a little different from the Advanced/Engineering configurations
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    //Change to visible
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Visible;
                }

                //Enable read ByteDictionary button
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Visible;

                //Enable deferred and factory restore options
                CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;

                //Enable deferred and factory restore options
                RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Visible;

                //Enable deferred and factory restore options
                CTManagerModule.CTManagerModel.ctManModel.HFileButtonEnabled = true;

                //Enable the selection of engineering settings, like package selection on trackpad
                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Visible;

                // Force the hex value to be recalculated
                XmlNode EngNode = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

                // Only grandchildren of /IC/Modules/Tree are visited. Each one's Address attribute
                // is used as the byteDict key.
                if (EngNode != null)
                {
                    foreach (var Node in EngNode.ChildNodes)
                    {
                        foreach (XmlNode childnode in ((XmlNode)Node).ChildNodes)
                        {
                            // A node with no Address, or an Address absent from byteDict, is
                            // skipped here by the empty catch.
                            try
                            {
                                TreeSettingsModule.ByteDictionary.byteDict[childnode.Attributes["Address"].Value].CalculateHexValueFromProperties();

                            }
                            catch { }
                        }
                    }
                }
            }
            else
            {
                foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
                {
                    anchorable.IsVisible = false;
                }

                //Disable cell settings button and setting up cells button
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Hidden;

                //Change the visibility of the Engineering settings menu button
                EngineeringSettingsMenuItem.Visibility = Visibility.Hidden;

                //Hide the ByteDictionary button
                TreeSettingsModule.TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Hidden;

                // Need to hide the Reload button again, since a little different from the Advanced/Engineering configurations
                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    //Change to hidden
                    TreeSettingsModule.TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Hidden;
                }

                //Disable read ByteDictionary button
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Hidden;

                //Disable the sample buffer setting and the set starting pointer button
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = false;

                BackEnd.DeviceWrapper CTToolDev = BackEnd.DeviceDictionary.GetDevDict(1);

                // The type name is lowered before matching, so the check ignores case. Leaving
                // engineering mode keeps the upgrade button only when the firmware reports out of
                // date.
                if (CTToolDev != null && CTToolDev.TypeOfTool.ToLower().Contains("ct210a"))
                {
                    if (RalveVik.STFirmwareUpgrader.IsOutOfDate())
                    {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        CTManagerModule.CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Hidden;
                    }
                    //Disable custom DFU
                    RalveVik.ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Hidden;
                }

                //Disable the selection of engineering settings on the trackpad
                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Hidden;

                // Force the hex value to be recalculated
                XmlNode EngNode = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

                if (EngNode != null)
                {
                    foreach (var Node in EngNode.ChildNodes)
                    {
                        // A node with no Address, or an Address absent from byteDict, is
                        // skipped here by the empty catch.
                        foreach (XmlNode childnode in ((XmlNode)Node).ChildNodes)
                        {
                            try
                            {
                                TreeSettingsModule.ByteDictionary.byteDict[childnode.Attributes["Address"].Value].CalculateHexValueFromProperties();
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the main body of the shell window is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // A GUI opened with a file already has its document loaded, so it starts straight in
            // generic mode. Otherwise the start-up view is prepared.
            if (!ICModel.CurrentIC.IsGUIOpenedWithFile)
            {
                //Default IC until XML for IC is loaded
                SetupGUI("IQS7211E");
            }
            else
            {
                //Determine if we're using the generic software or not
                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
                StartGUI();
            }
            org.mariuszgromada.math.mxparser.License.iConfirmNonCommercialUse("Sample User");
        }

        /// <summary>
        /// Settup the GUI in generic software or IC specific mode
        /// </summary>
        /// <param name="DeviceName">Name of IC or App for which the GUI mst be settuped</param>
        public void SetupGUI(string DeviceName)
        {
            // Only the exact text "Generic Software" selects generic mode. Any other value is
            // treated as a device name whose files sit in a per-device folder under
            // LocalApplicationData.
            if (DeviceName == "Generic Software")
            {
                //Adjust the label fonts etc.
                MainWindow.Title = ("Obvevo Generic Software V" +
                    Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                    Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." +
                    Assembly.GetExecutingAssembly().GetName().Version.Build.ToString());
                this.DownloadDatasheetMenuItem.Visibility = Visibility.Hidden;

                TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware = true;
                string genjsonfilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software" + "\\gen.json";
                GenShell.shell = new GenShell();
                if (File.Exists(genjsonfilepath))
                {
                    GenShell.shell = JsonConvert.DeserializeObject<GenShell>(File.ReadAllText(genjsonfilepath));

                    // Convert to recent list
                    if (!string.IsNullOrEmpty(GenShell.shell.LastUsedXMLFileName))
                    {
                        // A config holding only LastUsedXMLFileName gets that path copied into a
                        // null or empty recent list, so the recent-file link has something to
                        // show.
                        if (GenShell.shell.RecentXMLFileNames == null || GenShell.shell.RecentXMLFileNames.Count == 0)
                        {
                            // Initialize the list if null
                            if (GenShell.shell.RecentXMLFileNames == null)
                                GenShell.shell.RecentXMLFileNames = new List<string>();

                            // Add the last used file
                            GenShell.shell.RecentXMLFileNames.Add(GenShell.shell.LastUsedXMLFileName);
                        }
                    }

                    // Initialize the list if null
                    if (GenShell.shell.RecentXMLFileNames == null)
                        GenShell.shell.RecentXMLFileNames = new List<string>();

                    if (GenShell.shell.RecentXMLFileNames.Count > 0)
                    {
                        // The recent link is shown only when the newest entry still exists on
                        // disk.
                        if (File.Exists(GenShell.shell.RecentXMLFileNames[0]))
                            LoadLastXMLLink.Visibility = Visibility.Visible;
                        else
                            LoadLastXMLLink.Visibility = Visibility.Collapsed;
                    }
                    else
                        LoadLastXMLLink.Visibility = Visibility.Collapsed;

                    // The XML folder list is only filled when gen.json exists.
                    ShowAvailableXML();
                }
            }
            else
            {
                //Remove the start-up view
                this.MainShellGrid.Children.Remove(StartupView);

                MainWindow.Title = "Obvevo " + DeviceName + " " + "v1.0.3";

                this.ChooseAnotherICMenuOption.Visibility = Visibility.Hidden;
                this.ValidationLogMenuItem.Visibility = Visibility.Hidden;

                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\" + DeviceName + "\\";
                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath; //Workaround for now
                XmlDocument doc = new XmlDocument();
                ICModel.CurrentIC.DeviceName = DeviceName;

                // A device "Foo" prefers "Foo_GUIS.xml" (selection view) when it exists. Otherwise
                // it loads "Foo_GUI.xml" directly.
                if (!File.Exists(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUIS.xml"))
                {
                    doc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                    ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml";
                    ICModel.CurrentIC.ICDocument = doc;
                    StartGUI();
                }
                else
                {
                    ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUIS.xml";
                    StartGUIwithSelection();
                }
            }
        }

        /// <summary>
        /// Start the GUI that has a selection of GUIs for various devices
        /// </summary>
        public void StartGUIwithSelection()
        {
            // This clears everything in the main grid, including the start-up view and any docking
            // manager, before the selection buttons are built.
            MainShellGrid.Children.Clear();

            ProductName.Text = ICModel.CurrentIC.DeviceName;
            ICModel.CurrentIC.MultiXMLFileName = ICModel.CurrentIC.FileName;

            XmlDocument doc = new XmlDocument();
            doc.Load(ICModel.CurrentIC.MultiXMLFileName);
            // The root element must be GUIS. Each child needs DeviceName and XMLName attributes.
            // ImageName is optional and is resolved against XMLDataPath.
            XmlNode rootNode = doc.SelectSingleNode("GUIS");

            StackPanel TheWholeStack = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            //The GUIS will be placed here
            StackPanel TheGUIsStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri("pack://application:,,,/Images/ObvevoIcon.ico");
            bi.EndInit();

            Image iconImage = new Image
            {
                Height = 100,
                Source = bi
            };

            TextBlock FirstText = new TextBlock()
            {
                Text = "Choose product:",
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            TheWholeStack.Children.Add(iconImage);
            TheWholeStack.Children.Add(FirstText);
            TheWholeStack.Children.Add(TheGUIsStack);

            XMLFiles.Clear();
            int counter = 0;
            //Create buttons for all GUIs if there are GUIs defined
            foreach (XmlNode childNode in rootNode.ChildNodes)
            {
                Button NewButton = new Button();

                NewButton.MaxHeight = 300;
                NewButton.MinHeight = 50;
                NewButton.FontSize = 25;
                NewButton.BorderBrush = Application.Current.Resources["Color_ObvevoBlue"] as SolidColorBrush;
                NewButton.BorderThickness = new Thickness(5);
                NewButton.Margin = new Thickness(20);

                StackPanel ButtonStackPanel = new StackPanel()
                {
                    Orientation = Orientation.Vertical,
                };

                //When an optional ImageName attribute is present, add an imagte to the button
                if (childNode.Attributes["ImageName"] != null)
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // XMLDataPath plus ImageName must form an absolute path, because Uri is built
                    // without a base.
                    bitmap.UriSource = new Uri(ICModel.CurrentIC.XMLDataPath + childNode.Attributes["ImageName"].Value);
                    bitmap.EndInit();

                    Image buttonImage = new Image()
                    {
                        MaxHeight = 200,
                    };
                    buttonImage.Source = bitmap;
                    buttonImage.Margin = new Thickness(5);

                    ButtonStackPanel.Children.Add(buttonImage);
                }
                TextBlock ButtonText = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                };
                ButtonText.Text = childNode.Attributes["DeviceName"].Value;
                ButtonText.Margin = new Thickness(5);
                ButtonStackPanel.Children.Add(ButtonText);
                NewButton.Content = ButtonStackPanel;

                // The index encoded here is read back by NewButton_Click.
                NewButton.Name = "button_" + counter.ToString();
                XMLFiles.Add(childNode.Attributes["XMLName"].Value);
                TheGUIsStack.Children.Add(NewButton);
                NewButton.Click += NewButton_Click;

                //Increment the counter
                counter += 1;
            }
            MainShellGrid.Children.Add(TheWholeStack);
        }

        /// <summary>
        /// An change folder button is clicked. For selecting a folder from which to build the selection GUI, only XMLs with _GUI will be included
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // Create a dialog to browse for a folder.
            // Note: OpenFileDialog is used here as a workaround for file browsing;
            // if you prefer, use a dedicated folder browser.
            OpenFileDialog folderDialog = new OpenFileDialog
            {
                Title = "Select XML Configuration Folder",
                Filter = "Folder Selection|*.*",
                InitialDirectory = ICModel.CurrentIC.XMLFolderPath,
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder."
            };

            if (folderDialog.ShowDialog() == true)
            {
                // The dialog returns a file path, and its directory is taken as the chosen folder.
                // For example, "C:\a\Select Folder." gives "C:\a\".
                string selectedFolder = System.IO.Path.GetDirectoryName(folderDialog.FileName) + "\\";
                if (!string.IsNullOrWhiteSpace(selectedFolder))
                {
                    ICModel.CurrentIC.XMLFolderPath = selectedFolder;
                    PopulateXmlComboBox(ICModel.CurrentIC.XMLFolderPath);
                    CurrentFolderTextBlock.Text = "Current Folder: " + ICModel.CurrentIC.XMLFolderPath;
                }
            }
        }

        private void PopulateXmlComboBox(string folderPath)
        {
            // Clear existing items
            DeviceCombo.Items.Clear();

            try
            {
                // Ensure the path ends with a directory separator.
                if (!folderPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    folderPath += System.IO.Path.DirectorySeparatorChar;

                // Get all XML files in the folder (you can adjust search options if needed)
                string[] files = Directory.GetFiles(folderPath, "*.xml", SearchOption.AllDirectories)
                    .Where(filePath => System.IO.Path.GetFileNameWithoutExtension(filePath).IndexOf("_GUI", StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToArray();

                foreach (string file in files)
                {
                    // Remove the leading folder path to display a relative path.
                    if (file.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        string relativePath = file.Substring(folderPath.Length);
                        DeviceCombo.Items.Add(new ComboBoxItem { Content = relativePath });
                    }
                    else
                    {
                        DeviceCombo.Items.Add(new ComboBoxItem { Content = file });
                    }
                }

                // The folder is saved to gen.json and also becomes XMLDataPath, so relative
                // entries resolve against it.
                GenShell.shell.XMLFolderPath = folderPath;
                CommonModule.ICModel.CurrentIC.XMLDataPath = folderPath;
                GenShell.SaveConfiguration();
                CurrentFolderTextBlock.Text = "Current Folder: " + ICModel.CurrentIC.XMLFolderPath;
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Error loading XML files: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // The button name carries its position. For example, "button_3" gives index 3, which
            // points at XMLFiles[3] because StartGUIwithSelection adds to XMLFiles and advances
            // the counter together.
            int Index = int.Parse((sender as Button).Name.Split('_')[1]);

            //Load the document info
            XmlDocument doc = new XmlDocument();
            doc.Load(ICModel.CurrentIC.XMLDataPath + XMLFiles[Index]);
            ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + XMLFiles[Index];
            ICModel.CurrentIC.ICDocument = doc;

            string GUI = "_GUI.xml";
            string XML = ".xml";

            // "_GUI.xml" is checked before ".xml" so that the longer suffix wins. For example,
            // "Foo_GUI.xml" gives "Foo" and "Foo.xml" gives "Foo".
            if (XMLFiles[Index].EndsWith(GUI))
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[Index].Substring(0, XMLFiles[Index].Length - GUI.Length);
            }
            else if (XMLFiles[Index].EndsWith(XML))
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[Index].Substring(0, XMLFiles[Index].Length - XML.Length);
            }
            else
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[Index];
            }

            LoadingScreen.Visibility = Visibility.Visible;
            // The short await yields to the dispatcher so that the loading overlay is drawn before
            // the synchronous StartGUI blocks the UI thread.
            await Task.Delay(100);

            StartGUI();

            /* Allow user to go back to selection view */
            BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
            LoadingScreen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Load one of the recent XMLs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            AlvoLio.RecentXMLWindow recentXMLWindow = new AlvoLio.RecentXMLWindow();

            // Set the owner to ensure the new window appears centered on this window.
            recentXMLWindow.Owner = this;
            string SelectedFile = "";

            // ShowDialog is blocking; code below waits until SecondWindow closes.
            bool? result = recentXMLWindow.ShowDialog();
            if (result == true)
            {
                SelectedFile = recentXMLWindow.SelectedFilePath;
            }
            else { return; }

            if (File.Exists(SelectedFile))
            {
                ICModel.CurrentIC.FileName = SelectedFile;

                string GUIName = ICModel.CurrentIC.FileName.Split('\\').Last();

                string GUI = "_GUI.xml";
                string GUIs = "_GUIS.xml";
                string XML = ".xml";

                // "_GUI.xml" and "_GUIS.xml" never both match one name. ".xml" goes last because
                // it matches both. For example, "Foo_GUIS.xml" gives "Foo".
                if (GUIName.EndsWith(GUI))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUI.Length);
                }
                else if (GUIName.EndsWith(GUIs))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUIs.Length);
                }
                else if (GUIName.EndsWith(XML))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - XML.Length);
                }
                else
                {
                    ICModel.CurrentIC.DeviceName = GUIName;
                }

                ProductName.Text = ICModel.CurrentIC.DeviceName;

                ICModel.CurrentIC.FileName = SelectedFile;
                ICModel.CurrentIC.XMLDataPath = System.IO.Path.GetDirectoryName(SelectedFile) + "\\";
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";

                // "_GUIS" is matched anywhere in the full path, including folder names.
                if (!SelectedFile.Contains("_GUIS"))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(SelectedFile);
                    ICModel.CurrentIC.ICDocument = doc;
                    StartGUI();
                }
                else
                {
                    StartGUIwithSelection();
                }
                LoadLastXMLLink.Visibility = Visibility.Hidden;
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("The last used XML can no longer be found \n " + GenShell.shell.LastUsedXMLFileName, "Recent XML", MessageBoxButton.OK, MessageBoxImage.Hand);
                LoadLastXMLLink.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checks if there is a datasheet URL or a product page URL defined in the XML. It will make the menu item that point to them visible if relevant.
        /// </summary>
        public void CheckForDatasheetAndProductPageURL()
        {
            XmlNode node = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC");

            // Both URL attributes are optional. When one is absent, its menu item keeps its
            // current visibility.
            if (node.Attributes["DatasheetURL"] != null)
            {
                this.DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.DatasheetURL = node.Attributes["DatasheetURL"].Value;
            }

            if (node.Attributes["ProductPageURL"] != null)
            {
                this.VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.ProductPageURL = node.Attributes["ProductPageURL"].Value;
            }
        }

        public void ShowAvailableXML()
        {
            // If a stored folder path exists, use it.
            if (GenShell.shell.XMLFolderPath != null)
            {
                ICModel.CurrentIC.XMLFolderPath = GenShell.shell.XMLFolderPath;
            }

            // Get all XML files in the folder (you can adjust search options as needed)
            string[] files = Directory.GetFiles(ICModel.CurrentIC.XMLFolderPath, "*.xml", SearchOption.AllDirectories)
                .Where(filePath => System.IO.Path.GetFileNameWithoutExtension(filePath).IndexOf("_GUI", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToArray();
            string folderPath = ICModel.CurrentIC.XMLFolderPath;
            // Ensure the folder path ends with a directory separator.
            if (!folderPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                folderPath += System.IO.Path.DirectorySeparatorChar;

            foreach (string file in files)
            {
                // Remove the base folder path from the beginning of the file path.
                if (file.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    string relativePath = file.Substring(folderPath.Length);
                    DeviceCombo.Items.Add(new ComboBoxItem { Content = relativePath });
                }
                else
                {
                    DeviceCombo.Items.Add(new ComboBoxItem { Content = file });
                }
            }

            CurrentFolderTextBlock.Text = $"Current Folder: {ICModel.CurrentIC.XMLFolderPath}";
        }

        /// <summary>
        /// This reloads the Layout.xml saved at the end of StartGUI. If streaming is on, polling is
        /// then restarted.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            // Reset layout to the default saved in the XML file in the end that the Module initialisations are done.

            // Create a new instance of the XmlLayoutSerializer using the DockingManager object 
            XmlLayoutSerializer serializer = new XmlLayoutSerializer(DockingManager);

            // Specify the file name and path for the layout file
            string fileName = ICModel.CurrentIC.AppDataPath + "Layout.xml";

            // Create a new instance of the StreamReader object using the file name
            using (StreamReader reader = new StreamReader(fileName))
                //Deserialize the layout from the reader object 
                serializer.Deserialize(reader);

            //If in streaming mode, resume polling...
            if (CommonModule.ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Download the datasheet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebLink(CommonModule.ICModel.CurrentIC.DatasheetURL);
        }

        /// <summary>
        /// Visit the website
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenWebLink(CommonModule.ICModel.CurrentIC.ProductPageURL);
        }

        /// <summary>
        /// Open an http or https link in the default browser
        /// </summary>
        /// <param name="url">Absolute web address</param>
        private static void OpenWebLink(string url)
        {
            // Only absolute http and https addresses are opened. Anything else, including null,
            // does nothing.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
        private DockingManager DockingManager { get; set; }

        /// <summary>
        /// Start the GUI by loading the model for the IC and creating the needed regions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            // With SelectedValuePath="Content", SelectedValue is the path relative to
            // XMLFolderPath. For example, "sub\Foo_GUI.xml" gives the name "Foo".
            string Combotext = DeviceCombo.SelectedValue.ToString();

            if (Combotext.Contains('\\'))
            {
                Combotext = Combotext.Split('\\')[Combotext.Split('\\').Length - 1];
            }

            string GUI = "_GUI.xml";
            string GUIs = "_GUIs.xml";
            string XML = ".xml";

            if (Combotext.EndsWith(GUI))
            {
                ICModel.CurrentIC.DeviceName = Combotext.Substring(0, Combotext.Length - GUI.Length);
            }
            else if (Combotext.EndsWith(GUIs))
            {
                ICModel.CurrentIC.DeviceName = Combotext.Substring(0, Combotext.Length - GUIs.Length);
            }
            else if (Combotext.EndsWith(XML))
            {
                ICModel.CurrentIC.DeviceName = Combotext.Substring(0, Combotext.Length - XML.Length);
            }
            else
            {
                ICModel.CurrentIC.DeviceName = Combotext;
            }
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            // FileName is XMLFolderPath plus the relative entry. For example, "C:\x\" +
            // "sub\Foo_GUI.xml" gives XMLDataPath "C:\x\sub\".
            ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLFolderPath + DeviceCombo.SelectedValue.ToString();
            ICModel.CurrentIC.XMLDataPath = System.IO.Path.GetDirectoryName(ICModel.CurrentIC.FileName) + "\\";
            ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software" + "\\";

            // Only a "_GUIS.xml" selection opens the selection view. Every other file is loaded
            // and built as a single layout.
            if (!DeviceCombo.SelectedValue.ToString().Contains("_GUIS.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ICModel.CurrentIC.XMLFolderPath + DeviceCombo.SelectedValue.ToString());
                ICModel.CurrentIC.ICDocument = doc;
                StartGUI();
            }
            else
            {
                StartGUIwithSelection();
            }
            //Allow user to reset the layout
            this.ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Start the GUI and load the layout from an XML file
        /// </summary>
        public void StartGUI()
        {
            // Multi-GUI "_GUIS" files never build a layout here. They always go to the selection
            // view instead.
            if (ICModel.CurrentIC.FileName.Contains("_GUIS"))
            {
                StartGUIwithSelection(); //Go to the selection view if a GUIS xml is loaded
                return;
            }

            // Stray text nodes under /IC are removed before any attribute or child is read.
            XMLValidator.RemoveUnexpectedTextNodes(ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC"));

            CheckForDatasheetAndProductPageURL();
            this.MainShellGrid.Children.Remove(StartupView);

            ProductName.Text = ICModel.CurrentIC.DeviceName;

            /* Allow user to go back to selection view */
            if ((ProductName.Text == "PXS2TWS") || (ProductName.Text == "PXS3TWS"))
            {
                this.BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                this.ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }

            // The session file is per device and sits next to the XML. For example,
            // "C:\x\Foo_session.json". Window_Closing writes the same path.
            string SessionFilePath = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json";

            if (File.Exists(SessionFilePath))
            {
                string sessionjson = File.ReadAllText(SessionFilePath);
                try
                {
                    // A parse failure falls back to a fresh session with all four parts created. A
                    // JSON null result is caught by the null check below.
                    Session.thisSession = JsonConvert.DeserializeObject<Session>(sessionjson);
                }
                catch (Exception)
                {
                    Session.thisSession = new Session()
                    {
                        Trackpad = new Trackpad(),
                        Scope = new Scope(),
                        DeviceManager = new DeviceManager(),
                        EngineeringSettings = new EngineeringSettings(),
                    };
                }
            }

            // This also covers a missing session file when no earlier session is held.
            if (Session.thisSession == null)
            {
                Session.thisSession = new Session()
                {
                    Trackpad = new Trackpad(),
                    Scope = new Scope(),
                    DeviceManager = new DeviceManager(),
                    EngineeringSettings = new EngineeringSettings(),
                };
            }

            DockingManager = new DockingManager
            {
                Theme = new CustomMetroTheme()
            };

            XmlNode docNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");

            if (docNode != null)
            {
                // The docking description is searched as lowercase text. "graphregion" registers
                // both the scope and bar modules because a GraphRegion pane creates both a
                // BarRegion and a ScopeRegion control below.
                if ((docNode.InnerXml.ToLower().Contains("scoperegion")) || (docNode.InnerXml.ToLower().Contains("graphregion")))
                {
                    ScopeModule.ScopeModule1.AddScopeRegions(); //Make sure the scope module is added to the project structure. If none of the regions containing the scope module was added to the structure, the scope view wont show.
                }

                if ((docNode.InnerXml.ToLower().Contains("barregion")) || (docNode.InnerXml.ToLower().Contains("graphregion")))
                {
                    BarModule.BarModule1.AddBarRegions(); //Make sure the bar module is added to the project structure. If none of the regions containing the bar module was added to the structure, the bar view wont show.
                }

                if (docNode.InnerXml.ToLower().Contains("xyregion"))
                {
                    XYModule.XYModule.AddXYRegions(); //Make sure the XY module is added to the project structure. If none of the regions containing the XY module was added to the structure, the XY view wont show.
                }

                if (docNode.InnerXml.ToLower().Contains("textregion"))
                {
                    TextModule.TextModule1.AddTextRegions(); //Make sure the text module is added to the project structure. 
                }

                if (docNode.InnerXml.ToLower().Contains("eventsregion"))
                {
                    EventsModule.EventsModule1.AddEventsRegions(); //Make sure the events module is added to the project structure. 
                }

                LayoutPanel RootLayoutPanel = new LayoutPanel();
                int Counter = 0;

                foreach (XmlNode childNode in docNode.ChildNodes)
                {
                    LayoutAnchorablePaneGroup LayoutGroup = new LayoutAnchorablePaneGroup();
                    // Widths are parsed with the invariant culture, so "0.5" reads the same under
                    // any OS locale. Star units make sibling values proportions: 1 and 3 give 25%
                    // and 75%.
                    LayoutGroup.DockWidth = new GridLength(double.Parse(childNode.Attributes["Width"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star);
                    LayoutGroup.Orientation = System.Windows.Controls.Orientation.Vertical;

                    foreach (XmlNode childNode2 in childNode.ChildNodes)
                    {
                        LayoutAnchorablePane LayoutPane = new LayoutAnchorablePane();
                        LayoutPane.DockHeight = new GridLength(double.Parse(childNode2.Attributes["Height"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star);

                        if (childNode2.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            // Each title matches the content the anchorable holds: this one,
                            // titled "BARS", holds BarRegion. BarsAnchorable below is titled
                            // "SCOPE" and holds ScopeRegion.
                            LayoutAnchorable ScopeAnchorable = new LayoutAnchorable
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            LayoutAnchorable BarsAnchorable = new LayoutAnchorable
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };

                            ContentControl BarContentControl = new ContentControl();
                            ContentControl ScopeContentControl = new ContentControl();

                            BarContentControl.Name = "BarRegion";
                            BarContentControl.SetValue(RegionManager.RegionNameProperty, "BarRegion");

                            ScopeContentControl.Name = "ScopeRegion";
                            ScopeContentControl.SetValue(RegionManager.RegionNameProperty, "ScopeRegion");

                            ScopeAnchorable.Content = BarContentControl;
                            ScopeAnchorable.ContentId = "BarRegion";
                            BarsAnchorable.Content = ScopeContentControl;
                            BarsAnchorable.ContentId = "ScopeRegion";

                            LayoutPane.Children.Add(ScopeAnchorable);
                            LayoutPane.Children.Add(BarsAnchorable);

                            LayoutGroup.Children.Add(LayoutPane);
                        }
                        else if (childNode2.Attributes["Content"].InnerText == "TabbedRegion")
                        {
                            foreach (XmlNode childNode3 in childNode2.ChildNodes)
                            {
                                LayoutAnchorable TabbedAnchorable = new LayoutAnchorable
                                {
                                    Title = childNode3.Attributes["Title"].Value,
                                    CanAutoHide = false,
                                    CanHide = false,
                                    CanClose = false
                                };

                                ContentControl TabbedContentControl = new ContentControl();

                                if (childNode3.ChildNodes.Count == 0)
                                {
                                    TabbedContentControl.Name = childNode3.Attributes["Content"].Value;
                                    TabbedContentControl.SetValue(RegionManager.RegionNameProperty, childNode3.Attributes["Content"].Value);

                                    TabbedAnchorable.Content = TabbedContentControl;
                                    TabbedAnchorable.ContentId = childNode3.Attributes["Content"].Value;

                                    LayoutPane.Children.Add(TabbedAnchorable);
                                }
                                else
                                {
                                    Grid GridPanel = new Grid();
                                    // Counter spans the whole layout build, so grid names stay
                                    // unique ("Grid0", "Grid1", ...) across all tabs and panes.
                                    GridPanel.Name = "Grid" + Counter.ToString();
                                    Counter += 1;
                                    string Contentname = "";

                                    // Grid form: the Rows and Columns children define the cells.
                                    // Each Region needs Row and Column, and RowSpan and ColumnSpan
                                    // default to 1 when absent.
                                    if (childNode3.SelectSingleNode("Grid") != null)
                                    {
                                        foreach (XmlNode row in childNode3.SelectSingleNode("Grid").SelectSingleNode("Rows").ChildNodes)
                                        {
                                            GridPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(row.Attributes["Height"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star) });
                                        }
                                        foreach (XmlNode column in childNode3.SelectSingleNode("Grid").SelectSingleNode("Columns").ChildNodes)
                                        {
                                            GridPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(column.Attributes["Width"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star) });
                                        }

                                        foreach (XmlNode region in childNode3.SelectSingleNode("Grid").SelectNodes("Region"))
                                        {
                                            ContentControl RegionContentControl = new ContentControl();
                                            RegionContentControl.Name = region.Attributes["Content"].Value;
                                            RegionContentControl.SetValue(RegionManager.RegionNameProperty, region.Attributes["Content"].Value);
                                            RegionContentControl.Name = region.Attributes["Content"].Value;
                                            GridPanel.Children.Add(RegionContentControl);
                                            // A grid tab's ContentId is built by joining region
                                            // names with a trailing '_'. For example,
                                            // "BarRegion_ScopeRegion_". SetActiveState later
                                            // matches substrings of this id.
                                            Contentname = Contentname + region.Attributes["Content"].Value + "_";

                                            RegionContentControl.SetValue(Grid.RowProperty, int.Parse(region.Attributes["Row"].Value));
                                            RegionContentControl.SetValue(Grid.RowSpanProperty, int.Parse(region.Attributes["RowSpan"]?.Value ?? "1"));
                                            RegionContentControl.SetValue(Grid.ColumnProperty, int.Parse(region.Attributes["Column"].Value));
                                            RegionContentControl.SetValue(Grid.ColumnSpanProperty, int.Parse(region.Attributes["ColumnSpan"]?.Value ?? "1"));
                                        }
                                    }
                                    else
                                    {
                                        // List form: each child becomes a column when Orientation
                                        // is "horizontal" (any case), otherwise a row. count
                                        // places the regions in document order, starting at 0.
                                        int count = 0;
                                        foreach (XmlNode childNode4 in childNode3.ChildNodes)
                                        {
                                            if (childNode3.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                                GridPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(childNode4.Attributes["Width"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star) });
                                            else
                                                GridPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(childNode4.Attributes["Height"].InnerText, CultureInfo.InvariantCulture), GridUnitType.Star) });

                                            ContentControl RegionContentControl = new ContentControl();
                                            RegionContentControl.Name = childNode4.Attributes["Content"].Value;
                                            RegionContentControl.SetValue(RegionManager.RegionNameProperty, childNode4.Attributes["Content"].Value);
                                            Contentname = Contentname + childNode4.Attributes["Content"].Value + "_";

                                            GridPanel.Children.Add(RegionContentControl);

                                            if (childNode3.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                                                RegionContentControl.SetValue(Grid.ColumnProperty, count);
                                            else
                                                RegionContentControl.SetValue(Grid.RowProperty, count);
                                            count++;
                                        }
                                    }
                                    TabbedAnchorable.Content = GridPanel;
                                    TabbedAnchorable.ContentId = Contentname;

                                    LayoutPane.Children.Add(TabbedAnchorable);
                                }
                                // Tabs tagged "engineering" (any case) are collected so that
                                // StartGUI can hide them and ToggleEngineeringSettings can show
                                // them. The list is only ever appended to.
                                if (childNode3.Attributes["Tag"]?.Value.ToLower() == "engineering")
                                {
                                    layoutAnchorables_engineering.Add(TabbedAnchorable);
                                }
                            }

                            LayoutGroup.Children.Add(LayoutPane);
                        }
                        else
                        {
                            LayoutAnchorable Anchorable = new LayoutAnchorable
                            {
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };

                            ContentControl ViewContentControl = new ContentControl();
                            ViewContentControl.Name = childNode2.Attributes["Content"].InnerText;
                            ViewContentControl.SetValue(RegionManager.RegionNameProperty, childNode2.Attributes["Content"].InnerText);
                            Anchorable.Content = ViewContentControl;
                            Anchorable.ContentId = childNode2.Attributes["Content"].InnerText;

                            LayoutPane.Children.Add(Anchorable);
                            LayoutGroup.Children.Add(LayoutPane);

                            // The anchorable was created with CanHide false. It is switched on
                            // before hiding so the start-up Hide can take effect.
                            if (childNode2.Attributes["Hidden"]?.InnerText.ToLower() == "true")
                            {
                                Anchorable.CanHide = true;

                                //Hide the panel on start-up
                                Application.Current.Dispatcher.Invoke(new Action(() => { Anchorable.Hide(false); }));
                            }
                        }
                    }

                    // A group marked Hidden="true" is still built, but it is never added to the
                    // root panel, so none of its regions appear.
                    if (childNode.Attributes["Hidden"]?.InnerText.ToLower() != "true")
                    {
                        RootLayoutPanel.Children.Add(LayoutGroup);
                    }
                }

                //Load the root panel into the docking manager
                var Layout = new LayoutRoot
                {
                    RootPanel = RootLayoutPanel
                };

                DockingManager.Layout = Layout;

                // Without a /IC/DockingManager node, the new DockingManager is never added to the
                // grid. It is still serialized below with no layout.
                MainShellGrid.Children.Add(DockingManager);
            }

            // Hide all engineering-related views by default
            foreach (LayoutAnchorable anchorable in layoutAnchorables_engineering)
            {
                anchorable.IsVisible = false;
            }

            //Call this mehod to set the default values for the engineering settings
            EventAg.TreeEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Publish();
            // Order matters here: the tree event is published first, then the engineering settings
            // are populated from the current model.
            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            //Serialize the layout. Note that the serialization will only work if the AssemblyInfo.cs file contains the line: [assembly: InternalsVisibleTo("Xceed.Wpf.AvalonDock")]
            XmlLayoutSerializer XMLSerializer = new XmlLayoutSerializer(DockingManager);

            // Layout.xml is written after the regions are built and the engineering tabs are
            // hidden. ResetLayout_Click reads this file back, so a reset returns to this start-up
            // state.
            using (var w = new StreamWriter(ICModel.CurrentIC.AppDataPath + "Layout.xml"))
            {
                XMLSerializer.Serialize(w);
            }

            if ((TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware))
            {
                string genjsonfilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software" + "\\gen.json";
                if (File.Exists(genjsonfilepath))
                {
                    int maxRecentFiles = 10;
                    //Load the config
                    GenShell.shell = JsonConvert.DeserializeObject<GenShell>(File.ReadAllText(genjsonfilepath));
                    if (!string.IsNullOrEmpty(GenShell.shell.LastUsedXMLFileName))
                    {
                        // If the RecentXMLFileNames list is empty, initialize it with LastUsedXMLFileName
                        if (GenShell.shell.RecentXMLFileNames?.Count == 0)
                        {
                            GenShell.shell.RecentXMLFileNames.Add(GenShell.shell.LastUsedXMLFileName);
                        }
                    }

                    string SelectedFile = ICModel.CurrentIC.FileName;
                    // Track recent files
                    GenShell.shell.RecentXMLFileNames.Remove(SelectedFile);    // Remove if it exists
                    GenShell.shell.RecentXMLFileNames.Insert(0, SelectedFile); // Add to top

                    // Remove file count beyond limit
                    if (GenShell.shell.RecentXMLFileNames.Count > maxRecentFiles)
                    {
                        // This caps the list at maxRecentFiles. For example, 11 entries after the
                        // insert gives RemoveRange(10, 1), which drops the oldest.
                        GenShell.shell.RecentXMLFileNames.RemoveRange(maxRecentFiles, GenShell.shell.RecentXMLFileNames.Count - maxRecentFiles);
                    }

                    string JSON = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(genjsonfilepath, JSON);
                }
                else
                {
                    // With no gen.json yet, only LastUsedXMLFileName is stored. The recent list is
                    // seeded from it on the next load.
                    GenShell.shell.LastUsedXMLFileName = ICModel.CurrentIC.FileName;
                    string JSON = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(genjsonfilepath, JSON);
                }
            }
            //Allow user to reset the layout
            this.ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        private object previousContent = null;

        // TrackActiveTab: sets up a property change handler on the LayoutAnchorablePane.
        // When the SelectedContent property changes, the previously active tab is deactivated
        // and the newly selected tab is activated. Additionally, it initializes tracking for the current selection.
        public void TrackActiveTab(LayoutAnchorablePane parentPane)
        {
            // This runs at ContextIdle so the pane exists and has laid out its selection before it
            // is inspected.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                if (parentPane != null)
                {
                    parentPane.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == nameof(LayoutAnchorablePane.SelectedContent))
                        {
                            LayoutAnchorable currentSelectedAnchorable = parentPane.SelectedContent as LayoutAnchorable;
                            // previousContent is a single field shared by every tracked pane and
                            // by Anchorable_TAB_IsActiveChanged, so only one tab is treated as
                            // active at a time.
                            LayoutAnchorable previousAnchorable = previousContent as LayoutAnchorable;

                            // Deactivate previous content, if applicable.
                            if (previousAnchorable != null)
                                SetActiveState(previousAnchorable, false);

                            // Activate the new content.
                            if (currentSelectedAnchorable != null)
                                SetActiveState(currentSelectedAnchorable, true);

                            // Update tracking so that later events know what's previous.
                            previousContent = currentSelectedAnchorable;
                        }
                    };

                    // Set initial state manually (if a tab is active initially)
                    for (int retries = 0; retries < 10; retries++)
                    {
                        LayoutAnchorable activeAnchorable = parentPane.SelectedContent as LayoutAnchorable;
                        // This waits up to 10 times 100 ms (about 1 s) for a selected tab. Bar and
                        // Scope tabs only count once their model list is non-empty, because
                        // SetActiveState indexes barModels and scopeModels directly.
                        if (activeAnchorable != null && (
                                activeAnchorable.ContentId.Contains("Grid") ||
                               (activeAnchorable.ContentId.Contains("Bar") && (BarModule.BarModule1.barModels?.Count > 0)) ||
                               (activeAnchorable.ContentId.Contains("Scope") && (ScopeModule.ScopeModule1.scopeModels?.Count > 0))))
                        {
                            SetActiveState(activeAnchorable, true);
                            previousContent = activeAnchorable;
                            break;
                        }

                        await Task.Delay(100);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }


        /// <summary>
        /// Anchorable TAB_IsActiveChanged event, updates the active state of the tabbed items (Can't control this manually on the XML).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Anchorable_TAB_IsActiveChanged(object sender, EventArgs e)
        {
            LayoutAnchorable currentContent = sender as LayoutAnchorable;
            // This uses the same shared previousContent as TrackActiveTab: the old tab is
            // deactivated before the new one is activated.
            LayoutAnchorable previoustContent = previousContent as LayoutAnchorable;

            if (previoustContent != null)
                SetActiveState(previoustContent, false);

            if (currentContent != null)
                SetActiveState(currentContent, true);

            previousContent = currentContent;
        }

        private void SetActiveState(LayoutAnchorable tab, bool isActive)
        {
            // Checks run in order: Grid, then Bar, then Scope. A ContentId containing more than
            // one of these words is handled by the first match only.
            if (tab.ContentId.Contains("Grid"))
            {
                GridModule.GridModel.gridModel.IsGridActive = isActive;
            }
            else if (tab.ContentId.Contains("Bar"))
            {
                int i = 0;
                // A ContentId such as "Bar_2" selects barModels[2]. An id without '_' uses index
                // 0. The text after the first '_' must parse as an int.
                if (tab.ContentId.Contains("_")) i = int.Parse(tab.ContentId.Split('_')[1]);
                BarModule.BarModule1.barModels[i].IsBarActive = isActive;
            }
            else if (tab.ContentId.Contains("Scope"))
            {
                int i = 0;
                if (tab.ContentId.Contains("_")) i = int.Parse(tab.ContentId.Split('_')[1]);
                ScopeModule.ScopeModule1.scopeModels[i].IsScopeActive = isActive;
            }
        }

        /// <summary>
        /// Open the previous selection dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            //Restart the programme
            Process.Start(Application.ResourceAssembly.Location);
            // A restart starts a new instance of this executable before shutting down the current
            // one.
            Application.Current.Shutdown();
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Disconnect from device if connected
            BackEnd.DeviceWrapper CTToolDev = BackEnd.DeviceDictionary.GetDevDict(1);

            // Streaming is stopped before the module is powered off, and only while the tool
            // reports connected.
            if ((CTToolDev != null) && (BackEnd.BackEnd.Instance.CTConnected))
            {
                //Stop streaming and power off the module
                CTToolDev.StopStreaming();
                CTToolDev.PowerOff();
            }

            // Serialize it back to JSON
            string updatedJson = JsonConvert.SerializeObject(CommonModule.Session.thisSession);

            // The session is saved only once XMLDataPath is set, to the same
            // "<device>_session.json" that StartGUI reads.
            if (ICModel.CurrentIC.XMLDataPath != null)
                File.WriteAllText(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json", updatedJson);

            // Unregister sessions of all still connected Devices
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();

            Application.Current.Shutdown();
        }

        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Once the user selects a GUI, make the Start GUI button clickable
            if (DeviceCombo.SelectedIndex != -1)
                StartGUIButton.IsEnabled = true;
            else
                StartGUIButton.IsEnabled = false;
        }

        /// <summary>
        /// Open the engineering settings window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Closing is cancelled and the window hidden, so the single static window can be shown
            // again. A Closing handler is added on every click.
            EngineeringWindow.Closing += EngineeringWindow_Closing;
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
            EngineeringWindow.BringIntoView();

            if (EngineeringWindow.WindowState == WindowState.Minimized)
            {
                EngineeringWindow.WindowState = WindowState.Normal;
            }
        }

        private void EngineeringWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; // Prevent the window from closing, and rather hide it
            EngineeringWindow.Hide();
        }

        public static IQS625.AboutView AboutUC = new IQS625.AboutView();
        public static Window AboutWindow = new Window
        {
            Title = "About", // Title of the window
            Content = AboutUC, // Wrap the UserControl in the Window
            Width = 600, // Define window dimensions as needed
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen, // Position the window where you want it
            ResizeMode = ResizeMode.NoResize
        };

        private void AboutWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true; // Prevent the window from closing, and rather hide it
            AboutWindow.Hide();
        }

        /// <summary>
        /// Open the about window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            // As with the engineering window, a Closing handler is added on every click, and each
            // one cancels the close and hides the window.
            AboutWindow.Closing += AboutWindow_Closing;
            AboutWindow.Show();
            AboutWindow.Activate();
            AboutWindow.BringIntoView();

            if (AboutWindow.WindowState == WindowState.Minimized)
            {
                AboutWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Manually load an XML file from explorer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {
            string FileName = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Set filter for file extension and default file extension 
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            openFileDialog.FilterIndex = 1;

            string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The dialog opens at the last folder saved in gen.json, or else at a Resources folder
            // under the user's Documents.
            openFileDialog.InitialDirectory = GenShell.shell?.LastUsedXMLLoadingFolderPath ?? (AppDataPath + "\\Obvevo\\Resources");

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = openFileDialog.ShowDialog();

            // Get the selected file name and display in a TextBox 
            if (result == true)
            {
                FileName = openFileDialog.FileName;
            }

            if (FileName != null)
            {
                string[] FileNameTemp = FileName.Split('\\');
                string GUIName = FileNameTemp.Last();

                string GUI = "_GUI.xml";
                string GUIS = "_GUIS.xml";
                string XML = ".xml";

                if (GUIName.EndsWith(GUI))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUI.Length);
                }
                else if (GUIName.EndsWith(GUIS))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUIS.Length);
                }
                else if (GUIName.EndsWith(XML))
                {
                    ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - XML.Length);
                }
                else
                {
                    ICModel.CurrentIC.DeviceName = GUIName;
                }

                ProductName.Text = ICModel.CurrentIC.DeviceName;

                XmlDocument doc = new XmlDocument();
                doc.Load(FileName);
                ICModel.CurrentIC.FileName = FileName;
                ICModel.CurrentIC.ICDocument = doc;

                ICModel.CurrentIC.XMLDataPath = Path.GetDirectoryName(FileName) + "\\";
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";

                if (!FileName.Contains("_GUIS"))
                {
                    //Load the document info
                    doc.Load(FileName);
                    ICModel.CurrentIC.FileName = FileName;
                    ICModel.CurrentIC.ICDocument = doc;

                    StartGUI();
                }
                else
                {
                    StartGUIwithSelection();
                }

                // TrimEnd removes any trailing characters found in the file name's character set,
                // not the exact suffix. It still leaves the folder with its trailing '\' (for
                // example "C:\a\Foo_GUI.xml" gives "C:\a\"), because '\' cannot occur in a file
                // name and so stops the trim.
                GenShell.shell.LastUsedXMLLoadingFolderPath = CommonModule.ICModel.CurrentIC.FileName.TrimEnd(CommonModule.ICModel.CurrentIC.FileName.Split('\\').Last().ToCharArray());
                string genjsonfilepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software" + "\\gen.json";
                string JSON = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(genjsonfilepath, JSON);

                //Allow user to reset the layout
                this.ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Manually dragging and dropping an XML file onto the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                // Only the first dropped file is used. It must end in ".xml" (any case).
                string extension = Path.GetExtension(files[0]);

                if (extension != null && extension.Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    // With a GUI already running, a new process opens the file: a second start
                    // here would add a second layout and register the regions again.
                    if (DockingManager != null)
                    {
                        Process.Start(Application.ResourceAssembly.Location, "\"" + files[0] + "\"");
                        Application.Current.Shutdown();
                        return;
                    }
                    string[] FileNameTemp = files[0].Split('\\');

                    ICModel.CurrentIC.FileName = files[0];
                    string GUIName = FileNameTemp.Last();
                    string GUI = "_GUI.xml";
                    string GUIs = "_GUIS.xml";
                    string XML = ".xml";

                    if (GUIName.EndsWith(GUI))
                    {
                        ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUI.Length);
                    }
                    else if (GUIName.EndsWith(GUIs))
                    {
                        ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - GUIs.Length);
                    }
                    else if (GUIName.EndsWith(XML))
                    {
                        ICModel.CurrentIC.DeviceName = GUIName.Substring(0, GUIName.Length - XML.Length);
                    }
                    else
                    {
                        ICModel.CurrentIC.DeviceName = GUIName;
                    }

                    ProductName.Text = ICModel.CurrentIC.DeviceName;

                    XmlDocument doc = new XmlDocument();
                    doc.Load(files[0]);
                    ICModel.CurrentIC.ICDocument = doc;

                    char[] chars = GUIName.ToCharArray();

                    // The same character-set TrimEnd as in LoadXMLButton_Click is used here. The
                    // '\' before the file name is never in the set, so the result keeps the
                    // trailing separator that later path concatenations rely on.
                    ICModel.CurrentIC.XMLDataPath = files[0].TrimEnd(chars);
                    if (!ICModel.CurrentIC.FileName.Contains("_GUIS"))
                    {
                        //Load the document info
                        doc.Load(ICModel.CurrentIC.FileName);
                        ICModel.CurrentIC.ICDocument = doc;

                        StartGUI();
                        //Allow user to reset the layout
                        this.ResetLayoutMenuItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        StartGUIwithSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Back to the selection view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // A generic-mode restart passes the multi-GUI file path, quoted so that spaces
            // survive, as the only argument. Otherwise the exe starts without arguments. This
            // instance shuts down either way.
            if (File.Exists(CommonModule.ICModel.CurrentIC.MultiXMLFileName))
            {
                string exePath = Application.ResourceAssembly.Location;

                if (TreeSettingsModule.TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    string xmlPath = $"\"{ICModel.CurrentIC.MultiXMLFileName}\"";
                    // Start the process with arguments
                    try
                    {
                        // Create a process start info object with the executable path and arguments
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = exePath,
                            Arguments = xmlPath,
                            UseShellExecute = false // set to true if you need shell-specific behavior
                        };

                        // Start the new process with the specified arguments
                        Process.Start(startInfo);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = exePath,
                            UseShellExecute = false // set to true if you need shell-specific behavior
                        };

                        // Start the new process
                        Process.Start(startInfo);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }
                }
            }
            else
            {
                Console.WriteLine("File not found: " + CommonModule.ICModel.CurrentIC.MultiXMLFileName);
            }
            Application.Current.Shutdown();
        }

        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname)
        {
            // Children are deep-cloned because a node can have only one parent. Attributes are not
            // carried over, and the new node is appended as the last child rather than at the old
            // position.
            XmlNode newRoot = doc.CreateElement(newname);   // create the new node
            foreach (XmlNode childNode in oldRoot.ChildNodes)
                newRoot.AppendChild(childNode.CloneNode(true));    //You can append only once, so clone

            XmlNode Parent = oldRoot.ParentNode;
            Parent.AppendChild(newRoot);
            Parent.RemoveChild(oldRoot);
        }

        private void ValidationLogMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // Show comes first, so that a hidden log window is visible before it is activated and
            // restored.
            XMLValidator.LogWindow.Show();
            XMLValidator.LogWindow.BringIntoView();
            XMLValidator.LogWindow.Activate();
            if (XMLValidator.LogWindow.WindowState == WindowState.Minimized)
            {
                XMLValidator.LogWindow.WindowState = WindowState.Normal;
            }
        }
    }
}
