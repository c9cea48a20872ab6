/*
 * Registers the CT manager view with the region named CTManagerRegion when Prism initializes the
 * module; it registers no types of its own and keeps the region manager given at construction.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using EventsModule;

namespace CTManagerModule
{
    public class CTManagerModule1 : IModule
    {
        private readonly IRegionManager regionManager;
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("CTManagerRegion", typeof(CTManagerView));
        }
        public CTManagerModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
}
