/*
 * Turns the IC's XML description into per-module byte maps, starts the display modules, and splits
 * each streamed frame into byte slices that are queued for each module. A consumer
 * (HandleQueue_DS200 or HandleQueue_RPI) first allocates one slot per display instance through the
 * Setup*Data methods. On the first start it fills those slots from the Index and AmountOfBytes
 * attributes through SetupModulesData and CreateModuleData. It then passes every complete frame to
 * SendDataToModules. The index and length lists, the scratch byte lists, isFirstStart and
 * stamp_counter are shared class state that these methods read and change in that order.
 */
using BackEnd;
using BarModule;
using CalibrationIQS624_5Module;
using CommonModule;
using EventsModule;
using GridModule;
using HallFlagsModule;
using KeyboardModule;
using ScopeModule;
using SliderModule;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Xml;
using TemperatureModule;
using TextModule;
using TrackpadModule;
using XYModule;

namespace CTManagerModule
{
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true when both lists hold the same set of port names, using set difference in
        /// both directions, so order, duplicates and every field other than name are ignored. For
        /// example, {COM1, COM2} against {COM2, COM1, COM1} gives two empty differences and returns
        /// true. {COM1} against {COM1, COM3} leaves COM3 in Test1 and returns false. Two empty
        /// lists return true.
        /// </summary>
        public bool CompareSerialLists(List<ComPort> list1, List<ComPort> list2)
        {

            // Test2 holds the names found in list1 but not in list2. Except also drops duplicate
            // names.
            List<string> Test2 = list1.Select(o => o.name).ToList().Except(list2.Select(o => o.name).ToList()).ToList();
            List<string> Test1 = list2.Select(o => o.name).ToList().Except(list1.Select(o => o.name).ToList()).ToList();

            bool v2 = Test2.Any();
            bool v1 = Test1.Any();

            // The lists match only when neither difference has any names.
            if (v2 == false && v1 == false)
                return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the Addresses and Lengths attributes of /IC/Streaming into the address and length
        /// lists. It then derives the total byte count and the number of 32-byte packets. A missing
        /// node or attribute causes a NullReferenceException before the flag at the end is set.
        /// </summary>
        public void SetupStreamingData()
        {
            XmlNode StreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");

            string[] Addresses = StreamingNode.Attributes["Addresses"].Value.Split(',');

            foreach (string address in Addresses)
            {
                // Every address token must contain an 'x'. The text after the first 'x' is parsed
                // as hex, so "0x1A" gives 26. A token without an 'x' throws
                // IndexOutOfRangeException.
                if (Addressing_16bit == true)
                {
                    Addresses_16bit.Add(Convert.ToUInt16(address.Split('x')[1], 16));
                }
                else
                {
                    // The value is parsed as Int32 and then cast to byte. In the default unchecked
                    // context only the low 8 bits are kept, so 0x1FF would become 0xFF.
                    Addresses_8bit.Add((byte)Convert.ToInt32(address.Split('x')[1], 16));
                }
            }

            string[] Amounts = StreamingNode.Attributes["Lengths"].Value.Split(',');

            foreach (string amount in Amounts)
            {
                Lengths.Add(int.Parse(amount));
            }

            // The total is the sum of all the configured lengths. For example, lengths 10, 20 and
            // 5 give 35 bytes.
            AmountOfBytes = Lengths.Sum();
            // The division uses double so the rounding up works: 35 / 32.0 = 1.09, and Ceiling
            // makes that 2 packets. Integer division would give 1.
            AmountOfPackets = (int)Math.Ceiling(AmountOfBytes / (double)32);

            adress_array = Addresses_8bit.ToArray();
            length_array = Lengths.ToArray();

            // The flag is set only after every attribute has parsed, so a parse exception leaves
            // it false.
            isStreamingDataSetup = true;
        }

        /// <summary>
        /// Walks the children of the streaming node. Each child with a same-named element under
        /// /IC/Modules gets its byte map filled by CreateModuleData. Scope, Bar, XY, Text and
        /// Events are matched by substring, and the nth matching node fills slot n of its kind. The
        /// slots must already exist from the Setup*Data calls, or indexing throws
        /// ArgumentOutOfRangeException. The other kinds are matched by exact name in the switch.
        /// </summary>
        public void SetupModulesData(XmlNode StreamingNode)
        {
            int scope_counter = 0;
            int bar_counter = 0;
            int xy_counter = 0;
            int text_counter = 0;
            int events_counter = 0;

            XmlNode ModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");

            foreach (XmlNode xmlNode in StreamingNode.ChildNodes)
            {
                // SelectSingleNode with a bare element name is a relative XPath, so it only finds
                // a direct child of the Modules element with the same name.
                if (xmlNode.Name.Contains("Scope") && ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    CreateModuleData(xmlNode, ScopeIndex[scope_counter], ScopeLengths[scope_counter]);
                    scope_counter++;
                }
                // A node named BarEvents contains "Bar", so it takes a Bar slot here even though
                // the Events check excludes it.
                if (xmlNode.Name.Contains("Bar") && ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    CreateModuleData(xmlNode, BarIndex[bar_counter], BarLengths[bar_counter]);
                    bar_counter++;
                }
                if (xmlNode.Name.Contains("XY") && ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    CreateModuleData(xmlNode, XYIndex[xy_counter], XYLengths[xy_counter]);
                    xy_counter++;
                }
                if (xmlNode.Name.Contains("Text") && ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    CreateModuleData(xmlNode, TextIndex[text_counter], TextLengths[text_counter]);
                    text_counter++;
                }
                // Excluding BarEvents keeps Bar-related event nodes from using up Events slots.
                if (xmlNode.Name.Contains("Events") && !xmlNode.Name.Contains("BarEvents") && ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    CreateModuleData(xmlNode, EventIndex[events_counter], EventLengths[events_counter]);
                    events_counter++;
                }
                // Nodes already handled by the substring checks also reach this switch. Names it
                // does not list fall to the default.
                if (ModuleNode.SelectSingleNode(xmlNode.Name) != null)
                {
                    switch (xmlNode.Name)
                    {
                        case "CalibrationIQS624_5":
                            CreateModuleData(xmlNode, CalibrationIndex, CalibrationLengths);
                            break;
                        case "Interval":
                            CreateModuleData(xmlNode, IntervalIndex, IntervalLengths);
                            break;
                        case "Logging":
                            CreateModuleData(xmlNode, LoggingIndex, LoggingLengths);
                            break;
                        case "Slider":
                            CreateModuleData(xmlNode, SliderIndex, SliderLengths);
                            break;
                        case "Temperature":
                            CreateModuleData(xmlNode, TemperatureIndex, TemperatureLengths);
                            break;
                        case "HallFlags":
                            CreateModuleData(xmlNode, HallFlagsIndex, HallFlagsLengths);
                            break;
                        case "Trackpad":
                            CreateModuleData(xmlNode, TrackpadIndex, TrackpadLengths);
                            break;
                        case "Keyboard":
                            CreateModuleData(xmlNode, KeyboardIndex, KeyboardLengths);
                            break;
                        case "Grid":
                            CreateModuleData(xmlNode, GridIndex, GridLengths);
                            break;
                        // Because the switch is the last statement in the loop body, continue has
                        // the same effect as break here.
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Clears both lists and refills them from the comma-separated Index and AmountOfBytes
        /// attributes. Clearing first means a repeated call replaces the map instead of adding to
        /// it. The two lists are paired by position. For example, Index="4,10" with
        /// AmountOfBytes="2,3" means frame bytes 4–5 and 10–12. SendDataToModules iterates over
        /// Indices.Count and reads Lengths[i], so Lengths needs at least as many entries as
        /// Indices.
        /// </summary>
        public void CreateModuleData(XmlNode Module, List<int> Indices, List<int> Lengths)
        {
            // The caller's field lists are passed by reference, so clearing and filling them here
            // changes the shared module maps directly.
            Indices.Clear();
            Lengths.Clear();

            if (Module.Attributes["Index"].Value.Contains(","))
            {
                string[] indices = Module.Attributes["Index"].Value.Split(',');


                foreach (string index in indices)
                {
                    Indices.Add(int.Parse(index));
                }
            }
            else
                Indices.Add(int.Parse(Module.Attributes["Index"].Value));

            // A missing attribute causes a NullReferenceException, and a non-numeric entry makes
            // int.Parse throw a FormatException.
            if (Module.Attributes["AmountOfBytes"].Value.Contains(","))
            {
                string[] lengths = Module.Attributes["AmountOfBytes"].Value.Split(',');

                foreach (string length in lengths)
                {
                    Lengths.Add(int.Parse(length));
                }
            }
            else
                Lengths.Add(int.Parse(Module.Attributes["AmountOfBytes"].Value));
        }

        /// <summary>
        /// Starts each module listed under /IC/Modules and then switches the UI into its running
        /// state. For the multi-instance kinds, one matching node starts every model instance of
        /// that kind.
        /// </summary>
        public void StartListeningForDataInModules()
        {
            XmlNode ModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            bool scopeModuleStart = false;
            bool barModuleStart = false;
            bool xyModuleStart = false;
            bool textModuleStart = false;
            bool eventsModuleStart = false;

            foreach (XmlNode xmlNode in ModuleNode.ChildNodes)
            {
                // The flag makes nodes such as two Scope entries start all scope models only once,
                // not once per node.
                if (xmlNode.Name.Contains("Scope") && scopeModuleStart == false)
                {
                    foreach (ScopeModel scopeModel in ScopeModule.ScopeModule1.scopeModels)
                    {
                        scopeModel.StartScope();
                    }
                    scopeModuleStart = true;
                }
                // As in SetupModulesData, a BarEvents node also counts as a Bar match here.
                if (xmlNode.Name.Contains("Bar") && barModuleStart == false)
                {
                    foreach (BarModel barModel in BarModule.BarModule1.barModels)
                    {
                        barModel.StartBar();
                    }
                    barModuleStart = true;
                }
                if (xmlNode.Name.Contains("XY") && xyModuleStart == false)
                {
                    foreach (XYModel xyModel in XYModule.XYModule.XYModels)
                    {
                        xyModel.StartXY();
                    }
                    xyModuleStart = true;
                }
                if (xmlNode.Name.Contains("Text") && textModuleStart == false)
                {
                    foreach (TextModel textModel in TextModule.TextModule1.TextModels)
                    {
                        textModel.StartText();
                    }
                    textModuleStart = true;
                }
                if (xmlNode.Name.Contains("Events") && !xmlNode.Name.Contains("BarEvents") && eventsModuleStart == false)
                {
                    foreach (EventsModule.EventsModel eventsModel in EventsModule.EventsModule1.EventsModels)
                    {
                        eventsModel.StartEvents();
                    }
                    eventsModuleStart = true;
                }
                switch (xmlNode.Name)
                {
                    case "CalibrationIQS624_5":
                        // The calibration button is enabled before the interval is started.
                        CalibrationIQS624_5Module.CalibrationModel.calibModel.CalibrationButtonEnabled = true;
                        CalibrationIQS624_5Module.CalibrationModel.calibModel?.StartInterval();
                        break;
                    case "Buttons":
                        ButtonsModule.ButtonsModel.buttonsModel.ButtonsEnabled = true;
                        break;
                    case "Tree":
                        TreeSettingsModule.TreeSettingsModel.treeModel.TreeButtonEnabled = true;
                        break;
                    case "Logging":
                        // When logging is already requested it starts immediately. Otherwise the
                        // start button and output settings are enabled so logging can be started
                        // later.
                        if (LoggingModel.logModel.DoLogging == true)
                        {
                            LoggingModel.logModel?.StartLogging();
                        }
                        else
                        {
                            LoggingModel.logModel.StartLoggingButtonEnabled = true;
                            LoggingModel.logModel.OutputSettingsEnabled = true;
                        }
                        break;
                    case "Slider":
                        SliderModel.sliderModel?.StartSlider();
                        break;
                    case "Temperature":
                        TemperatureModel.temperatureModel?.StartTemperature();
                        break;
                    case "HallFlags":
                        HallFlagsModel.hallFlagsModel?.StartHallFlags();
                        break;
                    case "Trackpad":
                        TrackpadModel.trackpadModel?.StartTrackpad();
                        break;
                    case "Grid":
                        GridModel.gridModel?.StartGrid();
                        break;
                    case "Keyboard":
                        KeyboardModel.keyboardModel?.StartKeyboard();
                        break;
                    default:
                        break;
                }
            }


            // Once the modules are running, Start is disabled, Stop is enabled and the device list
            // is locked.
            HFileButtonEnabled = true;
            StartButton = false;
            StopButton = true;
            DeviceListActive = false;

        }

        /// <summary>
        /// Copies slices of one complete frame into each module's queue. A slice joins, for each
        /// index/length pair, the bytes frame[index] through frame[index + length − 1]. For
        /// example, ScopeIndex[0] = [4, 10] with ScopeLengths[0] = [2, 1] enqueues bytes 4, 5 and
        /// 10 as one 3-byte list. An index beyond the frame throws ArgumentOutOfRangeException, and
        /// the modules later in the walk receive nothing for that frame.
        /// </summary>
        public void SendDataToModules(List<byte> StreamedBytes, XmlNode StreamingNode)
        {
            bool scopeModuleStart = false;
            bool barModuleStart = false;
            bool xyModuleStart = false;
            bool textModuleStart = false;
            bool eventsModuleStart = false;

            List<byte> StreamedBytes_local = new List<byte>();
            // All slices are read from this copy, not from the caller's list.
            StreamedBytes_local = StreamedBytes.ToList().GetRange(0, StreamedBytes.Count);

            foreach (XmlNode xmlNode in StreamingNode.ChildNodes)
            {
                // Each multi-instance kind is sliced once per frame, however many nodes match it.
                // The counter pairs the models in list order with the slots that SetupModulesData
                // filled in node order, so the two orders must agree.
                if (xmlNode.Name.Contains("Scope") && scopeModuleStart == false)
                {
                    int scope_counter = 0;
                    foreach (ScopeModel scopeModel in ScopeModule.ScopeModule1.scopeModels)
                    {
                        for (int i = 0; i < ScopeIndex[scope_counter].Count; i++)
                        {
                            for (int j = 0; j < ScopeLengths[scope_counter][i]; j++)
                            {
                                ScopeBytes[scope_counter].Add(StreamedBytes_local[ScopeIndex[scope_counter][i] + j]);
                            }
                        }
                        // ToList queues a copy, so clearing the scratch list on the next line does
                        // not empty the queued sample.
                        scopeModel.ScopeCollection.Enqueue(ScopeBytes[scope_counter].ToList());
                        ScopeBytes[scope_counter].Clear();
                        scope_counter++;
                    }
                    scopeModuleStart = true;
                }
                if (xmlNode.Name.Contains("Bar") && barModuleStart == false)
                {
                    int bar_counter = 0;
                    foreach (BarModel barModel in BarModule.BarModule1.barModels)
                    {
                        // An inactive bar gets no sample, but the counter still advances so the
                        // bars after it keep their own slots.
                        if (barModel.IsBarActive == true)
                        {
                            for (int i = 0; i < BarIndex[bar_counter].Count; i++)
                            {
                                for (int j = 0; j < BarLengths[bar_counter][i]; j++)
                                {
                                    BarBytes[bar_counter].Add(StreamedBytes_local[BarIndex[bar_counter][i] + j]);
                                }
                            }
                            barModel.BarCollection.Enqueue(BarBytes[bar_counter].ToList());
                            BarBytes[bar_counter].Clear();
                        }
                        bar_counter++;
                    }
                    barModuleStart = true;
                }
                if (xmlNode.Name.Contains("XY") && xyModuleStart == false)
                {
                    int xy_counter = 0;
                    foreach (XYModel xyModel in XYModule.XYModule.XYModels)
                    {
                        for (int i = 0; i < XYIndex[xy_counter].Count; i++)
                        {
                            for (int j = 0; j < XYLengths[xy_counter][i]; j++)
                            {
                                XYBytes[xy_counter].Add(StreamedBytes_local[XYIndex[xy_counter][i] + j]);
                            }
                        }
                        xyModel.XYValues.Enqueue(XYBytes[xy_counter].ToList());
                        XYBytes[xy_counter].Clear();
                        xy_counter++;
                    }
                    xyModuleStart = true;
                }
                if (xmlNode.Name.Contains("Text") && textModuleStart == false)
                {

                    int text_counter = 0;
                    foreach (TextModel textModel in TextModule.TextModule1.TextModels)
                    {
                        // Inactive text models are skipped in the same way while the slot counter
                        // still advances.
                        if (textModel.IsTextActive == true)
                        {
                            for (int i = 0; i < TextIndex[text_counter].Count; i++)
                            {
                                for (int j = 0; j < TextLengths[text_counter][i]; j++)
                                {
                                    TextBytes[text_counter].Add(StreamedBytes_local[TextIndex[text_counter][i] + j]);
                                }
                            }
                            textModel.TextCollection.Enqueue(TextBytes[text_counter].ToList());
                            TextBytes[text_counter].Clear();
                        }
                        text_counter++;
                    }
                    textModuleStart = true;
                }
                if (xmlNode.Name.Contains("Events") && !xmlNode.Name.Contains("BarEvents") && eventsModuleStart == false)
                {
                    int events_counter = 0;
                    foreach (EventsModel eventsModel in EventsModule.EventsModule1.EventsModels)
                    {
                        for (int i = 0; i < EventIndex[events_counter].Count; i++)
                        {
                            for (int j = 0; j < EventLengths[events_counter][i]; j++)
                            {
                                EventBytes[events_counter].Add(StreamedBytes_local[EventIndex[events_counter][i] + j]);
                            }
                        }
                        eventsModel.EventsCollection.Enqueue(EventBytes[events_counter].ToList());
                        EventBytes[events_counter].Clear();
                        events_counter++;
                    }
                    eventsModuleStart = true;
                }
                switch (xmlNode.Name)
                {
                    case "CalibrationIQS624_5":
                        // Calibration slices are taken only while calibration is running.
                        if (CalibrationModel.calibModel.DoCalibration)
                        {
                            CalibrationBytes.Clear();
                            for (int i = 0; i < CalibrationIndex.Count; i++)
                            {
                                for (int j = 0; j < CalibrationLengths[i]; j++)
                                {
                                    CalibrationBytes.Add(StreamedBytes_local[CalibrationIndex[i] + j]);
                                }
                            }
                            // A copy of the shared CalibrationBytes list is added, so clearing and
                            // refilling it on the next frame leaves this sample intact.
                            CalibrationModel.calibModel.CalibrationCollection.Add(CalibrationBytes.ToList());
                        }
                        break;
                    case "Interval":
                        // Interval data is sliced on every frame and goes into the calibration
                        // model's IntervalCollection.
                        IntervalBytes.Clear();
                        for (int i = 0; i < IntervalIndex.Count; i++)
                        {
                            for (int j = 0; j < IntervalLengths[i]; j++)
                            {
                                IntervalBytes.Add(StreamedBytes_local[IntervalIndex[i] + j]);
                            }
                        }
                        // A copy of IntervalBytes is added as well, so the next frame does not
                        // overwrite it.
                        CalibrationModel.calibModel.IntervalCollection.Add(IntervalBytes.ToList());
                        break;
                    case "Slider":
                        // The single-instance scratch lists are cleared before they are filled.
                        // The per-instance lists above are cleared after their copy is queued.
                        SliderBytes.Clear();
                        for (int i = 0; i < SliderIndex.Count; i++)
                        {
                            for (int j = 0; j < SliderLengths[i]; j++)
                            {
                                SliderBytes.Add(StreamedBytes_local[SliderIndex[i] + j]);
                            }
                        }
                        SliderModel.sliderModel.SliderValues.Enqueue(SliderBytes.ToList());
                        break;
                    case "Temperature":
                        TemperatureBytes.Clear();
                        for (int i = 0; i < TemperatureIndex.Count; i++)
                        {
                            for (int j = 0; j < TemperatureLengths[i]; j++)
                            {
                                TemperatureBytes.Add(StreamedBytes_local[TemperatureIndex[i] + j]);
                            }
                        }
                        TemperatureModel.temperatureModel.TemperatureCollection.Enqueue(TemperatureBytes.ToList());
                        break;
                    case "Keyboard":
                        KeyboardBytes.Clear();
                        for (int i = 0; i < KeyboardIndex.Count; i++)
                        {
                            for (int j = 0; j < KeyboardLengths[i]; j++)
                            {
                                KeyboardBytes.Add(StreamedBytes_local[KeyboardIndex[i] + j]);
                            }
                        }
                        KeyboardModel.keyboardModel?.KeyboardCollection.Enqueue(KeyboardBytes.ToList());
                        break;
                    case "HallFlags":
                        HallFlagsBytes.Clear();
                        for (int i = 0; i < HallFlagsIndex.Count; i++)
                        {
                            for (int j = 0; j < HallFlagsLengths[i]; j++)
                            {
                                HallFlagsBytes.Add(StreamedBytes_local[HallFlagsIndex[i] + j]);
                            }
                        }
                        HallFlagsModel.hallFlagsModel.HallFlagsQueue.Enqueue(HallFlagsBytes.ToList());
                        break;
                    case "Logging":
                        if (LoggingModel.logModel.DoLogging == true)
                        {
                            // On the first logged frame, the current stamp_counter is recorded as
                            // the log's starting stamp. IsLoggingStart then stays true so later
                            // frames do not overwrite it.
                            if (IsLoggingStart == false)
                            {
                                LoggingModel.logModel.initial_stamp_counter = stamp_counter;
                                IsLoggingStart = true;
                            }

                            for (int i = 0; i < LoggingIndex.Count; i++)
                            {
                                for (int j = 0; j < LoggingLengths[i]; j++)
                                {
                                    LoggingBytes.Add(StreamedBytes_local[LoggingIndex[i] + j]);
                                }
                            }

                            // With an interval of 0, every frame is appended to the log
                            // collection. Otherwise only the latest sample is kept, and it is
                            // replaced on each frame.
                            if (LoggingModel.logModel.LoggingInterval == 0)
                            {
                                LoggingModel.logModel.LoggingCollection.Add(LoggingBytes.ToList());
                            }
                            else
                            {
                                LoggingModel.logModel.LatestLoggingSample = LoggingBytes.ToList();
                            }
                            // LoggingBytes is filled without being cleared first, so it must be
                            // cleared here after its copy is taken.
                            LoggingBytes.Clear();
                        }
                        break;
                    default:
                        // Child names the switch does not list are skipped.
                        continue;
                }

            }

            // Trackpad and Grid are sliced after the loop, based only on whether they appear under
            // /IC/Modules, whether or not the streaming node has a child for them. Grid also
            // requires IsGridActive.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
            {
                TrackpadBytes.Clear();
                for (int i = 0; i < TrackpadIndex.Count; i++)
                {
                    for (int j = 0; j < TrackpadLengths[i]; j++)
                    {
                        TrackpadBytes.Add(StreamedBytes_local[TrackpadIndex[i] + j]);
                    }
                }
                TrackpadModel.trackpadModel.TPCollection.Enqueue(TrackpadBytes.ToList());
            }

            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid") != null && GridModel.gridModel.IsGridActive == true)
            {
                GridBytes.Clear();
                for (int i = 0; i < GridIndex.Count; i++)
                {
                    for (int j = 0; j < GridLengths[i]; j++)
                    {
                        GridBytes.Add(StreamedBytes_local[GridIndex[i] + j]);
                    }
                }
                GridModel.gridModel.GridValues.Enqueue(GridBytes.ToList());
            }
        }

        /// <summary>
        /// Appends one empty index list, length list and scratch byte list for each scope model, so
        /// slot n belongs to the nth model. This must run before SetupModulesData fills the slots
        /// and before SendDataToModules reads them.
        /// </summary>
        public void SetupScopeData()
        {
            foreach (ScopeModel scopeModel in ScopeModule.ScopeModule1.scopeModels)
            {
                ScopeIndex.Add(new List<int>());
                ScopeLengths.Add(new List<int>());
                ScopeBytes.Add(new List<byte>());
            }
        }

        /// <summary>
        /// Allocates one slot per bar model, in the same way as for scopes.
        /// </summary>
        public void SetupBarData()
        {
            foreach (BarModel barModel in BarModule.BarModule1.barModels)
            {
                BarIndex.Add(new List<int>());
                BarLengths.Add(new List<int>());
                BarBytes.Add(new List<byte>());
            }
        }

        /// <summary>
        /// Allocates one slot per XY model.
        /// </summary>
        public void SetupXYData()
        {
            foreach (XYModel xyModel in XYModule.XYModule.XYModels)
            {
                XYIndex.Add(new List<int>());
                XYLengths.Add(new List<int>());
                XYBytes.Add(new List<byte>());
            }
        }

        /// <summary>
        /// Allocates one slot per text model.
        /// </summary>
        public void SetupTextData()
        {
            foreach (TextModel textModel in TextModule.TextModule1.TextModels)
            {
                TextIndex.Add(new List<int>());
                TextLengths.Add(new List<int>());
                TextBytes.Add(new List<byte>());
            }
        }

        /// <summary>
        /// Allocates one slot per events model.
        /// </summary>
        public void SetupEventsData()
        {
            foreach (EventsModule.EventsModel eventsModel in EventsModule.EventsModule1.EventsModels)
            {
                EventIndex.Add(new List<int>());
                EventLengths.Add(new List<int>());
                EventBytes.Add(new List<byte>());
            }
        }

        /// <summary>
        /// Its signature fits a BackgroundWorker DoWork handler. It blocks on the device's
        /// BlockingCollection until that collection is marked complete, building frames from
        /// packets and sending each complete frame on.
        /// </summary>
        private void HandleQueue_DS200(Object sender, DoWorkEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            XmlNode StreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");

            SetupScopeData();
            SetupBarData();
            SetupXYData();
            SetupTextData();
            SetupEventsData();

            // Module byte maps are built only on the first start. Later runs reuse the existing
            // index and length lists.
            if (isFirstStart == true)
            {
                SetupModulesData(StreamingNode);
                isFirstStart = false;
            }

            packetcounter_ds200 = 0;

            // Each packet carries a counter in byte 0, an identifier in byte 1, and payload from
            // byte 2 on. The payload is appended only when the identifier matches the next
            // expected entry in StreamingIdentifiers. Any other packet is ignored and does not
            // move the expected position. For example, with identifiers [0xA, 0xB], a 0xA packet
            // and then a 0xB packet complete one frame made of both payloads.
            foreach (byte[] bytes in device.ds200.streaming_queue.GetConsumingEnumerable())
            {
                packetcounter_ds200 = bytes[0];
                if (streamingidentifierscounter_ds200 < device.ds200.StreamingIdentifiers.Count && device.ds200.StreamingIdentifiers[streamingidentifierscounter_ds200] == bytes[1])
                {
                    List<byte> list = bytes.Skip(2).ToList();
                    StreamedBytes_DS200.AddRange(list);
                    streamingidentifierscounter_ds200++;
                }
                // After all identifiers have been seen, the frame is timestamped at the current
                // time plus 3 ms under stamp_counter and sent. The assembly state is then reset
                // for the next frame.
                if (streamingidentifierscounter_ds200 == device.ds200.StreamingIdentifiers.Count)
                {
                    DateTime time = DateTime.Now.AddMilliseconds(3);
                    ScopeModule.TimestampConverter.seriesTimeMaps.Add(stamp_counter, time);

                    // Any exception from slicing is discarded. The consumer loop keeps running,
                    // and stamp_counter still advances for the failed frame.
                    try
                    {
                        SendDataToModules(StreamedBytes_DS200, StreamingNode);
                    }
                    catch (Exception)
                    {
                    }

                    stamp_counter++;
                    StreamedBytes_DS200.Clear();
                    packetcounter_ds200 = 0;
                    streamingidentifierscounter_ds200 = 0;
                }

            }
        }

        /// <summary>
        /// Each queue item from this device is treated as one full frame. There is no identifier
        /// assembly, no timestamp map entry and no stamp_counter increment. The same first-start
        /// setup as the DS200 path is done before the loop.
        /// </summary>
        private void HandleQueue_RPI()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            XmlNode StreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");

            SetupScopeData();
            SetupBarData();
            SetupXYData();
            SetupTextData();
            SetupEventsData();

            if (isFirstStart == true)
            {
                SetupModulesData(StreamingNode);
                isFirstStart = false;
            }

            foreach (byte[] bytes in device.raspberryPiPicoW.streaming_queue.GetConsumingEnumerable())
            {
                try
                {
                    // Exceptions are discarded so that one malformed frame does not end the
                    // blocking consumer loop.
                    SendDataToModules(bytes.ToList(), StreamingNode);
                }
                catch { }
            }
        }
    }
}
