/*
 * Option data parsed from the grid configuration. A selection model is one configured entry, and
 * each of its options is one start address. The decoding cursors on each option change on every
 * tick.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace GridModule
{
    public class StreamingOptionSelectionModel : INotifyPropertyChanged
    {
        public bool _isselected;

        public event PropertyChangedEventHandler PropertyChanged; // Implement PropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged so that bound radio buttons and check boxes stay in sync when
        /// code sets it.
        /// </summary>
        public bool IsSelected { get { return _isselected; } set { _isselected = value; OnPropertyChanged("IsSelected"); } }
        public string DisplayType { get; set; }

        public List<StreamingOptionModel> Options { get; set; } = new List<StreamingOptionModel>();
    }
    public class StreamingOptionModel
    {
        public string Name { get; set; }
        public string StartAddress { get; set; }
        public string BitIndex { get; set; }
        public int OffsetBetweenRows { get; set; }
        public int StartIndex { get; set; }
        public int AmountOfBytesPerValue { get; set; }
        public int StartOffsetInStream { get; set; }
        /// <summary>
        /// Cursor position in bytes, reset for each drawn sample and advanced cell by cell.
        /// </summary>
        public int CurrentOffsetInStream { get; set; }
        /// <summary>
        /// Bit position used by color options; it is tested modulo 8.
        /// </summary>
        public int CurrentBitIndex { get; set; }
        public Brush ColorRGB { get; set; }
        public int StartOffsetInGrid { get; set; } 
        public string IsSignedValue { get; set; } = "false";

        

    }
}
