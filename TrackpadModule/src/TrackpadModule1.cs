using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace TrackpadModule
{
    /// <summary>
    /// Prism module. It registers TrackpadView with "TrackpadRegion", so Prism creates the view when
    /// the docking layout of the chip XML holds a pane with that Content. The view sets itself up
    /// from /IC/Modules/Trackpad when it loads; CTManager starts TrackpadModel.trackpadModel when
    /// streaming starts.
    /// </summary>
    public class TrackpadModule1 : IModule
    {
        private readonly IRegionManager regionManager;

        public TrackpadModule1(IRegionManager regionManager)
        {
            this.regionManager = regionManager;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            regionManager.RegisterViewWithRegion("TrackpadRegion", typeof(TrackpadView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
