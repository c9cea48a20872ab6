using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using CommonModule;
using EventsModule;
using Prism.Events;
using Xunit;

namespace GenericGUI.Tests
{
    public class EventsModuleTests
    {
        private const string Modules =
            "<BarEvents><Cluster><Hit Name='Hit' EventIndex='0-0' BarIndex='0' /></Cluster></BarEvents>" +
            "<Events><System StreamingIndex='0'><Prox Name='Prox' BitIndex='1' IsLoggingEvent='true' ValueToStartLogging='1' /></System></Events>" +
            "<Events_1><Touches Name='Touch events' StreamingIndex='0'><Touch BitIndex='0' /><Gesture Name='Gesture' BitIndex='4-6' StreamingIndex='1' /></Touches></Events_1>";

        private static void Load(string modules)
        {
            var document = new XmlDocument();
            document.LoadXml("<IC><Modules>" + modules + "</Modules></IC>");
            ICModel.CurrentIC.ICDocument = document;
        }

        /// <summary>
        /// The job: the second events view's model reads the second Events node (BarEvents are
        /// the bars'), CTManager queues its bytes and starts it; each tick lights the events that
        /// are set, a bit field with its value, and they go dark EventsDisplayTime ms later.
        /// </summary>
        [Fact]
        public void StreamedEventsLightUpForTheDisplayTime()
        {
            Load(Modules);
            var model = new EventsModel() { events_id = 1 };
            model.SetupEventsModel();
            EventGroupModel group = Assert.Single(model.EventGroups);
            Assert.Equal("Touch events", group.Name);
            SingleEventModel touch = group.Events[0], gesture = group.Events[1];
            Assert.Equal(("Touch", "Gesture: 0"), (touch.DisplayText, gesture.DisplayText));

            ICModel.CurrentIC.EventsRefreshRate = 10;
            ICModel.CurrentIC.EventsDisplayTime = 150;
            model.StartEvents();
            model.EventsCollection.Enqueue(new List<byte> { 0x01, 0x50 });
            model.EventsCollection.Enqueue(new List<byte> { 0x00, 0x00 });
            DisplayModuleTicks.RunUntil(() => model.EventsCollection.IsEmpty && touch.IsActive);
            var lit = Stopwatch.StartNew();
            Assert.True(gesture.IsActive);
            Assert.Equal("Gesture: 5", gesture.DisplayText);

            DisplayModuleTicks.RunUntil(() => !touch.IsActive && !gesture.IsActive);
            model.dt_Events.Stop();
            Assert.InRange(lit.ElapsedMilliseconds, 120, 2000);
            Assert.Equal("Gesture: 5", gesture.DisplayText);
        }

        /// <summary>
        /// The job: with Events listed but not docked, CTManager's headless model still starts
        /// the logging, once per streaming start, when its logging event reads ValueToStartLogging
        /// while LoggingView has set LogWithEvent.
        /// </summary>
        [Fact]
        public void TheLoggingEventStartsTheLoggingOncePerStreamingStart()
        {
            Load(Modules);
            var model = new EventsModel();
            model.CreateEventsIfViewNotIncluded();
            int started = 0;
            EventAg.StartEventLoggingEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => started++);

            model.EventsCollection.Enqueue(new List<byte> { 0x02 });
            model.UpdateEvents(DateTime.Now);
            Assert.Equal(0, started);

            model.LogWithEvent = true;
            model.EventsCollection.Enqueue(new List<byte> { 0x01 });
            model.UpdateEvents(DateTime.Now);
            Assert.Equal(0, started);

            model.EventsCollection.Enqueue(new List<byte> { 0x02 });
            model.EventsCollection.Enqueue(new List<byte> { 0x03 });
            model.UpdateEvents(DateTime.Now);
            Assert.Equal(1, started);

            model.StartEvents();
            model.dt_Events.Stop();
            model.EventsCollection.Enqueue(new List<byte> { 0x02 });
            model.UpdateEvents(DateTime.Now);
            Assert.Equal(2, started);
        }

        /// <summary>
        /// The job: the trackpad's gesture demo is offered for the chip's gesture events (by node
        /// name or Name) and plays each one the events model has seen.
        /// </summary>
        [Fact]
        public void AGestureEventIsHandedToTheTrackpadsGestureDemoWhenSeen()
        {
            ICModel.CurrentIC.GestureDemoEvents.Clear();
            Load("<Events><Gestures StreamingIndex='0'><SingleTap BitIndex='0' /><Zoom Name='Zoom In' BitIndex='1' /><Prox BitIndex='2' /></Gestures></Events>");
            var model = new EventsModel();
            model.CreateEventsIfViewNotIncluded();
            Assert.Equal(new[] { "singletap", "zoomin" }, ICModel.CurrentIC.GestureDemoEvents.Keys.OrderBy(k => k));
            Assert.DoesNotContain(true, ICModel.CurrentIC.GestureDemoEvents.Values);

            model.EventsCollection.Enqueue(new List<byte> { 0x06 });
            model.UpdateEvents(DateTime.Now);
            Assert.Equal((false, true), (ICModel.CurrentIC.GestureDemoEvents["singletap"], ICModel.CurrentIC.GestureDemoEvents["zoomin"]));
            ICModel.CurrentIC.GestureDemoEvents.Clear();
        }
    }
}
