/*
 * Holds the slider state that the view binds to: a title and change-notifying collections of
 * per-slider display values, minimums and maximums. SetupSliderModels builds one SingleSliderModel
 * per element child of the Modules/Slider node. After StartSlider, a DispatcherTimer drains the
 * public SliderValues byte-frame queue on each tick. It keeps only the newest frame and decodes
 * each slider's value from it into SliderDisplayValues. StopSlider zeroes SliderValue and halts
 * the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using CommonModule;
using static CommonModule.CommonFunctions;
using CommonModule.XMLErrorMessages;

namespace SliderModule
{
    public class SliderModel : INotifyPropertyChanged
    {
        /// <summary>
        /// SliderView uses this instance as its DataContext, and SetupSliderModels adds to its
        /// list, so all slider state lives in this one object.
        /// </summary>
        public static SliderModel sliderModel = new SliderModel();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        int _slidervalue;
        ObservableCollection<int> _sliderdisplayvalues;
        string _title;
        ObservableCollection<int> _sliderminimums;
        ObservableCollection<int> _slidermaximums;

        public int SliderValue
        {
            get { return _slidervalue; }
            set
            {
                _slidervalue = value;
                OnPropertyChanged("SliderValue");
            }
        }

        public int AmountOfSliders { get; set; }
        

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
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

        public ObservableCollection<int> SliderMinimums
        {
            get
            {
                return _sliderminimums;
            }
            set
            {
                _sliderminimums = value;
                OnPropertyChanged("SliderMinimums");
            }
        }

        public ObservableCollection<int> SliderMaximums
        {
            get
            {
                return _slidermaximums;
            }
            set
            {
                _slidermaximums = value;
                OnPropertyChanged("SliderMaximums");
            }
        }

        



        /// <summary>
        /// This initializer runs when the static instance is created, so ICModel.CurrentIC must
        /// already hold a document at that point. If /IC/Modules/Slider is missing, this field is
        /// null and the loops below throw.
        /// </summary>
        XmlNode SliderNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Slider");

        public List<SingleSliderModel> sliderModels = new List<SingleSliderModel>();


       

        public void SetupSliderModels()
        {
            // Whitespace, comment and other non-element children are skipped, so the list order
            // matches the order of the slider elements.
            foreach (XmlNode sliderNode in SliderNode.ChildNodes)
            {
                if (sliderNode.NodeType != XmlNodeType.Element) continue;
                SingleSliderModel sliderModel = new SingleSliderModel(sliderNode);
                // Calling this twice appends a second set of models; SliderView calls it only
                // once, behind its loaded flag.
                SliderModel.sliderModel.sliderModels.Add(sliderModel);
            }
        }


        public ConcurrentQueue<List<byte>> SliderValues = new ConcurrentQueue<List<byte>>();

        public DispatcherTimer dt = new DispatcherTimer();
        public void StartSlider()
        {
            SliderDisplayValues = new ObservableCollection<int>();

            // One zero is added per child node of any type, so a comment or whitespace child adds
            // an extra slot. The view binds only the first positions, one per element.
            foreach (XmlNode sliderquery in SliderNode.ChildNodes)
            {
                SliderDisplayValues.Add(0);
            }




            dt.Tick += new EventHandler(Dt_Tick);
            // The interval is taken in milliseconds from SliderRefreshRate; for example, 50 gives
            // about 20 ticks per second.
            dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.SliderRefreshRate);
            dt.Start();

        }


        private void Dt_Tick(object sender, EventArgs e)
        {
            // The count is snapshotted so that only frames queued before this tick are drained. If
            // frames A, B and C are waiting, all three are dequeued but only C is decoded; frames
            // that arrive during the loop wait for the next tick.
            int count = SliderValues.Count;

            if (count>0)
            {
                List<byte> sliderbytes=null;
                for (int i = 0; i < count; i++)
                {
                    if (SliderValues.TryDequeue(out List<byte> output))
                    {
                        sliderbytes = output;
                    }



                }

                // The value stays null only if every TryDequeue failed, in which case the display
                // values are left unchanged.
                if (sliderbytes != null)
                {
                    int i = 0;

                    // Counter i pairs the nth model with the nth display slot, so
                    // SliderDisplayValues must have at least as many entries as sliderModels.
                    // Setting through the indexer raises a collection change that the bound slider
                    // picks up.
                    foreach(SingleSliderModel singleSliderModel in SliderModel.sliderModel.sliderModels)
                    {

                        SliderDisplayValues[i] = CommonFunctions.CalculateValueFromBytes(sliderbytes, singleSliderModel.Index, singleSliderModel.SignedValue, singleSliderModel.Endianness);

                        i++;
                    }


                }
                
            }
        }

        public void StopSlider()
        {
            // Only SliderValue is reset; SliderDisplayValues keeps the last decoded numbers.
            SliderValue = 0;
            dt.Stop();
        }
    }
}
