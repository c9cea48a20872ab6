/*
 * Holds the settings and the displayed statistics of one plotted line. The identity, decoding and
 * math settings are plain auto-properties, so changing them raises no notification. Every
 * statistic is a string property whose setter raises PropertyChanged, which lets a WPF binding
 * refresh its text when the value is replaced. Each instance owns its own ScopeStatsCalculator, so
 * samples fed for one line never mix into another line's statistics.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CommonModule;
using OxyPlot.Series;
using org.mariuszgromada.math.mxparser;
using OxyPlot;

namespace ScopeModule
{
    public class LineModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name; the null-conditional call does
        /// nothing while no handler is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// These four settings are strings rather than bool, enum or int, so the code that reads
        /// them has to do any parsing into numbers or flags.
        /// </summary>
        public string Name { get; set; }
        public string StreamingIndex { get; set; }
        public string IsSigned { get; set; }
        public string Endianness { get; set; }

        /// <summary>
        /// The math settings raise no change notification, so a bound view does not see updates to
        /// them unless it reads the object again.
        /// </summary>
        public bool IsMathDefined { get; set; }

        public bool IsPrevValueUsedInMath { get; set; }
        /// <summary>
        /// This has no initializer, so it stays null until something assigns an mXparser
        /// Expression.
        /// </summary>
        public Expression MathExpression { get; set; }
        public int DecimalPlaces { get; set; }
        /// <summary>
        /// Both argument lists start empty rather than null, so a new instance can be iterated or
        /// added to without a null check.
        /// </summary>
        public List<string> MathArguments { get; set; } = new List<string>();
        public List<string> SignedArguments { get; set; } = new List<string>();

        private string _minimum;

        public string Minimum
        {
            get { return _minimum; }
            set
            {
                // Minimum and Maximum raise PropertyChanged only when the new string differs from
                // the stored one, so assigning the same text again causes no refresh.
                if (_minimum != value)
                {
                    _minimum = value;
                    OnPropertyChanged(nameof(Minimum));
                }
            }
        }

        private string _maximum;

        public string Maximum
        {
            get { return _maximum; }
            set
            {
                if (_maximum != value)
                {
                    _maximum = value;
                    OnPropertyChanged(nameof(Maximum));
                }
            }
        }

        private string median;

        public string Median
        {
            get { return median; }
            set
            {
                // Unlike Minimum and Maximum, this setter and every statistic setter below store
                // and notify unconditionally, so writing an equal string still triggers a binding
                // update.
                median = value;
                OnPropertyChanged(nameof(Median));
            }
        }

        private string standarddeviation;

        public string StandardDeviation
        {
            get { return standarddeviation; }
            set
            {
                standarddeviation = value;
                OnPropertyChanged(nameof(StandardDeviation));
            }
        }

        private string mean;

        public string Mean
        {
            get { return mean; }
            set
            {
                mean = value;
                OnPropertyChanged(nameof(Mean));
            }
        }

        private string mode;

        public string Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Percentile has its own backing field and notification, separate from the four fixed
        /// Percentile_10/25/75/90 properties below.
        /// </summary>
        private string percentile;

        public string Percentile
        {
            get { return percentile; }
            set
            {
                percentile = value;
                OnPropertyChanged(nameof(Percentile));
            }
        }

        /// <summary>
        /// The count is stored as a string like every other statistic here, so a numeric count has
        /// to be converted before it is assigned.
        /// </summary>
        private string amountofpoints;

        public string AmountOfPoints
        {
            get { return amountofpoints; }
            set
            {
                amountofpoints = value;
                OnPropertyChanged(nameof(AmountOfPoints));
            }
        }

        private string range;

        public string Range
        {
            get { return range; }
            set
            {
                range = value;
                OnPropertyChanged(nameof(Range));
            }
        }

        private string variance;

        public string Variance
        {
            get { return variance; }
            set
            {
                variance = value;
                OnPropertyChanged(nameof(Variance));
            }
        }

        private string iqr;

        public string IQR
        {
            get { return iqr; }
            set
            {
                iqr = value;
                OnPropertyChanged(nameof(IQR));
            }
        }

        private string skewness;

        public string Skewness
        {
            get { return skewness; }
            set
            {
                skewness = value;
                OnPropertyChanged(nameof(Skewness));
            }
        }

        private string percentile_10;

        public string Percentile_10
        {
            get { return percentile_10; }
            set
            {
                percentile_10 = value;
                OnPropertyChanged(nameof(Percentile_10));
            }
        }

        private string percentile_25;

        public string Percentile_25
        {
            get { return percentile_25; }
            set
            {
                percentile_25 = value;
                OnPropertyChanged(nameof(Percentile_25));
            }
        }

        private string percentile_75;

        public string Percentile_75
        {
            get { return percentile_75; }
            set
            {
                percentile_75 = value;
                OnPropertyChanged(nameof(Percentile_75));
            }
        }

        private string percentile_90;

        public string Percentile_90
        {
            get { return percentile_90; }
            set
            {
                percentile_90 = value;
                OnPropertyChanged(nameof(Percentile_90));
            }
        }

        private string amountOfOutliers;

        public string AmountOfOutliers
        {
            get { return amountOfOutliers; }
            set
            {
                amountOfOutliers = value;
                OnPropertyChanged(nameof(AmountOfOutliers));
            }
        }

        /// <summary>
        /// This is a public field, not a property: it raises no notification and outside code can
        /// replace it. The calculator accumulates samples and computes the values that end up as
        /// text in the string properties above.
        /// </summary>
        public ScopeStatsCalculator scopeStatsCalculator = new ScopeStatsCalculator();

    }
}
