/*
 * Prism module that, when initialized, registers SliderView with "SliderRegion" using the region
 * manager passed to its constructor.
 */
using Prism.Modularity;
using Prism.Regions;

namespace SliderModule
{
    public class SliderModule : IModule
    {
        private readonly IRegionManager regionManager;

        public void Initialize()
        {
            // View discovery creates SliderView when the region appears, so the region need not
            // exist yet.
            regionManager.RegisterViewWithRegion("SliderRegion", typeof(SliderView));
        }

        public SliderModule(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
}
