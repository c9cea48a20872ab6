/*
 * Registers BarView with Prism regions for the modules listed in the current IC document, and
 * keeps static state that all instances share: a list of bar models, a counter and one region
 * manager. AddBarRegions reads ICModel.CurrentIC, so it needs that document loaded before it is
 * called. The constructor and both Prism hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using OxyPlot.Series;
using OxyPlot.Wpf;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using CommonModule;
using System.Xml;
using System.Linq;
using EventsModule;
using org.mariuszgromada.math.mxparser;

namespace BarModule
{
    public class BarModule1 : IModule
    {
        public static List<BarModel> barModels = new List<BarModel>();
        public static int ModelCounter = 0;
        /// <summary>
        /// Created here rather than resolved from the container, so AddBarRegions registers its
        /// views with this one shared instance.
        /// </summary>
        public static readonly IRegionManager regionManager = new RegionManager();

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public static void AddBarRegions()
        {
            var index = 0;

            // Loops over the child nodes of /IC/Modules. If that node is missing, SelectSingleNode
            // returns null and the foreach throws.
            foreach (XmlNode module in ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (module.Name == "Bar")
                {
                    regionManager.RegisterViewWithRegion("BarRegion", typeof(BarView));
                }
                else if (module.Name.Contains("Bar"))
                {
                    // The exact name "Bar" is caught by the first branch and does not advance
                    // index. For example, the modules Bar, BarA, Line and BarB map to BarRegion,
                    // BarRegion_0 and BarRegion_1.
                    regionManager.RegisterViewWithRegion("BarRegion_" + index.ToString(), typeof(BarView));
                    index++;
                }
            }
        }

        public BarModule1(IRegionManager regionManager)
        {
        }
    }
}
