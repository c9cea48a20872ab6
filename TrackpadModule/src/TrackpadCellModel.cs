using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace TrackpadModule
{
    /// <summary>
    /// Values of one trackpad cell, bound to one TrackpadSingleCell. DrawGrid makes one per cell
    /// and keys it in TrackpadModel.trackpadDict; Dt_Tick writes the decoded values of the newest
    /// frame and the colour chosen from the touch and snap bits.
    /// </summary>
    public class TrackpadCellModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int _counts;
        public int Counts
        {
            get { return _counts; }
            set { _counts = value; OnPropertyChanged("Counts"); }
        }

        /// <summary>
        /// The reference (long-term average) value, streamed with "Counts and References".
        /// </summary>
        private int _lta;
        public int LTA
        {
            get { return _lta; }
            set { _lta = value; OnPropertyChanged("LTA"); }
        }

        private int _delta;
        public int Delta
        {
            get { return _delta; }
            set { _delta = value; OnPropertyChanged("Delta"); }
        }

        private int _aticompensation;
        public int ATICompensation
        {
            get { return _aticompensation; }
            set { _aticompensation = value; OnPropertyChanged("ATICompensation"); }
        }

        /// <summary>
        /// Background of the cell: the snap colour, the touch colour or Transparent.
        /// </summary>
        private Brush _cellcolor;
        public Brush CellColor
        {
            get { return _cellcolor; }
            set { _cellcolor = value; OnPropertyChanged("CellColor"); }
        }

        private bool _touchactive;
        public bool TouchActive
        {
            get { return _touchactive; }
            set { _touchactive = value; OnPropertyChanged("TouchActive"); }
        }

        private bool _snapactive;
        public bool SnapActive
        {
            get { return _snapactive; }
            set { _snapactive = value; OnPropertyChanged("SnapActive"); }
        }

        /// <summary>
        /// One list per custom streaming option and in it one text per ';'-separated bit index
        /// combination, bound as "CustomStreamingValues[option][combination]".
        /// </summary>
        private ObservableCollection<ObservableCollection<string>> _customstreamingvalues = new ObservableCollection<ObservableCollection<string>>();
        public ObservableCollection<ObservableCollection<string>> CustomStreamingValues
        {
            get { return _customstreamingvalues; }
            set { _customstreamingvalues = value; OnPropertyChanged("CustomStreamingValues"); }
        }
    }
}
