/*
 * Prism module that, once initialized, places SliderView into the region named "SliderRegion"
 * using the region manager passed to its constructor; it registers no types of its own.
 */
using CommonModule;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;


namespace SliderModule
{
    public class SliderModule1: IModule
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
