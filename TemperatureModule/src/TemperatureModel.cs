/*
 * Shows one value, decoded from queued byte frames, as a single horizontal bar. The constructor
 * reads the Temperature node of the current IC document to get the axis maximum, the normal and
 * trigger colours, and the byte positions of the value and the trigger bit. If that node is
 * absent, the plot, series, bar and format strings all stay null. After StartTemperature runs, a
 * 30 ms DispatcherTimer drains TemperatureCollection and decodes only the newest frame through
 * CalculateValue. It then colours the bar by the trigger bit and redraws it, and ClearBar stops
 * the timer and zeroes the bar.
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
using System.Windows.Threading;
using System.Xml;

namespace TemperatureModule
{
    public class TemperatureModel : INotifyPropertyChanged
    {
        /// <summary>
        /// TemperatureView binds to this shared instance. Because it is built the first time the
        /// type is used, the current IC document must be loaded by then.
        /// </summary>
        public static TemperatureModel temperatureModel = new TemperatureModel();
        /// <summary>
        /// Each entry is one raw frame. The concurrent queue lets other threads enqueue frames
        /// while the timer dequeues them on the UI thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> TemperatureCollection;

        public PlotModel TemperaturePlotModel { get; private set; }
        public BarSeries TemperatureSeries { get; set; }
        public OxyColor TriggerColor { get; set; }
        public OxyColor Color { get; set; }
        /// <summary>
        /// This is the only bar on the chart; every decoded frame overwrites its Value and Color.
        /// </summary>
        public BarItem TemperatureItem { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public Axis xaxis;

        public Axis yaxis;
        private DispatcherTimer dt;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public TemperatureModel()
        {
            TemperatureCollection = new ConcurrentQueue<List<byte>>();

            // Value axis along the bottom. AbsoluteMinimum 0 stops zooming or panning from showing
            // negative values.
            xaxis = new LinearAxis()
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = true,
                IsPanEnabled = true,
                Minimum = 0,
                AbsoluteMinimum = 0,
                Maximum = 500,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = LineStyle.Solid
            };

            // Hidden category axis that holds the single bar. Zoom and pan are off, so the bar
            // stays in place.
            yaxis = new CategoryAxis()
            {
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                PositionAtZeroCrossing = true,
                IsPanEnabled = false,
                IsAxisVisible = false
            };

            dt = new DispatcherTimer();

            XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement
                .SelectSingleNode("/IC/Modules/Temperature");

            if (node != null)
            {
                TemperaturePlotModel = new PlotModel();
                TemperaturePlotModel.Axes.Add(yaxis);

                // Attempt to parse the Maximum attribute
                try
                {
                    // A missing attribute (a null reference) or text that is not an integer falls
                    // into the catch and leaves 500.
                    xaxis.Maximum = int.Parse(node.Attributes["Maximum"].Value);
                }
                catch
                {
                    // If parsing fails, default to 500
                    xaxis.Maximum = 500;
                }

                TemperaturePlotModel.Axes.Add(xaxis);

                // ColorRGB is "R,G,B" in decimal, so "255,0,0" gives red. The byte cast wraps
                // values above 255 (300 becomes 44), and a missing or short attribute throws out
                // of the constructor.
                byte colorR = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[0]);
                byte colorG = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[1]);
                byte colorB = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[2]);

                byte triggerR = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[0]);
                byte triggerG = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[1]);
                byte triggerB = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[2]);

                TemperatureItem = new BarItem() { Color = OxyColor.FromRgb(colorR, colorG, colorB) };

                Color = OxyColor.FromRgb(colorR, colorG, colorB);
                TriggerColor = OxyColor.FromRgb(triggerR, triggerG, triggerB);

                // The raw decoded number is drawn inside the bar.
                TemperatureSeries = new BarSeries()
                {
                    LabelPlacement = OxyPlot.Series.LabelPlacement.Inside,
                    LabelFormatString = "{0}"
                };

                TemperatureSeries.Items.Add(TemperatureItem);
                TemperaturePlotModel.Series.Add(TemperatureSeries);

                // SignedValue and Endian are optional and default to "false" and "little".
                // StreamingIndex and TriggerStreamingIndex are required. All four are lowercased
                // so the later comparisons ignore case.
                IsSignedValue = node.Attributes["SignedValue"]?.Value.ToLower() ?? "false";
                StreamingIndex = node.Attributes["StreamingIndex"].Value.ToLower();
                Endian = node.Attributes["Endian"]?.Value.ToLower() ?? "little";
                TriggerStreamingIndex = node.Attributes["TriggerStreamingIndex"].Value.ToLower();
            }
        }


        public string IsSignedValue { get; set; }
        /// <summary>
        /// A single byte index "n" or an inclusive range "low-high" into each frame.
        /// </summary>
        public string StreamingIndex { get; set; }
        /// <summary>
        /// "byte-bit": the byte index into the frame and the bit number passed to
        /// CommonFunctions.IsBitSet.
        /// </summary>
        public string TriggerStreamingIndex { get; set; }
        public string Endian { get; set; }

        /// <summary>
        /// Frames are decoded every 30 ms on the UI thread.
        /// </summary>
        public void StartTemperature()
        {
            // One handler however often Start is pressed.
            dt.Tick -= Dt_Tick;
            dt.Tick += Dt_Tick;
            dt.Interval = new TimeSpan(0, 0, 0, 0, 30);
            dt.Start();
        }

        public void ClearBar()
        {
            // Frames still queued are kept and drained on the next start.
            dt.Stop();
            TemperatureItem.Value = 0;
            // Passing true refreshes the series data so that the bar redraws at zero.
            TemperaturePlotModel.InvalidatePlot(true);
        }

        private void Dt_Tick(object sender, EventArgs e)
        {
            // The count is taken once, so frames that arrive during the loop wait for the next
            // tick. With 5 frames queued, four are dropped and only the fifth is shown.
            int count = TemperatureCollection.Count;
            if (count != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // TryDequeue overwrites this list.
                    List<byte> data = new List<byte>();
                    // Only the last dequeue of the batch is decoded. If it fails, the display
                    // keeps its old value this tick.
                    if (TemperatureCollection.TryDequeue(out data) && (i == count - 1))
                    {
                        TemperatureItem.Value = (double)CalculateValue(data, StreamingIndex, IsSignedValue, Endian);

                        // The trigger bit picks the colour: trigger colour when set, normal colour
                        // otherwise.
                        if (CommonFunctions.IsBitSet(data[int.Parse(TriggerStreamingIndex.Split('-')[0])], int.Parse(TriggerStreamingIndex.Split('-')[1])))
                        {
                            TemperatureItem.Color = TriggerColor;
                        }
                        else
                        {
                            TemperatureItem.Color = Color;
                        }

                        TemperaturePlotModel.InvalidatePlot(true);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an int from the bytes low..high inclusive. For bytes 0x34, 0x12 at "2-3", little
        /// endian gives 0x1234 (4660) and big endian gives 0x3412. Any endian other than "little"
        /// or "big" returns 0.
        /// </summary>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian)
        {
            int rawval = 0;
            int low_index;
            int high_index;

            if (streamingindex.Contains('-'))
            {
                low_index = int.Parse(streamingindex.Split('-')[0]);
                high_index = int.Parse(streamingindex.Split('-')[1]);
            }
            else
            {
                low_index = int.Parse(streamingindex);
                high_index = int.Parse(streamingindex);
            }

            int n = 0;
            // In big endian order the first byte takes the highest shift, 8*(high-low).
            int reverseCount = high_index - low_index;

            if (endian.ToLower() == "little")
            {
                for (int index = low_index; index <= high_index; index++)
                {
                    // For "2-3", byte 2 shifts by 0 and byte 3 shifts by 8.
                    rawval += values[index] << (8 * n);
                    n++;
                }
            }
            else if (endian.ToLower() == "big")
            {
                for (int index = low_index; index <= high_index; index++)
                {
                    rawval += values[index] << (8 * reverseCount);
                    reverseCount--;
                }
            }

            // Sign extension is applied only to 1- and 2-byte values; wider values come back
            // unchanged.
            int length = high_index - low_index + 1;

            if (signedvalue.ToLower() == "true")
            {
                if (length == 1)
                {
                    // Reads the low 8 bits as signed, so 0xF6 becomes -10.
                    rawval = (sbyte)rawval;
                }

                if (length == 2)
                {
                    // Reads the low 16 bits as signed, so 0xFFFE becomes -2.
                    rawval = (short)rawval;
                }
            }
            return rawval;
        }
    }
}
