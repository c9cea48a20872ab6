using System.Windows;
using System.Windows.Controls;

namespace BarModule
{
    /// <summary>
    /// One bar chart with a slider for the top of its value axis. BarModule1.AddBarRegions
    /// registers it for BarRegion / BarRegion_N; each view makes the model at the
    /// ModelCounter position, as ScopeView does.
    /// </summary>
    public partial class BarView : UserControl
    {
        private readonly BarModel barModel;

        public BarView()
        {
            InitializeComponent();

            barModel = new BarModel() { bar_id = BarModule1.ModelCounter };
            BarModule1.barModels.Add(barModel);
            barModel.SetupBarModel();
            this.DataContext = barModel;

            BarModule1.ModelCounter++;
        }

        private void yAxisSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The DataContext is set after InitializeComponent, when the slider takes its first value.
            barModel?.UpdateYAxisMax((int)yAxisSlider.Value);
        }

        /// <summary>
        /// Marks the bars as active only while they can be seen, as ScopeView does.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            barModel.IsBarActive = this.IsVisible;
        }
    }
}
