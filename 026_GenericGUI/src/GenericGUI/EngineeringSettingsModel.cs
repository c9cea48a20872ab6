/*
 * Holds the state behind an engineering screen that reads and writes device registers, and loads
 * engineering options from the current IC's XML description. PopulateEngineeringSettings reads
 * flags, refresh rates and delays from that XML, with some session values taking precedence, and
 * copies them into other modules' shared models. ReadButtonClick and WriteButtonClick validate the
 * Address and Offset text, then read bytes from the device registered under key 1, or read them,
 * patch them and write them back. Value is shown as 8- or 16-bit, in hex or decimal, in either
 * byte order. EndianChange and DisplayStyleChange rewrite Value when those choices change, using
 * private flags that record the form Value is currently in.
 */
using BackEnd;
using CommonModule;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace GenericGUI
{
    public class EngineeringSettingsModel : INotifyPropertyChanged
    {
        #region Constructor and Variables
        /// <summary>
        /// Shared instance created when the type is initialised. The constructor is public, so
        /// other instances can still be made.
        /// </summary>
        public static EngineeringSettingsModel engineeringSettingsModel = new EngineeringSettingsModel();
        #endregion Constructor and Variables

        #region Properties - NotifyPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on every property set, even when the new value equals the old one.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public string IndirectAddress
        {
            get { return _indirectaddress; }
            set { _indirectaddress = value; OnPropertyChanged("IndirectAddress"); }
        }

        public string IndirectValue
        {
            get { return _indirectvalue; }
            set { _indirectvalue = value; OnPropertyChanged("IndirectValue"); }
        }
        public string Offset
        {
            get { return _offset; }
            set { _offset = value; OnPropertyChanged("Offset"); }
        }

        /// <summary>
        /// Only Read8Bit is consulted when choosing the width: whenever it is false, reads and
        /// writes use 16 bits, whatever Read16Bit holds.
        /// </summary>
        public bool Read8Bit
        {
            get { return _read8bit; }
            set { _read8bit = value; OnPropertyChanged("Read8Bit"); }
        }

        public bool Read16Bit
        {
            get { return _read16bit; }
            set { _read16bit = value; OnPropertyChanged("Read16Bit"); }
        }

        /// <summary>
        /// HexDisplay and IntDisplay are checked in that order. If both are false, ReadButtonClick
        /// leaves Value unchanged and WriteButtonClick writes zero bytes from the empty two-byte
        /// buffer.
        /// </summary>
        public bool HexDisplay
        {
            get { return _hexdisplay; }
            set { _hexdisplay = value; OnPropertyChanged("HexDisplay"); }
        }

        public bool IntDisplay
        {
            get { return _intdisplay; }
            set { _intdisplay = value; OnPropertyChanged("IntDisplay"); }
        }

        /// <summary>
        /// These hold the byte order the user has selected. EndianChange compares them with the
        /// private LittleEndianActive and BigEndianActive flags to detect a change.
        /// </summary>
        public bool LittleEndian
        {
            get { return _littleendian; }
            set { _littleendian = value; OnPropertyChanged("LittleEndian"); }
        }

        public bool BigEndian
        {
            get { return _bigendian; }
            set { _bigendian = value; OnPropertyChanged("BigEndian"); }
        }

        public bool DoReadSettingsAtStartUp
        {
            get { return _doreadsettingsatstartup; }
            set { _doreadsettingsatstartup = value; OnPropertyChanged("DoReadSettingsAtStartUp"); }
        }

        public bool WaitForAckReset
        {
            get { return _waitforackreset; }
            set { _waitforackreset = value; OnPropertyChanged("WaitForAckReset"); }
        }

        public bool DoWriteHFile
        {
            get { return _dowritehfile; }
            set { _dowritehfile = value; OnPropertyChanged("DoWriteHFile"); }
        }

        public string CurrentHFilePrefix
        {
            get { return _currenthfileprefix; }
            set { _currenthfileprefix = value; OnPropertyChanged("CurrentHFilePrefix"); }
        }

        public int PollingWindow
        {
            get { return _pollingwindow; }
            set { _pollingwindow = value; OnPropertyChanged("PollingWindow"); }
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
            get { return _atidelay; }
            set { _atidelay = value; OnPropertyChanged("ATIDelay"); }
        }
        public int PowerOnDelay
        {
            get { return _powerondelay; }
            set { _powerondelay = value; OnPropertyChanged("PowerOnDelay"); }
        }

        /// <summary>
        /// Kept as text and parsed with int.Parse when pushed to the logging model, so a
        /// non-numeric attribute throws during population.
        /// </summary>
        public string LoggingInterval
        {
            get { return _logginginterval; }
            set { _logginginterval = value; OnPropertyChanged("LoggingInterval"); }
        }

        public System.Windows.Visibility RAMWindowVisibility
        {
            get { return _ramwindowvisibility; }
            set { _ramwindowvisibility = value; OnPropertyChanged("RAMWindowVisibility"); }
        }

        /// <summary>
        /// These auto-properties raise no PropertyChanged notification, unlike the properties
        /// above.
        /// </summary>
        public bool EventModePathDefined { get; set; } = false;
        public string EventModePath { get; set; }
        public int EventModeValue { get; set; }
        #endregion Properties - NotifyPropertyChange

        #region Functions

        /// <summary>
        /// Needs an IC document to be loaded. The EngineeringSettings and CTSettings nodes, and the
        /// ListenForAckReset, ReadSettingsAtStartUp, StopStreamingDuringComms and WriteHFile
        /// children with their Default attributes, must all exist. A missing one throws a
        /// NullReferenceException.
        /// </summary>
        public void PopulateEngineeringSettings()
        {
            XmlNode commRoot = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");
            XmlNode CTRoot = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/CTSettings");

            XmlNode commack = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ListenForAckReset");
            // Only a case-insensitive "true" enables the flag; any other text disables it. The
            // result is mirrored into the CT manager model, the current IC and this model.
            if (commack.Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModule.CTManagerModel.ctManModel.WaitForAckReset = true;
                CommonModule.ICModel.CurrentIC.WaitForAckReset = true;
                this.WaitForAckReset = true;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.WaitForAckReset = false;
                CommonModule.ICModel.CurrentIC.WaitForAckReset = false;
                this.WaitForAckReset = false;
            }

            // Only an explicit "true" or "false" changes the pop-up flag. A missing attribute or
            // any other text leaves the CT manager's earlier value in place.
            if (commack.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "false")
            {
                CTManagerModule.CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
            }
            else if (commack.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "true")
            {
                CTManagerModule.CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
            }

            // When the session's device manager supplies a value, it overrides the XML setting
            // just applied. This comparison is case-sensitive, so "True" counts as false.
            if(CommonModule.Session.thisSession.DeviceManager != null)
            {
                if (CommonModule.Session.thisSession.DeviceManager?.DoNotShowPopUp != null)
                {
                    if (CommonModule.Session.thisSession.DeviceManager.DoNotShowPopUp == "true")
                    {
                        CTManagerModule.CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
                    }
                    else
                    {
                        CTManagerModule.CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
                    }
                }
            }

            XmlNode activeports = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ReadSettingsAtStartUp");
            if (activeports.Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
                this.DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModule.CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
                this.DoReadSettingsAtStartUp = false;
            }

            XmlNode ctstreaming = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/StopStreamingDuringComms");
            if (ctstreaming.Attributes["Default"].Value.ToLower() == "true")
            {
                CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                CommonModule.ICModel.CurrentIC.DoStopStreamingDuringComms = false;
                TreeSettingsModule.TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }

            XmlNode comwritefile = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");
            if (comwritefile.Attributes["Default"].Value.ToLower() == "true")
            {
                this.DoWriteHFile = true;
                TreeSettingsModule.TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                this.DoWriteHFile = false;
                TreeSettingsModule.TreeSettingsModel.treeModel.DoWriteHFile = false;
            }

            // An HFilePrefix attribute that is present but empty leaves CurrentHFilePrefix as it
            // was. A missing attribute shows "-None-" on this model but gives the tree model an
            // empty prefix.
            if (comwritefile.Attributes["HFilePrefix"] != null)
            {
                if (comwritefile.Attributes["HFilePrefix"].Value.ToLower() != "")
                {
                    CurrentHFilePrefix = comwritefile.Attributes["HFilePrefix"].Value;
                    TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = CurrentHFilePrefix;
                }
            }
            else
            {
                CurrentHFilePrefix = "-None-";
                TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = "";
            }

            // A non-empty prefix from the session's engineering settings takes precedence over the
            // XML prefix.
            if (CommonModule.Session.thisSession.EngineeringSettings?.HFilePrefix != null) {
                if (CommonModule.Session.thisSession.EngineeringSettings?.HFilePrefix != "") {
                    CurrentHFilePrefix = CommonModule.Session.thisSession.EngineeringSettings.HFilePrefix;
                    TreeSettingsModule.TreeSettingsModel.treeModel.HFilePrefix = CommonModule.Session.thisSession.EngineeringSettings.HFilePrefix;
            }   }

            // A single GUIRefreshRate_ms attribute on EngineeringSettings sets every rate at once.
            // Otherwise each rate comes from its own attribute on the child node, and the default
            // of 30 ms applies when that child or its attribute is missing.
            CommonModule.ICModel.CurrentIC.BarRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["BarRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.ScopeRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["ScopeRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.EventsRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsRefreshRate_ms"]?.Value ?? "30");
            EventRefreshRate = CommonModule.ICModel.CurrentIC.EventsRefreshRate;
            // Unlike the rates, the display time ignores the single GUIRefreshRate_ms attribute on
            // EngineeringSettings. It is read only from the child node and defaults to 300 ms.
            CommonModule.ICModel.CurrentIC.EventsDisplayTime = int.Parse(commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsDisplayTime_ms"]?.Value ?? "300");
            EventDisplayTime = CommonModule.ICModel.CurrentIC.EventsDisplayTime;
            CommonModule.ICModel.CurrentIC.XYRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["XYRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.TrackpadRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["TrackpadRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.TextModuleRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["TextModuleRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.SliderRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["SliderRefreshRate_ms"]?.Value ?? "30");
            CommonModule.ICModel.CurrentIC.KeyScanRefreshRate = int.Parse(commRoot.Attributes["GUIRefreshRate_ms"]?.Value ?? commRoot.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["KeyScanRefreshRate_ms"]?.Value ?? "30");
            // Comes from the CTSettings node rather than EngineeringSettings and defaults to 50
            // ms. Any non-numeric attribute in these lines makes int.Parse throw.
            CommonModule.ICModel.CurrentIC.ReportInterval_ms = int.Parse(CTRoot.Attributes["RPiPicoW_ReportInterval_ms"]?.Value ?? "50");
            // Both delays default to 500 ms and are then copied into the buttons and CT manager
            // models.
            ATIDelay = int.Parse(commRoot.Attributes["DelayBetweenATIandReadAll_ms"]?.Value ?? "500");
            PowerOnDelay = int.Parse(commRoot.Attributes["DelayBetweenPowerOnandRead_ms"]?.Value ?? "500");
            ButtonsModule.ButtonsModel.buttonsModel.ATIDelay = this.ATIDelay;
            CTManagerModule.CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = this.PowerOnDelay;
            XmlNode loggingnode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging");
            // The Logging node is optional; without it, or without its attribute, the interval is
            // "0".
            LoggingInterval = loggingnode?.Attributes["LoggingInterval_ms"]?.Value ?? "0";
            CTManagerModule.LoggingModel.logModel.LoggingInterval = int.Parse(this.LoggingInterval);

            // The RAM window is visible only when IndirectReadWrite has RAMWindowEnabled equal to
            // "true", ignoring case. A missing node or attribute collapses it.
            if (commRoot.SelectSingleNode("IndirectReadWrite")?.Attributes["RAMWindowEnabled"]?.Value.ToLower() == "true")
            {
                this.RAMWindowVisibility = Visibility.Visible;
            }
            else
            {
                this.RAMWindowVisibility = Visibility.Collapsed;
            }
        }

        public void ReadButtonClick()
        {
            // Fetches the device wrapper for key 1, the same key WriteButtonClick uses.
            DeviceWrapper DwDeviceWrapper = BackEnd.DeviceDictionary.GetDevDict(1);

            if (this.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // Parses Address only to check that it is hex text; the result is discarded, and
                // the original string is passed to I2CRead.
                Convert.ToInt32(this.Address, 16);
            }
            catch
            {
                System.Windows.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int m_nOffset;
            try
            {
                // Offset is a decimal byte index from the register address, and a null Offset
                // counts as 0. The read covers offset+1 bytes for 8-bit or offset+2 for 16-bit.
                // For example, offset 3 in 16-bit mode reads 5 bytes.
                m_nOffset = int.Parse(this.Offset ?? "0");
            }
            catch
            {
                System.Windows.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }


            // Data bytes start at index 4 of the returned array, so the byte at Offset is
            // ReadData[4 + offset].
            byte[] ReadData = new byte[36];

            try
            {
                if (this.Read8Bit)
                {
                    ReadData = DwDeviceWrapper.I2CRead(this.Address, m_nOffset + 1);
                }
                else
                {
                    ReadData = DwDeviceWrapper.I2CRead(this.Address, m_nOffset + 2);
                }
            }
            catch
            {
                System.Windows.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The code treats this combination of status bytes as a read time-out and leaves Value
            // untouched.
            if ((ReadData[1] == 0x0E) && (ReadData[5] == 0x03))
            {
                System.Windows.MessageBox.Show("I2CRead Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (this.Read8Bit)
            {
                if (this.HexDisplay)
                {
                    this.Value = ReadData[4 + m_nOffset].ToString("X2");
                }
                else if (this.IntDisplay)
                {
                    this.Value = (ReadData[4 + m_nOffset]).ToString();
                }
            }
            else
            {
                if (this.HexDisplay)
                {
                    if (this.LittleEndian)
                    {
                        // In little-endian order the higher-indexed byte is the most significant,
                        // so it is printed first. Bytes 0x34 then 0x12 show as "1234"; in
                        // big-endian order they show as "3412".
                        this.Value = ReadData[5 + m_nOffset].ToString("X2") + ReadData[4 + m_nOffset].ToString("X2");

                    }
                    else if (this.BigEndian)
                    {
                        this.Value = ReadData[4 + m_nOffset].ToString("X2") + ReadData[5 + m_nOffset].ToString("X2");
                    }
                }
                else if (this.IntDisplay)
                {
                    if (this.LittleEndian)
                    {
                        // Decimal values are unsigned, from 0 to 65535. Bytes 0x34 then 0x12 give
                        // 0x34 + (0x12 << 8) = 4660 little-endian, or (0x34 << 8) + 0x12 = 13330
                        // big-endian.
                        this.Value = (((int)ReadData[4 + m_nOffset] + ((int)ReadData[4 + m_nOffset + 1] << 8))).ToString();
                    }
                    else if (this.BigEndian)
                    {
                        this.Value = (((int)ReadData[4 + m_nOffset] << 8) + ReadData[4 + m_nOffset + 1]).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Does a read-modify-write: it reads every byte from the register address up to the
        /// target, replaces the target byte or bytes, and writes the whole run back from the same
        /// address. Because the method is async void, callers cannot await the follow-up tree read.
        /// </summary>
        public async void WriteButtonClick()
        {
            DeviceWrapper DwDeviceWrapper = BackEnd.DeviceDictionary.GetDevDict(1);
            if (DwDeviceWrapper == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No CT Tool connected", "CT Tool error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            int m_nOffset;
            byte[] buff = new byte[2];

            if (this.Address == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (this.Value == "")
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                Convert.ToInt32(this.Address, 16);
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Address not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                m_nOffset = int.Parse(this.Offset ?? "0");
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Offset not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // The decimal value is parsed as a 16-bit number, allowing -32768 to 65535; hex
                // input is parsed as unsigned 16-bit, allowing up to FFFF. BitConverter
                // gives the bytes low byte first on the little-endian platforms .NET Framework
                // runs on.
                if (this.IntDisplay == true)
                    buff = BitConverter.GetBytes(int.Parse(this.Value) < 0 ? short.Parse(this.Value) : unchecked((short)ushort.Parse(this.Value)));
                else if (this.HexDisplay == true)
                    buff = BitConverter.GetBytes(Convert.ToUInt16(this.Value,16));
            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            List<byte> WriteValue = new List<byte>();
            //initialise the data
            bool DoNotUpdate = false;
            // The stop-bit mode is set to MASK only around the read. It is reset to NONE on every
            // path that leaves the read, including its failure.
            DwDeviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.MASK);

            byte[] ReadData = new byte[36];
            try
            {
                if (this.Read8Bit)
                {
                    // Reads with DoNotUpdate false; the later write passes true.
                    ReadData= DwDeviceWrapper.I2CRead(this.Address, m_nOffset+1, DoNotUpdate);
                }
                else
                {
                    ReadData = DwDeviceWrapper.I2CRead(this.Address, m_nOffset + 2, DoNotUpdate);
                }
            }
            catch
            {
                DwDeviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.NONE);
                System.Windows.MessageBox.Show("Address not defined", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // On the time-out pattern, only the message is shown and no bytes are added to
            // WriteValue.
            if ((ReadData[1] == 0x0E) && (ReadData[5] == 0x03))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Read Time Out", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (this.Read8Bit == true)
            {
                // Only the low byte of the parsed value is used in 8-bit mode, so hex "1AB" writes
                // 0xAB. With offset 2, the bytes at ReadData[4..6] are written back, and the last
                // one is replaced.
                ReadData[4 + m_nOffset] = buff[0];
                for (int Loop = 0; Loop <= m_nOffset; Loop++)
                {
                    WriteValue.Add(ReadData[4 + Loop]);
                }
            }
            else
            {
                if (this.LittleEndian == true)
                {
                    // Little-endian puts the low byte at the lower address: 0x1234 stores 0x34 at
                    // the offset and 0x12 after it. Big-endian stores the reverse.
                    ReadData[4 + m_nOffset] = buff[0];
                    ReadData[4 + m_nOffset + 1] = buff[1];
                }
                else if (this.BigEndian == true)
                {
                    ReadData[4 + m_nOffset] = buff[1];
                    ReadData[4 + m_nOffset + 1] = buff[0];
                }
                // Collects offset+2 bytes, the preceding bytes as read plus the two patched ones.
                // Offset 0 writes just the two bytes.
                for (int Loop = 0; Loop <= m_nOffset + 1; Loop++)
                {
                    WriteValue.Add(ReadData[4 + Loop]);
                }
            }

            DwDeviceWrapper.StopBitControl(CT210_constants.STOPBIT_CONTROL.NONE);
            DoNotUpdate = true;
            byte[] Command = new byte[36];
            Command = DwDeviceWrapper.CommsWrite(this.Address, WriteValue.ToArray(),DoNotUpdate);
            // The write result is checked for an error only when the tool type is "CT210". On
            // error, Value is replaced by the text "ERROR".
            if ((DwDeviceWrapper.TypeOfTool == "CT210") && (Command[1] == 0x0E))
            {
                this.Value = ("ERROR");
                Xceed.Wpf.Toolkit.MessageBox.Show("I2C Write Error", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // After a successful write, the tree settings are re-read, but only when start-up
            // reading is enabled and the IC document has a Tree module.
            if (this.DoReadSettingsAtStartUp == true && CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree") != null)
            {
                await TreeSettingsModule.TreeSettingsModel.treeModel.Read();
            }
        }

        /// <summary>
        /// Converts Value only when the selected byte order differs from the order recorded in the
        /// private Active flags. The flags are then set to match the selection.
        /// </summary>
        public void EndianChange()
        {
            string FormattedValue = "0000";
            try
            {
                if (this.DisplayIntActive == true)
                {
                    if ((this.BigEndianActive == true) && (this.LittleEndian == true))
                    {
                        // The decimal word is swapped via its bytes; 4660 (0x1234) becomes 0x3412
                        // = 13330. Values from -32768 to 65535 are accepted; anything else shows
                        // the error message.
                        byte[] ReversedWord = (BitConverter.GetBytes(int.Parse(this.Value) < 0 ? short.Parse(this.Value) : unchecked((short)ushort.Parse(this.Value))));
                        Array.Reverse(ReversedWord, 0, ReversedWord.Length);
                        // Decimal output is always unsigned. For example, -2 is 0xFFFE, its bytes
                        // FE FF reverse to FF FE, and the result is 0xFEFF = 65279.
                        this.Value = BitConverter.ToUInt16(ReversedWord, 0).ToString();
                    }
                    else if ((this.LittleEndianActive == true) && (this.BigEndian == true))
                    {
                        byte[] ReversedWord = (BitConverter.GetBytes(int.Parse(this.Value) < 0 ? short.Parse(this.Value) : unchecked((short)ushort.Parse(this.Value))));
                        Array.Reverse(ReversedWord, 0, ReversedWord.Length);
                        this.Value = BitConverter.ToUInt16(ReversedWord, 0).ToString();
                    }

                }
                else if (this.DisplayHexActive == true)
                {
                    // The hex swap works on text: the last two characters move to the front, and
                    // the rest is padded to two. "1234" becomes "3412" and "ABC" becomes "BC0A".
                    // Text of two characters or fewer is only padded to four, so "AB" becomes
                    // "00AB".
                    if (((this.BigEndianActive == true) && (this.LittleEndian == true)) || ((this.LittleEndianActive == true) && (this.BigEndian == true)))
                    {
                        if (this.Value.Length > 2)
                        {
                            FormattedValue = this.Value.Substring(this.Value.Length - 2, 2) + this.Value.Substring(0, this.Value.Length - 2).PadLeft(2, '0');
                        }
                        else
                        {
                            FormattedValue = this.Value.PadLeft(4, '0');
                        }

                        this.Value = FormattedValue;
                    }
                }
                // This runs only when no conversion above threw. After a format error the Active
                // flags keep the old order, so the next change compares against the same state.
                if ((this.BigEndianActive == true) && (this.LittleEndian == true))
                {
                    this.BigEndianActive = false;
                    this.LittleEndianActive = true;
                }
                else if ((this.LittleEndianActive == true) && (this.BigEndian == true))
                {
                    this.BigEndianActive = true;
                    this.LittleEndianActive = false;
                }

            }
            catch
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Value not in right format to convert", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
        /// <summary>
        /// Converts Value between decimal and hex when the selected style differs from the style
        /// recorded in DisplayIntActive and DisplayHexActive. It then updates those flags, and only
        /// on success.
        /// </summary>
        public void DisplayStyleChange()
        {
            int TempInt = 0;
            try
            {
                if (this.HexDisplay == true)
                {
                    if (this.DisplayIntActive == true)
                    {
                        TempInt = int.Parse(this.Value);
                        // "X2" followed by PadLeft(4) gives four hex digits for 0 to 65535: 255
                        // becomes "00FF" and 4660 becomes "1234". A negative value such as -1
                        // becomes "FFFFFFFF", since padding never shortens text.
                        this.Value = (TempInt.ToString("X2").PadLeft(4, '0'));
                    }
                    this.DisplayHexActive = true;
                    this.DisplayIntActive = false;
                }
                else if (this.IntDisplay == true)
                {
                    if (this.DisplayHexActive == true)
                    {
                        // Hex text is read as unsigned 16-bit, so "FFFF" becomes 65535. Text above
                        // FFFF throws and shows the message, and the display flags stay unchanged.
                        this.Value = (Convert.ToUInt16(this.Value, 16).ToString());
                    }
                    this.DisplayHexActive = false;
                    this.DisplayIntActive = true;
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
        #endregion Functions

        #region Singleton Declaration

        public EngineeringSettingsModel() { }

        #endregion Singleton Declaration

        #region Fields
        private string _address;
        private string _value;
        private string _indirectaddress;
        private string _indirectvalue;
        private string _offset;
        /// <summary>
        /// By default, values are handled as 8-bit, shown in hex and ordered little-endian, which
        /// matches the initial Active flags below.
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
        private int _pollingwindow = 10;
        private int _eventdisplaytime;
        private int _eventrefreshrate;
        private int _atidelay = 500;
        private int _powerondelay = 500;
        private string _logginginterval;
        private System.Windows.Visibility _ramwindowvisibility = Visibility.Collapsed;
        /// <summary>
        /// These record the byte order and display style Value is currently written in. They are
        /// separate from the public selection properties, which the UI changes first.
        /// </summary>
        private bool BigEndianActive = false;
        private bool DisplayIntActive = false;
        private bool LittleEndianActive = true;
        private bool DisplayHexActive = true;
        #endregion Fields
    }
}
