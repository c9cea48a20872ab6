/*
 * Holds the settings of one streaming option as plain properties, each backed by a private field
 * with no checks or side effects. The class implements no change notification, so values set after
 * a control has bound to them are not pushed to that control.
 */
using CommonModule;
using System.Windows.Media;

namespace GridModule
{
    public class StreamingOptionModel
    {
        /// <summary>
        /// Text values start as null, except IsSignedValue, which is kept as a string defaulting to
        /// "false" rather than as a bool.
        /// </summary>
        private string _Name = null;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        private string _StartAddress = null;
        public string StartAddress
        {
            get
            {
                return _StartAddress;
            }
            set
            {
                _StartAddress = value;
            }
        }
        private string _IsSignedValue = "false";
        public string IsSignedValue
        {
            get
            {
                return _IsSignedValue;
            }
            set
            {
                _IsSignedValue = value;
            }
        }
        /// <summary>
        /// BitIndex is text, while CurrentBitIndex below is an int.
        /// </summary>
        private string _BitIndex = null;
        public string BitIndex
        {
            get
            {
                return _BitIndex;
            }
            set
            {
                _BitIndex = value;
            }
        }
        /// <summary>
        /// All numeric values default to 0, and nothing here checks that they are non-negative or
        /// in range.
        /// </summary>
        private int _OffsetBetweenRows = 0;
        public int OffsetBetweenRows
        {
            get
            {
                return _OffsetBetweenRows;
            }
            set
            {
                _OffsetBetweenRows = value;
            }
        }
        private int _StartIndex = 0;
        public int StartIndex
        {
            get
            {
                return _StartIndex;
            }
            set
            {
                _StartIndex = value;
            }
        }
        private int _AmountOfBytesPerValue = 0;
        public int AmountOfBytesPerValue
        {
            get
            {
                return _AmountOfBytesPerValue;
            }
            set
            {
                _AmountOfBytesPerValue = value;
            }
        }
        private int _StartOffsetInStream = 0;
        public int StartOffsetInStream
        {
            get
            {
                return _StartOffsetInStream;
            }
            set
            {
                _StartOffsetInStream = value;
            }
        }
        /// <summary>
        /// CurrentOffsetInStream and CurrentBitIndex are separate from StartOffsetInStream and
        /// BitIndex; nothing in this class copies a start value into a current one, so any reset is
        /// up to the caller.
        /// </summary>
        private int _CurrentOffsetInStream = 0;
        public int CurrentOffsetInStream
        {
            get
            {
                return _CurrentOffsetInStream;
            }
            set
            {
                _CurrentOffsetInStream = value;
            }
        }
        private int _CurrentBitIndex = 0;
        public int CurrentBitIndex
        {
            get
            {
                return _CurrentBitIndex;
            }
            set
            {
                _CurrentBitIndex = value;
            }
        }
        /// <summary>
        /// ColorRGB is a Brush, not comma-separated text, and stays null until assigned.
        /// </summary>
        private Brush _ColorRGB = null;
        public Brush ColorRGB
        {
            get
            {
                return _ColorRGB;
            }
            set
            {
                _ColorRGB = value;
            }
        }
        private int _StartOffsetInGrid = 0;
        public int StartOffsetInGrid
        {
            get
            {
                return _StartOffsetInGrid;
            }
            set
            {
                _StartOffsetInGrid = value;
            }
        }
    }
}
