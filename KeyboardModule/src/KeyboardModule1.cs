/*
 * Prism module that places KeyboardModuleView in the "KeyboardRegion" region on initialisation,
 * using the region manager passed to its constructor; it registers no types.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace KeyboardModule
{
	public class KeyboardModule1 : IModule
	{
		readonly IRegionManager regionManager;

		public void OnInitialized(IContainerProvider containerProvider)
		{
			regionManager.RegisterViewWithRegion("KeyboardRegion", typeof(KeyboardModuleView));
		}

		public void RegisterTypes(IContainerRegistry containerRegistry)
		{
		}

		public KeyboardModule1(IRegionManager regionManager)
		{
			this.regionManager = regionManager;
		}
	}
}
