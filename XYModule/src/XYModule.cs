using System.Collections.Generic;
using System.Xml;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CommonModule;

namespace XYModule
{
    /// <summary>
    /// One XYView, with its own XYModel, per XY module of the chip XML. The static lists are
    /// shared with CTManager, which streams to the models by their position.
    /// </summary>
    public class XYModule : IModule
    {
        public static readonly IRegionManager regionManager = new RegionManager();
        /// <summary>
        /// Each entry's position equals its xy_id: XYView appends in ModelCounter order, and
        /// CTManager fills XYModels[n] from the nth XY child of /IC/Streaming.
        /// </summary>
        public static List<XYModel> XYModels = new List<XYModel>();
        // simple counter for keeping track of which model views are being created
        public static int ModelCounter = 0;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// A node named exactly "XY" gets the plain region; any other name containing "XY" gets
        /// "XYRegion_" plus a number counting from 0, in document order.
        /// </summary>
        public static void AddXYRegions()
        {
            int count = 0;
            foreach (XmlNode Node in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (Node.Name == "XY")
                {
                    regionManager.RegisterViewWithRegion("XYRegion", typeof(Views.XYView));
                }
                else if (Node.Name.Contains("XY"))
                {
                    regionManager.RegisterViewWithRegion("XYRegion_" + count.ToString(), typeof(Views.XYView));
                    count++;
                }
            }
        }

        public XYModule(IRegionManager regionManager)
        {
        }
    }
}
