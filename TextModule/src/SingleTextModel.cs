using System.Collections.Generic;
using System.ComponentModel;
using CommonModule;

namespace TextModule
{
    /// <summary>
    /// One labelled value of a Text module.
    /// </summary>
    public class SingleTextModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Label { get; set; }
        public string StreamingIndex { get; set; }
        public string SignedValue { get; set; }
        public string Endian { get; set; }
        /// <summary>
        /// Null to read whole bytes; "3" or "2-5" to read bits of them (counted from the low byte).
        /// </summary>
        public string BitIndex { get; set; }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public int CalculateValue(List<byte> frame)
        {
            if (BitIndex != null)
            {
                return CommonFunctions.CalculateValueFromByte(frame, StreamingIndex, SignedValue, BitIndex);
            }
            return CommonFunctions.CalculateValueFromBytes(frame, StreamingIndex, SignedValue, Endian);
        }
    }
}
