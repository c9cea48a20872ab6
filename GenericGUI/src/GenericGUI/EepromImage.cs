using BarModule;
using CommonModule;
using CTManagerModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using FluentFTP;
using Newtonsoft.Json;
using System.Collections.ObjectModel;               // for ObservableCollection
using System.Windows.Controls;       // for ListView
using System.Windows.Input;          // for InputBindings and MouseBinding
using System.Windows.Media;          // for Brushes and Color
using System.Windows.Data;
using BackEnd;

namespace GenericGUI
{
    public class EepromImage : INotifyPropertyChanged
    {
            public event PropertyChangedEventHandler? PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        private bool _isHexDisplayMode;
        private ICollectionView _filteredEntries;
        private ICollectionView _filteredDifferentEntries;

        private bool _filterImportable;
        private bool _filterDiffEntries;
        // ----------------------------------------------------------
        // Header section

        public EepromHeader Header { get; set; } = new EepromHeader();

        // ----------------------------------------------------------
        // Individual EEPROM entries

        public ObservableCollection<EepromEntry> Entries { get; set; } = new ObservableCollection<EepromEntry>();

        private bool? _selectAllUpdateImport = false;

        public EepromImage()
        {
            // This is the shared default view of Entries, so the filter applies to every binding
            // that uses Entries through its default view.
            FilteredEntries = CollectionViewSource.GetDefaultView(Entries);
                       
            FilteredEntries.Filter = FilterEntries;
        }
        private bool FilterEntries(object obj)
        {
            if (obj is EepromEntry entry)
            {
                // A cleared flag matches everything. When both flags are set, an entry must be
                // importable (stored or update) and also different.
                bool importableMatch = !_filterImportable || entry.IsImportable_Stored || entry.IsImportable_Update;
                bool DifferentMatch = !_filterDiffEntries || entry.IsDifferent;
                return importableMatch && DifferentMatch;
            }
            return false;
        }
        // ------------------------------- Display mode

        public bool IsHexDisplayMode
        {
            get => _isHexDisplayMode;
            set
            {
                _isHexDisplayMode = value;
                OnPropertyChanged(nameof(IsHexDisplayMode));
            }
        }
        // ------------------------------- FilteredEntries
        public ICollectionView FilteredEntries
        {
            get => _filteredEntries;
            set
            {
                _filteredEntries = value;
                OnPropertyChanged(nameof(FilteredEntries));
            }
        }

        // ------------------------------- FilteredDifferentEntries

        public ICollectionView FilteredDifferentEntries
        {
            get => _filteredDifferentEntries;
            set
            {
                _filteredDifferentEntries = value;
                OnPropertyChanged(nameof(FilteredDifferentEntries));
            }
        }

        // ------------------------------- Filtering flag
        public bool FilterImportable
        {
            get => _filterImportable;
            set
            {
                _filterImportable = value;
                OnPropertyChanged(nameof(FilterImportable));
                // The view does not watch the filter flags, so it must be refreshed by hand for
                // the new value to take effect.
                FilteredEntries.Refresh(); // This will re-apply FilterEntries to all items
            }
        }
        public bool FilterDiffEntries
        {
            get => _filterDiffEntries;
            set
            {
                _filterDiffEntries = value;
                OnPropertyChanged(nameof(FilterDiffEntries));
                FilteredEntries.Refresh(); // This will re-apply FilterEntries to all items
            }
        }
        // ------------------------------- CRC

        public ushort Crc { get; set; }
        public bool IsCrcValid { get; private set; }

        // ------------------------------- Difference band convenience
        public bool IsVersionDifferent =>
        EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.VersionData == null ||
        EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.VersionData.Length != 4 ||
        !Header.VersionData.SequenceEqual(EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.VersionData);
        public bool IsEntryCountDifferent =>
            Header.EntryCount != EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.EntryCount;

        public bool IsAmountOfCustomBytesDifferent =>
            Header.AmountOfCustomBytes != EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.AmountOfCustomBytes;

        public bool IsCustomBytesDifferent =>
            Header.CustomBytesString != EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomBytesString;
        public bool? SelectAllUpdateImport
        {
            get => _selectAllUpdateImport;
            set
            {
                // The equality check stops a repeated assignment of the same value from rewriting
                // every visible entry again.
                if (_selectAllUpdateImport != value)
                {
                    _selectAllUpdateImport = value;
                    OnPropertyChanged(nameof(SelectAllUpdateImport));

                    // Null is the indeterminate state and is only displayed, never applied to
                    // entries. Only rows that pass the current filter are changed, so hidden
                    // entries keep their own IsImportable_Update.
                    if (value.HasValue && FilteredEntries != null)
                    {
                        foreach (EepromEntry entry in FilteredEntries)
                            entry.IsImportable_Update = value.Value;
                    }
                }
            }
        }

        public void UpdateSelectAllHeaderState()
        {
            if (FilteredEntries == null)
            {
                SelectAllUpdateImport = false;
                return;
            }

            int total = 0;
            int checkedCount = 0;

            foreach (EepromEntry r in FilteredEntries)
            {
                total++;
                if (r.IsImportable_Update)
                    checkedCount++;
            }

            // With nothing visible the header is forced unchecked. Going through the property here
            // touches no entries because the view is empty.
            if (total == 0)
            {
                SelectAllUpdateImport = false;
                return;
            }
            else if (checkedCount == total)
            {
                // Writing the field instead of the property keeps the setter from pushing the
                // value back onto every visible entry. The single notification at the end only
                // refreshes the header checkbox to match the entries.
                _selectAllUpdateImport = true;           // backing field only
            }
            else if (checkedCount == 0)
            {
                _selectAllUpdateImport = false;          // backing field only
            }
            else
            {
                _selectAllUpdateImport = null;           // backing field only
            }

            OnPropertyChanged(nameof(SelectAllUpdateImport));
        }
        /// <summary>
        /// Returns true if the EEPROM's 4-byte version block does not match the currently selected REG_MAP version.
        /// </summary>
        public bool HasVersionMismatch(byte[] currentVersionData)
        {
            // A missing version or one that is not exactly 4 bytes always counts as a mismatch.
            if (currentVersionData == null || currentVersionData.Length != 4)
                return true;

            return !Header.VersionData.SequenceEqual(currentVersionData);
        }

        // ----------------------------------------------------------
        // Updates the entry count from the actual number loaded
        public void UpdateEntryCount()
        {
            Header.EntryCount = (ushort)Entries.Count;
        }

        // ----------------------------------------------------------
        // Validates the stored EEPROM CRC against recalculated values
        public void ValidateCrc()
        {
            ushort computed = ComputeCrc();
            // Compares against an image rebuilt from the current state, so editing any value or
            // flag after a read can change the result.
            IsCrcValid = (computed == Crc);
        }

        // ----------------------------------------------------------
        // Updates all EEPROM entries' StoredValue from live GUI-bound LiveValueString
        // Called before writing EEPROM to device
        public void UpdateFromLiveValues()
        {
            foreach (var entry in Entries)
            {
                // Blank entries keep their previous StoredValue.
                if (!string.IsNullOrWhiteSpace(entry.LiveValueString))
                {
                    try
                    {
                        entry.StoredValue = Convert.ToUInt16(entry.LiveValueString.Replace("0x", ""), 16);
                    }
                    catch
                    {
                        // Text that is not hex or is above 0xFFFF is stored as 0 rather than
                        // stopping the whole update.
                        entry.StoredValue = 0;
                    }
                }
            }

            // Update Entry Count to match number of actual entries
            Header.EntryCount = (ushort)Entries.Count;
        }

        // ----------------------------------------------------------
        // Prepares the full EEPROM byte layout to send to device
        public byte[] BuildEEPROMByteArray()
        {
            byte[] bytesWithoutCrc = BuildEEPROMByteArrayWithoutCrc();

            // Building the image also overwrites Crc with the value just calculated.
            ushort crc = ComputeCrc(bytesWithoutCrc);
            Crc = crc;

            // The CRC is appended low byte first, so 0x1234 is written as 0x34 then 0x12.
            var list = bytesWithoutCrc.ToList();
            list.Add((byte)(crc & 0xFF));
            list.Add((byte)((crc >> 8) & 0xFF));

            return list.ToArray();
        }

        // ----------------------------------------------------------
        // Prepares the full EEPROM byte layout to send to device
        private byte[] BuildEEPROMByteArrayWithoutCrc()
        {
            // Layout is version(4), custom count(1), custom bytes(N), entry count(2 LE), then 5
            // bytes per entry, then the CRC. Example: 3 custom bytes and 10 entries give
            // 4+1+3+2+50 = 60 bytes here, and 62 once the CRC is added.
            var list = new List<byte>();

            // Firmware version (4 bytes)
            list.AddRange(EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.VersionData);

            // Amount of custom bytes (1 byte)
            list.Add((byte)EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.AmountOfCustomBytes);

            // Custom bytes (variable, if set)
            for (int i = 0; i < EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.AmountOfCustomBytes; i++)
                list.Add(EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomData[i]);

            // Number of entries (2 bytes)
            list.Add((byte)(EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.EntryCount & 0xFF));
            list.Add((byte)((EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.EntryCount >> 8) & 0xFF));

            // Entries (each: Addr[2], Value[2], Flag[1]) = 5 bytes per entry
            foreach (var entry in Entries)
            {
                ushort addr = Convert.ToUInt16(entry.AddressHex.Replace("0x", ""), 16);
                // With 8-bit addressing the high address byte is dropped and a zero pad byte is
                // written. This keeps every entry at 5 bytes so the reader's stride stays the
                // same.
                if (!CTManagerModel.ctManModel.Addressing_16bit)
                {
                    // only use 1 byte of address
                    list.Add((byte)(addr & 0xFF));
                    list.Add(0);
                }
                else
                {
                    list.Add((byte)(addr & 0xFF));
                    list.Add((byte)(addr >> 8));
                }
                list.Add((byte)(entry.StoredValue & 0xFF));
                list.Add((byte)((entry.StoredValue >> 8) & 0xFF));
                // The stored flag is taken from the user's update selection, not from
                // IsImportable_Stored.
                list.Add(entry.IsImportable_Update ? (byte)1 : (byte)0);
            }

            return list.ToArray();
        }

        // ----------------------------------------------------------
        // Populate model from 1024 byte read

        public void UpdateCurrentEEPROMModelFromDataRead()
        {
            DeviceWrapper currentDevice = DeviceDictionary.GetDevDict(1);

            int pos = 0; // EEPROM byte position
            // The EEPROM will have 4 bytes at the start of each read with all bits set to zero from the EEPROM read on the IQS9150 (DUT) can ignore those bytes

            byte[] all = currentDevice.ds200.I2CRead_EEPROM(0, 1024, false, true, "16bit", CTManagerModel.ctManModel.EEPROMI2CAddress_Byte);

            // Only a result that is exactly 1024 bytes after these four are dropped is accepted
            // below.
            byte[] bytesRead = all.Skip(4).ToArray(); // Discard the 4 leading bytes

            // -------- Debug -----
            bool wrongLength = bytesRead.Length != 1024;

            // An all-0xFF image is treated as erased, and it is reported only when the length is
            // right. A wrong length is reported as a failed read whatever the contents.
            bool allBlank = bytesRead.All(b => b == 0xFF);

            if (!wrongLength && allBlank)
            {
                MessageBox.Show("EEPROM detected, but all values 0xFF. Write structure to EEPROM first.", "Notice", MessageBoxButton.OK);
                EEPROMStatusClass.PublishStatus("Detected and Empty", Brushes.DarkOrange);
                return;
            }
            else if (wrongLength)
            {
                MessageBox.Show("EEPROM read failed.", "Error", MessageBoxButton.OK);
                return;
            }
            // -------------------

            // ----- HEADER FIELDS -----

            // 1. Parse version data (4 bytes)
            byte[] versionBytes = bytesRead.Skip(pos).Take(4).ToArray();
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.VersionData = versionBytes;


            // 2. Convert to e.g. "2:0"
            ushort major = (ushort)(versionBytes[0] | (versionBytes[1] << 8));
            // Major and minor are each 16-bit little-endian, so bytes 02 00 00 00 give "2:0".
            ushort minor = (ushort)(versionBytes[2] | (versionBytes[3] << 8));
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.VersionDataString = $@"{major}:{minor}";

            pos += 4;

            // 3. Custom data length (1 byte)
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes = bytesRead[pos];
            // The custom-byte fields are copied into both the image header and currentICHeader,
            // while the entry count goes only into the image header (currentICHeader's count
            // follows the entry list, after the entries below).
            EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.AmountOfCustomBytes = bytesRead[pos];

            pos++;

            // 4. Optional custom bytes
            if (EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes > 0)
            {
                EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.CustomData = new byte[EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes];
                EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomData = new byte[EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes];
                for (int i = 0; i < EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes; i++)
                {
                    EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.CustomData[i] = bytesRead[pos];
                    EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomData[i] = bytesRead[pos];
                    pos++;
                }
            }
            else if (EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.AmountOfCustomBytes == 0)
            {
                EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.CustomData = Array.Empty<byte>();
                EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomData = Array.Empty<byte>();
            }

            // Convert CustomData bytes to uppercase hex strings separated by commas
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.CustomBytesString = string.Join(",", EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.CustomData.Select(b => b.ToString("X2")));
            EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomBytesString = string.Join(",", EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.CustomData.Select(b => b.ToString("X2")));

            // 5. Entry count (2 bytes, little-endian)
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.EntryCount = (ushort)(bytesRead[pos] | (bytesRead[pos + 1] << 8));
            // Little-endian, so bytes 0x0A 0x00 mean 10 entries.
            pos += 2;

            // ----- ENTRIES -----
            for (int i = 0; i < EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Header.EntryCount; i++)
            {
                // Entries are updated in place; an entry the image holds past the list (no live
                // refresh yet, or more entries than the live tree) is added to be filled.
                if (i >= EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Entries.Count)
                    EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Entries.Add(new EepromEntry { ParentImage = EngineeringSettingsModel.engineeringSettingsModel.eepromImage });
                var entry = EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Entries[i];

                if (!CTManagerModel.ctManModel.Addressing_16bit)
                {
                    // Only 1 byte of address for 8-bit, followed by 1 byte padding
                    byte addr = bytesRead[pos];
                    entry.AddressHex = $"0x{addr:X2}";
                    // Skips the address byte and the zero pad byte written in 8-bit mode.
                    pos += 2;
                }
                else
                {
                    ushort addr = (ushort)((bytesRead[pos + 1] << 8) | bytesRead[pos]);
                    pos += 2;
                    entry.AddressHex = $"0x{addr:X4}";
                }

                // 2 byte value
                // Then 1 byte importable flag
                entry.StoredValue = (ushort)(bytesRead[pos] | (bytesRead[pos + 1] << 8));
                pos += 2;

                entry.IsImportable_Stored = (bytesRead[pos] != 0);
                entry.IsImportable_Update = entry.IsImportable_Stored; // default is same as importable - default behaviour for importing data
                pos += 1;

            }
            // Export writes this count ahead of every entry in the list, so it follows the list
            // (entries added above included), as a live refresh keeps it.
            EngineeringSettingsModel.engineeringSettingsModel.currentICHeader.EntryCount = EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Entries.Count;

            // ----- CRC -----
            EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Crc = (ushort)(bytesRead[pos] | (bytesRead[pos + 1] << 8));

            // ----- CRC CHECK -----
            ushort computedCrc = EngineeringSettingsModel.engineeringSettingsModel.eepromImage.ComputeCrc(bytesRead.Take(pos).ToArray());
            // The CRC covers bytes 0 to pos-1, which is everything before the CRC field.
            // IsEEPROMRead is set only when the two values match.
            if (computedCrc != EngineeringSettingsModel.engineeringSettingsModel.eepromImage.Crc)
            {
                MessageClass.PublishMessage("EEPROM: DATA READ WITH CRC MISMATCH", Brushes.Red);
            }
            else EngineeringSettingsModel.engineeringSettingsModel.IsEEPROMRead = true;

            MessageClass.PublishMessage("EEPROM: DATA READ", Brushes.Green);
            CommonModule.EEPROMStatusClass.PublishStatus("Detected and Structure Read", Brushes.Green);

        }

        // ----------------------------------------------------------
        // Method to refresh CRC manually
        public ushort ComputeCrc(byte[]? data = null)
        {
            byte[] dataToCrc;

            // With no data, the CRC is taken over an image rebuilt from the current model state
            // rather than over bytes read from the device.
            if (data == null)
            {
                // ---- Calculates the CRC of the EEPROM that it will be writing to the device ----
                dataToCrc = BuildEEPROMByteArrayWithoutCrc();
            }
            else
            {
                // ---- Calculates the CRC of the EEPROM that it read back from the device ----
                dataToCrc = data;
            }
            // MSB-first CRC-16 with polynomial 0x1021, initial value 0xFFFF and no final XOR. An
            // empty input returns 0xFFFF.
            ushort crc = 0xFFFF;
            foreach (byte b in dataToCrc)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc <<= 1;
                }
            }
            return crc;
        }

        private ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc = (ushort)(crc ^ b);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }
    }
}
