using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using CommonModule;
using CommonModule.XMLErrorMessages;

namespace EventsModule
{
    /// <summary>
    /// The events of one Events module of the chip XML. Each child of the module node is a group,
    /// each child of a group an event: a bit (BitIndex "3") or a bit field (BitIndex "4-6") of
    /// the byte StreamingIndex of the events bytes that CTManager streams to this model. The
    /// event's own StreamingIndex wins over its group's.
    /// </summary>
    public class EventsModel
    {
        /// <summary>
        /// Position in EventsModule1.EventsModels; the model reads the Events node at the same
        /// position under /IC/Modules (BarEvents nodes not counted).
        /// </summary>
        public int events_id;

        public XmlNode EventsNode { get; set; }

        public List<EventGroupModel> EventGroups { get; } = new List<EventGroupModel>();

        /// <summary>
        /// One frame per streamed packet, holding only this module's bytes.
        /// </summary>
        public ConcurrentQueue<List<byte>> EventsCollection = new ConcurrentQueue<List<byte>>();

        public DispatcherTimer dt_Events = new DispatcherTimer();

        /// <summary>
        /// Set by the tree when the chip's event-mode setting changes; the shell reads it to tell
        /// whether the chip is in event mode.
        /// </summary>
        public bool EventMode { get; set; }

        /// <summary>
        /// Set by LoggingView when the Logging node has a LogWithEvent attribute: an event marked
        /// IsLoggingEvent='true' that reads ValueToStartLogging then starts the logging.
        /// </summary>
        public bool LogWithEvent { get; set; }

        /// <summary>
        /// Logging is started once per streaming start.
        /// </summary>
        public bool IsEventLoggingStarted { get; private set; }

        /// <summary>
        /// The gestures that the trackpad's 3-D demo (TrackpadModel.Update3DGesture) reads from
        /// ICModel.CurrentIC.GestureDemoEvents. An event is one of them when its node name or its
        /// Name, in lower case and without spaces, is one of these (e.g. SingleTap, "Zoom In").
        /// </summary>
        public static readonly string[] GestureDemoEventNames =
        {
            "singletap", "doubletap", "tripletap", "pressandhold", "twofingersingletap", "twofingerdoubletap",
            "twofingertripletap", "twofingerpressandhold", "palm", "swipexplus", "swipexminus", "swipeyplus",
            "swipeyminus", "swipeholdxplus", "swipeholdxminus", "swipeholdyplus", "swipeholdyminus",
            "verticalscroll", "horizontalscroll", "zoomin", "zoomout"
        };

        public EventsModel()
        {
            dt_Events.Tick += Dt_Events_Tick;
        }

        /// <summary>
        /// For the model of an EventsView: reads the events_id-th Events node.
        /// </summary>
        public void SetupEventsModel()
        {
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            EventsNode = modules.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Contains("Events") && !n.Name.Contains("BarEvents")).ElementAt(events_id);
            CreateEvents();
        }

        /// <summary>
        /// For the model CTManager adds when /IC/Modules/Events exists but no EventsRegion is
        /// docked: the events are still decoded, so that logging can start with an event.
        /// </summary>
        public void CreateEventsIfViewNotIncluded()
        {
            EventsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events");
            CreateEvents();
        }

        private void CreateEvents()
        {
            EventGroups.Clear();
            foreach (XmlNode groupNode in EventsNode.ChildNodes)
            {
                EventGroupModel group = new EventGroupModel() { Name = groupNode.Attributes["Name"]?.Value ?? groupNode.Name };
                foreach (XmlNode eventNode in groupNode.ChildNodes)
                {
                    string streamingIndex = eventNode.Attributes["StreamingIndex"]?.Value ?? groupNode.Attributes["StreamingIndex"]?.Value;
                    if (streamingIndex == null || eventNode.Attributes["BitIndex"] == null)
                    {
                        ReportUndefinedIndex(EventsNode.Name, groupNode.Name + "/" + eventNode.Name, "'BitIndex' and 'StreamingIndex' (on the event or its group) must be defined.");
                        continue;
                    }
                    string gesture = new[] { eventNode.Name, eventNode.Attributes["Name"]?.Value ?? "" }.Select(n => n.Replace(" ", "").ToLower()).FirstOrDefault(GestureDemoEventNames.Contains);
                    if (gesture != null)
                    {
                        // StartTrackpad offers the gesture demo once the chip has one of its events.
                        ICModel.CurrentIC.GestureDemoEvents[gesture] = false;
                    }
                    group.Events.Add(new SingleEventModel()
                    {
                        Name = eventNode.Attributes["Name"]?.Value ?? eventNode.Name,
                        StreamingIndex = streamingIndex,
                        BitIndex = eventNode.Attributes["BitIndex"].Value,
                        ColorRGB = eventNode.Attributes["ColorRGB"]?.Value,
                        // Matched as LoggingView's XPath matches it.
                        IsLoggingEvent = eventNode.Attributes["IsLoggingEvent"]?.Value == "true",
                        ValueToStartLogging = int.Parse(eventNode.Attributes["ValueToStartLogging"]?.Value ?? "1"),
                        GestureDemoEvent = gesture
                    });
                }
                EventGroups.Add(group);
            }
        }

        /// <summary>
        /// Reports to the validation log as the Bar module does. Kept out of CreateEvents: the
        /// log's window is WPF, which a method naming XMLValidator needs even to be compiled.
        /// </summary>
        private static void ReportUndefinedIndex(string module, string node, string message)
        {
            XMLValidator.AddMessage("ERROR", module, "", node, message);
        }

        /// <summary>
        /// Call when streaming starts; the timer runs every EventsRefreshRate ms.
        /// </summary>
        public void StartEvents()
        {
            IsEventLoggingStarted = false;
            dt_Events.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.EventsRefreshRate);
            dt_Events.Start();
        }

        private void Dt_Events_Tick(object sender, EventArgs e)
        {
            UpdateEvents(DateTime.Now);
        }

        /// <summary>
        /// Every queued frame is read, as an event may last one frame only. An event whose value
        /// is not 0 lights up and keeps its value; it goes dark once it has not been seen for
        /// EventsDisplayTime ms.
        /// </summary>
        public void UpdateEvents(DateTime now)
        {
            int count = EventsCollection.Count;
            for (int i = 0; i < count; i++)
            {
                if (EventsCollection.TryDequeue(out List<byte> frame))
                {
                    DecodeEvents(frame, now);
                }
            }

            foreach (SingleEventModel singleEvent in EventGroups.SelectMany(g => g.Events))
            {
                if (singleEvent.IsActive && (now - singleEvent.LastSeen).TotalMilliseconds > ICModel.CurrentIC.EventsDisplayTime)
                {
                    singleEvent.IsActive = false;
                }
            }
        }

        private void DecodeEvents(List<byte> frame, DateTime now)
        {
            foreach (SingleEventModel singleEvent in EventGroups.SelectMany(g => g.Events))
            {
                int value = CommonFunctions.CalculateValueFromByte(frame, singleEvent.StreamingIndex, "false", singleEvent.BitIndex);
                if (value != 0)
                {
                    singleEvent.Value = value;
                    singleEvent.LastSeen = now;
                    singleEvent.IsActive = true;
                    if (singleEvent.GestureDemoEvent != null)
                    {
                        ICModel.CurrentIC.GestureDemoEvents[singleEvent.GestureDemoEvent] = true;
                    }
                }

                // LoggingView subscribes its LoggingModel to this event.
                if (LogWithEvent && !IsEventLoggingStarted && singleEvent.IsLoggingEvent && value == singleEvent.ValueToStartLogging)
                {
                    IsEventLoggingStarted = true;
                    StartEventLoggingClass.StartEventLogging();
                }
            }
        }
    }
}
