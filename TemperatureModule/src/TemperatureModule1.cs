/*
 * A Prism module that, once initialised, registers TemperatureView with the region named
 * "TemperatureRegion". It adds nothing to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace TemperatureModule
{
    public class TemperatureModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        /// <summary>
        /// The container supplies the region manager when it creates the module.
        /// </summary>
        public TemperatureModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("TemperatureRegion", typeof(TemperatureView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
