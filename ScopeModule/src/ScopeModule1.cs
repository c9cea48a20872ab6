/*
 * Starts the scope module for Prism and holds the state that all scope views share.
 * AddScopeRegions reads the Modules node of the current IC document and registers one ScopeView
 * for each scope module found there. Each ScopeView constructor then appends its ScopeModel to
 * scopeModels and advances ModelCounter, so a model's scope_id is also its index in the list.
 */
using Prism.Ioc;
using System.Collections.Generic;
using Prism.Modularity;
using Prism.Regions;
using CommonModule;

namespace ScopeModule
{

    public class ScopeModule1 : IModule
    {
        //Various global parameters for the scope    
        public static readonly IRegionManager regionManager = new RegionManager();
        /// <summary>
        /// Indexed by scope_id; legend items and views look up their model here by that number.
        /// </summary>
        public static List<ScopeModel> scopeModels = new List<ScopeModel>();
        // simple counter for keeping track of which model views are being created
        public static int ModelCounter = 0;

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public static void AddScopeRegions()
        {
            int count = 0;
            // SelectSingleNode must find /IC/Modules. If it returns null, the foreach throws.
            foreach (System.Xml.XmlNode Node in CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules"))
            {
                if (Node.Name == "Scope")
                {
                    // A node named exactly "Scope" gets the unnumbered region. Any other name
                    // containing "Scope" gets a numbered region. For example, the children Scope,
                    // ScopeA, Other and ScopeB give ScopeRegion, ScopeRegion_0, (nothing) and
                    // ScopeRegion_1.
                    regionManager.RegisterViewWithRegion("ScopeRegion", typeof(ScopeView));
                }
                else
                {
                    if (Node.Name.Contains("Scope"))
                    {
                        regionManager.RegisterViewWithRegion("ScopeRegion_" + count.ToString(), typeof(ScopeView));
                        count++;
                    }
                }
            }
        }

        public ScopeModule1(IRegionManager regionManager)
        {
        }
    }
}
