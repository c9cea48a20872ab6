/*
 * Holds the slider state for the view as one shared instance. Byte lists are queued in
 * SliderValues, and a DispatcherTimer started by StartSlider drains that queue on each tick. On a
 * tick, every queued entry is dequeued but only the last one is decoded, once per element child of
 * /IC/Modules/Slider, into SliderDisplayValues by position. StartSlider must run before any tick
 * matters, because it creates SliderDisplayValues. The view binds to these collections by index.
 */
using CommonModule;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml;

namespace SliderModule
{
    public class SliderModel : INotifyPropertyChanged
    {
        private int _slidervalue;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// ConcurrentQueue lets entries be added from other threads while the dispatcher timer
        /// drains the queue on the UI thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> SliderValues = new ConcurrentQueue<List<byte>>();
        public int SliderValue
        {
            get { return _slidervalue; }
            set { _slidervalue = value; OnPropertyChanged("SliderValue"); }
        }
        public int AmountOfSliders { get; set; }
        public DispatcherTimer dt = new DispatcherTimer();
        private ObservableCollection<int> _sliderdisplayvalues;
        private string _title;
        /// <summary>
        /// This is read when the instance is constructed, and the static instance below is built
        /// when the class is first used, so CurrentIC and its document must already be loaded by
        /// then.
        /// </summary>
        XmlNode SliderNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Slider");

        /// <summary>
        /// The view uses this shared instance as its DataContext.
        /// </summary>
        public static SliderModel sliderModel = new SliderModel();
        public string Title {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        public ObservableCollection<int> SliderDisplayValues
        {
            get
            {
                return _sliderdisplayvalues;
            }
            set
            {
                _sliderdisplayvalues = value;
                OnPropertyChanged("SliderDisplayValues");
            }
        }
        private ObservableCollection<int> _sliderminimums;
        public ObservableCollection<int> SliderMinimums
        {
            get { return _sliderminimums; }
            set { _sliderminimums = value;OnPropertyChanged("SliderMinimums"); }
        }
        private ObservableCollection<int> _slidermaximums;
        public ObservableCollection<int> SliderMaximums
        {
            get { return _slidermaximums; }
            set
            {
              _slidermaximums = value;
                OnPropertyChanged("SliderMaximums");
            }
        }
        public void StartSlider()
        {
            // Adds one zero per child node, comments and text nodes included, while Dt_Tick fills
            // only the slots for element nodes.
            SliderDisplayValues = new ObservableCollection<int>();
            foreach (XmlNode node in SliderNode.ChildNodes)
            {
                SliderDisplayValues.Add(0);
            }
            // Every call attaches another handler, so calling StartSlider twice makes each tick
            // run Dt_Tick twice.
            dt.Tick += Dt_Tick;
            // SliderRefreshRate is used as milliseconds, so a value of 50 gives a 50 ms tick.
            dt.Interval = new System.TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.SliderRefreshRate);
            dt.Start();
        }

        private void Dt_Tick(object sender, System.EventArgs e)
        {
           // Takes a snapshot of the count so that entries enqueued during this tick wait for the
           // next one.
           var amount  = SliderValues.Count;
            if (amount == 0)
            {
                return;
            }
            for(int h = 0; h<amount;h++)
            {
                var _SliderValue = new List<byte>();
                SliderValues.TryDequeue(out _SliderValue);
                int _count = 0;
                // Only the newest dequeued entry is decoded and older ones are dropped; with 3
                // entries queued, only h == 2 updates the display.
                if(h == amount - 1)
                foreach (XmlNode node in SliderNode.ChildNodes)
             {
                        if (node.NodeType != XmlNodeType.Element) continue;
                        // The element's Index, SignedValue (default "false") and Endian (default
                        // "little") attributes go with the bytes to CalculateValueFromBytes.
                        // Replacing the item at _count raises the collection's change
                        // notification, which the view's indexed bindings pick up.
                        SliderDisplayValues[_count] = CommonFunctions.CalculateValueFromBytes(_SliderValue, node.Attributes["Index"].Value,node.Attributes["SignedValue"]?.Value??"false", node.Attributes["Endian"]?.Value??"little");
                    _count++;
                }
            }
        }

        public void StopSlider()
        {
            // Only SliderValue is reset; SliderDisplayValues keep their last values, and queued
            // entries stay queued.
            SliderValue = 0;
            dt.Stop();
        }
    }
}
