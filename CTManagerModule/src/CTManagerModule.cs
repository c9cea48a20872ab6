/*
 * Registers CTManagerView with the region named "CTManagerRegion" when Prism initializes the
 * module. It uses the region manager received through the constructor; the Unity container
 * argument is accepted but not kept.
 */
using Prism.Modularity;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Unity;
using CTManagerModule.Views;

namespace CTManagerModule
{
    public class CTManagerModule : IModule
    {
        private readonly IRegionManager regionManager;

        public void Initialize()
        {
            this.regionManager.RegisterViewWithRegion("CTManagerRegion", typeof(CTManagerView));
        }

        public CTManagerModule(IRegionManager regionManager, IUnityContainer container)
        {
            this.regionManager = regionManager;
        }
    }
}
