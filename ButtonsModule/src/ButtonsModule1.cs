using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace ButtonsModule
{
    /// <summary>
    /// Prism module that places the button bar into the region named "ButtonsRegion".
    /// </summary>
    public class ButtonsModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public ButtonsModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Creates the shared model now, so that it listens for the button events that other
            // modules publish even when no layout shows the button bar.
            _ = ButtonsModel.buttonsModel;
            regionManager.RegisterViewWithRegion("ButtonsRegion", typeof(ButtonsView));
        }
    }
}
