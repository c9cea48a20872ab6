/*
 * Hosts the startup view and, once a device name is fixed, replaces it with a docking layout built
 * from that device's XML file, in which each pane holds a Prism region named by the XML.
 * MainShellGrid_Loaded and StartGUIButton_Click both build this layout by the same steps: load the
 * file, turn DockingManager pane groups and panes into AvalonDock objects, add the manager to the
 * grid, publish the tree event, then save the fresh layout to Layout.xml. ResetLayout_Click
 * reloads that saved layout, so it relies on one of those two handlers having run first. Ctrl+E
 * shows or hides the engineering controls here and in three other modules through their static
 * models. Closing the window stops streaming, powers off the connected device and shuts the
 * application down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;
using CommonModule;
using Prism.Unity;
using Prism.Modularity;
using BackEnd;
using Prism.Regions;
using System.Xml;
using System.IO;
using System.Diagnostics;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Themes;
using System.Xml.Serialization;
using Prism.Events;
using Prism.Commands;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// A new instance is created each time a layout is built. ResetLayout_Click deserializes
        /// into whichever instance is current. If the XML has no DockingManager node, the instance
        /// is still created but never added to the grid.
        /// </summary>
        private DockingManager DockingManager { get; set; }
        /// <summary>
        /// The command gets its Ctrl+E gesture in the constructor. Being static, it is shared by
        /// every Shell.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();
        /// <summary>
        /// The view is bound to the single static settings model, so edits made in this window go
        /// straight into that shared instance.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView() { DataContext = EngineeringSettingsModel.engineeringSettingsModel };
        /// <summary>
        /// Created once for the whole application. Its Closing handler cancels the close and hides
        /// the window, so this same instance can be shown again.
        /// </summary>
        public static Window EngineeringWindow = new Window { Title = "Engineering Settings", Content = EngineeringUC, Width = 400, Height = 400, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        public static IQS625.AboutView AboutUC = new IQS625.AboutView();
        /// <summary>
        /// Fixed-size and not resizable. Like the engineering window, it is hidden on close rather
        /// than closed.
        /// </summary>
        public static Window AboutWindow = new Window { Title = "About", Content = AboutUC, Width = 600, Height = 350, WindowStartupLocation = WindowStartupLocation.CenterScreen, ResizeMode = ResizeMode.NoResize };
        public Shell()
        {
            InitializeComponent();
            // Attaches Ctrl+E to the static command.
            EngineeringSettingsCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
        }
        /// <summary>
        /// Ctrl+E toggles the engineering options. Showing them also enables Start so a custom name
        /// can be used without a selection, and hiding them enables Start only if a device is selected.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The custom text block's visibility serves as the on/off state of engineering mode.
            // Every other engineering control is set to match it.
            if (CustomTextBlock.Visibility == Visibility.Collapsed)
            {
                CustomTextBlock.Visibility = Visibility.Visible;
                CustomTextBox.Visibility = Visibility.Visible;
                // These static models belong to other modules. Setting their EditButtonVisibility
                // here shows or hides the edit buttons in those modules' views.
                TreeSettingsModule.TreeSettingsModel.treeModel.EditButtonVisibility = Visibility.Visible;
                EventsModule.EventsModel.eventsModel.EditButtonVisibility = Visibility.Visible;
                ButtonsModule.ButtonsModel.buttonsModel.EditButtonVisibility = Visibility.Visible;
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;
                StartGUIButton.IsEnabled = true;
            }
            else
            {
                CustomTextBlock.Visibility = Visibility.Collapsed;
                CustomTextBox.Visibility = Visibility.Collapsed;
                TreeSettingsModule.TreeSettingsModel.treeModel.EditButtonVisibility = Visibility.Collapsed;
                EventsModule.EventsModel.eventsModel.EditButtonVisibility = Visibility.Collapsed;
                ButtonsModule.ButtonsModel.buttonsModel.EditButtonVisibility = Visibility.Collapsed;
                EngineeringSettingsMenuItem.Visibility = Visibility.Collapsed;
                // When leaving engineering mode, Start stays usable only if the combo still holds
                // a selection.
                StartGUIButton.IsEnabled = DeviceCombo.SelectedValue != null;
            }
        }


        private void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets a fixed device name, replacing any earlier one. The XML file name and the
            // window text below are both built from it.
            ICModel.CurrentIC.DeviceName = "IQS223";

            MainWindow.Title = "Obvevo " + ICModel.CurrentIC.DeviceName + " V" + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();

            ProductName.Text = ICModel.CurrentIC.DeviceName;

            XmlDocument doc = new XmlDocument();
            // The path is the application base directory, then "/lib/", then the device name, then
            // "_GUI.xml". Load throws if the file is missing or malformed, before any layout is
            // built.
            doc.Load(AppDomain.CurrentDomain.BaseDirectory + "/lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            ICModel.CurrentIC.ICDocument = doc;
            // The startup view leaves the grid so the docking manager can take its place.
            MainShellGrid.Children.Remove(StartupView);
            DockingManager = new DockingManager();
            DockingManager.Theme = new MetroTheme();

            // Expected shape: DockingManager's children are pane groups, each with a Width
            // attribute. Their children are panes, each with Height and Content attributes.
            XmlNode dockingManagerNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");
            if (dockingManagerNode != null)
            {
                LayoutPanel tempLayoutPanel = new LayoutPanel();
                foreach (XmlNode paneGroup in dockingManagerNode.ChildNodes)
                {
                    LayoutAnchorablePaneGroup tempPaneGroup = new LayoutAnchorablePaneGroup();
                    foreach (XmlNode pane in paneGroup.ChildNodes)
                    {
                        LayoutAnchorablePane tempPane = new LayoutAnchorablePane();
                        // Parsed with the invariant culture, so "0.5" reads the same on
                        // comma-decimal systems. The value is a star weight among sibling panes:
                        // heights 1 and 3 give 25% and 75%. A missing Height attribute makes the
                        // indexer return null and this line throw.
                        tempPane.DockHeight = new GridLength(Convert.ToDouble(pane.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);

                        // A "GraphRegion" pane becomes one pane with two tabs, Bar Chart and
                        // Scope. Each tab is its own region.
                        if (pane.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            LayoutAnchorable tempBarAnchorable = new LayoutAnchorable();
                            tempBarAnchorable.Title = "Bar Chart";
                            ContentControl tempBarRegion = new ContentControl();

                            LayoutAnchorable tempScopeAnchorable = new LayoutAnchorable();
                            tempScopeAnchorable.Title = "Scope";
                            ContentControl tempScopeRegion = new ContentControl();

                            tempBarRegion.Name = "BarRegion";
                            // RegionNameProperty registers the ContentControl as a Prism region,
                            // so views can be injected into it by this name.
                            tempBarRegion.SetValue(RegionManager.RegionNameProperty, "BarRegion");
                            tempScopeRegion.Name = "ScopeRegion";
                            tempScopeRegion.SetValue(RegionManager.RegionNameProperty, "ScopeRegion");

                            tempBarAnchorable.Content = tempBarRegion;
                            // ContentId is the key the layout serializer writes and matches
                            // anchorables by when restoring a layout. It is kept equal to the
                            // region name.
                            tempBarAnchorable.ContentId = "BarRegion";
                            tempScopeAnchorable.Content = tempScopeRegion;
                            tempScopeAnchorable.ContentId = "ScopeRegion";

                            tempPane.Children.Add(tempBarAnchorable);
                            tempPane.Children.Add(tempScopeAnchorable);

                            tempPaneGroup.Children.Add(tempPane);
                        }
                        else
                        {
                            // Create LayoutAnchorable
                            LayoutAnchorable tempAnchorable = new LayoutAnchorable();


                            // Create ContentControl to be the content of the LayoutAnchorable
                            ContentControl tempRegion = new ContentControl();

                            // Resolve the area name from exported module
                            tempRegion.Name = pane.Attributes["Content"].InnerText;

                            // Assign the name of region to target region manager
                            tempRegion.SetValue(RegionManager.RegionNameProperty, pane.Attributes["Content"].InnerText);


                            // Assign the ContentControl to LayoutAnchorable
                            tempAnchorable.Content = tempRegion;
                            // Any other Content value becomes a single untitled anchorable. Its
                            // region name and its ContentId are both taken from that value.
                            tempAnchorable.ContentId = pane.Attributes["Content"].InnerText;

                            // Add LayoutAnchorable to add LayoutAnchorablePane
                            tempPane.Children.Add(tempAnchorable);

                            // Add this pane to the paneGroup
                            tempPaneGroup.Children.Add(tempPane);
                        }
                    }
                    // Width is a star weight across pane groups: widths 2 and 1 give two thirds
                    // and one third of the panel.
                    tempPaneGroup.DockWidth = new GridLength(Convert.ToDouble(paneGroup.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
                    // Vertical orientation stacks a group's panes from top to bottom, which is why
                    // each pane's Height sets its share.
                    tempPaneGroup.Orientation = System.Windows.Controls.Orientation.Vertical;

                    //Add the paneGroup to the Layout Panel

                    tempLayoutPanel.Children.Add(tempPaneGroup);
                }

                // The panel becomes the root of a new layout, replacing whatever layout the new
                // manager started with.
                LayoutRoot layout = new LayoutRoot { RootPanel = tempLayoutPanel };
                DockingManager.Layout = layout;
                MainShellGrid.Children.Add(DockingManager);
            }
            // Raised with no payload, after the docking manager and its regions are in the grid.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();

            var layoutSerializer = new XmlLayoutSerializer(DockingManager);

            // The Personal folder is the user's Documents folder. The snapshot lives there under a
            // fixed subfolder.
            string resourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources\\";
            // CreateDirectory does nothing if the folder already exists, so this is safe on every
            // start.
            Directory.CreateDirectory(resourcePath);

            // StreamWriter overwrites any earlier Layout.xml, so the file always holds the layout
            // as first built in this session. Later changes made by dragging panes are not saved.
            using (var stream = new StreamWriter(resourcePath + "Layout.xml"))
            {
                layoutSerializer.Serialize(stream);
            }
        }

        /// <summary>
        /// Puts panes back to the layout saved when the layout was built. StreamReader throws if
        /// Layout.xml does not exist yet.
        /// </summary>
        private void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            string resourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources\\";
            var layoutSerializer = new XmlLayoutSerializer(DockingManager);

            string resetLayoutPath = resourcePath + "Layout.xml";

            using (var stream = new StreamReader(resetLayoutPath))
            {
                layoutSerializer.Deserialize(stream);
            }
        }

        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // will always be the same so no xml necessary
            System.Diagnostics.Process.Start("http://www.vendor.example");
        }

        /// <summary>
        /// Two paths set the device name. Without engineering mode, it comes from the combo. In
        /// engineering mode, it comes from the custom text box, and a device file is created from a
        /// template if none exists.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            if (CustomTextBox.Visibility == Visibility.Collapsed)
            {
                // Assumes the combo has a selection. Start is only enabled outside engineering
                // mode once one is made.
                ICModel.CurrentIC.DeviceName = DeviceCombo.SelectedValue.ToString();
                // Move the current IC to the top of the list
                XmlNode treeNode = ICModel.CurrentIC.GeneralDocument.SelectSingleNode("/GUI");
                // The list is comma separated. For example, "A,B,C" with B chosen is rebuilt as
                // "B,A,C". In this branch the change is made only to the in-memory document.
                List<string> temp = treeNode.Attributes["ListOfSupportedICs"].Value.Split(new char[] { ',' }).ToList();
                // List.Remove drops only the first match. A name not in the list leaves it
                // unchanged, and the name is still placed at the front.
                temp.Remove(ICModel.CurrentIC.DeviceName);
                string newValue = ICModel.CurrentIC.DeviceName;
                foreach (string ICs in temp)
                {
                    newValue = newValue + "," + ICs;
                }
                treeNode.Attributes["ListOfSupportedICs"].Value = newValue;
            }
            else
            {
                // In engineering mode, the typed name is used as is, with no check against the
                // supported list.
                ICModel.CurrentIC.DeviceName = CustomTextBox.Text;
                // Update the XML and resave the XML into the lib
                ICModel.CurrentIC.GeneralDocument.SelectSingleNode("/GUI").Attributes["LastCustomIC"].Value = CustomTextBox.Text;
                // The General.xml path resolves against the working directory; the device file
                // paths below use the application base directory, as the load below does.
                ICModel.CurrentIC.GeneralDocument.Save(@"lib/General.xml");

                // If XML doesn't exist make new clean XML
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "/lib/" + CommonModule.ICModel.CurrentIC.DeviceName + "_GUI.xml"))
                {
                    // Make a document
                    XmlDocument doc = new XmlDocument();

                    // Make a new root and append to document
                    XmlElement root = doc.CreateElement("IC");
                    // Builds a new device file with an IC root, the same root that the loads below
                    // query.
                    doc.AppendChild(root);

                    // Make a clean document
                    XmlDocument tempDoc = new XmlDocument();
                    // The template sits in the application base directory, not in lib.
                    tempDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "/CUSTOMCLEAN_GUI.xml");

                    // These four sections are copied from the template. If any is missing,
                    // SelectSingleNode returns null and the ImportNode below throws.
                    XmlNode tempDockingManager = tempDoc.SelectSingleNode("/IC/DockingManager");
                    XmlNode tempCTSettings = tempDoc.SelectSingleNode("/IC/CTSettings");
                    XmlNode tempStreaming = tempDoc.SelectSingleNode("/IC/Streaming");
                    XmlNode tempModules = tempDoc.SelectSingleNode("/IC/Modules");
                    // ImportNode with deep set to true copies each template node and all its
                    // children into doc. Nodes owned by another document cannot be appended
                    // directly.
                    XmlNode dockingManager = doc.SelectSingleNode(@"/IC").OwnerDocument.ImportNode(tempDockingManager, true);
                    XmlNode CTSettings = doc.SelectSingleNode(@"/IC").OwnerDocument.ImportNode(tempCTSettings, true);
                    XmlNode Streaming = doc.SelectSingleNode(@"/IC").OwnerDocument.ImportNode(tempStreaming, true);
                    XmlNode Modules = doc.SelectSingleNode(@"/IC").OwnerDocument.ImportNode(tempModules, true);
                    doc.SelectSingleNode(@"/IC").AppendChild(dockingManager);
                    doc.SelectSingleNode(@"/IC").AppendChild(CTSettings);
                    doc.SelectSingleNode(@"/IC").AppendChild(Streaming);
                    doc.SelectSingleNode(@"/IC").AppendChild(Modules);
                    // Saved under the same base-directory path the common load below uses. An
                    // existing file for this name is never replaced.
                    doc.Save(AppDomain.CurrentDomain.BaseDirectory + "/lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");
                }
            }
            // From here on, both paths share the same steps as the loaded handler, using the
            // chosen device name.
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            XmlDocument doc2 = new XmlDocument();
            // Throws if the named file is absent. In the combo path, nothing here creates it.
            doc2.Load(AppDomain.CurrentDomain.BaseDirectory + "/lib/" + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            ICModel.CurrentIC.ICDocument = doc2;
            // Removes the startup view so the docking manager replaces it.
            MainShellGrid.Children.Remove(StartupView);
            DockingManager = new DockingManager();
            DockingManager.Theme = new MetroTheme();

            // Same XML shape as in the loaded handler: pane groups with Width, panes with Height
            // and Content.
            XmlNode dockingManagerNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager");
            if (dockingManagerNode != null)
            {
                LayoutPanel tempLayoutPanel = new LayoutPanel();
                foreach (XmlNode paneGroup in dockingManagerNode.ChildNodes)
                {
                    LayoutAnchorablePaneGroup tempPaneGroup = new LayoutAnchorablePaneGroup();
                    foreach (XmlNode pane in paneGroup.ChildNodes)
                    {
                        LayoutAnchorablePane tempPane = new LayoutAnchorablePane();
                        // Invariant-culture star weight. A missing attribute throws here, as in
                        // the loaded handler.
                        tempPane.DockHeight = new GridLength(Convert.ToDouble(pane.Attributes["Height"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);

                        // The graph pane again becomes Bar Chart and Scope tabs with their own
                        // regions.
                        if (pane.Attributes["Content"].InnerText == "GraphRegion")
                        {
                            LayoutAnchorable tempBarAnchorable = new LayoutAnchorable();
                            tempBarAnchorable.Title = "Bar Chart";
                            ContentControl tempBarRegion = new ContentControl();

                            LayoutAnchorable tempScopeAnchorable = new LayoutAnchorable();
                            tempScopeAnchorable.Title = "Scope";
                            ContentControl tempScopeRegion = new ContentControl();

                            tempBarRegion.Name = "BarRegion";
                            tempBarRegion.SetValue(RegionManager.RegionNameProperty, "BarRegion");
                            tempScopeRegion.Name = "ScopeRegion";
                            tempScopeRegion.SetValue(RegionManager.RegionNameProperty, "ScopeRegion");

                            tempBarAnchorable.Content = tempBarRegion;
                            tempBarAnchorable.ContentId = "BarRegion";
                            tempScopeAnchorable.Content = tempScopeRegion;
                            tempScopeAnchorable.ContentId = "ScopeRegion";

                            tempPane.Children.Add(tempBarAnchorable);
                            tempPane.Children.Add(tempScopeAnchorable);

                            tempPaneGroup.Children.Add(tempPane);
                        }
                        else
                        {
                            // Create LayoutAnchorable
                            LayoutAnchorable tempAnchorable = new LayoutAnchorable();


                            // Create ContentControl to be the content of the LayoutAnchorable
                            ContentControl tempRegion = new ContentControl();

                            // Resolve the area name from exported module
                            tempRegion.Name = pane.Attributes["Content"].InnerText;

                            // Assign the name of region to target region manager
                            tempRegion.SetValue(RegionManager.RegionNameProperty, pane.Attributes["Content"].InnerText);


                            // Assign the ContentControl to LayoutAnchorable
                            tempAnchorable.Content = tempRegion;
                            // ContentId equals the region name so a saved layout can be matched
                            // back to this anchorable.
                            tempAnchorable.ContentId = pane.Attributes["Content"].InnerText;

                            // Add LayoutAnchorable to add LayoutAnchorablePane
                            tempPane.Children.Add(tempAnchorable);

                            // Add this pane to the paneGroup
                            tempPaneGroup.Children.Add(tempPane);
                        }
                    }
                    // Star weight for the group's width across the panel.
                    tempPaneGroup.DockWidth = new GridLength(Convert.ToDouble(paneGroup.Attributes["Width"].InnerText, System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
                    tempPaneGroup.Orientation = System.Windows.Controls.Orientation.Vertical;

                    //Add the paneGroup to the Layout Panel

                    tempLayoutPanel.Children.Add(tempPaneGroup);
                }

                LayoutRoot layout = new LayoutRoot { RootPanel = tempLayoutPanel };
                DockingManager.Layout = layout;
                // Only now do the regions enter the visual tree.
                MainShellGrid.Children.Add(DockingManager);

            }
            // Raised after the new layout is in the grid, as in the loaded handler.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();

            var layoutSerializer = new XmlLayoutSerializer(DockingManager);

            string resourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\Obvevo\\Resources\\";
            Directory.CreateDirectory(resourcePath);

            // Overwrites the snapshot with this device's freshly built layout. Reset will return
            // to this layout.
            using (var stream = new StreamWriter(resourcePath + "Layout.xml"))
            {
                layoutSerializer.Serialize(stream);
            }
        }

        /// <summary>
        /// Starts a new process of the same executable, then shuts this one down, so a fresh
        /// startup view appears in a new window.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // Restart the application
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the device with key 1 is handled. Streaming is stopped before power-off, and
            // only when both the device entry exists and the back end reports a connection.
            BackEnd.DeviceWrapper dev = BackEnd.DeviceDictionary.GetDevDict(1);
            if (dev != null && BackEnd.BackEnd.Instance.CTConnected)
            {
                dev.StopStreaming();
                dev.PowerOff();
            }

            // An explicit shutdown is needed because the engineering and About windows are only
            // ever hidden. Under WPF's default OnLastWindowClose mode, a hidden but unclosed
            // window keeps the application running.
            System.Windows.Application.Current.Shutdown();
        }

        private void DeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means the selection was cleared. That case leaves the button as it
            // was rather than disabling it.
            if (DeviceCombo.SelectedIndex != -1)
            {
                StartGUIButton.IsEnabled = true;
            }
        }

        private void EngineeringSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The Closing handler turns a close into a hide, so the shared static window survives.
            EngineeringWindow.Closing += EngineeringWindow_Closing;
            EngineeringWindow.Show();
        }

        private void EngineeringWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A WPF window that has been closed cannot be shown again; Show would throw
            // InvalidOperationException. Cancelling and hiding keeps the static instance reusable.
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
            // As with the engineering window, closing is turned into hiding so the static instance
            // can be reopened.
            AboutWindow.Closing += AboutWindow_Closing;
            AboutWindow.Show();
        }
    }
}
