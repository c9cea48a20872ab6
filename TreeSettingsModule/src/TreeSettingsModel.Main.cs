using CommonModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using TreeSettingsModule.PopUpSettings;

namespace TreeSettingsModule
{
    /// <summary>
    /// The main part of the settings tree's model: its state, the change watch and the bound
    /// properties. The other pieces (TreeSettingsModel.cs, .SetupTree.cs, .Read.cs, .Write.cs and
    /// the pieces named by the controls they build) build the tree, read, write and import.
    /// </summary>
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        public TreeSettingsModel()
        {
            bgW_UpdateSettingsBindings = new BackgroundWorker();
            bgW_UpdateSettingsBindings.DoWork += BgW_UpdateSettingsBindings_DoWork;
            bgW_UpdateSettingsBindings.RunWorkerCompleted += BgW_UpdateSettingsBindings_RunWorkerCompleted;
            bgW_RestartStreaming = new BackgroundWorker();
            bgW_RestartStreaming.DoWork += BgW_RestartStreaming_DoWork;

            // Watches the tree for settings that differ from what was last read from the chip.
            dt = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            dt.Tick += Dt_Tick;
        }

        #region Change watch

        /// <summary>Runs while the tree shows the chip's settings; stopped during reads and writes.</summary>
        public DispatcherTimer dt;

        /// <summary>
        /// Packs every byte from its settings and marks the bytes that differ from the snapshot of
        /// the last read; the status shows whether there is anything to write.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            bool anyChanged = false;
            foreach (KeyValuePair<string, ByteModel> entry in ByteDictionary.byteDict)
            {
                entry.Value.CalculateHexValueFromProperties();
                entry.Value.Changed = ByteDictionary.prevbyteDict.TryGetValue(entry.Key, out ByteModel read)
                    && read.HexValue != entry.Value.HexValue;
                anyChanged |= entry.Value.Changed;
            }

            ChangesMade = anyChanged;
            NoChanges = !anyChanged;
            if (anyChanged)
            {
                SettingsStatusText = "Changes not written";
                SettingsStatusColor = Brushes.Red;
            }
            else
            {
                SettingsStatusText = "Settings up to date";
                SettingsStatusColor = Brushes.Green;
            }
        }

        /// <summary>Starts the change watch again (the counterpart of StopListeningForTreeChange).</summary>
        public void StartListeningForTreeChange()
        {
            dt.Start();
            treeModel.TreeButtonEnabled = true;
        }

        private bool _noChanges = true;
        public bool NoChanges { get => _noChanges; set => Set(ref _noChanges, value); }

        private bool _changesMade;
        public bool ChangesMade { get => _changesMade; set => Set(ref _changesMade, value); }

        private string _settingsStatusText = "";
        public string SettingsStatusText { get => _settingsStatusText; set => Set(ref _settingsStatusText, value); }

        private SolidColorBrush _settingsStatusColor = Brushes.Green;
        public SolidColorBrush SettingsStatusColor { get => _settingsStatusColor; set => Set(ref _settingsStatusColor, value); }

        private bool _treeButtonEnabled;
        /// <summary>Read, write and the other tree buttons; off while the chip is busy.</summary>
        public bool TreeButtonEnabled { get => _treeButtonEnabled; set => Set(ref _treeButtonEnabled, value); }

        #endregion

        #region Read and write state

        /// <summary>/IC/Modules/Tree of the current chip XML.</summary>
        public XmlNode TreeNode { get; set; }

        /// <summary>The replies of the last read, one per memory block of the tree.</summary>
        public List<byte[]> LastReadData { get; set; } = new List<byte[]>();

        /// <summary>Memory block being read or written: its start address (hex digits) and size.</summary>
        public string StartAddress { get; set; }
        public int AmountOfBytes { get; set; }

        /// <summary>Byte index for the next two-byte setting of a block whose bytes give no index.</summary>
        public int address_offset_counter { get; set; }

        /// <summary>Stop streaming while the settings are read or written.</summary>
        public bool DoStopStreamingDuringComms { get; set; }

        /// <summary>Whether the chip's Buttons module has the reconfigure button, pressed after a write.</summary>
        public bool IsReconfigureDeviceButtonAvailable { get; set; }

        #endregion

        #region .h files

        /// <summary>Prefix of the define names in .h files.</summary>
        public string HFilePrefix { get; set; } = "";

        /// <summary>IQS625: 1-based entry of the hall ATI arrays to take from a .h file (0: none).</summary>
        public int TrimValue { get; set; }

        /// <summary>IQS625: the hall-wheel calibration's ATI target byte (with its base) for each trim value, left and right.</summary>
        public List<byte> LeftATISettings { get; set; }

        public List<byte> RightATISettings { get; set; }

        /// <summary>Write an imported .h file to the chip.</summary>
        public bool DoWriteHFile { get; set; } = true;

        private Visibility _loadLastSettingsVisibility = Visibility.Hidden;
        /// <summary>The "load last written settings" link.</summary>
        public Visibility LoadLastSettingsVisibility { get => _loadLastSettingsVisibility; set => Set(ref _loadLastSettingsVisibility, value); }

        #endregion

        #region Hex and Mastery export

        /// <summary>The bytes of the hex file's settings block by their HexIndex.</summary>
        public Dictionary<int, ByteModel> HexFileDictionary { get; set; } = new Dictionary<int, ByteModel>();

        /// <summary>The Mastery transactions of a hex file ("FFFF","FFFF" for a free slot).</summary>
        public List<(string, string)> MasteryHexDictionary { get; set; } = new List<(string, string)>();

        /// <summary>Transactions to add to a Mastery, and which of them the user chose.</summary>
        public List<(string, string)> newTransactions { get; set; } = new List<(string, string)>();
        public List<bool> TransactionAddingList { get; set; } = new List<bool>();

        /// <summary>The lines of the hex file being exported.</summary>
        public List<string> IntelHexFile { get; set; } = new List<string>();

        /// <summary>Address and length of the settings block in the hex file.</summary>
        public ushort HexSettingsStartAddress { get; set; }
        public int AmountOfHexBytes { get; set; }

        /// <summary>Version of the application in the hex file, for the export's file name.</summary>
        public string AppMajorVersion { get; set; } = "";
        public string AppMinorVersion { get; set; } = "";

        private Visibility _exportHexButtonVisibility = Visibility.Collapsed;
        public Visibility ExportHexButtonVisibility { get => _exportHexButtonVisibility; set => Set(ref _exportHexButtonVisibility, value); }

        private Visibility _exportMasteryHexButtonVisibility = Visibility.Collapsed;
        public Visibility ExportMasteryHexButtonVisibility { get => _exportMasteryHexButtonVisibility; set => Set(ref _exportMasteryHexButtonVisibility, value); }

        #endregion

        #region User level and view state

        private bool _isAdvanced;
        public bool IsAdvanced { get => _isAdvanced; set => Set(ref _isAdvanced, value); }

        private bool _isEngineering;
        public bool IsEngineering
        {
            get => _isEngineering;
            set
            {
                Set(ref _isEngineering, value);
                OnPropertyChanged(nameof(IsEngineeringVisibility));
                OnPropertyChanged(nameof(EngineeringButtonVisibility));
            }
        }

        // The shell sets these with IsEngineering when it toggles engineering mode (Ctrl+E).
        private Visibility _isEngineeringVisibility = Visibility.Collapsed;
        public Visibility IsEngineeringVisibility { get => _isEngineeringVisibility; set => Set(ref _isEngineeringVisibility, value); }
        private Visibility _engineeringButtonVisibility = Visibility.Collapsed;
        public Visibility EngineeringButtonVisibility { get => _engineeringButtonVisibility; set => Set(ref _engineeringButtonVisibility, value); }
        /// <summary>The shell's "Reload XML": an engineering option in the generic program.</summary>
        private Visibility _reloadButtonVisibility = Visibility.Collapsed;
        public Visibility ReloadButtonVisibility { get => _reloadButtonVisibility; set => Set(ref _reloadButtonVisibility, value); }

        /// <summary>The generic program (any chip XML) rather than a chip's own build.</summary>
        public bool IsGenericSoftware { get; set; }

        /// <summary>True until the tree has been built once.</summary>
        public bool IsFirstTreeSetup { get; set; } = true;

        private Visibility _deviceComboVisibility = Visibility.Collapsed;
        public Visibility DeviceComboVisibility { get => _deviceComboVisibility; set => Set(ref _deviceComboVisibility, value); }

        private Visibility _expandButtonVisibility = Visibility.Collapsed;
        public Visibility ExpandButtonVisibility { get => _expandButtonVisibility; set => Set(ref _expandButtonVisibility, value); }

        private Visibility _hFileDemoButtonsVisibility = Visibility.Visible;
        /// <summary>Blocks shown only without a stored memory (EEPROM) on the board.</summary>
        public Visibility HFileDemoButtonsVisibility { get => _hFileDemoButtonsVisibility; set => Set(ref _hFileDemoButtonsVisibility, value); }

        private Visibility _eEPROMDemoButtonsVisibility = Visibility.Collapsed;
        public Visibility EEPROMDemoButtonsVisibility { get => _eEPROMDemoButtonsVisibility; set => Set(ref _eEPROMDemoButtonsVisibility, value); }

        /// <summary>The device chosen on a tool with several devices ("name:").</summary>
        public string SelectedDeviceName { get; set; }

        #endregion

        #region Standalone and event mode

        /// <summary>The setting that puts the chip in standalone mode, and its value that does.</summary>
        public XmlNode StandAloneNode { get; set; }
        public int StandAloneValue;
        public bool IsStandAloneModeDefined { get; set; }

        /// <summary>The setting that puts the chip in event mode, and its value that does.</summary>
        public XmlNode EventModeNode { get; set; }
        public int EventModeValue;
        public bool IsEventModeDefined { get; set; }

        public bool IsStreamingStoppedForStandalone_DS200 { get; set; }

        /// <summary>The bar enable bits, one list per bar module, found on the first check.</summary>
        public bool FirstBarEnableBitsCheck { get; set; } = true;
        public List<List<PropertyModel>> BarEnableBitProperties { get; set; } = new List<List<PropertyModel>>();

        #endregion

        #region Pop-up settings

        public List<MultipleSettingsControl> MultipleSettingsControls { get; set; } = new List<MultipleSettingsControl>();

        public IQS7221CustomPopUpSettings IQS7221CustomSettings { get; set; }

        /// <summary>Pop-up state while a "select all" control sets a group of controls.</summary>
        public bool DontUpdate { get; set; }
        public bool SelectAllClick { get; set; }
        public Dictionary<string, Control> SelectAllControls { get; set; } = new Dictionary<string, Control>();

        /// <summary>Sliders whose formulas use the chip version or other settings.</summary>
        public List<UIElement> properties_containing_version_arguments { get; set; } = new List<UIElement>();
        public List<UIElement> properties_containing_tree_arguments { get; set; } = new List<UIElement>();

        #endregion

        #region Trackpad input grid

        /// <summary>Per input-grid setting: its cells' controls by "row-col".</summary>
        public Dictionary<string, Dictionary<string, UIElement>> TrackpadInputGridDictionary { get; set; } = new Dictionary<string, Dictionary<string, UIElement>>();
        public System.Collections.ObjectModel.ObservableCollection<string> TrackpadInputGridFinalValues { get; set; } = new System.Collections.ObjectModel.ObservableCollection<string>();
        public System.Collections.ObjectModel.ObservableCollection<int> TrackpadInputGridSelectedValues { get; set; } = new System.Collections.ObjectModel.ObservableCollection<int>();
        public System.Collections.ObjectModel.ObservableCollection<string> TrackpadInputGridSelectedValuesText { get; set; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        #endregion
    }
}
