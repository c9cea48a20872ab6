/*
 * Defines a settable busy flag and a single static Prism event aggregator shared through one
 * field.
 */
using Prism.Events;

namespace Common
{
    public class EEPROMWriting
    {
        public bool Busy { get; set; }
    }

    public class EventAg
    {
        public EventAg()
        {
        }

        public static IEventAggregator TheEventAggregator = new EventAggregator();
    }
}
