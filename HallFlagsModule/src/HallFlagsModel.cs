/*
 * Turns byte frames queued in HallFlagsQueue into two horizontal bar charts, one for the N side
 * and one for the S side, plus two text values and two brushes for data binding. The constructor
 * reads the /IC/Modules/HallFlags node of the current IC document for the axis maximum, colors,
 * byte and bit positions and byte order, and builds the plot models only when that node exists.
 * StartHallFlags runs Dt_Tick on a DispatcherTimer. Each tick drains the queue, decodes only the
 * newest frame with CalculateValue, and uses flag bits or a comparison of two channels to pick
 * which side's bar gets the value and what color it takes. ClearBar stops the timer and zeroes all
 * six bar items.
 */
using CommonModule;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace HallFlagsModule
{
    /// <summary>
    /// Only the two text values and the two brushes raise PropertyChanged. BarItem values and
    /// colors change without notice and become visible only after InvalidatePlot(true) on the
    /// matching plot model.
    /// </summary>
    public class HallFlagsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance built when the type is initialized. Its constructor reads
        /// ICModel.CurrentIC.ICDocument, so that document must already be available before this
        /// class is first used.
        /// </summary>
        public static HallFlagsModel hallFlagsModel = new HallFlagsModel();
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _halloutputvalue;
        /// <summary>
        /// The setter raises PropertyChanged even when the text is unchanged, so bound text
        /// refreshes on every tick that decodes a frame.
        /// </summary>
        public string HallOutputValue
        {
            get { return _halloutputvalue; }
            set { _halloutputvalue = value; OnPropertyChanged("HallOutputValue"); }
        }

        private string _hallrefvalue;
        public string HallRefValue
        {
            get { return _hallrefvalue; }
            set { _hallrefvalue = value; OnPropertyChanged("HallRefValue"); }
        }

        private System.Windows.Media.Brush _ncolor;

        /// <summary>
        /// Dt_Tick sets the brush of the side not showing the value to black. The active side gets
        /// the touch, prox or base brush, matching the color of its bar.
        /// </summary>
        public System.Windows.Media.Brush NColor
        {
            get { return _ncolor; }
            set { _ncolor = value; OnPropertyChanged("NColor"); }
        }
        private System.Windows.Media.Brush _scolor;
        public System.Windows.Media.Brush SColor
        {
            get { return _scolor; }
            set { _scolor = value; OnPropertyChanged("SColor"); }
        }
        /// <summary>
        /// Both plot models stay null unless the HallFlags node exists. The same holds for the
        /// series, items and index strings.
        /// </summary>
        public PlotModel HallNPlotModel { get; private set; }
        public PlotModel HallSPlotModel { get; private set; }
        /// <summary>
        /// Each chart has a light gray base series and a colored value series. Both are stacked,
        /// and their items share category 1.
        /// </summary>
        public BarSeries HallFlagsNSeries { get; set; }
        public BarSeries HallFlagsNBaseSeries { get; set; }
        public BarSeries HallFlagsSSeries { get; set; }
        public BarSeries HallFlagsSBaseSeries { get; set; }
        /// <summary>
        /// Each color is held twice from the same RGB triple: once as an OxyColor for the bars and
        /// once as a WPF brush for the NColor and SColor bindings.
        /// </summary>
        public OxyColor ProxColor { get; set; }
        public OxyColor TouchColor { get; set; }
        public OxyColor Color { get; set; }
        public System.Windows.Media.Brush Brush_ProxColor { get; set; }
        public System.Windows.Media.Brush Brush_TouchColor { get; set; }
        public System.Windows.Media.Brush Brush_Color { get; set; }

        /// <summary>
        /// Items at CategoryIndex 1 carry the live value and its gray base. The ref items sit at
        /// CategoryIndex 0 and are only drawn when DisplayRef is true.
        /// </summary>
        public BarItem HallFlagsNItem { get; set; }
        public BarItem HallFlagsNRefItem { get; set; }
        public BarItem HallFlagsSItem { get; set; }
        public BarItem HallFlagsSBaseItem { get; set; }
        public BarItem HallFlagsNBaseItem { get; set; }
        public BarItem HallFlagsSRefItem { get; set; }
        public Axis xaxis_N;
        public Axis yaxis_N;
        public Axis xaxis_S;
        public Axis yaxis_S;

        public HallFlagsModel()
        {
            // The queue is created before the node lookup, so it exists even when the HallFlags
            // node is missing.
            HallFlagsQueue = new ConcurrentQueue<List<byte>>();
            // The backing fields are assigned directly, so no PropertyChanged fires during
            // construction. The tab characters separate the label from the number.
            _halloutputvalue = "Hall Output:	0";
            _hallrefvalue = "Hall Ref:		0";
            // StartPosition 1 and EndPosition 0 reverse this axis, so N bars grow in the opposite
            // direction to the S bars, whose axis keeps the default direction. Minimum and
            // AbsoluteMinimum of 0 keep zooming and panning from going below zero.
            xaxis_N = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                MajorGridlineStyle = OxyPlot.LineStyle.None,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = OxyPlot.LineStyle.None,
                StartPosition = 1,
                EndPosition = 0,
                Maximum = 10,
                Minimum = 0,
                AbsoluteMinimum = 0,
            };
            // Hidden category axes with zoom and pan turned off, so only the value axes respond to
            // the mouse.
            yaxis_N = new CategoryAxis()
            {
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                PositionAtZeroCrossing = true,
                IsPanEnabled = false,
                IsAxisVisible = false
            };

            xaxis_S = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                Minimum = 0,
                AbsoluteMinimum = 0,
                Maximum = 10,
                MajorGridlineStyle = OxyPlot.LineStyle.None,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = OxyPlot.LineStyle.None,
            };
            yaxis_S = new CategoryAxis()
            {
                Position = AxisPosition.Right,
                IsZoomEnabled = false,
                PositionAtZeroCrossing = true,
                IsPanEnabled = false,
                IsAxisVisible = false
            };
            // A DispatcherTimer raises Tick on the dispatcher of the thread that creates it, which
            // here is the thread running this constructor.
            dt = new DispatcherTimer();
            dt2 = new DispatcherTimer();
            // This is an absolute XPath, and the lookup returns null when the node is absent.
            XmlNode Module = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/HallFlags");
            if (Module != null)
            {
                HallNPlotModel = new PlotModel();
                HallSPlotModel = new PlotModel();
                HallNPlotModel.Axes.Add(yaxis_N);
                HallSPlotModel.Axes.Add(yaxis_S);

                // A missing Maximum attribute or a non-integer value lands in the catch, and both
                // axes then top out at 10. For example, Maximum="4095" gives both axes a top of
                // 4095.
                try
                {
                    xaxis_S.Maximum = int.Parse((Module.Attributes["Maximum"].Value));
                    xaxis_N.Maximum = int.Parse((Module.Attributes["Maximum"].Value));
                }
                catch
                {
                    xaxis_N.Maximum = 10;
                    xaxis_S.Maximum = 10;
                }
                HallNPlotModel.Axes.Add(xaxis_N);
                HallSPlotModel.Axes.Add(xaxis_S);

                // Each color attribute must be an "r,g,b" string. There is no fallback here: a
                // missing attribute throws NullReferenceException, and fewer than three parts
                // throw IndexOutOfRangeException. The cast to byte keeps only the low 8 bits, so
                // 300 becomes 44.
                byte R = (byte)int.Parse((Module.Attributes["ColorRGB"].Value).Split(',')[0]);
                byte G = (byte)int.Parse((Module.Attributes["ColorRGB"].Value).Split(',')[1]);
                byte B = (byte)int.Parse((Module.Attributes["ColorRGB"].Value).Split(',')[2]);
                byte R2 = (byte)int.Parse((Module.Attributes["ProxRGB"].Value).Split(',')[0]);
                byte G2 = (byte)int.Parse((Module.Attributes["ProxRGB"].Value).Split(',')[1]);
                byte B2 = (byte)int.Parse((Module.Attributes["ProxRGB"].Value).Split(',')[2]);
                byte R3 = (byte)int.Parse((Module.Attributes["TouchRGB"].Value).Split(',')[0]);
                byte G3 = (byte)int.Parse((Module.Attributes["TouchRGB"].Value).Split(',')[1]);
                byte B3 = (byte)int.Parse((Module.Attributes["TouchRGB"].Value).Split(',')[2]);

                // The base items are light gray. The live items and ref items start in the base
                // color, and Dt_Tick recolors them on each decoded frame.
                HallFlagsNBaseItem = new BarItem { Color = OxyColors.LightGray, CategoryIndex = 1 };
                HallFlagsSBaseItem = new BarItem { Color = OxyColors.LightGray, CategoryIndex = 1 };
                HallFlagsNItem = new BarItem { Color = OxyColor.FromRgb(R, G, B), CategoryIndex = 1 };
                HallFlagsSItem = new BarItem { Color = OxyColor.FromRgb(R, G, B), CategoryIndex = 1 };
                HallFlagsNRefItem = new BarItem { Color = OxyColor.FromRgb(R, G, B), CategoryIndex = 0 };
                HallFlagsSRefItem = new BarItem { Color = OxyColor.FromRgb(R, G, B), CategoryIndex = 0 };

                Color = OxyColor.FromRgb(R, G, B);
                Brush_Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(R, G, B));
                TouchColor = OxyColor.FromRgb(R3, G3, B3);
                Brush_TouchColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(R3, G3, B3));
                ProxColor = OxyColor.FromRgb(R2, G2, B2);
                Brush_ProxColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(R2, G2, B2));
                HallFlagsNSeries = new BarSeries() { IsStacked = true };
                HallFlagsSSeries = new BarSeries() { IsStacked = true };
                HallFlagsNBaseSeries = new BarSeries() { IsStacked = true };
                HallFlagsSBaseSeries = new BarSeries() { IsStacked = true };

                // The comparison ignores case. A missing DisplayRef yields null, which is not
                // "true", so the ref items never join a series. Their values are still set each
                // tick but are not drawn.
                if (Module.Attributes["DisplayRef"]?.Value.ToLower() == "true")
                {
                    HallFlagsNSeries.Items.Add(HallFlagsNRefItem);
                    HallFlagsSSeries.Items.Add(HallFlagsSRefItem);
                }

                // In each model the gray base series is added before the value series.
                HallFlagsNBaseSeries.Items.Add(HallFlagsNBaseItem);
                HallFlagsSBaseSeries.Items.Add(HallFlagsSBaseItem);
                HallFlagsNSeries.Items.Add(HallFlagsNItem);
                HallFlagsSSeries.Items.Add(HallFlagsSItem);
                HallSPlotModel.Series.Add(HallFlagsSBaseSeries);
                HallSPlotModel.Series.Add(HallFlagsSSeries);
                HallNPlotModel.Series.Add(HallFlagsNBaseSeries);
                HallNPlotModel.Series.Add(HallFlagsNSeries);
                // Defaults are unsigned, little endian and "0-0" for the optional indexes.
                // HallStreamingIndex has no default, so a missing attribute throws here. Streaming
                // indexes are "start-end" byte ranges. Bit indexes are "byte-bit" pairs.
                IsSignedValue = Module.Attributes["SignedValue"]?.Value.ToLower() ?? "false";
                HallStreamingIndex = Module.Attributes["HallStreamingIndex"].Value.ToLower();
                HallRefStreamingIndex = Module.Attributes["HallRefStreamingIndex"]?.Value.ToLower() ?? "0-0";
                HallCH4StreamingIndex = Module.Attributes["HallCH4StreamingIndex"]?.Value.ToLower() ?? "0-0";
                HallCH5StreamingIndex = Module.Attributes["HallCH5StreamingIndex"]?.Value.ToLower() ?? "0-0";
                HallNSBitIndex = Module.Attributes["HallNSBitIndex"]?.Value.ToLower() ?? "0-0";
                HallProxBitIndex = Module.Attributes["HallProxBitIndex"]?.Value.ToLower() ?? "0-0";
                HallTouchBitIndex = Module.Attributes["HallTouchBitIndex"]?.Value.ToLower() ?? "0-0";
                Endian = Module.Attributes["Endian"]?.Value.ToLower() ?? "little";
            }
        }
        public string IsSignedValue { get; set; }
        public string HallStreamingIndex { get; set; }
        public string HallNSBitIndex { get; set; }
        public string HallProxBitIndex { get; set; }
        public string HallTouchBitIndex { get; set; }
        public string HallRefStreamingIndex { get; set; }
        public string TriggerStreamingIndex { get; set; }

        public string HallCH4StreamingIndex { get; set; }
        public string HallCH5StreamingIndex { get; set; }
        /// <summary>
        /// Decoded from every frame Dt_Tick handles. They are compared only in relative mode.
        /// </summary>
        public int HallCH4Value { get; set; }
        public int HallCH5Value { get; set; }

        /// <summary>
        /// CalculateValue recognizes "little" and "big". Any other value makes it return 0.
        /// </summary>
        public string Endian { get; set; }
        /// <summary>
        /// Frames are decoded every 30 ms on the UI thread.
        /// </summary>
        public void StartHallFlags()
        {
            // One handler however often Start is pressed.
            dt.Tick -= Dt_Tick;
            dt.Tick += new EventHandler(Dt_Tick);
            dt.Interval = new TimeSpan(0, 0, 0, 0, 30);
            dt.Start();
        }
        /// <summary>
        /// Each element is one frame, and the byte positions in the index strings address into that
        /// list. A ConcurrentQueue allows frames to be enqueued from another thread while the timer
        /// dequeues on its own.
        /// </summary>
        public ConcurrentQueue<List<byte>> HallFlagsQueue;
        DispatcherTimer dt;
        DispatcherTimer dt2;
        private void Dt2_Tick(object sender, EventArgs e)
        {
            int numitems = HallFlagsQueue.Count;
            if (numitems != 0)
            {
                for (int i = 0; i < numitems; i++)
                {
                    List<byte> data = new List<byte>();
                    if (HallFlagsQueue.TryDequeue(out data))
                    {
                        HallSPlotModel.InvalidatePlot(true);
                        HallNPlotModel.InvalidatePlot(true);
                    }
                }
            }
        }

        /// <summary>
        /// The timer stops first, so no later tick overwrites the zeros. Only the two live items
        /// turn black. The ref item colors and NColor and SColor keep their last values. This needs
        /// the HallFlags node to have existed, since the items are otherwise null. Frames left in
        /// the queue wait for the next StartHallFlags.
        /// </summary>
        public void ClearBar()
        {
            dt.Stop();
            HallFlagsNItem.Value = 0;
            HallFlagsSItem.Value = 0;
            HallFlagsNBaseItem.Value = 0;
            HallFlagsSBaseItem.Value = 0;
            HallFlagsNRefItem.Value = 0;
            HallFlagsSRefItem.Value = 0;
            HallFlagsSItem.Color = OxyColors.Black;
            HallFlagsNItem.Color = OxyColors.Black;
            HallNPlotModel.InvalidatePlot(true);
            HallSPlotModel.InvalidatePlot(true);
        }
        /// <summary>
        /// When on, the side is chosen by comparing HallCH4Value with HallCH5Value. When off, the
        /// HallNSBitIndex bit chooses it. IsSwapDirOn inverts the comparison.
        /// </summary>
        public bool IsRelativeModeOn { get; set; }
        public bool IsSwapDirOn { get; set; }
        /// <summary>
        /// Set by Dt_Tick in relative mode only. True sends the value to the S chart and false to
        /// the N chart.
        /// </summary>
        public bool S { get; set; }
        public void ClearHallFlags()
        {
        }

        /// <summary>
        /// Count is read once, so the loop ends even while frames keep arriving. Every frame up to
        /// that count is dequeued, but only the last one (i == numitems - 1) is decoded, and the
        /// older ones are dropped. Frames enqueued after the count was read stay for the next tick.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            int numitems = HallFlagsQueue.Count;
            if (numitems != 0)
            {
                for (int i = 0; i < numitems; i++)
                {
                    List<byte> data = new List<byte>();
                    // The inner if is the body of the TryDequeue check. If the final TryDequeue
                    // fails, nothing is decoded this tick, even though earlier frames were already
                    // removed.
                    if (HallFlagsQueue.TryDequeue(out data))
                        if (i == numitems - 1)
                        {
                            // HallRefValue is replaced with "OFF" further down when relative mode
                            // is off.
                            HallOutputValue = "Hall Output:	" + CalculateValue(data, HallStreamingIndex, IsSignedValue, Endian).ToString();
                            HallRefValue = "Hall Ref:		" + CalculateValue(data, HallRefStreamingIndex, IsSignedValue, Endian).ToString();
                            HallCH4Value = CalculateValue(data, HallCH4StreamingIndex, IsSignedValue, Endian);
                            HallCH5Value = CalculateValue(data, HallCH5StreamingIndex, IsSignedValue, Endian);


                            // Example: with CH4=120 and CH5=300, swap off gives S true (S chart)
                            // and swap on gives N. When the two values are equal, swap off picks N
                            // and swap on picks S.
                            if (IsRelativeModeOn)
                            {

                                if(!IsSwapDirOn)
                                {
                                    if (HallCH4Value < HallCH5Value)
                                    {
                                        S = true;
                                    }
                                    else
                                    {
                                        S = false;
                                    }
                                }
                                else
                                {
                                    if (HallCH4Value < HallCH5Value)
                                    {
                                        S = false;
                                    }
                                    else
                                    {
                                        S = true;
                                    }
                                }

                                if (S)
                                {
                                    
                                    // The live value moves to the S side and the N items are
                                    // cleared. For the gray base with ref 800 and value 300: a
                                    // clear NS bit gives base 500 (ref minus value), and a set bit
                                    // gives base 800. The N branch below subtracts on the opposite
                                    // bit state.
                                    HallFlagsSItem.Value = CalculateValue(data, HallStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsNItem.Value = 0;
                                    HallFlagsNBaseItem.Value = 0;
                                    HallFlagsSRefItem.Value = CalculateValue(data, HallRefStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsNRefItem.Value = 0;
                                    // "5-2" reads data[5] and passes bit number 2 to
                                    // CommonFunctions.IsBitSet. A byte index past the end of the
                                    // frame throws ArgumentOutOfRangeException.
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallNSBitIndex.Split('-')[0])], int.Parse(HallNSBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsSBaseItem.Value = HallFlagsSRefItem.Value;
                                    }
                                    else
                                    {
                                        HallFlagsSBaseItem.Value = HallFlagsSRefItem.Value - HallFlagsSItem.Value;
                                    }

                                    // Touch takes precedence over prox, and prox over the base
                                    // color. The chosen color goes to both the live item and the
                                    // ref item, and the matching brush goes to SColor.
                                    NColor = System.Windows.Media.Brushes.Black;
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallTouchBitIndex.Split('-')[0])], int.Parse(HallTouchBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsSItem.Color = TouchColor;
                                        HallFlagsSRefItem.Color = TouchColor;
                                        SColor = Brush_TouchColor;
                                    }
                                    else if (CommonFunctions.IsBitSet(data[int.Parse(HallProxBitIndex.Split('-')[0])], int.Parse(HallProxBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsSItem.Color = ProxColor;
                                        HallFlagsSRefItem.Color = ProxColor;
                                        SColor = Brush_ProxColor;
                                    }
                                    else
                                    {
                                        HallFlagsSItem.Color = Color;
                                        HallFlagsSRefItem.Color = Color;
                                        SColor = Brush_Color;
                                    }
                                }
                                else
                                {
                                    // This mirrors the S branch. With ref 800 and value 300, a set
                                    // NS bit gives base 500 and a clear bit gives 800.
                                    HallFlagsNItem.Value = CalculateValue(data, HallStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsSItem.Value = 0;
                                    HallFlagsSBaseItem.Value = 0;
                                    HallFlagsNRefItem.Value = CalculateValue(data, HallRefStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsSRefItem.Value = 0;
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallNSBitIndex.Split('-')[0])], int.Parse(HallNSBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsNBaseItem.Value = HallFlagsNRefItem.Value - HallFlagsNItem.Value;
                                    }
                                    else
                                    {
                                        HallFlagsNBaseItem.Value = HallFlagsNRefItem.Value;
                                    }

                                    SColor = System.Windows.Media.Brushes.Black;
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallTouchBitIndex.Split('-')[0])], int.Parse(HallTouchBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsNItem.Color = TouchColor;
                                        HallFlagsNRefItem.Color = TouchColor;
                                        NColor = Brush_TouchColor;
                                    }
                                    else if (CommonFunctions.IsBitSet(data[int.Parse(HallProxBitIndex.Split('-')[0])], int.Parse(HallProxBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsNItem.Color = ProxColor;
                                        HallFlagsNRefItem.Color = ProxColor;
                                        NColor = Brush_ProxColor;
                                    }
                                    else
                                    {
                                        HallFlagsNItem.Color = Color;
                                        HallFlagsNRefItem.Color = Color;
                                        NColor = Brush_Color;
                                    }
                                }
                            }
                            else
                            {
                                // Without relative mode the NS bit alone picks the side: set means
                                // S and clear means N. Base and ref items are zeroed, so only the
                                // live bar shows.
                                HallRefValue = "Hall Ref:\t\tOFF";
                                if (CommonFunctions.IsBitSet(data[int.Parse(HallNSBitIndex.Split('-')[0])], int.Parse(HallNSBitIndex.Split('-')[1])))
                                {
                                    
                                    HallFlagsSItem.Value = CalculateValue(data, HallStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsSBaseItem.Value = 0;
                                    HallFlagsNItem.Value = 0;
                                    HallFlagsSRefItem.Value = 0;
                                    HallFlagsNRefItem.Value = 0;
                                    NColor = System.Windows.Media.Brushes.Black;
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallTouchBitIndex.Split('-')[0])], int.Parse(HallTouchBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsSItem.Color = TouchColor;
                                        HallFlagsSRefItem.Color = TouchColor;
                                        SColor = Brush_TouchColor;
                                    }
                                    else if (CommonFunctions.IsBitSet(data[int.Parse(HallProxBitIndex.Split('-')[0])], int.Parse(HallProxBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsSItem.Color = ProxColor;
                                        HallFlagsSRefItem.Color = ProxColor;
                                        SColor = Brush_ProxColor;
                                    }
                                    else
                                    {
                                        HallFlagsSItem.Color = Color;
                                        HallFlagsSRefItem.Color = Color;
                                        SColor = Brush_Color;
                                    }
                                }
                                else
                                {
                                    HallFlagsNItem.Value = CalculateValue(data, HallStreamingIndex, IsSignedValue, Endian);
                                    HallFlagsNBaseItem.Value = 0;
                                    HallFlagsSItem.Value = 0;
                                    HallFlagsNRefItem.Value = 0;
                                    HallFlagsSRefItem.Value = 0;
                                    SColor = System.Windows.Media.Brushes.Black;
                                    if (CommonFunctions.IsBitSet(data[int.Parse(HallTouchBitIndex.Split('-')[0])], int.Parse(HallTouchBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsNItem.Color = TouchColor;
                                        HallFlagsNRefItem.Color = TouchColor;
                                        NColor = Brush_TouchColor;
                                    }
                                    else if (CommonFunctions.IsBitSet(data[int.Parse(HallProxBitIndex.Split('-')[0])], int.Parse(HallProxBitIndex.Split('-')[1])))
                                    {
                                        HallFlagsNItem.Color = ProxColor;
                                        HallFlagsNRefItem.Color = ProxColor;
                                        NColor = Brush_ProxColor;
                                    }
                                    else
                                    {
                                        HallFlagsNItem.Color = Color;
                                        HallFlagsNRefItem.Color = Color;
                                        NColor = Brush_Color;
                                    }
                                }
                            }

                            // InvalidatePlot(true) makes OxyPlot re-read the changed BarItems,
                            // without which the bars keep their old look. This runs once per tick
                            // and only when a frame was decoded.
                            HallSPlotModel.InvalidatePlot(true);
                            HallNPlotModel.InvalidatePlot(true);
                        }
                }
            }
        }

        /// <summary>
        /// Builds an int from values[start..end], inclusive. streamingindex is either "start-end"
        /// or a single index. If start is greater than end, neither loop runs and the result is 0.
        /// </summary>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian)
        {
            int x = 0;
            int start = 0;
            int end = 0;
            if (streamingindex.Contains('-'))
            {
                start = int.Parse(streamingindex.Split('-')[0]);
                end = int.Parse(streamingindex.Split('-')[1]);
            }
            else
            {
                start = int.Parse(streamingindex);
                end = int.Parse(streamingindex);
            }
            // For little endian, a counts up from 0, so the first byte is least significant. For
            // big endian, b counts down from end-start, so the first byte gets the highest shift.
            // Example for "3-4" with bytes 0x34 and 0x12: little gives 0x1234 (4660), and big
            // gives 0x3412 (13330).
            int a = 0;
            int b = end - start;
            if (endian.ToLower() == "little")
            {
                for (int i = start; i <= end; i++)
                {
                    x += values[i] << 8 * a;
                    a += 1;
                }
            }
            else if (endian.ToLower() == "big")
            {
                for (int i = start; i <= end; i++)
                {
                    x += values[i] << 8 * b;
                    b -= 1;
                }
            }
            // Sign extension applies only to 1 or 2 bytes: 0xFF becomes -1, and 0xFFFE becomes -2.
            // Three bytes come back unsigned. With four bytes, the top byte's high bit already
            // lands in the int's sign bit.
            int num = end - start + 1;
            if (signedvalue.ToLower() == "true")
            {
                //Bytes
                if (num == 1)
                {
                    x = (sbyte)x;
                }
                //Words
                if (num == 2)
                {
                    x = (Int16)x;
                }
            }
            return x;
        }
    }
}
