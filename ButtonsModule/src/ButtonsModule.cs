/*
 * Prism module that, on Initialize, registers ButtonsView with the region named ButtonsRegion
 * through the injected region manager.
 */
using Prism.Modularity;
using Prism.Regions;
using ButtonsModule.Views;

namespace ButtonsModule
{
	public class ButtonsModule : IModule
	{
		private readonly IRegionManager regionManager;

		public void Initialize()
		{
			this.regionManager.RegisterViewWithRegion("ButtonsRegion", typeof(ButtonsView));
		}

		public ButtonsModule(IRegionManager regionManager)
		{
			this.regionManager = regionManager;
		}
	}
}
