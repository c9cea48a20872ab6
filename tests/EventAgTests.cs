using CommonModule;
using Prism.Events;
using Xunit;

namespace GenericGUI.Tests
{
    public class EventAgTests
    {
        /// <summary>
        /// The modules talk through the aggregators of EventAg: a publisher reaches the
        /// subscribers of its own aggregator, before it returns, and no other.
        /// </summary>
        [Fact]
        public void APublisherReachesOnlyItsOwnAggregatorsSubscribers()
        {
            int started = 0, restarted = 0;
            EventAg.StartStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(() => started++);
            EventAg.ReStartStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(() => restarted++);

            StartStreamingClass.StartStreaming();
            Assert.Equal((1, 0), (started, restarted));

            ReStartStreamingClass.ReStartStreaming();
            Assert.Equal((1, 1), (started, restarted));
        }
    }
}
