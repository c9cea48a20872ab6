using CommonModule;
using CommonModule.XMLErrorMessages;
using EventsModule;
using org.mariuszgromada.math.mxparser;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Xml;

namespace BarModule
{
    /// <summary>
    /// One bar chart, read from /IC/Modules/Bar (or Bar_N for model N): each SeriesI child is a
    /// series (Label, ColorRGB, HandleAsDelta), each BarJ child of a series is one bar (Label,
    /// StreamingIndex, SignedValue, Endian, DifferenceBetween, EnableBit/DisableBit, a Math
    /// child). CTManager enqueues this model's streamed bytes in BarCollection while IsBarActive
    /// and calls StartBar when streaming starts; TreeSettings switches bars on and off through
    /// BarItemsActive. A BarEvents node (BarEvents_N for Bar_N) colours bars while the Events
    /// module shows the events of their bits lit.
    /// </summary>
    public class BarModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Position in BarModule1.barModels, which is also the N of Bar_N and BarRegion_N.
        /// </summary>
        public int bar_id;

        public XmlNode BarNode;

        public int AmountOfSeries { get; set; }

        public List<BarSeriesModel> BarSeriesModels = new List<BarSeriesModel>();

        /// <summary>
        /// One entry per bar, series by series (Series0's bars first), the order in which
        /// TreeSettingsModel.CheckBarEnableBits walks them. An inactive bar is drawn as 0.
        /// </summary>
        public List<bool> BarItemsActive = new List<bool>();

        /// <summary>
        /// The last value of each bar, in the order of BarItemsActive.
        /// </summary>
        public List<double> BarValues = new List<double>();

        /// <summary>
        /// Set while the chart can be seen; CTManager only queues frames for an active bar.
        /// </summary>
        public bool IsBarActive { get; set; }

        public ConcurrentQueue<List<byte>> BarCollection = new ConcurrentQueue<List<byte>>();

        public DispatcherTimer dt_BarValues = new DispatcherTimer();
        /// <summary>
        /// Colours the series whose bars carry more than one event.
        /// </summary>
        public DispatcherTimer dt2_BarEventsMultiple = new DispatcherTimer();
        /// <summary>
        /// Colours the series whose bars carry at most one event each.
        /// </summary>
        public DispatcherTimer dt3_BarEventsSingle = new DispatcherTimer();

        public PlotModel BarPlotModel { get; private set; } = new PlotModel();
        public CategoryAxis xaxis = new CategoryAxis { Position = AxisPosition.Bottom, IsZoomEnabled = false, IsPanEnabled = false };
        public LinearAxis yaxis = new LinearAxis { Position = AxisPosition.Left, Maximum = 1000, IsZoomEnabled = false, IsPanEnabled = false, MajorGridlineStyle = LineStyle.Solid };
        public List<ColumnSeries> BarSeries = new List<ColumnSeries>();

        private int _yaxismax = 1000;
        public int YAxisMax
        {
            get { return _yaxismax; }
            set
            {
                _yaxismax = value;
                OnPropertyChanged(nameof(YAxisMax));
            }
        }

        /// <summary>
        /// One entry per event bit of the BarEvents node: the bit in the Events module's frame,
        /// the bar it colours (child positions under the Bar node) and the colour.
        /// </summary>
        public List<(int EventByte, int EventBit, int Series, int Bar, OxyColor Color)> BarEvents = new List<(int, int, int, int, OxyColor)>();

        /// <summary>
        /// Position in EventsModule1.EventsModels of the Events module whose bits BarEvents name
        /// (-1 when it is not defined).
        /// </summary>
        public int EventsModelIndex;

        public BarModel()
        {
            BarPlotModel.Axes.Add(xaxis);
            BarPlotModel.Axes.Add(yaxis);
            dt_BarValues.Tick += (sender, e) => UpdateBarValues();
            dt2_BarEventsMultiple.Tick += (sender, e) => UpdateBarEvents(false);
            dt3_BarEventsSingle.Tick += (sender, e) => UpdateBarEvents(true);
        }

        /// <summary>
        /// Finds this model's Bar node (the plain "Bar" first, as TreeSettings does), reports what
        /// is wrong in it to the validation log, and builds the series and the chart.
        /// </summary>
        public void SetupBarModel()
        {
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            XmlNode barNode = modules.SelectSingleNode("Bar") ?? modules.SelectSingleNode("Bar_" + bar_id.ToString());
            if (barNode == null)
            {
                XMLValidator.AddMessage("ERROR", "Bar", "", "Bar_" + bar_id.ToString(), "A bar view is docked, but its node is not defined under 'Modules'.");
                return;
            }
            XmlNode barEventsNode = modules.SelectSingleNode("BarEvents" + barNode.Name.Substring(3));

            ValidateBarNode(barNode, barEventsNode);
            ReadBarNode(barNode, barEventsNode);
        }

        private void ValidateBarNode(XmlNode barNode, XmlNode barEventsNode)
        {
            string amountOfBytes = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + barNode.Name)?.Attributes["AmountOfBytes"]?.Value;
            if (amountOfBytes == null)
            {
                XMLValidator.AddMessage("ERROR", barNode.Name, "'" + barNode.Name + "' is defined under 'Modules', but not under 'Streaming'.");
            }
            foreach (XmlNode seriesNode in barNode.ChildNodes)
            {
                foreach (XmlNode singleBarNode in seriesNode.ChildNodes)
                {
                    string nodeName = seriesNode.Name + "/" + singleBarNode.Name;
                    XMLValidator.IsBarEnableDisableBitsValid(barNode.Name, singleBarNode);
                    // The index checks, also those of the math arguments, read the Streaming node.
                    if (amountOfBytes == null)
                    {
                        continue;
                    }
                    if (singleBarNode.SelectSingleNode("Math") != null)
                    {
                        XMLValidator.IsMathNodeValid(barNode.Name, singleBarNode.SelectSingleNode("Math"));
                    }
                    if (seriesNode.Attributes["HandleAsDelta"]?.Value.ToLower() == "true")
                    {
                        if (singleBarNode.Attributes["DifferenceBetween"] == null || singleBarNode.Attributes["DifferenceBetween"].Value.Split(',').Length != 2)
                        {
                            XMLValidator.AddMessage("ERROR", barNode.Name, "", nodeName, "'DifferenceBetween' must hold two streaming indices, e.g. '2-3,0-1', in a series handled as delta.");
                            continue;
                        }
                        foreach (string index in singleBarNode.Attributes["DifferenceBetween"].Value.Split(','))
                        {
                            XMLValidator.IsStreamingIndexValid(amountOfBytes, index.Trim(), nodeName, barNode.Name, "DifferenceBetween");
                        }
                    }
                    else if (singleBarNode.Attributes["StreamingIndex"] == null)
                    {
                        XMLValidator.AddMessage("ERROR", barNode.Name, "", nodeName, "'StreamingIndex' attribute undefined.");
                    }
                    else
                    {
                        XMLValidator.IsStreamingIndexValid(amountOfBytes, singleBarNode.Attributes["StreamingIndex"].Value, nodeName, barNode.Name, "StreamingIndex");
                    }
                }
            }
            if (barEventsNode != null)
            {
                XMLValidator.IsBarEventsValid(barEventsNode);
            }
        }

        /// <summary>
        /// Builds the series, bars, math and bar events from the nodes. Entries the validation
        /// reported as broken are skipped, and a BarEvents entry without ColorRGB is blue.
        /// </summary>
        public void ReadBarNode(XmlNode barNode, XmlNode barEventsNode)
        {
            BarNode = barNode;
            BarSeriesModels.Clear();
            BarItemsActive.Clear();
            BarValues.Clear();
            BarSeries.Clear();
            BarPlotModel.Series.Clear();
            xaxis.Labels.Clear();

            while (barNode.SelectSingleNode("Series" + BarSeriesModels.Count.ToString()) != null)
            {
                XmlNode seriesNode = barNode.SelectSingleNode("Series" + BarSeriesModels.Count.ToString());
                BarSeriesModel series = new BarSeriesModel
                {
                    HandleAsDelta = seriesNode.Attributes["HandleAsDelta"]?.Value.ToLower() == "true"
                };
                ColumnSeries columnSeries = new ColumnSeries
                {
                    Title = seriesNode.Attributes["Label"]?.Value ?? seriesNode.Name,
                    LabelFormatString = "{0}"
                };
                if (seriesNode.Attributes["ColorRGB"] != null)
                {
                    columnSeries.FillColor = CommonFunctions.GetOXYColorFromRGB(seriesNode.Attributes["ColorRGB"].Value);
                }

                foreach (XmlNode singleBarNode in seriesNode.ChildNodes)
                {
                    SingleBarModel bar = new SingleBarModel
                    {
                        StreamingIndex = singleBarNode.Attributes["StreamingIndex"]?.Value,
                        DifferenceBetween = singleBarNode.Attributes["DifferenceBetween"]?.Value,
                        SignedValue = singleBarNode.Attributes["SignedValue"]?.Value ?? "false",
                        Endianness = singleBarNode.Attributes["Endian"]?.Value ?? "little"
                    };
                    if (singleBarNode.SelectSingleNode("Math")?.Attributes["Expression"] != null)
                    {
                        ReadMathNode(bar, singleBarNode.SelectSingleNode("Math"));
                    }
                    series.SingleBarModels.Add(bar);

                    int categoryIndex = series.SingleBarModels.Count - 1;
                    if (xaxis.Labels.Count == categoryIndex)
                    {
                        xaxis.Labels.Add(singleBarNode.Attributes["Label"]?.Value ?? singleBarNode.Name);
                    }
                    columnSeries.Items.Add(new ColumnItem(0, categoryIndex));
                    BarItemsActive.Add(true);
                    BarValues.Add(0);
                }

                BarSeriesModels.Add(series);
                BarSeries.Add(columnSeries);
                BarPlotModel.Series.Add(columnSeries);
            }
            AmountOfSeries = BarSeriesModels.Count;

            BarEvents.Clear();
            if (barEventsNode != null)
            {
                ReadBarEventsNode(barEventsNode);
            }
            BarPlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// The Math node of a bar, read as LoggingView reads a logging option's: "value" is the
        /// bar's streamed (or delta) value, "prevvalue" and "prevcalcvalue" the previous raw and
        /// calculated ones; an argument "name=i:range" is read from this bar's streamed bytes,
        /// "name=number" is fixed and any other "name=path" is a tree setting, read from
        /// SettingPathsForMath_Logging, which the tree keeps up to date.
        /// </summary>
        private void ReadMathNode(SingleBarModel bar, XmlNode mathNode)
        {
            string expression = mathNode.Attributes["Expression"].Value;
            bar.IsMathDefined = true;
            bar.MathExpression = new Expression(expression);
            bar.MathArguments = mathNode.Attributes["Arguments"]?.Value.Split(',').Select(x => x.Trim()).Where(x => x.Contains("=")).ToList() ?? new List<string>();
            bar.SignedArguments = mathNode.Attributes["SignedArguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
            bar.DecimalPlaces = int.TryParse(mathNode.Attributes["DecimalPlaces"]?.Value, out int decimalPlaces) ? decimalPlaces : 0;
            bar.MathExpression.addArguments(new Argument("value", 0));
            if (expression.Contains("prevvalue"))
            {
                bar.IsPrevValueUsedInMath = true;
                bar.MathExpression.addArguments(new Argument("prevvalue", 0));
            }
            if (expression.Contains("prevcalcvalue"))
            {
                bar.IsPrevCalcValueUsedInMath = true;
                bar.MathExpression.addArguments(new Argument("prevcalcvalue", 0));
            }
            foreach (string argument in bar.MathArguments)
            {
                string name = argument.Split('=')[0];
                string source = argument.Split('=')[1];
                if (argument.Contains("i:") || !double.TryParse(source, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                {
                    if (!argument.Contains("i:") && !ICModel.CurrentIC.SettingPathsForMath_Logging.ContainsKey(source))
                    {
                        ICModel.CurrentIC.SettingPathsForMath_Logging.Add(source, 0);
                    }
                    bar.MathExpression.addArguments(new Argument(name, 0));
                }
                else
                {
                    bar.MathExpression.addArguments(new Argument(name, number));
                }
            }
        }

        /// <summary>
        /// BarEvents holds event groups whose entries pair the "byte-bit" items of EventIndex with
        /// the "series-bar" items of BarIndex. The Events module is Events_ID for an EventsModuleID
        /// attribute, otherwise the one named like this node without "Bar" (BarEvents_1 reads
        /// Events_1), or the plain Events module when that one is not defined.
        /// </summary>
        private void ReadBarEventsNode(XmlNode barEventsNode)
        {
            string eventsName = barEventsNode.Attributes["EventsModuleID"] != null
                ? "Events_" + int.Parse(barEventsNode.Attributes["EventsModuleID"].Value).ToString()
                : barEventsNode.Name.Substring(3);
            if (barEventsNode.OwnerDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + eventsName) == null)
            {
                eventsName = "Events";
            }
            // EventsModule1.EventsModels follow the Events nodes of /IC/Modules, BarEvents not counted.
            EventsModelIndex = barEventsNode.ParentNode.ChildNodes.Cast<XmlNode>()
                .Where(node => node.Name.Contains("Events") && !node.Name.Contains("BarEvents"))
                .ToList().FindIndex(node => node.Name == eventsName);

            foreach (XmlNode eventGroup in barEventsNode.ChildNodes)
            {
                foreach (XmlNode barEvent in eventGroup.ChildNodes)
                {
                    if (barEvent.Attributes?["EventIndex"] == null || barEvent.Attributes["BarIndex"] == null)
                    {
                        continue;
                    }
                    OxyColor color = barEvent.Attributes["ColorRGB"] != null ? CommonFunctions.GetOXYColorFromRGB(barEvent.Attributes["ColorRGB"].Value) : OxyColors.Blue;
                    string[] eventIndices = barEvent.Attributes["EventIndex"].Value.Split(',');
                    string[] barIndices = barEvent.Attributes["BarIndex"].Value.Split(',');
                    for (int i = 0; i < Math.Min(eventIndices.Length, barIndices.Length); i++)
                    {
                        string[] barParts = barIndices[i].Split('-');
                        string[] eventParts = eventIndices[i].Split('-');
                        if (barParts.Length < 2 || eventParts.Length < 2 ||
                            !int.TryParse(barParts[0], out int series) || !int.TryParse(barParts[1], out int bar) ||
                            !int.TryParse(eventParts[0], out int eventByte) || !int.TryParse(eventParts[1], out int eventBit))
                        {
                            continue;
                        }
                        if (series < BarSeriesModels.Count && bar < BarSeriesModels[series].SingleBarModels.Count)
                        {
                            BarEvents.Add((eventByte, eventBit, series, bar, color));
                        }
                    }
                }
            }

            for (int s = 0; s < BarSeriesModels.Count; s++)
            {
                var eventsOnSeries = BarEvents.Where(barEvent => barEvent.Series == s).ToList();
                BarSeriesModels[s].EventsOnSeries = eventsOnSeries.Count;
                BarSeriesModels[s].IsSingleEventOnBar = eventsOnSeries.GroupBy(barEvent => barEvent.Bar).All(group => group.Count() == 1);
            }
        }

        /// <summary>
        /// Starts drawing the queued frames every BarRefreshRate ms, and the bar events every
        /// EventsRefreshRate ms when there are any.
        /// </summary>
        public void StartBar()
        {
            dt_BarValues.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.BarRefreshRate);
            dt_BarValues.Start();

            dt2_BarEventsMultiple.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            dt3_BarEventsSingle.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            if (BarSeriesModels.Any(series => series.EventsOnSeries > 0 && !series.IsSingleEventOnBar))
            {
                dt2_BarEventsMultiple.Start();
            }
            if (BarSeriesModels.Any(series => series.EventsOnSeries > 0 && series.IsSingleEventOnBar))
            {
                dt3_BarEventsSingle.Start();
            }
        }

        /// <summary>
        /// Takes every queued frame in order, so that prevvalue and prevcalcvalue follow each
        /// sample, and draws the values of the last one.
        /// </summary>
        public void UpdateBarValues()
        {
            int count = BarCollection.Count;
            bool isUpdated = false;
            for (int i = 0; i < count; i++)
            {
                if (BarCollection.TryDequeue(out List<byte> frame))
                {
                    CalculateBarValues(frame);
                    isUpdated = true;
                }
            }
            if (!isUpdated)
            {
                return;
            }

            int item = 0;
            for (int s = 0; s < BarSeriesModels.Count; s++)
            {
                for (int b = 0; b < BarSeriesModels[s].SingleBarModels.Count; b++)
                {
                    BarSeries[s].Items[b].Value = BarItemsActive[item] ? BarValues[item] : 0;
                    item++;
                }
            }
            BarPlotModel.InvalidatePlot(true);
        }

        private void CalculateBarValues(List<byte> frame)
        {
            int item = 0;
            foreach (BarSeriesModel series in BarSeriesModels)
            {
                foreach (SingleBarModel bar in series.SingleBarModels)
                {
                    BarValues[item] = CalculateBarValue(frame, series, bar);
                    item++;
                }
            }
        }

        /// <summary>
        /// A bar's value from one frame of this model's streamed bytes: the bytes at
        /// StreamingIndex, or in a series handled as delta the value at the first index of
        /// DifferenceBetween minus the value at the second, then put through the Math
        /// expression when there is one, rounded to DecimalPlaces.
        /// </summary>
        public double CalculateBarValue(List<byte> frame, BarSeriesModel series, SingleBarModel bar)
        {
            double value;
            if (series.HandleAsDelta)
            {
                string[] indices = bar.DifferenceBetween.Split(',');
                value = CommonFunctions.CalculateValueFromBytes(frame, indices[0].Trim(), bar.SignedValue, bar.Endianness)
                      - CommonFunctions.CalculateValueFromBytes(frame, indices[1].Trim(), bar.SignedValue, bar.Endianness);
            }
            else
            {
                value = CommonFunctions.CalculateValueFromBytes(frame, bar.StreamingIndex, bar.SignedValue, bar.Endianness);
            }

            double result = value;
            if (bar.IsMathDefined)
            {
                bar.MathExpression.setArgumentValue("value", value);
                if (bar.IsPrevValueUsedInMath)
                {
                    bar.MathExpression.setArgumentValue("prevvalue", bar.PrevValue);
                }
                if (bar.IsPrevCalcValueUsedInMath)
                {
                    bar.MathExpression.setArgumentValue("prevcalcvalue", bar.PrevCalcValue);
                }
                MathArguments.SetFromSample(bar.MathExpression.setArgumentValue, bar.MathArguments, bar.SignedArguments, frame, bar.Endianness);
                result = Math.Round(bar.MathExpression.calculate(), bar.DecimalPlaces);
                bar.PrevCalcValue = result;
            }
            bar.PrevValue = value;
            return result;
        }

        /// <summary>
        /// Gives each bar of the chosen series (single: at most one event per bar; multiple: more)
        /// the colour of its event that the Events module shows lit; of several lit events the one
        /// defined last wins. A bar with no lit event keeps its series colour.
        /// </summary>
        public void UpdateBarEvents(bool singleEventSeries)
        {
            if (EventsModelIndex >= 0 && EventsModelIndex < EventsModule1.EventsModels.Count)
            {
                ColourBarEvents(EventsModule1.EventsModels[EventsModelIndex], singleEventSeries);
            }
        }

        public void ColourBarEvents(EventsModel eventsModel, bool singleEventSeries)
        {
            for (int s = 0; s < BarSeriesModels.Count; s++)
            {
                if (BarSeriesModels[s].EventsOnSeries == 0 || BarSeriesModels[s].IsSingleEventOnBar != singleEventSeries)
                {
                    continue;
                }
                foreach (ColumnItem item in BarSeries[s].Items)
                {
                    item.Color = OxyColors.Automatic;
                }
                foreach (var barEvent in BarEvents.Where(barEvent => barEvent.Series == s))
                {
                    if (IsEventBitLit(eventsModel, barEvent.EventByte, barEvent.EventBit))
                    {
                        BarSeries[s].Items[barEvent.Bar].Color = barEvent.Color;
                    }
                }
            }
            BarPlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Whether a lit event of the Events module holds that bit of its bytes. An event reads
        /// its StreamingIndex bytes as one little-endian value and BitIndex bits of it, as
        /// CommonFunctions.CalculateValueFromByte does; its Value is the last value that was not 0.
        /// </summary>
        private static bool IsEventBitLit(EventsModel eventsModel, int eventByte, int eventBit)
        {
            foreach (SingleEventModel singleEvent in eventsModel.EventGroups.SelectMany(group => group.Events))
            {
                if (!singleEvent.IsActive)
                {
                    continue;
                }
                int[] bytes = singleEvent.StreamingIndex.Split('-').Select(int.Parse).ToArray();
                int[] bits = singleEvent.BitIndex.Split('-').Select(int.Parse).ToArray();
                int position = 8 * (eventByte - bytes[0]) + eventBit;
                if (eventByte >= bytes[0] && eventByte <= bytes[bytes.Length - 1] && position >= bits[0] && position <= bits[bits.Length - 1]
                    && ((singleEvent.Value >> (position - bits[0])) & 1) == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the top of the value axis, from the view's slider.
        /// </summary>
        public void UpdateYAxisMax(int max)
        {
            YAxisMax = max;
            yaxis.Maximum = max;
            BarPlotModel.InvalidatePlot(true);
        }
    }
}
