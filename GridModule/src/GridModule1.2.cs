/*
 * Prism module that, once initialized, registers GridModuleView with the region named "GridRegion"
 * through the injected region manager; it registers no types of its own.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace GridModule
{
    public class GridModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("GridRegion", typeof(GridModuleView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        public GridModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }
    }
}
