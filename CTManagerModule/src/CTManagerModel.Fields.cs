/*
 * Holds the state of the CT manager model: backing fields with starting values for settings the
 * view binds to, counters and block arrays for streaming, and DS200 settings exposed as notifying
 * properties. Most settings are groups of bools in which one member starts true, such as medium
 * comms speed, pull-up enabled, ready active low, ready pin 10 and Fast Plus bus speed. Every
 * DS200 property setter stores its value and then raises PropertyChanged through
 * OnPropertyChanged; the SPI settings are plain auto-properties that notify nothing. The DS200 I2C
 * address is stored once as a byte, and its two-digit hex text is computed from that byte on each
 * read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using BackEnd;

namespace CTManagerModule
{
    /// <summary>
    /// The backing fields of the properties in CTManagerModel.cs, the streaming counters, and the DS200 settings that
    /// the engineering panel binds to. Defaults are the chip XML's CTSettings defaults (SetupCTManager) and the DS200
    /// defaults of CTManagerModel.CTQueue.cs.
    /// </summary>
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        private double _variablevoltage = 3.3;
        /// <summary>
        /// Comms speed choices: of slow, medium and fast, only medium starts true.
        /// </summary>
        private bool _commsspeed_slow;
        private bool _commsspeed_medium = true;
        private bool _commsspeed_fast;
        /// <summary>
        /// Pull-up choices: enabled starts true and disabled false, so the pair begins consistent.
        /// </summary>
        private bool _pullup_enabled = true;
        private bool _pullup_disabled;
        /// <summary>
        /// Ready mode choices: no-ready and active-high start false, and active-low starts true.
        /// </summary>
        private bool _nordy;
        private bool _rdyactivehigh;
        private bool _rdyactivelow = true;
        private bool _i2cpollingenabled = true;
        /// <summary>
        /// Ready pin choices: only pin 10 starts selected.
        /// </summary>
        private bool _rdypin6;
        private bool _rdypin8;
        private bool _rdypin10 = true;
        private int _commstype = 9;
        private int _ictype = 4;
        private int _pollingspeed = 100;
        private int _pollingsduration = 3000;
        /// <summary>
        /// Zero until streaming is turned on.
        /// </summary>
        private byte _streamingenable;
        private bool _readingatinterval;
        private int _readintervaldelay = 1000;
        /// <summary>
        /// The file button starts disabled, while the export and import buttons below start
        /// enabled.
        /// </summary>
        private bool _hfilebuttonenabled;
        private bool _startbutton;
        private bool _stopbutton;
        private bool _ctsetup;
        private bool _ctstreaming;
        private bool _exporthbutton = true;
        private bool _importhbutton = true;
        private string _selecteddevice;
        private Visibility _starticonvisibility = Visibility.Visible;
        /// <summary>
        /// The text and the byte below start on the same address, because "44" read as hex is 0x44,
        /// which is 68 decimal.
        /// </summary>
        private string _i2caddresstext = "44";
        private byte _i2caddress = 0x44;
        private bool _docheckforeeprom;
        private string _versionappproduct;
        private string _versionappmajor;
        private string _versionappminor;
        private string _versionapppatch;
        private string _versionlibproduct;
        private string _versionlibmajor;
        private string _versionlibminor;
        private string _versionlibpatch;
        private string _selectediqsdevice;
        /// <summary>
        /// The EEPROM import button starts disabled.
        /// </summary>
        private bool _importEEPROMButtonEnabled;

        // ---- streaming state ----
        /// <summary>Counts complete samples; the key of the sample's time in TimestampConverter.seriesTimeMaps.</summary>
        public int stamp_counter;
        /// <summary>
        /// DS200 packet and identifier counters start at 0.
        /// </summary>
        private int packetcounter_ds200;
        private int streamingidentifierscounter_ds200;
        /// <summary>Packets of 32 bytes that make up one CT210 sample.</summary>
        public int AmountOfPackets;
        /// <summary>
        /// Byte counts start at 0 until a block layout is set.
        /// </summary>
        public int AmountOfBytes;
        public int AmountOfTrackpadBytes;
        /// <summary>Streamed blocks that AddVariableLengthStreaming added for the trackpad.</summary>
        public int AmountOfIndicesToRemove;
        /// <summary>The streamed blocks as the tool is told them: start addresses (8 or 16 bit) and lengths.</summary>
        public byte[] adress_array = new byte[0];
        /// <summary>
        /// These start as empty arrays, not null, so their Length is 0 before any blocks are set.
        /// </summary>
        public ushort[] adress_array_16bit = new ushort[0];
        public int[] length_array = new int[0];
        /// <summary>Set once the first logged sample has given LoggingModel its initial_stamp_counter.</summary>
        public bool IsLoggingStart;
        /// <summary>
        /// False until the streaming data has been set up.
        /// </summary>
        private bool isStreamingDataSetup;
        public bool isStreamingPaused;
        /// <summary>CTSettings@PowerOnResetWindowAddress is set: the chip only answers right after power-on.</summary>
        public bool IsPORActive;
        /// <summary>
        /// False until a connection is made.
        /// </summary>
        public bool isConnectionMade;
        /// <summary>The device list has been filled; cleared to have ListenForDeviceChange fill it again.</summary>
        public bool isDeviceListDone;
        public bool IQSDeviceListAvailable;
        /// <summary>
        /// Null until a device has been selected once.
        /// </summary>
        public string PrevSelectedDevice;
        /// <summary>The thread that empties the CT210's stream queue (HandleQueue); one per connected tool.</summary>
        private System.Threading.Thread streamingThread;
        private object streamingQueueOwner;
        /// <summary>
        /// Starts false, so device listening is off until it is started.
        /// </summary>
        private bool isListeningForDevices;

        // ---- DS200 ----
        private bool _ds200_voltage_1_8V_Selected;
        /// <summary>
        /// Starts at the same 0x44 as the general I2C address.
        /// </summary>
        private byte _ds200_i2caddress = 0x44;
        private int _ds200_pollinginterval = 10;
        private bool _ds200_polling_enabled = true;
        /// <summary>
        /// None of the five force-comms choices starts selected.
        /// </summary>
        private bool _ds200_forcecomms_disable_selected;
        private bool _ds200_forcecomms_start_selected;
        private bool _ds200_forcecomms_end_selected;
        private bool _ds200_forcecomms_startend_selected;
        private bool _ds200_forcecomms_stretch_selected;
        /// <summary>
        /// Of the four bus-speed choices, only Fast Plus starts selected.
        /// </summary>
        private bool _ds200_busspeed_standard_selected;
        private bool _ds200_busspeed_fast_selected;
        private bool _ds200_busspeed_fastplus_selected = true;
        private bool _ds200_busspeed_fastplusplus_selected;
        /// <summary>
        /// Ready active low starts selected and active high does not.
        /// </summary>
        private bool _ds200_readyactive_low_selected = true;
        private bool _ds200_readyactive_high_selected;
        /// <summary>
        /// All the GPIO8 frequency flags declared here start false.
        /// </summary>
        private bool _ds200gpio8freq16MHz;
        private bool _ds200gpio8freq8MHz;
        private bool _ds200gpio8freq4MHz;
        private bool _ds200gpio8freq2MHz;
        private bool _ds200gpio8freq1MHz;
        /// <summary>
        /// Starts false, so the first EEPROM button press probes for the EEPROM.
        /// </summary>
        private bool _iseeprompresentbool;

        /// <summary>
        /// Each property here stores the value and then raises PropertyChanged with its own name
        /// through nameof. No equality check is made, so assigning the value already held still
        /// notifies bindings.
        /// </summary>
        public double DS200_Voltage { get => _ds200_voltage; set { _ds200_voltage = value; OnPropertyChanged(nameof(DS200_Voltage)); } }
        public bool DS200_Voltage_1_8V_Selected { get => _ds200_voltage_1_8V_Selected; set { _ds200_voltage_1_8V_Selected = value; OnPropertyChanged(nameof(DS200_Voltage_1_8V_Selected)); } }
        public bool DS200_Voltage_3_3V_Selected { get => _ds200_voltage_3_3V_Selected; set { _ds200_voltage_3_3V_Selected = value; OnPropertyChanged(nameof(DS200_Voltage_3_3V_Selected)); } }
        public int DS200_ReadyIO { get => _ds200_readyio; set { _ds200_readyio = value; OnPropertyChanged(nameof(DS200_ReadyIO)); } }
        /// <summary>
        /// These four hold values of DS200_constants enums rather than bool groups.
        /// </summary>
        public DS200_constants.FORCE_COMMS DS200_ForceComms { get => _ds200_forcecomms; set { _ds200_forcecomms = value; OnPropertyChanged(nameof(DS200_ForceComms)); } }
        public DS200_constants.INTERRUPT_STATE_SELECT DS200_InterruptState { get => _ds200_interrupt_state; set { _ds200_interrupt_state = value; OnPropertyChanged(nameof(DS200_InterruptState)); } }
        public DS200_constants.BUS_SPEED DS200_BusSpeed { get => _bus_speed; set { _bus_speed = value; OnPropertyChanged(nameof(DS200_BusSpeed)); } }
        public DS200_constants.DEVICE_POLLING_STATE DS200_PollingState { get => _ds200_polling_state; set { _ds200_polling_state = value; OnPropertyChanged(nameof(DS200_PollingState)); } }
        public int DS200_PollingInterval { get => _ds200_pollinginterval; set { _ds200_pollinginterval = value; OnPropertyChanged(nameof(DS200_PollingInterval)); } }
        public bool DS200_Polling_Enabled { get => _ds200_polling_enabled; set { _ds200_polling_enabled = value; OnPropertyChanged(nameof(DS200_Polling_Enabled)); } }
        public bool DS200_ForceComms_Disable_Selected { get => _ds200_forcecomms_disable_selected; set { _ds200_forcecomms_disable_selected = value; OnPropertyChanged(nameof(DS200_ForceComms_Disable_Selected)); } }
        public bool DS200_ForceComms_Start_Selected { get => _ds200_forcecomms_start_selected; set { _ds200_forcecomms_start_selected = value; OnPropertyChanged(nameof(DS200_ForceComms_Start_Selected)); } }
        public bool DS200_ForceComms_End_Selected { get => _ds200_forcecomms_end_selected; set { _ds200_forcecomms_end_selected = value; OnPropertyChanged(nameof(DS200_ForceComms_End_Selected)); } }
        public bool DS200_ForceComms_StartEnd_Selected { get => _ds200_forcecomms_startend_selected; set { _ds200_forcecomms_startend_selected = value; OnPropertyChanged(nameof(DS200_ForceComms_StartEnd_Selected)); } }
        public bool DS200_ForceComms_Stretch_Selected { get => _ds200_forcecomms_stretch_selected; set { _ds200_forcecomms_stretch_selected = value; OnPropertyChanged(nameof(DS200_ForceComms_Stretch_Selected)); } }
        public bool DS200_BusSpeed_Standard_Selected { get => _ds200_busspeed_standard_selected; set { _ds200_busspeed_standard_selected = value; OnPropertyChanged(nameof(DS200_BusSpeed_Standard_Selected)); } }
        public bool DS200_BusSpeed_Fast_Selected { get => _ds200_busspeed_fast_selected; set { _ds200_busspeed_fast_selected = value; OnPropertyChanged(nameof(DS200_BusSpeed_Fast_Selected)); } }
        public bool DS200_BusSpeed_FastPlus_Selected { get => _ds200_busspeed_fastplus_selected; set { _ds200_busspeed_fastplus_selected = value; OnPropertyChanged(nameof(DS200_BusSpeed_FastPlus_Selected)); } }
        public bool DS200_BusSpeed_FastPlusPlus_Selected { get => _ds200_busspeed_fastplusplus_selected; set { _ds200_busspeed_fastplusplus_selected = value; OnPropertyChanged(nameof(DS200_BusSpeed_FastPlusPlus_Selected)); } }
        public bool DS200_ReadyActive_Low_Selected { get => _ds200_readyactive_low_selected; set { _ds200_readyactive_low_selected = value; OnPropertyChanged(nameof(DS200_ReadyActive_Low_Selected)); } }
        public bool DS200_ReadyActive_High_Selected { get => _ds200_readyactive_high_selected; set { _ds200_readyactive_high_selected = value; OnPropertyChanged(nameof(DS200_ReadyActive_High_Selected)); } }
        public bool DS200GPIO8FreqOff { get => _ds200gpio8freqOff; set { _ds200gpio8freqOff = value; OnPropertyChanged(nameof(DS200GPIO8FreqOff)); } }
        public bool DS200GPIO8Freq16MHz { get => _ds200gpio8freq16MHz; set { _ds200gpio8freq16MHz = value; OnPropertyChanged(nameof(DS200GPIO8Freq16MHz)); } }
        public bool DS200GPIO8Freq8MHz { get => _ds200gpio8freq8MHz; set { _ds200gpio8freq8MHz = value; OnPropertyChanged(nameof(DS200GPIO8Freq8MHz)); } }
        public bool DS200GPIO8Freq4MHz { get => _ds200gpio8freq4MHz; set { _ds200gpio8freq4MHz = value; OnPropertyChanged(nameof(DS200GPIO8Freq4MHz)); } }
        public bool DS200GPIO8Freq2MHz { get => _ds200gpio8freq2MHz; set { _ds200gpio8freq2MHz = value; OnPropertyChanged(nameof(DS200GPIO8Freq2MHz)); } }
        public bool DS200GPIO8Freq1MHz { get => _ds200gpio8freq1MHz; set { _ds200gpio8freq1MHz = value; OnPropertyChanged(nameof(DS200GPIO8Freq1MHz)); } }
        public bool CheckDS200VoltageSwitch { get => _checkds200voltageswitch; set { _checkds200voltageswitch = value; OnPropertyChanged(nameof(CheckDS200VoltageSwitch)); } }
        public int DS200PeriphType { get => _ds200periphtype; set { _ds200periphtype = value; OnPropertyChanged(nameof(DS200PeriphType)); } }
        public int DS200PeriphSelect { get => _ds200periphselect; set { _ds200periphselect = value; OnPropertyChanged(nameof(DS200PeriphSelect)); } }

        /// <summary>The chip's I2C address on the DS200; the text shows it as two hex digits.</summary>
        public byte DS200_I2CAddress
        {
            get => _ds200_i2caddress;
            // Both names are raised because the text is derived from this same byte, so a bound
            // text box refreshes when the byte changes.
            set { _ds200_i2caddress = value; OnPropertyChanged(nameof(DS200_I2CAddress)); OnPropertyChanged(nameof(DS200_I2CAddress_Text)); }
        }

        public string DS200_I2CAddress_Text
        {
            // Formats as two uppercase hex digits: 0x05 gives "05", and 0x4A gives "4A".
            get => _ds200_i2caddress.ToString("X2");
            // Parses the text as base 16 and casts the result to byte: "4A" gives 74, stored as
            // 0x4A.
            set
            {
                // Text that is not hex keeps the last address, as the engineering panel's TextChanged does.
                try { _ds200_i2caddress = (byte)System.Convert.ToInt32(value, 16); } catch { }
                // This is raised after every set, even when parsing failed and the address did not
                // change.
                OnPropertyChanged(nameof(DS200_I2CAddress));
            }
        }

        // SPI peripheral settings of the DS200 (0 = unused for an I2C chip).
        public bool IsSPI { get; set; }
        /// <summary>
        /// As auto-properties these raise no PropertyChanged, so a view sees a new value only when
        /// it reads the property again.
        /// </summary>
        public int DS200SPIMode { get; set; }
        public int DS200SPIBitOrder { get; set; }
        public int DS200SPIFreq { get; set; }
        public int DS200SPIChipSelectIO { get; set; }
        public int DS200SPIChipSelectActive { get; set; }
        public int DS200SPIPollingMode { get; set; }
        public int DS200SPIAugmentFunc { get; set; }
        public int DS200SPIAugmentParms { get; set; }
        public bool IsAugmentSPI { get; set; }

        /// <summary>The last IsEEPROMPresent answer; the EEPROM buttons probe again only while it is false.</summary>
        public bool IsEEPROMPresentBool { get => _iseeprompresentbool; set { _iseeprompresentbool = value; OnPropertyChanged(nameof(IsEEPROMPresentBool)); } }
    }
}
