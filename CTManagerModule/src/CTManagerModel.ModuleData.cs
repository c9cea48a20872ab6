/*
 * Takes the frames a device streams and hands each module its own bytes, using the layout
 * described in the loaded IC XML document. SetupStreamingData reads the stream's address and
 * length lists. The Setup*Data methods give each Scope, Bar, XY, Text and Events model its own
 * index, length and byte-buffer slot. SetupModulesData then fills those slots and the
 * single-module lists through CreateModuleData. HandleQueue_DS200 and HandleQueue_RPI drain a
 * device queue, build a complete sample, map stamp_counter to a time and pass the sample to
 * SendDataToModules, which copies byte ranges into each module's queue. The slots must exist
 * before SetupModulesData indexes them, so the queue handlers call the Setup*Data methods first.
 */
using BackEnd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;

using BarModule;
using CalibrationIQS624_5Module;
using CommonModule;
using EventsModule;
using ScopeModule;
using TextModule;
using System.Collections.Concurrent;
using System.ComponentModel;
using XYModule;
using System.Windows.Media.TextFormatting;
using Prism.Services.Dialogs;
using GridModule;
using HidSharp;
using TreeSettingsModule;
using TrackpadModule;
using HallFlagsModule;
using TemperatureModule;
using KeyboardModule;
using ButtonsModule;
using System.Dynamic;

namespace CTManagerModule
{
    public partial class CTManagerModel : INotifyPropertyChanged
    {
        // compares 2 lists of HIDe devices
        public bool CompareLists (List<HidDevice> list1, List<HidDevice> list2)
        {
            // Holds the serial numbers found in list1 but not in list2. The next line holds the
            // reverse. Except works on distinct values, so order and duplicates do not matter:
            // serials {A,B} against {B,A,A} give two empty results.
            List<string> serialsStillConnected = list1.Select(o => o.SerialNumber).ToList().Except(list2.Select(o => o.SerialNumber).ToList()).ToList();
            List<string> newDevicesConnected = list2.Select(o => o.SerialNumber).ToList().Except(list1.Select(o => o.SerialNumber).ToList()).ToList();
           
            // True only when neither list has a serial number the other lacks, so both lists hold
            // the same set of serials.
            return !(serialsStillConnected.Any() || newDevicesConnected.Any()); 
        }

        // compares 2 lists of Serial Comports
        public bool CompareSerialLists(List<ComPort> list1, List<ComPort> list2)
        {
            // Works like CompareLists but matches ports by name, and returns true when both lists
            // hold the same set of names.
            List<string> serialsStillConnected = list1.Select(o => o.name).ToList().Except(list2.Select(o => o.name).ToList()).ToList();
            List<string> newDevicesConnected = list2.Select(o => o.name).ToList().Except(list1.Select(o => o.name).ToList()).ToList();

            return !(serialsStillConnected.Any() || newDevicesConnected.Any());
        }

        //Extract streaming data information from IC.xml file
        public void SetupStreamingData()
        {
            // Needs an /IC/Streaming element in the current IC document, with both an Addresses
            // attribute and a Lengths attribute holding comma-separated lists.
            XmlNode Streaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            string[] Addresses = Streaming.Attributes["Addresses"].Value.Split(',');
            string[] Lengths = Streaming.Attributes["Lengths"].Value.Split(',');

            // Each address is appended to whichever list the addressing mode selects. The lists
            // are not cleared first, so calling this method again adds to what is already there.
            foreach (var Address in Addresses)
            {
                if (Addressing_16bit)
                {
                    // Only the text after the 'x' is parsed, as hex, so each entry must have the
                    // "0x" form: "0x1A" becomes 26. An entry with no 'x' has no second part to
                    // parse.
                    Addresses_16bit.Add(Convert.ToUInt16(Address.Split('x')[1], 16));
                }
                else
                {
                    // In the default unchecked context, the cast keeps only the low 8 bits of the
                    // parsed value.
                    Addresses_8bit.Add((byte)Convert.ToInt32(Address.Split('x')[1], 16));
                }
            }

            foreach (var Length in Lengths)
            {
                // int.Parse accepts surrounding whitespace, so a list written as "10, 6" still
                // parses. Like the address lists, this.Lengths is appended to rather than
                // replaced.
                this.Lengths.Add(int.Parse(Length));
            }

            // The total byte count is split into 32-byte packets, rounding up: lengths summing to
            // 70 give 70/32 = 2.1875, so 3 packets.
            AmountOfBytes = this.Lengths.Sum();
            AmountOfPackets = (int)Math.Ceiling(AmountOfBytes / 32.0);
            // Built from the 8-bit list only. In 16-bit mode the parsed addresses are held in
            // Addresses_16bit instead.
            adress_array = Addresses_8bit.ToArray();
            length_array = this.Lengths.ToArray();

            isStreamingDataSetup = true;
        }

        //Extract index and # bytes per index from IC.xml file
        public void SetupModulesData(XmlNode StreamingNode)
        {
            // One counter for each multi-instance kind, so the nth matching child of the streaming
            // node fills the nth slot of that kind. Enough slots must already exist, which the
            // Setup*Data methods provide.
            int scopeIndex = 0, barIndex = 0, xyIndex = 0, textIndex = 0, eventIndex = 0;
            // A module's layout is read only if that module is also declared under /IC/Modules.
            // Children of the streaming node with no matching element there are skipped.
            XmlNode ModulesNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");

            foreach (XmlNode Module in StreamingNode.ChildNodes)
            {
                // A substring test, so several instances such as two Scope-named children each
                // match and take consecutive slots.
                if (Module.Name.Contains("Scope") && ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    CreateModuleData(Module, ScopeIndex[scopeIndex], ScopeLengths[scopeIndex]);
                    scopeIndex += 1;
                }

                // A name containing "BarEvents" also matches here, so a BarEvents block is laid
                // out as a Bar slot.
                if (Module.Name.Contains("Bar") && ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    CreateModuleData(Module, BarIndex[barIndex], BarLengths[barIndex]);
                    barIndex += 1;
                }

                if (Module.Name.Contains("XY") && ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    CreateModuleData(Module, XYIndex[xyIndex], XYLengths[xyIndex]);
                    xyIndex += 1;
                }

                if (Module.Name.Contains("Text") && ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    CreateModuleData(Module, TextIndex[textIndex], TextLengths[textIndex]);
                    textIndex += 1;
                }

                // Excludes BarEvents, which the Bar test above already claimed, so it cannot take
                // an Events slot as well.
                if (Module.Name.Contains("Events") && !Module.Name.Contains("BarEvents") && ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    CreateModuleData(Module, EventIndex[eventIndex], EventLengths[eventIndex]);
                    eventIndex += 1;
                }

                // The single-instance modules are matched on their exact name. Each writes into
                // one index list and one length list, not into per-model slots.
                if (ModulesNode.SelectSingleNode(Module.Name) != null)
                {
                    switch (Module.Name)
                    {
                        case "CalibrationIQS624_5":
                            CreateModuleData(Module, CalibrationIndex, CalibrationLengths);
                            break;
                        case "Interval":
                            CreateModuleData(Module, IntervalIndex, IntervalLengths);
                            break;
                        case "Logging":
                            CreateModuleData(Module, LoggingIndex, LoggingLengths);
                            break;
                        case "Slider":
                            CreateModuleData(Module, SliderIndex, SliderLengths);
                            break;
                        case "Temperature":
                            CreateModuleData(Module, TemperatureIndex, TemperatureLengths);
                            break;
                        case "HallFlags":
                            CreateModuleData(Module, HallFlagsIndex, HallFlagsLengths);
                            break;
                        case "Trackpad":
                            CreateModuleData(Module, TrackpadIndex, TrackpadLengths);
                            break;
                        case "Keyboard":
                            CreateModuleData(Module, KeyboardIndex, KeyboardLengths);
                            break;
                        case "Grid":
                            CreateModuleData(Module, GridIndex, GridLengths);
                            break;
                    }
                }
            }
        }

        //For 1 Module: extract index and # bytes per index from IC.xml file
        public void CreateModuleData(XmlNode Module ,List<int> Indices, List<int> Lengths)
        {
            // Both lists are emptied first, so a repeated call replaces the old layout instead of
            // adding to it. The Index and AmountOfBytes attributes are both required.
            Indices.Clear();
            Lengths.Clear();

            //Extract Indices of Module Data bytes from the Streaming Data
            if (Module.Attributes["Index"].Value.Contains(","))
            {
                // Index="4,20" with AmountOfBytes="6,6" gives Indices [4,20] and Lengths [6,6],
                // meaning bytes 4 to 9 and 20 to 25 of a sample. Readers walk Indices and look up
                // Lengths at the same position, so Lengths needs at least as many entries as
                // Indices.
                foreach (var index in Module.Attributes["Index"].Value.Split(','))
                {
                    Indices.Add(int.Parse(index));
                }
            }
            else
            {
                Indices.Add(int.Parse(Module.Attributes["Index"].Value));
            }

            //Extract the amount of bytes per index from the Streaming Data
            if (Module.Attributes["AmountOfBytes"].Value.Contains(","))
            {
                foreach (var nBytes in Module.Attributes["AmountOfBytes"].Value.Split(','))
                {
                    Lengths.Add(int.Parse(nBytes));
                }
            }
            else
            {
                Lengths.Add(int.Parse(Module.Attributes["AmountOfBytes"].Value));
            }
        }

        //Starts the signal processes for the different modules.
        //Streaming data will now be added to the module queue
        public void StartListeningForDataInModules()
        {
            // Walks the declared modules rather than the streaming layout, so a module starts here
            // even if it has no bytes in the stream.
            XmlNode ModulesNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");

            // One flag for each multi-instance kind, so that several children such as Scope1 and
            // Scope2 start that kind's models only once.
            bool ScopeSignalProcessStarted = false;
            bool BarSignalProcessStarted = false;
            bool XYSignalProcessStarted = false;
            bool TextSignalProcessStarted = false;
            bool EventsSignalProcessStarted = false;
            
            foreach (XmlNode Module in ModulesNode.ChildNodes)
            {
                if (Module.Name.Contains("Scope") && !ScopeSignalProcessStarted)
                {
                    // Starts every scope model, whichever scope-named child triggered the branch.
                    foreach (ScopeModel scopeModel in ScopeModule1.scopeModels)
                    {
                        scopeModel.StartScope();
                    }
                    ScopeSignalProcessStarted = true;
                }

                // Also matches names containing "BarEvents".
                if (Module.Name.Contains("Bar") && !BarSignalProcessStarted)
                {
                    foreach (BarModel barModel in BarModule1.barModels)
                    {
                        barModel.StartBar();
                    }

                    BarSignalProcessStarted = true;
                }

                if (Module.Name.Contains("XY") && !XYSignalProcessStarted)
                {
                    foreach (XYModel xyModel in XYModule.XYModule.XYModels)
                    {
                        xyModel.StartXY();
                    }

                    XYSignalProcessStarted = true;
                }

                if (Module.Name.Contains("Text") && !TextSignalProcessStarted)
                {
                    foreach (TextModel textModel in TextModule1.TextModels)
                    {
                        textModel.StartText();
                    }

                    TextSignalProcessStarted = true;
                }

                if (Module.Name.Contains("Events") && !Module.Name.Contains("BarEvents") && !EventsSignalProcessStarted)
                {
                    foreach (EventsModel eventsModel in EventsModule1.EventsModels)
                    {
                        eventsModel.StartEvents();
                    }

                    EventsSignalProcessStarted = true;
                }

                // Each single-instance module is matched on its exact name. Most of them are
                // started through a null-conditional call, so a module with no model instance is
                // skipped.
                switch (Module.Name)
                {
                    case "CalibrationIQS624_5":
                        CalibrationModel.calibModel.CalibrationButtonEnabled = true;
                        // Starts the calibration model's interval processing once its button has
                        // been enabled.
                        CalibrationModel.calibModel?.StartInterval();
                        break;
                    case "Buttons":
                        // The Buttons and Tree entries only enable their buttons. Nothing here
                        // starts a process for them.
                        ButtonsModel.buttonsModel.ButtonsEnabled = true;
                        break;
                    case "Tree":
                        TreeSettingsModel.treeModel.TreeButtonEnabled = true;
                        break;
                    case "Logging":
                        // With DoLogging set, logging starts once the start-up settings read is done
                        // (StartStreamingReadSettings). Otherwise only its start button and output settings are enabled.
                        if (!LoggingModel.logModel.DoLogging)
                        {
                            LoggingModel.logModel.StartLoggingButtonEnabled = true;
                            LoggingModel.logModel.OutputSettingsEnabled = true;
                        }

                        break;
                    case "Slider":
                        SliderModule.SliderModel.sliderModel?.StartSlider();
                        break;

                    case "Temperature":
                        TemperatureModule.TemperatureModel.temperatureModel?.StartTemperature();
                        break;

                    case "HallFlags":
                        HallFlagsModule.HallFlagsModel.hallFlagsModel?.StartHallFlags();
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
                }
            }

            // Once every module has started, the UI moves to the running state: the H-file button
            // and Stop are enabled, Start is disabled and the device list is locked.
            HFileButtonEnabled = true;
            StartButton = false;
            StopButton = true;
            DeviceListActive = false;
        }

        //Extract module data from StreamedBytes and send to corresponding modules
        public void SendDataToModules(List<byte> StreamedBytes, XmlNode StreamingNode)
        {
            // Reset on every call, so each multi-instance kind is sent once per sample, even when
            // several streaming children match its name.
            bool ScopeDataSent = false;
            bool BarDataSent = false;
            bool XYDataSent = false;
            bool TextDataSent = false;
            bool EventsDataSent = false;
            // The slicing below reads from this copy, not from the caller's list.
            List<byte> TempStreamedBytes = StreamedBytes.ToList();

            foreach (XmlNode Module in StreamingNode.ChildNodes)
            {
                // Every scope model gets its bytes in model order. ScopeIndex[0]=[0,8] with
                // ScopeLengths[0]=[2,2] queues bytes 0, 1, 8 and 9, in that order.
                if (Module.Name.Contains("Scope") && !ScopeDataSent)
                {
                    int scopeindex = 0;
                    foreach (ScopeModel scopeModel in ScopeModule1.scopeModels)
                    {
                        //put the necessary bytes from the streamedbytes list into the scopebytes list
                        for (int j = 0; j < ScopeIndex[scopeindex].Count; j++)
                        {
                            //If the scope has multiple channels it has multiple chunks of data per streaming package
                            for (int k = 0; k < ScopeLengths[scopeindex][j]; k++)
                                ScopeBytes[scopeindex].Add(TempStreamedBytes[ScopeIndex[scopeindex][j] + k]);
                        }
                        // A copy is queued, so clearing the reused buffer straight afterwards
                        // leaves the queued data unchanged.
                        scopeModel.ScopeCollection.Enqueue(ScopeBytes[scopeindex].ToList());
                        ScopeBytes[scopeindex].Clear();
                        scopeindex++;
                    }

                    ScopeDataSent = true;
                }

                // Only active bars get data, but the slot counter moves on for every model so that
                // slot n still belongs to bar model n.
                if (Module.Name.Contains("Bar") && !BarDataSent)
                {
                    int barIndex = 0;
                    foreach (BarModel barModel in BarModule1.barModels)
                    {
                        //put the necessary bytes from the StreamedBytes list into the barbytes list
                        if (barModel.IsBarActive)
                        {
                            for (int j = 0; j < BarIndex[barIndex].Count; j++)
                            {
                                //If the bar has multiple channels it has multiple chunks of data per streaming package
                                for (int k = 0; k < BarLengths[barIndex][j]; k++)
                                    BarBytes[barIndex].Add(TempStreamedBytes[BarIndex[barIndex][j] + k]);
                            }
                            barModel.BarCollection.Enqueue(BarBytes[barIndex].ToList());
                            BarBytes[barIndex].Clear();
                        }
                        barIndex++;
                    }

                    BarDataSent = true;
                }

                // Every XY model gets a slice in model order, built the same way as for the
                // scopes.
                if (Module.Name.Contains("XY") && !XYDataSent)
                {
                    int xyIndex = 0;
                    foreach (XYModel xyModel in XYModule.XYModule.XYModels)
                    {
                        //put the necessary bytes from the StreamedBytes list into the XYBytes list
                        for (int j = 0; j < XYIndex[xyIndex].Count; j++)
                        {
                            //If the XY graph has multiple channels it has multiple chunks of data per streaming package
                            for (int k = 0; k < XYLengths[xyIndex][j]; k++)
                                XYBytes[xyIndex].Add(TempStreamedBytes[XYIndex[xyIndex][j] + k]);
                        }
                        xyModel.XYValues.Enqueue(XYBytes[xyIndex].ToList());
                        XYBytes[xyIndex].Clear();
                        xyIndex++;
                    }

                    XYDataSent = true;
                }

                // Only active text models get data. The slot counter still moves on for each model
                // so the slots stay lined up.
                if (Module.Name.Contains("Text") && !TextDataSent)
                {
                    int textIndex = 0;
                    foreach (TextModel textModel in TextModule1.TextModels)
                    {
                        //put the necessary bytes from the StreamedBytes list into the TextBytes list
                        if (textModel.IsTextActive)
                        {
                            for (int j = 0; j < TextIndex[textIndex].Count; j++)
                            {
                                //If the text module has multiple channels it has multiple chunks of data per streaming package
                                for (int k = 0; k < TextLengths[textIndex][j]; k++)
                                    TextBytes[textIndex].Add(TempStreamedBytes[TextIndex[textIndex][j] + k]);
                            }
                            textModel.TextCollection.Enqueue(TextBytes[textIndex].ToList());
                            TextBytes[textIndex].Clear();
                        }
                        textIndex++;
                    }

                    TextDataSent = true;
                }

                // As in SetupModulesData, BarEvents is left to the Bar branch.
                if (Module.Name.Contains("Events") && !Module.Name.Contains("BarEvents") && !EventsDataSent)
                {
                    int eventIndex = 0;
                    foreach (EventsModel eventsModel in EventsModule1.EventsModels)
                    {
                        //put the necessary bytes from the StreamedBytes list into the EventBytes list
                        for (int j = 0; j < EventIndex[eventIndex].Count; j++)
                        {
                            //If the events module has multiple channels it has multiple chunks of data per streaming package
                            for (int k = 0; k < EventLengths[eventIndex][j]; k++)
                                EventBytes[eventIndex].Add(TempStreamedBytes[EventIndex[eventIndex][j] + k]);
                        }
                        eventsModel.EventsCollection.Enqueue(EventBytes[eventIndex].ToList());
                        EventBytes[eventIndex].Clear();
                        eventIndex++;
                    }

                    EventsDataSent = true;
                }

                // The single-instance modules are matched on their exact name. Since the loop
                // walks the streaming node, these modules receive data only if they appear in the
                // streaming layout.
                switch (Module.Name)
                {
                    case "CalibrationIQS624_5":
                        // Calibration samples are collected only while DoCalibration is set.
                        // Otherwise the bytes are ignored.
                        if (CalibrationModel.calibModel.DoCalibration)
                        {
                            CalibrationBytes.Clear();
                            for (int j = 0; j < CalibrationIndex.Count; j++)
                            {
                                for (int k = 0; k < CalibrationLengths[j]; k++)
                                {
                                    CalibrationBytes.Add(TempStreamedBytes[CalibrationIndex[j] + k]);
                                }
                            }
                            CalibrationModel.calibModel.CalibrationCollection.Add(CalibrationBytes.ToList());
                        }
                        break;
                    case "Interval":
                        IntervalBytes.Clear();
                        for (int j = 0; j < IntervalIndex.Count; j++)
                        {
                            for (int k = 0; k < IntervalLengths[j]; k++)
                            {
                                IntervalBytes.Add(TempStreamedBytes[IntervalIndex[j] + k]);
                            }
                        }
                        // Interval bytes also go to the calibration model, into its
                        // IntervalCollection.
                        CalibrationModel.calibModel.IntervalCollection.Add(IntervalBytes.ToList());
                        break;
                    case "Slider":
                        SliderBytes.Clear();
                        for (int j = 0; j < SliderIndex.Count; j++)
                        {
                            for (int k = 0; k < SliderLengths[j]; k++)
                            {
                                SliderBytes.Add(TempStreamedBytes[SliderIndex[j] + k]);
                            }
                        }
                        // Slider, Temperature and HallFlags are reached without null checks, so
                        // their model instances must exist whenever their names appear in the
                        // stream.
                        SliderModule.SliderModel.sliderModel.SliderValues.Enqueue(SliderBytes.ToList());
                        break;
                    case "Temperature":
                        TemperatureBytes.Clear();
                        for (int j = 0; j < TemperatureIndex.Count; j++)
                        {
                            for (int k = 0; k < TemperatureLengths[j]; k++)
                            {
                                TemperatureBytes.Add(TempStreamedBytes[TemperatureIndex[j] + k]);
                            }
                        }
                        TemperatureModule.TemperatureModel.temperatureModel.TemperatureCollection.Enqueue(TemperatureBytes.ToList());
                        break;
                    case "Keyboard":
                        KeyboardBytes.Clear();
                        for (int j = 0; j < KeyboardIndex.Count; j++)
                        {
                            for (int k = 0; k < KeyboardLengths[j]; k++)
                            {
                                KeyboardBytes.Add(TempStreamedBytes[KeyboardIndex[j] + k]);
                            }
                        }
                        // The null-conditional means that, without a keyboard model, the bytes are
                        // gathered but not queued anywhere.
                        KeyboardModule.KeyboardModel.keyboardModel?.KeyboardCollection.Enqueue(KeyboardBytes.ToList());
                        break;
                    case "HallFlags":
                        HallFlagsBytes.Clear();
                        for (int j = 0; j < HallFlagsIndex.Count; j++)
                        {
                            for (int k = 0; k < HallFlagsLengths[j]; k++)
                            {
                                HallFlagsBytes.Add(TempStreamedBytes[HallFlagsIndex[j] + k]);
                            }
                        }
                        HallFlagsModule.HallFlagsModel.hallFlagsModel.HallFlagsQueue.Enqueue(HallFlagsBytes.ToList());
                        break;
                    case "Logging":
                        // Logging bytes are gathered only while DoLogging is set.
                        if (LoggingModel.logModel.DoLogging)
                        {
                            // The first logged sample records the current stamp_counter as the
                            // log's starting stamp. IsLoggingStart keeps this from happening again
                            // on later samples.
                            if (!IsLoggingStart)
                            {
                                {
                                    LoggingModel.logModel.initial_stamp_counter = stamp_counter;
                                }
                                IsLoggingStart = true;
                            }

                            for (int j = 0; j < LoggingIndex.Count; j++)
                            {
                                for (int k = 0; k < LoggingLengths[j]; k++)
                                {
                                    LoggingBytes.Add(TempStreamedBytes[LoggingIndex[j] + k]);
                                }
                            }
                            // An interval of 0 appends every sample as a row. Any other interval
                            // keeps only the newest sample, replacing it on each frame.
                            if (LoggingModel.logModel.LoggingInterval == 0)
                            {
                                LoggingModel.logModel.LoggingCollection.Add(LoggingBytes.ToList());
                            }
                            else
                            {
                                LoggingModel.logModel.LatestLoggingSample = LoggingBytes.ToList();
                            }
                            
                            // Unlike the other buffers, this one is cleared after use, so it
                            // starts empty on the next frame.
                            LoggingBytes.Clear();
                        }
                        break;
                }


                
            }

           
            

            // Trackpad is keyed on the /IC/Modules declaration, not on the streaming children. If
            // its index lists are empty, an empty frame is still queued.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
            {
                TrackpadBytes.Clear();
                for (int j = 0; j < TrackpadIndex.Count; j++)
                {
                    for (int k = 0; k < TrackpadLengths[j]; k++)
                    {
                        TrackpadBytes.Add(TempStreamedBytes[TrackpadIndex[j] + k]);
                    }
                }
                TrackpadModule.TrackpadModel.trackpadModel.TPCollection.Enqueue(TrackpadBytes.ToList());
                // Runs after every trackpad frame so that a trackpad-only log gets one row per
                // sample.
                LogTrackpadFrame();
            }

            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid") != null)
            {
                // Grid bytes are gathered and queued only while the grid is active.
                if (GridModel.gridModel.IsGridActive)
                {
                    GridBytes.Clear();
                    for (int j = 0; j < GridIndex.Count; j++)
                    {
                        for (int k = 0; k < GridLengths[j]; k++)
                        {
                            GridBytes.Add(TempStreamedBytes[GridIndex[j] + k]);
                        }
                    }
                    GridModule.GridModel.gridModel.GridValues.Enqueue(GridBytes.ToList());
                }
                
            }
        }

        /// <summary>
        /// A log that rests on the Trackpad alone (no Logging block in the stream) gets a row a frame, which holds the
        /// trackpad columns chosen in LoggingView (LoggingModel.TPLogGroups).
        /// </summary>
        private void LogTrackpadFrame()
        {
            // Leaves the work to the Logging case whenever a Logging block exists, and does
            // nothing while logging is off or no trackpad columns are chosen.
            if (!LoggingModel.logModel.DoLogging || LoggingIndex.Count != 0 || LoggingModel.logModel.TPLogColumns.Count == 0)
            {
                return;
            }
            // Sets the starting stamp on the first logged frame, as the Logging case does.
            if (!IsLoggingStart)
            {
                LoggingModel.logModel.initial_stamp_counter = stamp_counter;
                IsLoggingStart = true;
            }
            if (LoggingModel.logModel.LoggingInterval == 0)
            {
                // The row holds no bytes because the stream has no Logging block. The interval
                // rule matches the Logging case: 0 appends a row per frame, anything else replaces
                // the latest sample.
                LoggingModel.logModel.LoggingCollection.Add(new List<byte>());
            }
            else
            {
                LoggingModel.logModel.LatestLoggingSample = new List<byte>();
            }
        }

        //Setup the capacity for the scope lists, 1 list for each Scope channel per stream slot
        public void SetupScopeData()
        {
            // One index, length and byte slot is appended per scope model. The lists are not
            // cleared, so each call adds more slots, while SetupModulesData, which runs only on
            // the first start, fills the first ones. Slots are read by model position.
            foreach (ScopeModel scopeModel in ScopeModule1.scopeModels)
            {
                ScopeIndex.Add(new List<int>());
                ScopeLengths.Add(new List<int>());
                ScopeBytes.Add(new List<byte>());
            }
        }

        //Setup the capacity for the bar lists, 1 list for each bar channel per stream slot 
        public void SetupBarData()
        {

            // One slot per bar model, appended in the same way as the scope slots.
            foreach (BarModel barModel in BarModule1.barModels)
            {
                BarIndex.Add(new List<int>());
                BarLengths.Add(new List<int>());
                BarBytes.Add(new List<byte>());
            }
        }

        //Setup the capacity for the XY Graph lists, 1 list for each XY channel per stream slot
        public void SetupXYData()
        {
            // One slot per XY model, appended in the same way as the scope slots.
            foreach (XYModel related in XYModule.XYModule.XYModels)
            {
                XYIndex.Add(new List<int>());
                XYLengths.Add(new List<int>());
                XYBytes.Add(new List<byte>());
            }
        }

        //Setup the capacity for the Text lists, 1 list for each Text channel per stream slot
        public void SetupTextData()
        {
            // One slot per text model, appended in the same way as the scope slots.
            foreach (TextModel barModel in TextModule1.TextModels)
            {
                TextIndex.Add(new List<int>());
                TextLengths.Add(new List<int>());
                TextBytes.Add(new List<byte>());
            }
        }

        //Setup the capacity for the Events List and BarEvents lists
        public void SetupEventsData()
        {
            // One slot per events model, appended in the same way as the scope slots.
            foreach (EventsModel eventsModel in EventsModule1.EventsModels)
            {
                EventIndex.Add(new List<int>());
                EventLengths.Add(new List<int>());
                EventBytes.Add(new List<byte>());
            }
        }

        //dequeue the stream queue for DS200 USB/BLE devices
        private void HandleQueue_DS200(object sender, DoWorkEventArgs e)
        {
            // Uses the device stored under key 1 and expects it to be a DS200.
            DS200 ds200_dev = (DS200)DeviceDictionary.GetDevDict(1).ds200;

            XmlNode StreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            SetupScopeData();
            SetupBarData();
            SetupXYData();
            SetupTextData();
            SetupEventsData();
            // Module layouts are parsed only on the first start. Later starts reuse the index
            // lists already filled.
            if (isFirstStart)
            {
                SetupModulesData(StreamingNode);
                isFirstStart = false;
            }
            packetcounter_ds200 = 0;
            // Marks the first complete sample of this run, which sets the device's power-on
            // counter.
            bool isFirstdata = true;
            // Each frame is taken under the lock that StartToolStream resets the sample under.
            foreach (var data in ds200_dev.streaming_queue.GetConsumingEnumerable())
            lock (StreamedBytes_DS200)
            {

                // Takes the first byte of each packet. The value is overwritten on every packet
                // and reset after each sample.
                packetcounter_ds200 = data[0];
                // A packet is used only if its second byte matches the next expected streaming
                // identifier. A packet that arrives out of order is skipped, and the count of
                // matched identifiers is left as it was.
                if(streamingidentifierscounter_ds200 < ds200_dev.StreamingIdentifiers.Count && ds200_dev.StreamingIdentifiers[streamingidentifierscounter_ds200] == data[1])
                {
                    // The first packet's payload starts after 2 header bytes, and every later
                    // packet's payload after 6. With identifiers [A,B] and 32-byte packets, A adds
                    // 30 bytes and B adds 26.
                    int start = (streamingidentifierscounter_ds200 == 0) ? 2 : 6;
                    for (int i = start; i < data.Length; i++)
                    {
                        StreamedBytes_DS200.Add(data[i]);
                    }
                    streamingidentifierscounter_ds200 += 1;
                }

                // Once every identifier has arrived, the first 4 bytes are a little-endian
                // millisecond counter. For example, 0x10,0x27,0x00,0x00 gives 10000. No identifiers make no sample.
                if(ds200_dev.StreamingIdentifiers.Count > 0 && streamingidentifierscounter_ds200 == ds200_dev.StreamingIdentifiers.Count)
                {
                    //process and put the streamedbytes in their respective module datalist
                    int ts_counter = (StreamedBytes_DS200[3] << 24) + (StreamedBytes_DS200[2] << 16) + (StreamedBytes_DS200[1] << 8) + (StreamedBytes_DS200[0] << 0);
                    // The first complete sample's counter becomes the device's reference point, so
                    // later times are offsets from it.
                    if (isFirstdata)
                    {
                        ds200_dev.PowerOnTimeStampCounter = ts_counter;
                        isFirstdata = false;
                    }
                    // Counters of 10000 and then 10250 place the second sample 250 ms after
                    // FirstStreamingMsgTimeStamp.
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(ts_counter - ds200_dev.PowerOnTimeStampCounter);
                    DateTime ts_time = ds200_dev.FirstStreamingMsgTimeStamp + timeSpan;

                    // The map is locked because the scope module reads the same dictionary.
                    lock (ScopeModule.TimestampConverter.seriesTimeMaps)
                    {
                        ScopeModule.TimestampConverter.seriesTimeMaps[stamp_counter] = ts_time;
                    }

                    try
                    {
                        // The 4 counter bytes are dropped, so module Index values count from the
                        // byte after them. Any exception is swallowed, so a bad sample does not
                        // end the loop. The sample is still counted and cleared.
                        SendDataToModules(StreamedBytes_DS200.GetRange(4, StreamedBytes_DS200.Count - 4), StreamingNode);
                    }
                    catch (Exception)
                    {
                    }

                    // Counts one stamp per complete sample, then clears the buffer and resets both
                    // counters for the next sample.
                    stamp_counter += 1;
                    StreamedBytes_DS200.Clear();
                    packetcounter_ds200 = 0;
                    streamingidentifierscounter_ds200 = 0;
                }

            }

        }

        //dequeue the stream queue for Raspberry Pi Pico W devices
        private void HandleQueue_RPI()
        {
            // Uses the device stored under key 1 and reads from its raspberryPiPicoW queue.
            var currentDevice = DeviceDictionary.GetDevDict(1);

            XmlNode StreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            SetupScopeData();
            SetupBarData();
            SetupXYData();
            SetupTextData();
            SetupEventsData();
            // As with the DS200, module layouts are parsed only on the first start.
            if (isFirstStart)
            {
                SetupModulesData(StreamingNode);
                isFirstStart = false;
            }

            // Each queue item is already a complete sample, so nothing is reassembled here. The
            // loop blocks until items arrive and ends only when the queue is marked complete.
            foreach (var data in currentDevice.raspberryPiPicoW.streaming_queue.GetConsumingEnumerable())
            {
                //process and put the streamedbytes in their respective module datalist
                try
                {
                    lock (ScopeModule.TimestampConverter.seriesTimeMaps)
                    {
                        // The time comes from the host clock when the sample is processed, because
                        // these items carry no device counter.
                        ScopeModule.TimestampConverter.seriesTimeMaps[stamp_counter] = DateTime.Now;
                    }
                    // The whole item is passed on, so module Index values count from its first
                    // byte. Any exception is swallowed and the stamp still advances.
                    SendDataToModules(data.ToList(), StreamingNode);
                }
                catch
                {
                }
                // One stamp a packet, as on the other tools: the scope's samples count the same packets.
                stamp_counter += 1;


            }

        }

    }
}
