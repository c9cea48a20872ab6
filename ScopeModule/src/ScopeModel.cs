using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using CommonModule;
using CommonModule.XMLErrorMessages;
using org.mariuszgromada.math.mxparser;
using OxyPlot;
using OxyPlot.Axes;

namespace ScopeModule
{
    /// <summary>
    /// One scope: the chart of one /IC/Modules/Scope[...] node. Every child of that node is a
    /// channel, and channel i is LineModels[i], Lines[i] and IsCHsEnabled[i]. CTManager queues one
    /// byte list per streamed frame in ScopeCollection (the bytes of this scope's /IC/Streaming
    /// node, in Index order); the timer decodes each frame into one point per channel.
    /// </summary>
    public class ScopeModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Oldest points are dropped beyond this many per channel.
        /// </summary>
        public const int MaxAmountOfPoints = 5000;

        /// <summary>
        /// Position of this model in ScopeModule1.scopeModels; also selects its XML node.
        /// </summary>
        public int scope_id { get; set; }

        public XmlNode ScopeNode { get; set; }

        public PlotModel ScopePlotModel { get; private set; } = new PlotModel();
        public Axis xaxis;
        public Axis yaxis;

        public List<MyLineSeries> Lines = new List<MyLineSeries>();
        public ObservableCollection<LineModel> LineModels { get; } = new ObservableCollection<LineModel>();
        public ObservableCollection<bool> IsCHsEnabled { get; } = new ObservableCollection<bool>();

        /// <summary>
        /// Default colours. Solid and dashed channels count separately, so the first dashed
        /// channel takes entry 0 like the first solid one.
        /// </summary>
        public Dictionary<int, OxyColor> ColorDictionary = new Dictionary<int, OxyColor>
        {
            { 0, OxyColors.Red }, { 1, OxyColors.Blue }, { 2, OxyColors.Green }, { 3, OxyColors.Orange },
            { 4, OxyColors.Purple }, { 5, OxyColors.Brown }, { 6, OxyColors.Magenta }, { 7, OxyColors.DarkCyan },
            { 8, OxyColors.Black }, { 9, OxyColors.Gray }, { 10, OxyColors.DarkGreen }, { 11, OxyColors.Navy },
            { 12, OxyColors.Olive }, { 13, OxyColors.Teal }, { 14, OxyColors.Maroon }, { 15, OxyColors.Goldenrod }
        };

        /// <summary>
        /// Filled by CTManager from its streaming thread, emptied by dt on the UI thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> ScopeCollection = new ConcurrentQueue<List<byte>>();

        /// <summary>
        /// Draws the queued frames every ICModel.ScopeRefreshRate ms.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();

        /// <summary>
        /// Recomputes the statistics while they run (started by the statistics window).
        /// </summary>
        public DispatcherTimer dt_stats = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };

        public ScopeStatsView scopeStatsView;
        public System.Windows.Window ScopeStatsWindow = new System.Windows.Window()
        {
            Title = "Scope Statistics",
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight
        };

        /// <summary>
        /// One help window shared by all scopes; closing only hides it.
        /// </summary>
        public static System.Windows.Window HelpDialogWindow = new System.Windows.Window()
        {
            Title = "Scope Help",
            Content = new HelpDialog(),
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
            ResizeMode = System.Windows.ResizeMode.NoResize
        };

        /// <summary>
        /// Set when a statistics run (re)starts: the next frame empties the calculators first.
        /// </summary>
        public bool IsFirstSample { get; set; } = true;
        public bool IsStatsActive { get; set; }

        private bool _isscopeactive;

        /// <summary>
        /// Frames are always decoded, so the capture stays complete; the chart is only redrawn
        /// while its tab is shown, and once when it is shown again.
        /// </summary>
        public bool IsScopeActive
        {
            get { return _isscopeactive; }
            set
            {
                if (value && !_isscopeactive)
                {
                    ScopePlotModel.InvalidatePlot(true);
                }
                _isscopeactive = value;
            }
        }

        private bool _savescopeenabled = true;

        public bool SaveScopeEnabled
        {
            get { return _savescopeenabled; }
            set
            {
                _savescopeenabled = value;
                OnPropertyChanged(nameof(SaveScopeEnabled));
            }
        }

        /// <summary>
        /// X of the next point: frames streamed so far, the key CTManager uses in
        /// TimestampConverter.seriesTimeMaps.
        /// </summary>
        private int sampleCounter = 0;

        /// <summary>
        /// Raw value of each channel's previous frame, for "prevvalue" in its Math expression.
        /// </summary>
        private readonly List<double> prevValues = new List<double>();

        private readonly TimestampConverter timestampConverter = new TimestampConverter();

        public ScopeModel()
        {
            dt.Tick += Dt_Tick;
            dt_stats.Tick += Dt_stats_Tick;
        }

        /// <summary>
        /// Builds the chart from the scope_id-th child of /IC/Modules whose name contains "Scope"
        /// (the order in which ScopeModule1 numbers the regions and CTManager fills the models).
        /// </summary>
        public void SetupScopeModel()
        {
            XmlNode modulesNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            ScopeNode = modulesNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name.Contains("Scope")).ElementAtOrDefault(scope_id);
            XmlNode streamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + ScopeNode.Name);

            ScopeStatsWindow.Title = "Scope Statistics - " + ScopeNode.Name;

            xaxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                LabelFormatter = FormatTimeLabel
            };
            yaxis = new LinearAxis()
            {
                Position = AxisPosition.Left,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot
            };

            // The view draws its own legend with check boxes.
            ScopePlotModel.IsLegendVisible = false;
            ScopePlotModel.Axes.Add(xaxis);
            ScopePlotModel.Axes.Add(yaxis);

            int solidCounter = 0;
            int dashCounter = 0;
            foreach (XmlNode channelNode in ScopeNode.ChildNodes)
            {
                bool isDashed = channelNode.Attributes?["Style"]?.Value == "Dashed";
                OxyColor color;
                ColorDictionary.TryGetValue(isDashed ? dashCounter++ : solidCounter++, out color);
                string colorRGB = channelNode.Attributes?["ColorRGB"]?.Value;
                if (colorRGB != null)
                {
                    // Read as the legend reads it: "R,G,B", each part cast to byte. A bad value
                    // keeps the default colour; the legend reports it.
                    string[] parts = colorRGB.Split(',');
                    if (parts.Length >= 3 && int.TryParse(parts[0], out int r) && int.TryParse(parts[1], out int g) && int.TryParse(parts[2], out int b))
                        color = OxyColor.FromRgb((byte)r, (byte)g, (byte)b);
                }

                bool isEnabled = (channelNode.Attributes?["IsEnabled"]?.Value.ToLower() ?? "true") != "false";
                IsCHsEnabled.Add(isEnabled);

                LineModel lineModel = CreateLineModel(channelNode, streamingNode);
                LineModels.Add(lineModel);
                prevValues.Add(0);

                MyLineSeries line = new MyLineSeries()
                {
                    Title = lineModel.Name,
                    Color = color,
                    StrokeThickness = 1.5,
                    LineStyle = isDashed ? LineStyle.Dash : LineStyle.Solid,
                    IsVisible = isEnabled
                };
                Lines.Add(line);
                ScopePlotModel.Series.Add(line);
            }

            dt.Interval = TimeSpan.FromMilliseconds(ICModel.CurrentIC.ScopeRefreshRate);
        }

        /// <summary>
        /// Reads one channel: Index (or StreamingIndex) into this scope's streamed bytes,
        /// SignedValue, Endian, and an optional Math child (Expression on "value", Arguments
        /// "name=i:range" from the frame, "name=number", or "name=Tree setting path",
        /// SignedArguments, DecimalPlaces), as Logging reads its options.
        /// </summary>
        private LineModel CreateLineModel(XmlNode channelNode, XmlNode streamingNode)
        {
            LineModel lineModel = new LineModel()
            {
                Name = channelNode.Attributes?["Label"]?.Value ?? channelNode.Name,
                StreamingIndex = channelNode.Attributes?["Index"]?.Value ?? channelNode.Attributes?["StreamingIndex"]?.Value,
                IsSigned = channelNode.Attributes?["SignedValue"]?.Value ?? "false",
                Endianness = channelNode.Attributes?["Endian"]?.Value ?? "little"
            };

            if (lineModel.StreamingIndex == null)
            {
                XMLValidator.AddMessage("ERROR", ScopeNode.Name, "", ScopeNode.Name + "/" + channelNode.Name, "'Index' attribute undefined.");
            }
            else if (streamingNode != null)
            {
                XMLValidator.IsStreamingIndexValid(streamingNode.Attributes["AmountOfBytes"]?.Value ?? "0", lineModel.StreamingIndex, ScopeNode.Name + "/" + channelNode.Name, ScopeNode.Name, "Index");
            }

            XmlNode mathNode = channelNode.SelectSingleNode("Math");
            if (mathNode != null && XMLValidator.IsMathNodeValid(ScopeNode.Name, mathNode))
            {
                string expression = mathNode.Attributes["Expression"].Value;
                lineModel.IsMathDefined = true;
                lineModel.MathExpression = new Expression(expression);
                lineModel.MathArguments = mathNode.Attributes["Arguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                lineModel.SignedArguments = mathNode.Attributes["SignedArguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                lineModel.DecimalPlaces = int.Parse(mathNode.Attributes["DecimalPlaces"]?.Value ?? "0");
                lineModel.MathExpression.addArguments(new Argument("value", 0));

                if (expression.Contains("prevvalue"))
                {
                    lineModel.IsPrevValueUsedInMath = true;
                    lineModel.MathExpression.addArguments(new Argument("prevvalue", 0));
                }

                foreach (string argument in lineModel.MathArguments)
                {
                    string name = argument.Split('=')[0];
                    string source = argument.Split('=')[1];
                    if (!source.Contains("i:") && double.TryParse(source, NumberStyles.Float, CultureInfo.InvariantCulture, out double constant))
                    {
                        lineModel.MathExpression.addArguments(new Argument(name, constant));
                        continue;
                    }
                    lineModel.MathExpression.addArguments(new Argument(name, 0));
                    // A setting path: TreeSettings keeps the values of these paths up to date.
                    if (!source.Contains("i:") && !ICModel.CurrentIC.SettingPathsForMath_Logging.ContainsKey(source))
                    {
                        ICModel.CurrentIC.SettingPathsForMath_Logging.Add(source, 0);
                    }
                }
            }
            return lineModel;
        }

        /// <summary>
        /// Starts a new trace: the points restart, the sample count runs on with CTManager's
        /// stamp_counter, which counts every streamed frame. Safe to call on every start.
        /// </summary>
        public void StartScope()
        {
            foreach (MyLineSeries line in Lines)
            {
                line.Points.Clear();
            }
            dt.Interval = TimeSpan.FromMilliseconds(ICModel.CurrentIC.ScopeRefreshRate);
            dt.Start();
            ScopePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Decodes every queued frame. A frame that does not decode (shorter than an Index, an
        /// Index that is no number) is dropped whole, so all channels keep the same points.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            if (IsStatsActive && IsFirstSample)
            {
                foreach (LineModel lineModel in LineModels)
                {
                    lineModel.scopeStatsCalculator = new ScopeStatsCalculator();
                }
                IsFirstSample = false;
            }

            int count = ScopeCollection.Count;
            if (count == 0)
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                if (!ScopeCollection.TryDequeue(out List<byte> data))
                {
                    break;
                }

                double[] values;
                try
                {
                    values = CalculateValues(data);
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException || ex is FormatException)
                {
                    // The dropped frame keeps its stamp: the next one is still at its own time.
                    sampleCounter++;
                    continue;
                }

                for (int k = 0; k < values.Length; k++)
                {
                    Lines[k].Points.Add(new DataPoint(sampleCounter, values[k]));
                    if (Lines[k].Points.Count > MaxAmountOfPoints)
                    {
                        Lines[k].Points.RemoveAt(0);
                    }
                    if (IsStatsActive && !double.IsNaN(values[k]) && !double.IsInfinity(values[k]))
                    {
                        LineModels[k].scopeStatsCalculator.AddNumber((int)Math.Round(values[k]));
                    }
                }
                sampleCounter++;
            }

            if (IsScopeActive)
            {
                ScopePlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// One value per channel from one frame (NaN, a gap, for a channel without Index); raw
        /// values are kept for "prevvalue" only once the whole frame has decoded.
        /// </summary>
        private double[] CalculateValues(List<byte> data)
        {
            double[] values = new double[LineModels.Count];
            double[] rawValues = new double[LineModels.Count];
            for (int k = 0; k < LineModels.Count; k++)
            {
                LineModel lineModel = LineModels[k];
                if (lineModel.StreamingIndex == null)
                {
                    values[k] = double.NaN;
                    continue;
                }
                rawValues[k] = CommonFunctions.CalculateValueFromBytes(data, lineModel.StreamingIndex, lineModel.IsSigned, lineModel.Endianness);
                values[k] = lineModel.IsMathDefined ? CalculateMath(lineModel, data, rawValues[k], prevValues[k]) : rawValues[k];
            }
            for (int k = 0; k < rawValues.Length; k++)
            {
                prevValues[k] = rawValues[k];
            }
            return values;
        }

        private double CalculateMath(LineModel lineModel, List<byte> data, double value, double prevValue)
        {
            lineModel.MathExpression.setArgumentValue("value", value);
            if (lineModel.IsPrevValueUsedInMath)
            {
                lineModel.MathExpression.setArgumentValue("prevvalue", prevValue);
            }
            MathArguments.SetFromSample(lineModel.MathExpression.setArgumentValue, lineModel.MathArguments, lineModel.SignedArguments, data, lineModel.Endianness);
            return Math.Round(lineModel.MathExpression.calculate(), lineModel.DecimalPlaces);
        }

        /// <summary>
        /// Fills every channel's statistics from the samples gathered since the run started.
        /// The calculator caches Min/Max, Mean/StdDev and the point count, so the order matters.
        /// </summary>
        private void Dt_stats_Tick(object sender, EventArgs e)
        {
            foreach (LineModel lineModel in LineModels)
            {
                ScopeStatsCalculator calculator = lineModel.scopeStatsCalculator;
                if (calculator.sortedNumbers.Count == 0)
                {
                    continue;
                }
                calculator.SortNumbers();
                lineModel.AmountOfPoints = calculator.GetAmountOfPoints().ToString();
                lineModel.Minimum = calculator.GetMin().ToString();
                lineModel.Maximum = calculator.GetMax().ToString();
                lineModel.Range = calculator.GetRange().ToString();
                lineModel.Mean = Math.Round(calculator.GetMean(), 2).ToString();
                lineModel.StandardDeviation = Math.Round(calculator.GetStandardDeviation(), 2).ToString();
                lineModel.Variance = calculator.GetVariance().ToString();
                lineModel.Skewness = calculator.GetSkewness().ToString();
                lineModel.Median = calculator.GetMedian().ToString();
                lineModel.Mode = calculator.GetMode();
                lineModel.Percentile_10 = calculator.GetPercentile(10).ToString();
                lineModel.Percentile_25 = calculator.GetPercentile(25).ToString();
                lineModel.Percentile_75 = calculator.GetPercentile(75).ToString();
                lineModel.Percentile_90 = calculator.GetPercentile(90).ToString();
                lineModel.IQR = calculator.GetIQR().ToString();
                lineModel.AmountOfOutliers = calculator.CountOutliers().ToString();
            }
        }

        /// <summary>
        /// Writes each channel's IsCHsEnabled into its node's IsEnabled attribute and saves the
        /// chip XML when one changed, so the next start shows the same channels. A channel with
        /// no attribute counts as enabled.
        /// </summary>
        public void UpdateEnabledCHsInXML()
        {
            bool isChanged = false;
            int i = 0;
            foreach (XmlNode channelNode in ScopeNode.ChildNodes)
            {
                if (i >= IsCHsEnabled.Count)
                {
                    break;
                }
                if (channelNode is XmlElement channel)
                {
                    string current = channel.HasAttribute("IsEnabled") ? channel.GetAttribute("IsEnabled").ToLower() : "true";
                    string wanted = IsCHsEnabled[i] ? "true" : "false";
                    if ((current == "false") != (wanted == "false"))
                    {
                        channel.SetAttribute("IsEnabled", wanted);
                        isChanged = true;
                    }
                }
                i++;
            }

            if (isChanged && !string.IsNullOrEmpty(ICModel.CurrentIC.FileName))
            {
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
            }
        }

        /// <summary>
        /// Opens the capture dialog over the samples held now; the dialog writes the CSV/TXT.
        /// </summary>
        public void SaveScopeCapture()
        {
            if (Lines.Count == 0 || Lines[0].Points.Count == 0)
            {
                System.Windows.MessageBox.Show("The scope holds no samples to save.", "Save Capture", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            int first = (int)Lines[0].Points.First().X;
            int last = (int)Lines[0].Points.Last().X;

            ScopeCaptureInput captureInput = new ScopeCaptureInput() { DataContext = this, Owner = System.Windows.Application.Current?.MainWindow };
            captureInput.AvailableRangeText.Text = "Available samples: " + first + " to " + last;
            captureInput.MinimumSlider.Minimum = first;
            captureInput.MinimumSlider.Maximum = last;
            captureInput.MaximumSlider.Minimum = first;
            captureInput.MaximumSlider.Maximum = last;
            captureInput.MinimumSlider.Value = first;
            captureInput.MaximumSlider.Value = last;
            captureInput.ShowDialog();
        }

        /// <summary>
        /// X labels show the sample time where CTManager stored one, else the sample number.
        /// </summary>
        private string FormatTimeLabel(double x)
        {
            lock (TimestampConverter.seriesTimeMaps)
            {
                if (x >= 0 && x <= int.MaxValue && TimestampConverter.seriesTimeMaps.ContainsKey(Convert.ToInt32(Math.Round(x))))
                {
                    return (string)timestampConverter.Convert(x, typeof(string), null, CultureInfo.CurrentCulture);
                }
            }
            return Math.Round(x).ToString(CultureInfo.CurrentCulture);
        }
    }
}
