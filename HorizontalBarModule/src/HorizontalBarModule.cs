/*
 * Prism module that, once initialized, registers HorizontalBarView with the region named
 * "HorizontalBarRegion", so the view is created and shown when that region is displayed. The
 * region manager arrives through the constructor and is stored for Initialize to use.
 */
using HorizontalBarModule.Views;
using Prism.Modularity;
using Prism.Regions;
using System.Windows;

namespace HorizontalBarModule
{
    /// <summary>
    /// HorizontalBarModule类
    /// </summary>
    public class HorizontalBarModule : IModule
    {
        private readonly IRegionManager regionManager;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            // 向Region中注册水平条形图视图
            regionManager.RegisterViewWithRegion("HorizontalBarRegion", typeof(HorizontalBarView));
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="regionManager"></param>
        public HorizontalBarModule(IRegionManager regionManager)
        {
            // Initialize reads this field, so it must be set here before Prism calls Initialize.
            this.regionManager = regionManager;
        }
    }
}
