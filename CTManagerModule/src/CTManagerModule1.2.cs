/*
 * Prism module that, once initialized, registers CTManagerView with the region named
 * "CTManagerRegion" so the view is shown there; it adds no container registrations.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace CTManagerModule
{
    public class CTManagerModule1 : Prism.Modularity.IModule
    {
        private readonly IRegionManager regionManager;

        public CTManagerModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        public void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("CTManagerRegion", typeof(CTManagerView));

        }
    }
}
