/*
 * Prism module whose Initialize registers BarView with the region named BarRegion, using the
 * region manager passed to its constructor.
 */
using BarModule.Views;
using Prism.Modularity;
using Prism.Regions;

namespace BarModule {
    public class BarModule : IModule {
        private readonly IRegionManager regionManager;

        public void Initialize() {
            regionManager.RegisterViewWithRegion("BarRegion", typeof(BarView));
        }

        public BarModule(IRegionManager regionManager) {
            this.regionManager = regionManager;
        }
    }
}
