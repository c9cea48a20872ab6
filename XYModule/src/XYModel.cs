using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using CommonModule;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace XYModule
{
    /// <summary>
    /// One XY graph: the position of one /IC/Modules/XY[...] node. CTManager queues one byte list
    /// per streamed frame in XYValues (the bytes of this graph's /IC/Streaming node, in Index
    /// order); each tick plots the X and Y of the newest frame.
    /// </summary>
    public class XYModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Position in XYModule.XYModels; the model reads the XY node at the same position under
        /// /IC/Modules.
        /// </summary>
        public int xy_id;

        public XmlNode XYNode { get; set; }

        public PlotModel XYPlotModel { get; } = new PlotModel();
        public LinearAxis xaxis = new LinearAxis() { Position = AxisPosition.Bottom, MajorGridlineStyle = LineStyle.Solid };
        public LinearAxis yaxis = new LinearAxis() { Position = AxisPosition.Left, MajorGridlineStyle = LineStyle.Solid };
        /// <summary>
        /// Holds one point: the position of the newest frame.
        /// </summary>
        public ScatterSeries XYSeries = new ScatterSeries() { MarkerType = MarkerType.Circle, MarkerSize = 6 };

        /// <summary>
        /// Filled by CTManager from its streaming thread, emptied by dt on the UI thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> XYValues = new ConcurrentQueue<List<byte>>();

        /// <summary>
        /// Plots the queued frames every ICModel.XYRefreshRate ms.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();

        // Where X and Y stand in this graph's bytes, and how they are read.
        public string XStreamingIndex = "0";
        public string YStreamingIndex = "1";
        public string SignedValue = "false";
        public string Endian = "little";

        private int _xvalue;
        public int XValue
        {
            get { return _xvalue; }
            set { _xvalue = value; OnPropertyChanged(nameof(XValue)); }
        }

        private int _yvalue;
        public int YValue
        {
            get { return _yvalue; }
            set { _yvalue = value; OnPropertyChanged(nameof(YValue)); }
        }

        public XYModel()
        {
            XYPlotModel.Axes.Add(xaxis);
            XYPlotModel.Axes.Add(yaxis);
            XYPlotModel.Series.Add(XYSeries);
            dt.Tick += Dt_Tick;
        }

        /// <summary>
        /// Reads the xy_id-th XY node: XStreamingIndex and YStreamingIndex ("2" or "0-1", within
        /// this graph's bytes; default the first and second byte), SignedValue, Endian, and the axis
        /// ranges XMin-XMax and YMin-YMax (default 0-127 and 0-255, the proportions XYView keeps).
        /// A missing or unreadable limit keeps its default.
        /// </summary>
        public void SetupXYModel()
        {
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            XYNode = modules.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Contains("XY")).ElementAt(xy_id);

            XStreamingIndex = XYNode.Attributes["XStreamingIndex"]?.Value ?? "0";
            YStreamingIndex = XYNode.Attributes["YStreamingIndex"]?.Value ?? "1";
            SignedValue = XYNode.Attributes["SignedValue"]?.Value ?? "false";
            Endian = XYNode.Attributes["Endian"]?.Value ?? "little";

            xaxis.Minimum = Limit("XMin", 0);
            xaxis.Maximum = Limit("XMax", 127);
            yaxis.Minimum = Limit("YMin", 0);
            yaxis.Maximum = Limit("YMax", 255);
        }

        private double Limit(string name, double fallback)
        {
            return double.TryParse(XYNode.Attributes[name]?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double limit) ? limit : fallback;
        }

        /// <summary>
        /// Call when streaming starts; the timer runs every XYRefreshRate ms.
        /// </summary>
        public void StartXY()
        {
            dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.XYRefreshRate);
            dt.Start();
        }

        /// <summary>
        /// Drains the frames queued when the tick starts and plots only the newest one. An empty
        /// frame (an XY module with no bytes under /IC/Streaming) leaves the point where it is.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            int count = XYValues.Count;
            for (int i = 0; i < count; i++)
            {
                if (XYValues.TryDequeue(out List<byte> frame) && i == count - 1 && frame.Count != 0)
                {
                    XValue = CommonFunctions.CalculateValueFromBytes(frame, XStreamingIndex, SignedValue, Endian);
                    YValue = CommonFunctions.CalculateValueFromBytes(frame, YStreamingIndex, SignedValue, Endian);

                    XYSeries.Points.Clear();
                    XYSeries.Points.Add(new ScatterPoint(XValue, YValue));
                    XYPlotModel.InvalidatePlot(true);
                }
            }
        }
    }
}
