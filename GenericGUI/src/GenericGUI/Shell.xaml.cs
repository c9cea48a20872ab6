/*
 * Loads a device-description XML into ICModel.CurrentIC and turns it into the main window's user
 * interface. Files arrive from an open dialog, drag and drop, the recent-files dialog, a folder
 * combo or a fixed name beside the program. Each route derives DeviceName and the data paths, then
 * calls StartGUI for a single-device file, or StartGUIwithSelection when the path contains
 * "_GUIS", which builds a picker whose buttons each load one listed file. StartGUI builds an
 * AvalonDock layout of Prism region hosts from /IC/DockingManager, restores a per-device session
 * JSON, saves Layout.xml for Reset Layout and, in generic mode, updates the recent list in
 * gen.json. Engineering mode is a flag shared with other modules' singletons; toggling it shows or
 * hides tabs collected during the build. Reloading, going back to the picker and choosing another
 * device start a new process and shut this one down, and an FTP check offers to download or
 * install a newer version.
 */
using RalveVik;
using AlvoLio;
using BackEnd;
using CommonModule;
using CommonModule.XMLErrorMessages;
using CTManagerModule;
using FluentFTP;
using FluentFTP.Helpers;
using IQS625;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using TreeSettingsModule;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace GenericGUI
{
    public partial class Shell : Window
    {
        /// <summary>
        /// The anchorable most recently marked active. It is shared by
        /// Anchorable_TAB_IsActiveChanged and the SelectedContent handler set up in TrackActiveTab,
        /// so either can switch off the previous tab's module before switching on the new one. It
        /// is null until the first activation, and it is set back to null when the new selection is
        /// not a LayoutAnchorable.
        /// </summary>
        private object previousContent = null;

        /// <summary>
        /// The constructor wires input and events before any layout exists. Ctrl+E is attached to
        /// the static engineering command, and three event aggregators let other modules start the
        /// full GUI, start the product picker or flip engineering mode without holding a reference
        /// to this window. Any publisher of the start events must have filled ICModel.CurrentIC
        /// (FileName, and ICDocument for StartGUI) before publishing, because both handlers read
        /// those values immediately.
        /// </summary>
        public Shell()
        {
            InitializeComponent();
            // Adding the gesture to the static RoutedCommand makes Ctrl+E raise
            // EngineeringSettingsCommand, and the window's command binding routes that to
            // CommandBinding_Executed.
            EngineeringSettingsCommand.InputGestures.Add(
                new KeyGesture(Key.E, ModifierKeys.Control)
            );

            // StartGUI reads ICModel.CurrentIC.FileName first and turns a "_GUIS" path into a
            // picker, so a publisher of this event does not need to check the file type itself.
            EventAg.CreateGUIEventAggregator
                .GetEvent<PubSubEvent>()
                .Subscribe(StartGUI);
            EventAg.CreateGUISelectionEventAggregator
                .GetEvent<PubSubEvent>()
                .Subscribe(StartGUIwithSelection);
            // The toggle is reachable both from this event and from Ctrl+E, and both paths run the
            // same method, so the effect is the same whichever path triggers it.
            EventAg.ToggleEngineeringSettingsEventAggregator
                .GetEvent<PubSubEvent>()
                .Subscribe(ToggleEngineeringSettings);
        }

        /// <summary>
        /// Each execution of the Ctrl+E command flips engineering mode once. Two presses return
        /// every visibility flag that the off branch resets to its earlier state.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleEngineeringSettings();
        }

        //Bool flag that opens/closes engineering settings.
        //Engineering settings must awlays be closed upon start of GUI.
        //Whenever user decides to open engineering settings, the relerant layoutAnchorables will become visible.
        //The reverse holds true for when the user closes engineering settings.
        //The relevant layoutAnchorables always become hidden are identified by their tag called "Engineering".
        //For that, the Engineering tag in the XML must be set on the relevant nodes.
        public void ToggleEngineeringSettings()
        {
            // The current IsEngineering value picks the branch, and each branch writes the
            // opposite value, so successive calls alternate. The on branch shows every anchorable
            // that StartGUI collected because its tab was tagged "engineering", makes the
            // engineering menu item and several module buttons visible, and then recomputes tree
            // byte values. The off branch hides the same anchorables and recomputes the
            // firmware-upgrade button from the connected tool instead of simply hiding it.
            if (!TreeSettingsModel.treeModel.IsEngineering)
            {
                // layoutAnchorables_engineering is filled only while StartGUI builds tabs. Before
                // any layout is built the list is empty, so the loop does nothing and only the
                // flags below change.
                foreach (LayoutAnchorable layoutAnchorable in layoutAnchorables_engineering)
                {
                    layoutAnchorable.IsVisible = true;
                }
                EngineeringSettingsMenuItem.Visibility = Visibility.Visible;

                //Reloadbutton is Engineering option except in Generic Software
                //For Genericsoftware, it must first be unhidden and then it becomes engineering settings
                TreeSettingsModel.treeModel.IsAdvanced = true;
                // This is the flag the next call tests, so setting it here is what sends the
                // following toggle into the else branch.
                TreeSettingsModel.treeModel.IsEngineering = true;
                TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Visible;

                TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Visible;
                if (TreeSettingsModel.treeModel.IsGenericSoftware)
                    TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Visible;

                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Visible;

                // In engineering mode the upgrade button is shown for every tool. When engineering
                // mode is switched off, the button's visibility is worked out again from the
                // firmware check rather than forced back to hidden.
                CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;

                // Custom DFU acts only for the DS200 upgrade that the upgrade window was opened for.
                if (ViewModel.Instance.UpgradeWithImage != null && DeviceDictionary.GetDevDict(1)?.TypeOfTool.ToLower() == "ds200")
                    ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Visible;

                CTManagerModel.ctManModel.HFileButtonEnabled = true;

                TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility = Visibility.Visible;

                // The ?. on ICDocument makes the whole expression null when no document is loaded,
                // which skips the loops. Otherwise each entry under each category of
                // /IC/Modules/Tree is looked up in ByteDictionary.byteDict by its Address
                // attribute, and its hex value is recalculated after the mode flags above have
                // changed.
                var treeNode = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
                if (treeNode != null)
                {
                    foreach (XmlNode categories in treeNode.ChildNodes)
                    {
                        foreach (XmlNode entry in categories.ChildNodes)
                        {
                            // An entry with no Address attribute throws a NullReferenceException,
                            // and an address missing from the dictionary throws a
                            // KeyNotFoundException. The empty catch skips only that entry, so the
                            // remaining entries are still recalculated.
                            try
                            {
                                ByteDictionary.byteDict[entry.Attributes["Address"].Value].CalculateHexValueFromProperties();
                            }
                            catch { }
                        }
                    }
                }
            }
            else
            {
                // This mirrors the on branch: the same collected anchorables are hidden, so their
                // tabs disappear from the dock layout without being removed from it.
                foreach (LayoutAnchorable layoutAnchorable in layoutAnchorables_engineering)
                {
                    layoutAnchorable.IsVisible = false;
                }

                TreeSettingsModel.treeModel.IsEngineeringVisibility = Visibility.Collapsed;
                EngineeringSettingsMenuItem.Visibility = Visibility.Collapsed;

                //Reloadbutton is Engineering option except in Generic Software
                //For Genericsoftware, it must first be unhidden and then it becomes engineering settings and lastly hidden as the opposite of the the rule above.
                TreeSettingsModel.treeModel.EngineeringButtonVisibility = Visibility.Collapsed;
                if (TreeSettingsModel.treeModel.IsGenericSoftware)
                    TreeSettingsModel.treeModel.ReloadButtonVisibility = Visibility.Collapsed;
                KeyboardModule.KeyboardModel.keyboardModel.EngineeringButtonVisibility = Visibility.Collapsed;

                // Clearing the flag here makes the next toggle take the on branch again. Unlike
                // the on branch, IsAdvanced and HFileButtonEnabled are left as they are.
                TreeSettingsModel.treeModel.IsEngineering = false;

                // The upgrade button's visibility when engineering mode ends depends on the tool
                // in device slot 1. For a tool type containing the first checked name it follows
                // STFirmwareUpgrader.IsOutOfDate(). For the second it passes the device's build
                // Gittag to IsOutOfDate_DS200. For any other tool, or with no device, the button
                // keeps whatever visibility it had, which is visible if engineering mode had shown
                // it.
                if (DeviceDictionary.GetDevDict(1) != null)
                {
                    if (DeviceDictionary.GetDevDict(1).TypeOfTool.ToLower().Contains("ct210"))
                    {
                        if (STFirmwareUpgrader.IsOutOfDate())
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                        }
                        else
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Collapsed;
                        }
                        // The custom DFU button is hidden only in this first tool-type branch. For
                        // other tools it keeps the visibility set while engineering mode was on.
                        ViewModel.Instance.CustomDFUButtonVisibility = Visibility.Collapsed;
                    }
                    else if (DeviceDictionary.GetDevDict(1).TypeOfTool.ToLower().Contains("ds200"))
                    {
                        if (STFirmwareUpgrader.IsOutOfDate_DS200(DeviceDictionary.GetDevDict(1).ds200.buildInfo.Gittag))
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Visible;
                        }
                        else
                        {
                            CTManagerModel.ctManModel.CTUpgradeButtonVisibility = Visibility.Collapsed;
                        }
                    }
                }

                {
                    // The braces only scope this one assignment; the trackpad's engineering
                    // controls are collapsed whatever tool is connected.
                    TrackpadModule.TrackpadModel.trackpadModel.EngineeringSettingsVisibility =
                        Visibility.Collapsed;
                }

                // This is the same recalculation as in the on branch, run after IsEngineering has
                // been cleared, with the same per-entry exception skipping.
                var treeNode = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode(
                    "/IC/Modules/Tree"
                );
                if (treeNode != null)
                {
                    foreach (XmlNode categories in treeNode.ChildNodes)
                    {
                        foreach (XmlNode entry in categories.ChildNodes)
                        {
                            try
                            {
                                ByteDictionary.byteDict[
                                    entry.Attributes["Address"].Value
                                ].CalculateHexValueFromProperties();
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the XMLName of each picker button, in creation order. A button named "button_N"
        /// maps to XMLFiles[N] in NewButton_Click. StartGUIwithSelection clears the list before
        /// refilling it, so the indices always match the buttons on screen.
        /// </summary>
        List<string> XMLFiles = new List<string> { };

        /// <summary>
        /// Anchorables whose tab node carries Tag="engineering". StartGUI adds them while building
        /// and hides all of them at the end of the build; ToggleEngineeringSettings shows or hides
        /// the whole list.
        /// </summary>
        public List<LayoutAnchorable> layoutAnchorables_engineering = new List<LayoutAnchorable>();


        /// <summary>
        /// A static command shared by every Shell. Its Ctrl+E gesture is added in the constructor
        /// and its execution is handled by CommandBinding_Executed.
        /// </summary>
        public static RoutedCommand EngineeringSettingsCommand = new RoutedCommand();


        /// <summary>
        /// Created once when the Shell type is initialised. Its DataContext is the shared
        /// engineering settings model, so the view shows the same object that StartGUI fills
        /// through PopulateEngineeringSettings.
        /// </summary>
        public static EngineeringSettingsView EngineeringUC = new EngineeringSettingsView()
        {
            DataContext = EngineeringSettingsModel.engineeringSettingsModel
        };
        /// <summary>
        /// A single static window for the whole process. EngineeringWindow_Closing cancels its
        /// close and hides it, so EngineeringSettingsMenuItem_Click can show the same instance
        /// again.
        /// </summary>
        public static System.Windows.Window EngineeringWindow = new System.Windows.Window
        {
            Title = "Engineering Settings",
            Content = EngineeringUC,
            Width = 500,
            Height = 520,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = false
        };

        public static AboutView AboutUC = new AboutView();

        /// <summary>
        /// Built the same way as the engineering window: one static instance that
        /// AboutWindow_Closing hides instead of closing.
        /// </summary>
        public static System.Windows.Window AboutWindow = new System.Windows.Window
        {
            Title = "About",
            Content = AboutUC,
            Width = 600,
            Height = 350,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize
        };

        /// <summary>
        /// A WPF Window that has been closed cannot be shown again; Show then throws
        /// InvalidOperationException. Cancelling the close and hiding the window keeps the static
        /// instance reusable.
        /// </summary>
        private void AboutWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            AboutWindow.Hide();
        }

        /// <summary>
        /// Shows the static About window, brings it to the front and restores it if minimised, so a
        /// click always leaves it visible and active.
        /// </summary>
        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            // Attaching the closing handler before Show makes sure the user's first close is
            // turned into a hide.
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
        /// Lets the user pick an XML file, then sets DeviceName, FileName, ICDocument, XMLDataPath
        /// and AppDataPath on ICModel.CurrentIC, starts the layout or the picker, stores the file's
        /// folder as the next starting folder, and writes GenShell to gen.json. A cancelled dialog
        /// leaves XMLFile null, and nothing after the dialog runs.
        /// </summary>
        private void LoadXMLButton_Click(object sender, RoutedEventArgs e)
        {
            String XMLFile = null;
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Set up the file dialog
            openFileDialog.Filter = "XML Files (*.xml)|*.xml";
            openFileDialog.FilterIndex = 1;

            string defaultOpenPath = Environment.GetFolderPath(
                Environment.SpecialFolder.Personal
            );

            // Directory.Exists returns false for null, so with no GenShell or no remembered folder
            // the dialog falls back to the Resources folder under the user's Documents.
            if (Directory.Exists(GenShell.shell?.LastUsedXMLLoadingFolderPath))
            {
                openFileDialog.InitialDirectory = GenShell.shell?.LastUsedXMLLoadingFolderPath;
            }
            else
            {
                //Default to the Obvevo\\Resources folder within the user's Documents
                openFileDialog.InitialDirectory = defaultOpenPath + "\\Obvevo\\Resources";
            }

            // ShowDialog returns a nullable bool. Only true, meaning a file was confirmed, sets
            // XMLFile; cancel or close leaves it null.
            if (openFileDialog.ShowDialog() == true)
            {
                XMLFile = openFileDialog.FileName;
            }

            if (XMLFile != null)
            {
                // Only the text after the last backslash is used for the device name, so folder
                // names never affect it.
                String[] Split = XMLFile.Split('\\');

                String lastWord = Split[Split.Count() - 1];

                string suffix1 = "_GUI.xml";
                string suffix2 = "_GUIS.xml";
                string suffix3 = ".xml";

                // The two specific suffixes must be tested before ".xml", since both also end in
                // ".xml". For "Chip_GUIS.xml" the first test fails (the name ends in "S.xml"), the
                // second matches and gives "Chip". "Chip.xml" also gives "Chip", and a name with
                // none of the suffixes is used whole.
                if (lastWord.EndsWith(suffix1))
                {
                    ICModel.CurrentIC.DeviceName = lastWord.Substring(
                        0,
                        lastWord.Length - suffix1.Length
                    );
                }
                else if (lastWord.EndsWith(suffix2))
                {
                    ICModel.CurrentIC.DeviceName = lastWord.Substring(
                        0,
                        lastWord.Length - suffix2.Length
                    );
                }
                else if (lastWord.EndsWith(suffix3))
                {
                    ICModel.CurrentIC.DeviceName = lastWord.Substring(
                        0,
                        lastWord.Length - suffix3.Length
                    );
                }
                else
                {
                    ICModel.CurrentIC.DeviceName = lastWord;
                }

                ProductName.Text = ICModel.CurrentIC.DeviceName;

                // The file is parsed even when it is a picker file. XmlDocument.Load throws on a
                // missing file or malformed XML, and nothing in this handler catches that.
                XmlDocument doc = new XmlDocument();

                doc.Load(XMLFile);

                ICModel.CurrentIC.FileName = XMLFile;
                ICModel.CurrentIC.ICDocument = doc;

                // XMLDataPath keeps a trailing backslash because later code appends to it
                // directly. For "D:\work\Chip_GUI.xml" it is "D:\work\", which gives
                // "D:\work\Chip_session.json" and picker image paths under the same folder.
                ICModel.CurrentIC.XMLDataPath = Path.GetDirectoryName(XMLFile) + "\\";

                // In generic mode AppDataPath is a fixed per-user folder under local application
                // data. StartGUI writes Layout.xml there and ResetLayout_Click reads it back.
                ICModel.CurrentIC.AppDataPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + "\\"
                    + "Obvevo"
                    + "\\"
                    + "Generic Software"
                    + "\\";

                // The "_GUIS" test runs on the whole path string, as it does in StartGUI. A picker
                // file goes to StartGUIwithSelection, which loads FileName itself.
                if (!XMLFile.Contains("_GUIS"))
                {
                    doc.Load(XMLFile);
                    ICModel.CurrentIC.FileName = XMLFile;
                    ICModel.CurrentIC.ICDocument = doc;
                    StartGUI();
                }
                else
                {
                    StartGUIwithSelection();
                }

                // Trimming the file name's characters from the end removes exactly the file name,
                // because every character after the last backslash is in that set and the
                // backslash itself is not. "D:\work\Chip_GUI.xml" therefore becomes "D:\work\",
                // which the next dialog opens in.
                GenShell.shell.LastUsedXMLLoadingFolderPath = ICModel.CurrentIC.FileName.TrimEnd(ICModel.CurrentIC.FileName.Split('\\')[(ICModel.CurrentIC.FileName.Split('\\').Count()) - 1].ToCharArray());

                // The whole GenShell object is written to gen.json, including the folder just
                // stored. The folder and the empty file are created first, and any IO error is
                // swallowed, so a failure to save settings never stops the device from loading.
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + "Obvevo" + "\\" + "Generic Software" + "\\gen.json";
                string json = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                try
                {
                    string directoryPath = Path.GetDirectoryName(appDataPath);
                    if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    if (!File.Exists(appDataPath))
                    {
                        // The stream returned by File.Create is disposed at once, so the file is
                        // not held open when WriteAllText opens it.
                        using (File.Create(appDataPath)) { }
                    }
                    System.IO.File.WriteAllText(appDataPath, json);
                }
                catch (Exception) { }

                ResetLayoutMenuItem.Visibility = Visibility.Visible;


            }
        }

        /// <summary>
        /// Handles files dropped on the main grid. Only the first dropped path is looked at, and
        /// only a ".xml" extension (any case) is accepted; any other drop is ignored.
        /// </summary>
        private void MainShellGrid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                // Check if the dropped file is an XML
                if (
                    Path.GetExtension(files[0])
                        .Equals(".xml", StringComparison.OrdinalIgnoreCase)
                )
                {
                    // A new process opens the file, as Reload XML does: a second start in this one
                    // would build a second layout over views that are still subscribed. Only the
                    // file name changes here, so closing saves this chip's session under its own name.
                    ICModel.CurrentIC.FileName = files[0];
                    ReloadXMLMenuOption_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Goes back to the product picker by starting a new instance of this program and shutting
        /// this one down. In generic mode the picker file is passed as the argument. Otherwise no
        /// argument is passed and the fixed-device startup finds the "_GUIS" file in its own
        /// folder. If the picker file is missing, or the start fails, only a console message is
        /// written.
        /// </summary>
        private void BackToSelectionViewMenuOption_Click(object sender, RoutedEventArgs e)
        {
            // Use the full path to the executable
            string exePath = Application.ResourceAssembly.Location;

            // Check if the selection XML exists
            if (System.IO.File.Exists(ICModel.CurrentIC.MultiXMLFileName))
            {
                // Check if IsGenericSoftware is true
                if (TreeSettingsModel.treeModel.IsGenericSoftware)
                {
                    // The path is wrapped in quotes so a path with spaces arrives as a single
                    // command-line argument.
                    string argument = "\"" + ICModel.CurrentIC.MultiXMLFileName + "\"";
                    try
                    {
                        // Start the executable with the file argument
                        Process.Start(
                            new ProcessStartInfo
                            {
                                FileName = exePath,
                                Arguments = argument,
                                UseShellExecute = false
                            }
                        );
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
                        // Start the executable without arguments
                        Process.Start(
                            new ProcessStartInfo { FileName = exePath, UseShellExecute = false }
                        );
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }
                }
            }
            else
            {
                Console.WriteLine("File not found: " + ICModel.CurrentIC.MultiXMLFileName);
            }
            // This is reached on every path, including when the picker file is missing or the new
            // process failed to start, so this instance always ends.
            Application.Current.Shutdown();
        }


        /// <summary>
        /// Renames an element by making a new element named newname, deep-copying each child into
        /// it, appending it as the last child of oldRoot's parent and removing oldRoot. oldRoot's
        /// attributes are not copied, and the new node goes to the end of its parent's children
        /// rather than oldRoot's position. oldRoot must have a parent, and newname must be a valid
        /// XML name or CreateElement throws.
        /// </summary>
        public static void renameXMLNode(XmlDocument doc, XmlNode oldRoot, string newname)
        {
            XmlNode newRoot = doc.CreateElement(newname);
            // Cloning leaves oldRoot.ChildNodes unchanged during the loop. Appending the original
            // nodes would move them out of the live collection being enumerated.
            foreach (XmlNode node in oldRoot.ChildNodes)
            {
                newRoot.AppendChild(node.CloneNode(true));
            }

            var parentNode = oldRoot.ParentNode;
            parentNode.AppendChild(newRoot);
            parentNode.RemoveChild(oldRoot);


        }

        /// <summary>
        /// Shows the validation log window, which collects the messages XMLValidator records while
        /// StartGUI checks and builds the layout, and brings it forward even when minimised.
        /// </summary>
        private void ValidationLogMenuOption_Click(object sender, RoutedEventArgs e)
        {
            XMLValidator.LogWindow.Show();
            XMLValidator.LogWindow.BringIntoView();
            XMLValidator.LogWindow.Activate();
            if (XMLValidator.LogWindow.WindowState == WindowState.Minimized)
            {
                XMLValidator.LogWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Chooses the startup route once the main grid has loaded. Without a file argument the
        /// fixed device name goes through SetupGUI. With one, generic mode is switched on and
        /// StartGUI uses the file already placed in ICModel.CurrentIC. Only in generic mode is the
        /// FTP update check then awaited.
        /// </summary>
        private async void MainShellGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ICModel.CurrentIC.IsGUIOpenedWithFile)
            {
                SetupGUI("IQS9150_IQS9151");
            }
            else
            {
                // The flag must be set before StartGUI, because StartGUI runs XML validation and
                // the gen.json recent-list update only when it is true.
                TreeSettingsModel.treeModel.IsGenericSoftware = true;
                StartGUI();
            }

            org.mariuszgromada.math.mxparser.License.iConfirmNonCommercialUse("Sample User");

            //Only if Generic Software, background check for updates on FTP if connected
            if (TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                // Awaiting the check means the update option is shown only after the check has
                // finished, and the notification panel may already be filled by then.
                await CheckFTPServer();
                ShowUpdateAvailableOption.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Uses the accessibility test that raises no visible error, so an unreachable server at
        /// startup stays silent. The notification is filled only when CheckForGenGUIUpdate reports
        /// that a newer version exists.
        /// </summary>
        public async Task CheckFTPServer()
        {
            if (FTPChecker.IsFTPAccessible_NoVisibleError())
            {
                //If true, the user needs to update
                if (await FTPChecker.CheckForGenGUIUpdate())
                {
                    FillUpdateNotification();
                }
            }
        }

        // Shows the update panel with the installer's name and the current and latest versions.
        private void FillUpdateNotification()
        {
            UpdateNotification.Visibility = Visibility.Visible;
            txtFileName.Text = FTPChecker.LatestFileName;
            txtCurrentVersion.Text =
                Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "."
                + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                + "."
                + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
            // The latest version is cut from the installer name: take the last space-separated
            // word, then the text before the first '-', then the text before the first '_'. "Setup
            // 2.4.1-beta_x64.exe" gives "2.4.1". "Setup 2.4.1.exe" has neither separator and shows
            // "2.4.1.exe".
            txtLatestVersion.Text = FTPChecker
                .LatestFileName.Split(' ')
                .Last()
                .Split('-')[0]
                .Split('_')[0];
        }

        //Generic Software Startup page
        public void SetupGUI(string DeviceName)
        {
            // The device name selects one of two startups. "Generic Software" keeps the startup
            // view, loads GenShell from gen.json, decides whether the recent-file link is shown
            // and fills the file combo. Any other name is a fixed-device start: the startup view
            // is removed, generic-only menu items are hidden, a per-device folder under local
            // application data becomes both data and app path, and the "_GUIS" or "_GUI" file
            // found there is opened.
            if (DeviceName == "Generic Software")
            {
                MainWindow.Title =
                    "Obvevo Generic Software V"
                    + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                    + "."
                    + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                    + "."
                    + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
                DownloadDatasheetMenuItem.Visibility = Visibility.Collapsed;
                TreeSettingsModel.treeModel.IsGenericSoftware = true;

                string appDataPath =
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData
                    )
                    + "\\"
                    + "Obvevo"
                    + "\\"
                    + "Generic Software"
                    + "\\gen.json";
                // A fresh GenShell is assigned first, so GenShell.shell is never left unset when
                // gen.json does not exist. An existing file then replaces it with the saved
                // settings.
                GenShell.shell = new GenShell();
                if (File.Exists(appDataPath))
                {
                    GenShell.shell = JsonConvert.DeserializeObject<GenShell>(
                        File.ReadAllText(appDataPath)
                    );
                    // Settings that hold only LastUsedXMLFileName, with no recent list or an empty
                    // one, get that file as the single recent entry, so the recent-file link below
                    // can still offer it.
                    if (!string.IsNullOrEmpty(GenShell.shell.LastUsedXMLFileName))
                    {
                        if (
                            GenShell.shell.RecentXMLFileNames == null
                            || GenShell.shell.RecentXMLFileNames.Count == 0
                        )
                        {
                            if (GenShell.shell.RecentXMLFileNames == null)
                            {
                                GenShell.shell.RecentXMLFileNames = new List<string>();
                            }
                            GenShell.shell.RecentXMLFileNames.Add(
                                GenShell.shell.LastUsedXMLFileName
                            );
                        }
                    }

                    // This guarantees a list even when LastUsedXMLFileName was empty and no list
                    // was saved, so the Count check below cannot hit null.
                    if (GenShell.shell.RecentXMLFileNames == null)
                    {
                        GenShell.shell.RecentXMLFileNames = new List<string>();
                    }
                    bool isFileAccessible = false;

                    // The link is shown only when the newest recent entry still exists on disk.
                    // With an empty list, or a moved file, it stays collapsed.
                    if (
                        GenShell.shell.RecentXMLFileNames.Count > 0
                        && File.Exists(GenShell.shell.RecentXMLFileNames[0])
                    )
                    {
                        isFileAccessible = true;
                    }

                    LoadLastXMLLink.Visibility = isFileAccessible
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    ShowAvailableXML();
                }
            }
            else
            {
                MainShellGrid.Children.Remove(StartupView);
                // The version in this title is a literal string, whereas the generic branch reads
                // it from the assembly.
                MainWindow.Title =
                    "Obvevo "
                    + DeviceName
                    + " v1.3.0";
                ChooseAnotherICMenuOption.Visibility = Visibility.Collapsed;
                ReloadXMLMenuOption.Visibility = Visibility.Collapsed;
                ValidationLogMenuItem.Visibility = Visibility.Collapsed;
                // Both paths point at the same per-device folder, so the XML, Layout.xml and the
                // session JSON for this device are all kept together there.
                ICModel.CurrentIC.AppDataPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + "\\"
                    + "Obvevo"
                    + "\\"
                    + DeviceName
                    + "\\";
                ICModel.CurrentIC.XMLDataPath = ICModel.CurrentIC.AppDataPath;
                var document = new XmlDocument();
                ICModel.CurrentIC.DeviceName = DeviceName;

                // The chip XML ships beside the program; the first start puts it in the user's
                // folder, where it is opened from (and kept with the session) from then on.
                string shippedXML = AppDomain.CurrentDomain.BaseDirectory + DeviceName + "_GUI.xml";
                // The shipped "_GUI.xml" is copied only when the user folder has neither a "_GUIS"
                // nor a "_GUI" file and the shipped file exists. An existing user copy is never
                // overwritten, so edits to it persist across starts. CreateDirectory does nothing
                // if the folder already exists.
                if (!File.Exists(ICModel.CurrentIC.XMLDataPath + DeviceName + "_GUIS.xml") && !File.Exists(ICModel.CurrentIC.XMLDataPath + DeviceName + "_GUI.xml") && File.Exists(shippedXML))
                {
                    Directory.CreateDirectory(ICModel.CurrentIC.XMLDataPath);
                    File.Copy(shippedXML, ICModel.CurrentIC.XMLDataPath + DeviceName + "_GUI.xml");
                }

                //Only one XML corresponding to .exe
                if (
                    !File.Exists(
                        ICModel.CurrentIC.XMLDataPath
                            + ICModel.CurrentIC.DeviceName
                            + "_GUIS.xml"
                    )
                )
                {
                    // The "_GUIS" test comes first, so a picker file in the user folder wins over
                    // a "_GUI" file. If neither exists and nothing was shipped, this Load throws
                    // FileNotFoundException.
                    document.Load(
                        ICModel.CurrentIC.XMLDataPath
                            + ICModel.CurrentIC.DeviceName
                            + "_GUI.xml"
                    );
                    ICModel.CurrentIC.FileName =
                        ICModel.CurrentIC.XMLDataPath
                        + ICModel.CurrentIC.DeviceName
                        + "_GUI.xml";
                    ICModel.CurrentIC.ICDocument = document;
                    StartGUI();
                }
                else
                {
                    // Only FileName is set for a picker file. StartGUIwithSelection loads it
                    // itself, and ICDocument stays as it was until a product button is clicked.
                    ICModel.CurrentIC.FileName =
                        ICModel.CurrentIC.XMLDataPath
                        + ICModel.CurrentIC.DeviceName
                        + "_GUIS.xml";
                    StartGUIwithSelection();
                }
            }
        }
        /// <summary>
        /// Replaces the main grid's contents with a product picker: an icon, a caption and a
        /// UniformGrid of buttons, one per element child of the root GUIS node. Each button shows
        /// an optional image and the DeviceName attribute. Clicking it loads the file named by
        /// XMLName from XMLDataPath. FileName must point to a file whose root element is GUIS;
        /// otherwise GenOptionNode is null and reading its attributes throws.
        /// </summary>
        public void StartGUIwithSelection()
        {
            // Clear removes the startup view and any docking manager from an earlier build, so
            // only the picker, and the notification re-added below, remain.
            MainShellGrid.Children.Clear();
            // The update notification lives in this grid, so it is put back for the update check.
            MainShellGrid.Children.Add(UpdateNotification);
            XMLFiles.Clear();
            ProductName.Text = ICModel.CurrentIC.DeviceName;

            // The picker file's path is kept in MultiXMLFileName, which
            // BackToSelectionViewMenuOption_Click checks and passes to the new process.
            ICModel.CurrentIC.MultiXMLFileName = ICModel.CurrentIC.FileName;
            var documentSelection = new XmlDocument();
            documentSelection.Load(ICModel.CurrentIC.MultiXMLFileName);

            // Selecting "GUIS" from the document node returns the root element only when the root
            // is named GUIS.
            XmlNode GenOptionNode = documentSelection.SelectSingleNode("GUIS");

            // Create a StackPanel to hold the image, textblock, and UniformGrid
            var mainStackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Create the BitmapImage
            var topImage = new BitmapImage();
            topImage.BeginInit();
            topImage.UriSource = new Uri("pack://application:,,,/Images/ObvevoIcon.ico");
            topImage.EndInit();

            // Create the Image element
            var imageElement = new Image
            {
                Source = topImage,
                Height = 100 // Set your desired height
            };

            // Create the TextBlock element
            var textElement = new TextBlock
            {
                Text = "Choose product:",
                FontSize = 20, // Set your desired font size
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Create the UniformGrid
            var uniformGrid = new UniformGrid
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Read layout direction: Row, Column, or Grid
            string layoutDirection = GenOptionNode.Attributes?["Layout"]?.Value ?? "Row";

            // MaxColumns counts only when it parses to a positive integer. "3" gives 3, while "0",
            // "-2", "abc" or a missing attribute leave 0.
            int maxColumns = 0; // 0 means unlimited
            if (
                int.TryParse(GenOptionNode.Attributes?["MaxColumns"]?.Value, out var mc)
                && mc > 0
            )
                maxColumns = mc;

            // Matching is case-insensitive. With seven buttons: Grid with MaxColumns 3 gives three
            // columns, and UniformGrid makes three rows; Grid without MaxColumns gives two columns
            // and four rows; Column gives one column of seven rows; any other value, or none,
            // gives one row of seven buttons.
            if (layoutDirection.Equals("Grid", StringComparison.OrdinalIgnoreCase))
            {
                // When Grid is requested and MaxColumns is provided use it; otherwise default to 2 columns
                uniformGrid.Columns = (maxColumns > 0) ? maxColumns : 2;
            }
            else if (layoutDirection.Equals("Column", StringComparison.OrdinalIgnoreCase))
            {
                uniformGrid.Columns = 1; // Column layout: one column per button (rows will extend)
            }
            else
            {
                // Default Row
                uniformGrid.Rows = 1; // Row layout: one row for all buttons
            }

            // Add the image, textblock, and UniformGrid to the main StackPanel
            mainStackPanel.Children.Add(imageElement);
            mainStackPanel.Children.Add(textElement);
            mainStackPanel.Children.Add(uniformGrid);

            // The counter advances only for element children, so after skipped comments or
            // whitespace nodes, button_N and XMLFiles[N] still refer to the same entry.
            int counter = 0;

            foreach (XmlNode xnode in GenOptionNode.ChildNodes)
            {
                // Comments and text nodes in the GUIS node produce no button and no XMLFiles
                // entry.
                if (xnode.NodeType == XmlNodeType.Element)
                {
                    var myButton = new Button();
                    // Width and Height are optional and parsed with the invariant culture, so
                    // "120.5" means the same under any system locale. A value that is not a number
                    // throws FormatException and stops the picker from being built.
                    if (xnode.Attributes["Width"]?.Value != null)
                        myButton.Width = double.Parse(
                            xnode.Attributes["Width"].Value,
                            CultureInfo.InvariantCulture
                        );
                    if (xnode.Attributes["Height"]?.Value != null)
                        myButton.Height = double.Parse(
                            xnode.Attributes["Height"].Value,
                            CultureInfo.InvariantCulture
                        );
                    
                    myButton.FontSize = 25;
                    myButton.BorderBrush =
                        Application.Current.Resources["Color_ObvevoBlue"]
                        as System.Windows.Media.SolidColorBrush;
                    myButton.BorderThickness = new Thickness(5);
                    myButton.Margin = new Thickness(20);

                    var stackPanelcontainer = new StackPanel { Orientation = Orientation.Vertical };

                    // The image path is XMLDataPath plus the ImageName attribute. The Uri
                    // constructor needs an absolute path here, which holds because XMLDataPath is
                    // always set from a full file or folder path.
                    if (xnode.Attributes["ImageName"] != null)
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(
                            ICModel.CurrentIC.XMLDataPath + xnode.Attributes["ImageName"].Value
                        );
                        image.EndInit();

                        // Create an Image element to display the image
                        var imageControl = new System.Windows.Controls.Image();
                        RenderOptions.SetBitmapScalingMode(
                            imageControl,
                            System.Windows.Media.BitmapScalingMode.HighQuality
                        );
                        imageControl.Source = image;
                        imageControl.Margin = new Thickness(5); // Adjust the padding as needed
                        stackPanelcontainer.Children.Add(imageControl);
                    }



                    var stackPanelTextBox = new TextBlock
                    {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        TextAlignment = System.Windows.TextAlignment.Center
                    }; // TextBox with no initial text
                    // DeviceName is required on every element. The attribute indexer returns null
                    // when it is missing, so .Value throws.
                    stackPanelTextBox.Text = xnode.Attributes["DeviceName"].Value; // Update the TextBox text
                    stackPanelTextBox.Margin = new Thickness(5);

                    stackPanelcontainer.Children.Add(stackPanelTextBox);
                    myButton.Content = stackPanelcontainer;
                    // The name encodes the button's index, and NewButton_Click parses it back. For
                    // example, the fourth button is "button_3".
                    myButton.Name = "button_" + counter.ToString();

                    // XMLName is required as well, and it is stored relative to XMLDataPath;
                    // NewButton_Click prefixes the folder when loading.
                    XMLFiles.Add(xnode.Attributes["XMLName"].Value);

                    // Add the button to the UniformGrid
                    uniformGrid.Children.Add(myButton);

                    // Handle button click event
                    myButton.Click += NewButton_Click;

                    counter++;
                }
            }

            // The picker is added after the update notification, so the grid holds just these two
            // children until a product is chosen.
            MainShellGrid.Children.Add(mainStackPanel);
        }

        /// <summary>
        /// Loads the product behind the clicked button and builds its layout. The index comes from
        /// the button's name, the file from XMLFiles in XMLDataPath, and the device name from the
        /// file name. A loading screen is shown around the synchronous StartGUI call, and the
        /// back-to-picker option is shown afterwards.
        /// </summary>
        private async void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // The text after the underscore is the index: "button_3" gives 3, which selects the
            // fourth XMLName recorded while the picker was built.
            int index = int.Parse(((Button)sender).Name.Split('_')[1]);

            var document = new XmlDocument();
            document.Load(ICModel.CurrentIC.XMLDataPath + XMLFiles[index]);
            ICModel.CurrentIC.FileName = ICModel.CurrentIC.XMLDataPath + XMLFiles[index];
            ICModel.CurrentIC.ICDocument = document;
            string extensionGUI = "_GUI.xml";
            string extension = ".xml";

            // "Chip_GUI.xml" gives "Chip", "Chip.xml" gives "Chip", and any other name is used
            // whole. The device name then decides the session file StartGUI reads, such as
            // "Chip_session.json".
            if (XMLFiles[index].EndsWith(extensionGUI))
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[index].Substring(
                    0,
                    XMLFiles[index].Length - extensionGUI.Length
                );
            }
            else if (XMLFiles[index].EndsWith(extension))
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[index].Substring(
                    0,
                    XMLFiles[index].Length - extension.Length
                );
            }
            else
            {
                ICModel.CurrentIC.DeviceName = XMLFiles[index];
            }

            LoadingScreen.Visibility = Visibility.Visible;
            await Task.Delay(100); //This delay makes the LoadingScreen visible in time so that it can be updated
            // StartGUI runs on the UI thread, so the loading screen stays up until the whole
            // layout has been built, and it is collapsed only after StartGUI returns.
            StartGUI();
            BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
            LoadingScreen.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opens the recent-files dialog modally and, after a confirmed choice, loads that file
        /// with the same naming and path rules as LoadXMLButton_Click. Cancel returns at once. A
        /// file that no longer exists produces an error box. In both the load and the error case
        /// the recent-file link is hidden afterwards.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var window = new RecentXMLWindow();

            // Set the owner of the modal window to the main window
            window.Owner = this;

            // Show the modal window as a dialog
            string selectedFilePath = "";
            bool? result = window.ShowDialog();

            // Check the result
            if (result == true)
            {
                selectedFilePath = window.SelectedFilePath;
            }
            else
            {
                //If cancel is clicked the rest of the code does not run and no error appears
                //Just go back
                return;
            }

            {
                if (File.Exists(selectedFilePath))
                {
                    //Auto load the selected file from the recent file menu
                    ICModel.CurrentIC.FileName = selectedFilePath;
                    String[] Split = ICModel.CurrentIC.FileName.Split('\\');

                    String lastWord = Split[Split.Count() - 1];

                    string suffix1 = "_GUI.xml";
                    string suffix2 = "_GUIS.xml";
                    string suffix3 = ".xml";

                    // Suffixes are stripped in the same order as in LoadXMLButton_Click:
                    // "D:\work\Chip_GUIS.xml" gives "Chip", and a name without ".xml" is used
                    // whole.
                    if (lastWord.EndsWith(suffix1))
                    {
                        ICModel.CurrentIC.DeviceName = lastWord.Substring(
                            0,
                            lastWord.Length - suffix1.Length
                        );
                    }
                    else if (lastWord.EndsWith(suffix2))
                    {
                        ICModel.CurrentIC.DeviceName = lastWord.Substring(
                            0,
                            lastWord.Length - suffix2.Length
                        );
                    }
                    else if (lastWord.EndsWith(suffix3))
                    {
                        ICModel.CurrentIC.DeviceName = lastWord.Substring(
                            0,
                            lastWord.Length - suffix3.Length
                        );
                    }
                    else
                    {
                        ICModel.CurrentIC.DeviceName = lastWord;
                    }

                    ProductName.Text = ICModel.CurrentIC.DeviceName;
                    ICModel.CurrentIC.FileName = selectedFilePath;
                    // XMLDataPath becomes the chosen file's own folder, so picker images and the
                    // session file are resolved next to it.
                    ICModel.CurrentIC.XMLDataPath = Path.GetDirectoryName(selectedFilePath) + "\\";
                    ICModel.CurrentIC.AppDataPath =
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                        + "\\"
                        + "Obvevo"
                        + "\\"
                        + "Generic Software"
                        + "\\";

                    // A picker file skips parsing here because StartGUIwithSelection loads
                    // FileName itself. Any other file is parsed and stored before StartGUI runs,
                    // and StartGUI also moves it to the front of the recent list.
                    if (!selectedFilePath.Contains("_GUIS"))
                    {
                        var document = new XmlDocument();
                        document.Load(selectedFilePath);
                        ICModel.CurrentIC.ICDocument = document;
                        StartGUI();
                    }
                    else
                    {
                        StartGUIwithSelection();
                    }

                    LoadLastXMLLink.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(
                        "The last used XML can no longer be found \n "
                            + GenShell.shell.LastUsedXMLFileName,
                        "Recent XML",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error
                    );
                    LoadLastXMLLink.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Reads the root IC element's DatasheetURL and ProductPageURL attributes. For each one
        /// present, the value is stored on ICModel.CurrentIC and its menu item is shown; an absent
        /// attribute leaves its item unchanged. The document must have an IC root, since ic is used
        /// without a null check.
        /// </summary>
        public void CheckForDatasheetAndProductPageURL()
        {
            XmlNode ic = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC");
            if (ic.Attributes["DatasheetURL"] != null)
            {
                DownloadDatasheetMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.DatasheetURL = ic.Attributes["DatasheetURL"].Value;
            }
            if (ic.Attributes["ProductPageURL"] != null)
            {
                VisitWebsiteMenuItem.Visibility = Visibility.Visible;
                ICModel.CurrentIC.ProductPageURL = ic.Attributes["ProductPageURL"].Value;
            }
        }

        /// <summary>
        /// Fills DeviceCombo with every ".xml" file under the remembered folder and its subfolders
        /// whose name contains "_GUI" in any case, which includes "_GUIS" files. Each is shown
        /// relative to that folder. Items are added without clearing the combo, and nothing happens
        /// when no folder is saved or it no longer exists.
        /// </summary>
        public void ShowAvailableXML()
        {
            if (
                GenShell.shell.XMLFolderPath != null
                && Directory.Exists(GenShell.shell.XMLFolderPath)
            )
            {
                ICModel.CurrentIC.XMLFolderPath = GenShell.shell.XMLFolderPath;

                // Get files containing "_GUI" in the name within the folder and its subfolders
                string[] xmlFiles = Directory
                    .GetFiles(ICModel.CurrentIC.XMLFolderPath, "*.xml", SearchOption.AllDirectories)
                    .Where(filePath =>
                        Path.GetFileNameWithoutExtension(filePath)
                            .IndexOf("_GUI", StringComparison.OrdinalIgnoreCase) >= 0
                    )
                    .ToArray();

                string folderPathToRemove = ICModel.CurrentIC.XMLFolderPath;
                // The separator is appended so that removing the prefix leaves no leading
                // backslash. For folder "D:\xml", the file "D:\xml\sub\Chip_GUI.xml" is listed as
                // "sub\Chip_GUI.xml".
                if (!folderPathToRemove.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    folderPathToRemove += Path.DirectorySeparatorChar;
                }

                // Add the file names to the DeviceCombo with relative paths
                foreach (var filePath in xmlFiles)
                {
                    string relativeFilePath = filePath;

                    // Check if the file path starts with the folder path and remove it
                    if (
                        filePath.StartsWith(
                            folderPathToRemove,
                            StringComparison.OrdinalIgnoreCase
                        )
                    )
                    {
                        relativeFilePath = filePath.Substring(folderPathToRemove.Length);
                    }

                    // Add the relative file path to the DeviceCombo
                    DeviceCombo.Items.Add(
                        new ComboBoxItem { Content = relativeFilePath }
                    );
                }

                CurrentFolderTextBlock.Text =
                    "Current Folder: " + ICModel.CurrentIC.XMLFolderPath;
            }
        }

        /// <summary>
        /// Restores the dock arrangement saved in Layout.xml at the end of the last StartGUI,
        /// discarding any moves the user made since, and then re-reads the tree from the device
        /// while it is streaming. It needs StartGUI to have run first: the DockingManager must
        /// exist, and a missing file makes StreamReader throw FileNotFoundException.
        /// </summary>
        private async void ResetLayout_Click(object sender, RoutedEventArgs e)
        {
            string filePath = ICModel.CurrentIC.AppDataPath + "Layout.xml";

            // The serializer is bound to the current DockingManager, so the saved layout is
            // applied to the manager that StartGUI most recently built.
            var layoutSerializer = new XmlLayoutSerializer(DockingManager);

            using (var reader = new System.IO.StreamReader(filePath))
                layoutSerializer.Deserialize(reader);

            //Read Tree.
            if (ICModel.CurrentIC.IsStreaming)
            {
                await TreeSettingsModel.treeModel.Read();
            }
        }

        private void DownloadDatasheetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The URL is the DatasheetURL attribute stored by CheckForDatasheetAndProductPageURL.
            // The menu item becomes visible only after that attribute has been read.
            Process.Start(ICModel.CurrentIC.DatasheetURL);
        }

        private void VisitWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ICModel.CurrentIC.ProductPageURL);
        }

        /// <summary>
        /// Null until StartGUI runs, and replaced by a new manager on every build.
        /// ResetLayout_Click and the Layout.xml save at the end of StartGUI both work on whichever
        /// manager was built last.
        /// </summary>
        private DockingManager DockingManager
        {
            get;
            set;
        }

        /// <summary>
        /// Starts the device chosen in the combo. The selected text is a path relative to
        /// XMLFolderPath, and its last segment gives the device name. The full path becomes
        /// FileName, and its folder becomes XMLDataPath. DeviceCombo_SelectionChanged enables the
        /// button only when something is selected, so SelectedValue is not null here.
        /// </summary>
        private void StartGUIButton_Click(object sender, RoutedEventArgs e)
        {
            string selectedValue = DeviceCombo.SelectedValue.ToString();

            // Check and remove directory if necessary
            if (selectedValue.Contains('\\'))
            {
                // Only the last segment names the device: "sub\Chip_GUIS.xml" becomes
                // "Chip_GUIS.xml", which the checks below reduce to "Chip".
                selectedValue = selectedValue.Split('\\')[selectedValue.Split('\\').Length - 1];
            }

            // Remove suffixes
            string extensionGUI = "_GUI.xml";
            string extensionGUIS = "_GUIS.xml";
            string extensionXML = ".xml";

            // "X_GUIS.xml" does not end with "_GUI.xml", so the two specific suffixes cannot both
            // match. Both must still be tested before the plain ".xml" fallback.
            if (selectedValue.EndsWith(extensionGUI))
            {
                ICModel.CurrentIC.DeviceName = selectedValue.Substring(
                    0,
                    selectedValue.Length - extensionGUI.Length
                );
            }
            else if (selectedValue.EndsWith(extensionGUIS))
            {
                ICModel.CurrentIC.DeviceName = selectedValue.Substring(
                    0,
                    selectedValue.Length - extensionGUIS.Length
                );
            }
            else if (selectedValue.EndsWith(extensionXML))
            {
                ICModel.CurrentIC.DeviceName = selectedValue.Substring(
                    0,
                    selectedValue.Length - extensionXML.Length
                );
            }
            else
            {
                ICModel.CurrentIC.DeviceName = selectedValue;
            }

            // Set the device name
            ProductName.Text = ICModel.CurrentIC.DeviceName;

            // Set the file name
            ICModel.CurrentIC.FileName =
                ICModel.CurrentIC.XMLFolderPath + DeviceCombo.SelectedValue.ToString();
            // Set the XML data path
            ICModel.CurrentIC.XMLDataPath =
                Path.GetDirectoryName(ICModel.CurrentIC.FileName) + "\\";

            // Set the data path
            ICModel.CurrentIC.AppDataPath =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + "\\"
                + "Obvevo"
                + "\\"
                + "Generic Software"
                + "\\";

            // Select the XMLs to Be loaded
            if (!DeviceCombo.SelectedValue.ToString().Contains("_GUIS.xml"))
            {
                // XMLDataPath now points at the selected file's own folder, possibly a subfolder
                // of XMLFolderPath, so files referenced from this XML are looked up beside it.
                var document = new XmlDocument();
                document.Load(ICModel.CurrentIC.XMLFolderPath + DeviceCombo.SelectedValue.ToString());
                ICModel.CurrentIC.ICDocument = document;
                StartGUI();
            }
            else
            {
                StartGUIwithSelection();
            }
            // Shown after either route, so Reset Layout is available once a layout or picker has
            // been started from the combo.
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the docking user interface from ICModel.CurrentIC.ICDocument. ICDocument must
        /// hold a document with an IC root; a path containing "_GUIS" is handed to the picker
        /// instead. The steps run in order: validate in generic mode, read the root's URL
        /// attributes, restore the session, build the layout from /IC/DockingManager, hide the
        /// engineering tabs, publish the tree event, fill engineering settings, save Layout.xml
        /// and, in generic mode, update gen.json.
        /// </summary>
        public void StartGUI()
        {
            // With this guard, any caller, including the start event and the Loaded handler, may
            // pass a picker file, and it is handed to StartGUIwithSelection instead.
            if (ICModel.CurrentIC.FileName.Contains("_GUIS"))
            {
                StartGUIwithSelection();
                return;
            }
            // Validation runs only in generic mode: stray text nodes and the docking node are
            // cleaned first, then the IC node is checked, and findings go to the log window.
            if (TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                //Validate
                XMLValidator.RemoveUnexpectedTextNodes(
                    ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC")
                );
                XMLValidator.CleanUpDockingManager(
                    ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/DockingManager")
                );

                XMLValidator.ValidateICNode(ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC"));
            }

            // Check if we can download 1) latest datasheet, and 2) product page URL.
            CheckForDatasheetAndProductPageURL();

            MainShellGrid.Children.Remove(StartupView);
            ProductName.Text = ICModel.CurrentIC.DeviceName;
            // For the two fixed product names checked here, the back-to-picker and reset-layout
            // items are shown straight away.
            if (ProductName.Text == "PXS2TWS" || ProductName.Text == "PXS3TWS")
            {
                BackToSelectionViewMenuOption.Visibility = Visibility.Visible;
                ResetLayoutMenuItem.Visibility = Visibility.Visible;
            }

            // The session file is named after the device and sits in XMLDataPath: "D:\work\" with
            // device "Chip" gives "D:\work\Chip_session.json". Window_Closing writes to the same
            // path.
            var FilePath = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json";

            if (File.Exists(FilePath))
            {
                var json = File.ReadAllText(FilePath);

                // A file that fails to deserialize is replaced by a fresh session with all four
                // parts created, so later code never meets a null Trackpad, Scope, DeviceManager
                // or EngineeringSettings.
                try
                {
                    Session.thisSession = JsonConvert.DeserializeObject<Session>(json);
                }
                catch (Exception)
                {
                    Session.thisSession = new Session() { Trackpad = new CommonModule.Trackpad(), Scope = new CommonModule.Scope(), DeviceManager = new CommonModule.DeviceManager(), EngineeringSettings = new CommonModule.EngineeringSettings() };
                }
            }
            
            // This covers a missing file with no earlier session, and a file that deserializes to
            // null. A session already held in memory from an earlier build is kept as it is.
            if(Session.thisSession == null)
            {
                Session.thisSession = new Session() { Trackpad = new CommonModule.Trackpad(), Scope = new CommonModule.Scope(), DeviceManager = new CommonModule.DeviceManager(), EngineeringSettings = new CommonModule.EngineeringSettings() };
            }

            // A new manager is made on every build, and the serializer below and ResetLayout_Click
            // use this one.
            DockingManager = new DockingManager();

            DockingManager.Theme = new Xceed.Wpf.AvalonDock.Themes.CustomMetroTheme();

            XmlNode dockingnode = ICModel.CurrentIC.ICDocument.SelectSingleNode(
                "/IC/DockingManager"
            );

            // Without a DockingManager node no dock layout is built, but the steps after it
            // (hiding engineering tabs, the tree event and the Layout.xml save) still run.
            if (dockingnode != null)
            {
                // Module regions are registered by searching the lower-cased inner XML, so the
                // names match in any case and anywhere in that node, attributes included.
                // "GraphRegion" registers both the scope and the bar regions, because that pane
                // hosts one of each.
                if (
                    dockingnode.InnerXml.ToLower().Contains("scoperegion")
                    || dockingnode.InnerXml.ToLower().Contains("graphregion")
                )
                {
                    ScopeModule.ScopeModule1.AddScopeRegions();
                }

                if (
                    dockingnode.InnerXml.ToLower().Contains("barregion")
                    || dockingnode.InnerXml.ToLower().Contains("graphregion")
                )
                {
                    //Displayed collectively, but can have separate instantiations
                    BarModule.BarModule1.AddBarRegions();
                }
                if (dockingnode.InnerXml.ToLower().Contains("xyregion"))
                {
                    XYModule.XYModule.AddXYRegions();
                }
                if (dockingnode.InnerXml.ToLower().Contains("textregion"))
                {
                    TextModule.TextModule1.AddTextRegions();
                }
                if (dockingnode.InnerXml.ToLower().Contains("eventsregion"))
                {
                    EventsModule.EventsModule1.AddEventsRegions();
                }

                // Each child of the docking node becomes a vertical pane group, that is, a column
                // in this root panel. Each grandchild becomes a pane, stacked inside that column.
                var rootPanel = new LayoutPanel();

                // Numbers the child grids Grid0, Grid1 and so on across all tabs in document
                // order, so each grid name is unique within one build.
                int counter = 0;

                foreach (XmlNode xmlnode in dockingnode.ChildNodes)
                {
                    var layoutAnchorablePaneGroup = new LayoutAnchorablePaneGroup();
                    // Missing widths default to 1, and star units make widths proportional: two
                    // columns with Width 2 and 1 take two thirds and one third of the window.
                    layoutAnchorablePaneGroup.DockWidth = new GridLength(
                        double.Parse(
                            xmlnode.Attributes["Width"]?.Value ?? "1",
                            CultureInfo.InvariantCulture
                        ),
                        GridUnitType.Star
                    );
                    layoutAnchorablePaneGroup.Orientation = Orientation.Vertical;

                    foreach (XmlNode xmlAnchorablePaneNode in xmlnode.ChildNodes)
                    {
                        var layoutAnchorablePane = new LayoutAnchorablePane();
                        // Heights work the same way inside a column: panes with Height 1 and 3 get
                        // a quarter and three quarters.
                        layoutAnchorablePane.DockHeight = new GridLength(
                            double.Parse(
                                xmlAnchorablePaneNode.Attributes["Height"]?.Value ?? "1",
                                CultureInfo.InvariantCulture
                            ),
                            GridUnitType.Star
                        );
                        // A pane without Content is logged as an error and skipped, but its column
                        // group is still added to the layout.
                        if (xmlAnchorablePaneNode.Attributes["Content"] == null)
                        {
                            XMLValidator.AddMessage(
                                "ERROR",
                                "Docking Manager",
                                "'Content' attribute is undefined on AnchorablePane."
                            );
                            continue;
                        }

                        // "GraphRegion" always yields the same pane: two tabs titled BARS and
                        // SCOPE hosting the regions BarRegion and ScopeRegion. Neither tab can be
                        // hidden, closed or auto-hidden.
                        if (
                            xmlAnchorablePaneNode.Attributes["Content"].InnerText == "GraphRegion"
                        )
                        {
                            // Create a LayoutAnchorable and assign it as the content for the pane
                            LayoutAnchorable barmodule = new LayoutAnchorable
                            {
                                Title = "BARS",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };

                            ContentControl bartrendtable = new ContentControl();
                            LayoutAnchorable scopemodule = new LayoutAnchorable
                            {
                                Title = "SCOPE",
                                CanAutoHide = false,
                                CanHide = false,
                                CanClose = false
                            };
                            ContentControl scoperegion = new ContentControl();

                            bartrendtable.Name = "BarRegion";
                            // Setting the Prism RegionName turns the ContentControl into a region
                            // host, so views registered for "BarRegion" appear inside it.
                            bartrendtable.SetValue(
                                Prism.Regions.RegionManager.RegionNameProperty,
                                "BarRegion"
                            );

                            scoperegion.Name = "ScopeRegion";
                            scoperegion.SetValue(
                                Prism.Regions.RegionManager.RegionNameProperty,
                                "ScopeRegion"
                            );

                            barmodule.Content = bartrendtable;
                            scopemodule.Content = scoperegion;

                            layoutAnchorablePane.Children.Add(barmodule);
                            layoutAnchorablePane.Children.Add(scopemodule);

                            layoutAnchorablePaneGroup.Children.Add(layoutAnchorablePane);
                        }
                        else if (
                            xmlAnchorablePaneNode.Attributes["Content"].InnerText
                            == "TabbedRegion"
                        )
                        {
                            // Create a TabControl for the AnchorablePane
                            //Equivalent to TabbedRegion in Xceed C# implementation
                            foreach (XmlNode xmlTabNode in xmlAnchorablePaneNode.ChildNodes)
                            {
                                // A tab without Title is logged and skipped, and so is not added
                                // to the pane or to the engineering list.
                                if (xmlTabNode.Attributes["Title"] == null)
                                {
                                    XMLValidator.AddMessage(
                                        "ERROR",
                                        "Docking Manager",
                                        "'Title' attribute is undefined on Tab node in AnchorablePane."
                                    );
                                    continue;
                                }

                                // Create a LayoutAnchorable and assign it as the content for the pane
                                LayoutAnchorable layoutAnchorable = new LayoutAnchorable
                                {
                                    Title = xmlTabNode.Attributes["Title"].Value,
                                    CanAutoHide = false,
                                    CanHide = false,
                                    CanClose = false
                                };
                                ContentControl layoutAnchorableContentControl = new ContentControl();

                                // A tab with no child nodes hosts one region named by its Content
                                // attribute. That name is also the anchorable's ContentId, which
                                // SetActiveState searches for "Grid", "Bar" or "Scope".
                                if (xmlTabNode.ChildNodes.Count == 0)
                                {
                                    if (xmlTabNode.Attributes["Content"] == null)
                                    {
                                        XMLValidator.AddMessage(
                                            "ERROR",
                                            "Docking Manager",
                                            "'Content' attribute is undefined on Tab node in AnchorablePane."
                                        );
                                        // This continue also skips the Tag check at the end of the
                                        // loop body, so a tab skipped here is never added to the
                                        // engineering list.
                                        continue;
                                    }
                                    // Content becomes a FrameworkElement Name, and WPF rejects
                                    // names that are not valid identifiers, such as names with
                                    // spaces or a leading digit, by throwing ArgumentException.
                                    layoutAnchorableContentControl.Name = xmlTabNode.Attributes[
                                        "Content"
                                    ].Value;
                                    layoutAnchorableContentControl.SetValue(
                                        Prism.Regions.RegionManager.RegionNameProperty,
                                        xmlTabNode.Attributes["Content"].Value
                                    );
                                    layoutAnchorable.Content = layoutAnchorableContentControl;
                                    layoutAnchorable.ContentId = xmlTabNode.Attributes[
                                        "Content"
                                    ].Value;
                                    layoutAnchorablePane.Children.Add(layoutAnchorable);
                                }
                                else
                                {
                                    // Let this be the child grid of the tab
                                    var childgrid = new Grid();
                                    childgrid.Name = "Grid" + counter.ToString();

                                    counter++;

                                    // Each region name is appended followed by "_", giving a
                                    // ContentId such as "Bar_1_Scope_" for the regions "Bar_1" and
                                    // "Scope". SetActiveState later reads the model index from
                                    // this text.
                                    string contentIDString = "";

                                    // The "Grid" form needs both Rows and Columns children, with a
                                    // Height on each row and a Width on each column. Each Region
                                    // needs Content, Row and Column, while RowSpan and ColumnSpan
                                    // default to 1. A missing required node or attribute throws
                                    // rather than being logged.
                                    if (xmlTabNode.SelectSingleNode("Grid") != null)
                                    {
                                        //Add rows
                                        foreach (
                                            XmlNode row in xmlTabNode
                                                .SelectSingleNode("Grid")
                                                .SelectSingleNode("Rows")
                                                .ChildNodes
                                        )
                                        {
                                            // Row heights are star-sized: heights "1" and "2" give
                                            // one third and two thirds of the tab's height.
                                            childgrid.RowDefinitions.Add(
                                                new RowDefinition
                                                {
                                                    Height = new GridLength(
                                                        double.Parse(
                                                            row.Attributes["Height"].InnerText,
                                                            CultureInfo.InvariantCulture
                                                        ),
                                                        GridUnitType.Star
                                                    )
                                                }
                                            );
                                        }
                                        //Add columns
                                        foreach (
                                            XmlNode column in xmlTabNode
                                                .SelectSingleNode("Grid")
                                                .SelectSingleNode("Columns")
                                                .ChildNodes
                                        )
                                        {
                                            childgrid.ColumnDefinitions.Add(
                                                new ColumnDefinition
                                                {
                                                    Width = new GridLength(
                                                        double.Parse(
                                                            column.Attributes["Width"].InnerText,
                                                            CultureInfo.InvariantCulture
                                                        ),
                                                        GridUnitType.Star
                                                    )
                                                }
                                            );
                                        }

                                        foreach (
                                            XmlNode region in xmlTabNode
                                                .SelectSingleNode("Grid")
                                                .SelectNodes("Region")
                                        )
                                        {
                                            var newcontrol = new ContentControl();
                                            newcontrol.Name = region.Attributes["Content"].Value;
                                            newcontrol.SetValue(
                                                Prism.Regions.RegionManager.RegionNameProperty,
                                                region.Attributes["Content"].Value
                                            );

                                            newcontrol.Name = region.Attributes["Content"].Value;

                                            childgrid.Children.Add(newcontrol);

                                            contentIDString =
                                                contentIDString
                                                + region.Attributes["Content"].Value
                                                + "_";

                                            // Row and Column are zero-based cell indices. Row="1"
                                            // Column="0" with ColumnSpan="2" puts the region in
                                            // the second row, spanning the first two columns.
                                            newcontrol.SetValue(
                                                Grid.RowProperty,
                                                int.Parse(region.Attributes["Row"].Value)
                                            );
                                            newcontrol.SetValue(
                                                Grid.RowSpanProperty,
                                                int.Parse(
                                                    region.Attributes["RowSpan"]?.Value ?? "1"
                                                )
                                            );
                                            newcontrol.SetValue(
                                                Grid.ColumnProperty,
                                                int.Parse(region.Attributes["Column"].Value)
                                            );
                                            newcontrol.SetValue(
                                                Grid.ColumnSpanProperty,
                                                int.Parse(
                                                    region.Attributes["ColumnSpan"]?.Value ?? "1"
                                                )
                                            );
                                        }
                                        layoutAnchorable.Content = childgrid;
                                        layoutAnchorable.ContentId = contentIDString;
                                    }
                                    else if (
                                        xmlTabNode.SelectSingleNode("Tabs")
                                        is XmlNode xmlTabsNode
                                    )
                                    {
                                        //Create a tabcontrol
                                        RenratixTabControl azqtabcon = new RenratixTabControl();

                                        if (
                                            xmlTabsNode.Attributes["TabStripPlacement"] == null
                                        )
                                        {
                                            XMLValidator.AddMessage(
                                                "WARNING",
                                                "Docking Manager",
                                                "'TabStripPlacement' attribute is undefined on Tab node in AnchorablePane, will default to 'Top'."
                                            );
                                            azqtabcon.TC.TabStripPlacement =
                                                System.Windows.Controls.Dock.Top;
                                        }
                                        else
                                        {
                                            switch (
                                                xmlTabNode
                                                    .SelectSingleNode("Tabs")
                                                    .Attributes["TabStripPlacement"]
                                                    ?.Value.ToLower()
                                            )
                                            {
                                                case "top":
                                                    azqtabcon.TC.TabStripPlacement =
                                                        System.Windows.Controls.Dock.Top;
                                                    break;
                                                case "left":
                                                    azqtabcon.TC.TabStripPlacement =
                                                        System.Windows.Controls.Dock.Left;
                                                    break;
                                                case "bottom":
                                                    azqtabcon.TC.TabStripPlacement =
                                                        System.Windows.Controls.Dock.Bottom;
                                                    break;
                                                case "right":
                                                    azqtabcon.TC.TabStripPlacement =
                                                        System.Windows.Controls.Dock.Right;
                                                    break;
                                                default:
                                                    azqtabcon.TC.TabStripPlacement =
                                                        System.Windows.Controls.Dock.Top;
                                                    XMLValidator.AddMessage(
                                                        "ERROR",
                                                        "Docking Manager",
                                                        "'TabStripPlacement' attribute value of '"
                                                            + xmlTabNode
                                                                .SelectSingleNode("Tabs")
                                                                .Attributes["TabStripPlacement"]
                                                                ?.Value.ToLower()
                                                            + "' is an invalid option, will default to 'Top'."
                                                    );
                                                    break;
                                            }
                                        }

                                        //Loop through tab items in tabs node
                                        foreach (
                                            XmlNode tabItem in xmlTabNode
                                                .SelectSingleNode("Tabs")
                                                .SelectNodes("Tab")
                                        )
                                        {
                                            var newtabitem = new TabItem();
                                            var newcontrol = new ContentControl();

                                            // A nested tab without Content is logged and skipped.
                                            // One without Title is only logged and shown with the
                                            // header "<EMPTY>".
                                            if (tabItem.Attributes["Content"] == null)
                                            {
                                                XMLValidator.AddMessage(
                                                    "ERROR",
                                                    "Docking Manager",
                                                    "'Content' attribute is undefined on Tab node in Tabs."
                                                );
                                                continue;
                                            }

                                            newcontrol.Name = tabItem.Attributes["Content"].Value;
                                            newcontrol.SetValue(
                                                Prism.Regions.RegionManager.RegionNameProperty,
                                                tabItem.Attributes["Content"].Value
                                            );
                                            newcontrol.Name = tabItem.Attributes["Content"].Value;

                                            contentIDString =
                                                contentIDString
                                                + tabItem.Attributes["Content"].Value
                                                + "_";

                                            if (tabItem.Attributes["Title"] == null)
                                            {
                                                XMLValidator.AddMessage(
                                                    "ERROR",
                                                    "Docking Manager",
                                                    "'Title' attribute is undefined on Tab node with 'Content = "
                                                        + tabItem.Attributes["Content"].Value
                                                        + "' in Tabs."
                                                );
                                            }
                                            newtabitem.Header =
                                                tabItem.Attributes["Title"]?.Value ?? "<EMPTY>";
                                            newtabitem.Content = newcontrol;
                                            azqtabcon.TC.Items.Add(newtabitem);
                                        }

                                        layoutAnchorable.Content = azqtabcon;
                                        layoutAnchorable.ContentId = contentIDString;
                                    }
                                    else
                                    {
                                        // Without Grid or Tabs, every child of the tab becomes one
                                        // region, and counterRow places them in order.
                                        // Orientation="horizontal" (any case) lays them out as
                                        // columns sized by Width; anything else uses rows sized by
                                        // Height. Three regions with heights 1, 1 and 2 take 25%,
                                        // 25% and 50%.
                                        int counterRow = 0;
                                        foreach (XmlNode regionInTab in xmlTabNode.ChildNodes)
                                        {
                                            // Set up the Grid
                                            if (
                                                xmlTabNode.Attributes["Orientation"]?.Value.ToLower()
                                                == "horizontal"
                                            )
                                            {
                                                childgrid.ColumnDefinitions.Add(
                                                    new ColumnDefinition
                                                    {
                                                        Width = new GridLength(
                                                            double.Parse(
                                                                regionInTab
                                                                    .Attributes["Width"]
                                                                    .InnerText,
                                                                CultureInfo.InvariantCulture
                                                            ),
                                                            GridUnitType.Star
                                                        )
                                                    }
                                                );
                                            }
                                            else
                                            {
                                                childgrid.RowDefinitions.Add(
                                                    new RowDefinition
                                                    {
                                                        Height = new GridLength(
                                                            double.Parse(
                                                                regionInTab
                                                                    .Attributes["Height"]
                                                                    .InnerText,
                                                                CultureInfo.InvariantCulture
                                                            ),
                                                            GridUnitType.Star
                                                        )
                                                    }
                                                );
                                            }

                                            var newcontrol = new ContentControl();

                                            newcontrol.Name = regionInTab
                                                .Attributes["Content"]
                                                .Value;
                                            newcontrol.SetValue(
                                                Prism.Regions.RegionManager.RegionNameProperty,
                                                regionInTab.Attributes["Content"].Value
                                            );

                                            contentIDString =
                                                contentIDString
                                                + regionInTab.Attributes["Content"].Value
                                                + "_";

                                            childgrid.Children.Add(newcontrol);

                                            if (
                                                xmlTabNode.Attributes["Orientation"]?.Value.ToLower()
                                                == "horizontal"
                                            )
                                            {
                                                newcontrol.SetValue(
                                                    Grid.ColumnProperty,
                                                    counterRow
                                                );
                                            }
                                            else
                                            {
                                                newcontrol.SetValue(
                                                    Grid.RowProperty,
                                                    counterRow
                                                );
                                            }
                                            counterRow++;
                                        }
                                        layoutAnchorable.Content = childgrid;
                                        layoutAnchorable.ContentId = contentIDString;
                                    }

                                    // The composite forms (grid, nested tabs, stacked regions) add
                                    // their anchorable here. The single-region form was already
                                    // added inside its own branch.
                                    layoutAnchorablePane.Children.Add(layoutAnchorable);
                                }

                                // Tag="engineering" (any case) adds the tab, whichever form it
                                // uses, to the engineering list. The list is hidden after the
                                // build and shown by ToggleEngineeringSettings.
                                if (xmlTabNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                                {
                                    layoutAnchorables_engineering.Add(layoutAnchorable);
                                }
                            }

                            // The pane and all its tabs join the current column only after every
                            // tab node has been processed.
                            layoutAnchorablePaneGroup.Children.Add(layoutAnchorablePane);
                        }
                        else
                        {
                            // Used for "Tree", "KeyboardRegion", and "EventsRegion"
                            LayoutAnchorable Anchorable = new LayoutAnchorable
                            {
                                CanAutoHide = false,
                                CanHide = false
                            };
                            // Any other Content value gets a single untitled anchorable that
                            // cannot be closed, hosting a region named by that Content text.
                            Anchorable.CanClose = false;
                            ContentControl layoutAnchorableContentControl = new ContentControl();
                            layoutAnchorableContentControl.Name = xmlAnchorablePaneNode.Attributes[
                                "Content"
                            ].InnerText;
                            layoutAnchorableContentControl.SetValue(
                                Prism.Regions.RegionManager.RegionNameProperty,
                                xmlAnchorablePaneNode.Attributes["Content"].InnerText
                            );
                            Anchorable.Content = layoutAnchorableContentControl;
                            layoutAnchorablePane.Children.Add(Anchorable);

                            layoutAnchorablePaneGroup.Children.Add(layoutAnchorablePane);
                            // Hidden is checked per pane and only the text "true" (any case)
                            // counts. The anchorable is then hidden but kept in the layout, while
                            // a Hidden column group is dropped entirely by the check below.
                            if (
                                xmlAnchorablePaneNode.Attributes["Hidden"]?.InnerText.ToLower()
                                == "true"
                            )
                            {
                                //Allow the LayoutAnchorable to be recoverable, even though it is hidden.
                                Anchorable.CanHide = true;
                                // Hide the LayoutAnchorable control after
                                Application.Current.Dispatcher.Invoke(
                                    (Action)
                                        delegate
                                        {
                                            Anchorable.Hide(false);
                                        }
                                );
                            }
                        }
                    }

                    //Only add to rootpanel if not "Hidden"
                    if (xmlnode.Attributes["Hidden"]?.InnerText.ToLower() != "true")
                    {
                        // A group marked Hidden is built but never added to the root panel. Its
                        // tabs can still be in the engineering list, but they never appear in the
                        // layout.
                        rootPanel.Children.Add(layoutAnchorablePaneGroup);
                    }
                }

                // Set this panel as the layout root.
                var rootLayout = new LayoutRoot { RootPanel = rootPanel };

                // Load the layout root into the docking manager content
                DockingManager.Layout = rootLayout;

                MainShellGrid.Children.Add(DockingManager);
            }
            // Every collected engineering tab is hidden after each build, so a new layout starts
            // with them hidden until ToggleEngineeringSettings shows them.
            foreach (LayoutAnchorable layoutAnchorable in layoutAnchorables_engineering)
            {
                layoutAnchorable.IsVisible = false;
            }

            // The tree event is published only after all region hosts exist and the document is
            // loaded.
            CommonModule.EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();

            EngineeringSettingsModel.engineeringSettingsModel.PopulateEngineeringSettings();

            // Save the layout root to the layout file.
            Directory.CreateDirectory(ICModel.CurrentIC.AppDataPath);
            // The freshly built layout is saved to Layout.xml in AppDataPath, overwriting the
            // previous save. ResetLayout_Click reads it back. The directory is created first
            // because StreamWriter does not create missing folders.
            var layoutSerializer = new XmlLayoutSerializer(DockingManager);
            using (
                var writer = new StreamWriter(
                    ICModel.CurrentIC.AppDataPath + "Layout.xml"
                )
            )
                layoutSerializer.Serialize(writer);

            // In generic mode the reload, validation-log and update items are shown, and the
            // opened file is recorded in gen.json's recent list.
            if (TreeSettingsModel.treeModel.IsGenericSoftware)
            {
                ReloadXMLMenuOption.Visibility = Visibility.Visible;
                ValidationLogMenuItem.Visibility = Visibility.Visible;
                ShowUpdateAvailableOption.Visibility = Visibility.Visible;

                // Get the path to the './LocalApplicationFolder/Obvevo/Generic Software/' folder
                string appDataPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + "\\"
                    + "Obvevo"
                    + "\\"
                    + "Generic Software"
                    + "\\gen.json";
                if (File.Exists(appDataPath))
                {
                    // The recent list keeps the newest file first, without duplicates, and at most
                    // ten entries. Opening B with [A, B, C] gives [B, A, C]. A list that reaches
                    // twelve entries has RemoveRange(10, 2) drop the two oldest.
                    int MaxRecents = 10;
                    GenShell.shell = JsonConvert.DeserializeObject<GenShell>(
                        File.ReadAllText(appDataPath)
                    );
                    if (
                        !string.IsNullOrEmpty(GenShell.shell.LastUsedXMLFileName)
                        && GenShell.shell?.RecentXMLFileNames.Count == 0
                    )
                        GenShell.shell.RecentXMLFileNames.Add(
                            GenShell.shell.LastUsedXMLFileName
                        );

                    string newXml = ICModel.CurrentIC.FileName;
                    // List.Remove compares whole strings by ordinal equality, so the same path
                    // written with different letter case counts as a different entry.
                    GenShell.shell.RecentXMLFileNames.Remove(newXml);
                    GenShell.shell.RecentXMLFileNames.Insert(0, newXml);

                    if (GenShell.shell.RecentXMLFileNames.Count > MaxRecents)
                    {
                        // Remove items beyond maxItemsToKeep
                        GenShell.shell.RecentXMLFileNames.RemoveRange(
                            MaxRecents,
                            GenShell.shell.RecentXMLFileNames.Count - MaxRecents
                        );
                    }

                    string json = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                    System.IO.File.WriteAllText(appDataPath, json);
                }
                else
                {
                    // First start with a file argument: there is no gen.json yet to read.
                    GenShell.shell ??= new GenShell();
                    // Only LastUsedXMLFileName is recorded on this first save. The next generic
                    // start turns it into the first recent entry in SetupGUI.
                    GenShell.shell.LastUsedXMLFileName = ICModel.CurrentIC.FileName;
                    string json = JsonConvert.SerializeObject(GenShell.shell, Newtonsoft.Json.Formatting.Indented);
                    System.IO.File.WriteAllText(appDataPath, json);
                }
            }
            ResetLayoutMenuItem.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves the active flag from the previously active tab to the sender. A sender that is not
        /// a LayoutAnchorable only deactivates the previous tab and leaves previousContent null.
        /// </summary>
        private void Anchorable_TAB_IsActiveChanged(object sender, EventArgs e)
        {
            LayoutAnchorable currentContent = sender as LayoutAnchorable;

            if (previousContent is LayoutAnchorable previousLayoutAnchorable)
            {
                SetActiveState(previousLayoutAnchorable, false);
            }

            if (currentContent != null)
            {
                SetActiveState(currentContent, true);
            }

            previousContent = currentContent;
        }

        /// <summary>
        /// Queued at ContextIdle, so it runs after pending layout and render work. It subscribes to
        /// the pane's SelectedContent changes so that switching tabs moves the active flag, then
        /// starts InitializeAsync to mark the tab selected at startup. A null pane gets neither a
        /// subscription nor the startup check.
        /// </summary>
        public void TrackActiveTab(LayoutAnchorablePane parentPane)
        {
            Application.Current.Dispatcher.InvokeAsync(
                () =>
                {
                    if (parentPane != null)
                    {
                        parentPane.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
                        {
                            if (args.PropertyName == "SelectedContent")
                            {
                                LayoutAnchorable selectedContent =
                                    parentPane.SelectedContent as LayoutAnchorable;

                                if (previousContent is LayoutAnchorable previousAnchorable)
                                {
                                    SetActiveState(previousAnchorable, false);
                                }

                                if (selectedContent != null)
                                {
                                    SetActiveState(selectedContent, true);
                                }

                                previousContent = selectedContent;
                            }
                        };

                        // Call the InitializeAsync method without await
                        InitializeAsync();
                    }

                    // Initialize with the selected tab once its module is available
                    async void InitializeAsync()
                    {
                        // The loop tries at most ten times at 100 ms intervals, about one second,
                        // and stops early when nothing is selected. A Grid tab is marked at once;
                        // Bar and Scope tabs wait until their module's model list has entries.
                        for (int attempts = 10; attempts > 0; attempts--)
                        {
                            LayoutAnchorable selectedContent =
                                parentPane.SelectedContent as LayoutAnchorable;

                            if (selectedContent == null)
                            {
                                break;
                            }

                            if (
                                selectedContent.ContentId.Contains("Grid")
                                || (
                                    selectedContent.ContentId.Contains("Bar")
                                    && BarModule.BarModule1.barModels?.Count > 0
                                )
                                || (
                                    selectedContent.ContentId.Contains("Scope")
                                    && ScopeModule.ScopeModule1.scopeModels?.Count > 0
                                )
                            )
                            {
                                // Set the initial state
                                SetActiveState(selectedContent, true);
                                previousContent = selectedContent;

                                break;
                            }

                            // Delay for a short period before checking again
                            await Task.Delay(100);
                        }
                    }
                },
                DispatcherPriority.ContextIdle
            );
        }

        /// <summary>
        /// The ContentId is searched in a fixed order: Grid, then Bar, then Scope, so an id
        /// containing both "Bar" and "Scope" is treated as Bar. The model index is the text after
        /// the first underscore, or 0 without one. "Bar_2_" splits into "Bar", "2" and "", so
        /// barModels[2] is used, while "BarRegion" uses barModels[0].
        /// </summary>
        private void SetActiveState(LayoutAnchorable tab, bool isActive)
        {
            //Get modelID from ContentID
            //Find correct viewmodel in the specific list
            //Set IsActive Flag of that ViewModel
            //If content ID is only one contents module, then that modelID would most likely be 1

            if (tab.ContentId.Contains("Grid"))
            {
                //Grid
                GridModule.GridModel.gridModel.IsGridActive = isActive;
            }
            else if (tab.ContentId.Contains("Bar"))
            {
                int modelID = 0;
                if (tab.ContentId.Contains("_"))
                {
                    // The second piece must parse as an integer, and the index must exist in
                    // barModels; otherwise int.Parse or the list indexer throws.
                    modelID = int.Parse(tab.ContentId.Split('_')[1]);
                }

                BarModule.BarModule1.barModels[modelID].IsBarActive = isActive;
            }
            else if (tab.ContentId.Contains("Scope"))
            {
                int modelID = 0;
                if (tab.ContentId.Contains("_"))
                {
                    modelID = int.Parse(tab.ContentId.Split('_')[1]);
                }

                ScopeModule.ScopeModule1.scopeModels[modelID].IsScopeActive = isActive;
            }
        }

        /// <summary>
        /// Restarts the program without arguments, which returns to the startup choice, and ends
        /// this instance.
        /// </summary>
        private void ChooseAnotherICMenuOption_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs when the main window is closing. A connected device in slot 1 stops streaming and
        /// is powered off, the session is saved as JSON to the same per-device path StartGUI reads,
        /// this session's devices are removed, and the whole application shuts down. Shutdown also
        /// ends the static About and Engineering windows, whose own close requests are cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            var device = DeviceDictionary.GetDevDict(1);

            if (device != null)
            {
                if (BackEnd.BackEnd.Instance.CTConnected)
                {
                    device.StopStreaming();
                    device.PowerOff();
                }
            }

            // Saving needs both a session and a data path. The file name uses the current
            // DeviceName, so each device keeps its own session file.
            var json = JsonConvert.SerializeObject(Session.thisSession);
            if(Session.thisSession != null && ICModel.CurrentIC.XMLDataPath != null)
            {
                System.IO.File.WriteAllText(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json", json);
            }

            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The start button is enabled only while a combo item is selected, and
        /// StartGUIButton_Click depends on that to read SelectedValue.
        /// </summary>
        private void DeviceCombo_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e
        )
        {
            //Never allow user to continue if no product was selected
            if (DeviceCombo.SelectedIndex != -1)
            {
                StartGUIButton.IsEnabled = true;
            }
            else
            {
                StartGUIButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the static engineering window, which EngineeringWindow_Closing only ever hides,
        /// and restores it if minimised.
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

        private void EngineeringWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            EngineeringWindow.Hide();
        }

        /// <summary>
        /// An OpenFileDialog serves as a folder picker: with name and file-existence checks off and
        /// the placeholder file name, the user can confirm inside a folder without choosing a file.
        /// Confirming in "D:\xml" returns "D:\xml\Select Folder.", whose directory part plus "\"
        /// gives "D:\xml\".
        /// </summary>
        private void ChangeFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select XML Configuration Folder",
                Filter = "Folder Selection|*.*",
                InitialDirectory = ICModel.CurrentIC.XMLFolderPath,
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder."
            };

            if (dialog.ShowDialog() == true)
            {
                string folderPath = System.IO.Path.GetDirectoryName(dialog.FileName) + "\\";

                if (!string.IsNullOrWhiteSpace(folderPath))
                {
                    ICModel.CurrentIC.XMLFolderPath = folderPath;

                    // The combo is refilled from the new folder, and the folder is saved in
                    // gen.json, so ShowAvailableXML uses it at the next generic start.
                    PopulateXmlComboBox(ICModel.CurrentIC.XMLFolderPath);
                    CurrentFolderTextBlock.Text =
                        "Current Folder: " + ICModel.CurrentIC.XMLFolderPath;
                }
            }
        }

        /// <summary>
        /// Clears the combo and fills it with every ".xml" file below folderPath, in all
        /// subfolders, whose name contains "_GUI" in any case. Each entry is shown relative to the
        /// folder. The folder is then stored in GenShell and in XMLDataPath and saved. Any
        /// exception, such as an inaccessible subfolder ending the enumeration, is shown in an
        /// error box and leaves the combo partly filled.
        /// </summary>
        private void PopulateXmlComboBox(string folderPath)
        {
            DeviceCombo.Items.Clear();

            try
            {
                // Add the backslash if the folderPath doesn't end with it
                if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    folderPath += Path.DirectorySeparatorChar;
                }

                // Get files containing "_GUI" in the name within the folder and its subfolders
                string[] xmlFiles = Directory
                    .GetFiles(folderPath, "*.xml", SearchOption.AllDirectories)
                    .Where(filePath =>
                        Path.GetFileNameWithoutExtension(filePath)
                            .IndexOf("_GUI", StringComparison.OrdinalIgnoreCase) >= 0
                    )
                    .ToArray();

                foreach (var filePath in xmlFiles)
                {
                    // Check if the file path starts with the folder path and remove the prefix
                    if (filePath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        string relativeFilePath = filePath.Substring(folderPath.Length);
                        DeviceCombo.Items.Add(
                            new ComboBoxItem { Content = relativeFilePath }
                        );
                    }
                    else
                    {
                        // If the file path doesn't start with the folder path, add it as is
                        DeviceCombo.Items.Add(
                            new ComboBoxItem { Content = filePath }
                        );
                    }
                }

                // GenShell.shell must already exist, which SetupGUI ensures. A null shell would
                // throw here and end up in the error box below.
                GenShell.shell.XMLFolderPath = folderPath;
                ICModel.CurrentIC.XMLDataPath = folderPath;

                GenShell.SaveConfiguration();

                CurrentFolderTextBlock.Text =
                    "Current Folder: " + ICModel.CurrentIC.XMLFolderPath;
            }
            catch (Exception ex)
            {
                // Handle exceptions that may occur during file reading, etc.
                Xceed.Wpf.Toolkit.MessageBox.Show(
                    "Error loading XML files: " + ex.Message,
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Reloads by starting a new instance with the current FileName as one quoted argument and
        /// shutting this one down. Every view and subscription is therefore created afresh from the
        /// file as it is now on disk.
        /// </summary>
        private void ReloadXMLMenuOption_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = Application.ResourceAssembly.Location,
                    Arguments = "\"" + ICModel.CurrentIC.FileName + "\"",
                    UseShellExecute = true
                }
            );
            Application.Current.Shutdown();
        }

        //Download and install buttons are placed in the same "popup" while both use a different method except for one shared method. ("ShowUpdateAvailableOption_Click")
        private async void Install_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens in the Downloads folder of the user profile. The chosen
            // folder, not the file name, decides where the installer is saved.
            string downloadFolderPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Downloads"
            );

            var dialog = new OpenFileDialog
            {
                Title = "Select Folder To Download To",
                Filter = "Folder Selection|*.*",
                InitialDirectory = downloadFolderPath,
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder."
            };

            if (dialog.ShowDialog() == true)
            {
                string folderPath = dialog.FileName;
                string newFolderPath = System.IO.Path.GetDirectoryName(folderPath) + "\\";
                using (FtpClient client = new FtpClient(FTPChecker.DownloadFTPHost))
                {
                    // The connect, read and data-connection timeouts of 1500 ms make an
                    // unreachable server fail within seconds, and the failure is shown in a
                    // message box.
                    client.Config.ConnectTimeout = 1500;
                    client.Config.ReadTimeout = 1500;
                    client.Config.DataConnectionConnectTimeout = 1500;
                    try
                    {
                        client.Connect();
                    }
                    catch (Exception)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(
                            "Could not connect to FTP server.",
                            "ERROR",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                        );
                        return;
                    }

                    // The download runs on a thread-pool thread. Its progress callback goes back
                    // to the UI thread through Dispatcher.Invoke, because the progress bar may
                    // only be changed there; FluentFTP reports Progress as a percentage.
                    DownloadingPanel.Visibility = Visibility.Visible;

                    // Start the download asynchronously
                    FtpStatus result = await Task.Run(
                        () =>
                            client.DownloadFile(
                                newFolderPath + "\\" + FTPChecker.LatestFileName,
                                FTPChecker.LatestUpdateURL,
                                FtpLocalExists.Overwrite,
                                FtpVerify.None,
                                p =>
                                {
                                    // Update the UI asynchronously
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // Adjust the progress bar value based on the downloaded size
                                        DownloadProgressBar.Value = p.Progress;
                                    });
                                }
                            )
                    );

                    // Check the result after the download
                    if (result.IsSuccess())
                    {
                        txtDownloadStatus.Text = "Download Done";
                    }
                    else if (result.IsFailure())
                    {
                        txtDownloadStatus.Text = "Download Failed";
                        // A failed download only updates the status text, and the installer is not
                        // started.
                        return;
                    }

                    // The downloaded installer is started from the chosen folder, and this
                    // application shuts down right after.
                    Process.Start(newFolderPath + "/" + FTPChecker.LatestFileName);
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Works like Install_Click, except that the installer is only saved, not started, and the
        /// application keeps running. A connection failure also names the host and the error
        /// message.
        /// </summary>
        private async void Download_Click(object sender, RoutedEventArgs e)
        {
            string downloadFolderPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Downloads"
            );

            var dialog = new OpenFileDialog
            {
                Title = "Select Folder To Download To",
                Filter = "Folder Selection|*.*",
                InitialDirectory = downloadFolderPath,
                ValidateNames = false,
                CheckFileExists = false,
                CheckPathExists = true,
                FileName = "Select Folder."
            };

            if (dialog.ShowDialog() == true)
            {
                string folderPath = dialog.FileName;
                string newFolderPath = System.IO.Path.GetDirectoryName(folderPath) + "\\";
                using (FtpClient client = new FtpClient(FTPChecker.DownloadFTPHost))
                {
                    client.Config.ConnectTimeout = 1500;
                    client.Config.ReadTimeout = 1500;
                    client.Config.DataConnectionConnectTimeout = 1500;
                    try
                    {
                        client.Connect();
                    }
                    catch (Exception er)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(
                            "Could not connect to FTP server '" + FTPChecker.DownloadFTPHost + "': " + er.Message,
                            "ERROR",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error
                        );
                        return;
                    }

                    DownloadingPanel.Visibility = Visibility.Visible;

                    // Start the download asynchronously
                    FtpStatus result = await Task.Run(
                        () =>
                            client.DownloadFile(
                                newFolderPath + "\\" + FTPChecker.LatestFileName,
                                FTPChecker.LatestUpdateURL,
                                FtpLocalExists.Overwrite,
                                FtpVerify.None,
                                p =>
                                {
                                    // Update the UI asynchronously
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // Adjust the progress bar value based on the downloaded size
                                        DownloadProgressBar.Value = p.Progress;
                                    });
                                }
                            )
                    );

                    // Check the result after the download
                    if (result.IsSuccess())
                    {
                        txtDownloadStatus.Text = "Download Done";
                    }
                    else if (result.IsFailure())
                    {
                        txtDownloadStatus.Text = "Download Failed";
                    }
                }
            }
        }

        /// <summary>
        /// Hides the update notification and the download panel, and leaves the update option
        /// visible so the check can be run again by hand.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            UpdateNotification.Visibility = Visibility.Collapsed;
            DownloadingPanel.Visibility = Visibility.Collapsed;
            ShowUpdateAvailableOption.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A manual check uses the accessibility test that can show its own error, unlike the
        /// silent one at startup. A newer version fills the notification; otherwise a message says
        /// the software is up to date. An unreachable server adds nothing further here.
        /// </summary>
        private async void ShowUpdateAvailableOption_Click(object sender, RoutedEventArgs e)
        {
            if (FTPChecker.IsFTPAccessible())
            {
                //If true, the user needs to update
                if (await FTPChecker.CheckForGenGUIUpdate())
                {
                    FillUpdateNotification();
                }
                else
                {
                    //Generic Software up to date
                    Xceed.Wpf.Toolkit.MessageBox.Show(
                        "Generic Software is up to date",
                        "Notification",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information
                    );
                }
            }
        }
    }
}
