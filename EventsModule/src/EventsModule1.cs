using System.Collections.Generic;
using System.Xml;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CommonModule;

namespace EventsModule
{
    /// <summary>
    /// One EventsView, with its own EventsModel, per Events module of the chip XML. The static
    /// lists are shared with CTManager, which streams to the models by their position.
    /// </summary>
    public class EventsModule1 : IModule
    {
        public static readonly IRegionManager regionManager = new RegionManager();
        /// <summary>
        /// Each entry's position equals its events_id: EventsView appends in ModelCounter order,
        /// and CTManager fills EventsModels[n] from the nth Events child of /IC/Streaming.
        /// </summary>
        public static List<EventsModel> EventsModels = new List<EventsModel>();
        // simple counter for keeping track of which model views are being created
        public static int ModelCounter = 0;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// A node named exactly "Events" gets the plain region; any other name containing "Events"
        /// gets "EventsRegion_" plus a number counting from 0, in document order. BarEvents nodes
        /// belong to the bars and get no region.
        /// </summary>
        public static void AddEventsRegions()
        {
            int count = 0;
            foreach (XmlNode Node in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (Node.Name == "Events")
                {
                    regionManager.RegisterViewWithRegion("EventsRegion", typeof(EventsView));
                }
                else if (Node.Name.Contains("Events") && !Node.Name.Contains("BarEvents"))
                {
                    regionManager.RegisterViewWithRegion("EventsRegion_" + count.ToString(), typeof(EventsView));
                    count++;
                }
            }
        }

        public EventsModule1(IRegionManager regionManager)
        {
        }
    }
}
