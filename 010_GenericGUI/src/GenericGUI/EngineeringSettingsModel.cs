/*
 * Backs an engineering panel for reading and writing single device registers, and loads
 * engineering startup settings. PopulateEngineeringSettings reads the current IC's XML document
 * and copies each value into this model and into shared singletons such as
 * CTManagerModel.ctManModel, ICModel.CurrentIC, TreeSettingsModel.treeModel, ButtonsModel and
 * LoggingModel. ReadButtonClick and WriteButtonClick check the Address and Offset text, read a
 * block of bytes over I2C from device 1, and then either format the target byte(s) into Value or
 * patch them and write the block back. EndianChange and DisplayStyleChange rewrite Value in place
 * when the user switches byte order or number base. They compare the newly bound selection against
 * private flags that remember the previous mode, so they must run after the bound property has
 * changed.
 */
using System.Windows;
using BackEnd;
using BackEnd.CT210_constants;
using CommonModule;
using Prism.Events;
using Prism.Ioc;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using TreeSettingsModule;
using System.ComponentModel;
using System.Windows.Controls;
using CTManagerModule;



namespace GenericGUI
{
    public class EngineeringSettingsModel : INotifyPropertyChanged
    {
        private string _address;
        private string _value;
        private string _indirectaddress;
        private string _indirectvalue;
        private string _offset;
        /// <summary>
        /// These defaults (8-bit, hex, little-endian) match the initial values of the private
        /// LittleEndianActive and DisplayHexActive flags, so Value's recorded format starts out in
        /// step with the selected options.
        /// </summary>
        private bool _read8bit = true;
        private bool _read16bit;
        private bool _hexdisplay = true;
        private bool _intdisplay;
        private bool _littleendian = true;
        private bool _bigendian;
        private bool _doreadsettingsatstartup;
        private bool _waitforackreset;
        private bool _dowritehfile;
        private string _currenthfileprefix;
        private int _eventdisplaytime;
        private int _pollingwindow = 10;
        private int _eventrefreshrate;
        private string _logginginterval;
        /// <summary>
        /// Both delays start at 500 ms. PopulateEngineeringSettings replaces them, falling back to
        /// 500 again when the XML attribute is absent.
        /// </summary>
        private int _atidelay = 500;
        private int _powerondelay = 500;
        private Visibility _ramwindowvisibility = Visibility.Collapsed;
        /// <summary>
        /// Shared instance used by other code. The class declares no constructor, so further
        /// instances can still be created with new.
        /// </summary>
        public static EngineeringSettingsModel engineeringSettingsModel = new EngineeringSettingsModel();


        /// <summary>
        /// Records the byte order Value is currently written in, separate from the
        /// LittleEndian/BigEndian selections. EndianChange swaps bytes only when the two disagree,
        /// then brings these flags up to date.
        /// </summary>
        private bool LittleEndianActive = true;
        private bool BigEndianActive;

        /// <summary>
        /// Records the number base Value is currently written in. DisplayStyleChange converts only
        /// when this differs from the HexDisplay/IntDisplay selection.
        /// </summary>
        private bool DisplayHexActive = true;
        private bool DisplayIntActive;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter below calls this even when the new value equals the old one, so bound views
        /// are notified on each assignment.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                OnPropertyChanged(nameof(Address));
            }
        }
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        public string IndirectAddress
        {
            get => _indirectaddress;
            set
            {
                _indirectaddress = value;
                OnPropertyChanged(nameof(IndirectAddress));
            }
        }
        public string IndirectValue
        {
            get => _indirectvalue;
            set
            {
                _indirectvalue = value;
                OnPropertyChanged(nameof(IndirectValue));
            }
        }
        public string Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                OnPropertyChanged(nameof(Offset));
            }
        }
        /// <summary>
        /// Read8Bit and Read16Bit are separate flags. The read and write paths test only Read8Bit,
        /// so the 16-bit path runs whenever Read8Bit is false.
        /// </summary>
        public bool Read8Bit
        {
            get => _read8bit;
            set
            {
                _read8bit = value;
                OnPropertyChanged(nameof(Read8Bit));
            }
        }
        public bool Read16Bit
        {
            get => _read16bit;
            set
            {
                _read16bit = value;
                OnPropertyChanged(nameof(Read16Bit));
            }
        }
        /// <summary>
        /// HexDisplay is tested before IntDisplay everywhere. If neither is true, ReadButtonClick
        /// leaves Value unchanged and WriteButtonClick writes zero bytes.
        /// </summary>
        public bool HexDisplay
        {
            get => _hexdisplay;
            set
            {
                _hexdisplay = value;
                OnPropertyChanged(nameof(HexDisplay));
            }
        }
        public bool IntDisplay
        {
            get => _intdisplay;
            set
            {
                _intdisplay = value;
                OnPropertyChanged(nameof(IntDisplay));
            }
        }
        /// <summary>
        /// In the 16-bit paths LittleEndian is tested first. If neither this nor BigEndian is set,
        /// a read leaves Value unchanged.
        /// </summary>
        public bool LittleEndian
        {
            get => _littleendian;
            set
            {
                _littleendian = value;
                OnPropertyChanged(nameof(LittleEndian));
            }
        }
        public bool BigEndian
        {
            get => _bigendian;
            set
            {
                _bigendian = value;
                OnPropertyChanged(nameof(BigEndian));
            }
        }

        public bool DoReadSettingsAtStartUp
        {
            get => _doreadsettingsatstartup;
            set
            {
                _doreadsettingsatstartup = value;
                OnPropertyChanged(nameof(DoReadSettingsAtStartUp));
            }
        }
        public bool WaitForAckReset
        {
            get => _waitforackreset;
            set
            {
                _waitforackreset = value;
                OnPropertyChanged(nameof(WaitForAckReset));
            }
        }
        public bool DoWriteHFile
        {
            get => _dowritehfile;
            set
            {
                _dowritehfile = value;
                OnPropertyChanged(nameof(DoWriteHFile));
            }
        }
        public string CurrentHFilePrefix
        {
            get => _currenthfileprefix;
            set
            {
                _currenthfileprefix = value;
                OnPropertyChanged(nameof(CurrentHFilePrefix));
            }
        }
        public int PollingWindow
        {
            get => _pollingwindow;
            set
            {
                _pollingwindow = value;
                OnPropertyChanged(nameof(PollingWindow));
            }
        }
        public int EventDisplayTime
        {
            get => _eventdisplaytime;
            set
            {
                _eventdisplaytime = value;
                OnPropertyChanged(nameof(EventDisplayTime));
            }
        }
        public int EventRefreshRate
        {
            get => _eventrefreshrate;
            set
            {
                _eventrefreshrate = value;
                OnPropertyChanged(nameof(EventRefreshRate));
            }
        }
        public int ATIDelay
        {
            get => _atidelay;
            set
            {
                _atidelay = value;
                OnPropertyChanged(nameof(ATIDelay));
            }
        }
        public int PowerOnDelay
        {
            get => _powerondelay;
            set
            {
                _powerondelay = value;
                OnPropertyChanged(nameof(PowerOnDelay));
            }
        }
        public string LoggingInterval
        {
            get => _logginginterval;
            set
            {
                _logginginterval = value;
                OnPropertyChanged(nameof(LoggingInterval));
            }
        }
        public Visibility RAMWindowVisibility
        {
            get => _ramwindowvisibility;
            set
            {
                _ramwindowvisibility = value;
                OnPropertyChanged(nameof(RAMWindowVisibility));
            }
        }
        /// <summary>
        /// These three are plain auto-properties, so unlike the properties above they raise no
        /// PropertyChanged.
        /// </summary>
        public bool EventModePathDefined { get; set; }
        public string EventModePath { get; set; }
        public int EventModeValue { get; set; }
        /// <summary>
        /// Requires ICModel.CurrentIC.ICDocument to be loaded and to contain EngineeringSettings
        /// with ListenForAckReset, ReadSettingsAtStartUp, StopStreamingDuringComms and WriteHFile
        /// children, each with a Default attribute. SelectSingleNode returns null for a missing
        /// node, and the member access that follows then throws NullReferenceException.
        /// </summary>
        public void PopulateEngineeringSettings()
        {
            XmlNode set = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");
            XmlNode settingsCT = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");
            XmlNode setAck = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ListenForAckReset");
            // The comparison lowercases the text, so "True" and "TRUE" count as true, and any
            // other text means false. The result goes to the CT manager, the IC and this model
            // together.
            if (setAck.Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;
                WaitForAckReset = true;
            }
            else
            {
                CTManagerModel.ctManModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
                WaitForAckReset = false;
            }
            // DoNotShowPopUp is optional. When it is missing, or is neither true nor false, the CT
            // manager keeps the value it already had.
            if (setAck.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "false")
                
            {
                CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
            }
            else if (setAck.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
            }
            // The session's device manager setting is applied after the XML one, so it overrides
            // it. Here only the exact lowercase string "true" counts, and any other non-null
            // string sets false.
            if (Session.thisSession.DeviceManager != null)
            {
                if (Session.thisSession.DeviceManager?.DoNotShowPopUp != null)
                {
                    if (Session.thisSession.DeviceManager.DoNotShowPopUp == "true")
                    {
                        CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
                    }
                    else
                    {
                        CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
                    }
                }
            }
            // The result is copied to the CT manager and to this model.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ReadSettingsAtStartUp").Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
                DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
                DoReadSettingsAtStartUp = false;
            }
            // This flag goes only to the IC and the tree settings model. This model has no
            // property for it.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/StopStreamingDuringComms").Attributes["Default"].Value.ToLower() == "true")
            {
                ICModel.CurrentIC.DoStopStreamingDuringComms = true;
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                ICModel.CurrentIC.DoStopStreamingDuringComms = false;
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }
            // Default controls whether an H file is written, both here and in the tree settings
            // model.
            XmlNode HFileSettings = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if (HFileSettings.Attributes["Default"].Value.ToLower() == "true")
            {
                DoWriteHFile = true;
                TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                DoWriteHFile = false;
                TreeSettingsModel.treeModel.DoWriteHFile = false;
            }
            // There are three cases. If the attribute has text, that text is used. If it is
            // present but empty, neither prefix is touched. If it is absent, the panel shows
            // "-None-" while the tree model gets an empty prefix.
            if (HFileSettings.Attributes["HFilePrefix"] != null)
            {
                if (HFileSettings.Attributes["HFilePrefix"]?.Value.ToLower() != "")
                {
                    CurrentHFilePrefix = HFileSettings.Attributes["HFilePrefix"].Value;
                    TreeSettingsModel.treeModel.HFilePrefix = CurrentHFilePrefix;
                }
            }
            else
            {
                CurrentHFilePrefix = "-None-";
                TreeSettingsModel.treeModel.HFilePrefix = "";
            }
            // A non-empty prefix stored in the session overrides whatever the XML gave.
            if (Session.thisSession.EngineeringSettings?.HFilePrefix != null)
            {
                if (Session.thisSession.EngineeringSettings?.HFilePrefix != "")
                {
                    CurrentHFilePrefix = Session.thisSession.EngineeringSettings.HFilePrefix;
                    TreeSettingsModel.treeModel.HFilePrefix = Session.thisSession.EngineeringSettings.HFilePrefix;
                }
            }
            // A single GUIRefreshRate_ms attribute on EngineeringSettings sets every view's rate
            // at once. Otherwise the per-view attributes on the GUIRefreshRate_ms child element
            // are used, and 30 ms applies when there is neither. Non-numeric text throws in
            // int.Parse.
            ICModel.CurrentIC.BarRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["BarRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.ScopeRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["ScopeRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.EventsRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsRefreshRate_ms"]?.Value ??
                                            "30");
            // The panel's events rate mirrors the value just stored on the IC.
            EventRefreshRate = ICModel.CurrentIC.EventsRefreshRate;
            // Unlike the rates around it, the display time ignores the shared GUIRefreshRate_ms
            // attribute. It is read only from the child element and defaults to 300 ms.
            ICModel.CurrentIC.EventsDisplayTime = int.Parse(set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsDisplayTime_ms"]?.Value ?? "300");
            EventDisplayTime = ICModel.CurrentIC.EventsDisplayTime;
            ICModel.CurrentIC.XYRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["XYRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.TrackpadRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["TrackpadRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.TextModuleRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["TextModuleRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.SliderRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["SliderRefreshRate_ms"]?.Value ??
                                            "30");
            ICModel.CurrentIC.KeyScanRefreshRate = int.Parse(set.Attributes["GUIRefreshRate_ms"]?.Value ??
                                            set.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["KeyScanRefreshRate_ms"]?.Value ??
                                            "30");
            // Comes from /IC/CTSettings rather than EngineeringSettings. The ?. allows that node
            // to be missing, and the value then defaults to 50 ms.
            ICModel.CurrentIC.ReportInterval_ms = int.Parse(settingsCT?.Attributes["RPiPicoW_ReportInterval_ms"]?.Value??"50");
            // Both delays are parsed as whole milliseconds and are then handed to the buttons
            // model and the CT manager below.
            ATIDelay = int.Parse(set.Attributes["DelayBetweenATIandReadAll_ms"]?.Value ?? "500");
            PowerOnDelay = int.Parse(set.Attributes["DelayBetweenPowerOnandRead_ms"]?.Value ?? "500");
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = ATIDelay;
            CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelay;

            // The Logging module is optional. A missing node or attribute yields "0", which is
            // kept as text for binding and parsed as an int for the logging model, so non-numeric
            // text throws here.
            XmlNode settings = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement
        .SelectSingleNode($"/IC/Modules/Logging");
            LoggingInterval = settings?.Attributes["LoggingInterval_ms"]?.Value??"0";
            LoggingModel.logModel.LoggingInterval = int.Parse(LoggingInterval);
            // The RAM window is shown only when the IndirectReadWrite child exists and its
            // RAMWindowEnabled is true in any letter case. Otherwise it is collapsed.
            if (set.SelectSingleNode($"IndirectReadWrite")?.Attributes["RAMWindowEnabled"]?.Value.ToLower() == "true")
            {
                RAMWindowVisibility = System.Windows.Visibility.Visible;
            }
            else
                RAMWindowVisibility = System.Windows.Visibility.Collapsed;

            // Unlike the other flags, this one defaults to true when the attribute is absent.
            if ((set.Attributes["CheckDS200VoltageSwitch"]?.Value.ToLower() ?? "true") == "true")
            {
                CTManagerModel.ctManModel.CheckDS200VoltageSwitch = true;
            }
            else
            {
                CTManagerModel.ctManModel.CheckDS200VoltageSwitch = false;
            }
        }

        /// <summary>
        /// Reads one byte or one 16-bit word at Offset bytes past the hex register Address on
        /// device 1, then formats it into Value in the selected base and byte order. Each failure
        /// shows a message box and returns without changing Value.
        /// </summary>
        public void ReadButtonClick()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            byte[] response = new byte[36];
            if (Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // The parsed number is discarded. The call only rejects text that is not
                // hexadecimal, because Address is passed on to I2CRead as a string.
                Convert.ToInt32(Address, 16);
            }
            catch
            {
                MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int offset;
            try
            {
                // Offset is decimal text, and a null Offset counts as 0.
                offset = int.Parse(Offset ?? "0");
            }
            catch
            {
                MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // The read always starts at Address and runs through the target, so the wanted
                // byte(s) are the last of the block. For example, Offset 3 in 16-bit mode reads 5
                // bytes and uses the last two.
                if (Read8Bit)
                {
                    response = device.I2CRead(Address, offset + 1);
                }
                else
                {
                    response = device.I2CRead(Address, offset + 2);
                }
            }
            catch
            {
                MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Byte 1 of the response holds the message type, and a 4-byte response carries no
            // data. Data begins at index 4, so the byte at Offset 3 is response[7].
            if (response[1] == (byte)RESPONSE_MESSAGE_TYPE.ERROR_RESPONSE_PACKET || response.Count() == 4)
            {
                MessageBox.Show($"Could not read from device", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Read8Bit)
            {
                if (HexDisplay)
                {
                    Value = response[4 + offset].ToString("X2");
                    return;
                }
                else if (IntDisplay)
                {
                    Value = response[4 + offset].ToString();
                    return;
                }
            }
            else
            {
                if (HexDisplay)
                {
                    if (LittleEndian)
                    {
                        // Little-endian means the lower address holds the low byte, so it is
                        // printed second. For bytes 0x34 then 0x12, little-endian shows "1234" and
                        // big-endian shows "3412".
                        Value = response[5 + offset].ToString("X2") + response[4 + offset].ToString("X2");
                        return;
                    }
                    else if (BigEndian)
                    {
                        Value = response[4 + offset].ToString("X2") + response[5 + offset].ToString("X2");
                        return;
                    }
                }
                else if (IntDisplay)
                {
                    if (LittleEndian)
                    {
                        // With the same bytes 0x34 and 0x12 this gives 0x34 + (0x12 << 8) = 52 +
                        // 4608 = 4660, and the big-endian branch below gives 13330.
                        Value = (response[4 + offset] + (response[(4 + offset) + 1] << 8)).ToString();
                        return;
                    }
                    else if (BigEndian)
                    {
                        Value = ((response[4 + offset] << 8) + response[(4 + offset) + 1]).ToString();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Performs a read-modify-write. It reads every byte from Address through the target,
        /// replaces the target byte(s) with the parsed Value, and writes the whole block back
        /// starting at Address. For example, Offset 2 in 8-bit mode with Value "AB" reads 3 bytes,
        /// changes the third to 0xAB and writes all 3.
        /// </summary>
        public async void WriteButtonClick()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            int offset;
            // These stay as two zero bytes unless one of the display modes below parses Value.
            byte[] writeBytes = new byte[2];
            if (Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (Value == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                Convert.ToInt32(Address, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                offset = int.Parse(Offset ?? "0");
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                if (IntDisplay)
                {
                    // In decimal mode the value must fit -32768 to 65535. In hex mode it must fit
                    // 0 to FFFF, so 40000 is accepted as decimal and as "9C40".
                    writeBytes = BitConverter.GetBytes(int.Parse(Value) < 0 ? short.Parse(Value) : unchecked((short)ushort.Parse(Value)));
                }
                else if (HexDisplay)
                {
                    // Hex text is limited to 0 to FFFF. BitConverter follows the machine's byte
                    // order, which is little-endian on Windows PCs, so writeBytes[0] holds the low
                    // byte.
                    writeBytes = BitConverter.GetBytes(Convert.ToUInt16(Value, 16));
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            List<byte> writeBack = new List<byte>();
            bool doNotStopBit = false;
            // The tool is set to KEEP_OPEN for the read and is returned to STOP_TOOL on both the
            // exception path and the normal path before the write is sent.
            device.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.KEEP_OPEN);
            byte[] response = new byte[36];
            try
            {
                if (Read8Bit)
                {
                    response = device.I2CRead(Address, offset + 1, doNotStopBit);
                }
                else
                {
                    response = device.I2CRead(Address, offset + 2, doNotStopBit);
                }
            }
            catch
            {
                device.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOP_TOOL);
                MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The check mirrors the one in ReadButtonClick.
            if (response[1] == (byte)RESPONSE_MESSAGE_TYPE.ERROR_RESPONSE_PACKET || response.Count() == 4)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show($"Could not read from device", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                if (Read8Bit)
                {
                    // Only the low byte of the parsed value is used in 8-bit mode, so hex "1AB"
                    // writes 0xAB.
                    response[4 + offset] = writeBytes[0];
                    // Bytes before the target are written back with exactly the values just read,
                    // so those registers keep their contents.
                    for (int i = 0; i <= offset; i++)
                    {
                        writeBack.Add(response[4 + i]);
                    }
                }
                else
                {
                    // Little-endian stores the low byte at the lower address and big-endian
                    // reverses that. If neither is selected, the block is written back unchanged.
                    if (LittleEndian)
                    {
                        response[4 + offset] = writeBytes[0];
                        response[4 + offset + 1] = writeBytes[1];
                    }
                    else if (BigEndian)
                    {
                        response[4 + offset] = writeBytes[1];
                        response[4 + offset + 1] = writeBytes[0];
                    }
                    // In 16-bit mode the block is offset + 2 bytes long, ending with the two
                    // replaced bytes.
                    for (int i = 0; i <= offset + 1; i++)
                    {
                        writeBack.Add(response[4 + i]);
                    }
                }
            }
            device.StopBitControl(BackEnd.CT210_constants.STOPBIT_CONTROL.STOP_TOOL);
            doNotStopBit = true;
            byte[] writeResponse = new byte[36];
            writeResponse = device.CommsWrite(Address, writeBack.ToArray(), doNotStopBit);
            // The error-response check is made only when the tool type is CT210. If
            // DoReadSettingsAtStartUp is set and the IC defines a Tree module, a successful write
            // re-reads the tree so it shows the new register contents.
            if (device.TypeOfTool == "CT210" && writeResponse[1] == (byte)RESPONSE_MESSAGE_TYPE.ERROR_RESPONSE_PACKET)
            {
                Value = "ERROR";
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Write Error", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else if (DoReadSettingsAtStartUp && ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") != null)
            {
                await TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Called after LittleEndian or BigEndian changes. The bytes are swapped only when the new
        /// selection differs from the order recorded in the Active flags, so a second call with no
        /// selection change leaves Value alone.
        /// </summary>
        public void EndianChange()
        {
            string padNumber = "0000";
            try
            {
                // This tests the base Value is currently written in, not the IntDisplay selection.
                if (DisplayIntActive)
                {
                    if (BigEndianActive && LittleEndian)
                    {
                        // Reverses the two bytes of the 16-bit value, so 4660 (0x1234) becomes
                        // 13330 (0x3412). Values from -32768 to 65535 are accepted. Anything else
                        // throws and reaches the message below.
                        byte[] wordSwap = BitConverter.GetBytes(int.Parse(Value) < 0 ? short.Parse(Value) : unchecked((short)ushort.Parse(Value)));
                        // The decimal result is always shown unsigned. For example, -2 gives bytes
                        // FE FF, which reverse to FF FE and read back as 65279.
                        Array.Reverse(wordSwap, 0, wordSwap.Length);
                        Value = BitConverter.ToUInt16(wordSwap, 0).ToString();
                    }
                    else if (LittleEndianActive && BigEndian)
                    {
                        // Reversing two bytes undoes itself, so this direction uses the same steps
                        // as the branch above.
                        byte[] wordSwap = BitConverter.GetBytes(int.Parse(Value) < 0 ? short.Parse(Value) : unchecked((short)ushort.Parse(Value)));
                        Array.Reverse(wordSwap, 0, wordSwap.Length);
                        Value = BitConverter.ToUInt16(wordSwap, 0).ToString();
                    }
                }
                else if (DisplayHexActive)
                {
                    if ((BigEndianActive && LittleEndian) || (LittleEndianActive && BigEndian))
                    {
                        if(Value.Length > 2)
                        {
                            // Moves the last two hex digits to the front, so "1234" becomes "3412"
                            // and "ABC" becomes "BC" + "0A" = "BC0A". Values of two or fewer
                            // digits move to the high byte, so "34" becomes "3400".
                            padNumber = Value.Substring(Value.Length - 2, 2) + Value.Substring(0, Value.Length - 2).PadLeft(2, '0');
                        }
                        else
                        {
                            // An empty Value becomes "0000". A null Value throws on Length and is
                            // reported by the catch below.
                            padNumber = Value.PadLeft(2, '0') + "00";
                        }
                        Value = padNumber;
                    }
                }
                // The Active flags are updated only when no exception occurred, so after a failed
                // conversion they still describe Value's unchanged text.
                if (BigEndianActive && LittleEndian)
                {

                    BigEndianActive = false;
                    LittleEndianActive = true;
                }
                else if (LittleEndianActive && BigEndian)
                {
                    BigEndianActive = true;
                    LittleEndianActive = false;
                }
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Called after HexDisplay or IntDisplay changes. Value is converted only when its recorded
        /// base differs from the new selection, and the Active flags are updated only on success.
        /// </summary>
        public void DisplayStyleChange()
        {
            int intDisplayValue = 0;
            try
            {
                if (HexDisplay)
                {
                    if (DisplayIntActive)
                    {
                        intDisplayValue = int.Parse(Value);
                        // For example, 4660 becomes "1234" and 255 becomes "FF", which is padded
                        // to "00FF".
                        Value = intDisplayValue.ToString("X2").PadLeft(4, '0');
                    }
                    DisplayHexActive = true;
                    DisplayIntActive = false;
                }
                else if (IntDisplay)
                {
                    if (DisplayHexActive)
                    {
                        // Hex text is parsed as an unsigned 16-bit value, so anything above FFFF
                        // overflows and reaches the message below.
                        Value = Convert.ToUInt16(Value, 16).ToString();
                    }
                    DisplayHexActive = false;
                    DisplayIntActive = true;
                }
            }

            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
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
