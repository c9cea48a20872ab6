using CommonModule.XMLErrorMessages;
using Prism.Modularity;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;

namespace CommonModule
{
    /// <summary>
    /// Shared state for the current chip and session. The static CurrentIC instance is the shared
    /// copy, and the constructor sets nothing beyond the field defaults.
    /// </summary>
    public class ICModel : INotifyPropertyChanged
    {


        #region DataPaths
        /// <summary>
        /// The path ends in a backslash, so a file name can be appended directly. It is built once,
        /// from the local application data folder for the current user.
        /// </summary>
        public string XMLFolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Obvevo\Generic Software\";









        #endregion

        #region Variables

        /// <summary>
        /// This is readonly so that every lock statement using it locks on the same object.
        /// </summary>
        public readonly Object listLock = new Object();

        /// <summary>
        /// This and SessionID are public fields, not properties, so WPF bindings cannot target them
        /// and assigning them raises no change event.
        /// </summary>
        public string MultiDeviceName;

        public string SessionID;

        private ObservableCollection<XMLValidatorMessage> _errors = new ObservableCollection<XMLValidatorMessage>();
        /// <summary>
        /// list of errors
        /// </summary>
        public ObservableCollection<XMLValidatorMessage> Errors
        {
            get { return _errors; }
            // This raises Errors only when the whole collection is replaced. Adding or removing
            // items is reported by the ObservableCollection itself.
            set
            {
                _errors = value;
                OnPropertyChanged("Errors");
            }
        }

        /// <summary>
        /// View of the errors
        /// </summary>
        public ICollectionView ErrorsView { get; set; }
        /// <summary>
        /// Defaults to true, so streaming is stopped during COMM operations unless this is turned
        /// off.
        /// </summary>
        private bool _dostopstreamingduringcomms = true;
        /// <summary>
        /// Selects whether or not stream should be stoppd during COMM operations
        /// </summary>
        public bool DoStopStreamingDuringComms
        {
            get { return _dostopstreamingduringcomms; }
            set
            {
                _dostopstreamingduringcomms = value;
                OnPropertyChanged("DoStopStreamingDuringComms");
            }
        }

        private string _devicename;
        /// <summary>
        /// name of the devices being used
        /// </summary>
        public string DeviceName
        {
            get { return _devicename; }
            // The DeviceName setter raises no change event, so a bound view does not refresh when
            // this is assigned. FileName behaves the same way.
            set
            {
                _devicename = value;
            }
        }

        private string _filename;
        /// <summary>
        /// name of the XML file
        /// </summary>
        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
            }
        }


        /// <summary>
        /// name of the multi XML file
        /// </summary>
        public string MultiXMLFileName { get; set; }


        /// <summary>
        /// is true if communications should start and receiving messages
        /// </summary>
        public bool SetupStreaming { get; set; }

        /// <summary>
        /// if driver loading worked
        /// </summary>
        public bool DoListen { get; set; }

        /// <summary>
        /// Is false if IC is not streaming data
        /// </summary>
        public bool IsStreaming { get; set; }

        /// <summary>
        /// is used to see if we need to stop trying to communicate
        /// </summary>
        public bool StopTryingComms { get; set; }

        /// <summary>
        /// Is true once the streaming has been set up by setting the streaming
        /// options and enabling the LoggerLight
        /// </summary>
        public bool IsCTSetup { get; set; }

        /// <summary>
        /// Represents the folder location where saved data will be kept.
        /// </summary>
        public string AppDataPath { get; set; }

        /// <summary>
        /// XML folder path
        /// </summary>
        public string XMLDataPath { get; set; }

        /// <summary>
        /// If the IC has modules with version above 6.0
        /// </summary>
        public bool Is700VersioningEnabled { get; set; }

        public bool IsStandaloneMode { get; set; }

        /// <summary>
        /// All refresh rates default to 30 Hz, about 33 ms between updates. Values are stored as
        /// given, with no check for zero or negative numbers.
        /// </summary>
        private int _barRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the Bar Value module
        /// </summary>
        public int BarRefreshRate
        {
            get { return _barRefreshRate; }
            set
            {
                _barRefreshRate = value;
                OnPropertyChanged("BarRefreshRate");
            }
        }

        private int _scopeRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the Scope module
        /// </summary>
        public int ScopeRefreshRate
        {
            get { return _scopeRefreshRate; }
            set
            {
                _scopeRefreshRate = value;
                OnPropertyChanged("ScopeRefreshRate");
            }
        }

        private int _eventsRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the Event Module
        /// </summary>
        public int EventsRefreshRate
        {
            get { return _eventsRefreshRate; }
            set
            {
                _eventsRefreshRate = value;
                OnPropertyChanged("EventsRefreshRate");
            }
        }

        /// <summary>
        /// Defaults to 300. Like the refresh rates, it is stored without a range check.
        /// </summary>
        private int _eventsDisplayTime = 300;
        /// <summary>
        /// display time for the Event Module
        /// </summary>
        public int EventsDisplayTime
        {
            get { return _eventsDisplayTime; }
            set
            {
                _eventsDisplayTime = value;
                OnPropertyChanged("EventsDisplayTime");
            }
        }


        private int _xyRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the XY Scope module
        /// </summary>
        public int XYRefreshRate
        {
            get { return _xyRefreshRate; }
            set
            {
                _xyRefreshRate = value;
                OnPropertyChanged("XYRefreshRate");
            }
        }

        private int _textModuleRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the text output module
        /// </summary>
        public int TextModuleRefreshRate
        {
            get { return _textModuleRefreshRate; }
            set
            {
                _textModuleRefreshRate = value;
                OnPropertyChanged("TextModuleRefreshRate");
            }
        }

        private int _trackpadRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the Trackpad module
        /// </summary>
        public int TrackpadRefreshRate
        {
            get { return _trackpadRefreshRate; }
            set
            {
                _trackpadRefreshRate = value;
                OnPropertyChanged("TrackpadRefreshRate");
            }
        }

        private int _sliderRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the Slider module
        /// </summary>
        public int SliderRefreshRate
        {
            get { return _sliderRefreshRate; }
            set
            {
                _sliderRefreshRate = value;
                OnPropertyChanged("SliderRefreshRate");
            }
        }

        private int _keyscanRefreshRate = 30;
        /// <summary>
        /// refresh rate in Hz for the keyscan module
        /// </summary>
        public int KeyScanRefreshRate
        {
            get { return _keyscanRefreshRate; }
            set
            {
                _keyscanRefreshRate = value;
                OnPropertyChanged("KeyScanRefreshRate");
            }
        }

        /// <summary>
        /// Defaults to 500. Unlike the notifying properties, this one raises no change event when
        /// it is set.
        /// </summary>
        public int ATIDelay { get; set; } = 500;

        /// <summary>
        /// The default of 50 ms gives 20 reports per second. The setter raises a change event with
        /// the literal property name.
        /// </summary>
        private int _reportintervalms = 50;
        /// <summary>
        /// report interval in milliseconds
        /// </summary>
        public int ReportInterval_ms
        {
            get { return _reportintervalms; }
            set
            {
                _reportintervalms = value;
                OnPropertyChanged("ReportInterval_ms");
            }
        }

        /// <summary>
        /// The XML document itself.
        /// </summary>
        public XmlDocument ICDocument { get; set; }

        /// <summary>
        /// The General settings XML data
        /// </summary>
        public XmlDocument GeneralDocument { get; set; }

        /// <summary>
        /// if the files used in the GUI were opend with a file
        /// </summary>
        public bool IsGUIOpenedWithFile { get; set; }

        /// <summary>
        /// Refers to IC being reset
        /// </summary>
        public bool AckResetSet { get; set; }

        /// <summary>
        /// Refers to the app waiting for the IC to be reset
        /// </summary>
        public bool WaitForAckReset { get; set; }

        /// <summary>
        /// this string holds the data sheet URL for the current device
        /// </summary>
        public string DatasheetURL { get; set; }

        /// <summary>
        /// this string holds the product page URL for the current device
        /// </summary>
        public string ProductPageURL { get; set; }

        /// <summary>
        /// holds the version of the device being used
        /// </summary>
        public List<int> CurrentDeviceVersion { get; set; }

        /// <summary>
        /// holds the version of the device as bytes
        /// </summary>
        public byte[] DeviceVersionBytes { get; set; } = new byte[4];

        /// <summary>
        /// holds the path of settings to be logged
        /// </summary>
        public Dictionary<String, int> SettingPathsForMath_Logging { get; set; } = new Dictionary<String, int>();

        /// <summary>
        /// Is True if the IC is in Event Mode
        /// </summary>
        public bool IsICInEventMode { get; set; }

        #endregion


        /// <summary>
        /// Does nothing when no handler is subscribed. The name passed must match the property name
        /// exactly, or bindings will not update.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICModel()
        {

        }

        /// <summary>
        /// Created once when the type is first used. The field is public and not readonly, so
        /// callers may replace the shared instance.
        /// </summary>
        public static ICModel CurrentIC = new ICModel();

        /// <summary>
        /// A plain Dictionary. Reading a key that was never added through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, bool> GestureDemoEvents = new Dictionary<string, bool>();
    }
}
