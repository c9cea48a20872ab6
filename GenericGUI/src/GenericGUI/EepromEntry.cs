/*
 * One EEPROM address row comparing the value stored on the device with a live value, plus two
 * import flags. IsDifferent is computed on demand, and every setter whose value feeds it also
 * raises PropertyChanged for it. Changing IsImportable_Update also calls back into the parent
 * EepromImage, so its select-all header can follow the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GenericGUI
{
    public class EepromEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// Address and AddressHex are separate auto-properties; nothing here keeps them in step.
        /// </summary>
        public ushort Address { get; set; }
        public string AddressHex { get; set;}

        private ushort _storedValue;
        public ushort StoredValue
        {
            get => _storedValue;
            set
            {
                // Each setter notifies only on a real change, so assigning the same value again
                // raises no events.
                if (_storedValue != value)
                {
                    _storedValue = value;
                    OnPropertyChanged(nameof(StoredValue));
                    // IsDifferent has no setter, so it is announced whenever one of its inputs
                    // changes.
                    OnPropertyChanged(nameof(IsDifferent));
                }
            }
        }

        private bool _isImportable_Update;
        public bool IsImportable_Update
        {
            get => _isImportable_Update;
            set
            {
                if (_isImportable_Update != value)
                {
                    _isImportable_Update = value;
                    OnPropertyChanged(nameof(IsImportable_Update));
                    OnPropertyChanged(nameof(IsDifferent));
                    // The parent is told only after this row's own notifications, and a row with
                    // no parent skips the call.
                    ParentImage?.UpdateSelectAllHeaderState();
                }
            }
        }
        public EepromImage ParentImage { get; set; }

        private bool _isImportable_Stored;
        public bool IsImportable_Stored
        {
            get => _isImportable_Stored;
            set
            {
                if (_isImportable_Stored != value)
                {
                    _isImportable_Stored = value;
                    OnPropertyChanged(nameof(IsImportable_Stored));
                    OnPropertyChanged(nameof(IsDifferent));
                }
            }
        }

        private bool _isUpdateable;
        public bool IsUpdateable
        {
            get => _isUpdateable;
            set
            {
                if (_isUpdateable != value)
                {
                    _isUpdateable = value;
                    OnPropertyChanged(nameof(IsUpdateable));
                }
            }
        }
        
        private int _liveValue;
        public int LiveValue
        {
            get => _liveValue;
            set
            {
                if (_liveValue != value)
                {
                    _liveValue = value;
                    OnPropertyChanged(nameof(LiveValue));
                    OnPropertyChanged(nameof(IsDifferent));
                }
            }
        }

        private string _liveValueString;
        public string LiveValueString
        {
            get => _liveValueString;
            set
            {
                if (_liveValueString != value)
                {
                    _liveValueString = value;
                    // The string is read as hex, so "1A" sets LiveValue to 26. Invalid hex makes
                    // this setter throw after the text field is already assigned.
                    LiveValue = Convert.ToInt32(LiveValueString,16);
                    OnPropertyChanged(nameof(LiveValueString));
                }
            }
        }

        /// <summary>
        /// Always false until the EEPROM has been read. After that, it is true if the live and
        /// stored values differ or the two import flags disagree; for example, LiveValue 26 with
        /// StoredValue 26 but flags true and false still counts as different.
        /// </summary>
        public bool IsDifferent => EngineeringSettingsModel.engineeringSettingsModel.IsEEPROMRead && ((LiveValue != StoredValue)
                                    || (IsImportable_Stored != IsImportable_Update));
        /// <summary>
        /// The update flag as a single byte: 1 for true, 0 for false.
        /// </summary>
        public byte ImportFlagByte => IsImportable_Update ? (byte)1 : (byte)0;
 

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName only fills the name when a caller omits it; the calls in this class all
        /// pass a name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Starts as an empty list, so callers can add keys without a null check unless it is
        /// replaced.
        /// </summary>
        public List<string> SourceDictKeys { get; set; } = new List<string>();
    }
}
