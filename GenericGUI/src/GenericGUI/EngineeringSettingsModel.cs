/*
 * Backs an engineering settings panel with bindable properties that raise PropertyChanged. It also
 * copies the engineering options from the current IC's XML definition into this model and into
 * shared models: ctManModel, treeModel, buttonsModel, logModel and ICModel.CurrentIC. It runs raw
 * I2C reads and read-modify-writes at a typed address, and converts the Value text between hex and
 * decimal and between byte orders. A second strand manages an EEPROM image.
 * RefreshDisplayFromLiveData groups the live byte dictionary into word-address entries,
 * LoadFromEEPROM fills in their stored values, ExportICToEEPROM writes the image page by page, and
 * ImportEEPROMDataToIC copies tagged stored values back into the byte dictionary, which depends on
 * the refresh having set each entry's SourceDictKeys.
 */
using BackEnd;
using CommonModule;
using CommonModule.XMLErrorMessages;
using CTManagerModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using TreeSettingsModule;
using static ButtonsModule.ButtonsModel;
using static CTManagerModule.CTManagerModel;
using static CTManagerModule.LoggingModel;
using static TreeSettingsModule.TreeSettingsModel;

namespace GenericGUI
{
    /// <summary>
    /// Most setters only store the value and raise PropertyChanged with the property's name. None
    /// of them check ranges or keep paired flags exclusive, so the methods below test the flags in
    /// a fixed order and treat any text fields as unparsed input.
    /// </summary>
    public class EngineeringSettingsModel : INotifyPropertyChanged
    {
        private string _address;
        private string _value;
        private string _indirectaddress;
        private string _indirectvalue;
        /// <summary>
        /// Kept as text and parsed as a decimal int by the read and write buttons; null is treated
        /// as "0" there, and non-numeric text produces an error box.
        /// </summary>
        private string _offset = "0";
        /// <summary>
        /// Number of 8-bit or 16-bit values to read, so the byte count requested is this value or
        /// twice this value, plus the offset.
        /// </summary>
        private int _amountofvalues = 1;
        /// <summary>
        /// These pairs (8/16-bit, hex/int, little/big endian) act as radio choices whose defaults
        /// are 8-bit, hex and little endian. The setters do not clear the partner flag, and the
        /// read path checks Read8Bit, HexDisplay and LittleEndian first.
        /// </summary>
        private bool _read8bit = true;
        private bool _read16bit;
        private bool _hexdisplay = true;
        private bool _intdisplay;
        private bool _littleendian = true;
        private bool _bigendian;
        private bool _doreadsettingsatstartup = true;
        private bool _waitforackreset;
        private bool _dowritehfile = true;
        private bool _dowriteEEPROM = true;
        private bool _docheckforeeprom;
        /// <summary>
        /// Replaced by the I2CAddress attribute of the EEPROM node when PopulateEngineeringSettings
        /// finds one; the same text is also copied to ctManModel there.
        /// </summary>
        private string _eepromi2caddress = "0x50";
        private string _currenthfileprefix;
        private int _pollingwindow = 10;
        /// <summary>
        /// Same values that PopulateEngineeringSettings falls back to (300 for event display time,
        /// 30 for refresh rates), so the panel shows matching numbers before any XML is read.
        /// </summary>
        private int _eventdisplaytime = 300;
        private int _eventrefreshrate = 30;
        /// <summary>
        /// The 500 ms defaults match the fallbacks used when the DelayBetween... attributes are
        /// missing from the XML.
        /// </summary>
        private int _atidelay = 500;
        private int _powerondelay = 500;
        /// <summary>
        /// Text form of the logging interval in milliseconds; PopulateEngineeringSettings parses it
        /// into logModel, where 0 means every sample is logged.
        /// </summary>
        private string _logginginterval = "0";
        private Visibility _ramwindowvisibility = Visibility.Collapsed;
        /// <summary>
        /// Public backing field of eepromImage; assigning it directly skips the PropertyChanged
        /// notification that the property setter raises.
        /// </summary>
        public EepromImage _eepromimage = new EepromImage();

        /// <summary>
        /// Header data for the EEPROM image: RefreshDisplayFromLiveData fills in the version fields
        /// and entry count, and UpdateCustomBytes fills in the custom byte fields.
        /// </summary>
        public CurrentICHeader currentICHeader { get; set; } = new CurrentICHeader();

        /// <summary>
        /// Initial status shown before any EEPROM check updates it.
        /// </summary>
        private string _eepromStatus = "Disconnected";
        private Brush _eepromStatusColor = Brushes.Red;
        /// <summary>
        /// These record the format the Value text is actually in, while the public flags hold the
        /// user's selection. EndianChange and DisplayStyleChange convert only when the two differ.
        /// They start as little endian and hex to match the public defaults.
        /// </summary>
        private bool LittleEndianActive = true;
        private bool DisplayHexActive = true;
        private bool BigEndianActive;
        private bool DisplayIntActive;

        /// <summary>
        /// Shared instance used across the program; UpdateCustomBytes and the import path write to
        /// this instance rather than to the object the method runs on.
        /// </summary>
        public static EngineeringSettingsModel engineeringSettingsModel = new EngineeringSettingsModel();

        /// <summary>
        /// Every instance subscribes its own handlers, so creating a second instance makes each
        /// published event run on both.
        /// </summary>
        public EngineeringSettingsModel()
        {
            // Import runs ImportEEPROMDataToIC, read runs LoadFromEEPROM, and refresh rebuilds the
            // entries from live data.
            EventAg.ImportFromEEPROMEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(ImportEEPROMDataToIC);
            EventAg.ReadFromEEPROMEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(LoadFromEEPROM);
            EventAg.RefreshLiveValuesForEEPROMEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(RefreshDisplayFromLiveData);
        }

        /// <summary>
        /// Builds or updates one EEPROM entry per word address from the live byte dictionary. The
        /// first pass groups the dictionary keys by word address; the second pass packs each group
        /// into a hex string and adds the entry, or updates the existing entry with the same
        /// address text.
        /// </summary>
        public void RefreshDisplayFromLiveData()
        {
            // Bytes per register address, from the tree model; it sets how byte offsets fold into
            // word addresses and how wide the packed value is. It must be non-zero, because it is
            // used as a divisor below.
            int amountOfBytes = treeModel.amountofbytesperaddress;

            // Header
            currentICHeader.VersionDataString = string.Join(":", ICModel.CurrentIC.CurrentDeviceVersion.Take(2));
            currentICHeader.VersionData = ICModel.CurrentIC.DeviceVersionBytes.Take(4).ToArray();

            // Group by word address
            var groupedByAddress = new Dictionary<ushort, List<KeyValuePair<string, ByteModel>>>();

            // Keys are expected as "<hex address>_<decimal byte offset>". For example, "0x10_3"
            // with two bytes per address gives base 0x10, offset 3 and word address 0x10 + 3/2 =
            // 0x11; with one byte per address it gives 0x13. A key without '_' throws here.
            foreach (var kvp in ByteDictionary.byteDict)
            {
                // Use '_' as the delimiter
                string[] splitKey = kvp.Key.Split('_');
                ushort baseAddress = (ushort)Convert.ToUInt32(splitKey[0].Replace("0x", ""), 16);
                int byteOffset = int.Parse(splitKey[1]);

                // For 16-bit mode: offset 0/1 -> 0, offset 2/3 -> 1, etc.
                ushort wordAddress = amountOfBytes == 2
                    ? (ushort)(baseAddress + (byteOffset / 2))
                    : (ushort)(baseAddress + (byteOffset / amountOfBytes));

                // Bytes join their group in the order the dictionary enumerates them, and the
                // packing below treats the first one as the low byte.
                if (!groupedByAddress.ContainsKey(wordAddress))
                    groupedByAddress[wordAddress] = new List<KeyValuePair<string, ByteModel>>();

                groupedByAddress[wordAddress].Add(kvp);
            }

            foreach (var group in groupedByAddress)
            {
                ushort wordAddr = group.Key;
                var bytes = group.Value;

                string combinedValue;
                // Only the first two bytes of a group are used. For example, bytes 0x34 then 0x12
                // give high 0x1200 | low 0x34 = "0x1234", and a group with a single byte gets a
                // high byte of 0. With any other width, only the first byte of each group is
                // shown, as two hex digits.
                if (amountOfBytes == 2)
                {
                    ushort low = bytes[0].Value.HexValue;
                    ushort high = bytes.Count > 1 ? (ushort)(bytes[1].Value.HexValue << 8) : (ushort)0;

                    // Little Endian pack (low byte first)
                    combinedValue = string.Format("0x{0:X4}", (ushort)(high | low));
                }
                else
                {
                    // If 8-bit, just take the single byte value
                    combinedValue = string.Format("0x{0:X2}", bytes[0].Value.HexValue);
                }

                // This text is the lookup key for existing entries, so its format must match the
                // one used when they were created, here or by a load from EEPROM (four digits with
                // 16-bit addressing).
                string addressHex = string.Format(CTManagerModel.ctManModel.Addressing_16bit ? "0x{0:X4}" : "0x{0:X2}", wordAddr);

                // Collect the source keys for this word address group
                List<string> sourceKeys = bytes.Select(e => e.Key).ToList();

                // Entries are matched by their address text only. An existing entry keeps its
                // stored value and other state; just the live value and the source keys are
                // replaced. The source keys are what ImportEEPROMDataToIC later uses to write
                // bytes back into the dictionary.
                var existingEntry = eepromImage.Entries.FirstOrDefault(e => e.AddressHex == addressHex);

                if (existingEntry != null)
                {
                    existingEntry.LiveValueString = combinedValue;
                    existingEntry.SourceDictKeys = sourceKeys;
                }
                else
                {
                    eepromImage.Entries.Add(new EepromEntry
                    {
                        ParentImage = eepromImage,
                        AddressHex = addressHex,
                        LiveValueString = combinedValue,
                        SourceDictKeys = sourceKeys
                    });
                }

                // Runs once per group; if the byte dictionary is empty, neither the count nor the
                // view is refreshed, and both keep their previous state.
                currentICHeader.EntryCount = eepromImage.Entries.Count;
                eepromImage.FilteredEntries.Refresh();
            }
        }

        /// <summary>
        /// Handler for the read-from-EEPROM event: it fills the stored values from the raw read,
        /// then refreshes the view and the header checkbox.
        /// </summary>
        public void LoadFromEEPROM()
        {
            // This sets StoredValue from the raw EEPROM data read
            eepromImage.UpdateCurrentEEPROMModelFromDataRead();

            // Ensure the UI is wired to the parent image for tagging logic
            foreach (var entry in eepromImage.Entries)
            {
                // Re-links each entry to the current image, so that entries created during the
                // update also reach their parent for the tagging state.
                entry.ParentImage = eepromImage;
            }
            // The table's rows and filter take up the values just read.
            eepromImage.FilteredEntries.Refresh();

            // Update header checkbox state after loading
            eepromImage.UpdateSelectAllHeaderState();
        }

        /// <summary>
        /// Copies live values into the image and writes the resulting byte array to the EEPROM at
        /// address 0 in page-sized packets. Before any write it configures IO10 as a digital
        /// output, drives it high and waits 100 ms.
        /// </summary>
        public void ExportICToEEPROM()
        {
            eepromImage.UpdateFromLiveValues();

            byte[] fullImage = eepromImage.BuildEEPROMByteArray();

            var dev = DeviceDictionary.GetDevDict(1);
            dev.ds200.ConfigureIO(CT210_constants.IO_NR.IO10, DS200_constants.IO_CONFIG_TYPE.DIG, DS200_constants.IO_CONFIG_INPUT_OUTPUT.Out);
            dev.ds200.WriteIO(CT210_constants.IO_NR.IO10, CT210_constants.IO_STATE.High);
            System.Threading.Thread.Sleep(100);

            // The chunk size keeps each packet inside one 64-byte page. For a 150-byte image the
            // packets are 64 bytes at 0x0000, 64 at 0x0040 and 22 at 0x0080. Because writing
            // starts at 0, every chunk except the last is a full page.
            int currentAddress = 0;
            int pageSize = 64;
            int totalBytes = fullImage.Length;
            int pos = 0;

            while (pos < totalBytes)
            {
                int addrPos = currentAddress % pageSize;
                int chunkSize = Math.Min(pageSize - addrPos, totalBytes - pos);
                // The two-byte address header is high byte first; only the low 16 bits of the
                // address fit in it.
                byte[] addressHeader = { (byte)((currentAddress >> 8) & 0xFF), (byte)(currentAddress & 0xFF) };

                byte[] chunkOfData = new byte[chunkSize];
                Array.Copy(fullImage, pos, chunkOfData, 0, chunkSize);

                byte[] packet = new byte[addressHeader.Length + chunkOfData.Length];
                Array.Copy(addressHeader, 0, packet, 0, 2);
                Array.Copy(chunkOfData, 0, packet, 2, chunkOfData.Length);

                // Each packet is sent with 16-bit addressing to the byte form of the EEPROM
                // address held in ctManModel, not to this model's EEPROMI2CAddress text.
                dev.ds200.CommsWrite_EEPROM(0, packet, false, "16bit", ctManModel.EEPROMI2CAddress_Byte);

                currentAddress += chunkSize;
                pos += chunkSize;

                // A 100 ms pause follows each page before the next one is sent.
                System.Threading.Thread.Sleep(100);
            }
            // Published once every page has been sent; the replies to the writes are not
            // inspected.
            MessageClass.PublishMessage("EEPROM: DATA WRITTEN", Brushes.Green);
        }

        /// <summary>
        /// If the text cannot be parsed, a message box is shown and the header keeps its previous
        /// custom bytes. Otherwise the header gets the bytes, the normalized text and the count.
        /// For example, " 0x1, ab ,," gives {0x01, 0xAB}, "01,AB" and 2.
        /// </summary>
        public void UpdateCustomBytes(string custombytesstring)
        {
            try
            {
                engineeringSettingsModel.currentICHeader.CustomBytes = ParseCustomBytes(custombytesstring);
            }
            catch (Exception)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Custom Bytes was not in parsable format, make sure it's hex values seperated by comma.", "Parsing Error", MessageBoxButton.OK);
                return;
            }
            engineeringSettingsModel.currentICHeader.CustomBytesString = NormalizeCustomBytesString(custombytesstring);
            engineeringSettingsModel.currentICHeader.AmountOfCustomBytes = engineeringSettingsModel.currentICHeader.CustomBytes.Count();
        }

        /// <summary>
        /// Splits on commas, trims each part, drops empty parts, strips an optional 0x or 0X prefix
        /// and parses the rest as hex. Blank input gives an empty array. Bad digits throw
        /// FormatException, and values above FF, such as "100", throw OverflowException; callers
        /// must catch these.
        /// </summary>
        public static byte[] ParseCustomBytes(string input)
        {
            // Handle null or empty input by returning an empty array instead of crashing
            if (string.IsNullOrWhiteSpace(input))
            {
                return Array.Empty<byte>();
            }

            return input.Split(',')
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .Select(s =>
                        {
                            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                            {
                                s = s.Substring(2);
                            }
                            return Convert.ToByte(s, 16);
                        }).ToArray();
        }

        /// <summary>
        /// Uses the same parsing as ParseCustomBytes, but returns an empty string instead of
        /// throwing, and writes each byte back as two upper-case hex digits joined by commas.
        /// </summary>
        public string NormalizeCustomBytesString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            try
            {
                // The query is deferred, so parse errors are thrown while string.Join enumerates
                // it, which is why the Join is inside the try.
                var bytes = input.Split(',')
                                 .Select(s => s.Trim())
                                 .Where(s => !string.IsNullOrEmpty(s))
                                 .Select(s =>
                                 {
                                     if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                                     {
                                         s = s.Substring(2);
                                     }
                                     // Returns byte with extra leading zeros removed
                                     return Convert.ToByte(s, 16);
                                 });

                // Format back to 2-digit hex strings joined by commas
                return string.Join(",", bytes.Select(b => b.ToString("X2")));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Handler for the import event. It first rebuilds the entries from live data so that each
        /// entry's SourceDictKeys point at current dictionary keys, then reloads the stored EEPROM
        /// values. It then writes each checked entry's stored value into those dictionary bytes,
        /// and either writes the settings to the IC or prompts the user, depending on
        /// DoWriteEEPROM.
        /// </summary>
        public async void ImportEEPROMDataToIC()
        {
            // Without the EEPROM-present flag, no entry or dictionary byte is touched and only a
            // red message is published.
            if (ctManModel.IsEEPROMPresentBool)
            {
                RefreshDisplayFromLiveData();
                eepromImage.UpdateCurrentEEPROMModelFromDataRead();

                // 1. LOOP THROUGH THE GUI MODEL TO FIND TAGGED SETTINGS
                foreach (var entry in eepromImage.Entries)
                {
                    // Check Checkbox state (IsImportable_Stored is true if IsChecked && SourceDictKeys != null)
                    if (entry.IsImportable_Stored && entry.SourceDictKeys != null)
                    {
                        // Take the stored 16-bit value (little-endian assumed for EEPROM)
                        uint val = entry.StoredValue;

                        // Map bytes back to their specific dictionary addresses
                        for (int i = 0; i < entry.SourceDictKeys.Count; i++)
                        {
                            string dictKey = entry.SourceDictKeys[i];
                            if (ByteDictionary.byteDict.TryGetValue(dictKey, out ByteModel bm))
                            {
                                // i=0 is Low Byte, i=1 is High Byte
                                bm.HexValue = (i == 0) ? (byte)(val & 0xFF) : (byte)((val >> 8) & 0xFF);

                                // Refresh the UI controls and internal derived properties
                                bm.CalculatePropertiesFromHexValue();
                            }
                        }
                    }
                }

                // 2. WRITE OR PROMPT
                if (engineeringSettingsModel.DoWriteEEPROM)
                {
                    // Read back only after a successful write, so that the tree shows what the IC
                    // now holds.
                    bool success = await treeModel.Write(false);
                    if (success) await treeModel.Read();
                    MessageClass.PublishMessage("Imported setup from EEPROM and wrote to IC.", Brushes.Green);
                }
                else
                {
                    // After a 500 ms wait, the prompt is published only if the tree model's status
                    // colour is red; otherwise nothing is published.
                    await Task.Delay(500);
                    if (TreeSettingsModel.treeModel.SettingsStatusColor == Brushes.Red)
                    {
                        MessageClass.PublishMessage("Imported setup from EEPROM. Click 'Write Changes' to apply setup.", Brushes.Green);
                    }
                }
            }
            else
            {
                MessageClass.PublishMessage("No EEPROM detected to import from.", Brushes.Red);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; the setters below pass their own property
        /// names as literals, so renaming a property means changing its literal too.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Address
        {
            get
            {
                return _address;
            }

            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string IndirectAddress
        {
            get
            {
                return _indirectaddress;
            }

            set
            {
                _indirectaddress = value;
                OnPropertyChanged("IndirectAddress");
            }
        }

        public string IndirectValue
        {
            get
            {
                return _indirectvalue;
            }

            set
            {
                _indirectvalue = value;
                OnPropertyChanged("IndirectValue");
            }
        }

        /// <summary>
        /// Decimal byte offset from the start address; both the read and the write request offset
        /// extra bytes so that the selected values start at this position.
        /// </summary>
        public string Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        public int AmountOfValues
        {
            get
            {
                return _amountofvalues;
            }
            set
            {
                _amountofvalues = value;
                OnPropertyChanged("AmountOfValues");
            }
        }

        /// <summary>
        /// ReadButtonClick and WriteButtonClick treat anything other than Read8Bit as 16-bit, while
        /// DisplayStyleChange checks Read16Bit.
        /// </summary>
        public bool Read8Bit
        {
            get
            {
                return _read8bit;
            }

            set
            {
                _read8bit = value;
                OnPropertyChanged("Read8Bit");
            }
        }

        public bool Read16Bit
        {
            get
            {
                return _read16bit;
            }

            set
            {
                _read16bit = value;
                OnPropertyChanged("Read16Bit");
            }
        }

        /// <summary>
        /// If neither HexDisplay nor IntDisplay is set, ReadButtonClick leaves Value unchanged, and
        /// WriteButtonClick parses the values as decimal.
        /// </summary>
        public bool HexDisplay
        {
            get
            {
                return _hexdisplay;
            }

            set
            {
                _hexdisplay = value;
                OnPropertyChanged("HexDisplay");
            }
        }

        public bool IntDisplay
        {
            get
            {
                return _intdisplay;
            }

            set
            {
                _intdisplay = value;
                OnPropertyChanged("IntDisplay");
            }
        }

        /// <summary>
        /// In 16-bit mode, if neither endian flag is set, a read produces an empty Value and a
        /// write is rejected with a format error.
        /// </summary>
        public bool LittleEndian
        {
            get
            {
                return _littleendian;
            }
            set
            {
                _littleendian = value;
                OnPropertyChanged("LittleEndian");
            }
        }

        public bool BigEndian
        {
            get
            {
                return _bigendian;
            }
            set
            {
                _bigendian = value;
                OnPropertyChanged("BigEndian");
            }
        }

        /// <summary>
        /// Besides the startup behaviour, WriteButtonClick uses this flag to decide whether to
        /// re-read the tree after a write.
        /// </summary>
        public bool DoReadSettingsAtStartUp
        {
            get
            {
                return _doreadsettingsatstartup;
            }
            set
            {
                _doreadsettingsatstartup = value;
                OnPropertyChanged("DoReadSettingsAtStartUp");
            }
        }

        public bool WaitForAckReset
        {
            get
            {
                return _waitforackreset;
            }
            set
            {
                _waitforackreset = value;
                OnPropertyChanged("WaitForAckReset");
            }
        }

        public bool DoWriteHFile
        {
            get
            {
                return _dowritehfile;
            }
            set
            {
                _dowritehfile = value;
                OnPropertyChanged("DoWriteHFile");
            }
        }
        /// <summary>
        /// Decides whether ImportEEPROMDataToIC writes the imported settings to the IC itself or
        /// only prompts the user; the EEPROM node's DoWriteOnImport attribute sets it.
        /// </summary>
        public bool DoWriteEEPROM
        {
            get
            {
                return _dowriteEEPROM;
            }
            set
            {
                _dowriteEEPROM = value;
                OnPropertyChanged("DoWriteEEPROM");
            }
        }

        public bool DoCheckForEEPROM
        {
            get
            {
                return _docheckforeeprom;
            }
            set
            {
                _docheckforeeprom = value;
                OnPropertyChanged("DoCheckForEEPROM");
            }
        }
        /// <summary>
        /// The setter only stores the text; PopulateEngineeringSettings copies the same attribute
        /// into ctManModel separately.
        /// </summary>
        public string EEPROMI2CAddress
        {
            get
            {
                return _eepromi2caddress;
            }
            set
            {
                _eepromi2caddress = value;

                OnPropertyChanged("EEPROMI2CAddress");
            }
        }
        /// <summary>
        /// Shows "-None-" when the WriteHFile node has no HFilePrefix attribute, while the tree
        /// model then gets an empty prefix.
        /// </summary>
        public string CurrentHFilePrefix
        {
            get
            {
                return _currenthfileprefix;
            }
            set
            {
                _currenthfileprefix = value;
                OnPropertyChanged("CurrentHFilePrefix");
            }
        }

        public int PollingWindow
        {
            get
            {
                return _pollingwindow;
            }
            set
            {
                _pollingwindow = value;
                OnPropertyChanged("PollingWindow");
            }
        }

        public int EventDisplayTime
        {
            get { return _eventdisplaytime; }
            set { _eventdisplaytime = value; OnPropertyChanged("EventDisplayTime"); }
        }

        public int EventRefreshRate
        {
            get { return _eventrefreshrate; }
            set { _eventrefreshrate = value; OnPropertyChanged("EventRefreshRate"); }
        }

        public int ATIDelay
        {
            get
            {
                return _atidelay;
            }
            set
            {
                _atidelay = value;
                OnPropertyChanged("ATIDelay");
            }
        }

        public int PowerOnDelay
        {
            get
            {
                return _powerondelay;
            }
            set
            {
                _powerondelay = value;
                OnPropertyChanged("PowerOnDelay");
            }
        }

        public string LoggingInterval
        {
            get
            {
                return _logginginterval;
            }
            set
            {
                _logginginterval = value;
                OnPropertyChanged("LoggingInterval");
            }
        }

        /// <summary>
        /// Visible only when the IndirectReadWrite node's RAMWindowEnabled attribute is "true".
        /// </summary>
        public Visibility RAMWindowVisibility
        {
            get
            {
                return _ramwindowvisibility;
            }
            set
            {
                _ramwindowvisibility = value;
                OnPropertyChanged("RAMWindowVisibility");
            }
        }

        /// <summary>
        /// Plain auto-properties without notification; PopulateEngineeringSettings writes the
        /// event-mode settings to treeModel, not to these.
        /// </summary>
        public bool EventModePathDefined { get; set; }
        public string EventModePath { get; set; }
        public int EventModeValue { get; set; }

        public EepromImage eepromImage
        {
            get { return _eepromimage; }
            set { _eepromimage = value; OnPropertyChanged("eepromImage"); }
        }

        public bool IsEEPROMRead { get; set; }

        public string EEPROMStatus
        {
            get
            {
                return _eepromStatus;
            }
            set
            {
                _eepromStatus = value;
                OnPropertyChanged("EEPROMStatus");
            }
        }

        public Brush EEPROMStatusColor
        {
            get
            {
                return _eepromStatusColor;
            }
            set
            {
                _eepromStatusColor = value;
                OnPropertyChanged("EEPROMStatusColor");
            }
        }

        /// <summary>
        /// Reads the EngineeringSettings module of the current IC's XML and applies each option to
        /// this model and to the shared models that use it. A missing child node logs a warning
        /// through XMLValidator and applies a fixed default. If the whole module is missing, only a
        /// warning is logged and every value keeps what it had before. The EventMode and
        /// StandaloneMode parts run in both cases but are skipped when the module is absent.
        /// </summary>
        public void PopulateEngineeringSettings()
        {
            XmlNode engineeringSettings = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");

            if (engineeringSettings != null)
            {
                XmlNode waitForAckResetNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ListenForAckReset");
                if (waitForAckResetNode != null)
                {
                    // A node that exists must carry a Default attribute; reading it without one
                    // throws. Any text other than "true" (in any letter case) counts as false.
                    if (waitForAckResetNode.Attributes["Default"].Value.ToLower() == "true")
                    {
                        ctManModel.WaitForAckReset = true;
                        ICModel.CurrentIC.WaitForAckReset = true;
                        WaitForAckReset = true;
                    }
                    else
                    {
                        ctManModel.WaitForAckReset = false;
                        ICModel.CurrentIC.WaitForAckReset = false;
                        WaitForAckReset = false;
                    }

                    // Only "true" or "false" changes the pop-up setting; another value, or no
                    // attribute, leaves it as it was.
                    if (waitForAckResetNode.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "false")
                    {
                        ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
                    }
                    else if (waitForAckResetNode.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "true")
                    {
                        ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
                    }

                    // The session's DeviceManager setting is applied after the XML one, so when it
                    // is present it wins: "true" suppresses the pop-up and any other value shows
                    // it.
                    if (Session.thisSession.DeviceManager != null)
                    {
                        if (Session.thisSession.DeviceManager?.DoNotShowPopUp != null)
                        {
                            if (Session.thisSession.DeviceManager?.DoNotShowPopUp == "true")
                            {
                                ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
                            }
                            else
                            {
                                ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
                            }
                        }
                    }
                }
                else
                {
                    // Without the node, both waiting for the ack reset and the startup pop-up are
                    // turned off.
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'ListenForAckReset' node not defined, ListenForAckReset set to 'false'.");

                    ctManModel.WaitForAckReset = false;
                    ICModel.CurrentIC.WaitForAckReset = false;
                    WaitForAckReset = false;
                    ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
                }

                XmlNode readSettingsAtStartUpNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ReadSettingsAtStartUp");
                if (readSettingsAtStartUpNode != null)
                {
                    if (readSettingsAtStartUpNode.Attributes["Default"].Value.ToLower() == "true")
                    {
                        ctManModel.DoReadSettingsAtStartUp = true;
                        DoReadSettingsAtStartUp = true;
                    }
                    else
                    {
                        ctManModel.DoReadSettingsAtStartUp = false;
                        DoReadSettingsAtStartUp = false;
                    }
                }
                else
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'ReadSettingsAtStartUp' node not defined, ReadSettingsAtStartUp set to 'true'.");

                    ctManModel.DoReadSettingsAtStartUp = true;
                    DoReadSettingsAtStartUp = true;
                }

                XmlNode streamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/StopStreamingDuringComms");
                if (streamingNode != null)
                {
                    if (streamingNode.Attributes["Default"].Value.ToLower() == "true")
                    {
                        ICModel.CurrentIC.DoStopStreamingDuringComms = true;
                        treeModel.DoStopStreamingDuringComms = true;
                    }
                    else
                    {
                        ICModel.CurrentIC.DoStopStreamingDuringComms = false;
                        treeModel.DoStopStreamingDuringComms = false;
                    }
                }
                else
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'StopStreamingDuringComms' node not defined, StopStreamingDuringComms set to 'true'.");

                    ICModel.CurrentIC.DoStopStreamingDuringComms = true;
                    treeModel.DoStopStreamingDuringComms = true;
                }

                XmlNode writeHFileNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
                if (writeHFileNode != null)
                {
                    if (writeHFileNode.Attributes["Default"].Value.ToLower() == "true")
                    {
                        DoWriteHFile = true;
                        treeModel.DoWriteHFile = true;
                    }
                    else
                    {
                        DoWriteHFile = false;
                        treeModel.DoWriteHFile = false;
                    }

                    // An HFilePrefix that is present but empty leaves both prefixes unchanged,
                    // while a missing attribute sets them to "-None-" and "". A non-empty prefix
                    // from the session is applied afterwards and overrides either case.
                    if (writeHFileNode.Attributes["HFilePrefix"] != null)
                    {
                        if (writeHFileNode.Attributes["HFilePrefix"]?.Value.ToLower() != "")
                        {
                            CurrentHFilePrefix = writeHFileNode.Attributes["HFilePrefix"].Value;
                            treeModel.HFilePrefix = CurrentHFilePrefix;
                        }
                    }
                    else
                    {
                        CurrentHFilePrefix = "-None-";
                        treeModel.HFilePrefix = "";
                    }
                    if (Session.thisSession.EngineeringSettings?.HFilePrefix != null)
                    {
                        if (Session.thisSession.EngineeringSettings?.HFilePrefix != "")
                        {
                            CurrentHFilePrefix = Session.thisSession.EngineeringSettings.HFilePrefix;
                            treeModel.HFilePrefix = Session.thisSession.EngineeringSettings.HFilePrefix;
                        }
                    }
                }
                else
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'WriteHFile' node not defined, WriteHFile set to 'true'.");

                    DoWriteHFile = true;
                    treeModel.DoWriteHFile = true;
                }

                // If there is no EEPROM node, none of the EEPROM options are touched and no
                // warning is logged.
                XmlNode writeEEPROMNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/EEPROM");
                if (writeEEPROMNode != null)
                {
                    // Only an explicit "false" turns off writing on import.
                    if (writeEEPROMNode.Attributes["DoWriteOnImport"]?.Value.ToLower() == "false")
                    {
                        DoWriteEEPROM = false;
                    }
                    else //if undefined assume its true
                    {
                        DoWriteEEPROM = true;
                    }

                    // The presence of I2CAddress is what turns on the EEPROM check, both here and
                    // in ctManModel.
                    if (writeEEPROMNode.Attributes["I2CAddress"] != null)
                    {
                        EEPROMI2CAddress = writeEEPROMNode.Attributes["I2CAddress"].Value;
                        DoCheckForEEPROM = true;
                        ctManModel.DoCheckForEEPROM = true;
                        ctManModel.EEPROMI2CAddress = writeEEPROMNode.Attributes["I2CAddress"].Value;
                    }
                    else
                    {
                        DoCheckForEEPROM = false;
                        ctManModel.DoCheckForEEPROM = false;
                    }
                }

                // Refresh rates via helper
                ICModel.CurrentIC.BarRefreshRate = GetRefreshRate(engineeringSettings, "BarRefreshRate_ms", "Bar", 30);
                // Each rate comes from GetRefreshRate, where a single GUIRefreshRate_ms attribute
                // on the module overrides the per-module values.
                ICModel.CurrentIC.ScopeRefreshRate = GetRefreshRate(engineeringSettings, "ScopeRefreshRate_ms", "Scope", 30);
                ICModel.CurrentIC.XYRefreshRate = GetRefreshRate(engineeringSettings, "XYRefreshRate_ms", "XY", 30);
                ICModel.CurrentIC.TrackpadRefreshRate = GetRefreshRate(engineeringSettings, "TrackpadRefreshRate_ms", "Trackpad", 30);
                ICModel.CurrentIC.SliderRefreshRate = GetRefreshRate(engineeringSettings, "SliderRefreshRate_ms", "Slider", 30);
                ICModel.CurrentIC.EventsRefreshRate = GetRefreshRate(engineeringSettings, "EventsRefreshRate_ms", "Events", 30);
                ICModel.CurrentIC.TextModuleRefreshRate = GetRefreshRate(engineeringSettings, "TextModuleRefreshRate_ms", "Text", 30);
                ICModel.CurrentIC.KeyScanRefreshRate = GetRefreshRate(engineeringSettings, "KeyScanRefreshRate_ms", "KeyScan", 30);
                // Display time is looked up like a refresh rate but defaults to 300; its warning
                // is tied to whether an Events module exists.
                ICModel.CurrentIC.EventsDisplayTime = GetRefreshRate(engineeringSettings, "EventsDisplayTime_ms", "Events", 300);

                // Mirror to GUI properties
                EventRefreshRate = ICModel.CurrentIC.EventsRefreshRate;
                // Copies the values the IC model ended up with back into the panel, including
                // defaults.
                EventDisplayTime = ICModel.CurrentIC.EventsDisplayTime;

                if (engineeringSettings.Attributes["DelayBetweenATIandReadAll_ms"] != null)
                {
                    // int.Parse throws on non-numeric text, and nothing here catches it.
                    ATIDelay = int.Parse(engineeringSettings.Attributes["DelayBetweenATIandReadAll_ms"]?.Value ?? "500");
                    ICModel.CurrentIC.ATIDelay = ATIDelay;
                }
                else
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'DelayBetweenATIandReadAll_ms' attribute not defined, 500 will be used.");

                    ATIDelay = 500;
                    ICModel.CurrentIC.ATIDelay = ATIDelay;
                }

                if (engineeringSettings.Attributes["DelayBetweenPowerOnandRead_ms"] != null)
                {
                    PowerOnDelay = int.Parse(engineeringSettings.Attributes["DelayBetweenPowerOnandRead_ms"]?.Value ?? "500");
                }
                else
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'DelayBetweenPowerOnandRead_ms' attribute not defined, 500 will be used.");

                    PowerOnDelay = 500;
                }

                // The delays are pushed to the buttons and CT manager models after both branches
                // have run, so defaults reach them too. The power-on delay is not stored on the IC
                // model.
                buttonsModel.ATIDelay = ATIDelay;
                ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelay;

                // Logging lives under /IC/Modules/Logging, outside EngineeringSettings. If that
                // node is missing, the interval is left unchanged and no warning is logged.
                XmlNode loggingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging");
                if (loggingNode != null)
                {
                    if (loggingNode.Attributes["LoggingInterval_ms"] != null)
                    {
                        LoggingInterval = loggingNode?.Attributes["LoggingInterval_ms"]?.Value ?? "0";
                        logModel.LoggingInterval = int.Parse(LoggingInterval);
                    }
                    else
                    {
                        XMLValidator.AddMessage("WARNING", "Logging", "'LoggingInterval_ms' attribute not defined, 0 will be used. This will result in every sample being logged.");

                        LoggingInterval = "0";
                        logModel.LoggingInterval = 0;
                    }
                }

                if (engineeringSettings.SelectSingleNode("IndirectReadWrite")?.Attributes["RAMWindowEnabled"]
                                       ?.Value.ToLower() == "true")
                {
                    RAMWindowVisibility = Visibility.Visible;
                }
                else
                {
                    RAMWindowVisibility = Visibility.Collapsed;
                }

                //Default to true if it's not defined.
                if ((engineeringSettings.Attributes["CheckDS200VoltageSwitch"]?.Value.ToLower() ?? "true") == "true")
                {
                    ctManModel.CheckDS200VoltageSwitch = true;
                }
                else
                {
                    ctManModel.CheckDS200VoltageSwitch = false;
                }
            }
            else
            {
                XMLValidator.AddMessage("WARNING", "EngineeringSettings", "'EngineeringSettings' module not defined, defaults will be used for all settings.");
            }

            // engineeringSettings may be null here, in which case the null-conditional skips
            // EventMode.
            XmlNode eventModeNode = engineeringSettings?.SelectSingleNode("EventMode");
            if (eventModeNode != null)
            {
                if (eventModeNode.Attributes["EventModePath"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "EventMode", "'EventModePath' attribute undefined.");
                }
                else
                {
                    // The path is appended to "/IC/Modules/Tree/" as XPath. The mode is marked as
                    // defined even if that path selects nothing, leaving EventModeNode null.
                    treeModel.IsEventModeDefined = true;
                    treeModel.EventModeNode = ICModel.CurrentIC.ICDocument
                        .DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + eventModeNode.Attributes["EventModePath"].Value);
                }

                if (eventModeNode.Attributes["EventModeValue"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "EventMode", "'EventModeValue' attribute undefined.");
                }
                else if (!int.TryParse(eventModeNode.Attributes["EventModeValue"].Value,
                    out treeModel.EventModeValue))
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "EventMode", "'EventModeValue' of '"
                                                                                              + eventModeNode.Attributes["EventModeValue"].Value + "' could not be parsed as an int.");
                }
            }

            // Mirrors the EventMode handling, with the attributes Path and Value and a path under
            // /IC/Modules/Tree.
            XmlNode standaloneModeNode = engineeringSettings?.SelectSingleNode("StandaloneMode");
            if (standaloneModeNode != null)
            {
                if (standaloneModeNode.Attributes["Path"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "StandaloneMode", "'Path' attribute undefined.");
                }
                else
                {
                    treeModel.IsStandAloneModeDefined = true;
                    treeModel.StandAloneNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + standaloneModeNode.Attributes["Path"].Value);
                }

                if (standaloneModeNode.Attributes["Value"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "StandaloneMode", "'Value' attribute undefined.");
                }
                else if (!int.TryParse(standaloneModeNode.Attributes["Value"].Value,
                    out treeModel.StandAloneValue))
                {
                    XMLValidator.AddMessage("ERROR", "Engineering Settings", "", "StandaloneMode", "'Value' of '"
                                                                                                   + standaloneModeNode.Attributes["Value"].Value + "' could not be parsed as an int.");
                }
            }
        }

        /// <summary>
        /// Resolves one refresh time in milliseconds for the given module. A GUIRefreshRate_ms
        /// attribute on the EngineeringSettings element applies to every module and takes priority
        /// over the attribute of the same name on a GUIRefreshRate_ms child element. For example, a
        /// module value of 50 with a child Bar value of 20 gives Bar 50. Non-numeric text throws
        /// from int.Parse.
        /// </summary>
        private int GetRefreshRate(XmlNode node, string attributeName, string modulePrefix = null, int defaultValue = 30)
        {
            // 1. Check universal attribute
            var generalValue = node.Attributes["GUIRefreshRate_ms"];

            // 2. Check module-specific attribute on the GUIRefreshRate_ms element
            var specificValue = node.SelectSingleNode("GUIRefreshRate_ms")?.Attributes[attributeName];

            // When neither attribute is present, the default is returned. The warning is logged
            // only if no prefix was given, or if some /IC/Modules child's element name starts with
            // the prefix, so a module that is not present does not cause one.
            if (generalValue == null && specificValue == null)
            {
                bool warn = true;
                if (!string.IsNullOrEmpty(modulePrefix))
                {
                    // If the module prefix (e.g., "Bar", "Scope") exists anywhere in the document
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/*[starts-with(name(), '" + modulePrefix + "')]") == null)
                    {
                        warn = false; // Module doesn't exist, suppress warning
                    }
                }

                if (warn)
                {
                    XMLValidator.AddMessage("WARNING", "EngineeringSettings", $"'{attributeName}' not defined, {defaultValue}ms will be used.");
                }

                return defaultValue;
            }

            // If found, parse and return
            string valueStr = generalValue?.Value ?? specificValue?.Value ?? defaultValue.ToString();
            return int.Parse(valueStr);
        }

        /// <summary>
        /// Reads offset + values bytes (or offset + 2 × values in 16-bit mode) from the typed
        /// address on device 1. It skips the first offset bytes of data and formats the rest into
        /// Value as comma-separated hex or decimal, in the selected byte order. Then it records
        /// that format as the active one.
        /// </summary>
        public void ReadButtonClick()
        {
            var CT = DeviceDictionary.GetDevDict(1);
            // With no device 1, the method returns without any message.
            if (CT == null) return;

            if (string.IsNullOrWhiteSpace(Address))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only checks that the address is valid hex; the parsed number is discarded, and the
            // original Address text is what I2CRead receives.
            try { Convert.ToInt32(Address, 16); }
            catch { MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            int offset;
            try { offset = int.Parse(Offset ?? "0"); }
            catch { MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            byte[] readData = new byte[36];

            // Always read enough bytes to cover the offset and the requested values
            if (Read8Bit) readData = CT.I2CRead(Address, offset + AmountOfValues);
            else readData = CT.I2CRead(Address, offset + (AmountOfValues * 2));

            // A reply of exactly four bytes carries no data, and an error status in the second
            // byte also fails the read. The data bytes start at index 4.
            if (readData[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR || readData.Count() == 4)
            {
                MessageBox.Show("Could not read from device", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The actual data in readData starts at index 4 + offset.
            if (Read8Bit)
            {
                if (HexDisplay)
                {
                    System.Text.StringBuilder readArray = new System.Text.StringBuilder();
                    // Start reading from the correct offset in the response array
                    for (int i = 0; i < AmountOfValues; i++)
                    {
                        readArray.Append(readData[4 + offset + i].ToString("X2") + ",");
                    }
                    Value = readArray.ToString().TrimEnd(',');
                }
                else if (IntDisplay)
                {
                    System.Text.StringBuilder readArray = new System.Text.StringBuilder();
                    for (int i = 0; i < AmountOfValues; i++)
                    {
                        readArray.Append(readData[4 + offset + i].ToString() + ",");
                    }
                    Value = readArray.ToString().TrimEnd(',');
                }
            }
            else // 16-Bit reading
            {
                if (HexDisplay)
                {
                    System.Text.StringBuilder readArray = new System.Text.StringBuilder();
                    // Start reading from the correct offset in the response array
                    for (int i = 0; i < AmountOfValues; i++)
                    {
                        int currentMarker = 4 + offset + (i * 2);
                        // Little endian treats the first byte as low: bytes 0x34, 0x12 show as
                        // "1234". Big endian treats the first byte as high, so the same bytes show
                        // as "3412".
                        if (LittleEndian)
                        {
                            readArray.Append(readData[currentMarker + 1].ToString("X2") +
                                             readData[currentMarker].ToString("X2") + ",");
                        }
                        else if (BigEndian)
                        {
                            readArray.Append(readData[currentMarker].ToString("X2") +
                                             readData[currentMarker + 1].ToString("X2") + ",");
                        }
                    }
                    Value = readArray.ToString().TrimEnd(',');
                }
                else if (IntDisplay)
                {
                    System.Text.StringBuilder readArray = new System.Text.StringBuilder();
                    // Start reading from the correct offset in the response array
                    for (int i = 0; i < AmountOfValues; i++)
                    {
                        int currentMarker = 4 + offset + (i * 2);
                        // Same byte orders as the hex branch, but as numbers: bytes 0x34, 0x12
                        // give 0x34 | 0x12 << 8 = 4660 in little endian.
                        if (LittleEndian)
                        {
                            readArray.Append((readData[currentMarker] | (readData[currentMarker + 1] << 8)) +
                                             ",");
                        }
                        else if (BigEndian)
                        {
                            readArray.Append((readData[currentMarker] << 8 | (readData[currentMarker + 1])) +
                                             ",");
                        }
                    }
                    Value = readArray.ToString().TrimEnd(',');
                }
            }

            // Value is now in the selected style and byte order.
            DisplayHexActive = HexDisplay;
            DisplayIntActive = IntDisplay;
            LittleEndianActive = LittleEndian;
            BigEndianActive = BigEndian;
        }

        /// <summary>
        /// Parses Value into bytes, reads the current bytes from the address up to the end of the
        /// new data, places the new bytes at the offset, and writes the whole run back from the
        /// start address. The bytes before the offset are rewritten with the values just read.
        /// Every validation error returns with a message box before the bus is touched.
        /// </summary>
        public async void WriteButtonClick()
        {
            var CT = DeviceDictionary.GetDevDict(1);

            // 1. Validation and Parsing (Kept outside the try block as they usually don't affect I2C state)
            if (string.IsNullOrWhiteSpace(Address)) { Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }
            if (string.IsNullOrWhiteSpace(Value)) { Xceed.Wpf.Toolkit.MessageBox.Show("Value not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            int parsedAddress;
            try
            {
                parsedAddress = Convert.ToInt32(Address, 16);
                // Addresses outside 0 to 0xFFFF are reported as a format error.
                if (parsedAddress < 0 || parsedAddress > 0xFFFF) throw new OverflowException();
            }
            catch { Xceed.Wpf.Toolkit.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            int offset;
            try { offset = int.Parse(Offset ?? "0"); if (offset < 0) throw new FormatException(); }
            catch { Xceed.Wpf.Toolkit.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            List<byte> valuesToWrite = new List<byte>();
            try
            {
                string[] parsedValues = Value.Split(',');
                foreach (var valStr in parsedValues)
                {
                    string cleanStr = valStr.Trim();
                    // Each comma-separated item is one byte in 8-bit mode. In 16-bit mode, for
                    // example, "1234" in hex gives 0x34, 0x12 for little endian and 0x12, 0x34 for
                    // big endian.
                    if (Read8Bit)
                    {
                        byte b = HexDisplay ? Convert.ToByte(cleanStr, 16) : byte.Parse(cleanStr);
                        valuesToWrite.Add(b);
                    }
                    else
                    {
                        ushort val16 = HexDisplay ? Convert.ToUInt16(cleanStr, 16) : ushort.Parse(cleanStr);
                        byte lowByte = (byte)(val16 & 0xFF);
                        byte highByte = (byte)(val16 >> 8);

                        if (LittleEndian) { valuesToWrite.Add(lowByte); valuesToWrite.Add(highByte); }
                        else if (BigEndian) { valuesToWrite.Add(highByte); valuesToWrite.Add(lowByte); }
                        else throw new FormatException("Endian format not selected.");
                    }
                }
            }
            catch { Xceed.Wpf.Toolkit.MessageBox.Show("Value not in the correct format or outside the supported range.", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

            // 2. Hardware I2C Operations inside try/finally
            bool stopBitChanged = false;

            try
            {
                // Stop bits are turned on only for the read. The flag tells the finally block to
                // turn them off again, which also covers the early return after a failed read.
                CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP_BITS_ON);
                stopBitChanged = true;

                int writeLength = valuesToWrite.Count;
                int totalBytesNeeded = offset + writeLength;

                byte[] currentData = CT.I2CRead(Address, totalBytesNeeded, false);

                if (currentData == null || currentData.Length < (4 + totalBytesNeeded) || currentData[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR || currentData.Length == 4)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Could not read from device", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // For example, with offset 2 and new bytes AA BB, the read returns r0 r1 r2 r3 and
                // the send is r0 r1 AA BB.
                for (int i = 0; i < writeLength; i++)
                {
                    currentData[4 + offset + i] = valuesToWrite[i];
                }

                List<byte> sendData = new List<byte>();
                for (int i = 0; i < totalBytesNeeded; i++)
                {
                    sendData.Add(currentData[4 + i]);
                }

                // Stop bits are turned off before the write, and the flag is cleared so that the
                // finally block does not repeat this.
                CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP_BITS_OFF);
                stopBitChanged = false;

                byte[] returnedMessage = CT.CommsWrite(Address, sendData.ToArray(), true);

                // The write reply is checked only when the tool reports itself as CT210; for other
                // tools it is not inspected.
                if (CT.TypeOfTool == "CT210")
                {
                    if (returnedMessage == null || returnedMessage.Length < 2 || returnedMessage[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR)
                    {
                        Value = "ERROR";
                        Xceed.Wpf.Toolkit.MessageBox.Show("I2C Write Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // GUI Refresh
                if (DoReadSettingsAtStartUp && ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") != null)
                {
                    await treeModel.Read();
                }
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C write failed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (stopBitChanged)
                {
                    CT.StopBitControl(CT210_constants.STOPBIT_CONTROL.STOP_BITS_OFF);
                }
            }
        }
        /// <summary>
        /// Swaps the two bytes of every value in Value when the selected byte order differs from
        /// the active one. Each item is treated as 16-bit, so the hex item "AB" becomes "AB00". If
        /// the text does not parse, a message box is shown and both Value and the active flags stay
        /// as they were.
        /// </summary>
        public void EndianChange()
        {
            // With no text to swap, the selected order is simply recorded as active.
            if (string.IsNullOrWhiteSpace(Value)) { LittleEndianActive = LittleEndian; BigEndianActive = BigEndian; return; }
            try
            {
                // Exit early if nothing needs changing
                if (!((BigEndianActive && LittleEndian) || (LittleEndianActive && BigEndian))) return;

                string[] parsedValues = Value.Split(',');
                System.Text.StringBuilder newVal = new System.Text.StringBuilder();

                foreach (var valStr in parsedValues)
                {
                    string cleanStr = valStr.Trim();
                    if (DisplayIntActive)
                    {
                        // Parse as Int (handles 16-bit values 0-65535)
                        ushort val16 = ushort.Parse(cleanStr);

                        // Extract bytes and reconstruct to force byte swap
                        byte lowByte = (byte)(val16 & 0xFF);
                        byte highByte = (byte)(val16 >> 8);
                        // For example, 4660 (0x1234) becomes 0x3412 = 13330.
                        ushort swappedInt = (ushort)((lowByte << 8) | highByte);

                        newVal.Append(swappedInt.ToString() + ",");
                    }
                    else if (DisplayHexActive)
                    {
                        ushort val16 = Convert.ToUInt16(cleanStr, 16);

                        byte lowByte = (byte)(val16 & 0xFF);
                        byte highByte = (byte)(val16 >> 8);
                        ushort swappedInt = (ushort)((lowByte << 8) | highByte);

                        // In hex, "1234" becomes "3412", always written with four digits.
                        newVal.Append(swappedInt.ToString("X4") + ",");
                    }
                }

                Value = newVal.ToString().TrimEnd(new char[] { ',' });

                // Coordinate the state update to ensure no multiple triggers
                if (BigEndianActive && LittleEndian)
                {
                    BigEndianActive = false;
                    LittleEndianActive = true;
                }
                else if (LittleEndianActive && BigEndian)
                {
                    LittleEndianActive = false;
                    BigEndianActive = true;
                }
            }
            catch (FormatException)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (OverflowException)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value is outside the supported 16-bit range", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rewrites Value between decimal and hex when the selected style differs from the active
        /// one, then records the selected style as active. If the text does not parse, a message
        /// box is shown and both Value and the active style stay as they were. With empty text,
        /// only the active style is updated.
        /// </summary>
        public void DisplayStyleChange()
        {
            if (string.IsNullOrWhiteSpace(Value)) { DisplayHexActive = HexDisplay; DisplayIntActive = IntDisplay; return; }
            try
            {
                if (HexDisplay)
                {
                    if (DisplayIntActive)
                    {
                        string[] parsedValues = Value.Split(',');
                        System.Text.StringBuilder newVal = new System.Text.StringBuilder();
                        foreach (var valStr in parsedValues)
                        {
                            // Parse as ushort to correctly handle 16-bit values
                            ushort val16 = ushort.Parse(valStr.Trim());
                            // In 16-bit mode, "4660" becomes "1234". Otherwise only the low byte
                            // is kept, so "300" becomes (byte)300 = 44, shown as "2C".
                            if (Read16Bit)
                                newVal.Append(val16.ToString("X4") + ",");
                            else
                                newVal.Append(((byte)val16).ToString("X2") + ","); // Cast if only reading 8-bit
                        }
                        Value = newVal.ToString().TrimEnd(',');
                    }
                    DisplayHexActive = true;
                    DisplayIntActive = false;
                }
                else if (IntDisplay)
                {
                    if (DisplayHexActive)
                    {
                        string[] parsedValues = Value.Split(',');
                        System.Text.StringBuilder newVal = new System.Text.StringBuilder();
                        foreach (var valStr in parsedValues)
                        {
                            // Convert as UInt16 to handle values beyond 0xFF
                            ushort val16 = Convert.ToUInt16(valStr.Trim(), 16);
                            newVal.Append(val16.ToString() + ",");
                        }
                        Value = newVal.ToString().TrimEnd(',');
                    }
                    DisplayHexActive = false;
                    DisplayIntActive = true;
                }
            }
            catch (FormatException)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (OverflowException)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value is outside the supported range", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void IndirectRead()
        {
        }

        public void IndirectWrite()
        {
        }
    }
}
