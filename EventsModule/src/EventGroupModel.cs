using System.Collections.Generic;

namespace EventsModule
{
    /// <summary>
    /// One child of the Events node: a titled row of events.
    /// </summary>
    public class EventGroupModel
    {
        public string Name { get; set; }
        public List<SingleEventModel> Events { get; } = new List<SingleEventModel>();
    }
}
