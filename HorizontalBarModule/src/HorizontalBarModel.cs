/*
 * Shows metal-detection readings as a single horizontal bar in an OxyPlot chart. Producers add int
 * arrays to metal_detect, and StartBarGraph starts a background thread that consumes them in
 * HandleQueue. Every third sample, that batch goes to UpdateMetalDetectBar, which sets the one bar
 * item's value and asks the plot to redraw. The constructor builds the axes and calls
 * createSeries, so the item is already inside the series and plot model when the first update
 * arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using TreeSettingsModule.Views;

namespace HorizontalBarModule
{
    public class HorizontalBarModel : INotifyPropertyChanged
    {
        // the detection of the metals
        public BlockingCollection<int[]> metal_detect = new BlockingCollection<int[]>();

        private int _horizontalbarmmax = 1000;

        private Axis yaxis;
        public Axis xaxis;

        public BarSeries HorizontalBarSeries;

        public BarItem HorizontalBarItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public Thread horizontal_bar_thread;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }



        /// <summary>
        /// The setter raises PropertyChanged for bindings; the axis maximum is set separately to
        /// 1000 in the constructor.
        /// </summary>
        public int HorizontalBarMax
        {
            get { return _horizontalbarmmax; }
            set
            {
                _horizontalbarmmax = value;
                OnPropertyChanged("HorizontalBarMax");
            }
        }


        /// <summary>
        /// shared instance of the model
        /// </summary>
        public static HorizontalBarModel horizontalBarModel = new HorizontalBarModel();


        public PlotModel HorizontalBarPlotModel { get; private set; }

        public HorizontalBarModel()
        {
            // The category axis holds the single bar; transparent text hides its label and
            // gridlines are off.
            this.yaxis = new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                MajorGridlineStyle = LineStyle.None,
                MajorGridlineThickness = 2,
                MinorGridlineStyle = LineStyle.None,
                TextColor = OxyColors.Transparent,
            };
            
            // Add a linear X-axis
            this.xaxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = 1000,
                IsZoomEnabled = false,
                IsPanEnabled = false,
            };

            this.HorizontalBarSeries = new BarSeries();

            HorizontalBarItem = new BarItem();
            this.HorizontalBarItem.Color = OxyColors.Blue;

            this.HorizontalBarPlotModel = new PlotModel();

            this.HorizontalBarPlotModel.Axes.Add(this.yaxis);
            this.HorizontalBarPlotModel.Axes.Add(this.xaxis);
            
            createSeries();

        }



        /// <summary>
        /// Just add an item to the HorizontalBarSeries, its value will be updated later
        /// </summary>
        public void createSeries()
        {
                // The series holds only this one item, whose Value is the bar length.
                this.HorizontalBarSeries.Items.Add(this.HorizontalBarItem);

            this.HorizontalBarPlotModel.Series.Add(this.HorizontalBarSeries);

        }



        public void StartBarGraph()
        {
            // The thread is a background thread, so it does not keep the process alive; it blocks
            // in GetConsumingEnumerable while the collection is empty.
            horizontal_bar_thread = new Thread(() => HandleQueue(metal_detect));
            horizontal_bar_thread.IsBackground = true;
            horizontal_bar_thread.Start();
        }

        /// <summary>
        /// handle the blcking quee
        /// </summary>
        /// <param name="metalDetect"></param>
        public async void HandleQueue(BlockingCollection<int[]> metalDetect)
        {
            int count = 0;
            List<int[]> metaldetect_list = new List<int[]>();
            foreach (int[] metalList in metalDetect.GetConsumingEnumerable())
            {
                metaldetect_list.Add(metalList);
                count++;

                // One or two pending samples wait here until a third arrives.
                if (count == 3)
                {
                    await UpdateMetalDetectBar(metaldetect_list);
                    metaldetect_list.Clear();
                    count = 0;
                }
            }
        }



        /// <summary>
        /// Update the value of the bar chart
        /// </summary>
        /// <param name="metaldetectlist"></param>
        /// <returns></returns>
        public async Task UpdateMetalDetectBar(List<int[]> metaldetectlist)
        {
            foreach (int[] metal in metaldetectlist)
            {
                // Example: in inductive mode, {500, 7, 3} sets the bar to 500, but {500, 3, 7}
                // sets it to 0. Each sample overwrites the value set by the previous one in the
                // batch.
                if (TreeSettingsView.settings.InductiveMode == true && metal[1] > metal[2])
                {
                    HorizontalBarItem.Value = metal[0];
                }
                else
                {
                    HorizontalBarItem.Value = 0;
                }
                

                this.HorizontalBarPlotModel.InvalidatePlot(true);

            }

           
        }

        /// <summary>
        /// Clear metal chart (0)
        /// </summary>
        public void ClearMetalDetectBar()
        {
            // Gives the same result as an update whose sample fails the inductive-mode test.
            this.HorizontalBarItem.Value = 0;
            this.HorizontalBarPlotModel.InvalidatePlot(true);

        }
    }
}
