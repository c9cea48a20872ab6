/*
 * Prism module that, once initialized, registers SliderView with the region named "SliderRegion".
 * It registers no types and receives its region manager through the constructor.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace SliderModule
{
    public class SliderModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("SliderRegion", typeof(SliderView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        
        }

        public SliderModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
}
