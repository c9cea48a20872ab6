/*
 * Holds EEPROM header fields for binding: an entry count, a four-byte version array, version and
 * CRC text, and custom bytes. CustomBytesString is the editable form of CustomData. Its setter
 * parses the text into bytes and then notifies, while CustomData and VersionData change silently.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace GenericGUI
{
    public class EepromHeader : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _entrycount;
        public int EntryCount 
        {
            get => _entrycount;
            set
            {
                _entrycount = value;
                OnPropertyChanged(nameof(EntryCount));
            }
        }

        /// <summary>
        /// Normally produced by the CustomBytesString setter; setting it directly does not change
        /// that string or raise PropertyChanged.
        /// </summary>
        public byte[] CustomData { get; set; }

        /// <summary>
        /// A four-byte array is created up front, so reading it before any assignment does not
        /// yield null.
        /// </summary>
        public byte[] VersionData { get; set; } = new byte[4];

        private int _amountofcustombytes;
        public int AmountOfCustomBytes 
        {
            get => _amountofcustombytes;
            set
            {
                _amountofcustombytes = value;
                OnPropertyChanged(nameof(AmountOfCustomBytes));
            }
        }

        private string _custombytesstring;
        public string CustomBytesString 
        {
            get => _custombytesstring;
            set
            {
                _custombytesstring = value;
                // CustomData is updated before PropertyChanged fires for the string, so handlers
                // reading both see them in agreement.
                UpdateCustomData(value);
                OnPropertyChanged(nameof(CustomBytesString));
            }
        }

        private string _versiondatastring;
        public string VersionDataString
        {
            get => _versiondatastring;
            set
            {
                _versiondatastring = value;
                OnPropertyChanged(nameof(VersionDataString));
            }
        }

        private string _crc_value;
        public string CRC_Value
        {
            get => _crc_value;
            set
            {
                _crc_value = value;
                OnPropertyChanged(nameof(CRC_Value));
            }
        }

        /// <summary>
        /// Splits on commas, trims each part and reads it as base-16. For example, "1f,20" gives
        /// {0x1F, 0x20}. Whitespace-only input, or any failing token such as "zz" or "1FF",
        /// replaces CustomData with an empty array rather than a partial one.
        /// </summary>
        private void UpdateCustomData(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                CustomData = Array.Empty<byte>();
                return;
            }

            try
            {
                CustomData = input
                                .Split(',')
                                .Select(s => Convert.ToByte(s.Trim(), 16))
                                .ToArray();
            }
            catch
            {
                CustomData = Array.Empty<byte>();
            }
        }

    }
}
