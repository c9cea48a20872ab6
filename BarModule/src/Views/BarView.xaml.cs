/*
 * Code-behind that binds the view to the shared BarModel.barModel instance and passes each y-axis
 * slider change to its UpdateYAxisMax.
 */
using System.Windows;
using System.Windows.Controls;

namespace BarModule.Views {
    /// <summary>
    /// Interaction logic for BarView.xaml
    /// </summary>
    public partial class BarView : UserControl {
        public BarView() {
            InitializeComponent();
            this.DataContext = BarModel.barModel;
        }

        private void yAxisSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The int cast truncates the slider's double value toward zero, so 7.9 becomes 7.
            BarModel.barModel.UpdateYAxisMax((int)yAxisSlider.Value);
        }
        private void Rectangle_Loaded(object sender, RoutedEventArgs e) {

        }

        private void barPlot_Loaded(object sender, RoutedEventArgs e) {

        }
    }
}
