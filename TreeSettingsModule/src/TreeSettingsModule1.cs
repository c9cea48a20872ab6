using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace TreeSettingsModule
{
    /// <summary>
    /// Prism module that places the settings tree view on screen.
    /// </summary>
    public class TreeSettingsModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public TreeSettingsModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The chip XML's /IC/DockingManager names the pane "TreeRegion" (CTManagerView looks
            // for that name), so the names must match exactly.
            regionManager.RegisterViewWithRegion("TreeRegion", typeof(TreeSettingsView));
        }
    }
}
