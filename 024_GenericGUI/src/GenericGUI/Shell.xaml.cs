/*
 * Hosts the main window, which turns a device description XML into a docking layout of Prism
 * regions and saves that layout as Layout.xml in the device folder. A device reaches the window by
 * one of three paths: SetupGUI (called when the grid loads), the startup combo plus start button,
 * or the file dialog. Each path sets ICModel.CurrentIC's DeviceName and ICDocument before it calls
 * StartGUI, because StartGUI reads both. StartGUI also publishes the tree event and fills the
 * engineering settings. ResetLayout_Click later reloads the saved Layout.xml. The Engineering and
 * About windows are static and are reused by hiding them rather than closing them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using BackEnd;
using CommonModule;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Themes;



namespace GenericGUI
{
    /// <summary>
    /// Makes a bound element visible only while the bound value is null. Null gives Visible, and
    /// any other value gives Collapsed, so the element takes no space.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only; writing back to the source is not supported.
            throw new NotSupportedException();
        }
    }

    public partial class Shell : Window
    {
        /// <summary>
        /// Static and shared by every Shell; its Ctrl+E shortcut is added in the constructor.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// These are created once per process. EngineeringWindow_Closing hides the window instead
        /// of letting it close, so the same window can be shown again.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView()
        {
            DataContext = EngineeringSettingsModel.engineeringSettingsModel
        };
        public static Window EngineeringWindow = new Window
        {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 400,
            Height = 520,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
            Topmost = false
        };

        public static IQS625.AboutView AboutUC = new IQS625.AboutView();
        /// <summary>
        /// Fixed size with no resizing; AboutWindow_Closing hides it instead of closing it, so the
        /// static instance stays usable.
        /// </summary>
        public static Window AboutWindow = new Window
        {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
            ResizeMode = System.Windows.ResizeMode.NoResize
        };

        public Shell()
        {
            this.InitializeComponent();
            // Gives the shared static command its Ctrl+E shortcut.
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
            // Other code can trigger a layout build by publishing on this aggregator. StartGUI
            // then relies on CurrentIC.ICDocument already being set.
            CommonModule.EventAg.CreateGUIEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(new Action(this.StartGUI));
        }


        /// <summary>
        /// Toggles engineering mode. Turning it on also turns on advanced mode and shows the menu
        /// item. Turning it off leaves advanced mode unchanged and hides the item; Hidden keeps its
        /// space in the menu.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering)
            {
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsAdvanced = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = true;
            }
            else
            {
                EngineeringSettingsMenuItem.Visibility = Visibility.Hidden;
                TreeSettingsModule.TreeSettingsModel.treeModel.IsEngineering = false;
            }
        }
        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The device name is fixed here, so the device-specific branch of SetupGUI runs, not
            // the generic picker.
            this.SetupGUI("IQS269A");
        }

        /// <summary>
        /// Builds the shell for one device. Everything except "Generic Software" and "PXSxTWS"
        /// loads "&lt;AppData&gt;\Obvevo\&lt;DeviceName&gt;\&lt;DeviceName&gt;_GUI.xml" and then
        /// calls StartGUI; a missing file throws from Load.
        /// </summary>
        public void SetupGUI(String DeviceName)
        {
            // Generic mode keeps the startup view so the user can pick from the combo filled by
            // ShowAvailableXML. StartGUI runs later, from StartGUIButton_Click.
            if (DeviceName == "Generic Software")
            {
                this.MainWindow.Title = "Obvevo Generic Software V" + Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor + "." + Assembly.GetExecutingAssembly().GetName().Version.Build;
                this.ShowAvailableXML();
                DownloadDatasheetMenuItem.Visibility = Visibility.Hidden;
            }
            else
            {
                // Non-generic devices skip the picker, so the startup view is taken out of the
                // grid.
                MainShellGrid.Children.Remove(StartupView);
                this.MainWindow.Title = "Obvevo " + DeviceName + " V" + Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor + "." + Assembly.GetExecutingAssembly().GetName().Version.Build;
                ChooseAnotherICMenuOption.Visibility = Visibility.Hidden;
                // The folder path ends in a backslash, so file names can be appended directly. The
                // device XML is read from this folder and Layout.xml is written to it.
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\" + DeviceName + "\\";
                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
                // This name shows its own selection control instead of a docking layout. It
                // returns without loading an XML or calling StartGUI.
                if (DeviceName == "PXSxTWS")
                {
                    this.ProductName.Text = "PXSxTWS";
                    JalviNia.PXSxTWSGUISelection PXSxTWSGUISelectionControl = new JalviNia.PXSxTWSGUISelection();
                    ICModel.CurrentIC.DeviceName = "PXSxTWS";
                    MainShellGrid.Children.Add(PXSxTWSGUISelectionControl);
                    return;
                }
                else
                {
                    // Only these names make extra menu items visible; for other names those items
                    // keep their current visibility.
                    if (DeviceName == "IQS223")
                    {
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                    }
                    else if (DeviceName == "IQS630")
                    {
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                    }
                    else if (DeviceName == "IQS626")
                    {
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                    }
                    else if (DeviceName == "IQS269A")
                    {
                        DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                        VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                        ResetLayoutMenuItem.Visibility = Visibility.Visible;
                    }
                    XmlDocument ICDoc = new XmlDocument();
                    // DeviceName must be set before Load, because the file name is built from it.
                    // ICDocument must be set before StartGUI, which reads /IC/DockingManager from
                    // it.
                    ICModel.CurrentIC.DeviceName = DeviceName;
                    ICDoc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                    ICModel.CurrentIC.ICDocument = ICDoc;
                    this.StartGUI();
                }
            }
        }

        /// <summary>
        /// Fills the combo with the bare file name of every top-level file in the generic folder
        /// that ends in _GUI.xml; for example, a full path ending in \ABC_GUI.xml adds ABC_GUI.xml.
        /// StartGUIButton_Click strips the suffix later. Directory.GetFiles throws if the folder
        /// does not exist.
        /// </summary>
        public void ShowAvailableXML()
        {
            ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";
            ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
            string[] fileArray = Directory.GetFiles(ICModel.CurrentIC.XMLDataPath);
            foreach (var file in fileArray)
            {
                if (file.EndsWith("_GUI.xml"))
                {
                    string[] words = file.Split('\\');
                    ComboBoxItem deviceItem = new ComboBoxItem();
                    deviceItem.Content = words[words.Count() - 1];
                    DeviceCombo.Items.Add(deviceItem);
                }
            }
        }

        /// <summary>
        /// Restores the layout that StartGUI saved, which undoes any panes the user has moved, then
        /// re-reads the tree settings if the device is streaming. Layout.xml must already exist in
        /// XMLDataPath, or the StreamReader throws.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            String DefaultPath = ICModel.CurrentIC.XMLDataPath + "Layout.xml";
            // ContentId values written by StartGUI let the serializer match saved entries to the
            // current anchorables.
            XmlLayoutSerializer layoutSerializer2 = new XmlLayoutSerializer(this.DockingManager);
            using (var sr = new StreamReader(DefaultPath))
            {
                layoutSerializer2.Deserialize(sr);
            }
            if (ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Opens the datasheet for the current device in the system's default handler; device names
        /// without a case do nothing.
        /// </summary>
        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch (ICModel.CurrentIC.DeviceName)
            {
                case "IQS269A":
                    Process.Start("https://www.sensorvendor.example/images/stories/pdf/iqs269_overview.pdf");
                    break;
                case "IQS626":
                    Process.Start("https://www.sensorvendor.example/images/stories/pdf/iqs626_datasheet.pdf");
                    break;
                case "IQS223":
                    Process.Start("https://www.sensorvendor.example/images/stories/pdf/iqs223_datasheet.pdf");
                    break;
            }
        }

        /// <summary>
        /// Opens the product page for the current device; device names without a case do nothing.
        /// </summary>
        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch (ICModel.CurrentIC.DeviceName)
            {
                case "IQS269A":
                    Process.Start("https://www.sensorvendor.example/product/iqs269/");
                    break;
                case "IQS626":
                    Process.Start("https://www.sensorvendor.example/product/iqs626/");
                    break;
                case "IQS223":
                    Process.Start("https://www.sensorvendor.example/product/iqs223/");
                    break;
            }
        }

        /// <summary>
        /// A new manager is created on each StartGUI call; before the first call this is null.
        /// </summary>
        private DockingManager DockingManager { get; set; }
        /// <summary>
        /// Needs a combo selection; DeviceCombo_SelectionChanged enables this button once an item
        /// is chosen.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            char[] charsP = "_GUI.xml".ToCharArray();
            // RemoveGUISuffix strips the suffix as a whole string, so "ABC_GUI.xml" gives "ABC"
            // and "IQSxml_GUI.xml" gives "IQSxml". The same applies in LoadXMLButton_Click.
            ICModel.CurrentIC.DeviceName = RemoveGUISuffix(((ComboBoxItem)DeviceCombo.SelectedItem).Content.ToString(), charsP);//Removes _GUI from the name
            this.ProductName.Text = ICModel.CurrentIC.DeviceName;
            XmlDocument ICDoc = new XmlDocument();
            // The file is reopened from the folder that ShowAvailableXML scanned, by appending the
            // suffix back onto the stripped name.
            ICDoc.Load(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = ICDoc;
            this.StartGUI();
        }

        /// <summary>
        /// Each child of /IC/DockingManager becomes a vertical column, and each grandchild becomes
        /// a pane inside that column. A Content of GraphRegion gives a pane with BARS and SCOPE
        /// tabs. Any other Content gives one anchorable whose ContentControl is registered as a
        /// Prism region with that name, so modules can place views into it by name.
        /// </summary>
        public async void StartGUI()
        {
            //Sets up device name, read from XML
            ProductName.Text = ICModel.CurrentIC.DeviceName;//Sets the Product name
            // For these two names, the back-to-selection option, which restarts the application,
            // and reset layout become visible.
            if (ProductName.Text == "PXS2TWS" || ProductName.Text == "PXS3TWS")
            {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }
            this.DockingManager = new DockingManager();
            DockingManager.Theme = new CustomMetroTheme();
            XmlNode Tem = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");//Gets the default docking manager view
            // If the node is missing, no layout is added to the grid, but the event publish,
            // engineering settings and layout save below still run.
            if (Tem != null)
            {
                //Sets up the general layout
                LayoutPanel vertical = new LayoutPanel() { };
                foreach (XmlNode nodeTemp in Tem.ChildNodes)
                {
                    // Width is parsed with the invariant culture, so "1.5" reads as 1.5 under any
                    // system locale. As star units, columns with Width 1 and 3 get one quarter and
                    // three quarters of the space. A node without a Width attribute throws a
                    // NullReferenceException.
                    LayoutAnchorablePaneGroup vertical_Stack = new LayoutAnchorablePaneGroup()
                    {
                        DockWidth = new GridLength(Double.Parse(nodeTemp.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star),
                        Orientation = System.Windows.Controls.Orientation.Vertical,
                    };
                    foreach (XmlNode Child in nodeTemp.ChildNodes)
                    {
                        // Height is parsed the same way; the star values share the height among
                        // the panes of one column.
                        LayoutAnchorablePane pane = new LayoutAnchorablePane()
                        {
                            DockHeight = new GridLength(Double.Parse(Child.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
                        };
                        // The comparison is ordinal and case-sensitive; every child needs a
                        // Content attribute.
                        if (Child.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            //Sets up the graph layout
                            LayoutAnchorable bar = new LayoutAnchorable()
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl BarContent = new ContentControl() { };

                            LayoutAnchorable scope = new LayoutAnchorable()
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl ScopeContent = new ContentControl() { };

                            // RegionName must match the names that modules inject views into.
                            // ContentId is what the layout serializer uses to match these
                            // anchorables when Layout.xml is loaded again.
                            BarContent.Name = "BarRegion";
                            BarContent.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "BarRegion");
                            ScopeContent.Name = "ScopeRegion";
                            ScopeContent.SetValue(Prism.Regions.RegionManager.RegionNameProperty, "ScopeRegion");

                            bar.Content = BarContent;
                            bar.ContentId = "BarRegion";
                            scope.Content = ScopeContent;
                            scope.ContentId = "ScopeRegion";

                            pane.Children.Add(bar);
                            pane.Children.Add(scope);
                            vertical_Stack.Children.Add(pane);
                        }
                        else
                        {
                            //Sets up a general dockable element
                            LayoutAnchorable ele = new LayoutAnchorable() { CanAutoHide = false, CanHide = false, CanClose = false };
                            // Name and region name both come from Content, so that value must also
                            // be a valid WPF element name.
                            ContentControl content = new ContentControl()
                            {
                                Name = Child.Attributes["Content"].InnerText
                            };
                            content.SetValue(Prism.Regions.RegionManager.RegionNameProperty, Child.Attributes["Content"].InnerText);

                            ele.Content = content;
                            ele.ContentId = Child.Attributes["Content"].InnerText;
                            pane.Children.Add(ele);
                            vertical_Stack.Children.Add(pane);
                        }
                    }
                    vertical.Children.Add(vertical_Stack);
                }
                // The columns sit side by side in the root panel, which keeps its default
                // horizontal orientation.
                var root = new LayoutRoot() { RootPanel = vertical };
                this.DockingManager.Layout = root;
                this.MainShellGrid.Children.Add(DockingManager);
            }

            // Published after the regions above are created.
            CommonModule.EventAg.TreeEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Publish();
            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            //Save the layout
            XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(this.DockingManager);
            using (var sw = new StreamWriter(ICModel.CurrentIC.XMLDataPath + "Layout.xml"))
            {
                layoutSerializer.Serialize(sw);
            }
        }


        /// <summary>
        /// Starts a fresh instance of this executable and shuts down the current one, so the new
        /// instance runs its own startup from the beginning.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Stops streaming and powers off device 1 only when it exists and the back end reports a
        /// connection. Shutdown then ends the whole application, including the hidden static
        /// windows.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var myDevice = DeviceDictionary.GetDevDict(1);
            if (myDevice != null)
            {
                if (BackEnd.BackEnd.Instance.CTConnected)
                {
                    myDevice.StopStreaming();
                    myDevice.PowerOff();
                }
            }
            System.Windows.Application.Current.Shutdown();
        }



        /// <summary>
        /// Any selection enables the start button; index -1 (no selection) leaves the button as it
        /// is.
        /// </summary>
        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeviceCombo.SelectedIndex != -1)
            {
                StartGUIButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows the shared static window; Activate brings it to the front if it is already open.
        /// </summary>
        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EngineeringWindow.Closing += new CancelEventHandler(this.EngineeringWindow_Closing);
            EngineeringWindow.Show();
            EngineeringWindow.Activate();
        }

        /// <summary>
        /// Cancels the close and hides the window instead, because a closed WPF window cannot be
        /// shown again and this window is static.
        /// </summary>
        private void EngineeringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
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
            // Shown without activation; closing it only hides it, so the static window can be
            // shown again.
            AboutWindow.Closing += new CancelEventHandler(this.AboutWindow_Closing);
            AboutWindow.Show();
        }

        /// <summary>
        /// Takes the device name from the chosen file name with the suffix removed, but reads the
        /// document from the chosen path itself. The dialog starts in the Resources folder under
        /// the user's Documents folder.
        /// </summary>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {
            String FilePath = null;
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Filter = "XML Files (*.xml)|*.xml";
            fileDialog.FilterIndex = 1;

            string userDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            fileDialog.InitialDirectory = userDocuments + "\\Obvevo\\Resources";//Change the initial folder to be the Obvevo resources folder within the user's Documents folder

            var result = fileDialog.ShowDialog();
            //If the dialog is positively closed, get the file path
            if (result == true)
            {
                FilePath = fileDialog.FileName;
            }

            // Cancelling the dialog leaves FilePath null, so nothing is loaded.
            if (FilePath != null)
            {
                String[] words = FilePath.Split('\\');
                String Name = words[words.Count() - 1];
                char[] charsP = "_GUI.xml".ToCharArray();
                string DeviceName = RemoveGUISuffix(Name, charsP);
                ICModel.CurrentIC.DeviceName = DeviceName;
                this.ProductName.Text = ICModel.CurrentIC.DeviceName;
                XmlDocument ICDoc = new XmlDocument();
                ICDoc.Load(FilePath);
                ICModel.CurrentIC.ICDocument = ICDoc;
                this.StartGUI();
            }
        }

        /// <summary>
        /// Removes the exact suffix when it is present. Otherwise TrimEnd removes any trailing run
        /// of characters found in the suffix; for example, "Layout.xml" gives "Layout".
        /// </summary>
        private static string RemoveGUISuffix(string name, char[] suffix)
        {
            string s = new string(suffix);
            if (name.EndsWith(s, StringComparison.Ordinal))
            {
                return name.Substring(0, name.Length - s.Length);
            }
            return name.TrimEnd(suffix);
        }

        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {

        }

        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the application the same way as ChooseAnotherICMenuOption_Click.
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }
    }
}
