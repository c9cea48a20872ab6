using CommonModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TrackpadModule
{
    /// <summary>
    /// One child of /IC/Modules/Trackpad/CustomFingerData: a field inside each finger's
    /// AmountOfBytesPerFinger-byte record. SetupTrackpadModel reads one per child, DrawGrid clones
    /// them once per finger and binds the clones, and Dt_Tick hands each clone its finger's bytes.
    /// </summary>
    public class CustomFingerDataProperty : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; set; }

        /// <summary>
        /// Byte of the finger record, "2", or little-endian bytes, "2-3". With several bit parts
        /// (see BitIndex) one entry per part, separated by ',': "0,2".
        /// </summary>
        public string ByteIndex { get; set; }

        /// <summary>
        /// A single bit, "5", makes an on/off value. A range, "0-11", or ranges separated by ',',
        /// "0-7,0-3", make an integer.
        /// </summary>
        public string BitIndex { get; set; }

        /// <summary>
        /// Where each bit part lands in the integer, one entry per part: "4-11,0-3" puts the first
        /// part's 8 bits above the second part's 4. A part without an entry follows the previous
        /// part, the first one at bit 0.
        /// </summary>
        public string TotalValueIndex { get; set; }

        public string Tooltip { get; set; }

        /// <summary>
        /// The FinalDisplayedValue text at which a confidence field lets its finger be drawn.
        /// </summary>
        public string Confidence_DrawIf { get; set; }

        public bool IsFingerX { get; set; }
        public bool IsFingerY { get; set; }
        public bool IsFingerConfidence { get; set; }

        /// <summary>
        /// "true" or "false" for a single bit (the badge in the finger panel turns active on
        /// "true"), otherwise the integer as text, which Dt_Tick parses for X and Y.
        /// </summary>
        private string _finaldisplayedvalue;
        public string FinalDisplayedValue
        {
            get { return _finaldisplayedvalue; }
            set { _finaldisplayedvalue = value; OnPropertyChanged("FinalDisplayedValue"); }
        }

        /// <summary>
        /// Decodes this field from one finger's record. With ByteIndex "0,2", BitIndex "0-7,0-3"
        /// and TotalValueIndex "4-11,0-3", bytes 0x12, _, 0xA5 give 0x125 = 293.
        /// </summary>
        public void CalculateFinalDisplayedValue(List<byte> fingerSlice)
        {
            // The same test DrawGrid uses to show the field as a badge instead of a value.
            if (!BitIndex.Contains(",") && !BitIndex.Contains("-"))
            {
                FinalDisplayedValue = CommonFunctions.CalculateValueFromByte(fingerSlice, ByteIndex, "false", BitIndex) == 1 ? "true" : "false";
                return;
            }

            string[] byteIndices = ByteIndex.Split(',');
            string[] bitIndices = BitIndex.Split(',');
            string[] totalValueIndices = TotalValueIndex?.Split(',') ?? new string[0];

            int value = 0;
            int position = 0;
            for (int part = 0; part < bitIndices.Length; part++)
            {
                // Fewer ByteIndex entries than parts: the last byte entry serves the rest.
                string byteIndex = byteIndices[Math.Min(part, byteIndices.Length - 1)];
                if (part < totalValueIndices.Length)
                {
                    position = int.Parse(totalValueIndices[part].Split('-')[0]);
                }

                value |= CommonFunctions.CalculateValueFromByte(fingerSlice, byteIndex, "false", bitIndices[part]) << position;

                string[] bitRange = bitIndices[part].Split('-');
                position += bitRange.Length == 2 ? int.Parse(bitRange[1]) - int.Parse(bitRange[0]) + 1 : 1;
            }

            FinalDisplayedValue = value.ToString();
        }

        /// <summary>
        /// A copy for one finger. The copy has no subscribers of its own yet, so values decoded for
        /// one finger never reach another finger's bindings.
        /// </summary>
        public object Clone()
        {
            CustomFingerDataProperty copy = (CustomFingerDataProperty)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
