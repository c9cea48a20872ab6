/*
 * Carries the settings for one bar: value sources held as strings, an mXparser Expression with its
 * argument names, and decimal places.
 */
using OxyPlot.Series;
using System.Collections.Generic;
using org.mariuszgromada.math.mxparser;

namespace BarModule
{
    public class SingleBarModel
    {
        public string DifferenceBetween { get; set; }
        public string StreamingIndex { get; set; }
        public string SignedValue { get; set; }
        public string Endianness { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them without a check.
        /// </summary>
        public List<string> MathArguments { get; set; } = new List<string>();
        public List<string> SignedArguments { get; set; } = new List<string>();
        public bool IsMathDefined { get; set; }
        public bool IsPrevValueUsedInMath { get; set; }
        public bool IsPrevCalcValueUsedInMath { get; set; }
        /// <summary>
        /// These hold the previous raw and calculated values for expressions that use them, and
        /// they are 0 until assigned.
        /// </summary>
        public double PrevValue { get; set; }
        public double PrevCalcValue { get; set; }
        public Expression MathExpression { get; set; }
        public int DecimalPlaces { get; set; }
    }
}
