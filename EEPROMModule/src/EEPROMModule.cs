/*
 * Prism module that, once loaded, registers EEPROMView with the region named EEPROMRegion, using
 * the region manager injected through its constructor.
 */
using Prism.Modularity;
using Prism.Regions;
using EEPROMModule.Views;

namespace EEPROMModule
{
    public class EEPROMModule : IModule
    {
        private readonly IRegionManager regionManager;

        public void Initialize()
        {
            regionManager.RegisterViewWithRegion("EEPROMRegion", typeof(EEPROMView));
        }

        public EEPROMModule(IRegionManager regionManager )
        {
            this.regionManager = regionManager;
        }
    }
}
