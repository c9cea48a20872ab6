/*
 * Turns framed device packets into per-module byte samples for the streaming views. On its first
 * call only, HandleQueue walks the /IC/Streaming nodes of the current IC document. For each node
 * that also appears under /IC/Modules, it records the byte offsets and lengths that node occupies
 * in a frame, keeps those lists in this instance's fields and reuses them on every later call. It
 * then consumes the blocking read queue, joining packets with consecutive sequence numbers into
 * one frame of AmountOfPackets packets, and drops the partial frame when a number arrives out of
 * order. Each complete frame is timestamped and sliced by the recorded offsets, and a copy of each
 * slice is enqueued or added to the matching module model's collection.
 */
using CommonModule;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Windows;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BackEnd;
using System.Xml;
using ScopeModule;
using BarModule;
using XYModule;
using TrackpadModule;
using System.Runtime.ExceptionServices;
using CalibrationIQS624_5Module;
using TextModule;
using System.Xml.XPath;
using EventsModule;
using SliderModule;
using TemperatureModule;
using HallFlagsModule;
using KeyboardModule;
using GridModule;

namespace CTManagerModule
{
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        public bool isTreeIncluded = true;


        private List<int> DeviceID = new List<int>();

        private bool isFirstAddVariableStreaming = true;

        private List<(int, int, int)> StreamedRanges = new List<(int, int, int)>(); //start address, start index, length
      

        /// <summary>
        /// HandleQueue clears this after its first pass builds the offset lists, so later calls
        /// skip the XML walk and keep the offsets found on the first call even if the IC document
        /// changes.
        /// </summary>
        private bool isFirstStart = true;

        public bool isStreaming = true;
        private byte _mode = 10;
        private byte _useready = 0x03;
        private byte _forcecommswindowaddress = 255;
        private bool _donotshowackresetpopupatstartup = true;
        private bool _waitforackreset = true;
        private bool _doreadsettingsatstartup = true;
        
        
        private bool _devicelistactive = true; //set to false when device link is starting until so user cannot select from the drop down
        private bool _autostream = true;
        private bool _autostreamcheckbox = true;
        private ObservableCollection<string> _devicelist = new ObservableCollection<string>();
        private Visibility _loadericonvisibility = Visibility.Collapsed;
        private Visibility _loggingbuttonvisibility = Visibility.Collapsed;
        private Visibility _versioninfobuttonvisibility = Visibility.Collapsed;
        private Visibility _ds200buildinfobuttonvisibility = Visibility.Collapsed;
        private Visibility _updatestreamingdatabuttonvisibility = Visibility.Collapsed;
        private bool _versioninfobuttonenabled = true;
        public List<byte> PossibleI2CAddresses { get; set; } = new List<byte>();

        private string _startbuttontext = "START";
        private string _startbuttonimagepath = @"/Images/play_icon2.png";
        private int _pollingwindow = 10;
        public Visibility _ctupgradebuttonvisibility = Visibility.Collapsed;
        private string _eepromi2caddress = "0x50";
        private byte _eepromi2caddress_byte = 80; //0x50
       
        private System.Collections.ObjectModel.ObservableCollection<CTManagerModel.Message> _messages = new System.Collections.ObjectModel.ObservableCollection<CTManagerModel.Message>();
        private System.Collections.ObjectModel.ObservableCollection<string> _iqsdevicelist = new System.Collections.ObjectModel.ObservableCollection<string>();
     
        private Visibility _importEEPROMButtonVisibility = Visibility.Collapsed;
        private List<byte> CurrentDeviceVersion = new List<byte>();
        private List<int> CurrentDeviceVersion_700 = new List<int>();
        private bool firstpoll = true;//used to determine whether the device is already in stream
        
        private string _ds200_standalonetostreamingaddress = "0x70";
        private string _ds200_standalonetostreamingdata = "0x60";
        private int _ds200_standalonetostreaminginittime = 100;
        private double _ds200_voltage = 3.3;
        private bool _ds200_voltage_3_3V_Selected = true;
        private int _ds200_readyio = 10;
        private DS200_constants.FORCE_COMMS _ds200_forcecomms = DS200_constants.FORCE_COMMS.Start;
        private DS200_constants.INTERRUPT_STATE_SELECT _ds200_interrupt_state = DS200_constants.INTERRUPT_STATE_SELECT.High;
        private DS200_constants.BUS_SPEED _bus_speed = DS200_constants.BUS_SPEED._400;
        private DS200_constants.DEVICE_POLLING_STATE _ds200_polling_state = DS200_constants.DEVICE_POLLING_STATE.With;
        private List<byte> _ds200_i2caddresses = new List<byte>();
        private int _ds200periphtype = 1;
        private int _ds200periphselect = 1;
        private int _ds200interruptselect = 10;
        private bool _ds200gpio8freqOff = true;
        private bool _checkds200voltageswitch = true;
        public bool DoListenForDevice = true;

        public List<HidSharp.HidDevice> PrevDevices = new List<HidSharp.HidDevice>();
        public List<ComPort> PrevSerialDevices = new List<ComPort>();

        private List<string> currentlyConnectedDevs = new List<string>();

        public List<ushort> Addresses_16bit = new List<ushort>();
        public List<byte> Addresses_8bit = new List<byte>();
        public List<int> Lengths = new List<int>();
       
        private List<List<int>> BarIndex = new List<List<int>>();//indices specific to each selected axisi.e if fw requests 3 bytes, 
        private List<List<int>> BarLengths = new List<List<int>>();// each byte is a separate item in the below list. any indices in the containing list is the corresponding bytes from those 3 bytes
        /// <summary>
        /// Scratch buffers, one per bar instance: HandleQueue fills BarBytes[i] for a frame,
        /// enqueues a copy, then clears it, so each is empty again before the next frame.
        /// </summary>
        private List<List<byte>> BarBytes = new List<List<byte>>();
        /// <summary>
        /// Same layout as the bar lists: the outer index is the scope instance, in the order its
        /// streaming node was met on the first pass, and the inner entries hold one start offset
        /// and one byte count for each range within a frame.
        /// </summary>
        private List<List<int>> ScopeIndex = new List<List<int>>();
        private List<List<int>> ScopeLengths = new List<List<int>>();
        private List<List<byte>> ScopeBytes = new List<List<byte>>();
        private List<List<int>> XYIndex = new List<List<int>>();
        private List<List<int>> XYLengths = new List<List<int>>();
        private List<List<byte>> XYBytes = new List<List<byte>>();
        private List<List<int>> TextIndex = new List<List<int>>();
        private List<List<int>> TextLengths = new List<List<int>>();
        private List<List<byte>> TextBytes = new List<List<byte>>();
        private List<List<int>> EventIndex = new List<List<int>>();
        private List<List<int>> EventLengths = new List<List<int>>();
        private List<List<byte>> EventBytes = new List<List<byte>>();
        /// <summary>
        /// Single-instance modules keep flat lists: entry n of an Index list is the frame offset of
        /// a range and the matching Lengths entry is its byte count, while the Bytes list is a
        /// scratch buffer cleared before every frame.
        /// </summary>
        private List<int> CalibrationIndex = new List<int>();
        private List<int> CalibrationLengths = new List<int>();
        private List<byte> CalibrationBytes = new List<byte>();
        private List<int> IntervalIndex = new List<int>();
        private List<int> IntervalLengths = new List<int>();
        private List<byte> IntervalBytes = new List<byte>();
        private List<int> LoggingIndex = new List<int>();
        private List<int> LoggingLengths = new List<int>();
        private List<byte> LoggingBytes = new List<byte>();

        private List<int> SliderIndex = new List<int>();
        private List<int> SliderLengths = new List<int>();
        private List<byte> SliderBytes = new List<byte>();

        private List<int> TemperatureIndex = new List<int>();
        private List<int> TemperatureLengths = new List<int>();
        private List<byte> TemperatureBytes = new List<byte>();

        private List<int> HallFlagsIndex = new List<int>();
        private List<int> HallFlagsLengths = new List<int>();
        private List<byte> HallFlagsBytes = new List<byte>();

        private List<int> TrackpadIndex = new List<int>();
        private List<int> TrackpadLengths = new List<int>();
        private List<byte> TrackpadBytes = new List<byte>();

        private List<int> KeyboardIndex = new List<int>();
        private List<int> KeyboardLengths = new List<int>();
        private List<byte> KeyboardBytes = new List<byte>();

        private List<int> GridIndex = new List<int>();
        private List<int> GridLengths = new List<int>();
        private List<byte> GridBytes = new List<byte>();
     
        private List<byte> StreamedBytes_DS200 = new List<byte>();
        public BackgroundWorker ds200Worker = new BackgroundWorker();

       
        public CTManagerModel()
        {

        }

        /// <summary>
        /// Shared instance created when the type is initialized; it is separate from any instance
        /// built through the public constructor, so each has its own offset lists and its own
        /// isFirstStart flag.
        /// </summary>
        public static CTManagerModel ctManModel = new CTManagerModel();

        /// <summary>
        /// A line of text paired with a brush; only MessageText raises PropertyChanged, so changing
        /// MessageColor after binding is not pushed to the view.
        /// </summary>
        public class Message : INotifyPropertyChanged
        {
            private string _messagetext;

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public string MessageText
            {
                get { return _messagetext; }
                // Raises PropertyChanged on every set, even when the new text equals the old one.
                set
                {
                    _messagetext = value;
                    OnPropertyChanged("MessageText");
                }
            }

            public Brush MessageColor { get; set; }
        }

        /// <summary>
        /// Runs until read_queue is marked complete and drained, because GetConsumingEnumerable
        /// blocks while the queue is empty, so it holds the calling thread for that whole time.
        /// </summary>
        public void HandleQueue(BlockingCollection<byte[]> read_queue)
        {
            DeviceDictionary.GetDevDict(1);
            // Precondition: the current IC document has both /IC/Streaming and /IC/Modules, as
            // both are used below without a null check.
            XmlNode streaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            // Running counts of matched nodes for each multi-instance module; each count picks the
            // next inner list, so the nth matching Scope node fills ScopeIndex[n].
            int scope_index = 0;
            int bar_index = 0;
            int xy_index = 0;
            int text_index = 0;
            int event_index = 0;


            // These calls run before the walk below, which indexes ScopeIndex[scope_index] and the
            // other outer lists directly, so by then those lists need an entry for every matching
            // node.
            SetupScopeData();
            SetupBarData();
            SetupXYData();
            SetupTextData();
            SetupEventsData();



            if (isFirstStart) //on very first start, we need to get address indices, which we do off of the streaming xmlnode
            {
                foreach (XmlNode node in streaming) //first find the 'Scope' nodes, the 'Bar' nodes, and the singular modules
                {
                   

                    // modules.SelectSingleNode(node.Name) is a relative XPath that matches a child
                    // of /IC/Modules with the same element name, so streamed nodes with no module
                    // are skipped. The name tests are substring tests and are not exclusive: a
                    // node named BarEvents passes the Bar test and is recorded as a bar.
                    if (node.Name.Contains("Scope") && modules.SelectSingleNode(node.Name) != null)
                        {
                            CreateModuleData(node, ScopeIndex[scope_index], ScopeLengths[scope_index]);
                            scope_index = scope_index + 1;
                        }

                    if(node.Name.Contains("Bar") && modules.SelectSingleNode(node.Name) != null)
                    {
                        CreateModuleData(node, BarIndex[bar_index], BarLengths[bar_index]);
                        bar_index = bar_index + 1;
                    }
                    if (node.Name.Contains("XY") && modules.SelectSingleNode(node.Name) != null)
                    {
                        CreateModuleData(node, XYIndex[xy_index], XYLengths[xy_index]);
                        xy_index = xy_index + 1;
                    }

                    if (node.Name.Contains("Text") && modules.SelectSingleNode(node.Name) != null)
                    {
                        CreateModuleData(node, TextIndex[text_index], TextLengths[text_index]);
                        text_index = text_index + 1;
                    }
                    // BarEvents is excluded here so it is not counted as an events instance; it
                    // still counts as a bar above.
                    if(node.Name.Contains("Events") && !node.Name.Contains("BarEvents") && modules.SelectSingleNode(node.Name) != null)
                    {
                        CreateModuleData(node, EventIndex[event_index], EventLengths[event_index]);
                        event_index = event_index + 1;
                    }
                    //nodes that are singular instances of a module
                    if (modules.SelectSingleNode(node.Name) != null)
                    {//note: otherwise need to distinguish between e.g. data wiatching scope vs temp selection scope
                        // Modules with one instance match on the exact element name, and names not
                        // listed here fall through with no effect.
                        switch (node.Name)
                        {
                            case "CalibrationIQS624_5":
                                CreateModuleData(node, CalibrationIndex, CalibrationLengths);
                                break;                                
                            case "Interval":
                                CreateModuleData(node, IntervalIndex, IntervalLengths);
                                break;
                            case "Logging":
                                CreateModuleData(node, LoggingIndex, LoggingLengths);
                                break;
                            case "Slider":
                                CreateModuleData(node, SliderIndex, SliderLengths);
                                break;
                            case "Temperature":
                                CreateModuleData(node, TemperatureIndex, TemperatureLengths);
                                break;
                            case "HallFlags":
                                CreateModuleData(node, HallFlagsIndex, HallFlagsLengths);
                                break;
                            case "Trackpad":
                                CreateModuleData(node, TrackpadIndex, TrackpadLengths);
                                break;
                            case "Keyboard":
                                CreateModuleData(node, KeyboardIndex, KeyboardLengths);
                                break;
                            case "Grid":
                                CreateModuleData(node, GridIndex, GridLengths);
                                break;
                        }
                        

                        
                    }
                   
                    
                    
                }
                isFirstStart = false;
            }

            List<byte> updated_single_stream = new List<byte>();
            List<byte> single_stream = new List<byte>();
            // Both counters restart on each call: packetcounter_ds200 is the sequence number
            // expected next within a frame, and stamp_counter numbers completed frames and keys
            // the timestamp map.
            packetcounter_ds200 = 0;
            stamp_counter = 0;


            // Byte 3 of a packet is its sequence number within a frame, and its payload starts at
            // byte 4.
            foreach (byte[] packet in read_queue.GetConsumingEnumerable())
            {

                // A sequence number other than the expected one discards the partial frame. Trace:
                // when 2 is expected and 3 arrives, the counter resets to 0 and that packet is
                // dropped; a packet numbered 0 arriving while 2 is expected is also dropped, so
                // reassembly restarts at the next packet numbered 0.
                if (packetcounter_ds200 != packet[3])
                {
                    packetcounter_ds200 = 0;
                    updated_single_stream.Clear();
                    continue;
                }
                
                // Only packets whose byte 1 equals 15 add payload and advance the counter; a
                // packet with the right sequence number but another value leaves the counter as it
                // is, so the next packet is checked against the same number.
                if (packet[1] == 15 && packet[3] == packetcounter_ds200)
                {
                  
                    updated_single_stream.AddRange(packet.Skip(4));
                    packetcounter_ds200++;

                }

                // With AmountOfPackets at 3, packets numbered 0, 1 and 2 bring the counter to 3
                // and complete the frame, and single_stream then holds their payloads in order,
                // each without its first four bytes.
                if (packetcounter_ds200 == AmountOfPackets)
                {
                    bool found_scope = false;
                    bool found_bar = false;
                    bool found_xy = false;
                    bool found_text = false;
                    bool found_event = false;
                    bool found_trackpad = false;
                    bool found_grid = false;

                    // A separate copy, so clearing the accumulation buffer inside the loop below
                    // leaves this frame intact.
                    single_stream = updated_single_stream.ToList();
                    // Each frame gets the current time plus 3 ms, stored under its frame number in
                    // the scope module's shared time map.
                    DateTime stamp = System.DateTime.Now.AddMilliseconds(3.0);
                    ScopeModule.TimestampConverter.seriesTimeMaps[stamp_counter] = stamp;

                    //update scope data sets
                    foreach (XmlNode node in streaming.ChildNodes)
                    {
                     if (node.Name.Contains("Scope") && !found_scope)
                        {
                            int i = 0;
                             // Models are paired with offset lists by position, so scopeModels
                             // must be in the same order as the Scope nodes met on the first pass.
                             // Example: ScopeIndex[0] = [4, 10] with ScopeLengths[0] = [2, 1]
                             // sends bytes 4, 5 and 10 of the frame to the first scope.
                             foreach (ScopeModel scopeModel in ScopeModule.ScopeModule1.scopeModels)
                            {
                                for (int j = 0; j < ScopeIndex[i].Count; j++)
                                {
                                    
                                    for (int k = 0; k < ScopeLengths[i][j]; k++)
                                    {
                                        
                                         // Indexing throws if an offset recorded on the first pass
                                         // plus its length runs past this frame, which is the
                                         // payload of AmountOfPackets packets.
                                         ScopeBytes[i].Add(single_stream[ScopeIndex[i][j] + k]);
                                         
                                    }
                                   
                           
                                }


                            // A copy is enqueued because ScopeBytes[i] is cleared and refilled for
                            // the next frame.
                            scopeModel.ScopeCollection.Enqueue(ScopeBytes[i].ToList());
                            ScopeBytes[i].Clear();
                            i++;
                            }
                            found_scope = true;

                        }
                        

                        //find other nodes also
                        if (node.Name.Contains("Bar") && !found_bar)
                        {
                            int i = 0;
                            foreach (BarModel model in BarModule.BarModule1.barModels)
                            {
                                // Inactive bars get no sample, but i still advances below so later
                                // bars stay paired with their own offset lists.
                                if (model.IsBarActive)
                                {
                                    for (int j = 0; j < BarIndex[i].Count; j++)//this is the lists of lists will contain 1 list if bar output is 8bit,1 list if output is 8bit-8bit, and 3 lists if output is VBO
                                   //each containing 8 bits to compose the 16/24 bit values
                                   
                                    {
                                        
                                        for (int k = 0; k < BarLengths[i][j]; k++)
                                        {
                                            
                                            BarBytes[i].Add(single_stream[BarIndex[i][j] + k]);//the result here is a list containing a list(s) depending on the VBO
                                           
                                        }

                                    }


                                    model.BarCollection.Enqueue(BarBytes[i].ToList());
                                    BarBytes[i].Clear();
                                }
                                i++;
                                
                            }
                            found_bar = true;

                        }
                        if (node.Name.Contains("XY") && !found_xy)
                        {
                            int i = 0;
                            // Unlike bars and text, each XY model receives a sample every time
                            // this block runs, with no active check.
                            foreach (XYModel model in XYModule.XYModule.XYModels)
                            {
                                for (int j = 0; j < XYIndex[i].Count; j++)
                                {

                                    for (int k = 0; k < XYLengths[i][j]; k++)
                                    {

                                        XYBytes[i].Add(single_stream[XYIndex[i][j] + k]);

                                    }


                                }


                                model.XYValues.Enqueue(XYBytes[i].ToList());
                                XYBytes[i].Clear();
                                i++;
                            }
                            found_xy = true;
                        }
                        if (node.Name.Contains("Text") && !found_text)
                        {
                            int i = 0;
                            foreach (var textModel in TextModule.TextModule1.TextModels)
                            {
                                // Same pairing as the bars: inactive text models are skipped while
                                // i still advances.
                                if (textModel.IsTextActive)
                                {
                                     for (int j = 0; j < TextIndex[i].Count; j++)
                                    {

                                        for (int k = 0; k < TextLengths[i][j]; k++)
                                        {

                                            TextBytes[i].Add(single_stream[TextIndex[i][j] + k]);

                                        }

                                    }


                                    textModel.TextCollection.Enqueue(TextBytes[i].ToList());
                                    TextBytes[i].Clear();
                                }
                               
                                i++;
                               
                            }
                            found_text = true;

                        }

                        //bar events is only in here because in the xml doc, some barevents nodes contain th substring 'bar'
                        //which would count as a text module. so this is a "just in case"
                        if (node.Name.Contains("Events") && !node.Name.Contains("BarEvents") && !found_event)
                        {
                            int i = 0;
                            foreach (var eventsModel in EventsModule.EventsModule1.EventsModels)
                            {
                                for (int j = 0; j < EventIndex[i].Count; j++)
                                {

                                    for (int k = 0; k < EventLengths[i][j]; k++)
                                    {

                                        EventBytes[i].Add(single_stream[EventIndex[i][j] + k]);

                                    }


                                }


                                eventsModel.EventsCollection.Enqueue(EventBytes[i].ToList());
                                EventBytes[i].Clear();
                                i++;
                            }
                            found_event = true;
                        }

                        //below I'm iterating over the streaming nodes which should include all the indices for all streams, though most of theseincides will be ampty atm
                        //just best/proper practice to back it up in the event of a change being made
                        switch (node.Name)
                        {
                            case "CalibrationIQS624_5":
                                // While DoCalibration is false nothing is added, so no calibration
                                // samples pile up in that time.
                                if (!CalibrationModel.calibModel.DoCalibration)
                                    break;
                                CalibrationBytes.Clear();
                                for (int i = 0; i < CalibrationIndex.Count; i++)
                                {
                                    for(var j = 0; j < CalibrationLengths[i]; j++)
                                    {
                                        CalibrationBytes.Add(single_stream[CalibrationIndex[i] + j]);
                                    }
                                }
                                // This adds a copy of the reused CalibrationBytes list, as the
                                // other modules do with ToList copies.
                                CalibrationModel.calibModel.CalibrationCollection.Add(CalibrationBytes.ToList());
                                break;
                       
                            // Interval samples go to the calibration model's IntervalCollection
                            // and are added every frame, with no DoCalibration check.
                            case "Interval":
                                IntervalBytes.Clear();
                                for (int i = 0; i < IntervalIndex.Count; i++)
                                {
                                    for (var j = 0; j < IntervalLengths[i]; j++)
                                    {
                                        IntervalBytes.Add(single_stream[IntervalIndex[i] + j]);
                                    }
                                }
                                // A copy of IntervalBytes is added, so later frames do not change
                                // what was added.
                                CalibrationModel.calibModel.IntervalCollection.Add(IntervalBytes.ToList());
                                break;
                            // Slider, Temperature, HallFlags and Keyboard samples are enqueued
                            // every frame with no enable flag, unlike calibration and logging.
                            case "Slider":
                                SliderBytes.Clear();
                                for (int i = 0; i < SliderIndex.Count; i++)
                                {
                                    for(var j = 0; j < SliderLengths[i]; j++)
                                    {
                                        SliderBytes.Add(single_stream[SliderIndex[i] + j]);
                                    }

                                }
                                //now need to bung it into the sliderModel collection
                                SliderModule.SliderModel.sliderModel.SliderValues.Enqueue(SliderBytes.ToList());
                                break;

                            case "Temperature":
                                TemperatureBytes.Clear();
                                for (int i = 0; i < TemperatureIndex.Count; i++)
                                {
                                    for (var j = 0; j < TemperatureLengths[i]; j++)
                                    {
                                        TemperatureBytes.Add(single_stream[TemperatureIndex[i] + j]);
                                    }

                                }
                                TemperatureModule.TemperatureModel.temperatureModel.TemperatureCollection.Enqueue(TemperatureBytes.ToList());
                                break;
                            case "HallFlags":
                                HallFlagsBytes.Clear();
                                for (int i = 0; i < HallFlagsIndex.Count; i++)
                                {
                                    for (var j = 0; j < HallFlagsLengths[i]; j++)
                                    {
                                        HallFlagsBytes.Add(single_stream[HallFlagsIndex[i] + j]);
                                    }

                                }

                                HallFlagsModule.HallFlagsModel.hallFlagsModel.HallFlagsQueue.Enqueue(HallFlagsBytes.ToList());
                                break;

                            case "Keyboard":
                                KeyboardBytes.Clear();
                                for (int i = 0; i < KeyboardIndex.Count; i++)
                                {
                                    for (var j = 0; j < KeyboardLengths[i]; j++)
                                    {
                                        KeyboardBytes.Add(single_stream[KeyboardIndex[i] + j]);
                                    }

                                }
                                KeyboardModule.KeyboardModel.keyboardModel.KeyboardCollection.Enqueue(KeyboardBytes.ToList());
                                break;
                            case "Logging":
                                if (!LoggingModel.logModel.DoLogging)
                                {
                                    break;
                                }
                                else
                                {
                                    // The first frame after logging is turned on records its frame
                                    // number in initial_stamp_counter; IsLoggingStart stops later
                                    // frames from overwriting it.
                                    if (!IsLoggingStart)
                                    {
                                        LoggingModel.logModel.initial_stamp_counter = stamp_counter;
                                        IsLoggingStart = true;

                                    }

                                }
                                LoggingBytes.Clear();
                                for (int i = 0; i < LoggingIndex.Count; i++)
                                {
                                    for (var j = 0; j <  LoggingLengths[i]; j++)
                                    {
                                        LoggingBytes.Add(single_stream[LoggingIndex[i] + j]);
                                    }
                                }
                                // When LoggingInterval is 0 every frame is appended; otherwise
                                // LatestLoggingSample holds only the newest frame, replaced each
                                // time.
                                if(LoggingModel.logModel.LoggingInterval == 0)
                                    LoggingModel.logModel.LoggingCollection.Add(LoggingBytes.ToList());
                                else LoggingModel.logModel.LatestLoggingSample = LoggingBytes.ToList();

                                break;

                        }

                        //next part is to setup and bung the grid/trackpad modules appropriately
                        //trackpad is a bit easier because its already completely setup by the loader. So just have to detect if the /trackpad node is preasnet, and if so add it to the collection
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null && !found_trackpad)
                        {
                            found_trackpad = true;
                            TrackpadBytes.Clear();
                            for (int i = 0; i < TrackpadIndex.Count; i++)
                            {
                                for (int j = 0; j < TrackpadLengths[i]; j++)
                                {
                                    TrackpadBytes.Add(single_stream[TrackpadIndex[i] + j]);

                                }

                            }
                             TrackpadModule.TrackpadModel.trackpadModel.TPCollection.Enqueue(TrackpadBytes.ToList());
                        }
                       
                         if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid") != null && !found_grid)

                         {
                            found_grid = true;
                            // found_grid is set even when the grid is inactive, so an inactive
                            // grid simply gets no sample for that frame.
                            if (GridModel.gridModel.IsGridActive)
                            {
                                GridBytes.Clear();
                                for (int i = 0; i < GridIndex.Count; i++)
                                {
                                    for (int j = 0; j < GridLengths[i]; j++)
                                    {
                                        GridBytes.Add(single_stream[GridIndex[i] + j]);

                                    }

                                }
                                GridModule.GridModel.gridModel.GridValues.Enqueue(GridBytes.ToList());
                            }
                            
                        }
                        // Clearing here leaves the dispatch of this frame intact because
                        // single_stream is a separate copy; after the reset the next packet must
                        // carry sequence number 0 to start a new frame.
                        updated_single_stream.Clear();
                        packetcounter_ds200 = 0;//resetting packet counter
                    }
                    // Counts frames, not packets: it advances only when a frame completes.
                    stamp_counter++;
                }

                
            }
        }
    }
}
