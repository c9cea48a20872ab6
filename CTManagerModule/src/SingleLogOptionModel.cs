using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using CommonModule;
using org.mariuszgromada.math.mxparser;

namespace CTManagerModule
{
    /// <summary>
    /// One logged column: a value in the streamed Logging bytes (a sub-option of a group under /IC/Modules/Logging),
    /// with the Math node that LoggingView reads into it. The checkbox of the option binds to IsEnabled.
    /// </summary>
    public class SingleLogOptionModel : INotifyPropertyChanged
    {
        private bool _isenabled = true;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Label { get; set; }
        /// <summary>Byte index, or range "first-last" read little-endian, in the streamed Logging bytes.</summary>
        public string Index { get; set; }
        public string SignedValue { get; set; } = "false";
        /// <summary>The group's Display: "hex" logs the raw value as 0x.., anything else as a number.</summary>
        public string DisplayStyle { get; set; } = "int";

        public bool IsEnabled
        {
            get { return _isenabled; }
            set
            {
                _isenabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsMathDefined { get; set; }
        public bool IsPrevValueUsedInMath { get; set; }
        public bool IsPrevCalcValueUsedInMath { get; set; }
        public int DecimalPlaces { get; set; }
        /// <summary>"name=source": "i:range" is read from the sample, a number is fixed, anything else is a tree setting path.</summary>
        public List<string> MathArguments { get; set; } = new List<string>();
        /// <summary>Names of the "i:" arguments that are read as signed.</summary>
        public List<string> SignedArguments { get; set; } = new List<string>();
        public Expression MathExpression { get; set; }

        public double PrevValue { get; set; }
        public double PrevCalcValue { get; set; }

        /// <summary>
        /// The column's text for one sample: the value, or the Math expression of it ("value", "prevvalue",
        /// "prevcalcvalue" and the arguments) rounded to DecimalPlaces.
        /// </summary>
        public string CalculateValue(List<byte> sample)
        {
            int value = CommonFunctions.CalculateValueFromBytes(sample, Index, SignedValue, "little");
            string text;
            if (IsMathDefined)
            {
                MathExpression.setArgumentValue("value", value);
                if (IsPrevValueUsedInMath)
                {
                    MathExpression.setArgumentValue("prevvalue", PrevValue);
                }
                if (IsPrevCalcValueUsedInMath)
                {
                    MathExpression.setArgumentValue("prevcalcvalue", PrevCalcValue);
                }
                CommonModule.MathArguments.SetFromSample(MathExpression.setArgumentValue, MathArguments, SignedArguments, sample, "little");
                double result = Math.Round(MathExpression.calculate(), DecimalPlaces);
                PrevCalcValue = result;
                text = result.ToString(CultureInfo.InvariantCulture);
            }
            else if (string.Equals(DisplayStyle, "hex", StringComparison.OrdinalIgnoreCase))
            {
                text = "0x" + value.ToString("X2");
            }
            else
            {
                text = value.ToString(CultureInfo.InvariantCulture);
            }
            PrevValue = value;
            return text;
        }
    }
}
