/*
 * Prism module that, once initialized, registers HallFlagsView for the region named
 * HallFlagsRegion, using the region manager it receives through its constructor.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace HallFlagsModule
{
    public class HallFlagsModule1 : IModule
    {
        private readonly IRegionManager regionManager;
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // With view discovery, Prism creates the view when a region with this name appears.
            regionManager.RegisterViewWithRegion("HallFlagsRegion", typeof(HallFlagsView));
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        public HallFlagsModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
}
