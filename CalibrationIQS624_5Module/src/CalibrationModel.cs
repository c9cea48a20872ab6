/*
 * Runs a sensor calibration on background tasks. Calibrate reads four 16-bit readings (channels 2
 * to 5) per item from a blocking queue and watches for large swings on channel 2. On each swing it
 * records whether channel 2 is at least each other channel, and counts how often those orders
 * flip. Once all three flip counts reach 3, it drains and closes the queue. CalCalculations then
 * normalizes the samples, derives a phase, writes its scaled sine and cosine to device 1 and
 * publishes status. A separate consumer shows the first byte of each interval item.
 */
using CommonModule;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TreeSettingsModule;

namespace CalibrationIQS624_5Module
{
    public class CalibrationModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Calibrate and CalCalculations set status, progress visibility, phase and DoCalibration
        /// through this shared instance, so bindings to it see those updates.
        /// </summary>
        public static CalibrationModel calibModel = new CalibrationModel();

        /// <summary>
        /// Each item must hold at least 8 bytes: four little-endian 16-bit readings for channels 2,
        /// 3, 4 and 5 in that order. A shorter list throws inside the calibration task. Once a run
        /// reaches its final stage, the collection is marked complete, and any later Add to it
        /// throws.
        /// </summary>
        public BlockingCollection<List<byte>> CalibrationCollection = new BlockingCollection<List<byte>>();
        /// <summary>
        /// IntervalDisplay consumes this and shows only the first byte of each item.
        /// </summary>
        public BlockingCollection<List<byte>> IntervalCollection = new BlockingCollection<List<byte>>();

        /// <summary>
        /// Counts successful calculations since the last ClearCalData. CalCalculations uses it to
        /// choose between replacing the stored limits and amplitudes or averaging them with the new
        /// ones.
        /// </summary>
        private int CalibrateCounter;
        /// <summary>
        /// Samples taken in the current run. CalCalculations also uses it as the loop bound over
        /// the per-channel lists.
        /// </summary>
        private int FCalIndex;
        /// <summary>
        /// These counters track how often channel 2's order against channel 3, 4 or 5 flips between
        /// successive swings.
        /// </summary>
        private int CH2CH3DeltaCounter = 0;
        private int CH2CH4DeltaCounter = 0;
        private int CH2CH5DeltaCounter = 0;

        private CancellationTokenSource ts = new CancellationTokenSource();

        /// <summary>
        /// These lists hold raw readings during collection. CalCalculations then overwrites each
        /// entry in place with its normalized value.
        /// </summary>
        private List<decimal> CH2CalValues = new List<decimal>();
        private List<decimal> CH3CalValues = new List<decimal>();
        private List<decimal> CH4CalValues = new List<decimal>();
        private List<decimal> CH5CalValues = new List<decimal>();

        /// <summary>
        /// ClearCalData starts each max at 0 and each min at 0xFFFF. After a successful calculation
        /// they are stored widened by 100 each way.
        /// </summary>
        private decimal FCH2Max;
        private decimal FCH2Min;
        private decimal FCH3Max;
        private decimal FCH3Min;
        private decimal FCH4Max;
        private decimal FCH4Min;
        private decimal FCH5Max;
        private decimal FCH5Min;
        /// <summary>
        /// This is the gap between channel 4 and channel 2, and between channel 5 and channel 3, at
        /// the samples nearest 0.5. Each is turned into a phase.
        /// </summary>
        private decimal FCalAmp1;
        private decimal FCalAmp2;
        /// <summary>
        /// Each holds (max - min) / min * 255, computed from the widened limits.
        /// </summary>
        private decimal FCh2CalKVal;
        private decimal FCh3CalKVal;
        private decimal FCh4CalKVal;
        private decimal FCh5CalKVal;


        int _progress;
        bool _docalibration;
        bool _calibrationbuttonenabled;
        string _calibrationstatus;
        string _phase;
        decimal _phasedecimal;
        System.Windows.Visibility _progressvisibility = System.Windows.Visibility.Collapsed;
        System.Windows.Media.Brush _calibrationstatuscolor;
        string _intervalvalue;


        /// <summary>
        /// Raised on whatever thread sets the property. The setters called from Calibrate run on
        /// the thread-pool task.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public System.Windows.Visibility ProgressVisibility
        {
            get { return _progressvisibility; }
            set
            {
                _progressvisibility = value;
                OnPropertyChanged("ProgressVisibility");
            }
        }

        public bool DoCalibration
        {
            get { return _docalibration; }
            set
            {
                _docalibration = value;
                OnPropertyChanged("DoCalibration");
            }
        }

        public bool CalibrationButtonEnabled
        {
            get { return _calibrationbuttonenabled; }
            set
            {
                _calibrationbuttonenabled = value;
                OnPropertyChanged("CalibrationButtonEnabled");
            }
        }

        public string CalibrationStatus
        {
            get { return _calibrationstatus; }
            set
            {
                _calibrationstatus = value;
                OnPropertyChanged("CalibrationStatus");
            }
        }

        public string Phase
        {
            get { return _phase; }
            set
            {
                _phase = value;
                OnPropertyChanged("Phase");
            }
        }

        public decimal PhaseDecimal
        {
            get { return _phasedecimal; }
            set
            {
                _phasedecimal = value;
                OnPropertyChanged("PhaseDecimal");
            }
        }

        public System.Windows.Media.Brush CalibrationStatusColor
        {
            get { return _calibrationstatuscolor; }
            set
            {
                _calibrationstatuscolor = value;
                OnPropertyChanged("CalibrationStatusColor");
            }
        }

        public string IntervalValue
        {
            get { return _intervalvalue; }
            set
            {
                _intervalvalue = value;
                OnPropertyChanged("IntervalValue");
            }
        }


        /// <summary>
        /// Returns at once. The token goes only to Task.Run, not to Calibrate, so cancelling can
        /// keep the task from starting but does not stop a run in progress.
        /// </summary>
        public void StartCalibration()
        {
            CancellationToken token = ts.Token;
            //a task is created to give space to break up the processing

            Task.Run(() =>
            {
                Calibrate();
                return;
            }, token);
        }

        /// <summary>
        /// Each call starts another consumer. With two consumers, each item goes to only one of
        /// them.
        /// </summary>
        public void StartInterval()
        {
            Task.Run(() =>
            {
                IntervalDisplay();
                return;
            });
        }

        private void IntervalDisplay()
        {
            // Blocks while the queue is empty. The loop ends only after CompleteAdding has been
            // called and every item is taken.
            foreach (List<byte> value in IntervalCollection.GetConsumingEnumerable())
            {
                try
                {
                    // An empty list makes value[0] throw. The catch skips that item and keeps the
                    // consumer running.
                    IntervalValue = "Interval: " + value[0].ToString();
                }
                catch { }
            }
        }

        /// <summary>
        /// A sample counts as a swing when channel 2 differs by more than 100 from the last swing's
        /// value; only swings update the order flags. For example, with reference 1000, readings
        /// 1050 and 1090 are skipped and 1150 becomes the new reference. The run ends on the 1000th
        /// sample, or when the queue ends after the final stage.
        /// </summary>
        private void Calibrate()
        {
            int PrevCalVal = 0;
            int CH2CalValue = 0;
            int CH3CalValue = 0;
            int CH4CalValue = 0;
            int CH5CalValue = 0;
            bool ch2AtLeastCh3 = false;
            bool ch2AtLeastCh4 = false;
            bool ch2AtLeastCh5 = false;
            bool lastCh2AtLeastCh3 = false;
            bool lastCh2AtLeastCh4 = false;
            bool lastCh2AtLeastCh5 = false;
            // Stage 0 stores a baseline, stage 1 counts flips and stage 2 finishes. Each stage
            // advances only on a swing, so finishing takes one more swing after the last counter
            // reaches 3.
            int Countstage = 0;



            // Every run starts from empty lists and zeroed counters. ClearCalData also resets the
            // limits and CalibrateCounter.
            CH2CalValues.Clear();
            CH3CalValues.Clear();
            CH4CalValues.Clear();
            CH5CalValues.Clear();
            FCalIndex = 0;
            Progress = 0;
            CH2CH3DeltaCounter = 0;
            CH2CH4DeltaCounter = 0;
            CH2CH5DeltaCounter = 0;

            ClearCalData();

            //Reads data out of the calibration collection buffer
            foreach (List<byte> cmdList in CalibrationCollection.GetConsumingEnumerable())
            {
                

                // The low byte comes first. For example, bytes 0x34 and 0x12 give 0x1234 = 4660,
                // so each reading is 0 to 65535.
                CH2CalValue = cmdList[0] + ((cmdList[1]) << 8);
                CH3CalValue = cmdList[2] + ((cmdList[3]) << 8);
                CH4CalValue = cmdList[4] + ((cmdList[5]) << 8);
                CH5CalValue = cmdList[6] + ((cmdList[7]) << 8);

                //Populates caldata arrays
                CH2CalValues.Add(CH2CalValue);
                CH3CalValues.Add(CH3CalValue);
                CH4CalValues.Add(CH4CalValue);
                CH5CalValues.Add(CH5CalValue);

                FCalIndex++;
                // Progress rises on every sample, not just on swings.
                Progress++;

                // The 1000th sample fails the run before it is tested as a swing. This path
                // neither drains nor completes the queue and leaves DoCalibration unchanged.
                if (FCalIndex > 999)
                {
                    CalibrationModel.calibModel.CalibrationStatus = "Calibration Failed";
                    CalibrationModel.calibModel.CalibrationStatusColor = System.Windows.Media.Brushes.Red;
                    CalibrationModel.calibModel.ProgressVisibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                //slurps intitial value then waits for fully rotated value
                if (FCalIndex == 1)
                {
                    PrevCalVal = CH2CalValue;
                }
                else
                {
                    //verifies break and algorean stage
                    if (Math.Abs(CH2CalValue - PrevCalVal) > 100)
                    {
                        // The reference moves only here, so a slow drift still counts once its
                        // total from the last swing passes 100.
                        PrevCalVal = CH2CalValue;
                        // x < |x| holds only for negative x, so ch2AtLeastCh3 is true when CH2 >= CH3.
                        // For example, CH2 = 500 and CH3 = 600 gives -100 < 100, so ch2AtLeastCh3 is false.
                        if (CH2CalValue - CH3CalValue < Math.Abs(CH2CalValue - CH3CalValue))
                        {
                            ch2AtLeastCh3 = false;
                        }
                        else
                        {
                            ch2AtLeastCh3 = true;
                        }
                        if (CH2CalValue - CH4CalValue < Math.Abs(CH2CalValue - CH4CalValue))
                        {
                            ch2AtLeastCh4 = false;
                        }
                        else
                        {
                            ch2AtLeastCh4 = true;
                        }
                        if (CH2CalValue - CH5CalValue < Math.Abs(CH2CalValue - CH5CalValue))
                        {
                            ch2AtLeastCh5 = false;
                        }
                        else
                        {
                            ch2AtLeastCh5 = true;
                        }

                        // Example for stage 1: if CH2 >= CH3 reads true, false, true, false over
                        // four swings, that is three flips. The other two pairs must also reach
                        // three before stage 2.
                        switch (Countstage)
                        {
                            case 0:
                                // The first swing sets the baseline order without counting a flip.
                                lastCh2AtLeastCh3 = ch2AtLeastCh3;
                                lastCh2AtLeastCh4 = ch2AtLeastCh4;
                                lastCh2AtLeastCh5 = ch2AtLeastCh5;
                                Countstage++;
                                break;
                            case 1:
                                if (lastCh2AtLeastCh3 != ch2AtLeastCh3)
                                {
                                    CH2CH3DeltaCounter++;
                                }
                                if (lastCh2AtLeastCh4 != ch2AtLeastCh4)
                                {
                                    CH2CH4DeltaCounter++;
                                }
                                if (lastCh2AtLeastCh5 != ch2AtLeastCh5)
                                {
                                    CH2CH5DeltaCounter++;
                                }

                                lastCh2AtLeastCh3 = ch2AtLeastCh3;
                                lastCh2AtLeastCh4 = ch2AtLeastCh4;
                                lastCh2AtLeastCh5 = ch2AtLeastCh5;

                                // A counter that reaches 3 early keeps rising until the other two
                                // catch up.
                                if (CH2CH3DeltaCounter >= 3 && CH2CH4DeltaCounter >= 3 && CH2CH5DeltaCounter >= 3)
                                {
                                    Countstage++;
                                }
                                break;
                            case 2:
                                // This clears DoCalibration on the shared instance before the
                                // remaining items are discarded.
                                calibModel.DoCalibration = false;

                                //discard remaining collection
                                while (CalibrationCollection.Count > 0)
                                {
                                    // Items that arrived after the finishing swing are thrown
                                    // away, so they are not in the calculation. CompleteAdding
                                    // then lets the outer foreach end once the queue is empty.
                                    CalibrationCollection.Take();

                                }

                                CalibrationCollection.CompleteAdding();

                                // CalCalculations returns false when no normalized channel 4 or
                                // channel 5 sample falls strictly between 0.48 and 0.51.
                                if (!CalCalculations())
                                {
                                    CalibrationModel.calibModel.CalibrationStatus = "Calibration Failed";
                                    CalibrationModel.calibModel.CalibrationStatusColor = System.Windows.Media.Brushes.Red;
                                    CalibrationModel.calibModel.ProgressVisibility = System.Windows.Visibility.Collapsed;
                                    MessageClass.PublishMessage("Calibration failed", System.Windows.Media.Brushes.Red);


                                }
                                else
                                {
                                    // The flip counters are reset only on success.
                                    CalibrateCounter++;
                                    CalibrationModel.calibModel.CalibrationStatus = "Calibration Complete";
                                    CalibrationModel.calibModel.CalibrationStatusColor = System.Windows.Media.Brushes.Green;
                                    CalibrationModel.calibModel.ProgressVisibility = System.Windows.Visibility.Collapsed;
                                    MessageClass.PublishMessage("Calibration complete", System.Windows.Media.Brushes.Green);
                                    CH2CH3DeltaCounter = 0;
                                    CH2CH4DeltaCounter = 0;
                                    CH2CH5DeltaCounter = 0;
                                }
                                break;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs FCalIndex entries in each channel list, as Calibrate leaves them. It sets the
        /// limits, normalizes the samples and picks the channel 4 and channel 5 samples nearest
        /// 0.5. It then turns their gaps from channels 2 and 3 into a phase, writes the sine and
        /// cosine bytes, rereads the settings tree and publishes the phase.
        /// </summary>
        private bool CalCalculations()
        {

            decimal Ch2Max = 0;
            decimal Ch2Min = 0;
            decimal Ch3Max = 0;
            decimal Ch3Min = 0;
            decimal Ch4Max = 0;
            decimal Ch4Min = 0;
            decimal Ch5Max = 0;
            decimal Ch5Min = 0;
            decimal Amp1 = 0;
            decimal Amp2 = 0;

            // Max and Min throw on empty lists. Calibrate reaches here only after several swings,
            // so each list has samples.
            Ch2Max = CH2CalValues.Max();
            Ch2Min = CH2CalValues.Min();
            Ch3Max = CH3CalValues.Max();
            Ch3Min = CH3CalValues.Min();
            Ch4Max = CH4CalValues.Max();
            Ch4Min = CH4CalValues.Min();
            Ch5Max = CH5CalValues.Max();
            Ch5Min = CH5CalValues.Min();

            // This passes the run's raw maxima on before any averaging or widening.
            HallWheelCalibModel.hallWheelCalibModel.HallWheelCalibration(Ch2Max, Ch3Max, Ch4Max, Ch5Max);

            // With more than one earlier success, the limits are averaged with the stored ones.
            // Otherwise this run's limits replace them.
            if (CalibrateCounter > 1)
            {
                FCH2Max = (FCH2Max + Ch2Max) / 2;
                FCH3Max = (FCH3Max + Ch3Max) / 2;
                FCH4Max = (FCH4Max + Ch4Max) / 2;
                FCH5Max = (FCH5Max + Ch5Max) / 2;
                FCH2Min = (FCH2Min + Ch2Min) / 2;
                FCH3Min = (FCH3Min + Ch3Min) / 2;
                FCH4Min = (FCH4Min + Ch4Min) / 2;
                FCH5Min = (FCH5Min + Ch5Min) / 2;
            }
            else
            {
                FCH2Max = Ch2Max;
                FCH3Max = Ch3Max;
                FCH4Max = Ch4Max;
                FCH5Max = Ch5Max;
                FCH2Min = Ch2Min;
                FCH3Min = Ch3Min;
                FCH4Min = Ch4Min;
                FCH5Min = Ch5Min;
            }


            decimal Ch2CalSubVal = 0;
            decimal Ch3CalSubVal = 0;
            decimal Ch4CalSubVal = 0;
            decimal Ch5CalSubVal = 0;

            //calc cal values
            for (int index = 0; index < FCalIndex; index++)
            {
                // This maps each reading so that max gives 0 and min gives 1. For example, with
                // max 1200 and min 800, reading 1000 gives (200/1000) / (400/800) = 0.4. Averaged
                // limits can push values outside 0 to 1.
                Ch2CalSubVal = (FCH2Max - CH2CalValues[index]) / CH2CalValues[index] / ((FCH2Max - FCH2Min) / FCH2Min);
                Ch3CalSubVal = (FCH3Max - CH3CalValues[index]) / CH3CalValues[index] / ((FCH3Max - FCH3Min) / FCH3Min);
                Ch4CalSubVal = (FCH4Max - CH4CalValues[index]) / CH4CalValues[index] / ((FCH4Max - FCH4Min) / FCH4Min);
                Ch5CalSubVal = (FCH5Max - CH5CalValues[index]) / CH5CalValues[index] / ((FCH5Max - FCH5Min) / FCH5Min);

                CH2CalValues[index] = Ch2CalSubVal;
                CH3CalValues[index] = Ch3CalSubVal;
                CH4CalValues[index] = Ch4CalSubVal;
                CH5CalValues[index] = Ch5CalSubVal;
            }

            // -1 means no candidate was found. The window keeps candidates within 0.02 of 0.5, so
            // the 0.1 start never limits them. Each new pick must be strictly closer, so ties keep
            // the earlier sample.
            int amp1index = -1;
            int amp2index = -1;
            decimal amp1check = .1m;
            decimal amp2check = .1m;



            for (int index = 0; index < FCalIndex; index++)
            {
                if ((CH4CalValues[index] < .51m) && (CH4CalValues[index] > .48m) && Math.Abs(CH4CalValues[index] - .5m) < amp1check)
                {
                    amp1index = index;
                    amp1check = Math.Abs(CH4CalValues[index] - .5m);
                }
                if ((CH5CalValues[index] < .51m) && (CH5CalValues[index] > .48m) && Math.Abs(CH5CalValues[index] - .5m) < amp2check)
                {
                    amp2index = index;
                    amp2check = Math.Abs(CH5CalValues[index] - .5m);
                }
            }

            // Returning here skips the amplitudes, the device write and the phase update. The
            // limit fields have already been replaced or averaged above.
            if (amp1index == -1 || amp2index == -1)
            {
                return false;
            }

            decimal tempAmp;
            // After at least one earlier success, the new gap is averaged in. For example, a
            // stored 0.2 and a new 0.3 give 0.25.
            if (CalibrateCounter >= 1)
            {

                // Channel 4 is paired with channel 2 at its own index, and channel 5 with channel
                // 3 at its own index.
                tempAmp = Math.Abs(CH4CalValues[amp1index] - CH2CalValues[amp1index]);
                FCalAmp1 = (FCalAmp1 + tempAmp) / 2;
                tempAmp = Math.Abs(CH5CalValues[amp2index] - CH3CalValues[amp2index]);
                FCalAmp2 = (FCalAmp2 + tempAmp) / 2;
            }
            else
            {
                FCalAmp1 = Math.Abs(CH4CalValues[amp1index] - CH2CalValues[amp1index]);
                FCalAmp2 = Math.Abs(CH5CalValues[amp2index] - CH3CalValues[amp2index]);
            }
            decimal Phase1;
            decimal Phase2;
            decimal FinalPhase;
            decimal Sin;
            decimal Cos;

            // Asin(2·amp) gives the phase in radians, and the amplitude is never negative, so the
            // phase falls between 0 and π/2. For example, amp 0.25 gives Asin(0.5) = 0.5236 (30°).
            // An amp above 0.5 is taken as 0.5, so the Asin argument never exceeds 1 and the
            // phase is at most π/2.
            Phase1 = (decimal)Math.Asin(Math.Min((double)FCalAmp1 * 2, 1.0));
            Phase2 = (decimal)Math.Asin(Math.Min((double)FCalAmp2 * 2, 1.0));
            // Example: 0.50 rad and 0.54 rad average to 0.52 rad.
            FinalPhase = (Phase1 + Phase2) / 2;

            {
                // The phase is between 0 and π/2, so both values stay within 0 to 255 and fit a
                // byte. For example, 0.5236 rad gives 127.5 and 220.8, which are sent as 127 and
                // 220.
                Sin = (decimal)Math.Sin((double)FinalPhase) * 255;
                Cos = (decimal)Math.Cos((double)FinalPhase) * 255;
            }

            // The normalization above used the unwidened limits. The widened values are what stay
            // stored, and they feed the K values and any later averaging.
            FCH2Max = FCH2Max + 100;
            FCH3Max = FCH3Max + 100;
            FCH4Max = FCH4Max + 100;
            FCH5Max = FCH5Max + 100;
            FCH2Min = FCH2Min - 100;
            FCH3Min = FCH3Min - 100;
            FCH4Min = FCH4Min - 100;
            FCH5Min = FCH5Min - 100;

            // Example: widened max 1300 and min 700 give (600 / 700) * 255 ≈ 218.6.
            FCh2CalKVal = ((FCH2Max - FCH2Min) / FCH2Min) * 255;
            FCh3CalKVal = ((FCH3Max - FCH3Min) / FCH3Min) * 255;
            FCh4CalKVal = ((FCH4Max - FCH4Min) / FCH4Min) * 255;
            FCh5CalKVal = ((FCH5Max - FCH5Min) / FCH5Min) * 255;
            


            // Sends the sine byte, then the cosine byte, with command "79" to the device under key
            // 1. The settings tree is read again afterwards.
            byte[] calBytes = new byte[2];
            calBytes[0] = (byte)(Math.Truncate(Sin));
            calBytes[1] = (byte)(Math.Truncate(Cos));
            BackEnd.DeviceDictionary.GetDevDict(1).CommsWrite("79", calBytes);
            TreeSettingsModel.treeModel.Read();

            // The factor converts radians to degrees, so 0.5236 rad shows as "Phase: 30". The
            // "#.##" format prints nothing for a zero phase.
            calibModel.Phase = "Phase: " + ((double)FinalPhase * 57.29577951308232).ToString("#.##");
            calibModel.PhaseDecimal = FinalPhase;
            return true;


        }

        /// <summary>
        /// This resets only the displayed text and colour. The stored limits, amplitudes and
        /// counter are left as they are.
        /// </summary>
        public void ClearCalibration()
        {
            calibModel.CalibrationStatus = "";
            calibModel.CalibrationStatusColor = System.Windows.Media.Brushes.Green;
            calibModel.ProgressVisibility = System.Windows.Visibility.Collapsed;
            calibModel.Phase = "";
            calibModel.IntervalValue = "";
        }
        
        /// <summary>
        /// 0xFFFF (65535) is the largest 16-bit reading. Calibrate calls this at the start of every
        /// run. FCalAmp1 and FCalAmp2 are not reset here.
        /// </summary>
        public void ClearCalData()
        {
            CalibrateCounter = 0;
            FCH2Max = 0;
            FCH2Min = 0xFFFF;
            FCH3Max = 0;
            FCH3Min = 0xFFFF;
            FCH4Max = 0;
            FCH4Min = 0xFFFF;
            FCH5Max = 0;
            FCH5Min = 0xFFFF;
        }
    }
}
