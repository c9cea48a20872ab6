using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace RotaryDisplayModule
{
    /// <summary>
    /// Loaded by the module catalog. Nothing in the program names a view, region or model of
    /// this module, so it registers none.
    /// </summary>
    public class RotaryDisplayModule1 : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public RotaryDisplayModule1(IRegionManager regionManager)
        {
        }
    }
}
