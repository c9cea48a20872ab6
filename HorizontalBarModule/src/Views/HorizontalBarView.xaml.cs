/*
 * Code-behind for the horizontal bar view: its bindings all point at the shared static
 * HorizontalBarModel instance. When the slider moves, the plot's x-axis maximum is copied from the
 * model's HorizontalBarMax and the plot is redrawn.
 */
using HorizontalBarModule.Models;
using System.Windows;
using System.Windows.Controls;

namespace HorizontalBarModule.Views
{
    /// <summary>
    /// HorizontalBarView
    /// </summary>
    public partial class HorizontalBarView : UserControl
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public HorizontalBarView()
        {
            InitializeComponent();
            this.DataContext = HorizontalBarModel.horizontalBarModel;
        }

        /// <summary>
        /// Slider值改变事件函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetalDetectBarSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The axis maximum must be set before the invalidate call below; otherwise the redraw
            // would still use the old range.
            HorizontalBarModel.horizontalBarModel.xaxis.Maximum = HorizontalBarModel.horizontalBarModel.HorizontalBarMax;
            HorizontalBarModel.horizontalBarModel.HorizontalBarPlotModel.InvalidatePlot(true);
        }
    }
}
