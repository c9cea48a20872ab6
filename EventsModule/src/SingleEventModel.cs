using System;
using System.ComponentModel;

namespace EventsModule
{
    /// <summary>
    /// One event: its place in the events bytes, and whether it is shown lit.
    /// </summary>
    public class SingleEventModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; set; }
        public string StreamingIndex { get; set; }
        public string BitIndex { get; set; }
        /// <summary>
        /// "R,G,B" of the lit indicator, or null for the palette's colour.
        /// </summary>
        public string ColorRGB { get; set; }
        public bool IsLoggingEvent { get; set; }
        public int ValueToStartLogging { get; set; }
        public DateTime LastSeen { get; set; }
        /// <summary>
        /// The key of this event in ICModel.CurrentIC.GestureDemoEvents, set true when it is seen,
        /// or null when the gesture demo does not read it.
        /// </summary>
        public string GestureDemoEvent { get; set; }

        private bool _isactive;
        public bool IsActive
        {
            get { return _isactive; }
            set { _isactive = value; OnPropertyChanged("IsActive"); }
        }

        private int _value;
        /// <summary>
        /// The last value that was not 0.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); OnPropertyChanged("DisplayText"); }
        }

        /// <summary>
        /// A bit field shows its value after the name; a single bit shows the name only.
        /// </summary>
        public string DisplayText
        {
            get { return BitIndex.Contains("-") ? Name + ": " + Value.ToString() : Name; }
        }
    }
}
