/*
 * A bindable header model holding an entry count, version and CRC text, and custom byte data. The
 * setters of EntryCount, VersionDataString, CRC_Value, AmountOfCustomBytes and CustomBytesString
 * raise PropertyChanged. Setting CustomBytesString also parses it into CustomData. The byte-array
 * properties raise no notifications.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace GenericGUI
{
    public class CurrentICHeader : INotifyPropertyChanged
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
        /// Assigning this directly neither raises PropertyChanged nor changes CustomBytesString.
        /// </summary>
        public byte[] CustomData { get; set; }
        /// <summary>
        /// Starts as a four-byte array that nothing in this class fills or resizes.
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
                // The string is parsed before the notification, so listeners already see the
                // matching CustomData.
                UpdateCustomData(value);
                OnPropertyChanged(nameof(CustomBytesString));
            }
        }
        /// <summary>
        /// The parsing does not touch this; it holds its own value, apart from CustomData.
        /// </summary>
        public byte[] CustomBytes { get; set; }

        /// <summary>
        /// Parses comma-separated hex bytes, so " 0A, ff,1" gives {0x0A, 0xFF, 0x01}. The result is
        /// all or nothing: a blank input, any token that is not hex, or a value above FF such as
        /// "100" leaves an empty array.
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
