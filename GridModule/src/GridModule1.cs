/*
 * Prism module that places GridModuleView into the "GridRegion" region when it initializes; it
 * registers no types.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;

namespace GridModule
{
    public class GridModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public GridModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("GridRegion", typeof(GridModuleView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }

}
