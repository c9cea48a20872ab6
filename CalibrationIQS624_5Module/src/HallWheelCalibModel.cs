/*
 * Holds the state behind the Hall wheel calibration table in one shared static instance and turns
 * currents, a base count and a maximum count into sixteen per-trim target counts for each side.
 * ReadTrimValue reads the device trim nibble and rebuilds the tables. HallWheelCalculations fills
 * entries 1 to 15 from the I_L and I_R factors. ApplyTargetsAndBase packs the entry at TrimValue
 * with the selected base into 72 and hands the tree settings model all sixteen packed entries.
 * HallWheelCalibration works back from 72 and measured channel maxima to new currents, then runs
 * the same calculate-and-apply pair, while the load, save and reset methods keep phase, currents
 * and counts in the IC's XML document. TrimValue must be set before targets are applied, since it
 * picks the entry that is written.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BackEnd;
using System.Windows;
using System.Windows.Media;
using CommonModule;
using TreeSettingsModule;

namespace CalibrationIQS624_5Module
{
    public class HallWheelCalibModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed on another thread between
        /// the null check and the call cannot cause a call through null.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertychanged = PropertyChanged;
            if (propertychanged != null)
            {
                propertychanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Current Model 
        /// </summary>
        public static HallWheelCalibModel hallWheelCalibModel = new HallWheelCalibModel();

        #region Properties

        /// <summary>
        /// HallWheelCalibration and LoadCalibrationData write this with the "#.##" format, so a
        /// zero current shows as an empty string and values below one lose their leading zero.
        /// </summary>
        public string LeftCurrent
        {
            get { return _leftcurrent; }
            set
            {
                _leftcurrent = value;
                OnPropertyChanged("LeftCurrent");
            }
        }
        // Shown, and read by "Calculate Table", in the current culture.
        private string _leftcurrent = 2.6m.ToString();

        /// <summary>
        /// Only read when MisalignedMagnetCheck is set; otherwise the view and SaveCalibrationData
        /// take LeftCurrent for both sides.
        /// </summary>
        public string RightCurrent
        {
            get { return _rightcurrent; }
            set
            {
                _rightcurrent = value;
                OnPropertyChanged("RightCurrent");
            }
        }
        private string _rightcurrent = 2.6m.ToString();

        /// <summary>
        /// Upper limit in the target formula: a zero current makes every entry this value rounded
        /// to a multiple of 32 (1500 gives 1504), and zero here makes HallWheelCalculations divide
        /// by zero.
        /// </summary>
        public int MaxCounts
        {
            get { return _maxcounts; }
            set
            {
                _maxcounts = value;
                OnPropertyChanged("MaxCounts");
            }
        }
        private int _maxcounts = 1500;

        /// <summary>
        /// The four base flags act as one choice: every reader tests them from 75 up to 200, so
        /// when several are set the largest wins, and when none is set ApplyTargetsAndBase writes
        /// base index 0 while the count-based readers use 0.
        /// </summary>
        public bool BaseCounts_75
        {
            get { return _basecounts_75; }
            set
            {
                _basecounts_75 = value;
                OnPropertyChanged("BaseCounts_75");
            }
        }
        private bool _basecounts_75 = false;

        public bool BaseCounts_100
        {
            get { return _basecounts_100; }
            set
            {
                _basecounts_100 = value;
                OnPropertyChanged("BaseCounts_100");
            }
        }
        private bool _basecounts_100 = false;

        public bool BaseCounts_150
        {
            get { return _basecounts_150; }
            set
            {
                _basecounts_150 = value;
                OnPropertyChanged("BaseCounts_150");
            }
        }
        private bool _basecounts_150 = false;

        public bool BaseCounts_200
        {
            get { return _basecounts_200; }
            set
            {
                _basecounts_200 = value;
                OnPropertyChanged("BaseCounts_200");
            }
        }
        private bool _basecounts_200 = true;

        /// <summary>
        /// When set, left and right currents stay separate; when clear, HallWheelCalibration
        /// averages them and the view uses the left value for both sides.
        /// </summary>
        public bool MisalignedMagnetCheck
        {
            get { return _misalignedmagnetcheck; }
            set
            {
                _misalignedmagnetcheck = value;
                OnPropertyChanged("MisalignedMagnetCheck");
            }
        }
        private bool _misalignedmagnetcheck = false;


        /// <summary>
        /// Low nibble of the byte read by ReadTrimValue, 0 to 15, used as the index into the
        /// 16-entry tables; it raises no change notification and only ReadTrimValue passes it to
        /// the tree model.
        /// </summary>
        public int TrimValue { get; set; }
        #endregion
        #region Lists

        public List<byte> LeftATISettings { get; set; } = new List<byte>();
        public List<byte> RightATISettings { get; set; } = new List<byte>();

        // One entry per trim value, 0 to 15, from the start: "Calculate Table" before Start, or on
        // an IQS624 (which ReadTrimValue never reads), writes them by index.
        public ObservableCollection<string> LeftTarget { get; set; } = new ObservableCollection<string>(Enumerable.Repeat("0", 16));
        public ObservableCollection<string> RightTarget { get; set; } = new ObservableCollection<string>(Enumerable.Repeat("0", 16));

        /// <summary>
        /// ReadTrimValue paints the entry at TrimValue red and every other entry black.
        /// </summary>
        public ObservableCollection<Brush> TrimValueColor { get; set; } = new ObservableCollection<Brush>(Enumerable.Repeat<Brush>(Brushes.Black, 16));

        /// <summary>
        /// Per-trim factors for the right side, indexed by TrimValue; entry 0 is zero, which is why
        /// HallWheelCalculations starts at 1 and HallWheelCalibration only runs for a nonzero trim.
        /// </summary>
        public decimal[] I_R = new decimal[16]
        {
            new decimal(0.0),
            new decimal(8.9),
            new decimal(10.899),
            new decimal(12.898),
            new decimal(14.897),
            new decimal(16.896),
            new decimal(10.208),
            new decimal(12.5),
            new decimal(14.793),
            new decimal(17.086),
            new decimal(19.379),
            new decimal(11.966),
            new decimal(14.654),
            new decimal(17.342),
            new decimal(20.03),
            new decimal(22.717)
        };

        /// <summary>
        /// Left-side counterpart of I_R; entries 1 to 5 repeat unchanged at 6 to 10 and 11 to 15.
        /// </summary>
        public decimal[] I_L = new decimal[16]
        {
            new decimal(0.0),
            new decimal(10.516),
            new decimal(12.878),
            new decimal(15.24),
            new decimal(17.602),
            new decimal(19.964),
            new decimal(10.516),
            new decimal(12.878),
            new decimal(15.24),
            new decimal(17.602),
            new decimal(19.964),
            new decimal(10.516),
            new decimal(12.878),
            new decimal(15.24),
            new decimal(17.602),
            new decimal(19.964)
        };
        #endregion
        #region Disposable BackEnd Methods
        /// <summary>
        /// Reads the trim byte by writing 0x13 to F0 and then reading one byte from F1; the data
        /// byte sits at index 4 of the returned array, as the two bytes do at 4 and 5 in
        /// HallWheelCalibration.
        /// </summary>
        public void ReadTrimValue()
        {
            // Clear lists
            TrimValueColor.Clear();
            LeftTarget.Clear();
            RightTarget.Clear();

            BackEnd.DeviceWrapper device = BackEnd.DeviceDictionary.GetDevDict(1);
            device.CommsWrite("F0", new byte[] { 0x13 });
            byte[] DataTr = device.I2CRead("F1", 1);
            // Keeping only the low four bits holds TrimValue in 0 to 15, so it always indexes the
            // 16 entries rebuilt below.
            TrimValue = (DataTr[4] & 0x0F);

            TreeSettingsModel.treeModel.TrimValue = TrimValue;

            // Entry 0 and entries 1 to 15 are added alike, restoring the 16 entries that
            // HallWheelCalculations and ApplyTargetsAndBase index.
            TrimValueColor.Add(Brushes.Black);
            LeftTarget.Add(0.ToString());
            RightTarget.Add(0.ToString());

            for (int i = 1; i <= 15; i++)
            {
                TrimValueColor.Add(Brushes.Black);
                LeftTarget.Add(0.ToString());
                RightTarget.Add(0.ToString());
            }
            TrimValueColor[TrimValue] = Brushes.Red;

            // With trim 0 the tables stay at "0" and nothing is written to the device.
            if (TrimValue != 0)
            {
                // This uses the built-in defaults, not the values currently held in the
                // properties, and so the default base flag, which a loaded calibration may have
                // changed.
                BaseCounts_75 = BaseCounts_100 = BaseCounts_150 = false;
                BaseCounts_200 = true;
                HallWheelCalculations(2.6m, 2.6m, 200, 1500);
                ApplyTargetsAndBase();
            }
        }

        public void WriteIntervalUIDivider()
        {
            BackEnd.DeviceDictionary.GetDevDict(1).CommsWrite("7D", new byte[] { 0x0A });
        }
        #endregion
        /// <summary>
        /// Each entry from 1 to 15 is N = 1 / (1/MaxCounts + ia / (BaseCounts x I[i])), rounded to
        /// a multiple of 32 with Math.Round's default to-even rounding; entry 0 is left as it is,
        /// and a zero BaseCounts or MaxCounts throws DivideByZeroException.
        /// </summary>
        public void HallWheelCalculations(decimal iaL, decimal iaR, decimal BaseCounts, decimal MaxCounts)
        {
            decimal N_L, N_R;
            N_R = 0;

            for (int i = 1; i <= 15; i++)
            {
                // Example for trim 1 on the left: 2.6 / (200 x 10.516) = 0.001236, plus 1/1500 =
                // 0.000667 gives 0.001903, whose inverse 525.5 divided by 32 is 16.42, rounded to
                // 16, so 512.
                N_L = Math.Round((1 / (1 / MaxCounts + 1 / BaseCounts * iaL / I_L[i])) / 32) * 32;
                N_R = Math.Round((1 / (1 / MaxCounts + 1 / BaseCounts * iaR / I_R[i])) / 32) * 32;

                // A calibration runs this on a pool thread; the target table reads under these locks.
                lock (LeftTarget) LeftTarget[i] = N_L.ToString();
                lock (RightTarget) RightTarget[i] = N_R.ToString();
            }
        }

        /// <summary>
        /// Packs one byte per side as target/32 in the low six bits plus the base index in the top
        /// two, writes left then right to 72 from the entries at TrimValue, then gives the tree
        /// model the same packing for all 16 entries; for example, 512 with base 200 (index 3)
        /// gives 16 + 192 = 208.
        /// </summary>
        public void ApplyTargetsAndBase()
        {
            int ATIBase = 0;
            if (BaseCounts_75) ATIBase = 0;
            if (BaseCounts_100) ATIBase = 1;
            if (BaseCounts_150) ATIBase = 2;
            if (BaseCounts_200) ATIBase = 3;

            // Dividing by 32 undoes the rounding to multiples of 32, and an entry that is not an
            // integer string makes int.Parse throw.
            int ATITarget_L = (int.Parse(LeftTarget[TrimValue]) / 32);
            int ATITarget_R = (int.Parse(RightTarget[TrimValue]) / 32);

            byte ATITargetLeft = (byte)(((byte)ATITarget_L) + ((byte)ATIBase << 6));
            byte ATITargetRight = (byte)(((byte)ATITarget_R) + ((byte)ATIBase << 6));

            
            BackEnd.DeviceDictionary.GetDevDict(1).CommsWrite("72", new byte[] { ATITargetLeft, ATITargetRight });
            TreeSettingsModel.treeModel.Read();
            TreeSettingsModel.treeModel.LeftATISettings = LeftTarget.Select(s => (byte)((int.Parse(s) / 32) + (ATIBase << 6))).ToList();
            TreeSettingsModel.treeModel.RightATISettings = RightTarget.Select(s => (byte)((int.Parse(s) / 32) + (ATIBase << 6))).ToList();

        }
        /// <summary>
        /// Reads the ATI target and base (register 0x72), calculates the currents from the measured channel maxima, then recalculates and writes the targets for the current trim value.
        /// </summary>
        public void HallWheelCalibration(decimal CH2CalMax, decimal CH3CalMax, decimal CH4CalMax, decimal CH5CalMax)
        {
            decimal iaL = 0;
            decimal iaR = 0;

            decimal counts_CH2_3, counts_CH4_5;

            decimal LeftTargetCounts;
            decimal RightTargetCounts;

            decimal LeftCurrent;
            decimal RightCurrent;

            if (TrimValue != 0)
            {
                #region Regsiter 72: ATI Target
                BackEnd.DeviceWrapper device = BackEnd.DeviceDictionary.GetDevDict(1);

                byte[] atiTargetData = device.I2CRead("72", 2);

                // Bytes 4 and 5 hold left and right in the layout ApplyTargetsAndBase writes.
                byte leftATITarget = atiTargetData[4];
                byte rightATITarget = atiTargetData[5];


                // The top two bits map to a base count of 75, 100, 150 or 200; all four values are
                // covered, so iaL and iaR are always set.
                switch ((leftATITarget & 0xC0) >> 6) //This is ATIBase
                {
                    case 0:
                        iaL = 75;
                        break;

                    case 1:
                        iaL = 100;
                        break;

                    case 2:
                        iaL = 150;
                        break;

                    case 3:
                        iaL = 200;
                        break;
                }

                switch ((rightATITarget & 0xC0) >> 6)
                {
                    case 0:
                        iaR = 75;
                        break;

                    case 1:
                        iaR = 100;
                        break;

                    case 2:
                        iaR = 150;
                        break;

                    case 3:
                        iaR = 200;
                        break;
                }

                // The low six bits times 32 give the target counts; a zero target, like a zero
                // channel average, makes the division below throw DivideByZeroException.
                LeftTargetCounts = ((leftATITarget & 0x3F) * 32);
                RightTargetCounts = ((rightATITarget & 0x3F) * 32);

                counts_CH2_3 = (CH2CalMax + CH3CalMax) / 2;
                counts_CH4_5 = (CH4CalMax + CH5CalMax) / 2;
                #endregion
                #region Calculate Current
                // Inverts the HallWheelCalculations formula with the measured average in place of
                // MaxCounts; e.g. trim 1, base 200, target 512 and average 1000 give 10.516 x 200
                // x (0.001953 - 0.001), about 2.005, and an average below the target gives a
                // negative current.
                LeftCurrent = ((I_L[TrimValue] * iaL) * (1 / LeftTargetCounts - 1 / counts_CH2_3));
                RightCurrent = ((I_R[TrimValue] * iaR) * (1 / RightTargetCounts - 1 / counts_CH4_5));
                #endregion


                // The displayed text is rounded by "#.##", but the unrounded values feed the
                // recalculation below.
                if (hallWheelCalibModel.MisalignedMagnetCheck)
                {
                    this.LeftCurrent = LeftCurrent.ToString("#.##");
                    this.RightCurrent = RightCurrent.ToString("#.##");
                }
                else
                {
                    this.LeftCurrent = ((LeftCurrent + RightCurrent) / 2).ToString("#.##");
                    this.RightCurrent = ((LeftCurrent + RightCurrent) / 2).ToString("#.##");
                }

                // The recalculation uses the base chosen by the flags, which may differ from the
                // base just read from the device; with no flag set it is 0 and
                // HallWheelCalculations divides by zero.
                decimal BaseCounts_Decimal = 0;

                if (BaseCounts_75) BaseCounts_Decimal = 75;
                if (BaseCounts_100) BaseCounts_Decimal = 100;
                if (BaseCounts_150) BaseCounts_Decimal = 150;
                if (BaseCounts_200) BaseCounts_Decimal = 200;

                if (hallWheelCalibModel.MisalignedMagnetCheck)
                    HallWheelCalculations(LeftCurrent, RightCurrent, BaseCounts_Decimal, MaxCounts);
                else
                    HallWheelCalculations((LeftCurrent + RightCurrent) / 2, (LeftCurrent + RightCurrent) / 2, BaseCounts_Decimal, MaxCounts);

                ApplyTargetsAndBase();

            }
        }
        #region Save & Load Methods
        /// <summary>
        /// Reads the five node attributes with the invariant culture, and a missing node or
        /// attribute throws; the phase in radians becomes sine and cosine times 255 truncated into
        /// two bytes for 79, so it must lie between 0 and pi/2, since a negative value makes the
        /// decimal-to-byte cast throw OverflowException.
        /// </summary>
        public void LoadCalibrationData()
        {
            XmlNode rootElement = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/CalibrationIQS624_5");

            decimal CosValue;
            decimal SinValue;

            decimal CosAngle; //since XML will store angle as a string, will should parse the angle into a decimal
            CosAngle = decimal.Parse(rootElement.Attributes["Phase"].Value, CultureInfo.InvariantCulture);

            // With the default phase 0.638361: sine 0.5959 x 255 = 151.9 and cosine 0.8031 x 255 =
            // 204.8 are written as 151 and 204, and the phase shows as 36.58 degrees.
            SinValue = (decimal)Math.Sin((double)CosAngle) * 255;
            CosValue = (decimal)Math.Cos((double)CosAngle) * 255;

            BackEnd.DeviceDictionary.GetDevDict(1).CommsWrite("79", new byte[] { (byte)Math.Truncate(SinValue), (byte)Math.Truncate(CosValue) });
            CalibrationModel.calibModel.Phase = ("Phase: " + ((double)CosAngle * (180 / Math.PI)).ToString("#.##"));
            CalibrationModel.calibModel.PhaseDecimal = CosAngle;

            decimal BaseCounts = decimal.Parse(rootElement.Attributes["BaseCounts"].Value, CultureInfo.InvariantCulture);
            decimal MaxCounts = decimal.Parse(rootElement.Attributes["MaxCounts"].Value, CultureInfo.InvariantCulture);
            decimal LeftCurrent = decimal.Parse(rootElement.Attributes["LeftCurrent"].Value, CultureInfo.InvariantCulture);
            decimal RightCurrent = decimal.Parse(rootElement.Attributes["RightCurrent"].Value, CultureInfo.InvariantCulture);

            // MaxCounts is truncated to an int and that truncated value goes to the calculation,
            // while the currents are shown rounded to two places but used unrounded.
            this.MaxCounts = (int)MaxCounts;
            this.LeftCurrent = LeftCurrent.ToString("#.##");
            this.RightCurrent = RightCurrent.ToString("#.##");

            // Only the flag matching the stored base is set and the others are cleared. A base
            // outside these four sets no flag, though the calculation still uses the stored number.
            BaseCounts_75 = BaseCounts == 75;
            BaseCounts_100 = BaseCounts == 100;
            BaseCounts_150 = BaseCounts == 150;
            BaseCounts_200 = BaseCounts == 200;

            // With a base outside the four flags, the targets use the stored number while
            // ApplyTargetsAndBase writes base index 0.
            HallWheelCalculations(LeftCurrent, RightCurrent, BaseCounts, this.MaxCounts);
            ApplyTargetsAndBase();

            CalibrationModel.calibModel.CalibrationStatus = "Calibration Loaded";
            CalibrationModel.calibModel.CalibrationStatusColor = Brushes.Green;

        }
        /// <summary>
        /// The currents are parsed in the current culture they are shown in, so an empty or
        /// non-numeric box throws FormatException after Phase is set in memory but before the
        /// document is saved to file.
        /// </summary>
        public void SaveCalibrationData()
        {
            XmlNode rootElement = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/CalibrationIQS624_5");

            // Written invariantly, as LoadCalibrationData reads them.
            rootElement.Attributes["Phase"].Value = CalibrationModel.calibModel.PhaseDecimal.ToString(CultureInfo.InvariantCulture);
            rootElement.Attributes["LeftCurrent"].Value = decimal.Parse(this.LeftCurrent).ToString(CultureInfo.InvariantCulture);
            // Without a misaligned magnet only the left box is shown and used for both sides.
            rootElement.Attributes["RightCurrent"].Value = decimal.Parse(MisalignedMagnetCheck ? this.RightCurrent : this.LeftCurrent).ToString(CultureInfo.InvariantCulture);

            // The largest set flag wins, as elsewhere; with none set the stored BaseCounts is left
            // as it was.
            if (BaseCounts_75) rootElement.Attributes["BaseCounts"].Value = "75";
            if (BaseCounts_100) rootElement.Attributes["BaseCounts"].Value = "100";
            if (BaseCounts_150) rootElement.Attributes["BaseCounts"].Value = "150";
            if (BaseCounts_200) rootElement.Attributes["BaseCounts"].Value = "200";

            rootElement.Attributes["MaxCounts"].Value = this.MaxCounts.ToString();

            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
        }
        /// <summary>
        /// The default currents, base and maximum match the property initialisers of this class.
        /// </summary>
        public void ResetDefaultCalib()
        {
            XmlNode rootElement = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/CalibrationIQS624_5");
            rootElement.Attributes["Phase"].Value = "0.638361155986786";
            rootElement.Attributes["LeftCurrent"].Value = "2.6";
            rootElement.Attributes["RightCurrent"].Value = "2.6";
            rootElement.Attributes["BaseCounts"].Value = "200";
            rootElement.Attributes["MaxCounts"].Value = "1500";
            // This saves, then reloads so the defaults are also written to the device.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            LoadCalibrationData();
        }
        #endregion
    }
}
