/*
 * Holds engineering settings as bindable strings and flags, and raises PropertyChanged after every
 * assignment so bound views refresh. A single static instance is exposed as a shared copy of these
 * settings. Setters do no validation or equality check, so assigning the current value again still
 * notifies listeners.
 */
using System.ComponentModel;

namespace GenericGUI
{
    class EngineeringSettingsModel : INotifyPropertyChanged
    {
        #region Private Members

        private string _address;
        private string _value;
        private string _indirectaddress;
        private string _indirectvalue;
        private string _offset;
        private bool _dostopstreamingduringcomms;
        /// <summary>
        /// Reading settings at startup is on by default, while stopping streaming during comms
        /// starts as false.
        /// </summary>
        private bool _doreadsettingsatstartup = true;

        #endregion Private Members

        /// <summary>
        /// The type's static initialization creates this shared instance. Other instances can still
        /// be constructed, and each keeps its own values.
        /// </summary>
        public static EngineeringSettingsModel engineeringSettingsModel = new EngineeringSettingsModel();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call skips raising the event when no handler is attached. Each name
        /// passed in must match its property name exactly, or bindings will not update.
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
                OnPropertyChanged("Address");
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string IndirectAddress
        {
            get => _indirectaddress;
            set
            {
                _indirectaddress = value;
                OnPropertyChanged("IndirectAddress");
            }
        }

        public string IndirectValue
        {
            get => _indirectvalue;
            set
            {
                _indirectvalue = value;
                OnPropertyChanged("IndirectValue");
            }
        }

        public string Offset
        {
            get => _offset;
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        public bool DoReadSettingsAtStartUp
        {
            get => _doreadsettingsatstartup;
            set
            {
                _doreadsettingsatstartup = value;
                OnPropertyChanged("DoReadSettingsAtStartUp");
            }
        }

        public bool DoStopStreamingDuringComms
        {
            get => _dostopstreamingduringcomms;
            set
            {
                _dostopstreamingduringcomms = value;
                OnPropertyChanged("DoStopStreamingDuringComms");
            }
        }
    }
}
